using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VibrationManage;
using VibrationManage.Model;
using VibrationManage.Utils;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Reads a logger through the stand-in driver with an AppServer whose events start the next read,
    /// as MainWindow joins them.
    /// </summary>
    public class DeviceTests : AppDataTest
    {
        readonly string _ImagePath;
        readonly AppServer _Server = new AppServer();
        readonly BlockingCollection<object> _Events = new BlockingCollection<object>();

        public DeviceTests()
        {
            _ImagePath = Path.Combine(Root, "logger.img");
            // The variable is set for the whole process before Start, so the driver finds this
            // test's image.
            Environment.SetEnvironmentVariable("TDL_DEVICE_IMAGE", _ImagePath);
            _Server.OnConnected += () => { _Events.Add("connected"); _Server.GetDeviceInfo(); };
            _Server.OnDeviceInfo += device => { _Events.Add(device); _Server.GetDeviceConfig(); };
            // A null config ends the chain, and no report is read.
            _Server.OnGetDeviceConfig += config => { _Events.Add(config); if (config != null) _Server.GetReport(); };
            // A null report is queued as the string "no report", so Next<Report> fails its type
            // check instead of timing out.
            _Server.OnGetReport += report => _Events.Add(report ?? (object)"no report");
            _Server.OnDisconnected += () => _Events.Add("disconnected");
            _Server.OnSetDeviceConfig += ok => _Events.Add(ok);
        }

        public override void Dispose()
        {
            // The server is disposed before base.Dispose deletes the temporary folder that holds
            // the image and the database.
            _Server.Dispose();
            base.Dispose();
        }

        T Next<T>()
        {
            // Waits at most 15 s. IsType then requires the exact type, not a derived one.
            Assert.True(_Events.TryTake(out object e, 15000), "no event");
            return Assert.IsType<T>(e);
        }

        static LoggerImage Image(DateTime begin, params double[] temperatures)
        {
            var image = new LoggerImage { ID = "TDL061234567", BeginTime = begin, Temperatures = temperatures.ToList() };
            image.Settings.Interval = 60;
            // The first alarm set gets a high limit of 8 with a delay of 60 s.
            image.Settings.TemperatureAlarmList[0].H = 8;
            image.Settings.TemperatureAlarmList[0].H_DelayTime = 60;
            return image;
        }

        Report ReadAll()
        {
            Assert.Equal("connected", Next<string>());
            Next<Device>();
            Next<DeviceConfig>();
            return Next<Report>();
        }

        static readonly DateTime Begin = new DateTime(2024, 5, 6, 7, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void Poll_FindsLogger_ReadsIt_AndStoresTheReport()
        {
            // From the readings 4.5, 9.5, 9, 9 and 3, the expected values are max 9.5, min 3,
            // average 35 / 5 = 7.0, and status 1. Three readings, at minutes 1 to 3, exceed the
            // limit of 8.
            Image(Begin, 4.5, 9.5, 9, 9, 3).Save(_ImagePath);
            _Server.Start();

            Assert.Equal("connected", Next<string>());
            var device = Next<Device>();
            Assert.Equal(new object[] { DeviceType.TDL06, "TDL061234567", 109 }, new object[] { device.DType, device.ID, device.FirmwareVersion });
            Assert.Equal(60, Next<DeviceConfig>().Interval);
            var report = Next<Report>();

            var stored = _Server.GetReport(report.ID);
            long begin = DateTimeUtil.GetUTCTimestamp(Begin);
            // Timestamps are in milliseconds, so five samples a minute apart end 4 × 60000 after
            // the begin time.
            Assert.Equal(new object[] { "TDL061234567", begin, begin + 4 * 60000, 5, 9.5, 3.0, 7.0, 1 },
                new object[] { stored.DeviceID, stored.BeginTime, stored.EndTime, stored.DataCount, stored.T_Max, stored.T_Min, stored.T_Average, stored.Status });
            Assert.Equal(new[] { 4.5, 9.5, 9, 9, 3 }, stored.Datas.Select(a => a.Temperature).ToArray());
            Assert.InRange(stored.MKT, 7.0, 9.5);
            Assert.Equal(8, stored.TemperatureAlarmList[0].H);
            string[] alarm = report.TempAlarmInfo[1];
            // The test expects the high-alarm entry's time at minute 2, a duration of 00:02:00,
            // and 1 in columns 5 and 6.
            Assert.Equal(new[] { (begin + 2 * 60000).ToString(), "00:02:00", "1", "1" }, new[] { alarm[3], alarm[4], alarm[5], alarm[6] });

            // Stopped while connected, then started again: the new timer connects.
            _Server.Dispose();
            // After Dispose, Start creates a timer that connects again.
            _Server.Start();
            Assert.Equal("connected", Next<string>());
        }

        [Fact]
        public void ReadAgain_AppendsNewReadings_IgnoresEarlier_AndStartsNewReport()
        {
            Image(Begin, 5, 6).Save(_ImagePath);
            _Server.Start();
            int firstId = ReadAll().ID;

            // Same begin time with more samples: the report keeps its ID and holds 5, 6, 7, 8 once
            // each.
            Image(Begin, 5, 6, 7, 8).Save(_ImagePath);
            _Server.GetReport();
            Assert.Equal(firstId, Next<Report>().ID);
            Assert.Equal(new[] { 5.0, 6, 7, 8 }, _Server.GetReport(firstId).Datas.Select(a => a.Temperature).ToArray());

            // A logger starting one day earlier adds no new report, so the total stays 1.
            Image(Begin.AddDays(-1), 1, 2, 3).Save(_ImagePath);
            _Server.GetReport();
            Next<Report>();
            _Server.GetReports(1, 14, 0, DateTimeUtil.GetTimestamp(DateTime.Now.AddDays(1)), "", out int total);
            Assert.Equal(1, total);

            // A later begin time makes a second report.
            Image(Begin.AddDays(1), 1, 2, 3).Save(_ImagePath);
            _Server.GetReport();
            Assert.NotEqual(firstId, Next<Report>().ID);
            _Server.GetReports(1, 14, 0, DateTimeUtil.GetTimestamp(DateTime.Now.AddDays(1)), "", out total);
            Assert.Equal(2, total);
        }

        [Fact]
        public void RemoveDevice_StopsPolling_UntilTheLoggerIsGone()
        {
            Image(Begin, 5, 6).Save(_ImagePath);
            _Server.Start();
            ReadAll();

            _Server.RemoveDevice(false);
            Assert.Equal("disconnected", Next<string>());
            // No event comes for 4 s although the image still exists, so polling stays paused.
            Assert.False(_Events.TryTake(out object _, 4000));
            Assert.True(_Server.IsUseRemoveDevice);

            _Server.RemoveDevice(true);
            Assert.False(_Server.IsUseRemoveDevice);
            Assert.Equal("connected", Next<string>());
            // "connected" has already been taken, so only the rest of the chain is read.
            ReadAllAfterConnect();

            // With the image gone, RemoveDevice(false) disconnects without leaving the pause set.
            // Saving the image again reconnects by itself.
            File.Delete(_ImagePath);
            _Server.RemoveDevice(false);
            Assert.Equal("disconnected", Next<string>());
            Assert.False(_Server.IsUseRemoveDevice);
            Image(Begin, 5, 6).Save(_ImagePath);
            Assert.Equal("connected", Next<string>());
        }

        void ReadAllAfterConnect()
        {
            Next<Device>();
            Next<DeviceConfig>();
            Next<Report>();
        }

        [Fact]
        public void SetDeviceConfig_WritesTheSettingsBlock_AndRejectsWhatTheLoggerCannotHold()
        {
            Image(Begin, 5, 6).Save(_ImagePath);
            _Server.Start();
            Assert.Equal("connected", Next<string>());
            Next<Device>();
            var config = Next<DeviceConfig>();
            Next<Report>();

            // DelayTime is in seconds, and the logger stores it in minutes (600 gives 10). The
            // second alarm set gets an enabled low limit of −20.
            config.Interval = 300;
            config.DelayTime = 600;
            config.Description = "Frozen goods";
            config.TemperatureAlarmList[1].L_Enable = true;
            config.TemperatureAlarmList[1].L = -20;
            _Server.SetDeviceConfig(config);
            Assert.True(Next<bool>());

            // Reading the config back also starts a report read through the handler, so that
            // report is taken too.
            _Server.GetDeviceConfig();
            var read = Next<DeviceConfig>();
            Next<Report>();
            Assert.Equal(new object[] { 300, 600, "Frozen goods", -20.0 }, new object[] { read.Interval, read.DelayTime, read.Description, read.TemperatureAlarmList[1].L });

            // The é is not ASCII, and the logger keeps the description as ASCII bytes, so this
            // write is expected to report false.
            config.Description = "Température";
            _Server.SetDeviceConfig(config);
            Assert.False(Next<bool>());
        }
    }
}
