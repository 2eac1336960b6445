/*
 * Data types classify readings, with Normal as the zero default; device types list known models.
 */
using System.Windows;
using VibrationManage.Utils;

namespace VibrationManage.Model
{
    public enum DataType
    {
        Normal = 0,
        Mark,
        Alarm_H,
        Alarm_L,
        MarkAlarm,
        Error,
    }

    public enum DeviceType
    {
        Unknown = 0,
        TDL06,
        TDL05,
    }


}
