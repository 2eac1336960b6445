/*
 * Builds a text export of one recorded report and writes it to a .csv or .txt file under the app
 * data OutPut folder. The constructor only stores the options. GenerateCSV puts everything into
 * one StringBuilder in a fixed order: a device section, a summary section, up to six marks,
 * temperature and vibration alarm tables, and an optional data list whose layout depends on the
 * acceleration mode. It then encodes the text according to the app language and writes it in one
 * go. Each call overwrites the _AppServer, _Report, TemperatureUnit and outFilePath fields, and
 * any failure is logged and returned as null.
 */
using System;
using System.IO;
using System.Linq;
using VibrationManage.Model;
using VibrationManage.Utils;

namespace VibrationManage.Builder
{
    /// <summary>
    /// CSV Util
    /// </summary>
    public class CsvUtil
    {
        /// <summary>
        /// Options
        /// </summary>
        public BuilderOptions Options;

        /// <summary>
        /// App Server
        /// </summary>
        public AppServer _AppServer;

        /// <summary>
        /// Report
        /// </summary>
        public Model.Report _Report;

        /// <summary>
        /// Output File Path
        /// </summary>
        public string outFilePath;

        /// <summary>
        /// Temperature Unit
        /// </summary>
        public string TemperatureUnit = "°C";

        /// <summary>
        /// CSV Util
        /// </summary>
        /// <param name="options">Setting</param>
        /// <exception cref="Exception">Error</exception>
        public CsvUtil(BuilderOptions options)
        {
            // GenerateCSV reads Options.IsShowDataList without checking it, so this guard is what
            // keeps Options non-null; it throws a plain Exception, not ArgumentNullException.
            if (options == null) throw new Exception("BuilderOptions is not null");

            Options = options;
        }

