/*
 * Holds one acceleration threshold alarm record. A new record starts with Vibration set to the
 * DeviceConfig no-value marker rather than zero. Clone returns a shallow copy of its members.
 */
using System;

namespace VibrationManage.Model
{
    //加速度阈值报警
    public class AccelerationTriggerEventData : ICloneable
    {
        public int ID { get; set; }
        //加速度最大波动幅值
        public double Vibration { get; set; }
        //创建时间
        public long CreateTime { get; set; }
        //是否删除
        public int IsDelete { get; set; }

        public AccelerationTriggerEventData()
        {
            ID = 0;
            Vibration = DeviceConfig.Temperature_None;
            CreateTime = 0;
            IsDelete = 0;
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
