/*
 * Builds the main window and drives the device workflow through the events of one AppServer
 * instance. Its handlers form a chain: a connection asks for device information, that asks for the
 * configuration, and that asks for the report unless only the configuration was wanted. Each
 * handler sets the raising thread's culture to the app language and queues its control updates on
 * the window's Dispatcher. The constructor then loads settings, fills the option lists, turns the
 * local UTC offset into _TimeZone and _TimeZone_Min, and starts a one-second timer that refreshes
 * the clock and the status line.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using VibrationManage.Model;
using VibrationManage.Utils;
using VibrationManage.WpfControls;
using VibrationManage.WpfControls.DataGrid;

namespace VibrationManage
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created in the constructor, and its event handlers are all attached before Start is
        /// called, so the first connection already finds them in place.
        /// </summary>
        AppServer _AppServer;
        /// <summary>
        /// Set only by the device-info handler while still connected; the disconnect handler sets
        /// it to null again.
        /// </summary>
        public Device _Device = null;//设备
        public Report _Report = null;//已读取的报告
        /// <summary>
        /// One-second System.Timers.Timer made at the end of the constructor; its Elapsed handler
        /// runs off the UI thread.
        /// </summary>
        public Timer _Timer = null;//定时任务

        /// <summary>
        /// TimeZoneName values are copied into cbbTimeZone in list order, so a combo index is also
        /// an index into this list.
        /// </summary>
        public List<Model.TimeZone> TimeZoneList = null;

        public string TypeName = Properties.Resources.l_135;//报告类型

        /// <summary>
        /// When true, the configuration handler stops after showing the configuration and resets
        /// this to false; when false it goes on to request the report.
        /// </summary>
        public bool IsOnlyReadConfig = false;//只读取配置

        /// <summary>
        /// 时区
        /// </summary>
        public double _TimeZone = 0;
        /// <summary>
        /// Minutes part of the local offset, carrying the same sign as _TimeZone; both are added to
        /// UtcNow for the displayed clock.
        /// </summary>
        public int _TimeZone_Min = 0;

        /// <summary>
        /// Used for txtDateTime both when the window opens and on each timer tick.
        /// </summary>
        public string TimeFormat = "yyyy/MM/dd HH:mm:ss";

        //保存配置文件
        public XmlSerializer ConfigTemplateXmlSerializer = new XmlSerializer(typeof(DeviceConfig));
        /// <summary>
        /// Built by plain concatenation, so AppDataPath must already end with a path separator.
        /// </summary>
        public readonly string ConfigTempFilePath = AppServer.AppDataPath+"Config\\";  //配置文件保存路径

        #region 报告

        public int PageIndex = 1;
        public int PageSize = 14;
        /// <summary>
        /// Convert.ToDateTime parses this text with the current culture.
        /// </summary>
        public long BeginTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime("2019/01/01 00:00:00"));
        /// <summary>
        /// Worked out once when the window is built, so it stays at one day past the opening time
        /// and does not move forward while the window is open.
        /// </summary>
        public long EndTime = DateTimeUtil.GetTimestamp(DateTime.Now.AddDays(1));
        public int TotalCount = 0;
        #endregion

        #region 系统日志

        public int SystemLog_PageIndex = 1;
        public int SystemLog_PageSize = 23;
        /// <summary>
        /// Same fixed start as the report range; the system log paging is kept apart from the
        /// report paging.
        /// </summary>
        public long SystemLog_BeginTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime("2019/01/01 00:00:00"));
        /// <summary>
        /// Also worked out once at construction.
        /// </summary>
        public long SystemLog_EndTime = DateTimeUtil.GetTimestamp(DateTime.Now.AddDays(1));
        public int SystemLog_TotalCount = 0;
        #endregion

        #region 当设备连接后 设备发送过来的配置数据也会保存到文件

        /// <summary>
        /// Shares its type with the report reads; one serializer instance is kept per type.
        /// </summary>
        public XmlSerializer ReportXmlSerializer = new XmlSerializer(typeof(Report));
        #endregion

        private System.Collections.Generic.List<AlarmSetting> TemperatureAlarmList;
        private System.Collections.Generic.List<AlarmSetting> VibrationAlarmList;

        private int TemperatureUnit = 0;
        
        /// <summary>
        /// The timer compares this with the current time; once more than five seconds have passed,
        /// each tick writes the status line again.
        /// </summary>
        public DateTime LastStatusTime = DateTime.Now;

        public bool CheckUpdated = false;
        public Report _LastDeviceReport = null;//保存插拔设备前的设备

        private bool IsRestart;

        /// <summary>
        /// Win32 call that fills a LASTINPUTINFO with the tick count of the last user input; the
        /// struct's size field must be set before the call.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetLastInputInfo")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        public MainWindow()
        {
            // Must run first, since every named control used below is created here.
            InitializeComponent();
            // Both sides are upper-cased, so this test ignores case, unlike the exact "en-US"
            // comparisons further down that choose the time format lists.
            if (AppServer.AppLanguage.ToUpper() == "en-US".ToUpper())
            {
                this.FontFamily = new System.Windows.Media.FontFamily("Arial");
            }
            // When the process already runs as administrator, the button for restarting with those
            // rights is disabled.
            if (AppServer.CheckAdministrator())
            {
                this.btnRunAsAdministrator.IsEnabled = false;
            }
            _AppServer = new AppServer();
            // First link of the chain: it enables the configuration buttons, shows the loading
            // overlay, and ends by asking for device information.
            _AppServer.OnConnected += () =>
            {
                // Resource strings read later in this handler follow the current UI culture of the
                // thread running it, which is why both cultures are set before SetStatus.
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    labConnectStatus.Content = Properties.Resources.l_136;
                    this.btnConfig.IsEnabled = true;
                    this.btnReadConfig.IsEnabled = true;
                    this.btnSaveConfig.IsEnabled = true;

                    this.btnConfigTemp.IsEnabled = true;
                    this.btnConfigTempOpen.IsEnabled = true;

                    btnDisConnection.Visibility = Visibility.Visible;
                    _loading.Visibility = Visibility.Visible;
                }));
                SetStatus(Properties.Resources.l_137);
                // Blocks the thread that raised the event for one second so the first status text
                // stays readable before the next one replaces it.
                System.Threading.Thread.Sleep(1000);

                SetStatus(Properties.Resources.l_138);

                //获取设备信息 获取后再读取报告
                _AppServer.GetDeviceInfo();
            };

            // Puts the device panel back to its not-connected state and leaves the report or
            // configuration page if one is open.
            _AppServer.OnDisconnected += () =>
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/NotConnected.png"));
                    labDeviceType.Content = "";
                    labID.Content = "--";
                    labFirmwareVersion.Content = "--";
                    ShowStatistical(null);
                    labConnectStatus.Content = Properties.Resources.l_139;
                    this.btnConfig.IsEnabled = false;
                    this.btnReadConfig.IsEnabled = false;
                    this.btnSaveConfig.IsEnabled = false;

                    this.btnConfigTemp.IsEnabled = false;
                    this.btnConfigTempOpen.IsEnabled = false;
                    btnDisConnection.Visibility = Visibility.Hidden;
                    _loading.Visibility = Visibility.Collapsed;
                    if (gReport.Visibility == Visibility.Visible || gConfig.Visibility == Visibility.Visible)
                    {
                        // Page 0 is the same page the constructor opens with.
                        ShowMenu(0);//跳到设备信息界面
                    }
                   
                }));
                // Cleared on the event thread right away, before the queued UI reset runs; the
                // device-info handler's IsConnected check keeps a late device from coming back.
                _Device = null;
                SetStatus(Properties.Resources.l_140);
                System.Threading.Thread.Sleep(1000);

                // The second status message is shown only when IsUseRemoveDevice is false.
                if (!_AppServer.IsUseRemoveDevice)
                {
                    SetStatus(Properties.Resources.l_264);
                }
            };

            // Second link: it shows the device identity, stores a copy of the device and asks for
            // its configuration.
            _AppServer.OnDeviceInfo += (device) =>
             {
                 System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                 System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);

                 this.Dispatcher.BeginInvoke(new Action(() =>
                 {
                     // A null or Unknown device ends the chain here, and configuration and report
                     // are not requested.
                     if (device == null || device.DType == DeviceType.Unknown)
                     {
                         SetStatus(Properties.Resources.l_141);

                         labDeviceType.Content = Properties.Resources.l_141;
                         labID.Content = "--";
                         labFirmwareVersion.Content = "--";

                         ToastWin.Show(Properties.Resources.l_257);
                         _loading.Visibility = Visibility.Collapsed;
                         return;
                     }

                     // The neutral build uses one generic image and the bare type name. Otherwise
                     // the image file is named after the DType value, so every DeviceType that can
                     // reach this point needs a matching png under Resources/Images/Device.
                     if (AppServer.IsNeutralVersion)
                     {
                         this.imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Connected.png"));
                         labDeviceType.Content = Device.GetDeviceTypeName(device.DType);
                     }
                     else
                     {
                         this.imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Device/" + device.DType + ".png"));
                         labDeviceType.Content = "TZ-" + Device.GetDeviceTypeName(device.DType);
                     }
                     labID.Content = device.ID;
                     try
                     {
                         // Versions above 9 get a dot after their first digit: 12 gives "1.2", 105
                         // gives "1.05"; 7 stays "7".
                         labFirmwareVersion.Content = device.FirmwareVersion > 9 ? device.FirmwareVersion.ToString().Substring(0, 1) + "." + device.FirmwareVersion.ToString().Substring(1) : device.FirmwareVersion.ToString();
                     }
                     catch (Exception)
                     {
                         labFirmwareVersion.Content = device.FirmwareVersion.ToString();
                     }

                     // A clone is kept so that later changes to the event's object do not alter
                     // the stored device. A disconnect that came before this queued work keeps
                     // it cleared.
                     if (_AppServer.IsConnected)
                     {
                         _Device = (Device)device.Clone();
                     }
                     SetStatus(Properties.Resources.l_143);
                     // Its result comes back through OnGetDeviceConfig, which continues the chain.
                     _AppServer.GetDeviceConfig();
                 }));
             };

            // Third link: a null configuration only hides the loading overlay and ends the chain;
            // otherwise the configuration and the saved templates are shown.
            _AppServer.OnGetDeviceConfig += (config) =>
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (config == null)
                    {
                        _loading.Visibility = Visibility.Collapsed;
                        return;
                    }

                    ShowConfig(config);

                    ShowConfigTemp();

                    // A read-only request ends here and turns the read and save buttons back on
                    // instead of fetching the report.
                    if (IsOnlyReadConfig)
                    {
                        IsOnlyReadConfig = false;
                        SetStatus(Properties.Resources.l_251);
                        ToastWin.Show(Properties.Resources.l_251);

                        this.btnReadConfig.IsEnabled = true;
                        this.btnSaveConfig.IsEnabled = true;
                    }
                    else
                    {
                        SetStatus(Properties.Resources.l_144);
                        // Last request of the chain; OnGetReport hides the loading overlay when
                        // the report arrives.
                        _AppServer.GetReport();
                    }
                }));
            };

            // Either result is reported in the status line and in a toast, and both paths turn the
            // save and read buttons back on.
            _AppServer.OnSetDeviceConfig += (status) =>
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (status)
                    {
                        SetStatus(Properties.Resources.l_145);
                        ToastWin.Show(Properties.Resources.l_145);
                    }
                    else
                    {
                        SetStatus(Properties.Resources.l_147);
                        ToastWin.Show(Properties.Resources.l_147);
                    }
                    this.btnSaveConfig.IsEnabled = true;
                    this.btnReadConfig.IsEnabled = true;
                }));
            };

            // The statistics are shown before the report table, on the UI thread.
            _AppServer.OnGetReport += (report) =>
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);

                SetStatus(Properties.Resources.l_148);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _loading.Visibility = Visibility.Collapsed;
                    ShowStatistical(report);//显示统计数据
                    ShowReport(report);
                }));
            };


         

            // Comes after all handlers are attached so that no event arrives with no handler to
            // receive it.
            _AppServer.Start();

            ShowMenu(0);

            if (AppServer.IsNeutralVersion)
            {
                labCopyright1.Visibility = Visibility.Hidden;
            }

            // A missing settings file falls back to a default Setting, so AppSetting is never null
            // after this.
            var appsetting = AppConfigUtil.GetAppSettingConfigFile();
            if (appsetting == null)
            {
                appsetting = new Setting();
            }
            this._AppServer.AppSetting = appsetting;

            txtID.IsEnabled = false;

            //时区
            TimeZoneList = Model.TimeZone.GetTimeZoneList();

            // Names are copied in list order; the offset text chosen below must match one of them
            // exactly to be selected.
            string[] ArrayTimeZone = new string[TimeZoneList.Count];

            for (int i = 0; i < TimeZoneList.Count; i++)
            {
                ArrayTimeZone[i] = TimeZoneList[i].TimeZoneName;
            }

            cbbTimeZone.ItemsSource = ArrayTimeZone;

            // Minute texts "00" to "59", padded so that the selection below can match them as
            // text.
            string[] ArrayTimeZoneMinute = new string[60];

            for (int i = 0; i < 60; i++)
            {
                ArrayTimeZoneMinute[i] = i.ToString().PadLeft(2, '0');
            }

            cbbTimeZoneMinute.ItemsSource = ArrayTimeZoneMinute;

            try
            {
                // The UTC offset is turned into whole hours plus minutes by splitting its decimal
                // text. Example: 5.5 hours gives "5.50", trimmed to "5.5", so hours = 5 and
                // minutes = 50 * 0.6 = 30. An offset of 8 or 10 gives "8.00" or "10.00", trimmed to
                // "8" or "10" with no fraction, so only the hour is set. A zero offset leaves no
                // text, and like any other failure here, such as a current culture whose decimal
                // separator is not '.', it drops to the catch and selects "UTC".
                string utcOffsetText = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalHours.ToString("#.00").TrimEnd('0').TrimEnd('.');

                string[] offsetParts = utcOffsetText.Split('.');

                if (offsetParts.Length > 1)
                {
                    _TimeZone = Convert.ToInt32(offsetParts[0]);
                    _TimeZone_Min = Convert.ToInt32(Convert.ToInt32(offsetParts[1].PadRight(2, '0')) * 0.6);
                    // The minutes take the hour's sign, as the time zone handlers give them: -3.5
                    // is -3 h -30 min.
                    if (_TimeZone < 0)
                    {
                        _TimeZone_Min = -_TimeZone_Min;
                    }
                }
                else
                {
                    _TimeZone = Convert.ToInt32(offsetParts[0]);
                }

                // A positive offset gets a leading "+": 8 gives "+8", while -5 stays "-5".
                cbbTimeZone.SelectedValue = _TimeZone > 0 ? "+" + _TimeZone.ToString() : _TimeZone.ToString();
                // The absolute value is used because the minute list holds no signs: -30 selects
                // "30".
                cbbTimeZoneMinute.SelectedValue = Math.Abs(_TimeZone_Min).ToString().PadLeft(2, '0');
            }
            catch (Exception)
            {
                cbbTimeZone.SelectedValue = "UTC";
            }

            //时间格式

            if (AppServer.AppLanguage == "en-US")
            {
                //时间格式
                cbbTimeFormat.ItemsSource = new string[] { "MM/DD/YY HH:MM:SS", "DD/MM/YY HH:MM:SS" };
            }
            else
            {
                cbbTimeFormat.ItemsSource = new string[] { "YY/MM/DD HH:MM:SS" };
            }
            cbbTimeFormat.SelectedIndex = 0;

            //图表设置
            cbbChartSet.ItemsSource = new string[] { Properties.Resources.l_149, Properties.Resources.l_150 };
            cbbChartSet.SelectedIndex = 0;

            // The default index 1 selects "100Hz".
            ccbAccelerationSamplingRate.ItemsSource = new string[] { "50Hz", "100Hz", "200Hz", "400Hz", "1344Hz" };
            ccbAccelerationSamplingRate.SelectedIndex = 1;

            ccbAccelerationMode.ItemsSource = new string[] { Properties.Resources.l_466, Properties.Resources.l_467 };
            ccbAccelerationMode.SelectedIndex = 0;

            //设置显示的当前时间 时区变更也改变

            txtDeviceDateTime.IsEnabled = false;

            // Same formula as the timer tick: at 01:00 UTC with offset 5 h 30 min, 06:30 is shown.
            txtDateTime.Text = DateTime.UtcNow.AddHours(_TimeZone).AddMinutes(_TimeZone_Min).ToString(TimeFormat);
            txtDateTime.IsEnabled = false;

            // The start-time fields stay read-only until something else enables them.
            cbbStartTime_y.IsEnabled = false;
            cbbStartTime_mm.IsEnabled = false;
            cbbStartTime_d.IsEnabled = false;
            cbbStartTime_h.IsEnabled = false;
            cbbStartTime_m.IsEnabled = false;
            cbbStartTime_s.IsEnabled = false;

            //初始化一些数据
            SetComboBox(cbbLCD_m, 4);
            SetComboBox(cbbLCD_s, 59);

            SetComboBox(cbbInterval_h, 99);
            SetComboBox(cbbInterval_m, 59);
            SetComboBox(cbbInterval_s, 59);

            SetComboBox(cbbDelayTime_h, 72);
            SetComboBox(cbbDelayTime_m, 59);
            SetComboBox(cbbDelayTime_s, 0);

            // The year index below is Year - 2018, so it depends on this list starting at 2018;
            // the two numbers must change together, and a year past 2030 falls outside the list.
            SetComboBoxYear(cbbStartTime_y, 2018, 2030);
            SetComboBoxMonth(cbbStartTime_mm);
            SetComboBoxDay(cbbStartTime_d);
            SetComboBox(cbbStartTime_h, 23);
            SetComboBox(cbbStartTime_m, 59);
            SetComboBox(cbbStartTime_s, 59);

            cbbInterval_m.SelectedIndex = 10;
            cbbDelayTime_m.SelectedIndex = 30;
            cbbLCD_s.SelectedIndex = 15;

            //显示默认时间
            cbbStartTime_y.SelectedIndex = DateTime.Now.Year - 2018;
            // Month and day are 1-based and the indices 0-based, hence the minus one; hour, minute
            // and second start at 0 and are used directly.
            cbbStartTime_mm.SelectedIndex = DateTime.Now.Month - 1;
            cbbStartTime_d.SelectedIndex = DateTime.Now.Day - 1;
            cbbStartTime_h.SelectedIndex = DateTime.Now.Hour;
            cbbStartTime_m.SelectedIndex = DateTime.Now.Minute;
            cbbStartTime_s.SelectedIndex = DateTime.Now.Second;

            //设置配置弹窗
            if (AppServer.AppLanguage == "en-US")
            {
                //时间格式
                cbbSettingDateTimeFormat.ItemsSource = new string[] { "MM/DD/YY HH:MM:SS", "DD/MM/YY HH:MM:SS" };
            }
            else
            {
                cbbSettingDateTimeFormat.ItemsSource = new string[] { "YY/MM/DD HH:MM:SS" };
            }

            //显示语言
            cbbSettingLanguage.ItemsSource = new string[] { "中文", "English" };
            // Index 0 is "中文"; ShowSetting runs next and fills the settings dialog.
            cbbSettingLanguage.SelectedIndex = 0;

            ShowSetting();

            labVersion.Content =GetVersion();

            // Elapsed runs on a thread-pool thread, so any control update from it is queued on the
            // Dispatcher.
            this._Timer = new Timer(1000);
            _Timer.Enabled = true;
            _Timer.Elapsed += (sender, e) =>
             {
                 // Any exception in a tick is caught and ignored, so one failed tick does not stop
                 // later ticks.
                 try
                 {
                     // While a read or write is in progress, the whole tick is skipped, including
                     // the clock refresh, so the displayed time pauses until it ends.
                     if (_AppServer.IsReadWrite)
                     {
                         return;
                     }

                     this.Dispatcher.BeginInvoke(new Action(() =>
                      {
                          txtDateTime.Text = DateTime.UtcNow.AddHours(_TimeZone).AddMinutes(_TimeZone_Min).ToString(TimeFormat);
                      }));

                     //5秒无响应时恢复成未连接
                     if ((DateTime.Now-LastStatusTime).TotalSeconds>5)
                     {
                         System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);

                        // When connected, the device name comes from the report that was read;
                        // when not connected, only the IsUseRemoveDevice flag decides whether the
                        // not-connected message is written again.
                        if (_AppServer.IsConnected)
                         {
                             // The device name is shown only when a report has been read and its
                             // type is not Unknown; otherwise the status line keeps its last text.
                             if (_AppServer._Report != null && _AppServer._Report.DType != DeviceType.Unknown)
                             {
                                 SetStatus(_AppServer._Report.GetDeviceTypeName() + " " + Properties.Resources.l_136);
                             }
                         }
                         else
                         {
                             if (!_AppServer.IsUseRemoveDevice)
                             {
                                 SetStatus(Properties.Resources.l_264);
                             }
                         }
                     }


                 }
                 catch (Exception)
                 {
                 }
             };
            _Timer.Start();
        }
    }
}
