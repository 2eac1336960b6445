/*
 * Turns the main window's settings controls into a DeviceConfig for the connected device and keeps
 * those controls consistent while the user edits them. GetConfig checks each field against limits
 * that depend on the device type and the chosen temperature unit. At the first failure it shows a
 * message and returns null; otherwise it fills a new DeviceConfig. The event handlers maintain the
 * shared state GetConfig reads: _TimeZone and _TimeZone_Min for the device clock, TemperatureUnit
 * and the temperature alarm list converted between ℃ and ℉, and the enabled state of the limit,
 * start-time, delay and LCD boxes. ShowConfigTemp lists the saved templates that match the device.
 */
using System;
using System.Windows;
using VibrationManage.Properties;
using System.Windows.Controls;
using System.Management;
using System.Windows.Threading;
using VibrationManage.Model;
using VibrationManage.Utils;
using System.IO.Ports;
using System.IO;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using Spire.Pdf;
using System.Drawing.Imaging;

namespace VibrationManage
{
    /// <summary>
    /// MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// get the configuration information.
        /// </summary>
        private DeviceConfig GetConfig()
        {
            // Every check returns null right after its message, so a caller gets either a fully
            // filled DeviceConfig or null. The outer catch turns any failed conversion, such as
            // non-numeric text in a box, into the generic l_169 message and null.
            try
            {
                // Hours, minutes and seconds are folded into seconds, e.g. 1 h 2 min 5 s gives
                // 3600 + 120 + 5 = 3725.
                int interval = Convert.ToInt32(cbbInterval_h.Text) * 60*60 + Convert.ToInt32(cbbInterval_m.Text) * 60 + Convert.ToInt32(cbbInterval_s.Text);
                int delayTime = Convert.ToInt32(cbbDelayTime_h.Text) * 60 * 60 + Convert.ToInt32(cbbDelayTime_m.Text) * 60 + Convert.ToInt32(cbbDelayTime_s.Text);

                if (_Device.DType == DeviceType.TDL06)
                {
                    // For TDL06 the interval must lie between 10 and 356400 seconds, which is 99
                    // hours; other device types skip this range check here.
                    if (interval < 10 || interval > 356400)
                    {
                        MessageBox.Show(Properties.Resources.l_160 + " [00:00:10 - " + GetTimeString(356400) + "] " + Properties.Resources.l_042, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        cbbInterval_h.Focus();
                        return null;
                    }
                    // The TDL06 start delay may be 0 to 259200 seconds, that is 72 hours.
                    if (delayTime < 0 || delayTime > 259200)
                    {
                        MessageBox.Show(Properties.Resources.l_161 + " [00:00:00 - " + GetTimeString(259200) + "] " + Properties.Resources.l_162, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        cbbDelayTime_h.Focus();
                        return null;
                    }
                }

                // The text is built as year/month/day hour:minute:second from six combo boxes and
                // is parsed only when the timed start option is selected.
                string strStartTime = cbbStartTime_y.Text.Trim() + "/" + cbbStartTime_mm.Text.Trim() + "/" + cbbStartTime_d.Text.Trim()
                + " " + cbbStartTime_h.Text.Trim() + ":" + cbbStartTime_m.Text.Trim() + ":" + cbbStartTime_s.Text.Trim();

                if (rbtStartup2.IsChecked == true)
                {
                    try
                    {
                        // A start time already in the past is accepted if the user answers Yes; No
                        // cancels the whole configuration.
                        if ((Convert.ToDateTime(strStartTime) - DateTime.Now).TotalSeconds < 0)
                        {
                            if (MessageBox.Show(Properties.Resources.l_163, Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            {
                                return null;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Reached when the assembled text is not a valid date, such as a day that
                        // does not exist in the chosen month.
                        MessageBox.Show(Properties.Resources.l_164, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        cbbStartTime_y.Focus();
                        return null;
                    }
                }


                // The LCD time is always computed, so non-numeric boxes fail through the outer
                // catch. It is checked against 10 to 240 seconds only when the second LCD option
                // is selected.
                int lcdTime = Convert.ToInt32(cbbLCD_m.Text) * 60 + Convert.ToInt32(cbbLCD_s.Text);
                if (rbtLCD2.IsChecked == true)
                {
                    if (lcdTime < 10 || lcdTime > 240)
                    {
                        MessageBox.Show(Properties.Resources.l_165 + " [00:00:10 - " + GetTimeString(240) + "] !", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        return null;
                    }
                }

                if (layoutTempAlarmSetting.Visibility == Visibility.Visible)
                {
                    // The limit checks run only when both limit boxes are enabled. After the alarm
                    // dialog disables one of them, neither box is range-checked here.
                    if (txtLT.IsEnabled && txtHT.IsEnabled)
                    {
                        // Empty text is rejected by moving the focus, without a message.
                        if (txtLT.Text == "")
                        {
                            txtLT.Focus();
                            return null;
                        }
                        if (txtHT.Text == "")
                        {
                            txtHT.Focus();
                            return null;
                        }

                        if (_Device.DType == DeviceType.TDL06)
                        {
                            if (rbtTemperatureUnit1.IsChecked == true)
                            {
                                // For TDL06 in Celsius both limits must lie in -40 to 85, and the
                                // low limit must be strictly below the high one, e.g. 20 and 20 is
                                // rejected.
                                if (!(_Device.DType != DeviceType.TDL06 || (Convert.ToDouble(txtLT.Text) >= -40 && Convert.ToDouble(txtLT.Text) <= 85
                           && Convert.ToDouble(txtHT.Text) >= -40 && Convert.ToDouble(txtHT.Text) <= 85 && Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text))))
                                {
                                    MessageBox.Show(Properties.Resources.l_157 + " [-40-85]℃！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    txtLT.Focus();
                                    return null;
                                }
                            }
                            else
                            {
                                // The Fahrenheit range is the Celsius range converted: -40 ℃ stays
                                // -40 ℉, and 85 × 1.8 + 32 = 185 ℉.
                                if (!(_Device.DType != DeviceType.TDL06 || (Convert.ToDouble(txtLT.Text) >= -40 && Convert.ToDouble(txtLT.Text) <= 185
                           && Convert.ToDouble(txtHT.Text) >= -40 && Convert.ToDouble(txtHT.Text) <= 185 && Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text))))
                                {
                                    MessageBox.Show(Properties.Resources.l_157 + " [-40-185]℉！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    txtLT.Focus();
                                    return null;
                                }
                            }

                            #region 校验温度报警阈值
                            // The box limits must stay at least 0.5 inside the enabled limits of
                            // the second alarm entry. For example, with entry L = -20, a low limit
                            // of -19.6 differs by 0.4 and is rejected, while -19 passes. With
                            // fewer than two entries this check is skipped.
                            if (TemperatureAlarmList != null)
                            {
                                if (TemperatureAlarmList.Count > 1)
                                {
                                    AlarmSetting tempSetting = TemperatureAlarmList[1];
                                    if (tempSetting.L_Enable)
                                    {
                                        if (Convert.ToDouble(txtLT.Text) <= tempSetting.L || Math.Abs(Convert.ToDouble(txtLT.Text) - tempSetting.L) < 0.5)
                                        {
                                            MessageBox.Show(Properties.Resources.l_444, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                            return null;
                                        }
                                    }
                                    if (tempSetting.H_Enable)
                                    {
                                        if (Convert.ToDouble(txtHT.Text) >= tempSetting.H || Math.Abs(Convert.ToDouble(txtHT.Text) - tempSetting.H) < 0.5)
                                        {
                                            MessageBox.Show(Properties.Resources.l_445, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                            return null;
                                        }
                                    }

                                }
                            }
                            #endregion
                        }
                        else
                        {
                            if (rbtTemperatureUnit1.IsChecked == true)
                            {
                                // Other device types allow -30 to 60 ℃. The ℉ range below is the
                                // same span converted: -30 × 1.8 + 32 = -22 and 60 × 1.8 + 32 =
                                // 140.
                                if (!(Convert.ToDouble(txtLT.Text) >= -30 && Convert.ToDouble(txtLT.Text) <= 60
                           && Convert.ToDouble(txtHT.Text) >= -30 && Convert.ToDouble(txtHT.Text) <= 60 && Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text)))
                                {
                                    MessageBox.Show(Properties.Resources.l_157 + " [-30-60]℃！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    txtLT.Focus();
                                    return null;
                                }
                            }
                            else
                            {
                                if (!(Convert.ToDouble(txtLT.Text) >= -22 && Convert.ToDouble(txtLT.Text) <= 140
                           && Convert.ToDouble(txtHT.Text) >= -22 && Convert.ToDouble(txtHT.Text) <= 140 && Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text)))
                                {
                                    MessageBox.Show(Properties.Resources.l_157 + " [-22-140]℉！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    txtLT.Focus();
                                    return null;
                                }
                            }
                        }
                    }

                }

                #region 温度偏移值

                // When the calibration box is disabled, Temperature_None is stored as the
                // calibration and no range is checked.
                double tempcalib = DeviceConfig.Temperature_None;
                if (txtTemperatureCalibration.IsEnabled)
                {
                    tempcalib = Convert.ToDouble(txtTemperatureCalibration.Text);
                    // The ℉ bound of 9 is 5 ℃ scaled by 1.8, with no +32, because the offset is a
                    // difference and not a temperature.
                    if (rbtTemperatureUnit1.IsChecked == true)
                    {
                        if (!(tempcalib >= -5 && tempcalib <= 5))
                        {
                            MessageBox.Show(Properties.Resources.l_166 + " [-5-5]℃!", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            return null;
                        }
                    }
                    else
                    {
                        if (!(tempcalib >= -9 && tempcalib <= 9))
                        {
                            MessageBox.Show(Properties.Resources.l_166 + " [-9-9]℉!", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            return null;
                        }
                    }
                }
                #endregion

                // Trigger mode (index 1) needs the acceleration alarm checked with a threshold
                // above zero.
                if (ccbAccelerationMode.SelectedIndex == 1)
                {
                    if (ccbHA.IsChecked !=true||Convert.ToInt32(txtHA.Text) <= 0)
                    {
                        MessageBox.Show(Properties.Resources.l_472, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        return null;
                    }
                }
                // In either mode, a checked threshold outside 0 to 16 is rejected.
                if (ccbHA.IsChecked==true)
                {
                    int ha = Convert.ToInt32(txtHA.Text);
                    if (ha < 0 ||  ha > 16)
                    {
                        MessageBox.Show(Properties.Resources.l_473, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        return null;
                    }
                }

                #region 描述

                int descLen = 0;
                #region 获取设备描述长度
                if (AppServer.AppLanguage == "zh-CN")
                {
                    if (_Device.DType == DeviceType.TDL06) // PDF226(TDL06) 描述长度55个中文字符
                    {
                        descLen = 55;
                    }
                    else//PDF225(TDL05)
                    {
                        descLen = 27; // 描述长度27个中文字符
                    }
                }
                else
                {
                    if (_Device.DType == DeviceType.TDL06) // PDF226(TDL06) 描述长度110个字母或数字
                    {
                        descLen = 110;
                    }
                    else//PDF225(TDL05)
                    {
                        descLen = 55;// 描述长度55个个字母或数字
                    }
                }
                #endregion
                // The limit applies to the trimmed text, which is the same string later stored in
                // Description. The limit number is inserted into the l_168 message.
                if (txtDescription.Text.Trim().Length > descLen)
                {
                    MessageBox.Show(String.Format(Properties.Resources.l_168, descLen), Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return null;
                }
                #endregion

                // Fields that are set below only under a condition keep whatever the DeviceConfig
                // constructor gave them when that condition is false.
                DeviceConfig config = new DeviceConfig(_Device);
                // Selecting rbtTemperatureUnit2 gives 1 and anything else gives 0; this is the
                // same encoding used by TemperatureUnit and passed to AlarmSettingWindow.
                config.TemperatureUnit = rbtTemperatureUnit2.IsChecked == true ? 1 : 0;

                double high = DeviceConfig.Temperature_None, low = DeviceConfig.Temperature_None;
                // A disabled limit box is stored as Temperature_None. The box values are written
                // into the window's first alarm entry, so that list changes too. The config
                // receives a new list holding Clone() of every entry.
                if (layoutTempAlarmSetting.Visibility == Visibility.Visible)
                {
                    high = txtHT.IsEnabled? Convert.ToDouble(txtHT.Text):DeviceConfig.Temperature_None;
                    low = txtLT.IsEnabled? Convert.ToDouble(txtLT.Text):DeviceConfig.Temperature_None;
                    if (TemperatureAlarmList.Count > 0)
                    {
                        TemperatureAlarmList[0].H = high;
                        TemperatureAlarmList[0].L = low;
                    }
                    config.TemperatureAlarmList = new List<AlarmSetting>();
                    foreach (AlarmSetting tempItem in TemperatureAlarmList)
                    {
                        config.TemperatureAlarmList.Add((AlarmSetting)tempItem.Clone());
                    }

                }

                config.Interval = interval;
                config.DelayTime = delayTime;
                config.Timezone = new int[2];
                // "UTC" maps to 0 hours. Other entries lose a leading plus sign before parsing,
                // e.g. "+8" gives 8, and negative entries parse directly. Timezone[0] holds whole
                // hours only.
                if (cbbTimeZone.Text == "UTC")
                {
                    config.Timezone[0] = 0;
                }
                else
                {
                    config.Timezone[0] = Convert.ToInt32(cbbTimeZone.Text.Replace("+", ""));
                }
                // DST is always sent as 0.
                config.DST = 0;
                // The stop-by-button flag is set to true only when the check box is cleared; when
                // it is checked, the constructor's value stays.
                if (ccbButtonStop.IsChecked == false) config.IsButtonStop = true;
                config.PDFLanguage = _AppServer.AppSetting.SysLanguage;

                // The device clock is the current UTC time moved by the chosen hours and signed
                // minutes. This is the same value the time zone handlers show in txtDateTime.
                config.DeviceDateTime = DateTimeUtil.GetTimestamp(DateTime.UtcNow.AddHours(_TimeZone).AddMinutes(_TimeZone_Min));
                // Timezone[1] takes the selected minute entry unsigned; only _TimeZone_Min carries
                // the sign of the hour offset.
                config.Timezone[1] = Convert.ToInt32(cbbTimeZoneMinute.SelectedValue);

                // zh-CN always uses format 2, whatever the time format box says. Other languages
                // use DMY_M for index 1 and 0 otherwise.
                if (AppServer.AppLanguage == "zh-CN")
                {
                    config.TimeFormat = 2;
                }
                else if (cbbTimeFormat.SelectedIndex == 1)
                {
                    config.TimeFormat = (int)TimeFormatType.DMY_M;
                }
                else
                {
                    config.TimeFormat = 0;
                }
                // ChartSet is set only for index 1. In trigger mode the chart box has a single
                // entry at index 0, so this branch applies only in interval mode.
                if (cbbChartSet.SelectedIndex == 1)
                {
                    config.ChartSet = 1;
                }

                config.TemperatureCalibration = tempcalib;

                // StartTime is -1 for a start without a fixed time. Otherwise it is the timestamp
                // of the same start text that was validated above.
                if (rbtStartup2.IsChecked == true)
                {
                    config.StartTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(strStartTime));
                }
                else
                {
                    config.StartTime = -1;
                }
                // LCD ends up -1 when its layout is hidden, 0 for the first LCD option, and the
                // checked 10 to 240 seconds for the second option.
                config.LCD = -1;
                if (layoutLCD.Visibility == Visibility.Visible)
                {
                    if (rbtLCD2.IsChecked == true)
                    {
                        config.LCD = lcdTime;
                    }
                    else
                    {
                        config.LCD = 0;
                    }
                }

                // Repeat start, full coverage and PDF temperature stop are written as 1 or 0 only
                // when their layouts are visible.
                if(layoutRepeateStart.Visibility == Visibility.Visible)
                {
                    if (ccbRepeateStart.IsChecked == true)
                    {
                        config.RepeateStart = 1;
                    }
                    else
                    {
                        config.RepeateStart = 0;
                    }
                }

                if (layoutFullCoverage.Visibility == Visibility.Visible)
                {
                    if (ccbFullCoverage.IsChecked == true)
                    {
                        config.FullCoverage = 1;
                    }
                    else
                    {
                        config.FullCoverage = 0;
                    }
                }
                

                if (layoutPdfTempStop.Visibility == Visibility.Visible)
                {
                    if (ccbPdfTempStop.IsChecked == true)
                    {
                        config.PdfTempStop = 1;
                    }
                    else
                    {
                        config.PdfTempStop = 0;
                    }
                }

                // Any "Hz" in the selected value is removed before parsing, e.g. a value of
                // "100Hz" gives 100.
                config.AccelerationSamplingRate = Convert.ToInt32(ccbAccelerationSamplingRate.SelectedValue.ToString().Replace("Hz",""));
                config.AccelerationMode = ccbAccelerationMode.SelectedIndex == 1 ? AccelerationMode.Trigger : AccelerationMode.Interval;
                // The threshold is stored only when the alarm is enabled; otherwise
                // HighAcceleration keeps its constructor value.
                config.IsOpenAccelerationAlarm = ccbHA.IsChecked == true;
                if (ccbHA.IsChecked == true)
                {                    
                    config.HighAcceleration = Convert.ToInt32(txtHA.Text);
                }
                
              
                config.Description = txtDescription.Text.Trim();
                return config;
            }
            catch (Exception)
            {
                MessageBox.Show(Properties.Resources.l_169, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return null;
            }
        }

        /// <summary>
        /// show the configuration file to comboBox.
        /// </summary>
        private void ShowConfigTemp()
        {
            try
            {
                // Without a device there is no type or firmware version to match, so the template
                // list is left as it is.
                if (_Device == null)
                {
                    return;
                }
                string[] files = Directory.GetFiles(ConfigTempFilePath);
                List<string> configTempFiles = new List<string>();
                for (int i = 0; i < files.Length; i++)
                {
                    // The directory is cut off at the last backslash and the extension at the last
                    // dot. A name with no dot makes Substring throw, and the catch then leaves the
                    // combo box unchanged.
                    string fileName = files[i].Substring(files[i].LastIndexOf("\\") + 1);
                    fileName = fileName.Substring(0, fileName.LastIndexOf("."));

                    // A template matches when its name contains the device type and firmware
                    // version, each followed by a dash.
                    if (fileName.IndexOf(_Device.DType.ToString() + "-" + _Device.FirmwareVersion.ToString() + "-") != -1)
                    {
                        configTempFiles.Add(fileName);
                    }
                }
                // The last matching name in the order Directory.GetFiles returned is preselected;
                // with no match, the combo box is emptied.
                if (configTempFiles.Count > 0)
                {
                    cbbConfig.ItemsSource = configTempFiles.ToArray();
                    cbbConfig.SelectedIndex = configTempFiles.Count - 1;
                }
                else
                {
                    cbbConfig.ItemsSource = null;
                }
            }
            catch (Exception)
            {
            }
        }

        private void cbbTimeZone_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any exception, such as SelectedValue being null before anything is selected, is
            // ignored and the previous offsets remain.
            try
            {
                // "UTC" is read as 0 and a leading "+" is dropped, so "+8" becomes 8 and "-5"
                // stays -5.
                string result = cbbTimeZone.SelectedValue.ToString();
                if (result == "UTC")
                {
                    result = "0";
                }
                result = result.Replace("+", "");

                _TimeZone = Convert.ToDouble(result);
                // The minute offset takes the sign of the hour offset. An hour of -3 with 30
                // minutes becomes -30, and the preview is UTC minus 3 h 30 min. An hour of 0
                // counts as positive.
                if (_TimeZone >= 0)
                {
                    _TimeZone_Min = Math.Abs(_TimeZone_Min);
                }
                else
                {
                    _TimeZone_Min = Math.Abs(_TimeZone_Min) * -1;
                }
                // Refreshes the device-time preview using the window's TimeFormat.
                txtDateTime.Text = DateTime.UtcNow.AddHours(_TimeZone).AddMinutes(_TimeZone_Min).ToString(TimeFormat);
            }
            catch (Exception)
            {
            }
        }

        private void cbbTimeZoneMinute_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Applies the same sign rule when the minute entry changes. Both handlers are
                // needed because either selection can change first.
                _TimeZone_Min = Convert.ToInt32(cbbTimeZoneMinute.SelectedValue.ToString());
                if (_TimeZone >= 0)
                {
                    _TimeZone_Min = Math.Abs(_TimeZone_Min);
                }
                else
                {
                    _TimeZone_Min = Math.Abs(_TimeZone_Min) * -1;
                }
                txtDateTime.Text = DateTime.UtcNow.AddHours(_TimeZone).AddMinutes(_TimeZone_Min).ToString(TimeFormat);
            }
            catch (Exception)
            {
            }
        }

        private void rbtTemperatureUnit1_Checked(object sender, RoutedEventArgs e)
        {
            // The TemperatureUnit guard stops a repeated Checked event from converting the values
            // twice. It is set after the try block. A limit box that is empty (disabled) is left
            // as it is, and the labels and alarm list are still converted.
            if(TemperatureUnit == 0){ return; }
            try
            {
                double lowtemp, hightemp;
                if (double.TryParse(txtLT.Text, out lowtemp))
                {
                    // Converts Fahrenheit to Celsius, rounded to one decimal, e.g. 77 ℉ gives (77
                    // − 32) / 1.8 = 25.0 ℃.
                    txtLT.Text = Math.Round((lowtemp - 32) / 1.8, 1) + "";
                }
                if (double.TryParse(txtHT.Text, out hightemp))
                {
                    txtHT.Text = Math.Round((hightemp - 32) / 1.8, 1) + "";
                }
                // The labels show the ℃ ranges that GetConfig enforces: -40 to 85 for TDL06 and
                // -30 to 60 otherwise.
                labTemperatureCalibration.Content = "[-5,5]℃";
                labHT.Content = "[-30,60]℃";
                if (_Device != null && _Device.DType == DeviceType.TDL06)
                {
                    labHT.Content = "[-40,85]℃";
                }

                #region 温度报警相关
                // Every alarm entry is converted, whether or not its limits are enabled. This
                // keeps the list in the same unit as the text boxes, which AlarmSettingWindow
                // receives and GetConfig compares against.
                if (TemperatureAlarmList != null && TemperatureAlarmList.Count > 0)
                {
                    foreach (var item in TemperatureAlarmList)
                    {
                        item.H = Math.Round((item.H - 32) / 1.8, 1);
                        item.L = Math.Round((item.L - 32) / 1.8, 1);
                    }
                }
                #endregion
            }
            catch (Exception)
            {
            }
            TemperatureUnit = 0;
        }

        private void rbtTemperatureUnit2_Checked(object sender, RoutedEventArgs e)
        {
            if (TemperatureUnit == 1) { return; }
            try
            {
                double lowtemp, hightemp;
                // Converts Celsius to Fahrenheit, for example 25 ℃ → 25 × 1.8 + 32 = 77.0 ℉. An
                // empty limit box is left as it is; the labels and alarm list are still converted.
                if (double.TryParse(txtLT.Text, out lowtemp))
                {
                    txtLT.Text = Math.Round(lowtemp * 1.8 + 32, 1) + "";
                }
                if (double.TryParse(txtHT.Text, out hightemp))
                {
                    txtHT.Text = Math.Round(hightemp * 1.8 + 32, 1) + "";
                }
                // The ℉ labels match the ranges GetConfig checks: -22 to 140, and -40 to 185 for
                // TDL06.
                labTemperatureCalibration.Content = "[-9,9]℉";
                labHT.Content = "[-22,140]℉";
                if (_Device != null && _Device.DType == DeviceType.TDL06)
                {
                    labHT.Content =  "[-40,185]℉";
                }

                #region 温度报警相关
                if (TemperatureAlarmList != null && TemperatureAlarmList.Count > 0)
                {
                    foreach (var item in TemperatureAlarmList)
                    {
                        // The list is converted together with the boxes, so the 0.5 margin check
                        // in GetConfig compares values in a single unit.
                        item.H = Math.Round(item.H * 1.8 + 32, 1);
                        item.L = Math.Round(item.L * 1.8 + 32, 1);
                    }
                }
                #endregion
            }
            catch (Exception)
            {
            }
            TemperatureUnit = 1;
        }

        private void cbbTimeFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void rbtLCD1_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // With the first LCD option the minute and second boxes are disabled. GetConfig
                // then stores LCD as 0 and does not range-check their values.
                cbbLCD_m.IsEnabled = false;
                cbbLCD_s.IsEnabled = false;
            }
            catch (Exception)
            {
            }
        }

        private void rbtLCD2_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                cbbLCD_m.IsEnabled = true;
                cbbLCD_s.IsEnabled = true;
            }
            catch (Exception)
            {
            }
        }

        private void rbtStartup1_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Immediate start disables the six start-time boxes and enables the delay boxes;
                // GetConfig then stores StartTime as -1 and sends the delay.
                cbbStartTime_y.IsEnabled = false;
                cbbStartTime_mm.IsEnabled = false;
                cbbStartTime_d.IsEnabled = false;
                cbbStartTime_h.IsEnabled = false;
                cbbStartTime_m.IsEnabled = false;
                cbbStartTime_s.IsEnabled = false;

                cbbDelayTime_h.IsEnabled = true;
                cbbDelayTime_m.IsEnabled = true;
                cbbDelayTime_s.IsEnabled = true;
            }
            catch (Exception)
            {
            }
        }

        private void rbtStartup2_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                cbbStartTime_y.IsEnabled = true;
                cbbStartTime_mm.IsEnabled = true;
                cbbStartTime_d.IsEnabled = true;
                cbbStartTime_h.IsEnabled = true;
                cbbStartTime_m.IsEnabled = true;
                cbbStartTime_s.IsEnabled = true;

                // Timed start disables the delay boxes and resets each one to its first entry, so
                // the delay sent with a timed start comes from index 0.
                cbbDelayTime_h.IsEnabled = false;
                cbbDelayTime_m.IsEnabled = false;
                cbbDelayTime_s.IsEnabled = false;
                cbbDelayTime_h.SelectedIndex = 0;
                cbbDelayTime_m.SelectedIndex = 0;
                cbbDelayTime_s.SelectedIndex = 0;

                // The boxes are set by index from the current local time. Year index 0 corresponds
                // to 2018, months and days are 1-based so one is subtracted, and hours, minutes
                // and seconds map directly, e.g. minute 7 gives index 7.
                cbbStartTime_y.SelectedIndex = DateTime.Now.Year - 2018;
                cbbStartTime_mm.SelectedIndex = DateTime.Now.Month - 1;
                cbbStartTime_d.SelectedIndex = DateTime.Now.Day - 1;
                cbbStartTime_h.SelectedIndex = DateTime.Now.Hour;
                cbbStartTime_m.SelectedIndex = DateTime.Now.Minute;
                cbbStartTime_s.SelectedIndex = DateTime.Now.Second;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 加速度模式 选择变化时
        /// 变化后，需要对绘图下拉菜单进行初始化
        /// </summary>
        private void ccbAccelerationMode_SelectionChanged(object sender, System.EventArgs e)
        {
            try
            {
                // Interval mode offers two chart choices (l_149, l_150). Trigger mode offers only
                // l_150, and resetting the index to 0 keeps the selection inside the new list.
                if (ccbAccelerationMode.SelectedIndex == 0)
                {
                    cbbChartSet.ItemsSource = new string[] { Properties.Resources.l_149, Properties.Resources.l_150 };
                    cbbChartSet.SelectedIndex = 0;
                }
                else
                {
                    cbbChartSet.ItemsSource = new string[] { Properties.Resources.l_150 };
                    cbbChartSet.SelectedIndex = 0;
                }

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 完全覆盖
        /// </summary>
        private void ccbFullCoverage_Click(object sender, RoutedEventArgs e)
        {
            // Only checking the box brings up the prompt; unchecking it leaves the alarm lists as
            // they are. Declining the prompt unchecks the box again.
            if ((bool)ccbFullCoverage.IsChecked)
            {
                if (MessageBox.Show(Properties.Resources.l_439, Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    //将温度报警项，“持续时间”改为0
                    if (TemperatureAlarmList != null)
                    {
                        // For each enabled low or high limit in both the temperature and vibration
                        // lists, the alarm type and delay time are set to 0; disabled limits keep
                        // their values.
                        foreach (var item in TemperatureAlarmList)
                        {
                            if (item.L_Enable)
                            {
                                item.L_AlarmType = 0;
                                item.L_DelayTime = 0;
                            }
                            if (item.H_Enable)
                            {
                                item.H_AlarmType = 0;
                                item.H_DelayTime = 0;
                            }
                        }
                    }
                    //将振动报警项，“持续时间”改为0
                    if (VibrationAlarmList != null)
                    {
                        foreach (var item in VibrationAlarmList)
                        {
                            if (item.L_Enable)
                            {
                                item.L_AlarmType = 0;
                                item.L_DelayTime = 0;
                            }
                            if (item.H_Enable)
                            {
                                item.H_AlarmType = 0;
                                item.H_DelayTime = 0;
                            }
                        }
                    }

                }
                else
                {
                    ccbFullCoverage.IsChecked = false;
                }
            }
        }

        private void btnTempAlarmSetting_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled while the modal dialog is open and enabled again afterwards,
            // whether the dialog was accepted or not.
            btnTempAlarmSetting.IsEnabled = false;
            // Without a device the dialog opens as TDL05. The unit code, 1 for ℉ and 0 otherwise,
            // matches the unit the values in TemperatureAlarmList are currently held in.
            AlarmSettingWindow win = new AlarmSettingWindow(_Device != null ? _Device.DType : DeviceType.TDL05, "Temperature", rbtTemperatureUnit2.IsChecked == true ? 1 : 0, TemperatureAlarmList);
            if (win.ShowDialog() == true)
            {
                // On OK the window's alarm list is replaced by the dialog's list; on cancel the
                // old list stays.
                TemperatureAlarmList = win._AlarmSettingList;
                if (TemperatureAlarmList != null && TemperatureAlarmList.Count > 0)
                {
                    // The first entry's limits fill the text boxes. A disabled limit, or one
                    // holding Temperature_None, clears and disables its box, which makes GetConfig
                    // skip the range checks and send Temperature_None for that limit.
                    if (TemperatureAlarmList[0].L_Enable && TemperatureAlarmList[0].L != DeviceConfig.Temperature_None)
                    {
                        txtLT.Text = TemperatureAlarmList[0].L.ToString();
                        txtLT.IsEnabled = true;
                    }
                    else
                    {
                        txtLT.Text = "";
                        txtLT.IsEnabled = false;
                    }
                    if (TemperatureAlarmList[0].H_Enable && TemperatureAlarmList[0].H != DeviceConfig.Temperature_None)
                    {
                        txtHT.Text = TemperatureAlarmList[0].H.ToString();
                        txtHT.IsEnabled = true;
                    }
                    else
                    {
                        txtHT.Text = "";
                        txtHT.IsEnabled = false;
                    }
                }

                // The new list may carry non-zero delays, so the full coverage prompt is shown
                // again. Yes zeroes the delays the same way ccbFullCoverage_Click does, and No
                // unchecks full coverage.
                if ((bool)ccbFullCoverage.IsChecked)
                {
                    if (MessageBox.Show(Properties.Resources.l_437+":"+ Properties.Resources.l_439, Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        //将温度报警项，“持续时间”改为0
                        if (TemperatureAlarmList != null)
                        {
                            foreach (var item in TemperatureAlarmList)
                            {
                                if (item.L_Enable)
                                {
                                    item.L_AlarmType = 0;
                                    item.L_DelayTime = 0;
                                }
                                if (item.H_Enable)
                                {
                                    item.H_AlarmType = 0;
                                    item.H_DelayTime = 0;
                                }
                            }
                        }
                        //将振动报警项，“持续时间”改为0
                        if (VibrationAlarmList != null)
                        {
                            foreach (var item in VibrationAlarmList)
                            {
                                if (item.L_Enable)
                                {
                                    item.L_AlarmType = 0;
                                    item.L_DelayTime = 0;
                                }
                                if (item.H_Enable)
                                {
                                    item.H_AlarmType = 0;
                                    item.H_DelayTime = 0;
                                }
                            }
                        }

                    }
                    else
                    {
                        ccbFullCoverage.IsChecked = false;
                    }
                }
            }
            btnTempAlarmSetting.IsEnabled = true;
        }

       
    }
}
