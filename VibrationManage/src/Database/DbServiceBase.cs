/*
 * Base for table services. It fixes the database name and offers GetTable, which reads rows inside
 * an exclusive CreateTime range, optionally filtered and paged, and also counts every matching
 * row. GetTable catches its own errors and returns whatever table it holds at that point.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using VibrationManage.Utils;

namespace VibrationManage.Database
{
    public abstract class DbServiceBase
    {
        /// <summary>
        /// 数据库名
        /// </summary>
        public readonly string DatabaseName = "TDL";

        protected DbServiceBase()
        {
        }

        /// <summary>
        /// 获取表
        /// </summary>
        /// <returns></returns>
        public DataTable GetTable(string tabName, bool allowPaging, int pageIndex, int pageSize, long beginTime, long endTime, string tsql_where, out int totalCount)
        {
            totalCount = 0;

            DataTable tab = new DataTable(tabName); 

            try
            {
                // Pages are 1-based: pageIndex 3 with pageSize 20 gives offset 40, so "limit
                // 40,20" returns rows 41 to 60.
                int beginIndex = (pageIndex - 1) * pageSize;

                // Both bounds are strict, so a row whose CreateTime equals beginTime or endTime is
                // left out.
                string strsql = "select * from [" + tabName + "] where ( CreateTime > " + beginTime.ToString() + " and CreateTime < " + endTime.ToString() + " )";
                if (!string.IsNullOrEmpty(tsql_where))
                {
                    // The extra condition is appended as raw SQL text, so callers pass a complete
                    // predicate such as "IsDelete = 0".
                    strsql += " and " + tsql_where;
                }

                strsql += " order by CreateTime asc";

                if (allowPaging)
                {
                    strsql += " limit " + beginIndex.ToString() + "," + pageSize.ToString();
                }

                // The count uses the same filters but no limit, so totalCount is the number of all
                // matching rows, not the size of the page.
                string cntsql = " select count(*) from [" + tabName + "] where ( CreateTime > " + beginTime.ToString() + " and CreateTime < " + endTime.ToString() + " )";
                if (!string.IsNullOrEmpty(tsql_where))
                {
                    cntsql += " and " + tsql_where;
                }

                DataSet ds = SQLiteHelper.ExecuteDataSet(DatabaseName, strsql);


                if (ds.Tables.Count > 0)
                {
                    tab = ds.Tables[0];
                }

                DataSet cntds = SQLiteHelper.ExecuteDataSet(DatabaseName, cntsql);

                if (cntds.Tables.Count > 0)
                {
                    // count(*) always yields exactly one row, so reading cell [0][0] is enough.
                    totalCount = TypeConvert.GetInt(cntds.Tables[0].Rows[0][0]);
                }
            }
            catch (Exception ex)
            {
                // If the count query fails after the row query succeeded, the fetched rows are
                // still returned but totalCount stays 0.
                LogHelper.WriteLog(LogFile.Error, " GetTable ex:" + ex.StackTrace + ex.Message);
            }

            return tab;
        }

    }
}
