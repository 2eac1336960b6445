/*
 * Stores a generated report of twelve readings, eleven at 9 and a last one at 7.25. The test loads
 * it back by ID, regenerates it, and exports it through CsvUtil as .csv or .txt. It then checks
 * the header lines, firmware 109 shown as 1.09, the count of 12, the H1 and L1 alarm lines, and
 * the reading rows.
 */
using System;
using System.IO;
using System.Linq;
using VibrationManage;
using VibrationManage.Builder;
using Xunit;

namespace Tests
{
    public class CsvTests : AppDataTest
    {
        [Theory]
        [InlineData(false, ".csv")]
        [InlineData(true, ".txt")]
        public void StoredReport_IsExported_WithHeaderAlarmsAndReadings(bool isTxt, string extension)
        {
            var server = new AppServer();
            AppServer._ReportDbService.Create(MakeReport("D0004", new DateTime(2024, 2, 3, 4, 5, 0), 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 7.25));
            var report = server.GetReport(AppServer._ReportDbService.GetLastReport("D0004").ID);
            report.Generate();

            string path = new CsvUtil(new BuilderOptions()).GenerateCSV(server, report, isTxt);

            Assert.EndsWith(extension, path);
            string[] lines = File.ReadAllLines(path);
            Assert.Contains("Device Information", lines);
            Assert.Contains("ID:   D0004", lines);
            Assert.Contains("Firmware Ver:   1.09", lines);
            Assert.Contains(lines, l => l.EndsWith(":      12"));
            // Column 7 of alarm entries 1 and 2 is the value these lines must end with. The check
            // that follows makes them differ, so the two lines cannot both match the same value.
            Assert.Contains(lines, l => l.StartsWith("H1:") && l.EndsWith("," + report.TempAlarmInfo[1][7]));
            Assert.Contains(lines, l => l.StartsWith("L1:") && l.EndsWith("," + report.TempAlarmInfo[2][7]));
            Assert.NotEqual(report.TempAlarmInfo[1][7], report.TempAlarmInfo[2][7]);
            // Rows end with vibration then temperature, and the last reading, 7.25, appears as
            // 7.2.
            var rows = lines.Where(l => l.EndsWith(",1.5,9.0") || l.EndsWith(",1.5,7.2")).ToList();
            Assert.Equal(12, rows.Count);
            // The last row begins with the end time, with the space between date and time turned
            // into a comma, so date and time are separate columns.
            Assert.StartsWith(server.GetDateTime(report.EndTime).Replace(' ', ','), rows.Last());
        }
    }
}
