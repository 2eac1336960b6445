/*
 * Log severity levels, numbered 0 to 3 from Info to Error.
 */
using System.Windows;

namespace VibrationManage.Utils
{
    public enum LogFile
    {
        Info = 0,
        Warning = 1,
        Debug = 2,
        Error =3,
    }
}
