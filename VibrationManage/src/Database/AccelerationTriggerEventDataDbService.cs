/*
 * Keeps acceleration trigger events, each a vibration value with an integer CreateTime and an
 * IsDelete flag, in one SQLite table whose name is fixed per instance. Create makes the table and
 * its CreateTime index if the lookup does not find it, and must run before Add or any read can
 * succeed. Add writes a list in batched INSERTs inside one transaction. The two read methods
 * return rows with IsDelete = 0, either within a CreateTime range through the inherited GetTable
 * or all of them. Every statement goes to the database named by DbServiceBase.DatabaseName.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using VibrationManage.Utils;
using System.Globalization;
using System.Threading;
using VibrationManage.Model;

namespace VibrationManage.Database
{
    public class AccelerationTriggerEventDataDbService : DbServiceBase
    {
        /// <summary>
        /// 数据表名
        /// </summary>
        public string TableName { get; private set; }

        /// <summary>
        /// The name is stored as given; an empty or null name makes Create do nothing and both read
        /// methods return null.
        /// </summary>
        public AccelerationTriggerEventDataDbService(string tableName)
        {
            this.TableName = tableName;
        }

        /// <summary>
        /// Create表名
        /// </summary>
        public void Create()
        {
            if (string.IsNullOrEmpty(TableName))
            {
                return;
            }

            //判断Test表是否存在
            DataSet ds = SQLiteHelper.ExecuteDataSet(DatabaseName, "SELECT name FROM sqlite_master WHERE type='table' and name ='" + TableName.Replace("'", "''") + "' order by name");

            if (ds == null || !ds.Tables.Contains(this.TableName))
            {
                ///不存在表则创建
                SQLiteHelper.ExecuteNonQuery(DatabaseName, "CREATE TABLE [" + TableName + "] ( ID INTEGER PRIMARY KEY UNIQUE, Vibration REAL , CreateTime INTEGER, IsDelete INT )");
                // The index is on CreateTime because every read filters or orders by that column.
                SQLiteHelper.ExecuteNonQuery(DatabaseName, "CREATE INDEX [idx_" + TableName + "] ON [" + TableName + "] ( CreateTime ASC )");
            }
        }

        /// <summary>
        /// 插入数据
        /// </summary>
        /// <param name="accelerationTriggerEventDatas"></param>
        public void Add(List<AccelerationTriggerEventData> accelerationTriggerEventDatas)
        {
            // Any failure is logged and rethrown, and a transaction that was never committed is
            // discarded when the connection is disposed.
            try
            {
                //对字符串格式化设置
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");


                //拼接 SQL 语句
                string sql = "";

                #region 优化插入数据库速度
                // A null list throws at Count() below, and the exception is logged and rethrown by
                // the catch block.
                using (SQLiteConnection con = new SQLiteConnection(SQLiteHelper.GetConnectionString(DatabaseName)))//新建数据库
                {
                    con.Open();//打开数据库
                    DbTransaction tran = con.BeginTransaction();//开始事务  
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        cmd.Connection = con;//链接数据库  
                        // Rows go out in batches of at most 50 INSERT statements, each batch sent
                        // as one command.
                        int pageSize = 50;
                        int pageCount = accelerationTriggerEventDatas.Count() / pageSize;
                        // The extra pass covers a partial last batch; for example, 120 items give
                        // pageCount 2 and passes of 50, 50 and 20 rows.
                        for (int i = 0; i < pageCount + 1; i++)
                        {
                            sql = "";
                            // The second condition stops at the end of the list. With exactly 100
                            // items the third pass has room for 0 rows and builds no SQL.
                            for (int j = 0; (j < pageSize) && (j < (accelerationTriggerEventDatas.Count() - (i * pageSize))); j++)
                            {
                                AccelerationTriggerEventData accelerationTriggerEventData = accelerationTriggerEventDatas[(i * pageSize) + j];

                                // IsDelete is always written as 0, which is the value both read
                                // methods filter on.
                                sql += "INSERT INTO [" + TableName + "](Vibration,CreateTime,IsDelete) VALUES (" +
                                                        accelerationTriggerEventData.Vibration + "," +
                                                        accelerationTriggerEventData.CreateTime + "," +
                                                        "0" +
                                                        ");";
                            }

                            // Skips an empty batch. An empty list therefore runs no INSERT at all
                            // but still commits the empty transaction.
                            if (sql != "")
                            {
                                // Only the trailing separator is stripped; the semicolons between
                                // statements remain, so one ExecuteNonQuery runs the whole batch.
                                sql = sql.Trim(';');
                                cmd.CommandText = sql;//要执行的SQL语句  
                                cmd.ExecuteNonQuery();//执行  
                            }
                        }
                    }
                    // The commit comes only after every batch has run, so the list is stored all
                    // together or, on an exception, not at all.
                    tran.Commit();//提交事务  
                }
                #endregion
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " Insert ex:" + ex.StackTrace + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// GetAccelerationTriggerEventDatas
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public List<AccelerationTriggerEventData> GetAccelerationTriggerEventDatas(long beginTime, long endTime)
        {
            if (string.IsNullOrEmpty(TableName))
            {
                return null;
            }

            List<AccelerationTriggerEventData> list = new List<AccelerationTriggerEventData>();
                      
            // Paging is off, so the page arguments have no effect. Both range bounds are
            // exclusive, and the total count is discarded. GetTable logs and swallows its own
            // errors, so a failed query gives an empty list here, not null.
            DataTable dt = GetTable(TableName,false,1,0,beginTime,endTime, "IsDelete = 0", out _);

            if (dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    AccelerationTriggerEventData accelerationTriggerEventData = new AccelerationTriggerEventData();
                    accelerationTriggerEventData.ID = TypeConvert.GetInt(row["ID"]);
                    accelerationTriggerEventData.Vibration = TypeConvert.GetDouble(row["Vibration"]);
                    accelerationTriggerEventData.CreateTime = TypeConvert.GetInteger(row["CreateTime"]);
                    accelerationTriggerEventData.IsDelete = TypeConvert.GetInt(row["IsDelete"]);
                    list.Add(accelerationTriggerEventData);
                }
            }
            return list;
        }

        /// <summary>
        /// GetList
        /// </summary>
        /// <returns></returns>
        public List<AccelerationTriggerEventData> GetAccelerationTriggerEventDatas()
        {
            try
            {
                if (string.IsNullOrEmpty(TableName))
                {
                    return null;
                }

                List<AccelerationTriggerEventData> list = new List<AccelerationTriggerEventData>();

                // Returns every non-deleted row in ascending CreateTime order, with no range
                // limit.
                string strSql = "select * from [" + TableName + "] where IsDelete = 0 order by CreateTime asc";
                DataSet ds = SQLiteHelper.ExecuteDataSet(DatabaseName, strSql);
                if (ds.Tables.Count > 0)
                {
                    DataTable dt = ds.Tables[0];

                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            AccelerationTriggerEventData accelerationTriggerEventData = new AccelerationTriggerEventData();
                            accelerationTriggerEventData.ID = TypeConvert.GetInt(row["ID"]);
                            accelerationTriggerEventData.Vibration = TypeConvert.GetDouble(row["Vibration"]);
                            accelerationTriggerEventData.CreateTime = TypeConvert.GetInteger(row["CreateTime"]);
                            accelerationTriggerEventData.IsDelete = TypeConvert.GetInt(row["IsDelete"]);
                            list.Add(accelerationTriggerEventData);
                        }
                    }
                }

                return list;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " GetList ex:" + ex.StackTrace + ex.Message);
            }
            // Null is returned both for an empty table name and after any logged exception, for
            // example if ExecuteDataSet returns null. An empty list means the query ran but
            // matched nothing.
            return null;
        }

    }
}
