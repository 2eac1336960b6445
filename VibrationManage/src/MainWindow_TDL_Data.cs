/*
 * Fills the report and data-query views of the main window. ShowReport stores the clone of a
 * Report returned by Clone in _Report and calls Generate on it. It then fills the charts, the data
 * grids and the info labels, all of which read _Report, so they must run after it is set. IsAlarm
 * marks each sample by checking it against the report's high and low limits. ShowData builds a
 * filter from the query controls and loads one page of reports from _AppServer into dgData. The
 * time-range radio buttons and pager handlers adjust BeginTime, EndTime and PageIndex before
 * calling ShowData again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using VibrationManage.Model;
using VibrationManage.Utils;
using VibrationManage.WpfControls.Chart;
using Clipboard = System.Windows.Clipboard;

namespace VibrationManage
{
    public partial class MainWindow : System.Windows.Window
    {
        public void ShowReport(Report report)
        {
            try
            {
                // A null report disables the report button and clears _Report. The chart, table
                // and info methods then return early because _Report is null.
                if (report == null)
                {
                    btnReport.IsEnabled = false;
                    _Report = null;
                    return;
                }
                btnReport.IsEnabled = true;
                // _Report holds the object returned by Clone, and Generate runs on that object
                // rather than on the reference that was passed in.
                _Report = (Report)report.Clone();
                _Report.Generate();
                ShowReportChart();
                ShowReportTable();
                ShowReportInfo();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, Properties.Resources.l_146,
                                               MessageBoxButton.OK, MessageBoxImage.Error,
                                               MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }

        public void ShowReportChart()
        {
            try
            {
                if (_Report == null)
                {
                    return;
                }
                // Each grid is emptied and given a fresh chart control, so a chart from the
                // previous report never stays on screen. The second argument to CreateChart
                // selects which chart each control draws.
                TempV temperatureChart = new TempV();
                temperatureChart.FontStyle = FontStyles.Normal;
                gdChartByTemp.Children.Clear();
                gdChartByTemp.Children.Add(temperatureChart);
                TempV vibrationChart = new TempV();
                vibrationChart.FontStyle = FontStyles.Normal;
                gdChartByV.Children.Clear();
                gdChartByV.Children.Add(vibrationChart);
                temperatureChart.CreateChart(_AppServer, _Report, 1);
                vibrationChart.CreateChart(_AppServer, _Report, 2);
            }
            catch (Exception ex)
            {
            }
        }

        public void ShowReportTable()
        {
            try
            {
                // Both _AppServer and _Report are needed, because the row projections format times
                // through _AppServer.
                if (_AppServer == null || _Report == null)
                {
                    return;
                }
                dgReportData_Temperature.Header = Properties.Resources.l_075;
                dgReportData_Vibration.Header = Properties.Resources.l_076;
                List<TerminalData> datas = _Report.Datas;
                List<AccelerationTriggerEventData> vibrationEvents = _Report.AccelerationTriggerEventDatas;
                // In Trigger mode the first grid lists the vibration trigger events, even though
                // its variable is named temps, and the second grid lists the logged samples.
                if (_Report.AccelerationMode == AccelerationMode.Trigger)
                {
                    // Select is deferred, so these projections run when the grid enumerates them.
                    // That can happen outside this try block.
                    var temps = vibrationEvents.Select(a => new
                    {
                        ID = a.ID,
                        T = _Report.GetStringVibration(a.Vibration) + "g",
                        Time = _AppServer.GetDateTime(a.CreateTime),
                        X = Properties.Resources.l_177,
                    });
                    var vibrations = datas.Select(a => new
                    {
                        ID = a.ID,
                        T = _Report.GetStringTemperature(a.Temperature) + _Report.GetTemperatureUnit(),
                        V = _Report.GetStringVibration(a.Vibration) + "g",
                        Time = _AppServer.GetDateTime(a.CreateTime),
                        TAlarm =
                            a.DataTypeID == DataType.Mark || a.DataTypeID == DataType.MarkAlarm ? Properties.Resources.l_177 : Properties.Resources.l_178,
                        A = IsAlarm(_Report, a) ? Properties.Resources.l_177 : Properties.Resources.l_178,
                    });
                    dgReportData.ItemsSource = temps;
                    dgReportData.Items.Refresh();
                    dgReportData2.ItemsSource = vibrations;
                    dgReportData2.Items.Refresh();
                    return;
                }
                // In any mode other than Trigger, both grids get the same projection of the logged
                // samples.
                var vibrations1 = datas.Select(a => new
                {
                    ID = a.ID,
                    T = _Report.GetStringTemperature(a.Temperature) + _Report.GetTemperatureUnit(),
                    V = _Report.GetStringVibration(a.Vibration) + "g",
                    Time = _AppServer.GetDateTime(a.CreateTime),
                    TAlarm =
                        a.DataTypeID == DataType.Mark || a.DataTypeID == DataType.MarkAlarm ? Properties.Resources.l_177 : Properties.Resources.l_178,
                    A = IsAlarm(_Report, a) ? Properties.Resources.l_177 : Properties.Resources.l_178,
                });
                var vibrations2 = datas.Select(a => new
                {
                    ID = a.ID,
                    T = _Report.GetStringTemperature(a.Temperature) + _Report.GetTemperatureUnit(),
                    V = _Report.GetStringVibration(a.Vibration) + "g",
                    Time = _AppServer.GetDateTime(a.CreateTime),
                    TAlarm =
                        a.DataTypeID == DataType.Mark || a.DataTypeID == DataType.MarkAlarm ? Properties.Resources.l_177 : Properties.Resources.l_178,
                    A = IsAlarm(_Report, a) ? Properties.Resources.l_177 : Properties.Resources.l_178,
                });
                dgReportData.ItemsSource = vibrations1;
                dgReportData.Items.Refresh();
                dgReportData2.ItemsSource = vibrations2;
                dgReportData2.Items.Refresh();
            }
            catch (Exception ex)
            {
            }
        }

        public void ShowReportInfo()
        {
            try
            {
                if (_Report == null)
                {
                    return;
                }
                // In the neutral version the type name gets a fixed prefix. Otherwise a null name
                // becomes an empty string.
                if (AppServer.IsNeutralVersion)
                {
                    labReportDeviceType.Content = "SYBEZO-" + _Report.GetDeviceTypeName();
                }
                else
                {
                    labReportDeviceType.Content = _Report.GetDeviceTypeName() ?? "";
                }
                labReportDeviceID.Content = _Report.DeviceID;
                try
                {
                    // The first digit becomes the major version and the rest the minor version:
                    // 123 is shown as "1.23". If the split throws, the unsplit string is shown
                    // instead.
                    labReportFirmwareVersion.Content = _Report.FirmwareVersion.ToString().Substring(0, 1) + "." + _Report.FirmwareVersion.ToString().Substring(1);
                }
                catch (Exception)
                {
                    labReportFirmwareVersion.Content = _Report.FirmwareVersion.ToString();
                }
                // StartDelay is stored in seconds but shown in minutes, so 90 is shown as 1.5.
                // LogInterval stays in seconds.
                labReportStartDelay.Content = TimeSpan.FromSeconds(_Report.StartDelay).TotalMinutes + " " + Properties.Resources.l_041;
                labReportLogInterval.Content = TimeSpan.FromSeconds(_Report.LogInterval).TotalSeconds + " " + Properties.Resources.l_042;
                // Any start mode other than Immediately or NFC keeps the default l_151 text.
                string startMode = Properties.Resources.l_151;
                if (_Report.StartMode == StartMode.Immediately)
                {
                    startMode = Properties.Resources.l_152;
                }
                else if (_Report.StartMode == StartMode.NFC)
                {
                    startMode = Properties.Resources.l_433;
                }
                labReportStartMode.Content = startMode;
                // Any stop mode not matched below keeps the default l_153 text.
                string stopMode = Properties.Resources.l_153;
                if (_Report.StopMode == StopMode.LowTemp)
                {
                    stopMode = Properties.Resources.l_154;
                }
                else if (_Report.StopMode == StopMode.FullMemory)
                {
                    stopMode = Properties.Resources.l_155;
                }
                else if (_Report.StopMode == StopMode.ButtonStop)
                {
                    stopMode = Properties.Resources.l_156;
                }
                else if (_Report.StopMode == StopMode.ShockAlarm)
                {
                    stopMode = Properties.Resources.l_434;
                }
                else if (_Report.StopMode == StopMode.Internal)
                {
                    stopMode = Properties.Resources.l_457;
                }
                else if (_Report.StopMode == StopMode.Shaking)
                {
                    stopMode = Properties.Resources.l_458;
                }
                else if (_Report.StopMode == StopMode.ForceStop)
                {
                    stopMode = Properties.Resources.l_435;
                }
                else if (_Report.StopMode == StopMode.NFC)
                {
                    stopMode = Properties.Resources.l_459;
                }
                labReportStopMode.Content = stopMode;
                labReportDescription.Text = _Report.Description;
                labReportBeginTime.Content = _AppServer.GetDateTime(_Report.BeginTime);
                labReportEndTime.Content = _AppServer.GetDateTime(_Report.EndTime);
                labReportTotalData.Content = _Report.DataCount;
                labReportTotalTime.Content = _AppServer.GetTimeSpan(TimeSpan.FromMilliseconds(_Report.TotalTime)).ToString();
                // Temperature_None acts as the "no value" marker for both vibration and
                // temperature, and such a value is shown as "--". The temperature unit is still
                // appended. A vibration of 1.26 is shown as "1.3g".
                labReportMAX.Content = (_Report.V_Max != DeviceConfig.Temperature_None ? _Report.V_Max.ToString("F1") : "--") +
                                       "g  " +
                                       (_Report.T_Max != DeviceConfig.Temperature_None ? _Report.GetStringTemperature(_Report.T_Max) : "--") +
                                       _Report.GetTemperatureUnit();
                labReportMIN.Content = (_Report.V_Min != DeviceConfig.Temperature_None ? _Report.V_Min.ToString("F1") : "--") +
                                       "g  " +
                                       (_Report.T_Min != DeviceConfig.Temperature_None ? _Report.GetStringTemperature(_Report.T_Min) : "--") +
                                       _Report.GetTemperatureUnit();
                labReportAVG.Content = (_Report.V_Average != DeviceConfig.Temperature_None ? _Report.V_Average.ToString("F1") : "--") +
                                       "g  " + (_Report.T_Average != DeviceConfig.Temperature_None ? _Report.GetStringTemperature(_Report.T_Average) : "--") +
                                       _Report.GetTemperatureUnit();
                labReportMKT.Content = (_Report.MKT != DeviceConfig.Temperature_None ? _Report.GetStringTemperature(_Report.MKT) : "--") +
                                       _Report.GetTemperatureUnit();
                // Label names are built as labReportAlarm{row}{column}. Temperature rows are 0 to
                // 3 and vibration rows are 4 to 7. For example, row 2 uses labReportAlarm21,
                // labReportAlarm22 and labReportAlarm23.
                for (int i = 0; i < 4; i++)
                {
                    // All three labels are cleared first, so values from a previously shown report
                    // do not linger when this report has fewer alarm rows.
                    Label content1 =
                        GetControlObject<Label>("labReportAlarm" + i.ToString() + "1");
                    if (content1 != null)
                    {
                        content1.Content = "";
                    }
                    Label content2 =
                        GetControlObject<Label>("labReportAlarm" + i.ToString() + "2");
                    if (content2 != null)
                    {
                        content2.Content = "";
                    }
                    Label content3 =
                        GetControlObject<Label>("labReportAlarm" + i.ToString() + "3");
                    if (content3 != null)
                    {
                        content3.Content = "";
                    }
                    if (_Report.TempAlarmInfo != null && _Report.TempAlarmInfo.Length > i)
                    {
                        string[] alarmInfo = _Report.TempAlarmInfo[i];
                        // A row is shown only if it holds at least 8 entries. Column 2 shows entry
                        // 2 and column 3 shows entry 1.
                        if (alarmInfo != null && alarmInfo.Length >= 8)
                        {
                            if (content1 != null)
                            {
                                content1.Content = alarmInfo[0];
                            }
                            if (content2 != null)
                            {
                                content2.Content = alarmInfo[2];
                            }
                            if (content3 != null)
                            {
                                content3.Content = alarmInfo[1];
                            }
                        }
                    }
                }
                for (int i = 0; i < 4; i++)
                {
                    // The vibration rows are offset by 4, so vibration alarm 0 fills
                    // labReportAlarm41, labReportAlarm42 and labReportAlarm43.
                    int index = i + 4;
                    Label content1 =
                        GetControlObject<Label>("labReportAlarm" + index.ToString() + "1");
                    if (content1 != null)
                    {
                        content1.Content = "";
                    }
                    Label content2 =
                        GetControlObject<Label>("labReportAlarm" + index.ToString() + "2");
                    if (content2 != null)
                    {
                        content2.Content = "";
                    }
                    Label content3 =
                        GetControlObject<Label>("labReportAlarm" + index.ToString() + "3");
                    if (content3 != null)
                    {
                        content3.Content = "";
                    }
                    if (_Report.VAlarmInfo != null && _Report.VAlarmInfo.Length > i)
                    {
                        string[] alarmInfo = _Report.VAlarmInfo[i];
                        if (alarmInfo != null && alarmInfo.Length >= 8)
                        {
                            if (content1 != null)
                            {
                                content1.Content = alarmInfo[0];
                            }
                            if (content2 != null)
                            {
                                content2.Content = alarmInfo[2];
                            }
                            if (content3 != null)
                            {
                                content3.Content = alarmInfo[1];
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Returns true when a present reading lies strictly outside its limits. Temperature is
        /// checked against LT and HT first, then vibration against LV and HV. A value equal to a
        /// limit is not an alarm: with HT 8, a reading of 8 passes and 8.1 alarms. Readings equal
        /// to Temperature_None are skipped.
        /// </summary>
        public bool IsAlarm(Report report, TerminalData data)
        {
            if (report == null || data == null)
            {
                return false;
            }
            if (data.Temperature != DeviceConfig.Temperature_None)
            {
                if (data.Temperature > report.HT)
                {
                    return true;
                }
                if (data.Temperature < report.LT)
                {
                    return true;
                }
            }
            if (data.Vibration != DeviceConfig.Temperature_None)
            {
                if (data.Vibration > report.HV)
                {
                    return true;
                }
                if (data.Vibration < report.LV)
                {
                    return true;
                }
            }
            return false;
        }
        #region 数据查询
        public void ShowData()
        {
            try
            {
                string deviceID = txtDataID.Text.Trim();
                int alarmOnly = ccbDataAlarm.IsChecked.GetValueOrDefault() ? 1 : 0;
                // BeginTime and EndTime are reread from the text boxes on every query. Text that
                // Convert.ToDateTime cannot parse throws, and the catch leaves the grid unchanged.
                BeginTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(txtDataBeginTime.Text.Trim()));
                EndTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(txtDataEndTime.Text.Trim()));
                string where = "";
                // Single quotes in the ID are doubled before it is placed in the filter, so A'B
                // becomes DeviceID = 'A''B'.
                if (!string.IsNullOrEmpty(deviceID))
                {
                    where += " DeviceID = '" + deviceID.Replace("'", "''") + "'";
                }
                if (alarmOnly == 1)
                {
                    // " and " is used only when a device filter is already present, giving "
                    // DeviceID = 'X' and Status = 1". Without one, the filter is just " Status =
                    // 1".
                    if (string.IsNullOrEmpty(where))
                    {
                        where += " Status = 1";
                    }
                    else
                    {
                        where += " and Status = 1";
                    }
                }
                // TotalCount is filled through the out parameter and drives the page count below.
                List<Report> reports = _AppServer.GetReports(PageIndex, PageSize, BeginTime, EndTime, where, out TotalCount);
                dgData.ItemsSource = reports.Select(a => new
                {
                    ID = a.ID,
                    DID = a.DeviceID + "-" + a.SerialID,
                    DType = "SYBEZO-" + a.GetDeviceTypeName(),
                    Count = a.DataCount,
                    Max = (a.V_Max != DeviceConfig.Temperature_None ? a.V_Max.ToString("F1") + "g" : "--g") + "\n" + a.GetStringTemperature(a.T_Max) + a.GetTemperatureUnit(),
                    Min = (a.V_Min != DeviceConfig.Temperature_None ? a.V_Min.ToString("F1") + "g" : "--g") + "\n" + a.GetStringTemperature(a.T_Min) + a.GetTemperatureUnit(),
                    BT = _AppServer.GetDateTime(a.BeginTime),
                    ET = _AppServer.GetDateTime(a.EndTime),
                    Status = a.Status == ReportStatus.Alarm ? Properties.Resources.l_087 : Properties.Resources.l_179,
                });
                dgData.Items.Refresh();
                pagerData.CurrentPage = PageIndex.ToString();
                // The page count rounds up: 45 reports at 20 per page gives 45/20 + 1 = 3 pages,
                // 40 gives exactly 2, and 0 gives "0".
                pagerData.TotalPage = TotalCount % PageSize > 0
                                          ? (TotalCount / PageSize + 1).ToString()
                                          : (TotalCount / PageSize).ToString();
            }
            catch (Exception ex)
            {
            }
        }
        #region 时间范围
        private void rbtnDataTime1_Checked(object sender, RoutedEventArgs e)
        {
            // The guard skips handling while _AppServer is null. Choosing the custom range only
            // re-enables the two text boxes, and their current text is used.
            if (_AppServer != null)
            {
                txtDataBeginTime.IsEnabled = true;
                txtDataEndTime.IsEnabled = true;
            }
        }
        /// <summary>
        /// 近一月
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbtnDataTime2_Checked(object sender, RoutedEventArgs e)
        {
            if (_AppServer != null)
            {
                // The range runs from one month back to one day ahead, so records from today fall
                // inside it. The text boxes are filled in "yyyy-MM-dd HH:mm:ss" format, which
                // ShowData parses back, and they are locked so the preset is not edited.
                BeginTime = DateTimeUtil.GetTimestamp(DateTime.Now.AddMonths(-1));
                EndTime = DateTimeUtil.GetTimestamp(DateTime.Now.AddDays(1));
                txtDataBeginTime.Text = DateTimeUtil.GetDateTime(BeginTime).ToString("yyyy-MM-dd HH:mm:ss");
                txtDataEndTime.Text = DateTimeUtil.GetDateTime(EndTime).ToString("yyyy-MM-dd HH:mm:ss");
                txtDataBeginTime.IsEnabled = false;
                txtDataEndTime.IsEnabled = false;
            }
        }
        /// <summary>
        /// 近三月
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbtnDataTime3_Checked(object sender, RoutedEventArgs e)
        {
            if (_AppServer != null)
            {
                // Same as the one-month preset, but starting three months back.
                BeginTime = DateTimeUtil.GetTimestamp(DateTime.Now.AddMonths(-3));
                EndTime = DateTimeUtil.GetTimestamp(DateTime.Now.AddDays(1));
                txtDataBeginTime.Text = DateTimeUtil.GetDateTime(BeginTime).ToString("yyyy-MM-dd HH:mm:ss");
                txtDataEndTime.Text = DateTimeUtil.GetDateTime(EndTime).ToString("yyyy-MM-dd HH:mm:ss");
                txtDataBeginTime.IsEnabled = false;
                txtDataEndTime.IsEnabled = false;
            }
        }
        /// <summary>
        /// 近半年
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbtnDataTime4_Checked(object sender, RoutedEventArgs e)
        {
            if (_AppServer != null)
            {
                // Same as the one-month preset, but starting six months back.
                BeginTime = DateTimeUtil.GetTimestamp(DateTime.Now.AddMonths(-6));
                EndTime = DateTimeUtil.GetTimestamp(DateTime.Now.AddDays(1));
                txtDataBeginTime.Text = DateTimeUtil.GetDateTime(BeginTime).ToString("yyyy-MM-dd HH:mm:ss");
                txtDataEndTime.Text = DateTimeUtil.GetDateTime(EndTime).ToString("yyyy-MM-dd HH:mm:ss");
                txtDataBeginTime.IsEnabled = false;
                txtDataEndTime.IsEnabled = false;
            }
        }
        #endregion

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDataSearch_Click(object sender, RoutedEventArgs e)
        {
            // A new search starts at its first page.
            PageIndex = 1;
            ShowData();
        }

        /// <summary>
        /// 翻页 第一页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pagerData_FirstPage(object sender, RoutedEventArgs e)
        {
            // No query is sent when the first page is already showing.
            if (PageIndex > 1)
            {
                PageIndex = 1;
                ShowData();
            }
        }

        /// <summary>
        /// 翻页 上一页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pagerData_PreviousPage(object sender, RoutedEventArgs e)
        {
            // PageIndex never goes below 1.
            if (PageIndex > 1)
            {
                PageIndex--;
                ShowData();
            }
        }

        /// <summary>
        /// 翻页 下一页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pagerData_NextPage(object sender, RoutedEventArgs e)
        {
            // TotalPage is the string ShowData last wrote to the pager. When it is "0" there is no
            // next page, so nothing happens.
            if (PageIndex > 0 && PageIndex < Convert.ToInt32(pagerData.TotalPage))
            {
                PageIndex++;
                ShowData();
            }
        }
        #endregion
    }
}