        /// <summary>
        /// Generate CSV
        /// </summary>
        /// <param name="appServer">Server</param>
        /// <param name="report">Report</param>
        public string GenerateCSV(AppServer appServer, Model.Report report, bool isTxt)
        {
            // Everything below, including the argument checks, the number parsing and the file
            // write, sits inside this try. Callers therefore never see an exception; they get null
            // and must check for it.
            try
            {
                // Throwing here jumps to the catch block, so a null argument is logged and yields
                // a null return like any other failure.
                if (appServer == null) throw new Exception("appServer is null");

                if (report == null) throw new Exception("report is null");

                // These fields replace whatever an earlier call left, and the helper calls below
                // read them rather than the parameters.
                _AppServer = appServer;
                _Report = report;

                TemperatureUnit = _Report.GetTemperatureUnit();
                // Single-character degree symbols become plain letters, so "℃" turns into "C",
                // while a unit such as "°C" is left unchanged. The same substitution is applied to
                // the first column of each alarm row.
                TemperatureUnit = TemperatureUnit.Replace("℃", "C")
                    .Replace("℉", "F");

                // The "N" format gives 32 hex digits without hyphens. For example, DeviceID "A1"
                // and SerialID "7" give "A1-7-" plus 32 hex digits, so repeated exports of one
                // device get distinct names.
                var fileName = _Report.DeviceID + "-" + _Report.SerialID + "-" +
                               Guid.NewGuid().ToString("N");
                // The path is built by plain concatenation, so AppDataPath is used exactly as
                // given. FileMode.Create will not create a missing OutPut folder; that failure
                // ends in the catch block.
                var filepath = AppServer.AppDataPath + "OutPut\\" + fileName + ".csv";
                // isTxt changes only the extension; the contents and encoding are the same.
                if (isTxt) filepath = AppServer.AppDataPath + "OutPut\\" + fileName + ".txt";
                var sw = new System.Text.StringBuilder();
                sw.AppendLine(Properties.Resources.l_011);
                sw.AppendLine("******************************");
                // When IsNeutralVersion is set, the fixed "TZ-" prefix is left off the device type
                // name.
                if (AppServer.IsNeutralVersion)
                    sw.AppendLine(Properties.Resources.l_232 + ":\t   " + _Report.GetDeviceTypeName());
                else
                    sw.AppendLine(Properties.Resources.l_232 + ":\t   TZ-" + _Report.GetDeviceTypeName());

                // The version number is printed as its first digit, a dot, then the remaining
                // digits; 105 becomes "1.05". The en-US branch uses fixed English labels instead
                // of the resource strings.
                if (AppServer.AppLanguage == "en-US")
                    sw.AppendLine("Firmware Ver:   " + _Report.FirmwareVersion.ToString().Substring(0, 1) + "." +
                                  _Report.FirmwareVersion.ToString().Substring(1));
                else
                    sw.AppendLine(Properties.Resources.l_013 + ":   " + _Report.FirmwareVersion.ToString().Substring(0, 1) + "." +
                                  _Report.FirmwareVersion.ToString().Substring(1));
                if (AppServer.AppLanguage == "en-US")
                    sw.AppendLine("ID:   " + _Report.DeviceID);
                else
                    sw.AppendLine(Properties.Resources.l_012 + ":   " + _Report.DeviceID);
                // StartDelay is taken as seconds and shown in minutes, so 90 prints "1.5 min".
                // LogInterval is taken as seconds and shown as is, so 30 prints "30 sec".
                sw.AppendLine(Properties.Resources.l_027 + ":   " +
                              TimeSpan.FromSeconds(_Report.StartDelay).TotalMinutes + " min");
                sw.AppendLine(Properties.Resources.l_028 + ":   " +
                              TimeSpan.FromSeconds(_Report.LogInterval).TotalSeconds + " sec");
                sw.AppendLine(Properties.Resources.l_031 + ":      " + _Report.Description);
                sw.AppendLine(Properties.Resources.l_233 + ":");
                // The resource string is a format template. It receives the local UTC offset text
                // as argument 0 and the app's date-time format as argument 1.
                sw.AppendLine(string.Format(Properties.Resources.l_223, DateTime.Now.ToString("zzzz"),
                    _AppServer.GetDateTimeFormat()));

                sw.AppendLine("");
                sw.AppendLine(Properties.Resources.l_234);
                sw.AppendLine("******************************");
                // Both timestamps go through AppServer.GetDateTime, so they follow the same
                // formatting as the mark, alarm and data rows.
                sw.AppendLine(Properties.Resources.l_235 + ": \t" + _AppServer.GetDateTime(_Report.BeginTime));
                sw.AppendLine(Properties.Resources.l_236 + ":      " + _AppServer.GetDateTime(_Report.EndTime));
                sw.AppendLine(Properties.Resources.l_237 + ":      " + _Report.DataCount);
                // TotalTime is treated as milliseconds before AppServer.GetTimeSpan formats it.
                sw.AppendLine(Properties.Resources.l_238 + ":      " +
                              _AppServer.GetTimeSpan(TimeSpan.FromMilliseconds(_Report.TotalTime)));

                // This text is the fallback for any start mode other than Immediately or NFC.
                var startModeStr = Properties.Resources.l_151;
                if (_Report.StartMode == StartMode.Immediately)
                    startModeStr = Properties.Resources.l_152;
                else if (_Report.StartMode == StartMode.NFC) startModeStr = Properties.Resources.l_433;
                sw.AppendLine(Properties.Resources.l_029 + ":      " + startModeStr);

                // This text is the fallback for any stop mode not matched in the chain below.
                var stopModeStr = Properties.Resources.l_153;
                if (_Report.StopMode == StopMode.LowTemp)
                    stopModeStr = Properties.Resources.l_154;
                else if (_Report.StopMode == StopMode.FullMemory)
                    stopModeStr = Properties.Resources.l_155;
                else if (_Report.StopMode == StopMode.ButtonStop)
                    stopModeStr = Properties.Resources.l_156;
                else if (_Report.StopMode == StopMode.ShockAlarm)
                    stopModeStr = Properties.Resources.l_434;
                else if (_Report.StopMode == StopMode.Internal)
                    stopModeStr = Properties.Resources.l_457;
                else if (_Report.StopMode == StopMode.Shaking)
                    stopModeStr = Properties.Resources.l_458;
                else if (_Report.StopMode == StopMode.ForceStop)
                    stopModeStr = Properties.Resources.l_435;
                else if (_Report.StopMode == StopMode.NFC)
                    stopModeStr = Properties.Resources.l_459;
                sw.AppendLine(Properties.Resources.l_030 + ":      " + stopModeStr);

                // Each summary line pairs a vibration value in g with a temperature and unit. The
                // MKT line below has a temperature only.
                sw.AppendLine(Properties.Resources.l_092 + ":        " + _Report.GetStringVibration(_Report.V_Max) +
                              "g/" + _Report.GetStringTemperature(_Report.T_Max) + TemperatureUnit);
                sw.AppendLine(Properties.Resources.l_093 + ":        " + _Report.GetStringVibration(_Report.V_Min) +
                              "g/" + _Report.GetStringTemperature(_Report.T_Min) + TemperatureUnit);
                sw.AppendLine(Properties.Resources.l_024 + ":        " + _Report.GetStringVibration(_Report.V_Average) +
                              "g/" + _Report.GetStringTemperature(_Report.T_Average) + TemperatureUnit);
                sw.AppendLine(Properties.Resources.l_025 + ":" + _Report.GetStringTemperature(_Report.MKT) +
                              TemperatureUnit);
                sw.AppendLine("");

                sw.AppendLine(Properties.Resources.l_239);
                sw.AppendLine("******************************");
                // Only the first six marks are printed, numbered 1 to 6. Each line holds the
                // formatted time, the vibration in g and the temperature with its unit, and any
                // further marks are ignored.
                var markList = _Report.GetMarkList();
                if (markList != null && markList.Count > 0)
                {
                    sw.AppendLine("1." + _AppServer.GetDateTime(markList[0].CreateTime) +
                                  " " + _Report.GetStringVibration(markList[0].Vibration) + "g " +
                                  _Report.GetStringTemperature(markList[0].Temperature) + TemperatureUnit);
                    if (markList.Count > 1)
                        sw.AppendLine("2." + _AppServer.GetDateTime(markList[1].CreateTime) +
                                      " " + _Report.GetStringVibration(markList[1].Vibration) + "g " +
                                      _Report.GetStringTemperature(markList[1].Temperature) + TemperatureUnit);
                    if (markList.Count > 2)
                        sw.AppendLine("3." + _AppServer.GetDateTime(markList[2].CreateTime) +
                                      " " + _Report.GetStringVibration(markList[2].Vibration) + "g " +
                                      _Report.GetStringTemperature(markList[2].Temperature) + TemperatureUnit);
                    if (markList.Count > 3)
                        sw.AppendLine("4." + _AppServer.GetDateTime(markList[3].CreateTime) +
                                      " " + _Report.GetStringVibration(markList[3].Vibration) + "g " +
                                      _Report.GetStringTemperature(markList[3].Temperature) + TemperatureUnit);
                    if (markList.Count > 4)
                        sw.AppendLine("5." + _AppServer.GetDateTime(markList[4].CreateTime) +
                                      " " + _Report.GetStringVibration(markList[4].Vibration) + "g " +
                                      _Report.GetStringTemperature(markList[4].Temperature) + TemperatureUnit);
                    if (markList.Count > 5)
                        sw.AppendLine("6." + _AppServer.GetDateTime(markList[5].CreateTime) +
                                      " " + _Report.GetStringVibration(markList[5].Vibration) + "g " +
                                      _Report.GetStringTemperature(markList[5].Temperature) + TemperatureUnit);
                }
                else
                {
                    // A null or empty mark list prints "N/A" followed by a blank line. The
                    // non-empty branch adds no blank line, so the alarm header follows the last
                    // mark directly.
                    sw.AppendLine("N/A");
                    sw.AppendLine("");
                }


                // Labels are joined by tab-padded commas, so spreadsheet cells keep leading spaces
                // and tabs. The header is shared by the temperature and vibration alarm rows
                // below.
                sw.AppendLine(Properties.Resources.l_240 + "    \t ," + Properties.Resources.l_241 + "    \t ," +
                              Properties.Resources.l_440 + "    \t ,"
                              + Properties.Resources.l_242 + "        \t ," + Properties.Resources.l_243 +
                              "        \t ,"
                              + Properties.Resources.l_244 + "        \t ," + Properties.Resources.l_245);
                sw.AppendLine(
                    @"******************************,******************************,******************************,******************************,******************************");
                // Each alarm entry is a string array. A null entry, or one with fewer than 8
                // elements, still writes a line, but it is empty.
                if (_Report.TempAlarmInfo != null && _Report.TempAlarmInfo.Length > 0)
                    foreach (var info in _Report.TempAlarmInfo)
                    {
                        var line = "";
                        if (info != null && info.Length >= 8)
                        {
                            // Columns are written from elements 0, 1, 2, 3, 4, 5 and 7, so element
                            // 6 never appears in the output.
                            line += info[0].Replace("℃", "C").Replace("℉", "F") + ",";
                            line += info[1] + ",";
                            line += info[2] + ",";
                            // Element 3 must parse as a long; non-numeric text throws, and the
                            // whole export returns null. A positive value is formatted as a
                            // date-time, while zero or a negative value prints the zero
                            // placeholder.
                            if (long.Parse(info[3]) > 0)
                                line += _AppServer.GetDateTime(long.Parse(info[3])) + ",";
                            else
                                line += "00/00/00 00:00:00,";

                            line += info[4] + ",";
                            line += info[5] + ",";
                            line += info[7];
                        }

                        sw.AppendLine(line);
                    }
                else
                    sw.AppendLine("N/A");

                sw.AppendLine("");
                // Vibration alarms use the same row layout and the same header, separated from the
                // temperature alarms only by a blank line.
                if (_Report.VAlarmInfo != null && _Report.VAlarmInfo.Length > 0)
                    foreach (var info in _Report.VAlarmInfo)
                    {
                        var line = "";
                        if (info != null && info.Length >= 8)
                        {
                            line += info[0].Replace("℃", "C").Replace("℉", "F") + ",";
                            line += info[1] + ",";
                            line += info[2] + ",";
                            if (long.Parse(info[3]) > 0)
                                line += _AppServer.GetDateTime(long.Parse(info[3])) + ",";
                            else
                                line += "00/00/00 00:00:00,";

                            line += info[4] + ",";
                            line += info[5] + ",";
                            line += info[7];
                        }

                        sw.AppendLine(line);
                    }
                else
                    sw.AppendLine("N/A");

                sw.AppendLine("");
                // With IsShowDataList false, the file ends after the alarm tables and has no
                // per-sample rows.
                if (Options.IsShowDataList)
                {
                    // Trigger mode writes two tables: the trigger events with vibration, then the
                    // regular samples with temperature only. Any other mode writes one table that
                    // holds both values.
                    if (_Report.AccelerationMode == AccelerationMode.Trigger)
                    {
                        sw.AppendLine(Properties.Resources.l_471);
                        sw.AppendLine(Properties.Resources.l_265 + "," + Properties.Resources.l_077 + "," +
                                      Properties.Resources.l_076 + "(g)");
                        sw.AppendLine(
                            @"******************************,******************************,******************************");
                        // When the trigger-event list is null or empty, only the header and
                        // separator rows are written. ToList iterates over a copy of the
                        // collection.
                        if (_Report.AccelerationTriggerEventDatas != null &&
                            _Report.AccelerationTriggerEventDatas.Count > 0)
                            foreach (var data in _Report.AccelerationTriggerEventDatas.ToList())
                                sw.AppendLine(_AppServer.GetDateTime(data.CreateTime).Split(' ')[0] +
                                              "," + _AppServer.GetDateTime(data.CreateTime).Split(' ')[1] +
                                              "," + _Report.GetStringVibration(data.Vibration));
                        sw.AppendLine("");
                        sw.AppendLine("");
                        sw.AppendLine(Properties.Resources.l_265 + "," + Properties.Resources.l_077 + "," +
                                      Properties.Resources.l_075 + "(" + TemperatureUnit + ")");
                        sw.AppendLine(
                            @"******************************,******************************,******************************");
                        // In trigger mode, the regular samples list only temperature, since
                        // vibration values appear in the event table above.
                        foreach (var data in _Report.Datas)
                            sw.AppendLine(_AppServer.GetDateTime(data.CreateTime).Split(' ')[0] +
                                          "," + _AppServer.GetDateTime(data.CreateTime).Split(' ')[1] +
                                          "," + _Report.GetStringTemperature(data.Temperature));
                        sw.AppendLine("");
                    }
                    else
                    {
                        // This combined table puts date, time, vibration and temperature on each
                        // sample row, using the same date/time split as trigger mode.
                        sw.AppendLine("");
                        sw.AppendLine(Properties.Resources.l_265 + "," + Properties.Resources.l_077 + "," +
                                      Properties.Resources.l_076 + "(g)," +
                                      Properties.Resources.l_075 + "(" + TemperatureUnit + ")");
                        sw.AppendLine(
                            @"******************************,******************************,******************************,******************************");
                        foreach (var data in _Report.Datas)
                            sw.AppendLine(_AppServer.GetDateTime(data.CreateTime).Split(' ')[0] +
                                          "," + _AppServer.GetDateTime(data.CreateTime).Split(' ')[1] +
                                          "," + _Report.GetStringVibration(data.Vibration) + "," +
                                          _Report.GetStringTemperature(data.Temperature));
                        sw.AppendLine("");
                    }
                }

                // Chinese (zh-CN) text is encoded as GB2312 and Japanese (ja) as Shift_JIS, and
                // every other language gets UTF-8. Encoding.GetBytes adds no byte-order mark.
                byte[] nl = null;
                //简体中文
                if (AppServer.AppLanguage == "zh-CN")
                    nl = System.Text.Encoding.GetEncoding("gb2312").GetBytes(sw.ToString());
                // 日文
                else if (AppServer.AppLanguage == "ja")
                    nl = System.Text.Encoding.GetEncoding("shift_jis").GetBytes(sw.ToString());
                else
                    nl = System.Text.Encoding.UTF8.GetBytes(sw.ToString());
                // FileMode.Create truncates an existing file of the same name or creates a new
                // one, and the using block closes the stream once the bytes are written.
                using (var f = new FileStream(filepath, FileMode.Create))
                {
                    f.Write(nl, 0, nl.Length);
                }


                // outFilePath is set only after a successful write; a failed call leaves the
                // previous value in place.
                outFilePath = filepath;

                return filepath;
            }
            catch (Exception ex)
            {
                // The stack trace is logged followed by the message. The null return is the only
                // failure signal to the caller.
                LogHelper.WriteLog(LogFile.Error, "CsvUtil GenerateCSV => " + ex.StackTrace + ex.Message);
                return null;
            }
        }
    }
}
