/*
 * Describes a connected device by ID, type, hardware text and firmware number, with a display name
 * for its type and a copy method.
 */
using System;

namespace VibrationManage.Model
{
    public class Device : ICloneable
    {
        public string ID { get; set; } //模块ID
        public DeviceType DType { get; set; }
        public string Hardware { get; set; }
        public int FirmwareVersion { get; set; } //固件版本

        /// <summary>
        /// Defaults: ID "00000000", type Unknown, empty hardware text and firmware 0.
        /// </summary>
        public Device()
        {
            //设备初始化
            ID = "00000000";
            DType = DeviceType.Unknown;
            Hardware = "";	//当前连接设备描述信息
            FirmwareVersion = 0;
        }

        /// <summary>
        /// 获取设备类型名称
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        public static string GetDeviceTypeName(DeviceType deviceType)
        {
            // Unknown maps to an empty string; any other type shows its enum member name.
            switch (deviceType)
            {
                case DeviceType.Unknown:
                    return "";

                default:
                    return deviceType.ToString();
            }
        }

        public object Clone()
        {
            // MemberwiseClone copies the fields. The members here are strings, an enum and an int,
            // so changing a property on the copy does not affect the original.
            return this.MemberwiseClone();
        }
    }
}
