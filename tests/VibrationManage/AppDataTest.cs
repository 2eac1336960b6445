/*
 * Each test gets a new temporary root. The constructor points AppServer's static AppDataPath and
 * language at it, creates its OutPut folder, and then initializes the report database. The order
 * matters, because initialize runs only after the path has been set. MakeReport builds reports the
 * way the program does, for tests that store or export them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VibrationManage;
using VibrationManage.Model;
using VibrationManage.Utils;

namespace Tests
{
    /// <summary>Points the program's AppData folder at a new temporary folder for each test.</summary>
    public abstract class AppDataTest : IDisposable
    {
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "tdl_" + Guid.NewGuid().ToString("N"));

        protected AppDataTest()
        {
            AppServer.AppDataPath = Root + "\\";
            AppServer.AppLanguage = "en-US";
            Directory.CreateDirectory(Path.Combine(Root, "OutPut"));
            AppServer._ReportDbService.initialize();
        }

        public virtual void Dispose()
        {
            // Only IOException is swallowed, for example a file still held open. Any other
            // exception still fails the test.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }

        /// <summary>A report of readings a minute apart from the given local time, as Generate makes it.</summary>
        protected static Report MakeReport(string deviceId, DateTime begin, params double[] temperatures)
        {
            // Interval 60 matches the one-minute spacing of the readings below.
            var config = new DeviceConfig { ID = deviceId, DType = DeviceType.TDL06, FirmwareVersion = 109, Interval = 60, IsOpenAccelerationAlarm = false };
            var report = new Report(config);
            var datas = new List<TerminalData>();
            for (int i = 0; i < temperatures.Length; i++)
            {
                // CreateTime comes from the local time begin through GetTimestamp, and every
                // reading gets vibration 1.5.
                datas.Add(new TerminalData { Temperature = temperatures[i], Vibration = 1.5, CreateTime = DateTimeUtil.GetTimestamp(begin.AddMinutes(i)) });
            }
            report.Generate(datas, null);
            return report;
        }
    }
}
