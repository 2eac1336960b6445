/*
 * Stores recording reports in the SQLite table named by TableName, one row per report, while each
 * report's readings and acceleration trigger events live in two tables of their own, named
 * "TerminalData_{DeviceID}-{SerialID}" and "AccelerationTriggerEventData_{DeviceID}-{SerialID}".
 * initialize has to run first to create the main table and its CreateTime index. Create assigns a
 * SerialID when none is given, creates and fills both per-report tables and inserts the row.
 * AddData appends readings and writes the updated summary back. The Get methods rebuild Report
 * objects from rows, the single-report reads also loading both per-report tables, and deletion
 * only flags a row with IsDelete = 1, which the report queries filter out.
 */
namespace VibrationManage.Database
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using VibrationManage.Model;
    using VibrationManage.Utils;

    /// <summary>
    /// All SQLiteHelper calls below go to DatabaseName, which is not declared in this class and so
    /// comes from DbServiceBase.
    /// </summary>
    public class ReportDbService : DbServiceBase
    {
        /// <summary>
        /// The private setter and initializer fix the name for every instance. It is pasted into
        /// SQL text, sometimes bare and sometimes inside square brackets, so any new name has to
        /// stay a plain identifier.
        /// </summary>
        public string TableName { get; private set; } = "ReportN";

        /// <summary>
        /// Running this more than once does no harm: the table and index are created only when
        /// sqlite_master has no table of that name. Any exception is logged and swallowed, so the
        /// caller gets no signal that setup failed.
        /// </summary>
        public void initialize()
        {
            try
            {
                // Sets the same en-US thread culture as the writing methods. The setting stays on
                // the calling thread after the method returns.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

                SQLiteHelper.CheckDatabase(DatabaseName);

                var ds = SQLiteHelper.ExecuteDataSet(DatabaseName, "SELECT name FROM sqlite_master WHERE type='table' and name ='" + TableName + "' order by name");

                // A null data set and an empty result are both taken to mean the table does not
                // exist yet.
                if (ds == null || ds.Tables[0].Rows.Count == 0)
                {
                    // ID INTEGER PRIMARY KEY makes ID SQLite's rowid, so inserts that leave ID
                    // out, as Create and Copy do, get the next free id starting at 1. Times and
                    // durations are INTEGER, the statistics are REAL, the alarm lists are JSON
                    // text, Description holds Base64 text, and IsDelete is the soft-delete flag.
                    SQLiteHelper.ExecuteNonQuery(DatabaseName, @"CREATE TABLE " + TableName + @" (ID INTEGER PRIMARY KEY UNIQUE,DeviceID TEXT,SerialID TEXT,DeviceType INT,FirmwareVersion INT,TemperatureUnit INT,StartDelay INTEGER,LogInterval INTEGER,AccelerationMode INT,Description TEXT,BeginTime INTEGER,EndTime INTEGER,DataCount INT,TotalTime INTEGER,StartMode INT,StopMode INT,T_Max REAL,T_Min REAL,T_Average REAL,V_Max REAL,V_Min REAL,V_Average REAL,MKT REAL,TemperatureAlarmJson TEXT,VibrationAlarmJson TEXT,Status INT,CreateTime INTEGER,IsDelete INT);");

                    // The CreateTime index serves the ordering in GetLastReport and GetReports. It
                    // is only created together with the table, so an existing table never gets it
                    // added later.
                    SQLiteHelper.ExecuteNonQuery(DatabaseName, "CREATE INDEX idx_" + TableName + " ON " + TableName + " ( CreateTime ASC )");
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, GetType().ToString() + " initialize ex:" + ex.StackTrace + ex.Message);
            }
        }
        #region Report

        /// <summary>
        /// 创建报告信息
        /// </summary>
        /// <param name="report"></param>
        public string Create(Report report)
        {
            // Returns the readings table name on success, or null when report or DeviceID is
            // missing or any step throws. The steps run in this order: count the device's rows,
            // settle the SerialID, create both per-report tables, insert the summary row in its
            // own transaction, then write the readings and events. Those last writes happen after
            // the commit, so a failure there leaves a committed row while Create returns null.
            if (report == null || string.IsNullOrEmpty(report.DeviceID))
            {
                return null;
            }

            string terminalDataTableName = null;

            try
            {
                // Numbers are later turned into SQL text with ToString(). Under a culture that
                // uses a decimal comma, a T_Max of 25.5 would become "25,5" and split into two
                // values, so the culture must be en-US before the INSERT is built.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

                // The count has no IsDelete filter, so reports that were flagged deleted still
                // count toward the next number. Doubling single quotes keeps a DeviceID such as
                // O'Neil inside the string literal.
                var sql = "SELECT count(*) FROM [" + TableName + "] where DeviceID = '" + report.DeviceID.Replace("'", "''") + "';";
                int deviceCount = TypeConvert.GetInt(SQLiteHelper.ExecuteScalar(DatabaseName, sql));

                if (string.IsNullOrEmpty(report.SerialID))
                {
                    // Example: with 4 existing rows for the device the new SerialID is "000005".
                    // PadLeft only pads, so a count of 1000000 gives "1000001". A SerialID
                    // supplied by the caller is kept as it is, and nothing checks it against
                    // existing rows.
                    report.SerialID = (deviceCount + 1).ToString().PadLeft(6, '0');
                }

                // Example: DeviceID "A12" with SerialID "000005" gives "TerminalData_A12-000005".
                // AddData, both GetReport overloads and DelReport rebuild the same pattern, so a
                // change here must be made in all of them.
                terminalDataTableName = "TerminalData_" + report.DeviceID + "-" + report.SerialID;

                TerminalDataDbService terminalDataDbService = new TerminalDataDbService(terminalDataTableName);
                // Both per-report tables are set up before the row is inserted. If either
                // service's Create throws, control goes to the catch and no report row is written.
                terminalDataDbService.Create();

                AccelerationTriggerEventDataDbService accelerationTriggerEventDataDbService = new AccelerationTriggerEventDataDbService("AccelerationTriggerEventData_" + report.DeviceID + "-" + report.SerialID);
                accelerationTriggerEventDataDbService.Create();

                // This connection and transaction cover only the single INSERT. The per-report
                // tables are written through their own services, outside this transaction.
                using (var conn = new SQLiteConnection(SQLiteHelper.GetConnectionString(DatabaseName)))
                {
                    conn.Open();
                    using (var transaction = conn.BeginTransaction())
                    {
                        using (var cmd = new SQLiteCommand())
                        {
                            cmd.Connection = conn;

                            // Numeric and enum fields are formatted straight into the SQL text
                            // under the culture set above, while the text fields go in as
                            // parameters. DType is cast to int, so the enum is stored as its
                            // number, and IsDelete always starts at 0.
                            sql = "INSERT INTO [" + TableName + "] (DeviceID,SerialID,DeviceType,FirmwareVersion,TemperatureUnit,StartDelay,LogInterval,AccelerationMode,Description,BeginTime,EndTime,DataCount,TotalTime,StartMode,StopMode,T_Max,T_Min,T_Average,V_Max,V_Min,V_Average,MKT,TemperatureAlarmJson,VibrationAlarmJson,Status,CreateTime,IsDelete) VALUES (@DeviceID,@SerialID," + ((int)report.DType).ToString() + "," + report.FirmwareVersion.ToString() + "," + report.TemperatureUnit.ToString() + "," + report.StartDelay.ToString() + "," + report.LogInterval.ToString() + "," + report.AccelerationMode.ToString() + ",@Description," + report.BeginTime.ToString() + "," + report.EndTime.ToString() + "," + report.DataCount.ToString() + "," + report.TotalTime.ToString() + "," + report.StartMode.ToString() + "," + report.StopMode.ToString() + "," + report.T_Max.ToString() + "," + report.T_Min.ToString() + "," + report.T_Average.ToString() + "," + report.V_Max.ToString() + "," + report.V_Min.ToString() + "," + report.V_Average.ToString() + "," + report.MKT.ToString() + ",@TemperatureAlarmJson,@VibrationAlarmJson," + report.Status.ToString() + "," + report.CreateTime.ToString() + ",0)";
                            cmd.CommandText = sql;
                            cmd.Parameters.AddWithValue("@DeviceID", report.DeviceID);
                            cmd.Parameters.AddWithValue("@SerialID", report.SerialID ?? "");
                            // Description is stored as Base64 through the ToBase64String
                            // extension, and every Get method decodes it with FromBase64String, so
                            // the two must change together.
                            cmd.Parameters.AddWithValue("@Description", report.Description.ToBase64String() ?? "");
                            // The alarm lists are stored as JSON text and read back as
                            // List<AlarmSetting>, so what is serialized here has to stay
                            // deserializable as that type.
                            cmd.Parameters.AddWithValue("@TemperatureAlarmJson", JsonConvert.SerializeObject(report.TemperatureAlarmList));
                            cmd.Parameters.AddWithValue("@VibrationAlarmJson", JsonConvert.SerializeObject(report.VibrationAlarmList));
                            cmd.ExecuteNonQuery();
                        }

                        transaction.Commit();
                    }
                }

                // Readings and events are written only after the row has committed, through the
                // service instances that created their tables above.
                terminalDataDbService.Add(report.Datas);
                accelerationTriggerEventDataDbService.Add(report.AccelerationTriggerEventDatas);
            }
            catch (Exception ex)
            {
                // The caller cannot tell which step failed: the row may already be committed even
                // though null is returned.
                LogHelper.WriteLog(LogFile.Error, GetType().ToString() + " Create ex:" + ex.StackTrace + ex.Message);
                // Null tells the caller that the report or its readings were not saved.
                terminalDataTableName = null;
            }

            return terminalDataTableName;
        }

        /// <summary>
        /// Appends readings and events to the report with this id and rewrites its summary columns.
        /// Returns the readings table name, or null when id is 0, the report is missing or deleted,
        /// or a step throws. The report is reloaded in full first, so the summary is based on the
        /// stored data plus the new data.
        /// </summary>
        public string AddData(int id, List<TerminalData> terminalDatas, List<AccelerationTriggerEventData> accelerationTriggerEventDatas)
        {
            // Rowids assigned by the table start at 1, so 0 can never name a stored report and is
            // rejected before any query.
            if (id == 0)
            {
                return null;
            }

            string tableName = null;

            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

                // GetReport filters on IsDelete = 0, so data cannot be appended to a deleted
                // report. It also reads every stored reading and event, so this call costs more as
                // a report grows.
                Report report = GetReport(id);

                if (report == null)
                {
                    return null;
                }

                tableName = "TerminalData_" + report.DeviceID + "-" + report.SerialID;

                // Unlike in Create, the per-report tables are not created here. They must already
                // exist from the Create call for this report.
                TerminalDataDbService terminalDataDbService = new TerminalDataDbService(tableName);

                // A null or empty list skips the database write, but the summary below is still
                // recomputed and saved.
                if (terminalDatas != null && terminalDatas.Count > 0)
                {
                    terminalDataDbService.Add(terminalDatas);
                }

                AccelerationTriggerEventDataDbService accelerationTriggerEventDataDbService = new AccelerationTriggerEventDataDbService("AccelerationTriggerEventData_" + report.DeviceID + "-" + report.SerialID);

                if (accelerationTriggerEventDatas != null && accelerationTriggerEventDatas.Count > 0)
                {
                    accelerationTriggerEventDataDbService.Add(accelerationTriggerEventDatas);
                }

                // GetReport replaced both lists with new ones, so AddRange cannot hit null here.
                // Example: 100 stored readings plus 20 new ones leave 120 in report.Datas before
                // Generate runs.
                if (terminalDatas != null)
                {
                    report.Datas.AddRange(terminalDatas);
                }
                if (accelerationTriggerEventDatas != null)
                {
                    report.AccelerationTriggerEventDatas.AddRange(accelerationTriggerEventDatas);
                }

                // Generate runs on the combined lists. The values written below are read from the
                // report after it returns.
                report.Generate();

                var sql = "";

                using (var conn = new SQLiteConnection(SQLiteHelper.GetConnectionString(DatabaseName)))
                {
                    conn.Open();
                    using (var transaction = conn.BeginTransaction())
                    {
                        using (var cmd = new SQLiteCommand())
                        {
                            cmd.Connection = conn;

                            // Only the columns that change as data grows are rewritten. DeviceID,
                            // SerialID, BeginTime, StartMode, Description and CreateTime keep
                            // their stored values. The IsDelete = 0 condition leaves untouched a
                            // row flagged deleted between the read above and this update.
                            sql = "Update [" + TableName + "] set EndTime = " + report.EndTime.ToString() + ",DataCount = " + report.DataCount.ToString() + ",TotalTime = " + report.TotalTime.ToString() + ",StopMode = " + report.StopMode.ToString() + ",T_Max = " + report.T_Max.ToString() + ",T_Min = " + report.T_Min.ToString() + ",T_Average = " + report.T_Average.ToString() + ",V_Max = " + report.V_Max.ToString() + ",V_Min = " + report.V_Min.ToString() + ",V_Average = " + report.V_Average.ToString() + ",MKT = " + report.MKT.ToString() + ",TemperatureAlarmJson = @TemperatureAlarmJson,VibrationAlarmJson = @VibrationAlarmJson,Status = " + report.Status.ToString() + " where id = " + id.ToString() + " and IsDelete = 0 ";
                            cmd.CommandText = sql;
                            cmd.Parameters.AddWithValue("@TemperatureAlarmJson", JsonConvert.SerializeObject(report.TemperatureAlarmList));
                            cmd.Parameters.AddWithValue("@VibrationAlarmJson", JsonConvert.SerializeObject(report.VibrationAlarmList));
                            cmd.ExecuteNonQuery();
                        }

                        transaction.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, GetType().ToString() + " AddData ex:" + ex.StackTrace + ex.Message);
                // The new readings may already be saved even though the summary row was not
                // updated and null is returned.
                tableName = null;
            }

            return tableName;
        }

        /// <summary>
        /// Inserts the report's row exactly as given, with the same columns as Create. It creates
        /// no per-report tables, assigns no SerialID and writes no readings, and the copy gets a
        /// new ID because ID is not written. A null SerialID is stored as an empty string, which
        /// DelReport later treats as not found. Errors are only logged, and nothing is returned.
        /// </summary>
        public void Copy(Report report)
        {
            if (report == null || string.IsNullOrEmpty(report.DeviceID))
            {
                return;
            }

            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

                using (var conn = new SQLiteConnection(SQLiteHelper.GetConnectionString(DatabaseName)))
                {
                    conn.Open();
                    using (var transaction = conn.BeginTransaction())
                    {
                        using (var cmd = new SQLiteCommand())
                        {
                            cmd.Connection = conn;

                            // The column list and value order must match Create's INSERT. A new
                            // column has to be added to both statements and to every row mapping
                            // in the Get methods.
                            var sql = "INSERT INTO [" + TableName + "] (DeviceID,SerialID,DeviceType,FirmwareVersion,TemperatureUnit,StartDelay,LogInterval,AccelerationMode,Description,BeginTime,EndTime,DataCount,TotalTime,StartMode,StopMode,T_Max,T_Min,T_Average,V_Max,V_Min,V_Average,MKT,TemperatureAlarmJson,VibrationAlarmJson,Status,CreateTime,IsDelete) VALUES (@DeviceID,@SerialID," + ((int)report.DType).ToString() + "," + report.FirmwareVersion.ToString() + "," + report.TemperatureUnit.ToString() + "," + report.StartDelay.ToString() + "," + report.LogInterval.ToString() + "," + report.AccelerationMode.ToString() + ",@Description," + report.BeginTime.ToString() + "," + report.EndTime.ToString() + "," + report.DataCount.ToString() + "," + report.TotalTime.ToString() + "," + report.StartMode.ToString() + "," + report.StopMode.ToString() + "," + report.T_Max.ToString() + "," + report.T_Min.ToString() + "," + report.T_Average.ToString() + "," + report.V_Max.ToString() + "," + report.V_Min.ToString() + "," + report.V_Average.ToString() + "," + report.MKT.ToString() + ",@TemperatureAlarmJson,@VibrationAlarmJson," + report.Status.ToString() + "," + report.CreateTime.ToString() + ",0)";
                            cmd.CommandText = sql;
                            cmd.Parameters.AddWithValue("@DeviceID", report.DeviceID);
                            cmd.Parameters.AddWithValue("@SerialID", report.SerialID ?? "");
                            cmd.Parameters.AddWithValue("@Description", report.Description.ToBase64String() ?? "");
                            cmd.Parameters.AddWithValue("@TemperatureAlarmJson", JsonConvert.SerializeObject(report.TemperatureAlarmList));
                            cmd.Parameters.AddWithValue("@VibrationAlarmJson", JsonConvert.SerializeObject(report.VibrationAlarmList));
                            cmd.ExecuteNonQuery();
                        }

                        transaction.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, GetType().ToString() + " Copy ex:" + ex.StackTrace + ex.Message);
            }
        }

        /// <summary>
        /// 查询报告
        /// </summary>
        /// <param name="deviceId"></param>
        public Report GetLastReport(string deviceId)
        {
            try
            {
                // Picks the newest non-deleted report for the device by CreateTime; "limit 0,1"
                // means offset 0 and one row. A null deviceId is treated as an empty string so
                // Replace does not throw. If two rows share a CreateTime, the query does not fix
                // which one comes back.
                var sql = "select * from [" + TableName + "] where DeviceID = '" + (deviceId ?? "").Replace("'", "''") + "' and IsDelete = 0 order by CreateTime desc limit 0,1";

                DataSet ds = SQLiteHelper.ExecuteDataSet(DatabaseName, sql);

                // Returns null when no row matches or when an exception was caught and logged.
                if (ds.Tables.Count > 0)
                {
                    DataTable dataTable = ds.Tables[0];

                    if (dataTable.Rows.Count > 0)
                    {
                        DataRow dr = dataTable.Rows[0];

                        // Only the summary row is mapped: unlike GetReport, the per-report tables
                        // are not read, so Datas and AccelerationTriggerEventDatas stay as the
                        // Report initializer leaves them.
                        return new Report()
                        {
                            ID = TypeConvert.GetInt(dr["ID"]),
                            DeviceID = TypeConvert.GetString(dr["DeviceID"]),
                            SerialID = TypeConvert.GetString(dr["SerialID"]),
                            DType = (DeviceType)TypeConvert.GetInt(dr["DeviceType"]),
                            FirmwareVersion = TypeConvert.GetInt(dr["FirmwareVersion"]),
                            TemperatureUnit = TypeConvert.GetInt(dr["TemperatureUnit"]),
                            StartDelay = TypeConvert.GetInteger(dr["StartDelay"]),
                            LogInterval = TypeConvert.GetInteger(dr["LogInterval"]),
                            AccelerationMode = TypeConvert.GetInt(dr["AccelerationMode"]),
                            Description = TypeConvert.GetString(dr["Description"]).FromBase64String(),
                            BeginTime = TypeConvert.GetInteger(dr["BeginTime"]),
                            EndTime = TypeConvert.GetInteger(dr["EndTime"]),
                            DataCount = TypeConvert.GetInt(dr["DataCount"]),
                            TotalTime = TypeConvert.GetInteger(dr["TotalTime"]),
                            StartMode = TypeConvert.GetInt(dr["StartMode"]),
                            StopMode = TypeConvert.GetInt(dr["StopMode"]),
                            T_Max = TypeConvert.GetDouble(dr["T_Max"]),
                            T_Min = TypeConvert.GetDouble(dr["T_Min"]),
                            T_Average = TypeConvert.GetDouble(dr["T_Average"]),
                            V_Max = TypeConvert.GetDouble(dr["V_Max"]),
                            V_Min = TypeConvert.GetDouble(dr["V_Min"]),
                            V_Average = TypeConvert.GetDouble(dr["V_Average"]),
                            MKT = TypeConvert.GetDouble(dr["MKT"]),
                            TemperatureAlarmList = JsonConvert.DeserializeObject<List<AlarmSetting>>(TypeConvert.GetString(dr["TemperatureAlarmJson"])),
                            VibrationAlarmList = JsonConvert.DeserializeObject<List<AlarmSetting>>(TypeConvert.GetString(dr["VibrationAlarmJson"])),
                            Status = TypeConvert.GetInt(dr["Status"]),
                            CreateTime = TypeConvert.GetInteger(dr["CreateTime"]),
                            IsDelete = TypeConvert.GetInt(dr["IsDelete"])
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " GetLastReport ex:" + ex.StackTrace + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// 查询报告
        /// </summary>
        /// <param name="id"></param>
        public Report GetReport(int id)
        {
            // Looks up one non-deleted row by id, then fills Datas and
            // AccelerationTriggerEventDatas from that report's two tables. AddData relies on this
            // full load.
            try
            {
                Report report = new Report();

                var sql = "select * from [" + TableName + "] where id = " + id.ToString() + " and IsDelete = 0";

                DataSet ds = SQLiteHelper.ExecuteDataSet(DatabaseName, sql);

                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    // ID is the primary key, so this loop runs at most once.
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        report.ID = TypeConvert.GetInt(dr["ID"]);
                        report.DeviceID = TypeConvert.GetString(dr["DeviceID"]);
                        report.SerialID = TypeConvert.GetString(dr["SerialID"]);
                        report.DType = (DeviceType)TypeConvert.GetInt(dr["DeviceType"]);
                        report.FirmwareVersion = TypeConvert.GetInt(dr["FirmwareVersion"]);
                        report.TemperatureUnit = TypeConvert.GetInt(dr["TemperatureUnit"]);
                        report.StartDelay = TypeConvert.GetInteger(dr["StartDelay"]);
                        report.LogInterval = TypeConvert.GetInteger(dr["LogInterval"]);
                        report.AccelerationMode = TypeConvert.GetInt(dr["AccelerationMode"]);
                        report.Description = TypeConvert.GetString(dr["Description"]).FromBase64String();
                        report.BeginTime = TypeConvert.GetInteger(dr["BeginTime"]);
                        report.EndTime = TypeConvert.GetInteger(dr["EndTime"]);
                        report.DataCount = TypeConvert.GetInt(dr["DataCount"]);
                        report.TotalTime = TypeConvert.GetInteger(dr["TotalTime"]);
                        report.StartMode = TypeConvert.GetInt(dr["StartMode"]);
                        report.StopMode = TypeConvert.GetInt(dr["StopMode"]);
                        report.T_Max = TypeConvert.GetDouble(dr["T_Max"]);
                        report.T_Min = TypeConvert.GetDouble(dr["T_Min"]);
                        report.T_Average = TypeConvert.GetDouble(dr["T_Average"]);
                        report.V_Max = TypeConvert.GetDouble(dr["V_Max"]);
                        report.V_Min = TypeConvert.GetDouble(dr["V_Min"]);
                        report.V_Average = TypeConvert.GetDouble(dr["V_Average"]);
                        report.MKT = TypeConvert.GetDouble(dr["MKT"]);
                        report.TemperatureAlarmList = JsonConvert.DeserializeObject<List<AlarmSetting>>(TypeConvert.GetString(dr["TemperatureAlarmJson"]));
                        report.VibrationAlarmList = JsonConvert.DeserializeObject<List<AlarmSetting>>(TypeConvert.GetString(dr["VibrationAlarmJson"]));
                        report.Status = TypeConvert.GetInt(dr["Status"]);
                        report.CreateTime = TypeConvert.GetInteger(dr["CreateTime"]);
                        report.IsDelete = TypeConvert.GetInt(dr["IsDelete"]);
                    }
                }
                else
                {
                    // No such report, or it was deleted.
                    return null;
                }

                // Fresh lists replace whatever the Report initializer set, so callers such as
                // AddData can AddRange without checking for null.
                report.Datas = new List<TerminalData>();
                report.AccelerationTriggerEventDatas = new List<AccelerationTriggerEventData>();

                // The table name is rebuilt from the stored DeviceID and SerialID, matching the
                // name Create gave it.
                TerminalDataDbService terminalDataDbService = new TerminalDataDbService("TerminalData_" + report.DeviceID + "-" + report.SerialID);
                var terminalDatas = terminalDataDbService.GetTerminalDatas();
                // A null or empty result leaves the list empty rather than null.
                if (terminalDatas != null && terminalDatas.Count > 0)
                {
                    report.Datas.AddRange(terminalDatas);
                }

                AccelerationTriggerEventDataDbService accelerationTriggerEventDataDbService = new AccelerationTriggerEventDataDbService("AccelerationTriggerEventData_" + report.DeviceID + "-" + report.SerialID);
                var list = accelerationTriggerEventDataDbService.GetAccelerationTriggerEventDatas();
                if (list != null && list.Count > 0)
                {
                    report.AccelerationTriggerEventDatas.AddRange(list);
                }

                // An exception thrown while reading the row, decoding Description, parsing the
                // alarm JSON or reading either per-report table ends in the catch below, so the
                // caller sees null just as for a missing report.
                return report;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " GetReport ex:" + ex.StackTrace + ex.Message);

                return null;
            }
        }

        /// <summary>
        /// 查询报告
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="serialID"></param>
        public Report GetReport(string deviceId, string serialID)
        {
            // Finds a non-deleted report by DeviceID and SerialID and loads its readings and
            // events the same way GetReport(int) does. Both strings have their quotes doubled, and
            // null is treated as an empty string.
            try
            {
                Report report = new Report();

                var sql = "select * from [" + TableName + "] where DeviceID = '" + (deviceId ?? "").Replace("'", "''") + "' and SerialID = '" + (serialID ?? "").Replace("'", "''") + "' and IsDelete = 0";

                DataSet ds = SQLiteHelper.ExecuteDataSet(DatabaseName, sql);

                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    // Create keeps a caller-supplied SerialID without checking it, so more than
                    // one row can match. In that case this loop leaves the last row's values in
                    // the report.
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        report.ID = TypeConvert.GetInt(dr["ID"]);
                        report.DeviceID = TypeConvert.GetString(dr["DeviceID"]);
                        report.SerialID = TypeConvert.GetString(dr["SerialID"]);
                        report.DType = (DeviceType)TypeConvert.GetInt(dr["DeviceType"]);
                        report.FirmwareVersion = TypeConvert.GetInt(dr["FirmwareVersion"]);
                        report.TemperatureUnit = TypeConvert.GetInt(dr["TemperatureUnit"]);
                        report.StartDelay = TypeConvert.GetInteger(dr["StartDelay"]);
                        report.LogInterval = TypeConvert.GetInteger(dr["LogInterval"]);
                        report.AccelerationMode = TypeConvert.GetInt(dr["AccelerationMode"]);
                        report.Description = TypeConvert.GetString(dr["Description"]).FromBase64String();
                        report.BeginTime = TypeConvert.GetInteger(dr["BeginTime"]);
                        report.EndTime = TypeConvert.GetInteger(dr["EndTime"]);
                        report.DataCount = TypeConvert.GetInt(dr["DataCount"]);
                        report.TotalTime = TypeConvert.GetInteger(dr["TotalTime"]);
                        report.StartMode = TypeConvert.GetInt(dr["StartMode"]);
                        report.StopMode = TypeConvert.GetInt(dr["StopMode"]);
                        report.T_Max = TypeConvert.GetDouble(dr["T_Max"]);
                        report.T_Min = TypeConvert.GetDouble(dr["T_Min"]);
                        report.T_Average = TypeConvert.GetDouble(dr["T_Average"]);
                        report.V_Max = TypeConvert.GetDouble(dr["V_Max"]);
                        report.V_Min = TypeConvert.GetDouble(dr["V_Min"]);
                        report.V_Average = TypeConvert.GetDouble(dr["V_Average"]);
                        report.MKT = TypeConvert.GetDouble(dr["MKT"]);
                        report.TemperatureAlarmList = JsonConvert.DeserializeObject<List<AlarmSetting>>(TypeConvert.GetString(dr["TemperatureAlarmJson"]));
                        report.VibrationAlarmList = JsonConvert.DeserializeObject<List<AlarmSetting>>(TypeConvert.GetString(dr["VibrationAlarmJson"]));
                        report.Status = TypeConvert.GetInt(dr["Status"]);
                        report.CreateTime = TypeConvert.GetInteger(dr["CreateTime"]);
                        report.IsDelete = TypeConvert.GetInt(dr["IsDelete"]);
                    }
                }
                else
                {
                    // No such report, or it was deleted.
                    return null;
                }

                report.Datas = new List<TerminalData>();
                report.AccelerationTriggerEventDatas = new List<AccelerationTriggerEventData>();

                TerminalDataDbService terminalDataDbService = new TerminalDataDbService("TerminalData_" + report.DeviceID + "-" + report.SerialID);
                var terminalDatas = terminalDataDbService.GetTerminalDatas();
                if (terminalDatas != null && terminalDatas.Count > 0)
                {
                    report.Datas.AddRange(terminalDatas);
                }

                AccelerationTriggerEventDataDbService accelerationTriggerEventDataDbService = new AccelerationTriggerEventDataDbService("AccelerationTriggerEventData_" + report.DeviceID + "-" + report.SerialID);
                var list = accelerationTriggerEventDataDbService.GetAccelerationTriggerEventDatas();
                if (list != null && list.Count > 0)
                {
                    report.AccelerationTriggerEventDatas.AddRange(list);
                }

                return report;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " GetReport ex:" + ex.StackTrace + ex.Message);

                return null;
            }
        }

        /// <summary>
        /// 查询报告
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        public List<Report> GetReports(int pageIndex, int pageSize, long beginTime, long endTime, string tsql_where, out int totalCount)
        {
            // Set before the try so the out value is defined on every path. When null is returned
            // it is still 0, because the only later assignment is the last step before a
            // successful return.
            totalCount = 0;

            try
            {
                var sql = "";
                var countSql = "";

                var list = new List<Report>();
                // pageIndex counts from 1. Example: pageIndex 3 and pageSize 20 give offset 40, so
                // "limit 40,20" returns matching rows 41 to 60.
                var offset = (pageIndex - 1) * pageSize;

                // Both bounds are strict, so only reports lying wholly inside the window match. A
                // report that begins exactly at beginTime is excluded.
                sql = "select * from [" + TableName + "] where ( BeginTime > " + beginTime.ToString() + " and EndTime < " + endTime.ToString() + " )";

                // tsql_where is appended as raw SQL after "and" and must be a complete condition
                // on this table's columns. Because AND binds tighter than OR, a condition
                // containing OR needs its own parentheses, or it will regroup the range and
                // IsDelete filters.
                if (!string.IsNullOrEmpty(tsql_where))
                {
                    sql += " and " + tsql_where;
                }

                sql += " and IsDelete = 0";

                // Ascending CreateTime puts the oldest reports on page 1.
                sql += " order by CreateTime asc";
                //获取分页数据
                sql += " limit " + offset + "," + pageSize;

                //总数量
                countSql = " select count(*) from [" + TableName + "] where ( BeginTime > " + beginTime.ToString() + " and EndTime < " + endTime.ToString() + " )";
                // The count query repeats the same filters without ordering or limit, so
                // totalCount is the number of all matching rows, not the size of this page.
                if (!string.IsNullOrEmpty(tsql_where))
                {
                    countSql += " and " + tsql_where;
                }
                countSql += " and IsDelete = 0";

                // List rows are mapped without reading the per-report tables, which keeps paging
                // cheap no matter how many readings each report holds.
                DataSet ds = SQLiteHelper.ExecuteDataSet(DatabaseName, sql);

                if (ds.Tables.Count > 0)
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {                        
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            var report = new Report();

                            report.ID = TypeConvert.GetInt(dr["ID"]);
                            report.DeviceID = TypeConvert.GetString(dr["DeviceID"]);
                            report.SerialID = TypeConvert.GetString(dr["SerialID"]);
                            report.DType = (DeviceType)TypeConvert.GetInt(dr["DeviceType"]);
                            report.FirmwareVersion = TypeConvert.GetInt(dr["FirmwareVersion"]);
                            report.TemperatureUnit = TypeConvert.GetInt(dr["TemperatureUnit"]);
                            report.StartDelay = TypeConvert.GetInteger(dr["StartDelay"]);
                            report.LogInterval = TypeConvert.GetInteger(dr["LogInterval"]);
                            report.AccelerationMode = TypeConvert.GetInt(dr["AccelerationMode"]);
                            report.Description = TypeConvert.GetString(dr["Description"]).FromBase64String();
                            report.BeginTime = TypeConvert.GetInteger(dr["BeginTime"]);
                            report.EndTime = TypeConvert.GetInteger(dr["EndTime"]);
                            report.DataCount = TypeConvert.GetInt(dr["DataCount"]);
                            report.TotalTime = TypeConvert.GetInteger(dr["TotalTime"]);
                            report.StartMode = TypeConvert.GetInt(dr["StartMode"]);
                            report.StopMode = TypeConvert.GetInt(dr["StopMode"]);
                            report.T_Max = TypeConvert.GetDouble(dr["T_Max"]);
                            report.T_Min = TypeConvert.GetDouble(dr["T_Min"]);
                            report.T_Average = TypeConvert.GetDouble(dr["T_Average"]);
                            report.V_Max = TypeConvert.GetDouble(dr["V_Max"]);
                            report.V_Min = TypeConvert.GetDouble(dr["V_Min"]);
                            report.V_Average = TypeConvert.GetDouble(dr["V_Average"]);
                            report.MKT = TypeConvert.GetDouble(dr["MKT"]);
                            report.TemperatureAlarmList = JsonConvert.DeserializeObject<List<AlarmSetting>>(TypeConvert.GetString(dr["TemperatureAlarmJson"]));
                            report.VibrationAlarmList = JsonConvert.DeserializeObject<List<AlarmSetting>>(TypeConvert.GetString(dr["VibrationAlarmJson"]));
                            report.Status = TypeConvert.GetInt(dr["Status"]);
                            report.CreateTime = TypeConvert.GetInteger(dr["CreateTime"]);
                            report.IsDelete = TypeConvert.GetInt(dr["IsDelete"]);

                            list.Add(report);
                        }
                    }
                }

                // The count runs after the page query as a separate statement, and its value is
                // the single cell of the first row.
                var dataset = SQLiteHelper.ExecuteDataSet(DatabaseName, countSql);

                if (dataset.Tables.Count > 0)
                {
                    totalCount = TypeConvert.GetInt(dataset.Tables[0].Rows[0][0]);
                }

                // When nothing matches the list is empty, not null. Null is returned only after a
                // caught exception.
                return list;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " GetReports ex:" + ex.StackTrace + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// 删除报告
        /// </summary>
        /// <param name="ids"></param>
        public int DelReports(int[] ids)
        {
            // Deletes each id in array order and counts those for which DelReport returns true.
            // Ids that are not found do not stop the loop. There is no catch here, so a null array
            // throws from Count().
            var delCount = 0;

            for (var i = 0; i < ids.Count(); i++)
            {
                if (DelReport(ids[i]))
                {
                    delCount += 1;
                }
            }

            return delCount;
        }

        /// <summary>
        /// 删除报告
        /// </summary>
        /// <param name="id"></param>
        public bool DelReport(int id)
        {
            // Set once the row is flagged deleted: the report is gone even if a drop fails.
            var deleted = false;
            try
            {
                // There is no IsDelete filter, so an id that is already flagged deleted is found
                // and processed again.
                var sql = "select * from [" + TableName + "] where id = " + id.ToString() + " limit 0,1";

                var terminalID = "";
                var serialID = "";

                DataSet ds = SQLiteHelper.ExecuteDataSet(DatabaseName, sql);

                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        terminalID = TypeConvert.GetString(dr["DeviceID"]);
                        serialID = TypeConvert.GetString(dr["SerialID"]);
                    }
                }

                // Both DeviceID and SerialID are needed to name the per-report tables. If the row
                // is missing or either value is empty, nothing is changed and false is returned.
                if (!string.IsNullOrEmpty(terminalID) && !string.IsNullOrEmpty(serialID))
                {
                    // This is a soft delete: the row stays with IsDelete = 1, which drops it from
                    // every report query. The quoted '5' still matches the integer ID because
                    // SQLite applies the column's integer affinity to the text operand.
                    sql = "update [" + TableName + "] set isdelete = 1 where id = '" + id.ToString() + "'";
                    SQLiteHelper.ExecuteNonQuery(DatabaseName, sql);
                    deleted = true;

                    // The name contains a hyphen and raw DeviceID text, so it must be a quoted
                    // identifier. Example: TerminalData_A12-000005 becomes
                    // "TerminalData_A12-000005" in double quotes.
                    sql = "drop table " + QuoteIdentifier("TerminalData_" + terminalID + "-" + serialID);
                    SQLiteHelper.ExecuteNonQuery(DatabaseName, sql);

                    sql = "drop table " + QuoteIdentifier("AccelerationTriggerEventData_" + terminalID + "-" + serialID);
                    SQLiteHelper.ExecuteNonQuery(DatabaseName, sql);

                    return true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " DelReport ex:" + ex.StackTrace + ex.Message);
            }

            // Reached only when the row was not flagged, or when a step threw. Whether that is
            // true or false depends on whether the IsDelete update ran before the throw.
            return deleted;
        }

        /// <summary>
        /// Wraps the name in double quotes and doubles any double quote inside it, so ab"c becomes
        /// "ab""c". A null name gives an empty quoted identifier.
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "\"" + (name ?? "").Replace("\"", "\"\"") + "\"";
        }
        #endregion
    }
}
