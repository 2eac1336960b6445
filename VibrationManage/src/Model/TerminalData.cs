/*
 * One terminal reading with a temperature, a vibration value, a data type, a creation time and a
 * delete flag. Vibration values outside 0 to 28 read back as DeviceConfig.Temperature_None.
 */
using System;
using VibrationManage.Utils;

namespace VibrationManage.Model
{
    public class TerminalData : ICloneable
    {
        public int ID { get; set; }

        public double Temperature { get; set; }

        private double _Vibration;
        public double Vibration
        {
            get
            {
                // The check runs on read, not on write, so the raw out-of-range value stays stored
                // and only the getter replaces it.
                if (_Vibration < 0 || _Vibration > 28)
                {
                    return DeviceConfig.Temperature_None;//无效数据
                }

                return _Vibration;
            }
            set { _Vibration = value; }
        }

        public DataType DataTypeID { get; set; }

        public long CreateTime { get; set; }

        public int IsDelete { get; set; }

        public TerminalData()
        {
            ID = 0;
            Temperature = DeviceConfig.Temperature_None;
            // Either this default passes the range check or the getter replaces it with the same
            // constant, so a new instance always reads back Temperature_None.
            Vibration = DeviceConfig.Temperature_None;
            DataTypeID = DataType.Normal;
            CreateTime = 0;
            IsDelete = 0;
        }

        public object Clone()
        {
            // Shallow copy; every field is a value type, so the copy is independent.
            return this.MemberwiseClone();
        }
    }
}
