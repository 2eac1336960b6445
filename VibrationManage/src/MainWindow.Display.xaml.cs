/*
 * Shows the main window's panels and fills them from data: ShowMenu switches between panel grids,
 * ShowStatistical writes one report's summary into the device labels, and ShowConfig loads a
 * DeviceConfig into the configuration form. btnDisConnection_Click detaches the current device and
 * restarts _AppServer, and SetStatus posts a status message to the UI thread. In DeviceConfig and
 * Report, a value of -1 or DeviceConfig.Temperature_None means the value is not there, and the
 * display hides or disables the matching controls or shows "--".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Media;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using VibrationManage.Model;
using VibrationManage.Utils;

namespace VibrationManage
{
	public partial class MainWindow : Window, IComponentConnector, IStyleConnector
	{
		/// <summary>
		/// Index i picks one panel, 0 through 7. Panels 1 and 2 are shown only while btnReport or
		/// btnConfig is enabled. If that button is disabled, the method returns after hiding
		/// gDevice and gReport (and gConfig for i == 2), so later panels keep whatever visibility
		/// they had.
		/// </summary>
		public void ShowMenu(int i)
		{
			gDevice.Visibility = ((i == 0) ? Visibility.Visible : Visibility.Hidden);
			gReport.Visibility = Visibility.Hidden;
			if (i == 1)
			{
				if (!btnReport.IsEnabled)
				{
					return;
				}
				// The report view is rebuilt from _Report each time it is opened, before it
				// becomes visible.
				ShowReport(_Report);
				gReport.Visibility = Visibility.Visible;
			}
			gConfig.Visibility = Visibility.Hidden;
			if (i == 2)
			{
				if (!btnConfig.IsEnabled)
				{
					return;
				}
				gConfig.Visibility = Visibility.Visible;
			}
			gData.Visibility = ((i == 3) ? Visibility.Visible : Visibility.Hidden);
			gImportExport.Visibility = ((i == 4) ? Visibility.Visible : Visibility.Hidden);
			gBackup.Visibility = ((i == 5) ? Visibility.Visible : Visibility.Hidden);
			gSetting.Visibility = ((i == 6) ? Visibility.Visible : Visibility.Hidden);
			gInfo.Visibility = ((i == 7) ? Visibility.Visible : Visibility.Hidden);
		}

		/// <summary>
		/// The button is disabled first so it can't be clicked again while this runs. The finally
		/// block turns it back on in every path, including the early return when the user declines.
		/// </summary>
		private void btnDisConnection_Click(object sender, RoutedEventArgs e)
		{
			btnDisConnection.IsEnabled = false;
			try
			{
				// Confirmation is asked only while _AppServer reports IsReadWrite, and answering
				// No cancels the whole disconnect.
				if (_AppServer.IsReadWrite)
				{
					if (MessageBox.Show(Properties.Resources.l_266, Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
					{
						btnDisConnection.IsEnabled = true;
						return;
					}
				}
				// The device is removed, the server is disposed, and then it is started again, in
				// that order. Any exception from these steps is caught and shown as a message box.
				_AppServer.RemoveDevice(false);
				_AppServer.Dispose();
				_AppServer.Start();
			}
			catch (Exception)
			{
				MessageBox.Show(Properties.Resources.l_267, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
			}
			finally
			{
				btnDisConnection.IsEnabled = true;
			}
		}

		/// <summary>
		/// Null or empty messages are ignored, so the last status stays on screen. BeginInvoke
		/// queues the update on the UI thread without waiting, which lets this be called from any
		/// thread.
		/// </summary>
		public void SetStatus(string statusMsg)
		{
			if (string.IsNullOrEmpty(statusMsg))
			{
				return;
			}
			Dispatcher.BeginInvoke(new Action(delegate()
			{
				labStatus.Content = statusMsg;
				// Records when the visible status was last set.
				LastStatusTime = DateTime.Now;
			}));
		}

		/// <summary>
		/// Shows one report's statistics, or resets every field to "--" when report is null, and
		/// remembers what is shown in _LastDeviceReport.
		/// </summary>
		public void ShowStatistical(Report report)
		{
			try
			{
				if (report != null)
				{
					labDeviceBeginTime.Content = _AppServer.GetDateTime(report.BeginTime);
					labDeviceEndTime.Content = _AppServer.GetDateTime(report.EndTime);
					labDeviceTotalData.Content = report.DataCount;
					labDeviceTotalTime.Content = _AppServer.GetTimeSpan(TimeSpan.FromMilliseconds(report.TotalTime));
					// Temperature_None is also used as the missing-value marker for the vibration
					// fields. For example, V_Max 2.345 shows as "2.3g  " followed by the
					// temperature. The unit is appended even when the temperature part is "--".
					labDeviceMAX.Content = ((report.V_Max != DeviceConfig.Temperature_None) ? report.V_Max.ToString("F1") : "--") + "g  " + ((report.T_Max != DeviceConfig.Temperature_None) ? report.GetStringTemperature(report.T_Max) : "--") + report.GetTemperatureUnit();
					labDeviceMIN.Content = ((report.V_Min != DeviceConfig.Temperature_None) ? report.V_Min.ToString("F1") : "--") + "g  " + ((report.T_Min != DeviceConfig.Temperature_None) ? report.GetStringTemperature(report.T_Min) : "--") + report.GetTemperatureUnit();
					labDeviceAVGT.Content = ((report.V_Average != DeviceConfig.Temperature_None) ? report.V_Average.ToString("F1") : "--") + "g  " + ((report.T_Average != DeviceConfig.Temperature_None) ? report.GetStringTemperature(report.T_Average) : "--") + report.GetTemperatureUnit();
					labDeviceMKT.Content = ((report.MKT != DeviceConfig.Temperature_None) ? report.GetStringTemperature(report.MKT) : "--") + report.GetTemperatureUnit();
					labDeviceStartDelay.Content = _AppServer.GetTimeSpan(TimeSpan.FromSeconds(report.StartDelay));
					labDeviceLogInterval.Content = _AppServer.GetTimeSpan(TimeSpan.FromSeconds(report.LogInterval));
					// Start modes other than Immediately and NFC fall back to the l_151 text.
					string startModeText = Properties.Resources.l_151;
					if (report.StartMode == StartMode.Immediately)
					{
						startModeText = Properties.Resources.l_152;
					}
					else if (report.StartMode == StartMode.NFC)
					{
						startModeText = Properties.Resources.l_433;
					}
					labDeviceStartMode.Text = startModeText;
					// Stop modes not matched below keep the l_153 text.
					string stopModeText = Properties.Resources.l_153;
					if (report.StopMode == StopMode.LowTemp)
					{
						stopModeText = Properties.Resources.l_154;
					}
					else if (report.StopMode == StopMode.FullMemory)
					{
						stopModeText = Properties.Resources.l_155;
					}
					else if (report.StopMode == StopMode.ButtonStop)
					{
						stopModeText = Properties.Resources.l_156;
					}
					else if (report.StopMode == StopMode.ShockAlarm)
					{
						stopModeText = Properties.Resources.l_434;
					}
					else if (report.StopMode == StopMode.Internal)
					{
						stopModeText = Properties.Resources.l_457;
					}
					else if (report.StopMode == StopMode.Shaking)
					{
						stopModeText = Properties.Resources.l_458;
					}
					else if (report.StopMode == StopMode.ForceStop)
					{
						stopModeText = Properties.Resources.l_435;
					}
					else if (report.StopMode == StopMode.NFC)
					{
						stopModeText = Properties.Resources.l_459;
					}
					labDeviceStopMode.Text = stopModeText;
					labDeviceDescription.Text = report.Description;
					_LastDeviceReport = report;
				}
				else
				{
					labDeviceBeginTime.Content = "--";
					labDeviceEndTime.Content = "--";
					// Total data resets to the number 0 rather than "--".
					labDeviceTotalData.Content = 0;
					labDeviceTotalTime.Content = "--";
					labDeviceMAX.Content = "--";
					labDeviceMIN.Content = "--";
					labDeviceAVGT.Content = "--";
					labDeviceMKT.Content = "--";
					labDeviceStartDelay.Content = "--";
					labDeviceLogInterval.Content = "--";
					labDeviceStartMode.Text = "--";
					labDeviceStopMode.Text = "--";
					labDeviceDescription.Text = "";
					_LastDeviceReport = null;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
			}
		}

		/// <summary>
		/// Fills the configuration form from config. Features marked with -1 have their controls
		/// hidden or disabled. Any exception is caught and ignored, so a failure partway leaves the
		/// form partly filled.
		/// </summary>
		private void ShowConfig(DeviceConfig config)
		{
			try
			{
				txtID.Text = config.ID;
				// Unit 1 selects the second radio button, and any other value selects the first.
				if (config.TemperatureUnit == 1)
				{
					rbtTemperatureUnit2.IsChecked = true;
				}
				else
				{
					rbtTemperatureUnit1.IsChecked = true;
				}
				cbbInterval_h.IsEnabled = false;
				cbbInterval_m.IsEnabled = false;
				cbbInterval_s.IsEnabled = false;
				// An interval of -1 leaves the three boxes disabled with their old selections.
				// Otherwise elements 0, 1 and 2 from GetTime go to the _h, _m and _s boxes.
				if (config.Interval > -1)
				{
					cbbInterval_h.IsEnabled = true;
					cbbInterval_m.IsEnabled = true;
					cbbInterval_s.IsEnabled = true;
					cbbInterval_h.SelectedIndex = GetTime(config.Interval)[0];
					cbbInterval_m.SelectedIndex = GetTime(config.Interval)[1];
					cbbInterval_s.SelectedIndex = GetTime(config.Interval)[2];
				}
				cbbDelayTime_h.IsEnabled = false;
				cbbDelayTime_m.IsEnabled = false;
				cbbDelayTime_s.IsEnabled = false;
				if (config.DelayTime > -1)
				{
					cbbDelayTime_h.IsEnabled = true;
					cbbDelayTime_m.IsEnabled = true;
					cbbDelayTime_s.IsEnabled = true;
					cbbDelayTime_h.SelectedIndex = GetTime(config.DelayTime)[0];
					cbbDelayTime_m.SelectedIndex = GetTime(config.DelayTime)[1];
					cbbDelayTime_s.SelectedIndex = GetTime(config.DelayTime)[2];
				}
				// The hour part of the time zone is mapped to a list index by TimeZone.GetIndex,
				// while the minute part is used directly as the index.
				cbbTimeZone.SelectedIndex = Model.TimeZone.GetIndex((double)config.Timezone[0]);
				cbbTimeZoneMinute.SelectedIndex = config.Timezone[1];
				layoutTempAlarmSetting.Visibility = Visibility.Hidden;
				txtHT.IsEnabled = false;
				txtHT.Text = "";
				txtLT.IsEnabled = false;
				txtLT.Text = "";
				// Only the first alarm setting is shown in the high and low boxes, and each box is
				// filled only when its side is enabled and set. The whole list is copied item by
				// item with Clone into TemperatureAlarmList.
				if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 0)
				{
					layoutTempAlarmSetting.Visibility = Visibility.Visible;
					AlarmSetting alarmSetting = config.TemperatureAlarmList[0];
					if (alarmSetting.H_Enable && alarmSetting.H != DeviceConfig.Temperature_None)
					{
						txtHT.IsEnabled = true;
						txtHT.Text = alarmSetting.H.ToString();
					}
					if (alarmSetting.L_Enable && alarmSetting.L != DeviceConfig.Temperature_None)
					{
						txtLT.IsEnabled = true;
						txtLT.Text = alarmSetting.L.ToString();
					}
					TemperatureAlarmList = new List<AlarmSetting>();
					foreach (AlarmSetting item in config.TemperatureAlarmList)
					{
						TemperatureAlarmList.Add((AlarmSetting)item.Clone());
					}
				}
				else
				{
					TemperatureAlarmList = null;
				}
				btnTempAlarmSetting.Visibility = Visibility.Visible;
				// The checkbox is the inverse of IsButtonStop: it is checked when IsButtonStop is
				// false.
				ccbButtonStop.IsChecked = true;
				if (config.IsButtonStop)
				{
					ccbButtonStop.IsChecked = false;
				}
				// A device time of 0 or less leaves the previous text in place.
				if (config.DeviceDateTime > 0L)
				{
					txtDeviceDateTime.Text = DateTimeUtil.GetDateTime(config.DeviceDateTime).ToString(TimeFormat);
				}
				// Only en-US offers a choice. DMY_M selects index 1 and anything else index 0, as
				// long as the list holds at least two items. Other languages always take index 0
				// when the list is not empty.
				if (AppServer.AppLanguage == "en-US")
				{
					if (cbbTimeFormat.Items.Count > 1)
					{
						if (config.TimeFormat == (int)TimeFormatType.DMY_M)
						{
							cbbTimeFormat.SelectedIndex = 1;
						}
						else
						{
							cbbTimeFormat.SelectedIndex = 0;
						}
					}
				}
				else if (cbbTimeFormat.Items.Count > 0)
				{
					cbbTimeFormat.SelectedIndex = 0;
				}
				rbtStartup1.IsChecked = true;
				cbbStartTime_y.IsEnabled = false;
				cbbStartTime_mm.IsEnabled = false;
				cbbStartTime_d.IsEnabled = false;
				cbbStartTime_h.IsEnabled = false;
				cbbStartTime_m.IsEnabled = false;
				cbbStartTime_s.IsEnabled = false;
				// A start time above -1 selects the timed-start option. The year index counts from
				// 2018, so 2021 gives 3, and years up to 2018 give 0. Months 1 to 12 map to
				// indexes 0 to 11, and days likewise.
				if (config.StartTime > -1L)
				{
					rbtStartup2.IsChecked = true;
					cbbStartTime_y.IsEnabled = true;
					cbbStartTime_mm.IsEnabled = true;
					cbbStartTime_d.IsEnabled = true;
					cbbStartTime_h.IsEnabled = true;
					cbbStartTime_m.IsEnabled = true;
					cbbStartTime_s.IsEnabled = true;
					int year = DateTimeUtil.GetDateTime(config.StartTime).Year;
					int month = DateTimeUtil.GetDateTime(config.StartTime).Month;
					int day = DateTimeUtil.GetDateTime(config.StartTime).Day;
					int hour = DateTimeUtil.GetDateTime(config.StartTime).Hour;
					int minute = DateTimeUtil.GetDateTime(config.StartTime).Minute;
					int second = DateTimeUtil.GetDateTime(config.StartTime).Second;
					if (year > 2018)
					{
						cbbStartTime_y.SelectedIndex = year - 2018;
					}
					else
					{
						cbbStartTime_y.SelectedIndex = 0;
					}
					if (month > 0)
					{
						cbbStartTime_mm.SelectedIndex = month - 1;
					}
					else
					{
						cbbStartTime_mm.SelectedIndex = 0;
					}
					if (day > 0)
					{
						cbbStartTime_d.SelectedIndex = day - 1;
					}
					else
					{
						cbbStartTime_d.SelectedIndex = 0;
					}
					cbbStartTime_h.SelectedIndex = hour;
					cbbStartTime_m.SelectedIndex = minute;
					cbbStartTime_s.SelectedIndex = second;
				}
				else
				{
					cbbStartTime_y.SelectedIndex = 0;
					cbbStartTime_mm.SelectedIndex = 0;
					cbbStartTime_d.SelectedIndex = 0;
					cbbStartTime_h.SelectedIndex = 0;
					cbbStartTime_m.SelectedIndex = 0;
					cbbStartTime_s.SelectedIndex = 0;
				}
				layoutLCD.Visibility = Visibility.Hidden;
				rbtLCD1.IsChecked = true;
				cbbLCD_m.IsEnabled = false;
				cbbLCD_s.IsEnabled = false;
				// LCD -1 hides the section. LCD 0 shows it with the first option and the boxes
				// disabled, and a positive value selects the second option. Only elements 1 and 2
				// of GetTime are used here.
				if (config.LCD > -1)
				{
					layoutLCD.Visibility = Visibility.Visible;
					if (config.LCD > 0)
					{
						rbtLCD2.IsChecked = true;
						cbbLCD_m.IsEnabled = true;
						cbbLCD_s.IsEnabled = true;
					}
					cbbLCD_m.SelectedIndex = GetTime(config.LCD)[1];
					cbbLCD_s.SelectedIndex = GetTime(config.LCD)[2];
				}
				layoutRepeateStart.Visibility = Visibility.Hidden;
				// For this and the two options below, -1 hides the row, 1 checks the box, and any
				// other value clears it.
				if (config.RepeateStart > -1)
				{
					layoutRepeateStart.Visibility = Visibility.Visible;
					if (config.RepeateStart == 1)
					{
						ccbRepeateStart.IsChecked = true;
					}
					else
					{
						ccbRepeateStart.IsChecked = false;
					}
				}
				layoutFullCoverage.Visibility = Visibility.Hidden;
				if (config.FullCoverage > -1)
				{
					layoutFullCoverage.Visibility = Visibility.Visible;
					if (config.FullCoverage == 1)
					{
						ccbFullCoverage.IsChecked = true;
					}
					else
					{
						ccbFullCoverage.IsChecked = false;
					}
				}
				layoutPdfTempStop.Visibility = Visibility.Hidden;
				if (config.PdfTempStop > -1)
				{
					layoutPdfTempStop.Visibility = Visibility.Visible;
					if (config.PdfTempStop == 1)
					{
						ccbPdfTempStop.IsChecked = true;
					}
					else
					{
						ccbPdfTempStop.IsChecked = false;
					}
				}
				// The sampling rate is matched as text; for example, 100 selects "100Hz".
				ccbAccelerationSamplingRate.SelectedValue = config.AccelerationSamplingRate.ToString() + "Hz";
				ccbAccelerationMode.SelectedIndex = config.AccelerationMode;
				ccbHA.IsChecked = false;
				if (config.IsOpenAccelerationAlarm)
				{
					ccbHA.IsChecked = true;
				}
				txtHA.Text = config.HighAcceleration.ToString();
				// Mode 0 offers both chart choices, and ChartSet 1 picks the second. Other modes
				// offer only the l_150 entry.
				if (ccbAccelerationMode.SelectedIndex == 0)
				{
					cbbChartSet.ItemsSource = new string[]
					{
						Properties.Resources.l_149,
						Properties.Resources.l_150
					};
					cbbChartSet.SelectedIndex = 0;
					if (config.ChartSet == 1)
					{
						cbbChartSet.SelectedIndex = 1;
					}
				}
				else
				{
					cbbChartSet.ItemsSource = new string[]
					{
						Properties.Resources.l_150
					};
					cbbChartSet.SelectedIndex = 0;
				}
				txtDescription.Text = config.Description;
				// The range hints follow the unit. TDL06 devices show a wider high-temperature
				// range.
				if (config.TemperatureUnit == 0)
				{
					labTemperatureCalibration.Content = "[-5,5]℃";
					labHT.Content = "[-30,60]℃";
					if (config.DType == DeviceType.TDL06)
					{
						labHT.Content = "[-40,85]℃";
					}
				}
				else
				{
					labTemperatureCalibration.Content = "[-9,9]℉";
					labHT.Content = "[-22,140]℉";
					if (config.DType == DeviceType.TDL06)
					{
						labHT.Content = "[-40,185]℉";
					}
				}
				layoutChartSet.Visibility = Visibility.Visible;
				layoutButtonStop.Visibility = Visibility.Visible;
				layoutTimeFormat.Visibility = Visibility.Visible;
				layoutStartup.Visibility = Visibility.Visible;
				layoutDescription.Visibility = Visibility.Visible;
			}
			catch (Exception)
			{
			}
		}
	}
}
