/*
 * Manages the connection to a device found over USB and runs its reads and writes as background
 * tasks that report back through events. Start creates a WMI USB watcher and a three-second timer,
 * and both call FindDevice, which connects through DeviceService and raises OnConnected. A USB
 * removal, or a call to RemoveDevice, releases the driver and raises OnDisconnected. The read and
 * write methods share the IsReadWrite busy flag, and a call made while it is set returns at once
 * without an event. GetReport also merges the device's report into the local database held by the
 * static ReportDbService. The other members format dates and time spans, check or request
 * administrator rights, and read the version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using VibrationManage.Database;
using VibrationManage.Model;
using VibrationManage.Services;
using VibrationManage.Utils;

namespace VibrationManage
{
    public class AppServer
    {
        public static readonly bool IsNeutralVersion = false;

        public bool IsRunning { get; private set; }
        public bool IsConnected { get; private set; }
        public bool IsReadWrite { get; private set; }
        /// <summary>
        /// Set when the app itself calls RemoveDevice, and while set Timer_Elapsed does not
        /// reconnect. A USB removal event clears it, and so does RemoveDevice when the driver finds
        /// no device handle, so polling resumes.
        /// </summary>
        public bool IsUseRemoveDevice { get; private set; }

        /// <summary>
        /// ID of the last device whose info was read; only IsNewDevice changes it.
        /// </summary>
        public string DeviceID { get; private set; }

        private System.Timers.Timer _Timer;
        private DeviceService _DeviceService = new DeviceService();
        protected USBWatcherService _UsbWatcher;
        /// <summary>
        /// Time of the last USB arrival acted on. Starting it three seconds back lets the first
        /// arrival pass the three-second check in USBEventHandler.
        /// </summary>
        private DateTime LastIn = DateTime.Now.AddSeconds(-3);
        /// <summary>
        /// True while a connect task started by FindDevice is running.
        /// </summary>
        private bool IsFinding;
        /// <summary>
        /// True while a release task started by RemoveDevice is running.
        /// </summary>
        private bool IsRemoveing;

        public event Action OnConnected;
        public event Action OnDisconnected;
        public event Action<Device> OnDeviceInfo;
        public event Action<DeviceConfig> OnGetDeviceConfig;
        public event Action<bool> OnSetDeviceConfig;
        public event Action<Report> OnGetReport;

        public static string AppLanguage = "en-US";
        public static string AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TDL\\";

        /// <summary>
        /// Static, so every AppServer instance reads and writes the same report store.
        /// </summary>
        public static ReportDbService _ReportDbService = new ReportDbService();

        /// <summary>
        /// Set by GetReport. It is null while a read is in progress, after a failed read, or when
        /// no device was connected.
        /// </summary>
        public Report _Report { get; private set; }
        public Setting AppSetting { get; set; }

        public AppServer()
        {
            IsRunning = false;
            IsConnected = false;
            IsReadWrite = false;
            IsUseRemoveDevice = false;
        }

        #region
        /// <summary>
        /// Does nothing if already running. The same handler is passed for both the arrival and
        /// removal watches, and it tells them apart by the event class name. The first timer poll
        /// comes three seconds after Start unless a USB arrival comes sooner.
        /// </summary>
        public void Start()
        {
            if (IsRunning)
            {
                return;
            }
            IsRunning = true;

            _UsbWatcher = new USBWatcherService();
            _UsbWatcher.AddUSBEventWatcher(USBEventHandler, USBEventHandler, new TimeSpan(0, 0, 3));

            //创建数据表
            _ReportDbService.initialize();

            _Timer = new System.Timers.Timer(3 * 1000);
            _Timer.Enabled = true;
            _Timer.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Elapsed);
            _Timer.Start();
        }

        /// <summary>
        /// Polls every three seconds for a device while none is connected and none was released on
        /// purpose. Errors are swallowed, so the timer keeps running.
        /// </summary>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if (IsConnected)
                {
                    return;
                }

                if (IsUseRemoveDevice)
                {
                    return;
                }

                //查找设备
                FindDevice();
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Resets IsRunning and IsConnected, so Start can create a new watcher and timer afterwards
        /// and they connect again.
        /// </summary>
        public void Dispose()
        {
            IsRunning = false;

            if (_Timer != null)
            {
                _Timer.Stop();
            }

            //释放驱动资源
            _DeviceService.TM_RemoveDevice();
            // Cleared directly and without raising OnDisconnected, unlike in RemoveDevice.
            IsConnected = false;

            if (_UsbWatcher != null)
            {
                _UsbWatcher.RemoveUSBEventWatcher();
            }
            _UsbWatcher = null;
        }

        /// <summary>
        /// WMI reports a device arrival as __InstanceCreationEvent and a removal as
        /// __InstanceDeletionEvent. An arrival that comes, for example, 1.5 s after the last
        /// accepted one is dropped, so a burst of arrival events leads to one connect attempt.
        /// </summary>
        private void USBEventHandler(object sender, EventArrivedEventArgs e)
        {
            try
            {
                if (e.NewEvent.ClassPath.ClassName == "__InstanceCreationEvent")
                {
                    if ((DateTime.Now - LastIn).TotalSeconds < 3)
                    {
                        return;
                    }
                    LastIn = DateTime.Now;

                    FindDevice();
                }
                else if (e.NewEvent.ClassPath.ClassName == "__InstanceDeletionEvent")
                {
                    // Passed as a USB event, so the removal also clears IsUseRemoveDevice and lets
                    // polling reconnect later.
                    RemoveDevice(true);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " USBEventHandler => " + ex.Message);
            }
        }

        /// <summary>
        /// 查找设备
        /// </summary>
        private void FindDevice()
        {
            if (IsConnected)
            {
                return;
            }
            // Keeps the timer and the USB handler from starting overlapping connect attempts; it
            // is tested and set under one lock, and cleared after each attempt, whether it
            // succeeded or threw.
            lock (_DeviceService)
            {
                if (IsFinding)
                {
                    return;
                }
                IsFinding = true;
            }
            var t = new System.Threading.Tasks.Task(() =>
            {
                try
                {
                    //查找并连接设备
                    if (_DeviceService.ConnectDevice())
                    {
                        IsConnected = true;

                        if (this.OnConnected != null)
                        {
                            this.OnConnected();
                        }
                    }
                }
                catch (Exception)
                {

                }
                IsFinding = false;
            });
            t.Start();
        }

        /// <summary>
        /// 移除设备
        /// </summary>
        public void RemoveDevice(bool isUsbEvent)
        {
            if (isUsbEvent)
            {
                IsUseRemoveDevice = false;
            }
            else
            {
                IsUseRemoveDevice = true;
            }

            if (IsConnected == false)
            {
                return;
            }

            if (IsRemoveing)
            {
                return;
            }
            IsRemoveing = true;

            var t = new System.Threading.Tasks.Task(() =>
            {
                try
                {
                    if (IsUseRemoveDevice)
                    {
                        //直接移除设备时,先查找一遍,如果在查找时打开了会导致每次移除设备出现异常
                        IntPtr handle = _DeviceService.TM_FindDevice();
                        // No device handle means the device is already gone, so the release is not
                        // kept and polling will reconnect once it returns.
                        if (handle.ToInt32() == 0)//没找到
                        {
                            IsUseRemoveDevice = false;
                        }
                    }

                    //释放驱动资源
                    _DeviceService.TM_RemoveDevice();

                    // Cleared before OnDisconnected, so handlers see the disconnected state.
                    IsConnected = false;

                    if (this.OnDisconnected != null)
                    {
                        this.OnDisconnected();
                    }
                }
                catch (Exception)
                {
                    // On an error, the connection is still marked lost, but OnDisconnected is not
                    // raised.
                    IsConnected = false;
                }
                // Cleared on both paths, so a later removal can run again.
                IsRemoveing = false;
            });
            t.Start();
        }

        /// <summary>
        /// 获取设备信息
        /// </summary>
        public void GetDeviceInfo()
        {
            if (IsReadWrite)
            {
                return;
            }

            IsReadWrite = true;
            var t = new System.Threading.Tasks.Task(() =>
            {
                try
                {
                    Thread.Sleep(1000);
                    if (IsConnected)
                    {
                        if (_DeviceService.GetDeviceInfo())
                        {
                            // Records the device ID before handlers run, so they see the updated
                            // DeviceID.
                            IsNewDevice(_DeviceService._Device);

                            IsReadWrite = false;
                            if (this.OnDeviceInfo != null)
                            {
                                this.OnDeviceInfo(_DeviceService._Device);
                            }
                        }
                        else
                        {
                            IsReadWrite = false;
                            if (this.OnDeviceInfo != null)
                            {
                                this.OnDeviceInfo(null);
                            }
                        }
                    }
                    else
                    {
                        IsReadWrite = false;
                        if (this.OnDeviceInfo != null)
                        {
                            this.OnDeviceInfo(null);
                        }
                    }
                }
                catch (Exception)
                {
                    IsReadWrite = false;
                    if (this.OnDeviceInfo != null)
                    {
                        this.OnDeviceInfo(null);
                    }
                }
            });
            t.Start();
        }

        /// <summary>
        /// 获取设备配置信息
        /// </summary>
        public void GetDeviceConfig()
        {
            if (IsReadWrite)
            {
                return;
            }

            IsReadWrite = true;
            var t = new System.Threading.Tasks.Task(() =>
            {
                try
                {
                    Thread.Sleep(1000);
                    DeviceConfig config = null;
                    if (IsConnected)
                    {
                        config = _DeviceService.GetDeviceConfig();
                    }

                    IsReadWrite = false;
                    if (this.OnGetDeviceConfig != null)
                    {
                        this.OnGetDeviceConfig(config);
                    }
                }
                catch (Exception)
                {
                    IsReadWrite = false;
                    if (this.OnGetDeviceConfig != null)
                    {
                        this.OnGetDeviceConfig(null);
                    }
                }
            });
            t.Start();
        }

        /// <summary>
        /// 设置设备配置信息
        /// </summary>
        public void SetDeviceConfig(DeviceConfig config)
        {
            if (IsReadWrite)
            {
                return;
            }

            IsReadWrite = true;
            var t = new System.Threading.Tasks.Task(() =>
            {
                try
                {
                    Thread.Sleep(1000);
                    bool ret = false;
                    if (IsConnected)
                    {
                        ret = _DeviceService.SetDeviceConfig(config);
                    }

                    IsReadWrite = false;
                    if (this.OnSetDeviceConfig != null)
                    {
                        this.OnSetDeviceConfig(ret);
                    }
                }
                catch (Exception)
                {
                    IsReadWrite = false;
                    if (this.OnSetDeviceConfig != null)
                    {
                        this.OnSetDeviceConfig(false);
                    }
                }
            });
            t.Start();
        }

        /// <summary>
        /// 获取报告
        /// </summary>
        public void GetReport()
        {
            if (IsReadWrite)
            {
                return;
            }

            IsReadWrite = true;
            // Cleared before the task starts, so _Report reads null while a read is in progress.
            _Report = null;
            var t = new System.Threading.Tasks.Task(() =>
            {
                try
                {
                    Thread.Sleep(1000);
                    Report report = null;
                    if (IsConnected)
                    {
                        report = _DeviceService.GetReport();
                    }
                    if (report != null)
                    {
                        Report report_local = _ReportDbService.GetLastReport(report.DeviceID);
                        // No stored report exists for this device, so it is stored, then read back
                        // to get the database's ID and SerialID.
                        if (report_local == null)//新建
                        {
                            _ReportDbService.Create(report);
                            report_local = _ReportDbService.GetLastReport(report.DeviceID);
                        }
                        else if (report.BeginTime != report_local.BeginTime
                            || report.EndTime != report_local.EndTime)
                        {
                            if (report.BeginTime != report_local.BeginTime)
                            {
                                // A later start time is treated as a new recording and stored as a
                                // new report. An earlier start time stores nothing, but the report
                                // still takes the IDs of the last stored report.
                                if (report.BeginTime > report_local.BeginTime)
                                {
                                    _ReportDbService.Create(report);
                                    report_local = _ReportDbService.GetLastReport(report.DeviceID);
                                }
                            }
                            else if (report.EndTime != report_local.EndTime)
                            {
                                //更新了结束时间,对数据进行增量更新
                                report_local = _ReportDbService.GetReport(report_local.ID);
                                //终端数据增量更新
                                List<TerminalData> d = new List<TerminalData>();
                                if (report.Datas != null && report.Datas.Count > 0)//数据
                                {
                                    // Only entries newer than the newest stored CreateTime are
                                    // added. For example, with 500 stored and device times 400,
                                    // 500 and 600, only 600 is added. With nothing stored, the
                                    // base of 0 takes every entry whose CreateTime is positive.
                                    long lastCreateTime = 0;
                                    if (report_local.Datas != null && report_local.Datas.Count > 0)
                                    {
                                        lastCreateTime = report_local.Datas.OrderByDescending(a => a.CreateTime).First().CreateTime;
                                    }

                                    foreach (var item in report.Datas)
                                    {
                                        if (item.CreateTime > lastCreateTime)
                                        {
                                            d.Add(item);
                                        }
                                    }
                                }
                                //事件数据增量更新
                                List<AccelerationTriggerEventData> d2 = new List<AccelerationTriggerEventData>();
                                if (report.AccelerationTriggerEventDatas != null && report.AccelerationTriggerEventDatas.Count > 0)//数据
                                {
                                    long lastCreateTime = 0;
                                    if (report_local.AccelerationTriggerEventDatas != null && report_local.AccelerationTriggerEventDatas.Count > 0)
                                    {
                                        lastCreateTime = report_local.AccelerationTriggerEventDatas.OrderByDescending(a => a.CreateTime).First().CreateTime;
                                    }

                                    foreach (var item in report.AccelerationTriggerEventDatas)
                                    {
                                        if (item.CreateTime > lastCreateTime)
                                        {
                                            d2.Add(item);
                                        }
                                    }
                                }
                                // Called even when both lists are empty.
                                _ReportDbService.AddData(report_local.ID, d, d2);

                                report_local = _ReportDbService.GetLastReport(report.DeviceID);
                            }
                        }
                        // The returned report keeps the device's data but carries the ID and
                        // SerialID of the stored row.
                        if (report_local != null)
                        {
                            report.ID = report_local.ID;
                            report.SerialID = report_local.SerialID;
                        }
                    }

                    // Set before IsReadWrite is cleared, so a new read cannot start before the
                    // result is stored.
                    _Report = report;

                    IsReadWrite = false;
                    if (this.OnGetReport != null)
                    {
                        this.OnGetReport(report);
                    }
                }
                catch (Exception)
                {
                    IsReadWrite = false;
                    if (this.OnGetReport != null)
                    {
                        this.OnGetReport(null);
                    }
                }
            });
            t.Start();
        }

        /// <summary>
        /// 新设备
        /// </summary>
        public void IsNewDevice(Device device)
        {
            try
            {
                if (String.IsNullOrEmpty(DeviceID) == false)
                {
                    if (device.ID == DeviceID)
                    {
                        return;
                    }
                }
                DeviceID = device.ID;
            }
            catch (Exception)
            {

            }
        }

        public Report GetReport(int id)
        {
            return _ReportDbService.GetReport(id);
        }
        /// <summary>
        /// totalCount is filled in by the report service.
        /// </summary>
        public List<Report> GetReports(int pageIndex, int pageSize, long beginTime, long endTime, string tsql_where, out int totalCount)
        {
            totalCount = 0;
            return _ReportDbService.GetReports(pageIndex, pageSize, beginTime, endTime, tsql_where, out totalCount);
        }
        public int DelReports(int[] ids)
        {
            return _ReportDbService.DelReports(ids);
        }

        /// <summary>
        /// Returns a .NET date format string. en-US gives month first, or day first when the
        /// setting DateTimeFormat is 1, and every other language gives year first. With no settings
        /// loaded, or on an error, the language's default is used.
        /// </summary>
        public string GetDateTimeFormat()
        {
            try
            {
                if (AppSetting == null)
                {
                    if (AppLanguage == "en-US")
                    {
                        return "MM/dd/yyyy HH:mm:ss";
                    }
                    return "yyyy/MM/dd HH:mm:ss";
                }
                string dtf = "";
                if (AppLanguage == "en-US")
                {
                    if (AppSetting.DateTimeFormat == 1)
                    {
                        dtf += "dd/MM/yyyy HH:mm:ss";
                    }
                    else
                    {
                        dtf += "MM/dd/yyyy HH:mm:ss";
                    }
                    return dtf;
                }
                dtf += "yyyy/MM/dd HH:mm:ss";
                return dtf;
            }
            catch (Exception)
            {
                if (AppLanguage == "en-US")
                {
                    return "MM/dd/yyyy HH:mm:ss";
                }
                return "yyyy/MM/dd HH:mm:ss";
            }
        }

        /// <summary>
        /// In a .NET format string, '/' is the culture's date separator, so in a culture that uses
        /// '-' the Replace puts '/' back. Returns an empty string if the conversion fails.
        /// </summary>
        public string GetDateTime(long dt)
        {
            try
            {   
                var t = DateTimeUtil.GetDateTime(dt);
                return t.ToString(GetDateTimeFormat()).Replace("-", "/");
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Days are shown only when there is at least one. For example, 1 day 2 h 3 min 4 s gives
        /// "1d 2h 3m 4s " and 90 seconds gives "0h 1m 30s ", each with a trailing space.
        /// </summary>
        public string GetTimeSpan(TimeSpan timeSpan)
        {
            try
            {
                if (timeSpan.Days > 0)
                {
                    return timeSpan.Days.ToString() + "d " + timeSpan.Hours.ToString() + "h " + timeSpan.Minutes.ToString() + "m " + timeSpan.Seconds.ToString() + "s ";
                }
                else
                {
                    return timeSpan.Hours.ToString() + "h " + timeSpan.Minutes.ToString() + "m " + timeSpan.Seconds.ToString() + "s ";
                }
            }
            catch (Exception)
            {
                return timeSpan.ToString();
            }
        }

        #endregion

        #region 
        /// <summary>
        /// 检查是否以管理员权限运行
        /// </summary>
        public static bool CheckAdministrator()
        {
            try
            {
                WindowsIdentity current = WindowsIdentity.GetCurrent();
                WindowsPrincipal windowsPrincipal = new WindowsPrincipal(current);
                return windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// 以管理员权限运行
        /// </summary>
        public static void RunAdministrator(string runFileName)
        {
            if (CheckAdministrator())
            {
                return;
            }

            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(runFileName) {
                UseShellExecute = true,
                Verb = "runas"
            };
            try
            {
                System.Diagnostics.Process.Start(startInfo);
            }
            catch (Exception)
            {

            }

            Environment.Exit(0);
        }

        /// <summary>
        /// 版本
        /// </summary>
        public static string GetAppVersion()
        {
            try
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
            }
            catch (Exception)
            {
            }
            return "0.0.0";
        }

        #endregion
    }
}
