/*
 * Maps a database name to a file under the data folder and runs SQL text against it. Each call
 * opens its own connection and disposes it before it returns, so no connection outlives a call,
 * and query results come back fully buffered in a DataSet. CheckDatabase creates the folder and an
 * empty database file when they are missing. The two extension methods turn text into Base64 of
 * its UTF-8 bytes and back, passing null through.
 */
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Text;

namespace VibrationManage.Utils
{
    /// <summary>
    /// Each database is the file AppDataPath\DB\{name}.db.
    /// </summary>
    public static class SQLiteHelper
    {
        private static string GetDatabasePath(string database)
        {
            // The native library opens the path itself, so it gets this system's separators.
            return (AppServer.AppDataPath + "DB\\" + database + ".db").Replace('\\', Path.DirectorySeparatorChar);
        }

        public static string GetConnectionString(string database)
        {
            // Version=3 selects the SQLite 3 file format.
            return "Data Source=" + GetDatabasePath(database) + ";Version=3;";
        }

        public static void CheckDatabase(string database)
        {
            string path = GetDatabasePath(database);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (!File.Exists(path))
            {
                // The new file is empty and holds no tables.
                SQLiteConnection.CreateFile(path);
            }
        }

        public static DataSet ExecuteDataSet(string database, string sql)
        {
            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(database)))
            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(sql, conn))
            {
                DataSet ds = new DataSet();
                // Fill opens and closes the connection itself, so no Open call is needed here,
                // unlike the two methods below.
                adapter.Fill(ds);
                return ds;
            }
        }

        public static int ExecuteNonQuery(string database, string sql)
        {
            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(database)))
            using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
            {
                // A command needs an open connection; disposing conn closes it again.
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        public static object ExecuteScalar(string database, string sql)
        {
            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(database)))
            using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
            {
                conn.Open();
                return cmd.ExecuteScalar();
            }
        }

        public static string ToBase64String(this string value)
        {
            // For example, "abc" gives "YWJj", and FromBase64String turns "YWJj" back into "abc".
            return value == null ? null : System.Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }

        public static string FromBase64String(this string value)
        {
            // Text that is not valid Base64 makes FromBase64String throw FormatException.
            return value == null ? null : Encoding.UTF8.GetString(System.Convert.FromBase64String(value));
        }
    }
}
