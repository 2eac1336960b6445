/*
 * Builds a multi-page PDF report for one Report from PDF form templates under Resources\Pdf, then
 * merges the pages into one file under the app data OutPut folder. GeneratePDF is the entry point.
 * It stores the app server and report in fields, splits the records into page-sized slices, and
 * picks a font and temperature unit. It then calls the page builders, which take no report
 * arguments and read those fields. Each builder fills a template's AcroFields through PdfStamper,
 * draws images and row tables over field positions, flattens the form and returns the page in a
 * MemoryStream. PdfCopy joins the streams as summary, chart, vibration-event pages and record
 * pages, and the path is kept so Printer can print it.
 */
using iTextSharp.text.pdf;
using iTextSharp.text;
using System;
using System.Collections.Generic;
using System.IO;
using VibrationManage.Model;
using VibrationManage.Utils;
using Font = iTextSharp.text.Font;
using VibrationManage.Properties;

namespace VibrationManage.Builder
{
    /// <summary>
    /// Per-report state lives in instance fields: GeneratePDF sets them immediately before calling
    /// the private page builders, which read them instead of taking parameters.
    /// </summary>
    public class PdfUtil
    {
        /// <summary>
        /// Read for IsShowDataList, which decides whether data pages are built at all and how the
        /// page total on pages 1 and 2 is written.
        /// </summary>
        public BuilderOptions Options;
        /// <summary>
        /// Source of the app settings (logo file name, web URL) and of the date, date-format and
        /// time-span formatting used on every page.
        /// </summary>
        public AppServer _AppServer;
        /// <summary>
        /// The report being rendered; set by GeneratePDF and read by every page builder and by
        /// DrawingTable for value formatting and alarm limits.
        /// </summary>
        public Report _Report;
        /// <summary>
        /// Full path of the logo image, or unset when no logo applies; drawn on the summary page
        /// and on every data page.
        /// </summary>
        public string PdfLogo;
        /// <summary>
        /// Temperature chart image path drawn on page 2; assigned only when the file passed to
        /// GeneratePDF exists.
        /// </summary>
        public string PdfChartByTemp;
        /// <summary>
        /// Vibration chart image path drawn into the chart field of the summary page; assigned
        /// under the same existence rule as PdfChartByTemp.
        /// </summary>
        public string PdfChartByV;
        /// <summary>
        /// Number of record pages: record count divided by entries per page, rounded up.
        /// </summary>
        public int Pdf_DataByTemp;
        /// <summary>
        /// Number of vibration-event pages; computed only in trigger-event mode.
        /// </summary>
        public int Pdf_DataByV;
        /// <summary>
        /// Columns of rows per data page; the data templates fill fields txtList1 to txtList5 with
        /// one column each, and the headers txtT1 to txtT5 match them.
        /// </summary>
        public static int Pdf_Data_Column_Size = 5;
        /// <summary>
        /// Rows per column: 96 by default, 99 in interval mode, so one data page holds 480 or 495
        /// entries.
        /// </summary>
        public int Pdf_Row_Size = 96;
        /// <summary>
        /// Unit suffix appended to every temperature; GeneratePDF replaces it with the report's
        /// unit and may rewrite it into the two-character °C/°F form.
        /// </summary>
        public string TemperatureUnit = "°C";


        /// <summary>
        /// Per-page slices of the report records; element i holds the entries printed on record
        /// page i.
        /// </summary>
        public List<TerminalData>[] TerminalDatasByTemp;
        /// <summary>
        /// Per-page slices of the trigger events, laid out the same way as TerminalDatasByTemp.
        /// </summary>
        public List<AccelerationTriggerEventData>[] AccelerationTriggerEventDatasByV;
        /// <summary>
        /// Path of the file written by the latest successful GeneratePDF; Printer prints this file.
        /// </summary>
        public string outFilePath;
        /// <summary>
        /// Font used for form field text and for the endorsement and log tables; starts as the
        /// built-in default font and is replaced per language in GeneratePDF.
        /// </summary>
        private BaseFont Pdf_Font = BaseFont.CreateFont();
        /// <summary>
        /// Only stores the options; all report data arrives later through GeneratePDF.
        /// </summary>
        public PdfUtil(BuilderOptions options)
        {
            // A null options object is rejected at once, because GeneratePDF and the page builders
            // read Options without checking it.
            if (options == null)
            {
                throw new Exception("Options is not null");
            }

            this.Options = options;
        }

