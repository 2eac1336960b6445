/*
 * Talks to a USB data logger through a native SCSI library: it finds and opens a device handle,
 * reads and writes device memory by command byte and start address, and turns that memory into
 * model objects. GetDeviceInfo reads the identity and sets _Device.DType, which every config and
 * report method checks before doing anything. GetDeviceConfig_TDL06 decodes a 304-byte settings
 * block and caches it in _DeviceConfig. SetDeviceConfig_TDL06 patches the same block, writes it,
 * then re-reads it and compares it field by field. GetReport needs that cached config; it walks a
 * chain of sections in a 64-byte info block to find the record count, start time and data
 * addresses, then reads and decodes temperature and acceleration data. Reads and writes reconnect
 * on their own when the handle is zero or a call fails.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using VibrationManage.Model;
using VibrationManage.Utils;

namespace VibrationManage.Services
{
    /// <summary>
    /// Holds one device connection in hSCSI plus the identity, settings and record-layout state
    /// read from it. Call order matters: ConnectDevice, then GetDeviceInfo, then GetDeviceConfig,
    /// then GetReport. Each step depends on fields that the step before it fills.
    /// </summary>
    public class DeviceService
    {
        /// <summary>
        /// Passed as the vendor filter on both FindDevice calls; the search does not vary it.
        /// </summary>
        public const String vendor = "Belrovel";
        /// <summary>
        /// Product names tried in order by TM_FindDevice; index 1 is used only when index 0 finds
        /// no device.
        /// </summary>
        public readonly String[] product = { "DataLogger", "TZ USBDataLogger" };
        /// <summary>
        /// Native device handle shared by every read and write. Zero means not connected.
        /// TM_CreateDevice sets it and TM_RemoveDevice closes and clears it.
        /// </summary>
        private IntPtr hSCSI;

        /// <summary>
        /// Native search: fills hdlList with up to nTotal entries for matching devices and returns
        /// how many it found. The version argument is passed as null here.
        /// </summary>
        [DllImport("SCSI.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int FindDevice(String ven, String product, String ver, UHANDLE* hdlList, int nTotal);

        /// <summary>
        /// Native write of nLength bytes from pData to the device area chosen by cmd_id at
        /// nStartAddr. It returns whether the transfer worked.
        /// </summary>
        [DllImport("SCSI.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Boolean SendHWriteData(IntPtr hDrive, byte cmd_id, byte[] pData, int nLength, int nStartAddr);

        /// <summary>
        /// Native read counterpart of SendHWriteData: fills pData with nLength bytes from the area
        /// chosen by cmd_id starting at nStartAddr.
        /// </summary>
        [DllImport("SCSI.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Boolean SendHReadData(IntPtr hDrive, byte cmd_id, byte[] pData, int nLength, int nStartAddr);

        /// <summary>
        /// Win32 call used by TM_RemoveDevice to release the handle that FindDevice returned.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        private static extern Boolean CloseHandle(IntPtr hObject);

        [DllImport("msvcrt.dll", EntryPoint = "memcpy")]
        private static extern unsafe IntPtr memcpy(IntPtr dest, IntPtr src, Int64 size);

        // TDL终端信息
        public Device _Device { get; private set; } = null; 

        // TDL终端参数信息
        public DeviceConfig _DeviceConfig { get; private set; } = null; 

        // 终端记录数量
        public int DATA_Count { get; private set; } = 0;

        // 终端开始记录的时间戳
        public Int64 DATA_BeginTime { get; private set; } = 0;  

        // 温度数据地址
        public byte[] DATA_Address_M { get; private set; } = null;   

        // 温度数据地址
        public byte[] DATA_Address_T { get; private set; } = null;

        // 加速度数据地址
        public byte[] DATA_Address_V { get; private set; } = null;

        // 历史数据偏移值
        public byte[] DATA_Address_Offset { get; private set; } = null; 

        /// <summary>
        /// hSCSI keeps its default of zero, so the first read or write connects. _Device starts
        /// empty; its DType is only meaningful after GetDeviceInfo.
        /// </summary>
        public DeviceService()
        {
            // _Device is assigned only here, so the later null checks on it see this instance.
            _Device = new Device();
            DATA_Count = 0;
            DATA_BeginTime = 0;
            DATA_Address_M = null;
            DATA_Address_T = null;
            DATA_Address_V = null;
        }

        /// <summary>
        /// 搜寻TDL温度记录纸句柄
        /// </summary>
        /// <returns>返回调试USB设备控制句柄</returns>
        public unsafe IntPtr TM_FindDevice()
        {
            try
            {
                // The device list has 32 slots and is scanned from the end; the first positive
                // handle wins.
                UHANDLE[] hdlList = new UHANDLE[32];
                // Count of matches reported by FindDevice; it only gates the scan below and does
                // not limit which slots are examined.
                Int32 num = 0;

                // The array is pinned so the native call can write into it. The pointer is valid
                // only inside this block, so both searches must stay within it.
                fixed (UHANDLE* buffer = hdlList)
                {
                    // The second product name is tried only when the first finds nothing.
                    num = FindDevice(vendor, product[0], null, buffer, hdlList.Length);
                    if (num == 0)
                    {
                        num = FindDevice(vendor, product[1], null, buffer, hdlList.Length);
                    }
                }

                // All 32 slots are scanned regardless of num. Slots FindDevice left untouched hold
                // the default zero handle and fail the > 0 test.
                if (num > 0)
                {
                    for (int i = 0; i < hdlList.Length; i++)
                    {
                        // Walks backwards: i = 0 reads slot 31 and i = 31 reads slot 0. Example:
                        // one device written to slot 0 is found on the last pass.
                        UHANDLE hdlInfo = hdlList[hdlList.Length - 1 - i];

                        // ToInt32 throws on a 64-bit pointer beyond the Int32 range; that is
                        // caught here and reported as no device.
                        if (hdlInfo.hdl.ToInt32() > 0)
                        {
                            // Only one handle is kept; any other positive handles in the list are
                            // left as they are.
                            return hdlInfo.hdl;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

            // Zero means no device; callers test hSCSI > 0.
            return IntPtr.Zero;
        }

        /// <summary>
        /// 搜索并连接TDL终端
        /// </summary>
        /// <returns></returns>
        public Boolean TM_CreateDevice()
        {
            // Stays false unless a positive handle is found; exceptions are logged and also return
            // false.
            Boolean result = false;

            try
            {
                // 搜索并连接TDL终端
                TM_RemoveDevice();
                // Any old handle is closed and cleared before searching again.
                hSCSI = TM_FindDevice();
                
                // The stored handle is kept even when it is zero, so later reads see zero and try
                // to connect again.
                if (hSCSI.ToInt32() > 0)
                {
                    result = true;
                }
            }
            catch (System.Exception ex)
            {
                // The error is only logged; the caller sees false and hSCSI may already be zero
                // from TM_RemoveDevice.
                Utils.LogHelper.WriteLog(Utils.LogFile.Error, this.GetType().ToString() + " TM_CreateDevice => " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// 读取终端设备的指定区域数据
        /// </summary>
        /// <param name="cmd">读取区域</param>
        /// <param name="addr">开始地址</param>
        /// <param name="bytes">获取的数据</param>
        /// <returns>是否读取成功</returns>
        public Boolean TM_ReadDeviceData(Byte cmd, Int32 addr, ref Byte[] bytes)
        {
            // False is returned both for a failed transfer and for any exception, which is logged.
            Boolean result = false;

            try
            {
                // Lazy connect on first use or after TM_RemoveDevice. The result of
                // TM_CreateDevice is not checked, so the read below runs even if no device was
                // found, and the retry path handles that.
                if (hSCSI.ToInt32() == 0)
                {
                    TM_CreateDevice();
                }

                // The read fills the caller's buffer; its length sets how many bytes are asked
                // for.
                result = SendHReadData(hSCSI, cmd, bytes, bytes.Length, addr);

                if (result == false)
                {
                    // One retry after reconnecting, with a one-second wait for the device to come
                    // back; a second failure is returned.
                    TM_CreateDevice();
                    System.Threading.Thread.Sleep(1000);
                    // The same buffer is reused, so bytes left over from the first attempt are
                    // overwritten only where the second read fills them.
                    result = SendHReadData(hSCSI, cmd, bytes, bytes.Length, addr);
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions such as a null bytes array end up here and give false.
                Utils.LogHelper.WriteLog(Utils.LogFile.Error, this.GetType().ToString() + " TM_ReadDeviceData => " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// 写终端设备的指定区域数据
        /// </summary>
        /// <param name="cmd">写入区域</param>
        /// <param name="addr">开始地址</param>
        /// <param name="bytes">写入数据</param>
        /// <returns>是否写入成功</returns>
        public Boolean TM_WriteDeviceData(Byte cmd, Int32 addr, Byte[] bytes)
        {
            // Same connect, send, reconnect-and-retry pattern as TM_ReadDeviceData, but for
            // writing.
            Boolean result = false;

            try
            {
                // Connects lazily when no handle is held; the connect result is not checked.
                if (hSCSI.ToInt32() == 0)
                {
                    TM_CreateDevice();
                }

                // The whole array is written; its length sets how many bytes go to the device
                // starting at addr.
                result = SendHWriteData(hSCSI, cmd, bytes, bytes.Length, addr);

                // One retry after reconnecting and waiting one second; the second result is
                // returned as is.
                if (result == false)
                {
                    TM_CreateDevice();
                    System.Threading.Thread.Sleep(1000);
                    result = SendHWriteData(hSCSI, cmd, bytes, bytes.Length, addr);
                }
            }
            catch (System.Exception ex)
            {
                // Any exception is logged and reported as a failed write.
                Utils.LogHelper.WriteLog(Utils.LogFile.Error, this.GetType().ToString() + " TM_WriteDeviceData => " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// 关闭USB连接与USB设备指针
        /// </summary>
        public void TM_RemoveDevice()
        {
            try
            {
                // Only a positive handle is closed; zero and negative values are just cleared
                // below.
                if (hSCSI.ToInt32() > 0)
                {
                    // The return value of CloseHandle is ignored; the handle is cleared afterwards
                    // either way.
                    CloseHandle(hSCSI);
                }
            }
            catch (System.Exception ex)
            {
                // A failure while closing is logged, and hSCSI is still reset on the next line.
                Utils.LogHelper.WriteLog(Utils.LogFile.Error, this.GetType().ToString() + " TM_RemoveDevice => " + ex.Message);
            }
            // The closed handle is never used or closed again; the next read or write reconnects.
            hSCSI = IntPtr.Zero;
        }

        /// <summary>
        /// 连接USB终端
        /// </summary>
        /// <returns></returns>
        public Boolean ConnectDevice()
        {
            // Same as TM_CreateDevice, so calling it while connected closes the old handle and
            // searches again.
            return TM_CreateDevice();
        }

        /// <summary>
        /// 获取设备终端信息
        /// </summary>
        public Boolean GetDeviceInfo()
        {
            // Reads two areas, the 6-byte version data and the 12-byte ID, and returns false if
            // either read fails or any parse throws.
            try
            {
                // 获取固件版本号
                byte[] bytes = new byte[6];
                // Two command/address pairs are tried, so both firmware layouts can answer the
                // identity read.
                if (TM_ReadDeviceData(0xEC, 0x04000000, ref bytes) == false)
                {
                    // TM_ReadDeviceData already retries once with a one-second wait, so this
                    // fallback runs only after two failed attempts at the first pair.
                    if (TM_ReadDeviceData(0xE8, 0x05000000, ref bytes) == false)
                    {
                        // No identity read worked; _Device keeps whatever DType it had before.
                        return false;
                    }
                }

                // 获取硬件历史和固件版本
                string sVersionHF = BytesUtil.ToHexString(BytesUtil.CloneRange(bytes, 0, 2));
                // Each 2-byte field becomes four hex characters. Example: bytes 04 0A give "040A".
                string sVersionHW = BytesUtil.ToHexString(BytesUtil.CloneRange(bytes, 2, 2));
                // Bytes 4 and 5 hold the firmware version as hex text, turned into a number below.
                string sVersionFM = BytesUtil.ToHexString(BytesUtil.CloneRange(bytes, 4, 2));

                // 如果是TDL06P记录仪，处理硬件版本号和固件版本号
                if (sVersionHF == "0A01" && sVersionHW == "040A")
                {
                    // Only this exact pair of version fields marks a TDL06. Every other value
                    // gives Unknown, which makes the config, save and report methods return null
                    // or false.
                    _Device.DType = DeviceType.TDL06;
                    // The first hex digit is dropped, leaving three digits. Example: "0109"
                    // becomes "109", so FirmwareVersion is 109.
                    sVersionFM = sVersionFM.Substring(1);
                }
                else
                {
                    // Unknown blocks GetDeviceConfig, SetDeviceConfig and GetReport, though the
                    // version and ID fields below are still filled.
                    _Device.DType = DeviceType.Unknown;
                }

                // Stored as hex text, not a number.
                _Device.Hardware = sVersionHW;
                // Convert.ToInt32 reads the hex text as decimal, so a digit A-F throws, and
                // GetDeviceInfo returns false.
                _Device.FirmwareVersion = Convert.ToInt32(sVersionFM);

                // 获取识别号
                bytes = new byte[12];
                // The ID area is read with the same two command/address pairs pattern as the
                // version.
                if (TM_ReadDeviceData(0xEC, 0x00002100, ref bytes) == false)
                {
                    if (TM_ReadDeviceData(0xE8, 0x01002100, ref bytes) == false)
                    {
                        // A failed ID read returns false, even though DType, Hardware and
                        // FirmwareVersion were already updated.
                        return false;
                    }
                }
                // All 12 bytes are used, so any trailing zero bytes stay in the ID.
                _Device.ID = Encoding.ASCII.GetString(bytes, 0, bytes.Length);

                // True only after both reads and the firmware parse succeed.
                return true;
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(Utils.LogFile.Error, this.GetType().ToString() + " GetDeviceInfo => " + ex.Message);
            }

            // Reached only through the exception path.
            return false;
        }

        /// <summary>
        /// 获取设备终端配置信息
        /// </summary>
        /// <returns></returns>
        public DeviceConfig GetDeviceConfig()
        {
            // Dispatches on the DType set by GetDeviceInfo. Only TDL06 has a decoder, so every
            // other type gives null.
            if (_Device == null)
            {
                return null;
            }

            // GetDeviceInfo did not recognise the device, so there is no known layout to decode.
            if (_Device.DType == DeviceType.Unknown)
            {
                return null;
            }

            // The TDL06 decoder also sets the cached _DeviceConfig that GetReport needs.
            if (_Device.DType == DeviceType.TDL06)
            {
                return GetDeviceConfig_TDL06();
            }

            // Any other DType value has no decoder and gives null.
            return null;
        }

        /// <summary>
        /// 设置设备终端配置信息
        /// </summary>
        /// <param name="config">配置信息</param>
        /// <returns></returns>
        public Boolean SetDeviceConfig(DeviceConfig config)
        {
            // Mirrors GetDeviceConfig: only a TDL06 can be written, and everything else returns
            // false without touching the device.
            if (_Device == null)
            {
                return false;
            }

            if (_Device.DType == DeviceType.Unknown)
            {
                return false;
            }

            if (_Device.DType == DeviceType.TDL06)
            {
                // The result includes the read-back check, so true means the device now holds the
                // given settings.
                return SetDeviceConfig_TDL06(config);
            }

            // DType values other than Unknown and TDL06 cannot be saved.
            return false;
        }

        /// <summary>
        /// 获取TDL06设备终端配置信息
        /// </summary>
        /// <returns></returns>
        public DeviceConfig GetDeviceConfig_TDL06()
        {
            // Repeats the type checks because this method is public and can be called without
            // going through GetDeviceConfig.
            if (_Device == null)
            {
                return null;
            }

            if (_Device.DType != DeviceType.TDL06)
            {
                return null;
            }

            // Any exception in decoding, such as a failed numeric conversion, is logged and gives
            // null; _DeviceConfig then keeps its previous value.
            try
            {
                // The buffer size sets the read length, and byte offsets below are positions in
                // this block.
                byte[] bytes = new byte[304];
                // The 304-byte area at 0x00018000 holds all settings; SetDeviceConfig_TDL06
                // rewrites the same block.
                if (TM_ReadDeviceData(0xEC, 0x00018000, ref bytes) == false)
                {
                    // A failed read leaves the cached _DeviceConfig unchanged.
                    return null;
                }
                // The config is built from the current _Device, so the identity must be read
                // first.
                DeviceConfig config = new DeviceConfig(_Device);

                // 温度单位
                if (bytes[3] == 1)
                {
                    // Only byte value 1 sets the unit; any other byte leaves the value the new
                    // DeviceConfig starts with.
                    config.TemperatureUnit = 1;
                }

                // 0:非时间启动,1:时间启动
                if (bytes[4] == 0)
                {
                    // -1 means no timed start; 0 is replaced below by the stored start time when
                    // bytes[4] is 1.
                    config.StartTime = -1;
                }
                else
                {
                    // Placeholder for timed start; the stored date below replaces it if it parses.
                    config.StartTime = 0;
                }

                // 是否使能按键停止
                config.IsButtonStop = false;
                // Only 1 enables button stop; any other byte reads as disabled.
                if (bytes[5] == 1)
                {
                    // The write side stores 1 for true and 0 for false.
                    config.IsButtonStop = true;
                }

                // 无复始录;0:重复录
                config.RepeateStart = 0;
                // Any non-zero byte leaves RepeateStart at 0.
                if (bytes[6] == 0)
                {
                    // Byte 6 is inverted: 0 on the device means RepeateStart 1.
                    config.RepeateStart = 1;
                }

                // 记录间隔 单位(s秒)
                config.Interval = Convert.ToInt32(BitConverter.ToUInt32(BytesUtil.CloneRange(bytes, 8, 4), 0));

                // 延时启动时间 单位(s秒)
                config.DelayTime = BitConverter.ToUInt16(BytesUtil.CloneRange(bytes, 12, 2), 0) * 60;

                // 记录开始时间
                try
                {
                    // Only a timed start has a stored start date; otherwise StartTime stays -1.
                    if (bytes[4] == 1)
                    {
                        // A year byte of 0 is shown as 2018; otherwise it is the count of years
                        // since 1980.
                        string sYear = bytes[14] == 0 ? "2018" : Convert.ToString(bytes[14] + 1980);
                        // Padding to two digits is undone when each part is converted back to an
                        // integer below, so it does not change the parsed date.
                        string sMonth = Convert.ToString(bytes[15]).PadLeft(2, '0');
                        string sDay = Convert.ToString(bytes[16]).PadLeft(2, '0');
                        string sHour = Convert.ToString(bytes[17]).PadLeft(2, '0');
                        string sMinute = Convert.ToString(bytes[18]).PadLeft(2, '0');
                        string sSecond = Convert.ToString(bytes[19]).PadLeft(2, '0');
                        // An impossible date, such as month 0, throws. That exception is
                        // swallowed, so StartTime stays 0 and decoding continues.
                        config.StartTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(Convert.ToInt32(sYear) + "/" + Convert.ToInt32(sMonth) + "/" + Convert.ToInt32(sDay) + " " + Convert.ToInt32(sHour) + ":" + Convert.ToInt32(sMinute) + ":" + Convert.ToInt32(sSecond)));
                    }
                }
                catch (Exception ex)
                {
                }

                // 时区小时
                var nHour = 0;
                // Hours are one signed byte; 0 is UTC.
                if (bytes[20] == 0)
                {
                    nHour = 0;
                }
                else if (bytes[20] >= 0xF4)
                {
                    // Negative zones are stored as 256 + hour. Example: 0xF8 gives -8. Values 13
                    // to 0xF3 fall through as 0.
                    nHour = (256 - bytes[20]) * -1;
                }
                else if (bytes[20] <= 12)
                {
                    // Values 1 to 12 are positive zones taken as is.
                    nHour = bytes[20];
                }
                // Timezone index 0 holds hours and index 1 holds minutes; GetReport uses both to
                // convert device times to UTC.
                config.Timezone[0] = nHour;

                // 时区分钟
                int nMinute = bytes[21];
                // A byte cannot be negative, so only values above 60 are reset to 0.
                if (nMinute < 0 || nMinute > 60)
                {
                    nMinute = 0;
                }
                config.Timezone[1] = nMinute;

                // 夏令时
                config.DST = bytes[22] == 1 ? 1 : 0;

                // 0:24小时制 1:12小时制(上午) 2:12小时制(下午)
                config.TimeFormat = 0;
                // 0x1A maps to the DMY_M format value, 0x01 to 2, and every other byte to 0. The
                // write side uses the same mapping.
                if (bytes[23] == 0x1A)
                {
                    // The enum value is used both here and in the write side comparison.
                    config.TimeFormat = (int)TimeFormatType.DMY_M;
                }
                else if (bytes[23] == 0x01)
                {
                    // Format value 2 is stored on the device as 0x01.
                    config.TimeFormat = 2;
                }

                // 设备时间
                try
                {
                    // The device clock year counts from 1980 with no special case for 0. Example:
                    // byte 45 gives 2025.
                    string sYear = Convert.ToString(bytes[24] + 1980);
                    string sMonth = Convert.ToString(bytes[25]);
                    string sDay = Convert.ToString(bytes[26]);
                    string sHour = Convert.ToString(bytes[27]);
                    string sMinute = Convert.ToString(bytes[28]);
                    string sSecond = Convert.ToString(bytes[29]);
                    // The string is parsed by Convert.ToDateTime; if it cannot be parsed, the
                    // exception is swallowed and DeviceDateTime keeps its initial value.
                    config.DeviceDateTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(sYear + "/" + sMonth + "/" + sDay + " " + sHour + ":" + sMinute + ":" + sSecond));
                }
                catch (Exception ex)
                {
                }

                // 温度校正值
                Int16 nTemperatureCalibration = Convert.ToInt16(BitConverter.ToString(bytes, 31, 1).PadLeft(2, '0') + BitConverter.ToString(bytes, 30, 1).PadLeft(2, '0'), 16);
                // The previous statement reads byte 31 then byte 30 as hex text in base 16, which
                // gives a signed little-endian value in tenths. Example: bytes 0xFB 0xFF make
                // "FFFB", that is -5, and dividing gives -0.5.
                config.TemperatureCalibration = nTemperatureCalibration / 10.0;

                // 按键LCD显示时间
                config.LCD = bytes[34];

                // PDF多语言(0x1A:日文 0x3E:中文 其他:英文)
                if (bytes[35] == 0x1A)
                {
                    // The language code also chooses the text encoding for the report note below.
                    config.PDFLanguage = "ja";
                }
                else if (bytes[35] == 0x3E)
                {
                    config.PDFLanguage = "zh-CN";
                }
                else
                {
                    // Every byte other than 0x1A and 0x3E falls back to English and ASCII.
                    config.PDFLanguage = "en-US";
                }

                // PDF曲线图纵坐标刻度方式(0:温度 1:平均温度)
                config.ChartSet = (int)ChartSetType.HighChart;
                // Defaults to the HighChart value; only 0x1A switches to 1.
                if (bytes[36] == 0x1A)
                {
                    config.ChartSet = 1;
                }

                // PDF曲线图坐标显示最大最小值曲线(0:显示最大最小值 1:不显示)
                config.PdfTempStop = 0;
                // Only 1 turns the flag on; other bytes read as 0.
                if (bytes[39] == 1)
                {
                    config.PdfTempStop = 1;
                }

                // 温度报警信息
                int address = 64;
                // First alarm entry at offset 64, laid out as described in the comment on the low
                // limit below.
                var temperatureAlarm = new AlarmSetting();
                // 0x1A means enabled and any other byte means disabled, for both enable flags and
                // both type flags.
                temperatureAlarm.L_Enable = bytes[address] == 0x1A;
                temperatureAlarm.L_AlarmType = bytes[address + 1] == 0x1A ? 1 : 0;
                // Each alarm entry is 16 bytes: low enable, type, signed tenths and a 32-bit
                // delay, then the same for high at +8. Example: 0x38 0xFF gives 65336 - 65536 =
                // -200, which is -20.0.
                var lowLimit = (double)bytes[address + 3] * 256 + bytes[address + 2];
                if (lowLimit > 32767)
                {
                    lowLimit = (lowLimit - 65536) / 10.0;
                }
                else
                {
                    lowLimit = lowLimit / 10.0;
                }
                // Stored in degrees with one decimal, after the tenths division above.
                temperatureAlarm.L = lowLimit;
                // The low delay is four little-endian bytes at +4 to +7.
                temperatureAlarm.L_DelayTime = BitConverter.ToUInt32(BytesUtil.CloneRange(bytes, address + 4, 4), 0);
                temperatureAlarm.H_Enable = bytes[address + 8] == 0x1A;
                temperatureAlarm.H_AlarmType = bytes[address + 9] == 0x1A ? 1 : 0;
                // The high half uses the same decoding as the low limit, at +10 and +11.
                var highLimit = (double)bytes[address + 11] * 256 + bytes[address + 10];
                if (highLimit > 32767)
                {
                    highLimit = (highLimit - 65536) / 10.0;
                }
                else
                {
                    highLimit = highLimit / 10.0;
                }
                temperatureAlarm.H = highLimit;
                // The high delay is four little-endian bytes at +12 to +15.
                temperatureAlarm.H_DelayTime = BitConverter.ToUInt32(BytesUtil.CloneRange(bytes, address + 12, 4), 0);

                // 温度报警信息2
                address = 80;
                // The second alarm entry at offset 80 has the same 16-byte layout as the first.
                var temperatureAlarm2 = new AlarmSetting();
                temperatureAlarm2.L_Enable = bytes[address] == 0x1A;
                temperatureAlarm2.L_AlarmType = bytes[address + 1] == 0x1A ? 1 : 0;
                var lowLimit2 = (double)bytes[address + 3] * 256 + bytes[address + 2];
                if (lowLimit2 > 32767)
                {
                    lowLimit2 = (lowLimit2 - 65536) / 10.0;
                }
                else
                {
                    lowLimit2 = lowLimit2 / 10.0;
                }
                temperatureAlarm2.L = lowLimit2;
                temperatureAlarm2.L_DelayTime = BitConverter.ToUInt32(BytesUtil.CloneRange(bytes, address + 4, 4), 0);
                temperatureAlarm2.H_Enable = bytes[address + 8] == 0x1A;
                temperatureAlarm2.H_AlarmType = bytes[address + 9] == 0x1A ? 1 : 0;
                var highLimit2 = (double)bytes[address + 11] * 256 + bytes[address + 10];
                if (highLimit2 > 32767)
                {
                    highLimit2 = (highLimit2 - 65536) / 10.0;
                }
                else
                {
                    highLimit2 = highLimit2 / 10.0;
                }
                temperatureAlarm2.H = highLimit2;
                temperatureAlarm2.H_DelayTime = BitConverter.ToUInt32(BytesUtil.CloneRange(bytes, address + 12, 4), 0);

                // The list always holds exactly two entries, in device order, which
                // SetDeviceConfig_TDL06 relies on when it compares them by index.
                config.TemperatureAlarmList = new List<AlarmSetting>();
                config.TemperatureAlarmList.Add(temperatureAlarm);
                config.TemperatureAlarmList.Add(temperatureAlarm2);

                // 报告注释
                string sDescription = BytesUtil.ToHexString(BytesUtil.CloneRange(bytes, 128, 128 - 8)).TrimEnd(new char[] { '0' });
                // Trimming '0' characters from the hex text removes trailing zero bytes but can
                // also remove the low nibble of the last real byte. An odd length is padded back
                // with "0". Example: bytes 41 50 00 give "415000", which trims to "415" and pads
                // to "4150".
                if (sDescription.Length % 2 != 0)
                {
                    sDescription = sDescription + "0";
                }
                // The note encoding follows the PDF language, and the write side uses the same
                // choice, so changing one means changing both.
                if (config.PDFLanguage == "zh-CN")
                {
                    // Chinese notes use the system default code page, so the result depends on the
                    // machine's settings.
                    config.Description = Encoding.Default.GetString(BytesUtil.FromHexString(sDescription));
                }
                else if (config.PDFLanguage == "ja")
                {
                    // Japanese notes are decoded as Shift JIS.
                    config.Description = Encoding.GetEncoding("shift_jis").GetString(BytesUtil.FromHexString(sDescription));
                }
                else
                {
                    // Other languages are decoded as ASCII, where bytes above 0x7F do not map to
                    // their original characters.
                    config.Description = Encoding.ASCII.GetString(BytesUtil.FromHexString(sDescription));
                }

                // 加速度测量信息
                int accelerationAddress = 256;
                // Offset 256 starts the acceleration settings: a 16-bit little-endian sampling
                // rate, then the mode and alarm flags.
                config.AccelerationSamplingRate = BitConverter.ToUInt16(BytesUtil.CloneRange(bytes, accelerationAddress, 2), 0);
                // Only 0x1A selects Trigger; every other byte means Interval.
                config.AccelerationMode = bytes[accelerationAddress + 2] == 0x1A ? AccelerationMode.Trigger : AccelerationMode.Interval;
                config.IsOpenAccelerationAlarm = bytes[accelerationAddress + 3] == 0x1A;
                // The device stores hundredths; integer division drops the fraction. Example: 350
                // gives 3.
                config.HighAcceleration = BitConverter.ToUInt16(BytesUtil.CloneRange(bytes, accelerationAddress + 4, 2), 0) / 100;

                // A copy is kept, so the caller changing the returned object does not change the
                // cached config.
                this._DeviceConfig = (DeviceConfig)config.Clone();

                // The caller receives the same instance stored in _DeviceConfig, which GetReport
                // clones for each report.
                return this._DeviceConfig;
            }
            catch (Exception ex)
            {
                // After a logged failure the previous cached config is kept.
                Utils.LogHelper.WriteLog(Utils.LogFile.Error, this.GetType().ToString() + " GetDeviceConfig_TDL06 => " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// 保存TDL06设备终端配置信息
        /// </summary>
        /// <param name="config">配置信息</param>
        public Boolean SetDeviceConfig_TDL06(DeviceConfig config)
        {
            // The checks match GetDeviceConfig_TDL06, so that method's re-read below sees the same
            // device type.
            if (_Device == null)
            {
                return false;
            }

            if (_Device.DType != DeviceType.TDL06)
            {
                return false;
            }

            // Every conversion below that can throw, such as a negative interval or a value too
            // large, is logged and gives false.
            try
            {
                // 获取记录仪参数信息
                byte[] bytes = new byte[304];
                // The current block is read first so the bytes this method never sets keep their
                // device values.
                if (TM_ReadDeviceData(0xEC, 0x00018000, ref bytes) == false)
                {
                    // Without a successful read nothing is written.
                    return false;
                }

                // 同步记录仪特征
                bytes[0] = 0x5A;
                bytes[1] = 0xA5;
                bytes[2] = 0x01;

                // 温度单位
                bytes[3] = 0x00;
                // Only unit 1 is stored as 1; every other unit is stored as 0.
                if (config.TemperatureUnit == 1)
                {
                    bytes[3] = 0x01;
                }

                // 启动方式
                bytes[4] = 0x00;
                // Only a positive StartTime selects timed start, so both 0 and -1 mean no timed
                // start.
                if (config.StartTime > 0)
                {
                    // A timed start also needs the start date fields filled further below.
                    bytes[4] = 0x01;
                }

                // 是否使能按键停止
                bytes[5] = 0x00;
                // Only true sets the flag; false stores 0.
                if (config.IsButtonStop)
                {
                    bytes[5] = 0x01;
                }

                // 无复始录;0:重复录
                bytes[6] = 0x01;
                // Inverse of the read side: RepeateStart 1 is stored as 0 and any other value as
                // 1.
                if (config.RepeateStart == 1)
                {
                    bytes[6] = 0x00;
                }

                // 记录间隔
                byte[] intervalBytes = BitConverter.GetBytes(Convert.ToUInt32(config.Interval));
                // Interval is stored as a 32-bit little-endian value; Convert.ToUInt32 throws on a
                // negative interval.
                bytes[8] = intervalBytes[0];
                bytes[9] = intervalBytes[1];
                bytes[10] = intervalBytes[2];
                bytes[11] = intervalBytes[3];

                // 延时启动时间
                UInt16 delayTime = Convert.ToUInt16(config.DelayTime / 60);
                // DelayTime in seconds is integer-divided into minutes. Example: 150 becomes 2 and
                // reads back as 120, so only whole minutes pass the DelayTime comparison at the
                // end.
                bytes[12] = (byte)(delayTime);
                bytes[13] = (byte)(delayTime >> 8);

                // 记录开始时间
                bytes[14] = 0x00;
                bytes[15] = 0x00;
                bytes[16] = 0x00;
                bytes[17] = 0x00;
                bytes[18] = 0x00;
                bytes[19] = 0x00;
                if (config.StartTime > 0)
                {
                    DateTime dt = DateTimeUtil.GetDateTime(config.StartTime);
                    // The year is stored as years since 1980. Example: 2025 is stored as 45.
                    bytes[14] = (byte)(dt.Year - 1980);
                    bytes[15] = (byte)(dt.Month);
                    bytes[16] = (byte)(dt.Day);
                    bytes[17] = (byte)(dt.Hour);
                    bytes[18] = (byte)(dt.Minute);
                    bytes[19] = (byte)(dt.Second);
                }

                // 时区小时
                var nHour = config.Timezone[0];
                // Positive hours go in as is. Negative ones wrap as 256 plus the hour, which is
                // the form the read side decodes. Example: -8 is stored as 248, that is 0xF8.
                if (nHour > 0)
                {
                    bytes[20] = (byte)(nHour);
                }
                else
                {
                    // 0 also lands here as 256 + 0, which the byte cast turns into 0.
                    bytes[20] = (byte)(256 + nHour);
                }

                // 时区分钟
                bytes[21] = (byte)(config.Timezone[1]);

                // 夏令时
                bytes[22] = 0x00;
                // Only DST 1 is stored as 1.
                if (config.DST == 1)
                {
                    bytes[22] = 0x01;
                }

                // 0:24小时制 1:12小时制(上午) 2:12小时制(下午)
                bytes[23] = 0x00;
                // Reverse of the read mapping: DMY_M is stored as 0x1A, value 2 as 0x01, and
                // anything else as 0.
                if (config.TimeFormat == (int)TimeFormatType.DMY_M)
                {
                    bytes[23] = 0x1A;
                }
                else if (config.TimeFormat == 2)
                {
                    bytes[23] = 0x01;
                }

                // 设备时间
                bytes[24] = 0x00;
                bytes[25] = 0x00;
                bytes[26] = 0x00;
                bytes[27] = 0x00;
                bytes[28] = 0x00;
                bytes[29] = 0x00;
                if (config.DeviceDateTime > 0)
                {
                    // GetDateTime turns the timestamp back into fields, stored as years since
                    // 1980, month, day, hour, minute and second.
                    DateTime dt = DateTimeUtil.GetDateTime(config.DeviceDateTime);
                    bytes[24] = (byte)(dt.Year - 1980);
                    bytes[25] = (byte)(dt.Month);
                    bytes[26] = (byte)(dt.Day);
                    bytes[27] = (byte)(dt.Hour);
                    bytes[28] = (byte)(dt.Minute);
                    bytes[29] = (byte)(dt.Second);
                }

                // 温度校正值
                Int16 nTemperatureCalibration = Convert.ToInt16(Convert.ToInt32(config.TemperatureCalibration * 10));
                // Tenths are stored little-endian. Example: -0.5 becomes -5, written as 0xFB then
                // 0xFF, which the read side decodes back to -0.5.
                bytes[30] = (byte)(nTemperatureCalibration);
                bytes[31] = (byte)(nTemperatureCalibration >> 8);

                // 按键LCD显示时间
                if (config.LCD > -1)
                {
                    // A negative LCD value leaves the byte read from the device unchanged.
                    bytes[34] = (byte)config.LCD;
                }

                // PDF多语言
                bytes[35] = 0x00;
                // Language codes mirror the read side. Any language other than zh-CN and ja is
                // stored as 0 and reads back as en-US.
                if (config.PDFLanguage == "zh-CN")
                {
                    bytes[35] = 0x3E;
                }
                else if (config.PDFLanguage == "ja")
                {
                    bytes[35] = 0x1A;
                }

                // PDF曲线图纵坐标刻度方式(0:温度 1:平均温度)
                bytes[36] = 0x00;
                // Acceleration mode 1 also forces byte 36 on, whatever ChartSet is.
                if (config.AccelerationMode == AccelerationMode.Trigger)
                {
                    bytes[36] = 0x1A;
                }
                else if (config.ChartSet == 1)
                {
                    bytes[36] = 0x1A;
                }

                // PDF曲线图坐标显示最大最小值曲线(0:显示最大最小值 1:不显示)
                bytes[39] = 0x00;
                // Only 1 is stored as 1.
                if (config.PdfTempStop == 1)
                {
                    bytes[39] = 0x01;
                }

                // 温度报警信息
                int alarmAddress = 64;
                // Only the first 6 bytes of each half are cleared; the top two delay bytes keep
                // the old value unless an enabled alarm rewrites them.
                for (int i = 0; i < 6; i++)
                {
                    // The first 6 bytes of each alarm half are cleared, so alarms that are
                    // disabled or absent read back as off with a zero limit.
                    bytes[alarmAddress + i] = 0x00;
                }
                for (int i = 0; i < 6; i++)
                {
                    bytes[alarmAddress + 8 + i] = 0x00;
                }

                // 温度报警信息2
                int alarmAddress2 = 80;
                // The second alarm entry is cleared the same way at offset 80.
                for (int i = 0; i < 6; i++)
                {
                    bytes[alarmAddress2 + i] = 0x00;
                }
                for (int i = 0; i < 6; i++)
                {
                    bytes[alarmAddress2 + 8 + i] = 0x00;
                }

                // With a null or empty list both alarm entries stay cleared.
                if (config.TemperatureAlarmList != null)
                {
                    if (config.TemperatureAlarmList.Count > 0)
                    {
                        // Entry 0 goes to offset 64 and entry 1 to offset 80, matching the order
                        // the read side builds.
                        var temperatureAlarmLowUpLimit = config.TemperatureAlarmList[0];
                        if (temperatureAlarmLowUpLimit.L_Enable)
                        {
                            // An enabled low limit writes its flag, type, limit and full 4-byte
                            // delay.
                            bytes[alarmAddress + 0] = 0x1A;
                            bytes[alarmAddress + 1] = temperatureAlarmLowUpLimit.L_AlarmType == 1 ? (byte)0x1A : (byte)0x00;
                            // The limit is stored in signed tenths. Example: -20.0 gives -200,
                            // written as 0x38 then 0xFF, which matches the read side's example.
                            Int16 lowTenths = Convert.ToInt16(temperatureAlarmLowUpLimit.L * 10);
                            bytes[alarmAddress + 2] = (byte)(lowTenths);
                            bytes[alarmAddress + 3] = (byte)(lowTenths >> 8);
                            // The delay is cast to Int32 and split into four little-endian bytes.
                            Int32 delayTime_L = (Int32)temperatureAlarmLowUpLimit.L_DelayTime;
                            bytes[alarmAddress + 4] = (byte)(delayTime_L);
                            bytes[alarmAddress + 5] = (byte)(delayTime_L >> 8);
                            bytes[alarmAddress + 6] = (byte)(delayTime_L >> 16);
                            bytes[alarmAddress + 7] = (byte)(delayTime_L >> 24);
                        }
                        if (temperatureAlarmLowUpLimit.H_Enable)
                        {
                            // The high half uses the same encoding eight bytes further on.
                            bytes[alarmAddress + 8] = 0x1A;
                            bytes[alarmAddress + 9] = temperatureAlarmLowUpLimit.H_AlarmType == 1 ? (byte)0x1A : (byte)0x00;
                            Int16 highTenths = Convert.ToInt16(temperatureAlarmLowUpLimit.H * 10);
                            bytes[alarmAddress + 10] = (byte)(highTenths);
                            bytes[alarmAddress + 11] = (byte)(highTenths >> 8);
                            Int32 delayTime_H = (Int32)temperatureAlarmLowUpLimit.H_DelayTime;
                            bytes[alarmAddress + 12] = (byte)(delayTime_H);
                            bytes[alarmAddress + 13] = (byte)(delayTime_H >> 8);
                            bytes[alarmAddress + 14] = (byte)(delayTime_H >> 16);
                            bytes[alarmAddress + 15] = (byte)(delayTime_H >> 24);
                        }
                    }
                    if (config.TemperatureAlarmList.Count > 1)
                    {
                        // The second entry is encoded exactly like the first, at offset 80.
                        var temperatureAlarmLowUpLimit = config.TemperatureAlarmList[1];
                        if (temperatureAlarmLowUpLimit.L_Enable)
                        {
                            bytes[alarmAddress2 + 0] = 0x1A;
                            bytes[alarmAddress2 + 1] = temperatureAlarmLowUpLimit.L_AlarmType == 1 ? (byte)0x1A : (byte)0x00;
                            Int16 lowTenths = Convert.ToInt16(temperatureAlarmLowUpLimit.L * 10);
                            bytes[alarmAddress2 + 2] = (byte)(lowTenths);
                            bytes[alarmAddress2 + 3] = (byte)(lowTenths >> 8);
                            Int32 delayTime_L = (Int32)temperatureAlarmLowUpLimit.L_DelayTime;
                            bytes[alarmAddress2 + 4] = (byte)(delayTime_L);
                            bytes[alarmAddress2 + 5] = (byte)(delayTime_L >> 8);
                            bytes[alarmAddress2 + 6] = (byte)(delayTime_L >> 16);
                            bytes[alarmAddress2 + 7] = (byte)(delayTime_L >> 24);
                        }
                        if (temperatureAlarmLowUpLimit.H_Enable)
                        {
                            bytes[alarmAddress2 + 8] = 0x1A;
                            bytes[alarmAddress2 + 9] = temperatureAlarmLowUpLimit.H_AlarmType == 1 ? (byte)0x1A : (byte)0x00;
                            Int16 highTenths = Convert.ToInt16(temperatureAlarmLowUpLimit.H * 10);
                            bytes[alarmAddress2 + 10] = (byte)(highTenths);
                            bytes[alarmAddress2 + 11] = (byte)(highTenths >> 8);
                            Int32 delayTime_H = (Int32)temperatureAlarmLowUpLimit.H_DelayTime;
                            bytes[alarmAddress2 + 12] = (byte)(delayTime_H);
                            bytes[alarmAddress2 + 13] = (byte)(delayTime_H >> 8);
                            bytes[alarmAddress2 + 14] = (byte)(delayTime_H >> 16);
                            bytes[alarmAddress2 + 15] = (byte)(delayTime_H >> 24);
                        }
                    }
                }
                // These two areas are zeroed the same way on every write.
                var reservedAddress = 256 + 16;
                // The area starts at 272, just after the 6 acceleration bytes at 256.
                for (int i = 0; i < 6; i++)
                {
                    bytes[reservedAddress + i] = 0x00;
                }
                for (int i = 0; i < 6; i++)
                {
                    bytes[reservedAddress + 8 + i] = 0x00;
                }

                // 冗余内存
                int redundantAddress = 288;
                // Offset 288 gets the same two 6-byte clears.
                for (int i = 0; i < 6; i++)
                {
                    bytes[redundantAddress + i] = 0x00;
                }
                for (int i = 0; i < 6; i++)
                {
                    bytes[redundantAddress + 8 + i] = 0x00;
                }

                // 报告注释
                byte[] descriptionByte = null;
                // The encoding is chosen by the same language test as the read side. Characters
                // the encoding cannot represent change in the round trip and fail the final
                // comparison.
                if (config.PDFLanguage == "zh-CN")
                {
                    descriptionByte = Encoding.Default.GetBytes(config.Description);
                }
                else if (config.PDFLanguage == "ja")
                {
                    descriptionByte = Encoding.GetEncoding("shift_jis").GetBytes(config.Description);
                }
                else
                {
                    descriptionByte = Encoding.ASCII.GetBytes(config.Description);
                }
                // The note is padded with zeros to its 120 bytes; a longer note is cut at 120.
                if (descriptionByte != null)
                {
                    // Bytes 128 to 247 hold the note, which is the same 120-byte range the read
                    // side takes.
                    for (int i = 0; i < 120; i++)
                    {
                        if (i < descriptionByte.Length)
                        {
                            bytes[128 + i] = descriptionByte[i];
                        }
                        else
                        {
                            bytes[128 + i] = 0x00;
                        }
                    }
                }

                // 加速度测量信息
                int accelerationAddress = 256;
                // Convert.ToUInt16 throws on a rate above 65535 or below 0, which ends the save
                // with false.
                UInt16 samplingRate = Convert.ToUInt16(config.AccelerationSamplingRate);
                bytes[accelerationAddress] = (byte)(samplingRate);
                bytes[accelerationAddress + 1] = (byte)(samplingRate >> 8);
                bytes[accelerationAddress + 2] = 0x00;
                // Trigger mode is 0x1A and Interval is 0.
                if (config.AccelerationMode == AccelerationMode.Trigger)
                {
                    bytes[accelerationAddress + 2] = 0x1A;
                }
                bytes[accelerationAddress + 3] = 0x00;
                // The alarm flag is 0x1A when on and 0 when off.
                if (config.IsOpenAccelerationAlarm)
                {
                    bytes[accelerationAddress + 3] = 0x1A;
                }
                // The device stores hundredths; a value above 655 throws.
                UInt16 highAcceleration = Convert.ToUInt16(config.HighAcceleration * 100);
                // The level is written little-endian in hundredths, so 3 becomes 300. The read
                // side divides by 100 with integer division.
                bytes[accelerationAddress + 4] = (byte)(highAcceleration);
                bytes[accelerationAddress + 5] = (byte)(highAcceleration >> 8);

                // 保存到记录仪内存中
                if (TM_WriteDeviceData(0xCE, 0x00018000, bytes) == false)
                {
                    // A failed write skips the verification, and the cached config is not
                    // refreshed.
                    return false;
                }

                // 获取记录仪参数信息并验证是否设置成功
                var deviceConfig = GetDeviceConfig();
                // The previous statement re-reads the device through GetDeviceConfig, which also
                // replaces _DeviceConfig with what the device now holds. Each check below returns
                // false on the first difference.
                if (deviceConfig.TemperatureUnit != config.TemperatureUnit)
                {
                    return false;
                }

                // 验证温度报警设置
                if (deviceConfig.TemperatureAlarmList != null)
                {
                    // Alarms are compared only where both the device and the given config have an
                    // entry at that index, using AlarmSetting.IsSame.
                    if (deviceConfig.TemperatureAlarmList.Count > 0)
                    {
                        var deviceTemperatureAlarm = deviceConfig.TemperatureAlarmList[0];
                        if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 0)
                        {
                            if (deviceTemperatureAlarm.IsSame(config.TemperatureAlarmList[0]) == false)
                            {
                                return false;
                            }
                        }

                    }
                    // The second alarm entry is checked the same way when both lists have at least
                    // two entries.
                    if (deviceConfig.TemperatureAlarmList.Count > 1)
                    {
                        var deviceTemperatureAlarm2 = deviceConfig.TemperatureAlarmList[1];
                        if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 1)
                        {
                            if (deviceTemperatureAlarm2.IsSame(config.TemperatureAlarmList[1]) == false)
                            {
                                return false;
                            }
                        }
                    }
                }

                // 验证记录间隔、延时启动时间、时区、是否使能按键停止、设备时间、设备时间格式、温度校正、记录开始时间、按键LCD显示、加速度采样率、加速度模式、加速度报警值、报告注释 其中一个失败就退回false
                if (deviceConfig.Interval != config.Interval)
                {
                    // Interval is compared exactly after its 32-bit round trip.
                    return false;
                }
                if (deviceConfig.DelayTime != config.DelayTime)
                {
                    return false;
                }
                // Both hours and minutes must match. Minutes above 60 are read back as 0 and fail
                // this check.
                if (deviceConfig.Timezone[0] != config.Timezone[0] || deviceConfig.Timezone[1] != config.Timezone[1])
                {
                    return false;
                }
                if (deviceConfig.IsButtonStop != config.IsButtonStop)
                {
                    return false;
                }
                // Device clock values may differ by up to 5000 ms, since the clock runs on between
                // the write and the read-back.
                if (Math.Abs(deviceConfig.DeviceDateTime - config.DeviceDateTime) > 5000)
                {
                    return false;
                }
                if (deviceConfig.TimeFormat != config.TimeFormat)
                {
                    return false;
                }
                // This is an exact double comparison. Values with more than one decimal place are
                // rounded to tenths on write and do not match.
                if (deviceConfig.TemperatureCalibration != config.TemperatureCalibration)
                {
                    return false;
                }
                // The start time read back is rebuilt from whole-second date fields, so it must
                // match the given value exactly.
                if (deviceConfig.StartTime != config.StartTime)
                {
                    return false;
                }
                // With LCD set to -1 the device byte was left unchanged, so the read-back value is
                // compared against -1.
                if (deviceConfig.LCD != config.LCD)
                {
                    return false;
                }
                // The sampling rate must survive the 16-bit round trip.
                if (deviceConfig.AccelerationSamplingRate != config.AccelerationSamplingRate)
                {
                    return false;
                }
                if (deviceConfig.AccelerationMode != config.AccelerationMode)
                {
                    return false;
                }
                // The alarm level is checked only when the read-back shows the alarm on.
                if (deviceConfig.IsOpenAccelerationAlarm && deviceConfig.HighAcceleration != config.HighAcceleration)
                {
                    return false;
                }

                // The note is compared after the round trip through its encoding, so characters
                // that the encoding cannot hold make the save fail.
                if (deviceConfig.Description != config.Description)
                {
                    return false;
                }

                // True only after the write and every comparison above succeed.
                return true;
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(Utils.LogFile.Error, this.GetType().ToString() + " SetDeviceConfig_TDL06 => " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// 获取终端温度简报
        /// </summary>
        /// <returns></returns>
        public Report GetReport()
        {
            // These checks require GetDeviceInfo to have run and recognised the device.
            if (_Device == null)
            {
                return null;
            }

            if (_Device.DType == DeviceType.Unknown)
            {
                return null;
            }

            // _DeviceConfig is set only by a successful GetDeviceConfig_TDL06, so the
            // configuration must be read before a report.
            if (_DeviceConfig == null)
            {
                return null;
            }

            // These are cleared first so a failed read never leaves the previous report's
            // addresses and count behind.
            DATA_Count = 0;
            DATA_BeginTime = 0;
            DATA_Address_M = null;
            DATA_Address_T = null;
            DATA_Address_V = null;
            DATA_Address_Offset = null;
            try
            {
                // The report gets its own copy of the config, so report code can change it without
                // touching the cache.
                var report = new Report((DeviceConfig)_DeviceConfig.Clone());

                // 获取记录信息，主要包括记录数量、开始记录时间、数据地址
                byte[] bytes = null;
                // Only a TDL06 has a known info-block location. For other types bytes stays null
                // and the method returns null.
                if (_Device.DType == DeviceType.TDL06)
                {
                    bytes = new byte[64];
                    if (TM_ReadDeviceData(0xEC, 0x05000000, ref bytes) == false)
                    {
                        return null;
                    }
                }

                if (bytes == null)
                {
                    return null;
                }
                // Every data block read starts with the bytes 0x54 0x55, and byte 5 tells its
                // kind.
                if (bytes[0] != 0x54 || bytes[1] != 0x55)
                {
                    return null;
                }
                // Only these two values of byte 5 are accepted, and byte 4 must be 0x26. Any other
                // header returns null before parsing.
                if (bytes[5] != 0x26 && bytes[5] != 0x31)
                {
                    return null;
                }
                if (bytes[4] != 0x26)
                {
                    return null;
                }
                // The first section's length field sits at offset 6.
                var start = 6;
                // The info block is a chain of length-prefixed sections: each starts with a
                // little-endian 16-bit length, and the next section begins at its start plus 2
                // plus that length. Example: blockSize 16 at offset 6 puts the next length field
                // at 6 + 2 + 16 = 24.
                var blockSize = bytes[start + 1] * 256 + bytes[start];
                if (blockSize > 0)
                {
                    // The first section holds start mode at +2, stop mode at +3, and the record
                    // count as little-endian at +4 and +5.
                    report.StartMode = bytes[start + 2];
                    report.StopMode = bytes[start + 3];
                    // The count is 16-bit, so at most 65535 records; it also sizes the states,
                    // temperatures and vibrations arrays below.
                    DATA_Count = bytes[start + 5] * 256 + bytes[start + 4];
                    // Date fields follow at +6 to +11: year, month, day, hour, minute, second.
                    var sYear = Convert.ToString(bytes[start + 6]);
                    var sMonth = Convert.ToString(bytes[start + 7]);
                    var sDay = Convert.ToString(bytes[start + 8]);
                    var sHour = Convert.ToString(bytes[start + 9]);
                    var sMinute = Convert.ToString(bytes[start + 10]);
                    var sSecond = Convert.ToString(bytes[start + 11]);
                    // The year byte is two digits after "20", unlike the config dates, which count
                    // from 1980.
                    var dt = Convert.ToDateTime("20" + sYear + "/" + sMonth + "/" + sDay + " " + sHour + ":" + sMinute + ":" + sSecond);
                    // The zone is removed to get UTC. Example: zone 8:30 subtracts 8 hours and 30
                    // minutes; zone -5:30 adds 5 hours and then 30 minutes.
                    dt = dt.AddHours(-(_DeviceConfig.Timezone[0]));
                    dt = dt.AddMinutes(_DeviceConfig.Timezone[0] > 0 ? -(_DeviceConfig.Timezone[1]) : _DeviceConfig.Timezone[1]);
                    // The time is formatted to text and parsed back before GetUTCTimestamp
                    // converts it. This becomes the base time for every sample.
                    DATA_BeginTime = DateTimeUtil.GetUTCTimestamp(Convert.ToDateTime(dt.ToString("yyyy/MM/dd HH:mm:ss")));

                    // 如果大于等于12位则计算MKT值
                    if (blockSize >= 12)
                    {
                        // The MKT value sits at +12 and +13; the array puts the high byte first.
                        byte[] mktBytes = new byte[2] { bytes[start + 13], bytes[start + 12] };
                        // && binds tighter than ||, so this reads as 0xFE in the high byte, or
                        // both bytes 0xFF; either marks an MKT that is not valid, stored as -1000.
                        if (mktBytes[0] == 0xFE || mktBytes[0] == 0xFF && mktBytes[1] == 0xFF)
                        {
                            report.MKT = DeviceConfig.Temperature_None;
                        }
                        else
                        {
                            // 小数点部分
                            var mktValue = ((byte)(mktBytes[0] << 1) >> 1) * 256 + mktBytes[1];
                            // Bit 15 is the sign and the other 15 bits the size in tenths.
                            // Example: 0x80 0x32 gives 50, then -50, then -5.0.
                            if (mktBytes[0] >> 7 == 1)
                            {
                                mktValue *= -1;
                            }
                            report.MKT = mktValue / 10.0;
                        }
                    }

                    // 如果大于等于16位则读取历史数据偏移值
                    if (blockSize >= 16)
                    {
                        // Bytes +14 to +17 hold the history offset that the temperature and
                        // vibration reads below use.
                        DATA_Address_Offset = BytesUtil.CloneRange(bytes, start + 14, 4);
                    }
                }

                // Computed even when blockSize is 0, so an empty first section still moves the
                // chain forward by its 2-byte length field.
                var runAddress = blockSize + start + 2;
                // Little-endian length of the run section that follows the first one.
                var nRunCode = bytes[runAddress + 1] * 256 + bytes[runAddress];
                if (nRunCode > 0)
                {
                    // The byte at +3 decides which data addresses are present; the addresses
                    // themselves are 4 bytes each at +4 and +8.
                    byte temp_DK_DR = bytes[runAddress + 3];
                    // A byte is always >= 0, so the temperature address is taken whenever nRunCode
                    // > 0; the vibration address needs a value of 2 or more.
                    if (temp_DK_DR >= 0)
                    {
                        DATA_Address_T = BytesUtil.CloneRange(bytes, runAddress + 4, 4);
                    }
                    if (temp_DK_DR >= 2)
                    {
                        DATA_Address_V = BytesUtil.CloneRange(bytes, runAddress + 8, 4);
                    }
                }

                // 获取温度数据状态
                int[] states = new int[DATA_Count];
                // Each later section address depends on the one before it, so these four reads
                // must stay in this order; an unexpected length walks past the 64-byte buffer and
                // the exception path returns null.
                var errAddress = nRunCode + runAddress + 2;
                // Little-endian length of the status section, which starts right after the run
                // section.
                var nErrCode = bytes[errAddress + 1] * 256 + bytes[errAddress];
                if (nErrCode > 0)
                {
                    // Entry count is at +2 and entry size in bytes is at +4.
                    int temp_DE_A = bytes[errAddress + 2];
                    int temp_DE_B = bytes[errAddress + 3];
                    int temp_DE_C = bytes[errAddress + 4];
                    if (temp_DE_A > 0)
                    {
                        byte[] tableBytes = new byte[64];
                        // The status table is a separate 64-byte read. A failed read or a wrong
                        // header returns null for the whole report.
                        if (TM_ReadDeviceData(0xEC, 0x07000000, ref tableBytes) == false)
                        {
                            return null;
                        }
                        if (tableBytes == null)
                        {
                            return null;
                        }
                        if (tableBytes[0] != 0x54 || tableBytes[1] != 0x55 || tableBytes[4] != 0x26 || tableBytes[5] != 0x4D)
                        {
                            return null;
                        }
                        // The table length is little-endian at bytes 6 and 7. Only tables longer
                        // than 6 bytes carry entries.
                        var length = tableBytes[7] * 256 + tableBytes[6];
                        if (length > 6)
                        {
                            // The status entries begin at byte 12 and are temp_DE_C bytes each;
                            // the first two bytes are a little-endian sample index.
                            var temperatureStatus = BytesUtil.CloneRange(tableBytes, 12, length - 4);
                            // temp_DE_A entries of temp_DE_C bytes each are read in turn. An entry
                            // running past the copied range throws, and the report becomes null.
                            for (var i = 0; i < temp_DE_A; i++)
                            {
                                var temCode = BytesUtil.CloneRange(temperatureStatus, i * temp_DE_C, temp_DE_C);
                                if (temCode[0] == 0xFF && temCode[1] == 0xFF)
                                {
                                    continue;
                                }
                                if (temCode[0] == 0xFE)
                                {
                                    continue;
                                }
                                // Little-endian sample index. Indexes at or beyond DATA_Count are
                                // ignored.
                                int index = temCode[1] * 256 + temCode[0];
                                if (index < states.Length)
                                {
                                    states[index] = 1;
                                }
                            }
                        }
                    }
                }

                // 温度报警信息
                var alarmAddress = nErrCode + errAddress + 2;
                // The alarm section follows the status section, found the same way from its
                // length.
                var nAlarmCode = bytes[alarmAddress + 1] * 256 + bytes[alarmAddress];
                if (nAlarmCode > 0)
                {
                    int temp_DM_A = bytes[alarmAddress + 2];
                    int temp_DM_B = bytes[alarmAddress + 3];
                    int temp_DM_C = bytes[alarmAddress + 4];
                    if (temp_DM_A > 0)
                    {
                        byte[] tableBytes = new byte[64];
                        // Only the header of this table is checked; a failed read or a wrong
                        // header still makes the whole report null.
                        if (TM_ReadDeviceData(0xEC, 0x08000000, ref tableBytes) == false)
                        {
                            return null;
                        }
                        if (tableBytes == null)
                        {
                            return null;
                        }
                        if (tableBytes[0] != 0x54 || tableBytes[1] != 0x55 || tableBytes[4] != 0x26 || tableBytes[5] != 0x54)
                        {
                            return null;
                        }
                    }
                }

                // 加速度触发事件数据
                var skippedAddress = nAlarmCode + alarmAddress + 2;
                // The section at skippedAddress is skipped by its length without being read; only the
                // section after it is read.
                var triggerAddress = bytes[skippedAddress + 1] * 256 + bytes[skippedAddress] + skippedAddress + 2;
                // Little-endian length of the trigger section.
                var nTriggerCode = bytes[triggerAddress + 1] * 256 + bytes[triggerAddress];
                if (nTriggerCode > 0)
                {
                    byte temp_DMV_A = bytes[triggerAddress + 2];
                    byte temp_DMV_B = bytes[triggerAddress + 3];
                    byte temp_DMV_C = bytes[triggerAddress + 4];
                    if (temp_DMV_A > 0)
                    {
                        byte[] tableBytes = new byte[64];
                        // As with the alarm table, only the read and its first two bytes are
                        // checked here.
                        if (TM_ReadDeviceData(0xEC, 0x09000000, ref tableBytes) == false)
                        {
                            return null;
                        }
                        if (tableBytes == null)
                        {
                            return null;
                        }
                        if (tableBytes[0] != 0x54 || tableBytes[1] != 0x55)
                        {
                            return null;
                        }
                    }
                }

                // 异常读取
                if (DATA_Count == 0 || DATA_BeginTime == 0)
                {
                    // The begin time is set only when the first section is non-empty, so an empty
                    // first section also ends here.
                    return null;
                }

                // 读取温度数据
                double[] temperatures = new double[DATA_Count];
                if (DATA_Address_T != null)
                {
                    // Two bytes per sample, so the total size follows from the record count.
                    byte[] temperatureBytes = new byte[DATA_Count * 2];
                    // The temperature base address is read little-endian from the run section.
                    var temperatureAddress = BitConverter.ToInt32(DATA_Address_T, 0);
                    var offset = 0;
                    // The offset is applied only when all 4 bytes were present in the first
                    // section.
                    if (DATA_Address_Offset != null && DATA_Address_Offset.Length == 4)
                    {
                        offset = BitConverter.ToInt32(DATA_Address_Offset, 0);
                    }
                    // If offset * 2 is 0xFA00 or more, no branch reads, and temperatureBytes stays
                    // all zero, which decodes to 0.0 for every sample.
                    if (offset > 0)
                    {
                        // 如果大于指定的读取个数
                        Int32 temperatureAreaSize = 0x0000FA00;
                        // With an offset the stored samples wrap around a 0xFA00-byte (64000-byte,
                        // 32000-sample) area. The part from the offset to the end of the area is
                        // read first, then the rest from the area start. Example: offset 31000
                        // gives count (64000 - 62000) / 2 = 1000 samples before the wrap.
                        if (offset * 2 < temperatureAreaSize)
                        {
                            int count = (temperatureAreaSize - offset * 2) / 2;
                            // When the samples after the offset do not reach the end of the area,
                            // the wrap is not needed and a single read is used.
                            if (count < DATA_Count)
                            {
                                // First part: from base plus offset up to the end of the 0xFA00
                                // area.
                                var firstAddress = temperatureAddress + offset * 2;
                                byte[] firstTemperatureBytes = new byte[count * 2];
                                var addressBytes = BitConverter.GetBytes(firstAddress);
                                // The device address is formed as the byte 0x01 followed by the
                                // low three bytes of the address, big-endian. Example: 0x00012340
                                // becomes 0x01012340.
                                if (TM_ReadDeviceData(0xEC, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { 0x01, addressBytes[2], addressBytes[1], addressBytes[0] }), 16), ref firstTemperatureBytes) == false)
                                {
                                    return null;
                                }
                                // Second part: the remaining samples, read from the area's base
                                // address.
                                byte[] residueTemperatureBytes = new byte[(DATA_Count - count) * 2];
                                addressBytes = BitConverter.GetBytes(temperatureAddress);
                                if (TM_ReadDeviceData(0xEC, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { 0x01, addressBytes[2], addressBytes[1], addressBytes[0] }), 16), ref residueTemperatureBytes) == false)
                                {
                                    return null;
                                }
                                // The two parts are joined in order, so sample 0 is the one at the
                                // offset.
                                firstTemperatureBytes.CopyTo(temperatureBytes, 0);
                                residueTemperatureBytes.CopyTo(temperatureBytes, firstTemperatureBytes.Length);
                            }
                            else
                            {
                                // No wrap: a single read starting at the offset position.
                                temperatureAddress += offset * 2;
                                var addressBytes = BitConverter.GetBytes(temperatureAddress);
                                if (TM_ReadDeviceData(0xEC, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { 0x01, addressBytes[2], addressBytes[1], addressBytes[0] }), 16), ref temperatureBytes) == false)
                                {
                                    return null;
                                }
                            }
                        }
                    }
                    else
                    {
                        // 如果记录数量超过32000个则需要分两次读取
                        int splitCount = 32000;
                        // Without an offset, more than 32000 samples are split into two reads.
                        // Example: 40000 samples read 64000 bytes at the base, then 16000 bytes at
                        // base plus 64000.
                        if (DATA_Count > splitCount)
                        {
                            {
                                byte[] firstTemperatureBytes = new byte[splitCount * 2];
                                var addressBytes = BitConverter.GetBytes(temperatureAddress);
                                if (TM_ReadDeviceData(0xEC, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { 0x01, addressBytes[2], addressBytes[1], addressBytes[0] }), 16), ref firstTemperatureBytes) == false)
                                {
                                    return null;
                                }
                                var residueAddress = temperatureAddress + splitCount * 2;
                                byte[] residueTemperatureBytes = new byte[(DATA_Count - splitCount) * 2];
                                var restAddressBytes = BitConverter.GetBytes(residueAddress);
                                if (TM_ReadDeviceData(0xEC, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { 0x01, restAddressBytes[2], restAddressBytes[1], restAddressBytes[0] }), 16), ref residueTemperatureBytes) == false)
                                {
                                    return null;
                                }
                                firstTemperatureBytes.CopyTo(temperatureBytes, 0);
                                residueTemperatureBytes.CopyTo(temperatureBytes, firstTemperatureBytes.Length);
                            }
                        }
                        else
                        {
                            // 32000 samples or fewer are fetched in a single read.
                            var addressBytes = BitConverter.GetBytes(temperatureAddress);
                            if (TM_ReadDeviceData(0xEC, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { 0x01, addressBytes[2], addressBytes[1], addressBytes[0] }), 16), ref temperatureBytes) == false)
                            {
                                return null;
                            }
                        }
                    }
                    // Each sample is two bytes; temperatures has exactly one slot for each.
                    for (int i = 0; i < temperatureBytes.Length / 2; i += 1)
                    {
                        byte[] temCode = { temperatureBytes[i * 2 + 1], temperatureBytes[i * 2] };
                        // Same marker test and sign-magnitude decoding as the MKT value: 0xFE in
                        // the high byte, or 0xFFFF, becomes -1000; otherwise bit 15 is the sign.
                        // Example: 0x00 0xF5 gives 24.5.
                        if (temCode[0] == 0xFE || temCode[0] == 0xFF && temCode[1] == 0xFF)
                        {
                            temperatures[i] = DeviceConfig.Temperature_None;
                        }
                        else
                        {
                            // 小数点部分
                            var value = ((byte)(temCode[0] << 1) >> 1) * 256 + temCode[1];
                            // Samples are little-endian, so temCode is built high byte first.
                            if (temCode[0] >> 7 == 1)
                            {
                                value *= -1;
                            }
                            // The value is converted from tenths to degrees.
                            temperatures[i] = value / 10.0;
                        }
                    }
                }

                // Filled only in Interval mode from device data, or with the missing marker when
                // there is no vibration address.
                double[] vibrations = new double[DATA_Count];

                // 读取加速度数据
                List<AccelerationTriggerEventData> accelerationTriggerEventDatas = new List<AccelerationTriggerEventData>();
                if (DATA_Address_V != null)
                {
                    // 获取设备终端加速度测量时间和加速度
                    Int32 vibrationByteLength = 16;
                    
                    // Vibration data is 16 bytes per record and uses the same record count as the
                    // temperatures.
                    byte[] vibrationBytes = new byte[DATA_Count * vibrationByteLength];

                    // The vibration base address is read little-endian from the run section.
                    var address = BitConverter.ToInt32(DATA_Address_V, 0);
                    var offset = 0;
                    if (DATA_Address_Offset != null && DATA_Address_Offset.Length == 4)
                    {
                        offset = BitConverter.ToInt32(DATA_Address_Offset, 0);
                    }
                    if (offset > 0)
                    {
                        // Unlike the temperatures, the vibration offset only moves the start
                        // address and never wraps.
                        address = address + offset * vibrationByteLength;
                    }
                    // Reads come in blocks of at most 0xFA00 bytes; the last block is shortened to
                    // what remains. Example: 5000 records * 16 = 80000 bytes gives two reads of
                    // 64000 and 16000.
                    Int32 loadSize = 0x0000FA00;
                    int loadTimes = DATA_Count * vibrationByteLength / loadSize;
                    if (DATA_Count * vibrationByteLength % loadSize > 0)
                    {
                        loadTimes++;
                    }
                    for (int i = 0; i < loadTimes; i++)
                    {
                        // Each block gets a fresh buffer, shrunk for the final partial block.
                        byte[] buf = new byte[loadSize];
                        if (DATA_Count * vibrationByteLength < loadSize * (i + 1))
                        {
                            buf = new byte[DATA_Count * vibrationByteLength - loadSize * i];
                        }
                        // Block i starts 0xFA00 times i bytes past the start and is copied to the
                        // same position in vibrationBytes.
                        var addressBytes = BitConverter.GetBytes(address + loadSize * i);
                        if (TM_ReadDeviceData(0xEC, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { 0x01, addressBytes[2], addressBytes[1], addressBytes[0] }), 16), ref buf) == false)
                        {
                            return null;
                        }
                        buf.CopyTo(vibrationBytes, loadSize * i);
                    }
                    // One pass per 16-byte record, using the mode from the report's own config
                    // copy.
                    for (int i = 0; i < vibrationBytes.Length / vibrationByteLength; i++)
                    {
                        // In mode 1 each 16-byte record is a timestamped shock event; otherwise
                        // only the 16-bit value per interval is used, and it goes into
                        // vibrations[i].
                        if (report.AccelerationMode == AccelerationMode.Trigger)
                        {
                            try
                            {
                                // Event date fields are at +0 to +5, with the year counted from
                                // 1980 as in the config dates.
                                string sYear = Convert.ToString(vibrationBytes[i * vibrationByteLength + 0] + 1980);
                                string sMonth = Convert.ToString(vibrationBytes[i * vibrationByteLength + 1]);
                                string sDay = Convert.ToString(vibrationBytes[i * vibrationByteLength + 2]);
                                string sHour = Convert.ToString(vibrationBytes[i * vibrationByteLength + 3]);
                                string sMinute = Convert.ToString(vibrationBytes[i * vibrationByteLength + 4]);
                                string sSecond = Convert.ToString(vibrationBytes[i * vibrationByteLength + 5]);
                                var dt = Convert.ToDateTime(sYear + "/" + sMonth + "/" + sDay + " " + sHour + ":" + sMinute + ":" + sSecond);
                                // The device stores local time, so the zone is removed to get UTC.
                                // The minutes are subtracted for positive hours and added
                                // otherwise, because the zone minutes carry no sign of their own.
                                dt = dt.AddHours(-(_DeviceConfig.Timezone[0]));
                                dt = dt.AddMinutes(_DeviceConfig.Timezone[0] > 0 ? -(_DeviceConfig.Timezone[1]) : _DeviceConfig.Timezone[1]);
                                var createTime = DateTimeUtil.GetUTCTimestamp(Convert.ToDateTime(dt.ToString("yyyy/MM/dd HH:mm:ss")));
                                // Two's complement here, unlike the sign-magnitude temperatures;
                                // the result is raw * 10 / 1000. Example: 250 gives 2.5.
                                var vibration = vibrationBytes[i * vibrationByteLength + 7] * 256 + vibrationBytes[i * vibrationByteLength + 6];
                                if (vibration > 32767)
                                {
                                    vibration -= 65536;
                                }
                                // The event ID is the 1-based record position. A record whose date
                                // fails to parse throws and is skipped, so IDs can have gaps.
                                accelerationTriggerEventDatas.Add(new AccelerationTriggerEventData
                                {
                                    ID = i + 1,
                                    CreateTime = createTime,
                                    Vibration = vibration * 10 / 1000.0,
                                });
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        else
                        {
                            // Interval mode takes the same signed value at +6 and +7 and puts it
                            // into vibrations[i], one per sample.
                            var vibration = vibrationBytes[i * vibrationByteLength + 7] * 256 + vibrationBytes[i * vibrationByteLength + 6];
                            if (vibration > 32767)
                            {
                                vibration -= 65536;
                            }
                            vibrations[i] = vibration * 10 / 1000.0;
                        }
                    }
                }
                else
                {
                    // -1000 marks a missing value, the same as for temperatures.
                    for (var i = 0; i < DATA_Count; i++)
                    {
                        // Marks every sample as missing when the device reported no vibration
                        // address.
                        vibrations[i] = DeviceConfig.Temperature_None;
                    }
                }

                List<TerminalData> terminalDatas = new List<TerminalData>();
                // Sample times start at DATA_BeginTime, the UTC value computed from the first
                // section.
                var tempDataCreateTime = DATA_BeginTime;
                for (var i = 0; i < DATA_Count; i++)
                {
                    TerminalData temData = new TerminalData();
                    temData.ID = i + 1;
                    temData.Temperature = temperatures[i];
                    // In Trigger mode samples carry no vibration value; the events list holds
                    // those readings instead.
                    if (report.AccelerationMode == AccelerationMode.Interval)
                    {
                        temData.Vibration = vibrations[i];
                    }
                    // states holds 1 only at indexes listed in the status table at 0x07000000;
                    // out-of-range indexes and 0xFE/0xFFFF entries are skipped.
                    temData.DataTypeID = states[i] == 1 ? DataType.Error : DataType.Normal;
                    // CreateTime is set before adding the sample, and the next sample's time is
                    // advanced after it.
                    temData.CreateTime = tempDataCreateTime;
                    terminalDatas.Add(temData);
                    // Sample times are derived from the begin time plus Interval seconds each, in
                    // milliseconds; the device stores no per-sample times.
                    tempDataCreateTime += _DeviceConfig.Interval * 1000;
                }

                // Generate receives one entry per recorded sample plus any trigger events; in
                // Interval mode that list is empty.
                report.Generate(terminalDatas, accelerationTriggerEventDatas);
                return report;
            }
            catch (Exception ex)
            {
                // Any exception, including reads past the 64-byte info buffer, is logged. The
                // DATA_ fields then keep whatever was parsed so far.
                Utils.LogHelper.WriteLog(Utils.LogFile.Error, this.GetType().ToString() + " GetReport => " + ex.Message);
            }
            return null;
        }
    }
}
