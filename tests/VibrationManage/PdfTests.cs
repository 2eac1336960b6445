/*
 * Drives the device service, chart, PDF, CSV and print utilities end to end from a saved logger
 * image, then checks the output with the pdfinfo, pdftotext and pdffonts command-line tools.
 * ReadLogger saves the image and sets TDL_DEVICE_IMAGE to it. It then reads and stores a report
 * and hands back the copy reloaded through the shared AppServer, so each test works on what the
 * database returns. Export builds both charts and the PDF from that report, and Run and Pages read
 * the PDF back as text and a page count. The Chinese test changes the thread UI culture only for
 * its own body.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using VibrationManage;
using VibrationManage.Builder;
using VibrationManage.Model;
using VibrationManage.Services;
using Xunit;

namespace Tests
{
    /// <summary>PDF export, chart images and printing of reports read from the logger stand-in.</summary>
    public class PdfTests : AppDataTest
    {
        /// <summary>
        /// One AppServer with a default Setting serves every test in the class; its GetReport and
        /// GetDateTime give the reloaded report and the date text the PDF is expected to contain.
        /// </summary>
        readonly AppServer _Server = new AppServer { AppSetting = new Setting() };

        public PdfTests()
        {
            // Relative paths resolve against the current directory, so this makes them start from
            // the test output folder whatever folder the runner was launched in.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>Reads the logger as the program does and stores the report.</summary>
        Report ReadLogger(LoggerImage image)
        {
            string path = Path.Combine(Root, "logger.img");
            image.Save(path);
            // The variable is set before the service on the next line is built and connected.
            Environment.SetEnvironmentVariable("TDL_DEVICE_IMAGE", path);
            var service = new DeviceService();
            Assert.True(service.ConnectDevice() && service.GetDeviceInfo());
            Assert.NotNull(service.GetDeviceConfig());
            var report = service.GetReport();
            AppServer._ReportDbService.Create(report);
            // The report read from the device is not returned itself: the last stored report for
            // its device ID is loaded back by ID, so assertions see the saved form.
            return _Server.GetReport(AppServer._ReportDbService.GetLastReport(report.DeviceID).ID);
        }

        static string Run(string command, string args)
        {
            var psi = new ProcessStartInfo(command, args) { UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8, RedirectStandardError = true };
            using (var p = Process.Start(psi))
            {
                // Output and error text are joined into one string so callers can search both at
                // once; both streams are read to their end before WaitForExit.
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        static int Pages(string pdf)
        {
            string info = Run("pdfinfo", "\"" + pdf + "\"");
            // Run folds the error stream into this text, so any message containing Error fails the
            // test before the page line is parsed.
            Assert.DoesNotContain("Error", info);
            // Takes the line starting with "Pages:", drops those six characters and parses the
            // rest, e.g. "Pages:          4" gives 4.
            return int.Parse(info.Split('\n').First(l => l.StartsWith("Pages:")).Substring(6).Trim());
        }

        string Export(Report report, PdfUtil pdf)
        {
            // Chart kinds 1 and 2 come from separate PngChartUtil instances and go to GeneratePDF
            // as the temperature and vibration images.
            string chartByTemp = new PngChartUtil(new BuilderOptions()).GeneratePngChart(_Server, report, 1);
            string chartByV = new PngChartUtil(new BuilderOptions()).GeneratePngChart(_Server, report, 2);
            string file = pdf.GeneratePDF(_Server, report, chartByTemp, chartByV);
            Assert.True(File.Exists(file));
            // Backslashes become forward slashes before the path is quoted into the tool command
            // lines.
            return file.Replace('\\', '/');
        }

        static LoggerImage Image(int count)
        {
            var image = new LoggerImage { ID = "TDL069876543" };
            // Readings cycle through 4, 5 and 6 from index 0, except where i % 50 == 7, which
            // reads 11.5; 600 readings hold 12 such spikes (7, 57, ... 557).
            image.Temperatures = Enumerable.Range(0, count).Select(i => i % 50 == 7 ? 11.5 : 4.0 + i % 3).ToList();
            image.Settings.Interval = 60;
            image.Settings.TemperatureAlarmList[0].H_DelayTime = 0;
            return image;
        }

        [Fact]
        public void IntervalReport_GivesSummaryChartAndReadings()
        {
            var report = ReadLogger(Image(600));
            // Reading 3 becomes a mark; the last assertion expects its time on the first page,
            // taken by splitting pdftotext output at form feeds.
            report.Datas[3].DataTypeID = DataType.Mark;
            var pdf = new PdfUtil(new BuilderOptions());
            string file = Export(report, pdf);

            Assert.Equal(4, pdf.GetPdf_PageSize());
            // The page count PdfUtil reports after GeneratePDF must match what pdfinfo counts in
            // the file.
            Assert.Equal(pdf.GetPdf_PageSize(), Pages(file));
            string text = Run("pdftotext", "-layout \"" + file + "\" -");
            Assert.Contains("TDL069876543", text);
            Assert.Contains("First Point:", text);
            Assert.Contains("60 sec", text);
            Assert.Contains("11.5", text);
            // The expected text uses °C where the alarm info holds ℃, matching how the extracted
            // text reads.
            Assert.Contains(report.TempAlarmInfo[1][0].Replace("℃", "°C"), text);
            // The time of the last of the 600 readings must appear, so the readings table has to
            // run to the end.
            Assert.Contains(_Server.GetDateTime(report.Datas[599].CreateTime), text);
            Assert.Contains(_Server.GetDateTime(report.Datas[3].CreateTime), text.Split('\f')[0]);
        }

        [Fact]
        public void TriggerReport_PutsEventPagesBeforeTemperaturePages()
        {
            var image = Image(10);
            image.Settings.AccelerationMode = AccelerationMode.Trigger;
            // Events fall 70 s and 130 s after the start, inside the span of the ten readings.
            image.TriggerEvents = new List<KeyValuePair<DateTime, double>>
            {
                new KeyValuePair<DateTime, double>(image.BeginTime.AddSeconds(70), 12.25),
                // Under the 5 g limit: the vibration reads rounded (3.4), as in the CSV, not truncated (3.3).
                new KeyValuePair<DateTime, double>(image.BeginTime.AddSeconds(130), 3.37)
            };
            var report = ReadLogger(image);
            var pdf = new PdfUtil(new BuilderOptions());
            string file = Export(report, pdf);

            // pdftotext separates pages with form feeds, so pages[2] is the third page and
            // pages[3] the fourth.
            Assert.Equal(4, Pages(file));
            string[] pages = Run("pdftotext", "-layout \"" + file + "\" -").Split('\f');
            // 12.25 is printed with one decimal as 12.3; it must sit on the event page and not on
            // the readings page after it.
            Assert.Contains("12.3", pages[2]);
            // Whitespace on both sides keeps values such as 13.4 or 3.45 from matching.
            Assert.Matches(@"\s3\.4\s", pages[2]);
            Assert.DoesNotContain("12.3", pages[3]);
            // The time of the tenth and last reading must land on the fourth page.
            Assert.Contains(_Server.GetDateTime(report.Datas[9].CreateTime), pages[3]);
        }

        [Fact]
        public void ChineseReport_ReadsInChinese_AndPrints()
        {
            // As the program's export handlers do before a PDF or CSV is made.
            AppServer.AppLanguage = "zh-CN";
            var culture = Thread.CurrentThread.CurrentUICulture;
            // The previous culture is restored in finally even when an assertion throws, so later
            // work on this thread keeps it.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
            try
            {
                ExportChineseReport();
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }

        void ExportChineseReport()
        {
            string spool = Path.Combine(Root, "spool");
            // PRINTER_SPOOL names a folder under Root; the last assertion looks there for the
            // printed file under the PDF's file name.
            Environment.SetEnvironmentVariable("PRINTER_SPOOL", spool);
            var report = ReadLogger(Image(20));

            string chart = new PngChartUtil(new BuilderOptions()).GeneratePngChart(_Server, report, 1);
            foreach (string png in new[] { chart, new PngChartUtil(new BuilderOptions()).GeneratePngChart(_Server, report, 2) })
            {
                // 700 x 350 in the PNG header.
                Assert.Equal(new[] { 0, 0, 2, 0xBC, 0, 0, 1, 0x5E }, File.ReadAllBytes(png).Skip(16).Take(8).Select(b => (int)b));
            }

            var pdf = new PdfUtil(new BuilderOptions());
            // No vibration chart is passed here, and the expected page count is 3 against the 4 of
            // the interval report.
            string file = pdf.GeneratePDF(_Server, report, chart, null).Replace('\\', '/');
            Assert.Equal(3, Pages(file));
            // pdffonts must list a CID TrueType font with Identity-H encoding, the font form that
            // maps two-byte glyph IDs, which the Chinese text needs.
            Assert.Contains("CID TrueType      Identity-H", Run("pdffonts", "\"" + file + "\""));
            string text = Run("pdftotext", "-layout \"" + file + "\" -");
            Assert.Contains("60 秒", text);
            Assert.Contains("第一个记录点：", text);
            string csv = new CsvUtil(new BuilderOptions()).GenerateCSV(_Server, report, false);
            // The CSV is read back as GB2312, and one whole line must equal the Chinese section
            // heading.
            Assert.Contains("设备信息", File.ReadAllLines(csv, Encoding.GetEncoding("gb2312")));

            // Printer takes no argument and is called on the instance that made the PDF; the
            // spooled copy must match that PDF byte for byte.
            pdf.Printer();
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(spool, Path.GetFileName(file))));
        }
    }
}
