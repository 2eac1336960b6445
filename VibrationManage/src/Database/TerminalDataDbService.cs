/*
 * Stores and reads one device's readings in a single SQLite table whose name is given at
 * construction. Create must run before Add or the reads; it makes the table, with an ascending
 * CreateTime index, when the lookup does not report it. Add writes rows in batches of fifty INSERT
 * statements inside one transaction and keeps the data type only as a Mark flag. Both reads return
 * rows not flagged deleted, selected or ordered by CreateTime, and rebuild TerminalData objects
 * from the columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using VibrationManage.Model;
using VibrationManage.Utils;

namespace VibrationManage.Database
{
    public class TerminalDataDbService : DbServiceBase
    {
        /// <summary>
        /// Used verbatim inside square brackets in every statement; when it is null or empty,
        /// Create and both reads return early.
        /// </summary>
        public string TableName { get; private set; }
        public TerminalDataDbService(string tableName):base()
        {
            this.TableName = tableName;
        }

        public void Create()
        {
            if (string.IsNullOrEmpty(TableName))
                return;
            // Looks the name up in sqlite_master; single quotes are doubled so a name containing
            // one stays inside the string literal.
            DataSet ds = SQLiteHelper.ExecuteDataSet(DatabaseName, @"SELECT name FROM sqlite_master WHERE type='table' and name ='" + this.TableName.Replace("'", "''") + "' order by name");
            // A null DataSet, or a result without a table of that name, counts as absent, so
            // creation runs.
            if (ds == null || !ds.Tables.Contains(this.TableName))
            {
                // ID is the integer primary key, so SQLite assigns it when Add leaves it out; Mark
                // holds 1 or 0 and IsDelete starts at 0.
                SQLiteHelper.ExecuteNonQuery(DatabaseName, @"CREATE TABLE [" + TableName + "] ( ID INTEGER PRIMARY KEY UNIQUE, Temperature REAL, Vibration REAL , Mark INT , CreateTime INTEGER, IsDelete INT )");
                // The CreateTime index serves the time-ordered and time-ranged reads below.
                SQLiteHelper.ExecuteNonQuery(DatabaseName, "CREATE INDEX [idx_" + TableName + "] ON [" + TableName + "] ( CreateTime ASC )");
            }
        }


        public void Add(List<TerminalData> terminalDatas)
        {
            try
            {
                // Forces '.' as decimal separator for the double ToString calls below; under a
                // comma-decimal culture 1.5 would print as 1,5 and split into an extra VALUES
                // item. The culture stays set on the calling thread afterwards.
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");

                string sql = "";
                using (SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.GetConnectionString(DatabaseName)))
                {
                    conn.Open();
                    DbTransaction dbTrans = conn.BeginTransaction();
                    using (SQLiteCommand comm = new SQLiteCommand())
                    {
                        comm.Connection = conn;
                        // Example: 120 items give loopNum 2, so passes i=0,1,2 write 50, 50 and 20
                        // rows; 100 items also give three passes, the last one building no SQL.
                        int onceNum = 50;
                        int loopNum = terminalDatas.Count() / onceNum;
                        for (int i = 0; i < loopNum + 1; i++)
                        {
                            sql = "";
                            // Stops at the batch size or at the number of items left after i*50
                            // earlier ones, whichever is smaller.
                            for (int j = 0; j < onceNum && j < terminalDatas.Count() - i * onceNum; j++)
                            {
                                TerminalData terminalData = terminalDatas[i * onceNum + j];
                                // Mark and MarkAlarm both store Mark = 1, and every other type
                                // stores 0; CreateTime goes in as its numeric text.
                                sql += "INSERT INTO [" + this.TableName + "](Temperature,Vibration,Mark,CreateTime,IsDelete)"
                                              + " VALUES (" + terminalData.Temperature.ToString() + ","
                                              + terminalData.Vibration.ToString() + ","
                                              + ((terminalData.DataTypeID == DataType.Mark || terminalData.DataTypeID == DataType.MarkAlarm) ? 1 : 0).ToString() + "," 
                                              + terminalData.CreateTime.ToString() 
                                              + ",0);";
                            }
                            // Skips the empty final pass that occurs when the count is an exact
                            // multiple of 50, including an empty list.
                            if (sql != "")
                            {
                                // Drops the trailing semicolon; the statements stay
                                // semicolon-separated within one command.
                                sql = sql.Trim(';');
                                comm.CommandText = sql;
                                comm.ExecuteNonQuery();
                            }
                        }
                    }
                    // Reached only after every batch ran; an exception jumps past it to the catch.
                    dbTrans.Commit();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and rethrown, so the caller knows the rows were not saved.
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " Insert ex:" + ex.StackTrace + ex.Message);
                throw;
            }
        }
        /// <summary>
        /// Returns null without a table name and an empty list when no rows match.
        /// </summary>
        public List<TerminalData> GetTerminalDatas(long beginTime, long endTime)
        {
            if (string.IsNullOrEmpty(TableName))
                return null;
            List<TerminalData> datas = new List<TerminalData>();
            // Hands the CreateTime range and the IsDelete = 0 filter to the base class's GetTable;
            // the out value is discarded.
            DataTable dt = GetTable(TableName, false, 1, 0, beginTime, endTime, "IsDelete = 0",out _);
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    TerminalData data = new TerminalData();
                    data.ID = TypeConvert.GetInt(row["ID"]);
                    data.Temperature = TypeConvert.GetDouble(row["Temperature"]);
                    data.Vibration = TypeConvert.GetDouble(row["Vibration"]);
                    // Only Mark = 1 maps back, to Mark: a row written as MarkAlarm returns as
                    // Mark, and every other type returns as Normal.
                    data.DataTypeID = TypeConvert.GetInt(row["Mark"]) == 1 ? DataType.Mark : DataType.Normal;
                    data.CreateTime = TypeConvert.GetInteger(row["CreateTime"]);
                    data.IsDelete = TypeConvert.GetInt(row["IsDelete"]);
                    datas.Add(data);
                }
            }
            return datas;

        }
        /// <summary>
        /// Reads every non-deleted row in ascending CreateTime order; returns null for a missing
        /// table name or after a logged exception, rather than rethrowing as Add does.
        /// </summary>
        public List<TerminalData> GetTerminalDatas()
        {
            try
            {
                if (string.IsNullOrEmpty(TableName))
                    return null;
                List<TerminalData> records = new List<TerminalData>();
                string strSql = "select * from [" + TableName + "] where IsDelete = 0 order by CreateTime asc";
                DataSet ds = SQLiteHelper.ExecuteDataSet(DatabaseName, strSql);
                if (ds.Tables.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            TerminalData record = new TerminalData();
                            record.ID = TypeConvert.GetInt(row["ID"]);
                            record.Temperature = TypeConvert.GetDouble(row["Temperature"]);
                            record.Vibration = TypeConvert.GetDouble(row["Vibration"]);
                            record.DataTypeID = TypeConvert.GetInt(row["Mark"]) == 1 ? DataType.Mark : DataType.Normal;
                            record.CreateTime = TypeConvert.GetInteger(row["CreateTime"]);
                            record.IsDelete = TypeConvert.GetInt(row["IsDelete"]);
                            records.Add(record);
                        }
                    }
                }

                return records;

            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " GetList ex:" + ex.StackTrace + ex.Message);
            }
            return null;
        }
    }
}
