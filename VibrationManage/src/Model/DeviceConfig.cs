/*
 * Defines a device configuration on top of Device and the low/high alarm thresholds it carries.
 * The DeviceConfig constructor copies identity fields from an optional device and fills every
 * setting with a default, including one default temperature alarm. AlarmSetting can compare two
 * threshold sets; differences on a side that is switched off are ignored.
 */
using System;
using System.Collections.Generic;

namespace VibrationManage.Model
{
    public class DeviceConfig : Model.Device
    {
        //无温度值标记
        public const double Temperature_None = -1000;
        //温湿度传感器单位
        public int TemperatureUnit { get; set; }
        //采样间隔(秒)
        public int Interval { get; set; }
        //延时启动(秒)
        public int DelayTime { get; set; }
        //时区
        public int[] Timezone { get; set; }
        public int DST { get; set; }
        //停止控制
        public bool IsButtonStop { get; set; }
        //温度报警设置列表
        public List<AlarmSetting> TemperatureAlarmList { get; set; }
        
        //PDF报告语言
        public string PDFLanguage { get; set; }
        //设备时间(秒)
        public long DeviceDateTime { get; set; }

        //时间格式
        public int TimeFormat { get; set; }
        //HighChart|Excel显示
        public int ChartSet { get; set; }
        //温度校准
        public double TemperatureCalibration { get; set; }
        //开始标记日期
        public long StartTime { get; set; }
        //LCD显示课件状态
        public int LCD { get; set; }
        //重复开始时间(默认开启)
        public int RepeateStart { get; set; }
        //全程模式(默认不启用)
        public int FullCoverage { get; set; }
        //PDF打印温度报警停用
        public int PdfTempStop { get; set; }
        //描述
        public string Description { get; set; }

        //加速度设备 - 采样率（加速度)
        public int AccelerationSamplingRate { get; set; }
        //加速度启动模式
        public int AccelerationMode { get; set; }
        //加速度报警开关
        public bool IsOpenAccelerationAlarm { get; set; }
        //加速度报警设置
        public int HighAcceleration { get; set; }

        /// <summary>
        /// Chains to the Device constructor with null. Only the defaults are applied, and ID,
        /// DType, Hardware and FirmwareVersion keep whatever values Device gives them.
        /// </summary>
        public DeviceConfig() : this(null)
        {
        }

        public DeviceConfig(Device device)
        {
            // Only these four identity members are taken from the source device. Everything else
            // is set below from defaults.
            if (device != null)
            {
                ID = device.ID;
                DType = device.DType;
                Hardware = device.Hardware;
                FirmwareVersion = device.FirmwareVersion;
            }
            TemperatureUnit = 0;
            // With both values in seconds, logging defaults to one sample every 10 minutes after a
            // 30-minute start delay.
            Interval = 600;
            DelayTime = 1800;
            Timezone = new int[] { 0, 0 };
            IsButtonStop = false;
            PDFLanguage = "en-US";
            DeviceDateTime = 0;
            TimeFormat = (int)TimeFormatType.DMY_M;
            ChartSet = (int)ChartSetType.HighChart;
            LCD = 60;
            TemperatureCalibration = 0;
            Description = "Transport Data Logger";
            // Each new config gets its own list holding one setting: low limit 2 and high limit 8,
            // both enabled, both with delay 600 and the Persistent alarm type.
            TemperatureAlarmList = new List<AlarmSetting>()
            {
                new AlarmSetting()
                {
                    L_Enable=true,
                    L=2f,
                    L_DelayTime=600,
                    L_AlarmType=(int)TemperatureAlarmType.Persistent,
                    H_Enable=true,
                    H=8,
                    H_DelayTime=600,
                    H_AlarmType=(int)TemperatureAlarmType.Persistent
                }
            };
            AccelerationMode = Model.AccelerationMode.Interval;
            AccelerationSamplingRate = 1344;
            IsOpenAccelerationAlarm = true;
            HighAcceleration = 5;
            DST = -1;
            StartTime = -1;
            RepeateStart = 1;
            FullCoverage = -1;
            PdfTempStop = 0;
        }
    }

    /// <summary>
    /// Holds one pair of thresholds, a low side (L_*) and a high side (H_*), each with its own
    /// enable flag, alarm type and delay.
    /// </summary>
    public class AlarmSetting : ICloneable
    {
        public bool L_Enable { get; set; }
        public double L { get; set; }
        public int L_AlarmType { get; set; }
        public long L_DelayTime { get; set; }
        public bool H_Enable { get; set; }
        public double H { get; set; }
        public int H_AlarmType { get; set; }
        public long H_DelayTime { get; set; }
        public AlarmSetting()
        {
        }
        /// <summary>
        /// The parameter order differs from the property order. Both enable/value pairs come first,
        /// then the low type and delay, then the high type and delay.
        /// </summary>
        public AlarmSetting(bool l_Enable, double l, bool h_Enable, double h, int l_alarmType, long l_delayTime, int h_alarmType, long h_delayTime)
        {
            this.L_Enable = l_Enable;
            this.L = l;
            this.L_AlarmType = l_alarmType;
            this.L_DelayTime = l_delayTime;
            this.H_Enable = h_Enable;
            this.H = h;
            this.H_AlarmType = h_alarmType;
            this.H_DelayTime = h_delayTime;
        }
        /// <summary>
        /// Returns false for null or when either enable flag differs. Value, type and delay are
        /// compared only for sides that are enabled. For example, two settings with L_Enable false
        /// and L values of 2 and 5 still count as the same if their high sides match. Limits are
        /// compared with exact double equality.
        /// </summary>
        public bool IsSame(AlarmSetting alarmSetting)
        {
            if (alarmSetting == null)
            {
                return false;
            }
            if (alarmSetting.L_Enable != this.L_Enable)
            {
                return false;
            }
            if (alarmSetting.L_Enable)
            {
                if (alarmSetting.L != this.L)
                {
                    return false;
                }
                if (alarmSetting.L_AlarmType != this.L_AlarmType)
                {
                    return false;
                }
                if (alarmSetting.L_DelayTime != this.L_DelayTime)
                {
                    return false;
                }
            }
            if (alarmSetting.H_Enable != this.H_Enable)
            {
                return false;
            }
            if (alarmSetting.H_Enable)
            {
                if (alarmSetting.H != this.H)
                {
                    return false;
                }
                if (alarmSetting.H_AlarmType != this.H_AlarmType)
                {
                    return false;
                }
                if (alarmSetting.H_DelayTime != this.H_DelayTime)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Every member is a value type, so the copy shares no state with the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