        /// <summary>
        /// Builds the full report and returns the output file path, or null when any step throws;
        /// the exception is logged, not rethrown. The chart image paths are optional: a path whose
        /// file does not exist simply leaves that image out.
        /// </summary>
        public string GeneratePDF(AppServer appServer, Report report, string pdfChartByTemp, string pdfChartByV)
        {
            try
            {
                // Both arguments are checked inside the try, so a null argument ends as a logged
                // error and a null result, not as an exception to the caller.
                if (appServer == null)
                {
                    throw new Exception("appServer is null");
                }

                if (report == null)
                {
                    throw new Exception("report is null");
                }

                _AppServer = appServer;

                _Report = report;

                // Generate runs before any report value below is read, including DataCount, Datas,
                // AccelerationMode and the summary statistics.
                _Report.Generate();

                // Interval mode fits three more rows per column, raising a page from 96 × 5 = 480
                // to 99 × 5 = 495 entries.
                if (_Report.AccelerationMode == AccelerationMode.Interval)
                {
                    Pdf_Row_Size = 99;
                }

                // A configured logo is used only if that file exists in Resources. Otherwise,
                // outside the neutral version, the built-in logo.png is used; in the neutral
                // version without a valid configured logo, PdfLogo is not assigned and no logo is
                // drawn.
                if (!string.IsNullOrEmpty(_AppServer.AppSetting.Logo) && File.Exists(Directory.GetCurrentDirectory() + "\\Resources\\" + _AppServer.AppSetting.Logo))
                {
                    PdfLogo = Directory.GetCurrentDirectory() + "\\Resources\\" + _AppServer.AppSetting.Logo;
                }
                else if (!AppServer.IsNeutralVersion)
                {
                    PdfLogo = Directory.GetCurrentDirectory() + "\\Resources\\logo.png";
                }
                // The chart fields are assigned only for existing files; the page builders test
                // the file again before drawing it.
                if (File.Exists(pdfChartByTemp))
                {
                    PdfChartByTemp = pdfChartByTemp;
                }

                if (File.Exists(pdfChartByV))
                {
                    PdfChartByV = pdfChartByV;
                }

                // Entries per data page, for example 96 rows × 5 columns = 480.
                int pageDataSize = Pdf_Row_Size * Pdf_Data_Column_Size;

                // Ceiling division of records into pages. Example with 480 per page and 1000
                // records: 1000 / 480 = 2 with remainder 40, so the count rises to 3 pages. With
                // no records, nothing is sliced here.
                if (report.DataCount > 0)
                {
                    Pdf_DataByTemp = report.DataCount / pageDataSize;
                    if (report.DataCount % pageDataSize > 0)
                    {
                        Pdf_DataByTemp++;
                    }

                    TerminalDatasByTemp = new List<TerminalData>[Pdf_DataByTemp];
                    for (int i = 0; i < TerminalDatasByTemp.Length; i++)
                    {
                        // Page i starts at pageDataSize × i, and the last page takes only what
                        // remains. Continuing the example, page 2 starts at 960 and takes 1000 −
                        // 960 = 40 entries, so GetRange never runs past the list.
                        int start = pageDataSize * i;
                        int count = report.DataCount - start > pageDataSize ? pageDataSize : report.DataCount - start;
                        TerminalDatasByTemp[i] = _Report.Datas.GetRange(start, count);
                    }
                }

                // Trigger-event pages exist only in trigger-event mode. In every other mode
                // Pdf_DataByV stays 0, and numbering and the page total leave them out.
                if (report.AccelerationMode == AccelerationMode.Trigger)
                {
                    // Same ceiling division and slicing as for the records, applied to the trigger
                    // events; 481 events at 480 per page give 2 pages, the second holding one
                    // event.
                    var eventDatas = report.AccelerationTriggerEventDatas;
                    if (eventDatas.Count > 0)
                    {
                        Pdf_DataByV = eventDatas.Count / pageDataSize;
                        if (eventDatas.Count % pageDataSize > 0)
                        {
                            Pdf_DataByV++;
                        }

                        AccelerationTriggerEventDatasByV = new List<AccelerationTriggerEventData>[Pdf_DataByV];
                        for (int i = 0; i < AccelerationTriggerEventDatasByV.Length; i++)
                        {
                            int start = pageDataSize * i;
                            int count = eventDatas.Count - start > pageDataSize ? pageDataSize : eventDatas.Count - start;
                            AccelerationTriggerEventDatasByV[i] = eventDatas.GetRange(start, count);
                        }
                    }
                }

                // The unit comes from the report first; the language branches below may rewrite
                // it.
                TemperatureUnit = _Report.GetTemperatureUnit();

                // Chinese and Japanese load the SimHei TrueType file with Identity-H encoding,
                // which addresses glyphs by Unicode and so lets form text hold CJK characters.
                var fontFile = Directory.GetCurrentDirectory() + "\\Resources\\Fonts\\simhei.ttf";
                if (AppServer.AppLanguage == "zh-CN")
                {
                    Pdf_Font = BaseFont.CreateFont(fontFile, BaseFont.IDENTITY_H, BaseFont.NOT_EMBEDDED);
                }
                else if (AppServer.AppLanguage == "ja")
                {
                    // Japanese uses the same font file as Chinese, but its temperature unit is
                    // rewritten into the two-character form like the default branch.
                    Pdf_Font = BaseFont.CreateFont(fontFile, BaseFont.IDENTITY_H, BaseFont.NOT_EMBEDDED);
                    TemperatureUnit = TemperatureUnit.Replace("℃", "°C").Replace("℉", "°F");
                }
                else
                {
                    // The default built-in font has a single-byte encoding, so the one-character ℃
                    // and ℉ symbols are replaced by a degree sign followed by C or F, which that
                    // encoding can show.
                    Pdf_Font = BaseFont.CreateFont();
                    TemperatureUnit = TemperatureUnit.Replace("℃", "°C").Replace("℉", "°F");
                }


                // Summary
                var ms_summary = GeneratePDF_Summary();

                // Chart
                var ms_chart = GeneratePDF_Chart();

                // Data
                MemoryStream[] ms_dataByV = null;
                // Both arrays stay null when the data list is off, so only summary and chart are
                // merged. A data builder that fails also returns null, and its pages are then just
                // left out; a null summary or chart stream instead makes ToArray throw below, and
                // the whole method returns null.
                MemoryStream[] ms_dataByTemp = null;

                // In trigger-event mode, vibration events and temperature records go on separate
                // page sets, with the vibration pages first. In other modes, one combined table
                // carries both values per row.
                if (Options.IsShowDataList)
                {
                    // GeneratePDF_DataTemp numbers its pages after the vibration pages, so it
                    // relies on Pdf_DataByV computed above.
                    if (report.AccelerationMode == AccelerationMode.Trigger)
                    {
                        ms_dataByV = GeneratePDF_DataV();
                        ms_dataByTemp = GeneratePDF_DataTemp();
                    }
                    else
                    {
                        ms_dataByTemp = GeneratePDF_DataTempV();
                    }
                }


                // The name joins device ID, serial ID and a GUID in N format (32 hex digits), so
                // repeated exports of one report get distinct files. AppDataPath is joined to
                // OutPut\ with no separator added.
                var fileName = _Report.DeviceID + "-" + _Report.SerialID + "-" + Guid.NewGuid().ToString("N");
                var filePath = AppServer.AppDataPath + "OutPut\\" + fileName + ".pdf";
                // FileMode.Create replaces any existing file of the same name.
                var fileStream = new FileStream(filePath, FileMode.Create);

                var doc = new Document();
                // PdfCopy appends whole pages taken from other PDFs into doc and writes them to
                // the file stream.
                var pdf = new PdfCopy(doc, fileStream);
                doc.Open();
                // Pages are appended as summary, chart, vibration-event pages, then record pages;
                // this order must match the page numbers each builder stamped, or the printed
                // "n/total" labels will be wrong.
                PdfReader reader = new PdfReader(ms_summary.ToArray());
                doc.NewPage();
                pdf.AddDocument(reader);

                reader = new PdfReader(ms_chart.ToArray());
                doc.NewPage();
                pdf.AddDocument(reader);

                // Each stream is one filled template page; the loop keeps the order of the slices,
                // so page numbers rise in sequence.
                if (ms_dataByV != null)
                {
                    for (int i = 0; i < ms_dataByV.Length; i++)
                    {
                        reader = new PdfReader(ms_dataByV[i].ToArray());
                        doc.NewPage();
                        pdf.AddDocument(reader);
                    }
                }

                if (ms_dataByTemp != null)
                {
                    for (int i = 0; i < ms_dataByTemp.Length; i++)
                    {
                        reader = new PdfReader(ms_dataByTemp[i].ToArray());
                        doc.NewPage();
                        pdf.AddDocument(reader);
                    }
                }

                // Closing the document finishes the PDF; the path is recorded only after this step
                // succeeds.
                doc.Close();

                // Kept so Printer can print this file later.
                this.outFilePath = filePath;

                return filePath;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, "PdfUtil GeneratePDF => " + ex.StackTrace + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fills page 1 from the summary template: logo, pass or alarm icon, vibration chart,
        /// device and trip details, statistics, marks and alarm tables. Returns the flattened page,
        /// or null after logging if anything throws, for example a template field that is absent.
        /// </summary>
        private MemoryStream GeneratePDF_Summary()
        {
            try
            {
                // Only zh-CN has its own summary template; every other language, Japanese
                // included, uses the default one.
                var pdfTemplateFile = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\template_summary.pdf";

                if (AppServer.AppLanguage == "zh-CN")
                {
                    pdfTemplateFile = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\template_summary_zh_CN.pdf";
                }

                MemoryStream outputStream = new MemoryStream();
                PdfStamper stamp = new PdfStamper(new PdfReader(pdfTemplateFile), outputStream);
                AcroFields form = stamp.AcroFields;
                // 添加自定义的字体
                form.AddSubstitutionFont(Pdf_Font);

                // Each image goes over a named template field: the field's position gives its page
                // and box, ScaleToFit resizes the image to fit the box while keeping its aspect
                // ratio, and the image is anchored at the box's bottom-left corner on the
                // over-content layer. Indexing [0] takes the field's first widget and needs the
                // template to define it.
                if (PdfLogo != null && File.Exists(PdfLogo))
                {
                    var af_image = form.GetFieldPositions("ImageLogo_af_image")[0];
                    int pageNumber = af_image.page;
                    Rectangle fieldRect = af_image.position;
                    float x = fieldRect.Left;
                    float y = fieldRect.Bottom;
                    iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(PdfLogo);
                    // 图片大小自适应文本框
                    PdfContentByte cb = stamp.GetOverContent(pageNumber);
                    image.ScaleToFit(fieldRect.Width, fieldRect.Height);
                    image.SetAbsolutePosition(x, y);
                    cb.AddImage(image);
                }

                // The icon is the pass image by default and switches to the alarm image only when
                // the report status is Alarm.
                var statusIconPath = Directory.GetCurrentDirectory() + "\\Resources\\v.png";
                if (_Report.Status == ReportStatus.Alarm)
                {
                    statusIconPath = Directory.GetCurrentDirectory() + "\\Resources\\x.png";
                }
                if (statusIconPath != null && File.Exists(statusIconPath))
                {
                    var af_image = form.GetFieldPositions("ImageAlarm_af_image")[0];
                    int pageNumber = af_image.page;
                    Rectangle fieldRect = af_image.position;
                    float x2 = fieldRect.Left;
                    float y2 = fieldRect.Bottom;
                    iTextSharp.text.Image image2 = iTextSharp.text.Image.GetInstance(statusIconPath);
                    // 图片大小自适应文本框
                    PdfContentByte cb = stamp.GetOverContent(pageNumber);
                    image2.ScaleToFit(fieldRect.Width, fieldRect.Height);
                    image2.SetAbsolutePosition(x2, y2);
                    cb.AddImage(image2);
                }

                // The vibration chart is placed on the summary page; the temperature chart goes to
                // page 2 in GeneratePDF_Chart.
                if (PdfChartByV != null && File.Exists(PdfChartByV))
                {
                    var af_image = form.GetFieldPositions("ImageChart_af_image")[0];
                    int pageNumber = af_image.page;
                    Rectangle fieldRect = af_image.position;
                    float xV = fieldRect.Left;
                    float yV = fieldRect.Bottom;
                    iTextSharp.text.Image imageV = iTextSharp.text.Image.GetInstance(PdfChartByV);
                    // 图片大小自适应文本框
                    PdfContentByte cbV = stamp.GetOverContent(pageNumber);
                    imageV.ScaleToFit(fieldRect.Width, fieldRect.Height);
                    imageV.SetAbsolutePosition(xV, yV);
                    cbV.AddImage(imageV);
                }



                form.SetField("txtDeviceID", _Report.DeviceID);
                // Status text is one of two resource labels: the first for Alarm, the second for
                // every other status.
                form.SetField("txtAlarm", _Report.Status == ReportStatus.Alarm ? VibrationManage.Properties.Resources.l_226 : VibrationManage.Properties.Resources.l_179);
                form.SetField("txtAppVersion", "App(Windows):v" + AppServer.GetAppVersion());
                form.SetField("txtCreateTime", _AppServer.GetDateTime(_Report.CreateTime));
                form.SetField("txtNote", string.Format(VibrationManage.Properties.Resources.l_223, DateTime.Now.ToString("zzzz"), _AppServer.GetDateTimeFormat().ToUpper()));
                // The neutral version shows the bare device type name, with null turned into an
                // empty string; otherwise a fixed prefix is added in front of the name.
                if (AppServer.IsNeutralVersion)
                {
                    form.SetField("txtDeviceType", _Report.GetDeviceTypeName() ?? "");
                }
                else
                {
                    form.SetField("txtDeviceType", "TZ-" + _Report.GetDeviceTypeName());
                }

                form.SetField("txtDeviceID2", _Report.DeviceID);

                // StartDelay is in seconds and printed in minutes: 90 becomes 1.5, followed by a
                // resource label.
                form.SetField("txtStartDelay", TimeSpan.FromSeconds(_Report.StartDelay).TotalMinutes.ToString() + " " + VibrationManage.Properties.Resources.l_041);
                form.SetField("txtDescription", _Report.Description);
                // The firmware number is split after its first digit: 105 prints as 1.05, while a
                // one-digit value such as 5 prints as 5. with nothing after the point.
                form.SetField("txtFirmwareVersion", _Report.FirmwareVersion.ToString().Substring(0, 1) + "." + _Report.FirmwareVersion.ToString().Substring(1));
                // LogInterval goes through TimeSpan and comes back in seconds, so 60 prints as 60,
                // followed by a resource label.
                form.SetField("txtLogInterval", TimeSpan.FromSeconds(_Report.LogInterval).TotalSeconds.ToString() + " " + VibrationManage.Properties.Resources.l_042);
                form.SetField("txtFirstPoint", _AppServer.GetDateTime(_Report.BeginTime));
                form.SetField("txtStopTime", _AppServer.GetDateTime(_Report.EndTime));
                form.SetField("txtNumberOfPoints", _Report.DataCount.ToString());
                // TotalTime is in milliseconds; the app server formats the resulting span.
                form.SetField("txtTripLength", _AppServer.GetTimeSpan(TimeSpan.FromMilliseconds(_Report.TotalTime)));


                // Stop modes not listed below keep this default label; each listed mode maps to
                // its own resource label.
                var stopMode = VibrationManage.Properties.Resources.l_153;
                switch (_Report.StopMode)
                {
                    case StopMode.LowTemp:
                        stopMode = VibrationManage.Properties.Resources.l_154;
                        break;
                    case StopMode.FullMemory:
                        stopMode = VibrationManage.Properties.Resources.l_155;
                        break;
                    case StopMode.ButtonStop:
                        stopMode = VibrationManage.Properties.Resources.l_156;
                        break;
                    case StopMode.ShockAlarm:
                        stopMode = VibrationManage.Properties.Resources.l_434;
                        break;
                    case StopMode.Internal:
                        stopMode = VibrationManage.Properties.Resources.l_457;
                        break;
                    case StopMode.Shaking:
                        stopMode = VibrationManage.Properties.Resources.l_458;
                        break;
                    case StopMode.ForceStop:
                        stopMode = VibrationManage.Properties.Resources.l_435;
                        break;
                    case StopMode.NFC:
                        stopMode = VibrationManage.Properties.Resources.l_459;
                        break;
                    default:
                        break;
                }
                form.SetField("txtStopMode", stopMode);


                // Each statistic pairs a vibration value in g with a temperature in
                // TemperatureUnit; the MKT field shows a temperature only.
                form.SetField("txtMax", _Report.GetStringVibration(_Report.V_Max) + "g(Acceleration)/" + _Report.GetStringTemperature(_Report.T_Max) + TemperatureUnit + "(Temp)");
                form.SetField("txtMin", _Report.GetStringVibration(_Report.V_Min) + "g(Acceleration)/" + _Report.GetStringTemperature(_Report.T_Min) + TemperatureUnit + "(Temp)");
                form.SetField("txtAverage", _Report.GetStringVibration(_Report.V_Average) + "g(Acceleration)/" + _Report.GetStringTemperature(_Report.T_Average) + TemperatureUnit + "(Temp)");
                form.SetField("txtMKT", _Report.GetStringTemperature(_Report.MKT) + TemperatureUnit);

                // Start mode falls back to the default label unless it is Immediately or NFC.
                var startMode = VibrationManage.Properties.Resources.l_151;
                switch (_Report.StartMode)
                {
                    case StartMode.Immediately:
                        startMode = VibrationManage.Properties.Resources.l_152;
                        break;
                    case StartMode.NFC:
                        startMode = VibrationManage.Properties.Resources.l_433;
                        break;
                    default:
                        break;
                }

                form.SetField("txtStartMode", startMode);

                // Up to six marks fill txtMark1 to txtMark6, each as its number, time, vibration
                // in g and temperature with unit; a seventh or later mark is not shown. A null or
                // empty list writes N/A into the first slot only.
                var markList = _Report.GetMarkList();
                if (markList != null && markList.Count > 0)
                {
                    form.SetField("txtMark1", "1." + _AppServer.GetDateTime(markList[0].CreateTime) + " " + _Report.GetStringVibration(markList[0].Vibration) + "g " + _Report.GetStringTemperature(markList[0].Temperature) + TemperatureUnit);
                    if (markList.Count > 1)
                    {
                        form.SetField("txtMark2", "2." + _AppServer.GetDateTime(markList[1].CreateTime) + " " + _Report.GetStringVibration(markList[1].Vibration) + "g " + _Report.GetStringTemperature(markList[1].Temperature) + TemperatureUnit);

                    }
                    if (markList.Count > 2)
                    {
                        form.SetField("txtMark3", "3." + _AppServer.GetDateTime(markList[2].CreateTime) + " " + _Report.GetStringVibration(markList[2].Vibration) + "g " + _Report.GetStringTemperature(markList[2].Temperature) + TemperatureUnit);

                    }
                    if (markList.Count > 3)
                    {
                        form.SetField("txtMark4", "4." + _AppServer.GetDateTime(markList[3].CreateTime) + " " + _Report.GetStringVibration(markList[3].Vibration) + "g " + _Report.GetStringTemperature(markList[3].Temperature) + TemperatureUnit);
                    }
                    if (markList.Count > 4)
                    {
                        form.SetField("txtMark5", "5." + _AppServer.GetDateTime(markList[4].CreateTime) + " " + _Report.GetStringVibration(markList[4].Vibration) + "g " + _Report.GetStringTemperature(markList[4].Temperature) + TemperatureUnit);
                    }
                    if (markList.Count > 5)
                    {
                        form.SetField("txtMark6", "6." + _AppServer.GetDateTime(markList[5].CreateTime) + " " + _Report.GetStringVibration(markList[5].Vibration) + "g " + _Report.GetStringTemperature(markList[5].Temperature) + TemperatureUnit);
                    }
                }
                else
                {
                    form.SetField("txtMark1", "N/A");
                }

                var font1_7_3_Black = new Font(Pdf_Font, 7.3f, Font.NORMAL, BaseColor.BLACK);
                var font1_7_3_Red = new Font(Pdf_Font, 7.3f, Font.NORMAL, BaseColor.RED);

                // Each alarm item is a string array read by position: 0 condition, 1 and 2 delay
                // parts, 3 first violation time as a number, 4 time of violations, 5 number of
                // violations, 6 a number that chooses the status field, 7 status text. Null items
                // or items with fewer than 8 entries are skipped, leaving that row blank.
                // Temperature alarms fill rows 1 to 4.
                if (_Report.TempAlarmInfo != null && _Report.TempAlarmInfo.Length > 0)
                {
                    // At most four temperature alarms are shown; later items are dropped.
                    int pdfShowAlarmItemCount = 4;
                    for (int i = 0; i < _Report.TempAlarmInfo.Length; i++)
                    {
                        if (i >= pdfShowAlarmItemCount)
                        {
                            break;
                        }
                        var item = _Report.TempAlarmInfo[i];

                        int index = i + 1;
                        if (item != null && item.Length >= 8)
                        {
                            if (AppServer.AppLanguage != "zh-CN")
                            {
                                // Outside Chinese, ℃ and ℉ inside the condition text are rewritten
                                // into the two-character form, as for TemperatureUnit in
                                // GeneratePDF.
                                form.SetField("txtAlarmCondition" + index, item[0].Replace("℃", "°C").Replace("℉", "°F"));
                            }
                            else
                            {
                                form.SetField("txtAlarmCondition" + index, item[0]);
                            }

                            // The two delay parts are joined by nine spaces to line up under the
                            // template's columns.
                            form.SetField("txtAlarmDelay" + index, item[1] + "         " + item[2]);

                            // long.Parse throws on text that is not a whole number, which aborts
                            // the whole summary page. A value of 0 or less prints an all-zero
                            // placeholder time instead of a date.
                            if (long.Parse(item[3]) > 0)
                            {
                                form.SetField("txtAlarmFirstPointTime" + index, _AppServer.GetDateTime(long.Parse(item[3])));
                            }
                            else
                            {
                                form.SetField("txtAlarmFirstPointTime" + index, "00/00/00 00:00:00");
                            }

                            form.SetField("txtAlarmTimeOfViolations" + index, item[4]);
                            form.SetField("txtAlarmNoOfViolations" + index, item[5]);

                            // When entry 6 is positive, the field name repeats the index, so row 1
                            // writes txtAlarmStatus11 instead of txtAlarmStatus1; Convert.ToInt32
                            // throws on non-numeric text here as well.
                            if (Convert.ToInt32(item[6]) > 0)
                            {
                                form.SetField("txtAlarmStatus" + index + index, item[7]);
                            }
                            else
                            {
                                form.SetField("txtAlarmStatus" + index, item[7]);
                            }
                        }
                    }
                }

                // Vibration alarms use the same item layout but fill rows 5 to 8: index is i + 4 +
                // 1, so the first vibration alarm lands in row 5, and its alternate status field
                // is txtAlarmStatus55.
                if (_Report.VAlarmInfo != null && _Report.VAlarmInfo.Length > 0)
                {
                    int pdfShowAlarmItemCount = 4;
                    for (int i = 0; i < _Report.VAlarmInfo.Length; i++)
                    {
                        if (i >= pdfShowAlarmItemCount)
                        {
                            break;
                        }
                        var item = _Report.VAlarmInfo[i];

                        int index = i + pdfShowAlarmItemCount + 1;
                        if (item != null && item.Length >= 8)
                        {
                            if (AppServer.AppLanguage != "zh-CN")
                            {
                                form.SetField("txtAlarmCondition" + index, item[0].Replace("℃", "°C").Replace("℉", "°F"));
                            }
                            else
                            {
                                form.SetField("txtAlarmCondition" + index, item[0]);
                            }

                            form.SetField("txtAlarmDelay" + index, item[1] + "         " + item[2]);

                            if (long.Parse(item[3]) > 0)
                            {
                                form.SetField("txtAlarmFirstPointTime" + index, _AppServer.GetDateTime(long.Parse(item[3])));
                            }
                            else
                            {
                                form.SetField("txtAlarmFirstPointTime" + index, "00/00/00 00:00:00");
                            }

                            form.SetField("txtAlarmTimeOfViolations" + index, item[4]);
                            form.SetField("txtAlarmNoOfViolations" + index, item[5]);

                            if (Convert.ToInt32(item[6]) > 0)
                            {
                                form.SetField("txtAlarmStatus" + index + index, item[7]);
                            }
                            else
                            {
                                form.SetField("txtAlarmStatus" + index, item[7]);
                            }
                        }
                    }
                }


                form.SetField("txtWebUrl", _AppServer.AppSetting.WebUrl);
                // With the data list on, the total comes from GetPdf_PageSize; without it only
                // summary and chart are produced, so the label is fixed at 1/2. GetPdf_PageSize
                // counts data pages even when they are not built, which is why it is not used in
                // the second case.
                if (Options.IsShowDataList)
                {
                    form.SetField("txtPageIndex", "1/" + GetPdf_PageSize());
                }
                else
                {
                    form.SetField("txtPageIndex", "1/2");
                }

                // Flattening turns the filled fields into fixed page content, so the merged file
                // carries no editable fields. GeneratePDF reads the bytes with ToArray, which
                // works even after the MemoryStream has been closed.
                stamp.FormFlattening = true;
                stamp.Close();

                return outputStream;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, "PdfUtil GeneratePDF_Chart => " + ex.StackTrace + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Fills page 2 from the chart template with the temperature chart image, the web URL and
        /// the page index. Returns null after logging on failure, which then makes GeneratePDF
        /// fail.
        /// </summary>
        private MemoryStream GeneratePDF_Chart()
        {
            try
            {
                var pdfTemplateFile = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\template_chart.pdf";

                if (AppServer.AppLanguage == "zh-CN")
                {
                    pdfTemplateFile = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\template_chart_zh_CN.pdf";
                }

                MemoryStream outputStream = new MemoryStream();
                PdfStamper stamp = new PdfStamper(new PdfReader(pdfTemplateFile), outputStream);
                AcroFields form = stamp.AcroFields;
                // 添加自定义的字体
                form.AddSubstitutionFont(Pdf_Font);

                // The image uses the same fit-to-field placement as on the summary page, over the
                // chart template's own image field.
                if (PdfChartByTemp != null && File.Exists(PdfChartByTemp))
                {
                    var af_image = form.GetFieldPositions("ImageChart_af_image")[0];
                    int pageNumber = af_image.page;
                    Rectangle fieldRect = af_image.position;
                    float x = fieldRect.Left;
                    float y = fieldRect.Bottom;
                    iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(PdfChartByTemp);
                    // 图片大小自适应文本框
                    PdfContentByte cb = stamp.GetOverContent(pageNumber);
                    image.ScaleToFit(fieldRect.Width, fieldRect.Height);
                    image.SetAbsolutePosition(x, y);
                    cb.AddImage(image);
                }

                form.SetField("txtWebUrl", _AppServer.AppSetting.WebUrl);
                if (Options.IsShowDataList)
                {
                    // Same page-total rule as the summary page: GetPdf_PageSize with the data
                    // list, a fixed 2 without it.
                    form.SetField("txtPageIndex", "2/" + GetPdf_PageSize());
                }
                else
                {
                    form.SetField("txtPageIndex", "2/2");
                }

                stamp.FormFlattening = true;
                stamp.Close();

                return outputStream;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, "PdfUtil GeneratePDF_Chart => " + ex.StackTrace + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Builds one page per slice in AccelerationTriggerEventDatasByV, numbered from 3 since
        /// these pages come right after summary and chart. If any page throws, the whole array is
        /// dropped: the method returns null and GeneratePDF merges no vibration pages.
        /// </summary>
        private MemoryStream[] GeneratePDF_DataV()
        {
            try
            {
                int pageStart = 3;
                // The array length equals Pdf_DataByV, which GeneratePDF sets together with the
                // slices it indexes below.
                MemoryStream[] outputStreams = new MemoryStream[Pdf_DataByV];
                for (int i = 0; i < outputStreams.Length; i++)
                {
                    var pdfTemplateFile = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\template_data_v.pdf";

                    if (AppServer.AppLanguage == "zh-CN")
                    {
                        pdfTemplateFile = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\template_data_v_zh_CN.pdf";
                    }

                    // Each page gets its own stream and a stamper over a fresh read of the
                    // template, because a stamped and flattened template cannot be filled again.
                    outputStreams[i] = new MemoryStream();
                    PdfStamper stamp = new PdfStamper(new PdfReader(pdfTemplateFile), outputStreams[i]);
                    AcroFields form = stamp.AcroFields;
                    // 添加自定义的字体
                    form.AddSubstitutionFont(Pdf_Font);

                    // The logo uses the same fit-to-field placement as on the summary page, once
                    // per data page.
                    if (PdfLogo != null)
                    {
                        var af_image = form.GetFieldPositions("ImageLogo_af_image")[0];
                        int pageNumber = af_image.page;
                        Rectangle fieldRect = af_image.position;
                        float x = fieldRect.Left;
                        float y = fieldRect.Bottom;
                        iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(PdfLogo);
                        // 图片大小自适应文本框
                        PdfContentByte cb = stamp.GetOverContent(pageNumber);
                        image.ScaleToFit(fieldRect.Width, fieldRect.Height);
                        image.SetAbsolutePosition(x, y);
                        cb.AddImage(image);
                    }

                    form.SetField("txtWebUrl2", _AppServer.AppSetting.WebUrl);
                    // Data templates use the suffixed field names txtWebUrl2 and txtPageIndex2;
                    // pageStart gives this page's position in the merged file.
                    form.SetField("txtPageIndex2", pageStart + "/" + GetPdf_PageSize());


                    // Each of the five column headers shows only the unit g, indented with spaces,
                    // since these pages list time and vibration.
                    form.SetField("txtT1", "   " + "g");
                    form.SetField("txtT2", "   " + "g");
                    form.SetField("txtT3", "   " + "g");
                    form.SetField("txtT4", "   " + "g");
                    form.SetField("txtT5", "   " + "g");

                    var dataList = AccelerationTriggerEventDatasByV[i];
                    // The page slice is cut into columns of Pdf_Row_Size rows: a full page of 480
                    // events gives 5 columns of 96, and a last page of 40 gives a single column of
                    // 40. Column k is drawn into field txtList(k+1).
                    int columnCount = dataList.Count / Pdf_Row_Size;
                    if (dataList.Count % Pdf_Row_Size > 0)
                    {
                        columnCount++;
                    }

                    for (int k = 0; k < columnCount; k++)
                    {
                        var key = "txtList" + (k + 1);
                        DrawingTable(stamp, form, key, dataList.GetRange(Pdf_Row_Size * k, dataList.Count - Pdf_Row_Size * k > Pdf_Row_Size ? Pdf_Row_Size : dataList.Count - Pdf_Row_Size * k));
                    }

                    stamp.FormFlattening = true;
                    stamp.Close();

                    pageStart++;
                }

                return outputStreams;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, "PdfUtil GeneratePDF_Data => " + ex.StackTrace + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Temperature-only pages used in trigger-event mode. Numbering continues after the
        /// vibration pages, starting at 3 + Pdf_DataByV.
        /// </summary>
        private MemoryStream[] GeneratePDF_DataTemp()
        {
            try
            {
                // Example: with two vibration pages, the first record page is numbered 5, followed
                // by the total from GetPdf_PageSize.
                int pageStart = 3 + Pdf_DataByV;
                // Pdf_DataByTemp and TerminalDatasByTemp come from the slicing of the report
                // records in GeneratePDF.
                MemoryStream[] outputStreams = new MemoryStream[Pdf_DataByTemp];
                for (int i = 0; i < outputStreams.Length; i++)
                {
                    var pdfTemplateFile = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\template_data.pdf";

                    if (AppServer.AppLanguage == "zh-CN")
                    {
                        pdfTemplateFile = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\template_data_zh_CN.pdf";
                    }



                    outputStreams[i] = new MemoryStream();
                    PdfStamper stamp = new PdfStamper(new PdfReader(pdfTemplateFile), outputStreams[i]);
                    AcroFields form = stamp.AcroFields;
                    // 添加自定义的字体
                    form.AddSubstitutionFont(Pdf_Font);

                    if (PdfLogo != null)
                    {
                        var af_image = form.GetFieldPositions("ImageLogo_af_image")[0];
                        int pageNumber = af_image.page;
                        Rectangle fieldRect = af_image.position;
                        float x = fieldRect.Left;
                        float y = fieldRect.Bottom;
                        iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(PdfLogo);
                        // 图片大小自适应文本框
                        PdfContentByte cb = stamp.GetOverContent(pageNumber);
                        image.ScaleToFit(fieldRect.Width, fieldRect.Height);
                        image.SetAbsolutePosition(x, y);
                        cb.AddImage(image);
                    }

                    form.SetField("txtWebUrl2", _AppServer.AppSetting.WebUrl);
                    form.SetField("txtPageIndex2", pageStart + "/" + GetPdf_PageSize());

                    // Headers carry only the temperature unit, since these pages list time and
                    // temperature.
                    form.SetField("txtT1", "   " + TemperatureUnit);
                    form.SetField("txtT2", "   " + TemperatureUnit);
                    form.SetField("txtT3", "   " + TemperatureUnit);
                    form.SetField("txtT4", "   " + TemperatureUnit);
                    form.SetField("txtT5", "   " + TemperatureUnit);

                    var dataList = TerminalDatasByTemp[i];
                    // Columns are cut the same way as on the vibration pages: at most Pdf_Row_Size
                    // rows each, the last column taking the rest.
                    int columnCount = dataList.Count / Pdf_Row_Size;
                    if (dataList.Count % Pdf_Row_Size > 0)
                    {
                        columnCount++;
                    }

                    for (int k = 0; k < columnCount; k++)
                    {
                        var key = "txtList" + (k + 1);
                        // typeId 1 draws time and temperature cells only, in 6-point text.
                        DrawingTable(stamp, form, key, dataList.GetRange(Pdf_Row_Size * k, dataList.Count - Pdf_Row_Size * k > Pdf_Row_Size ? Pdf_Row_Size : dataList.Count - Pdf_Row_Size * k), 1);
                    }

                    stamp.FormFlattening = true;
                    stamp.Close();

                    pageStart++;
                }

                return outputStreams;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, "PdfUtil GeneratePDF_Data => " + ex.StackTrace + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Combined pages used outside trigger-event mode. Each row shows time, vibration and
        /// temperature. Numbering starts at page 3, because no vibration pages exist in these
        /// modes.
        /// </summary>
        private MemoryStream[] GeneratePDF_DataTempV()
        {
            try
            {
                // Numbering starts right after the chart page, so the first combined page is 3.
                int pageStart = 3;
                MemoryStream[] outputStreams = new MemoryStream[Pdf_DataByTemp];
                for (int i = 0; i < outputStreams.Length; i++)
                {
                    var pdfTemplateFile = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\template_data_tv.pdf";

                    if (AppServer.AppLanguage == "zh-CN")
                    {
                        pdfTemplateFile = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\template_data_tv_zh_CN.pdf";
                    }



                    outputStreams[i] = new MemoryStream();
                    PdfStamper stamp = new PdfStamper(new PdfReader(pdfTemplateFile), outputStreams[i]);
                    AcroFields form = stamp.AcroFields;
                    // 添加自定义的字体
                    form.AddSubstitutionFont(Pdf_Font);

                    if (PdfLogo != null)
                    {
                        var af_image = form.GetFieldPositions("ImageLogo_af_image")[0];
                        int pageNumber = af_image.page;
                        Rectangle fieldRect = af_image.position;
                        float x = fieldRect.Left;
                        float y = fieldRect.Bottom;
                        iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(PdfLogo);
                        // 图片大小自适应文本框
                        PdfContentByte cb = stamp.GetOverContent(pageNumber);
                        image.ScaleToFit(fieldRect.Width, fieldRect.Height);
                        image.SetAbsolutePosition(x, y);
                        cb.AddImage(image);
                    }

                    form.SetField("txtWebUrl2", _AppServer.AppSetting.WebUrl);
                    form.SetField("txtPageIndex2", pageStart + "/" + GetPdf_PageSize());

                    // Headers label two value columns, g then the temperature unit, to match the
                    // three-cell rows drawn with typeId 0.
                    form.SetField("txtT1", "     g       " + TemperatureUnit);
                    form.SetField("txtT2", "     g       " + TemperatureUnit);
                    form.SetField("txtT3", "     g       " + TemperatureUnit);
                    form.SetField("txtT4", "     g       " + TemperatureUnit);
                    form.SetField("txtT5", "     g       " + TemperatureUnit);

                    var dataList = TerminalDatasByTemp[i];
                    int columnCount = dataList.Count / Pdf_Row_Size;
                    if (dataList.Count % Pdf_Row_Size > 0)
                    {
                        columnCount++;
                    }

                    for (int k = 0; k < columnCount; k++)
                    {
                        var key = "txtList" + (k + 1);
                        // typeId 0 draws time, vibration and temperature cells in 5.5-point text.
                        DrawingTable(stamp, form, key, dataList.GetRange(Pdf_Row_Size * k, dataList.Count - Pdf_Row_Size * k > Pdf_Row_Size ? Pdf_Row_Size : dataList.Count - Pdf_Row_Size * k), 0);
                    }

                    stamp.FormFlattening = true;
                    stamp.Close();

                    pageStart++;
                }

                return outputStreams;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, "PdfUtil GeneratePDF_Data => " + ex.StackTrace + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Draws records as a column of rows starting at the top-left of form field key, on that
        /// field's page. Each row is a small nested table inside a one-column outer table as wide
        /// as the field. typeId picks the cells: 1 gives time and temperature, 2 gives time and
        /// vibration, any other value gives time, vibration and temperature. Errors are logged and
        /// swallowed, so a failed column simply stays empty.
        /// </summary>
        private void DrawingTable(PdfStamper stamp, AcroFields form, string key, List<TerminalData> dataList, int typeId)
        {
            try
            {
                int pageNumber = form.GetFieldPositions(key)[0].page;
                PdfContentByte cb = stamp.GetOverContent(pageNumber);
                Rectangle fieldRect = form.GetFieldPositions(key)[0].position;
                // SetTotalWidth with LockedWidth fixes the table's width, which WriteSelectedRows
                // needs to lay the table out at absolute coordinates.
                PdfPTable table = new PdfPTable(1);

                float right = fieldRect.Right;
                float left = fieldRect.Left;

                table.SetTotalWidth(new float[] { fieldRect.Width });
                table.LockedWidth = true;
                // KeepTogether, SplitLate and SplitRows affect only document flow;
                // WriteSelectedRows below draws every row at the given position regardless.
                table.KeepTogether = true;
                // 单元格内的文字超出时就推迟显示
                table.SplitLate = true;
                table.SplitRows = true;

                // Row fonts come from the built-in default font, not from Pdf_Font, whatever the
                // app language.
                BaseFont baseFont = BaseFont.CreateFont();
                Font font1_5_5_Black = new Font(baseFont, 5.5f, Font.NORMAL, BaseColor.BLACK);
                Font font1_5_5_Red = new Font(baseFont, 5.5f, Font.NORMAL, BaseColor.RED);
                Font font1_5_5_Blue = new Font(baseFont, 5.5f, Font.NORMAL, BaseColor.BLUE);
                Font font1_5_5_Green = new Font(baseFont, 5.5f, Font.NORMAL, new BaseColor(4, 120, 4));


                // Any positive typeId switches to 6-point text for the two-cell layouts; the
                // three-cell layout keeps 5.5 points so all cells fit in 100 points.
                if (typeId > 0)
                {
                    font1_5_5_Black = new Font(baseFont, 6f, Font.NORMAL, BaseColor.BLACK);
                    font1_5_5_Red = new Font(baseFont, 6f, Font.NORMAL, BaseColor.RED);
                    font1_5_5_Blue = new Font(baseFont, 6f, Font.NORMAL, BaseColor.BLUE);
                    font1_5_5_Green = new Font(baseFont, 6f, Font.NORMAL, new BaseColor(4, 120, 4));
                }

                for (int i = 0; i < dataList.Count; i++)
                {
                    var item = dataList[i];

                    PdfPTable table2 = null;
                    if (typeId > 0)
                    {

                        table2 = new PdfPTable(2);
                    }
                    else
                    {

                        table2 = new PdfPTable(3);
                    }
                    table2.HorizontalAlignment = Element.ALIGN_LEFT;

                    // 设置绝对宽度

                    table2.TotalWidth = 100;
                    // 是否根据上面的值强制使用绝对宽度
                    table2.LockedWidth = true;

                    // Widths are relative shares of the 100-point row: 60:39 for two cells,
                    // 60:22:19 for three.
                    if (typeId > 0)
                    {
                        table2.SetWidths(new float[] { 60, 39 });
                    }
                    else
                    {
                        table2.SetWidths(new float[] { 60, 22, 19 });
                    }

                    ///设置表格上面空白宽度
                    table2.SpacingBefore = 0f;
                    ///设置表格下面空白宽度
                    table2.SpacingAfter = 0f;

                    // Every cell starts black; mark rows and out-of-limit values get a recoloured
                    // cell built the same way.
                    var createTimeText = new PdfPCell(new Paragraph(_AppServer.GetDateTime(item.CreateTime), font1_5_5_Black));
                    var temperatureText = new PdfPCell(new Paragraph(_Report.GetStringTemperature(item.Temperature), font1_5_5_Black));
                    var vibrationText = new PdfPCell(new Paragraph(_Report.GetStringVibration(item.Vibration), font1_5_5_Black));

                    // Mark entries are green in all three cells and skip the limit checks.
                    if (item.DataTypeID == DataType.Mark || item.DataTypeID == DataType.MarkAlarm)
                    {
                        createTimeText = new PdfPCell(new Paragraph(_AppServer.GetDateTime(item.CreateTime), font1_5_5_Green));
                        temperatureText = new PdfPCell(new Paragraph(_Report.GetStringTemperature(item.Temperature), font1_5_5_Green));
                        vibrationText = new PdfPCell(new Paragraph(_Report.GetStringVibration(item.Vibration), font1_5_5_Green));
                    }
                    else
                    {
                        // A value equal to the no-value sentinel is never coloured, and a limit
                        // equal to that sentinel is ignored. Above HT is red and below LT is blue;
                        // the low check runs second, so it wins if both match.
                        if (item.Temperature != DeviceConfig.Temperature_None)
                        {
                            if (_Report.HT != DeviceConfig.Temperature_None && item.Temperature > _Report.HT)
                            {
                                temperatureText = new PdfPCell(new Paragraph(_Report.GetStringTemperature(item.Temperature), font1_5_5_Red));
                            }

                            if (_Report.LT != DeviceConfig.Temperature_None && item.Temperature < _Report.LT)
                            {
                                temperatureText = new PdfPCell(new Paragraph(_Report.GetStringTemperature(item.Temperature), font1_5_5_Blue));
                            }
                        }

                        // Vibration follows the same rules against HV and LV, compared with the
                        // same sentinel constant used for temperatures.
                        if (item.Vibration != DeviceConfig.Temperature_None)
                        {
                            if (_Report.HV != DeviceConfig.Temperature_None && item.Vibration > _Report.HV)
                            {
                                vibrationText = new PdfPCell(new Paragraph(_Report.GetStringVibration(item.Vibration), font1_5_5_Red));
                            }

                            if (_Report.LV != DeviceConfig.Temperature_None && item.Vibration < _Report.LV)
                            {
                                vibrationText = new PdfPCell(new Paragraph(_Report.GetStringVibration(item.Vibration), font1_5_5_Blue));
                            }
                        }
                    }



                    // Borders are removed and leading is set to half the font size (0 fixed + 0.5
                    // × size), which keeps rows tight.
                    createTimeText.BorderWidth = 0;
                    createTimeText.SetLeading(0, 0.5f);

                    temperatureText.BorderWidth = 0;
                    temperatureText.SetLeading(0, 0.5f);

                    vibrationText.BorderWidth = 0;
                    vibrationText.SetLeading(0, 0.5f);

                    table2.AddCell(createTimeText);
                    // The cells added here match the column count chosen for table2 above: one
                    // value cell for typeId 1 or 2, two for any other value.
                    if (typeId == 1)
                    {
                        table2.AddCell(temperatureText);
                    }
                    else if (typeId == 2)
                    {
                        table2.AddCell(vibrationText);
                    }
                    else
                    {
                        table2.AddCell(vibrationText);
                        table2.AddCell(temperatureText);
                    }

                    // The row table is wrapped in a borderless, unpadded cell so each record fills
                    // exactly one row of the outer table.
                    PdfPCell tableCell = new PdfPCell();
                    tableCell.AddElement(table2);
                    tableCell.BorderWidth = 0;
                    tableCell.VerticalAlignment = Element.ALIGN_MIDDLE;
                    tableCell.HorizontalAlignment = Element.ALIGN_LEFT;
                    tableCell.SetLeading(0, 0.5f);

                    tableCell.Padding = 0;

                    table.AddCell(tableCell);
                }

                // Rows 0 to -1 means all rows; the table is drawn downward from the field's
                // top-left corner on that page's over-content layer.
                table.WriteSelectedRows(0, -1, fieldRect.Left, fieldRect.Top, cb);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, "PdfUtil DrawingTable => " + ex.StackTrace + ex.Message);
            }
        }

        /// <summary>
        /// Event version of DrawingTable: always two cells, time and vibration, in 6-point text,
        /// with the same red and blue limit colouring and no mark handling.
        /// </summary>
        private void DrawingTable(PdfStamper stamp, AcroFields form, string key, List<AccelerationTriggerEventData> dataList)
        {
            try
            {
                int pageNumber = form.GetFieldPositions(key)[0].page;
                PdfContentByte cb = stamp.GetOverContent(pageNumber);
                Rectangle fieldRect = form.GetFieldPositions(key)[0].position;
                PdfPTable table = new PdfPTable(1);

                float right = fieldRect.Right;
                float left = fieldRect.Left;

                table.SetTotalWidth(new float[] { fieldRect.Width });
                table.LockedWidth = true;
                table.KeepTogether = true;
                // 单元格内的文字超出时就推迟显示
                table.SplitLate = true;
                table.SplitRows = true;

                BaseFont baseFont = BaseFont.CreateFont();
                Font font1_6_Black = new Font(baseFont, 6f, Font.NORMAL, BaseColor.BLACK);
                Font font1_6_Red = new Font(baseFont, 6f, Font.NORMAL, BaseColor.RED);
                Font font1_6_Blue = new Font(baseFont, 6f, Font.NORMAL, BaseColor.BLUE);
                Font font1_6_Green = new Font(baseFont, 6f, Font.NORMAL, new BaseColor(4, 120, 4));


                for (int i = 0; i < dataList.Count; i++)
                {
                    var item = dataList[i];

                    PdfPTable table2 = new PdfPTable(2);
                    table2.HorizontalAlignment = Element.ALIGN_LEFT;

                    // 设置绝对宽度

                    table2.TotalWidth = 100;
                    // 是否根据上面的值强制使用绝对宽度
                    table2.LockedWidth = true;

                    // Rows use the same 100-point, 60:39 layout as the two-cell record rows.
                    table2.SetWidths(new float[] { 60, 39 });

                    ///设置表格上面空白宽度
                    table2.SpacingBefore = 0f;
                    ///设置表格下面空白宽度
                    table2.SpacingAfter = 0f;
                    var createTimeText = new PdfPCell(new Paragraph(_AppServer.GetDateTime(item.CreateTime), font1_6_Black));
                    var vibrationText = new PdfPCell(new Paragraph(_Report.GetStringVibration(item.Vibration), font1_6_Black));

                    // Same limit rules as the record version: sentinel values and sentinel limits
                    // are skipped, and below LV overrides above HV.
                    if (item.Vibration != DeviceConfig.Temperature_None)
                    {
                        if (_Report.HV != DeviceConfig.Temperature_None && item.Vibration > _Report.HV)
                        {
                            vibrationText = new PdfPCell(new Paragraph(_Report.GetStringVibration(item.Vibration), font1_6_Red));
                        }

                        if (_Report.LV != DeviceConfig.Temperature_None && item.Vibration < _Report.LV)
                        {
                            vibrationText = new PdfPCell(new Paragraph(_Report.GetStringVibration(item.Vibration), font1_6_Blue));
                        }
                    }


                    createTimeText.BorderWidth = 0;
                    createTimeText.SetLeading(0, 0.5f);

                    vibrationText.BorderWidth = 0;
                    vibrationText.SetLeading(0, 0.5f);


                    table2.AddCell(createTimeText);
                    table2.AddCell(vibrationText);

                    PdfPCell tableCell = new PdfPCell();
                    tableCell.AddElement(table2);
                    tableCell.BorderWidth = 0;
                    tableCell.VerticalAlignment = Element.ALIGN_MIDDLE;
                    tableCell.HorizontalAlignment = Element.ALIGN_LEFT;
                    tableCell.SetLeading(0, 0.5f);

                    tableCell.Padding = 0;

                    table.AddCell(tableCell);
                }

                table.WriteSelectedRows(0, -1, fieldRect.Left, fieldRect.Top, cb);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, "PdfUtil DrawingTable => " + ex.StackTrace + ex.Message);
            }
        }

        /// <summary>
        /// Writes each string as one borderless row in the field named key, using Pdf_Font in
        /// 6-point text so localized text can be shown; errors are logged and swallowed.
        /// </summary>
        private void DrawingEndorsement(PdfStamper stamp, AcroFields form, string key, List<string> dataList)
        {
            try
            {

                int pageNumber = form.GetFieldPositions(key)[0].page;
                PdfContentByte cb = stamp.GetOverContent(pageNumber);
                Rectangle fieldRect = form.GetFieldPositions(key)[0].position;
                PdfPTable table = new PdfPTable(1);

                float right = fieldRect.Right;
                float left = fieldRect.Left;

                table.SetTotalWidth(new float[] { fieldRect.Width });
                table.LockedWidth = true;
                table.KeepTogether = true;
                // 单元格内的文字超出时就推迟显示
                table.SplitLate = true;
                table.SplitRows = true;

                Font font1_5_5_Black = new Font(Pdf_Font, 6f, Font.NORMAL, BaseColor.BLACK);

                for (int i = 0; i < dataList.Count; i++)
                {
                    var item = dataList[i];

                    var markText = new PdfPCell(new Paragraph(item, font1_5_5_Black));

                    markText.BorderWidth = 0;
                    markText.SetLeading(0, 0.5f);

                    markText.VerticalAlignment = Element.ALIGN_MIDDLE;
                    markText.HorizontalAlignment = Element.ALIGN_LEFT;

                    table.AddCell(markText);
                }

                table.WriteSelectedRows(0, -1, fieldRect.Left, fieldRect.Top, cb);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, "PdfUtil DrawingEndorsement => " + ex.StackTrace + ex.Message);
            }
        }

        /// <summary>
        /// Same row layout and font as DrawingEndorsement, applied to a list of log lines.
        /// </summary>
        private void DrawingSystemLog(PdfStamper stamp, AcroFields form, string key, List<string> dataList)
        {
            try
            {
                int pageNumber = form.GetFieldPositions(key)[0].page;
                PdfContentByte cb = stamp.GetOverContent(pageNumber);
                Rectangle fieldRect = form.GetFieldPositions(key)[0].position;
                PdfPTable table = new PdfPTable(1);

                float right = fieldRect.Right;
                float left = fieldRect.Left;

                table.SetTotalWidth(new float[] { fieldRect.Width });
                table.LockedWidth = true;
                table.KeepTogether = true;
                // 单元格内的文字超出时就推迟显示
                table.SplitLate = true;
                table.SplitRows = true;

                Font font1_5_5_Black = new Font(Pdf_Font, 6f, Font.NORMAL, BaseColor.BLACK);

                for (int i = 0; i < dataList.Count; i++)
                {
                    var str = dataList[i];

                    var markText = new PdfPCell(new Paragraph(str, font1_5_5_Black));

                    markText.BorderWidth = 0;
                    markText.SetLeading(0, 0.5f);

                    markText.VerticalAlignment = Element.ALIGN_MIDDLE;
                    markText.HorizontalAlignment = Element.ALIGN_LEFT;

                    table.AddCell(markText);
                }

                table.WriteSelectedRows(0, -1, fieldRect.Left, fieldRect.Top, cb);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, "PdfUtil DrawingSystemLog => " + ex.StackTrace + ex.Message);
            }
        }

        /// <summary>
        /// Draws text inside the rectangle of field textName with the given font, through
        /// ColumnText on that page's over-content layer. If anything throws, it falls back to
        /// setting the field's value, which is then drawn with the form's own font settings.
        /// </summary>
        public void SetTextFont(PdfStamper stamp, AcroFields form, iTextSharp.text.Font font, string textName, string text)
        {
            try
            {
                int pageNumber = form.GetFieldPositions(textName)[0].page;
                Rectangle fieldRect = form.GetFieldPositions(textName)[0].position;

                // new一个文本域，把文本域的范围坐标放到文本域中,左下和右上分别是对角线的坐标
                float x1 = fieldRect.Left;
                float x2 = fieldRect.Right;
                float y1 = fieldRect.Top;
                float y2 = fieldRect.Bottom;
                ColumnText columnText = new ColumnText(stamp.GetOverContent(pageNumber));
                // Rectangle takes the lower-left then the upper-right corner, so Bottom is passed
                // second and Top fourth.
                Rectangle rect = new Rectangle(x1, y2, x2, y1);
                columnText.SetSimpleColumn(rect);

                // 输入想要输入的文本
                Paragraph content = new Paragraph(text, font);

                columnText.AddElement(content);
                // Go lays the paragraph into the rectangle; text beyond the rectangle's height is
                // not drawn.
                columnText.Go();
            }
            catch (Exception)
            {
                form.SetField(textName, text);
            }
        }

        /// <summary>
        /// Prints the file from the latest successful GeneratePDF through Spire.Pdf; does nothing
        /// if no file path has been recorded, and logs any failure.
        /// </summary>
        public void Printer()
        {
            try
            {
                if (!string.IsNullOrEmpty(outFilePath))
                {
                    Spire.Pdf.PdfDocument doc = new Spire.Pdf.PdfDocument();
                    doc.LoadFromFile(outFilePath);

                    doc.Print();
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, "PdfUtil Printer => " + ex.StackTrace + ex.Message);
            }
        }

        /// <summary>
        /// Total pages: summary and chart plus both data page counts. Example: 2 vibration pages
        /// and 3 record pages give 2 + 2 + 3 = 7.
        /// </summary>
        public int GetPdf_PageSize()
        {
            return 2 + Pdf_DataByV + Pdf_DataByTemp;
        }

        /// <summary>
        /// Cuts str to len characters and appends ...; ("abcdef", 3) returns abc..., and a string
        /// of length len or less comes back unchanged.
        /// </summary>
        public string GetString(string str, int len)
        {
            if (str.Length > len)
            {
                return str.Substring(0, len) + "...";
            }

            return str;
        }
    }
}
