/*
 * Exercises the report store behind AppServer._ReportDbService through AppServer's query, read and
 * delete methods. Reports come from MakeReport, whose values after the date become the readings'
 * temperatures. The first test stores three reports and narrows them by time window, device,
 * Status condition and page. It then deletes two and checks that later reads and appends on a
 * removed ID give null. The other tests check that Create and AddData give null when an event or
 * reading holds NaN, and that a report written to a .dat file with XmlSerializer and read back is
 * stored and found by device and serial ID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using VibrationManage;
using VibrationManage.Model;
using VibrationManage.Utils;
using Xunit;

namespace Tests
{
    public class ReportDbTests : AppDataTest
    {
        [Fact]
        public void GetReports_FiltersByTimeDeviceAndAlarm_AndPages()
        {
            var server = new AppServer();
            var day = new DateTime(2024, 3, 1, 8, 0, 0);
            AppServer._ReportDbService.Create(MakeReport("A0001", day, 5, 5, 5));
            AppServer._ReportDbService.Create(MakeReport("A0001", day.AddDays(1), 5, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9));
            AppServer._ReportDbService.Create(MakeReport("B0002", day.AddDays(2), 1, 1));
            // The window runs from a day before the first report to five days after it, so all
            // three reports fall inside.
            long beginTime = DateTimeUtil.GetTimestamp(day.AddDays(-1)), endTime = DateTimeUtil.GetTimestamp(day.AddDays(5));

            var reports = server.GetReports(1, 14, beginTime, endTime, "", out int total);
            Assert.Equal(3, total);
            // Each count equals the number of values after the date in MakeReport: 3, 12 and 2.
            Assert.Equal(new[] { 3, 12, 2 }, reports.OrderBy(a => a.BeginTime).Select(a => a.DataCount));

            // The filter is condition text with a leading space; the empty string above matched
            // all three reports.
            server.GetReports(1, 14, beginTime, endTime, " DeviceID = 'A0001'", out total);
            Assert.Equal(2, total);
            var alarms = server.GetReports(1, 14, beginTime, endTime, " DeviceID = 'A0001' and Status = 1", out total);
            // Of the two A0001 reports, only the 12-reading one matches Status = 1.
            Assert.Equal(12, Assert.Single(alarms).DataCount);

            // With two rows per page, page 2 holds only the third of three reports, while total
            // still counts every match.
            var page2 = server.GetReports(2, 2, beginTime, endTime, "", out total);
            Assert.Equal(3, total);
            Assert.Single(page2);

            // Ending the window 12 hours after the first report's start leaves only that report.
            server.GetReports(1, 14, beginTime, DateTimeUtil.GetTimestamp(day.AddHours(12)), "", out total);
            Assert.Equal(1, total);

            // DelReports returns the number removed, here both A0001 reports.
            Assert.Equal(2, server.DelReports(reports.Where(a => a.DeviceID == "A0001").Select(a => a.ID).ToArray()));
            Assert.Equal("B0002", Assert.Single(server.GetReports(1, 14, beginTime, endTime, "", out total)).DeviceID);
            int deleted = reports.First(a => a.DeviceID == "A0001").ID;
            Assert.Null(server.GetReport(deleted));
            // Appending readings to a deleted report's ID gives null.
            Assert.Null(AppServer._ReportDbService.AddData(deleted, MakeReport("A0001", day, 7).Datas, null));
        }

        [Fact]
        public void CreateAndAddData_ReturnNull_WhenReadingsAreNotSaved()
        {
            var report = MakeReport("D0004", new DateTime(2024, 6, 1, 9, 0, 0), 5, 6);
            report.AccelerationTriggerEventDatas = new List<AccelerationTriggerEventData> { new AccelerationTriggerEventData { Vibration = double.NaN, CreateTime = report.BeginTime } };
            // A NaN vibration in the trigger event makes Create return null, yet the next line
            // still finds a report for D0004 by device ID.
            Assert.Null(AppServer._ReportDbService.Create(report));

            int id = AppServer._ReportDbService.GetLastReport("D0004").ID;
            var more = MakeReport("D0004", new DateTime(2024, 6, 2, 10, 0, 0), double.NaN).Datas;
            // A NaN temperature in the appended reading likewise makes AddData return null.
            Assert.Null(AppServer._ReportDbService.AddData(id, more, null));
        }

        [Fact]
        public void DatFile_WrittenAndImported_IsFoundWithItsReadings()
        {
            var report = MakeReport("C0003", new DateTime(2024, 5, 2, 10, 0, 0), 4.5, 6.25, 12);
            report.SerialID = "7";
            var serializer = new XmlSerializer(typeof(Report));
            // Named device-serial.dat in the OutPut folder under Root.
            string path = Path.Combine(Root, "OutPut", "C0003-7.dat");
            using (var writer = new StreamWriter(path, false))
            {
                serializer.Serialize(writer, report);
            }

            Report imported;
            using (var reader = new StreamReader(path))
            {
                imported = (Report)serializer.Deserialize(reader);
            }
            // The deserialized copy is stored instead of the original object, so the checks below
            // also cover the XML round trip.
            AppServer._ReportDbService.Create(imported);

            var stored = AppServer._ReportDbService.GetReport("C0003", imported.SerialID);
            Assert.NotNull(stored);
            Assert.Equal(report.BeginTime, stored.BeginTime);
            Assert.Equal(report.EndTime, stored.EndTime);
            Assert.Equal(new[] { 4.5, 6.25, 12 }, stored.Datas.Select(a => a.Temperature));
        }
    }
}
