namespace VibrationManage.Model
{
    /// <summary>
    /// TimeFormat 0 is MM/DD/YY, 1 DD/MM/YY, 2 YY/MM/DD.
    /// </summary>
    public enum TimeFormatType
    {
        DMY_M = 1,
    }

    public enum ChartSetType
    {
        HighChart = 0,
    }

    /// <summary>
    /// Persistent counts one continuous run over the limit (type 1 adds up every run).
    /// </summary>
    public enum TemperatureAlarmType
    {
        Persistent = 0,
    }

    /// <summary>
    /// The stop-reason codes the logger reports.
    /// </summary>
    public static class StopMode
    {
        public const int LowTemp = 1;
        public const int FullMemory = 2;
        public const int ButtonStop = 4;
        public const int ShockAlarm = 5;
        public const int Internal = 6;
        public const int Shaking = 7;
        public const int ForceStop = 10;
        public const int NFC = 11;
    }

    public static class StartMode
    {
        public const int Immediately = 1;
        public const int NFC = 2;
    }

    /// <summary>
    /// 0 records at every interval; 1 records trigger events.
    /// </summary>
    public static class AccelerationMode
    {
        public const int Interval = 0;
        public const int Trigger = 1;
    }

    public static class ReportStatus
    {
        public const int Alarm = 1;
    }
}
