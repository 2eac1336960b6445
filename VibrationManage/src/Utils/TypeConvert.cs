/*
 * Other values go through Convert, which throws on text that is not a number. GetInt and
 * GetInteger round fractions to the nearest even integer: 2.5 gives 2 and 3.5 gives 4.
 */
using System;

namespace VibrationManage.Utils
{
    /// <summary>
    /// Reads DataRow values; null or DBNull gives 0 or "".
    /// </summary>
    public static class TypeConvert
    {
        public static int GetInt(object value)
        {
            return value == null || value is DBNull ? 0 : Convert.ToInt32(value);
        }

        public static long GetInteger(object value)
        {
            return value == null || value is DBNull ? 0 : Convert.ToInt64(value);
        }

        public static double GetDouble(object value)
        {
            return value == null || value is DBNull ? 0 : Convert.ToDouble(value);
        }

        public static string GetString(object value)
        {
            return value == null || value is DBNull ? "" : value.ToString();
        }
    }
}
