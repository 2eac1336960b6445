using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using VibrationManage.Model;
using VibrationManage.Utils;

namespace Tests
{
    /// <summary>
    /// Builds the memory image of a TDL06 logger for the SCSI stand-in (stubs/SCSI, env TDL_DEVICE_IMAGE):
    /// segments "u32 LE address, u32 LE length, bytes". What DeviceService reads:
    ///   0x04000000 6 bytes: 0A 01 04 0A (TDL06), firmware as digits (01 09 = 109).
    ///   0x00002100 12 ASCII bytes: the ID.
    ///   0x00018000 304-byte settings: [3] unit 1 = F, [4] 1 = timed start, [5] button stop, [6] 0 = repeat start,
    ///     [8] u32 interval s, [12] u16 delay min, [14..19] start time (year - 1980, M, d, h, m, s; local),
    ///     [20] zone hour (256 + h below 0), [21] zone minutes, [22] DST, [23] time format (1A = 1, 01 = 2),
    ///     [24..29] device time as [14], [30] i16 calibration tenths, [34] LCD s, [35] PDF language (3E zh-CN,
    ///     1A ja), [36] 1A chart set 1, [39] PdfTempStop, [64] and [80] alarm entries (low: 1A enabled,
    ///     1A cumulative, i16 tenths, u32 delay s; high alike at +8), [128] 120 ASCII bytes description,
    ///     [256] u16 sampling rate, [258] 1A trigger mode, [259] 1A vibration alarm, [260] u16 vibration limit g * 100.
    ///   0x05000000 64-byte record info: 54 55 00 00 26 26, then sections "u16 LE length, bytes":
    ///     (16) start mode, stop mode, u16 count, begin time (year - 2000, M, d, h, m, s; logger local time =
    ///     UTC + zone), MKT as a sample (FFFF: Report computes it), i32 ring offset (0);
    ///     (10) 0, 2 when acceleration records exist, i32 temperature address, i32 acceleration address;
    ///     (3 or 0) count of flagged samples, 0, entry size 2 for the table at 0x07000000;
    ///     (0) alarm table 0x08000000, (0) skipped, (0) trigger table 0x09000000: read but not used.
    ///   0x07000000 64 bytes: 54 55 00 00 26 4D, u16 length, 4 bytes, u16 LE sample indexes (DataType.Error).
    ///   0x01 + low three bytes of a data address: temperatures, 2 bytes each (LE, bit 15 sign, tenths,
    ///     FFFF none); acceleration records, 16 bytes each and one per sample: [0..5] time as the settings
    ///     (trigger mode), [6] i16 g * 100.
    /// The samples are Settings.Interval apart; the logger stores no interval of its own for them.
    /// </summary>
    public class LoggerImage
    {
        const int TemperatureAddress = 0x000000;
        const int AccelerationAddress = 0x100000;

        public string ID { get; set; } = "TDL060000001";
        public int Firmware { get; set; } = 109;
        public DeviceConfig Settings { get; set; } = new DeviceConfig();

        /// <summary>UTC time of the first sample.</summary>
        public DateTime BeginTime { get; set; } = new DateTime(2024, 5, 6, 7, 0, 0, DateTimeKind.Utc);
        public int StartMode { get; set; } = VibrationManage.Model.StartMode.Immediately;
        public int StopMode { get; set; } = VibrationManage.Model.StopMode.ButtonStop;
        public double Mkt { get; set; } = DeviceConfig.Temperature_None;

        /// <summary>One a sample; Temperature_None for none.</summary>
        public List<double> Temperatures { get; set; } = new List<double>();

        /// <summary>Interval mode (Settings.AccelerationMode 0): g, one a sample.</summary>
        public List<double> Vibrations { get; set; }

        /// <summary>Trigger mode (Settings.AccelerationMode 1): UTC time and g, at most one a sample.</summary>
        public List<KeyValuePair<DateTime, double>> TriggerEvents { get; set; }

        /// <summary>Samples the logger flags (up to 26).</summary>
        public List<int> ErrorIndexes { get; set; } = new List<int>();

        public void Save(string path)
        {
            int count = Temperatures.Count;
            using (var file = new BinaryWriter(File.Create(path)))
            {
                Segment(file, 0x04000000, new byte[] { 0x0A, 0x01, 0x04, 0x0A, (byte)(Firmware / 100), (byte)(Firmware / 10 % 10 * 16 + Firmware % 10) });
                Segment(file, 0x00002100, Encoding.ASCII.GetBytes(ID.PadRight(12, '\0')));
                Segment(file, 0x00018000, SettingsBlock());

                var info = new byte[64];
                Put(info, 0, 0x54, 0x55, 0, 0, 0x26, 0x26, 16, 0, (byte)StartMode, (byte)StopMode, (byte)count, (byte)(count >> 8));
                PutTime(info, 12, Local(BeginTime), 2000);
                Put(info, 18, Sample(Mkt));
                Put(info, 24, 10, 0, 0, (byte)(Vibrations != null || TriggerEvents != null ? 2 : 0));
                Put(info, 28, BitConverter.GetBytes(TemperatureAddress));
                Put(info, 32, BitConverter.GetBytes(AccelerationAddress));
                if (ErrorIndexes.Count > 0)
                {
                    Put(info, 36, 3, 0, (byte)ErrorIndexes.Count, 0, 2);
                    var table = new byte[64];
                    Put(table, 0, 0x54, 0x55, 0, 0, 0x26, 0x4D, 56);
                    for (int i = 12; i < 64; i++)
                    {
                        table[i] = 0xFF;
                    }
                    for (int i = 0; i < ErrorIndexes.Count; i++)
                    {
                        Put(table, 12 + i * 2, BitConverter.GetBytes((ushort)ErrorIndexes[i]));
                    }
                    Segment(file, 0x07000000, table);
                }
                Segment(file, 0x05000000, info);

                var temperatures = new byte[count * 2];
                for (int i = 0; i < count; i++)
                {
                    Put(temperatures, i * 2, Sample(Temperatures[i]));
                }
                Segment(file, 0x01000000 | TemperatureAddress, temperatures);

                if (Vibrations != null || TriggerEvents != null)
                {
                    var records = new byte[count * 16];
                    for (int i = 0; Vibrations != null && i < Vibrations.Count; i++)
                    {
                        Put(records, i * 16 + 6, BitConverter.GetBytes((short)Math.Round(Vibrations[i] * 100)));
                    }
                    for (int i = 0; TriggerEvents != null && i < TriggerEvents.Count; i++)
                    {
                        PutTime(records, i * 16, Local(TriggerEvents[i].Key), 1980);
                        Put(records, i * 16 + 6, BitConverter.GetBytes((short)Math.Round(TriggerEvents[i].Value * 100)));
                    }
                    Segment(file, 0x01000000 | AccelerationAddress, records);
                }
            }
        }

        byte[] SettingsBlock()
        {
            DeviceConfig c = Settings;
            var b = new byte[304];
            Put(b, 0, 0x5A, 0xA5, 0x01, (byte)(c.TemperatureUnit == 1 ? 1 : 0), (byte)(c.StartTime > 0 ? 1 : 0), (byte)(c.IsButtonStop ? 1 : 0), (byte)(c.RepeateStart == 1 ? 0 : 1));
            Put(b, 8, BitConverter.GetBytes(c.Interval));
            Put(b, 12, BitConverter.GetBytes((ushort)(c.DelayTime / 60)));
            if (c.StartTime > 0)
            {
                PutTime(b, 14, DateTimeUtil.GetDateTime(c.StartTime), 1980);
            }
            Put(b, 20, (byte)c.Timezone[0], (byte)c.Timezone[1], (byte)(c.DST == 1 ? 1 : 0), (byte)(c.TimeFormat == 1 ? 0x1A : c.TimeFormat == 2 ? 0x01 : 0));
            if (c.DeviceDateTime > 0)
            {
                PutTime(b, 24, DateTimeUtil.GetDateTime(c.DeviceDateTime), 1980);
            }
            Put(b, 30, BitConverter.GetBytes((short)Math.Round(c.TemperatureCalibration * 10)));
            Put(b, 34, (byte)c.LCD, (byte)(c.PDFLanguage == "zh-CN" ? 0x3E : c.PDFLanguage == "ja" ? 0x1A : 0), (byte)(c.ChartSet == 1 ? 0x1A : 0));
            b[39] = (byte)(c.PdfTempStop == 1 ? 1 : 0);
            for (int i = 0; i < Math.Min(2, c.TemperatureAlarmList.Count); i++)
            {
                AlarmSetting a = c.TemperatureAlarmList[i];
                PutLimit(b, 64 + i * 16, a.L_Enable, a.L_AlarmType, a.L, a.L_DelayTime);
                PutLimit(b, 72 + i * 16, a.H_Enable, a.H_AlarmType, a.H, a.H_DelayTime);
            }
            Put(b, 128, Encoding.ASCII.GetBytes(c.Description));
            Put(b, 256, BitConverter.GetBytes((ushort)c.AccelerationSamplingRate));
            Put(b, 258, (byte)(c.AccelerationMode == AccelerationMode.Trigger ? 0x1A : 0), (byte)(c.IsOpenAccelerationAlarm ? 0x1A : 0));
            Put(b, 260, BitConverter.GetBytes((ushort)(c.HighAcceleration * 100)));
            return b;
        }

        /// <summary>The logger's clock: UTC plus the settings' zone, as GetReport takes it back off.</summary>
        DateTime Local(DateTime utc)
        {
            int hour = Settings.Timezone[0];
            return utc.AddHours(hour).AddMinutes(hour > 0 ? Settings.Timezone[1] : -Settings.Timezone[1]);
        }

        static byte[] Sample(double t)
        {
            if (t == DeviceConfig.Temperature_None)
            {
                return new byte[] { 0xFF, 0xFF };
            }
            int v = (int)Math.Round(Math.Abs(t) * 10) | (t < 0 ? 0x8000 : 0);
            return new byte[] { (byte)v, (byte)(v >> 8) };
        }

        static void PutLimit(byte[] b, int at, bool enable, int type, double limit, long delay)
        {
            Put(b, at, (byte)(enable ? 0x1A : 0), (byte)(type == 1 ? 0x1A : 0));
            Put(b, at + 2, BitConverter.GetBytes((short)Math.Round(limit * 10)));
            Put(b, at + 4, BitConverter.GetBytes((uint)delay));
        }

        static void PutTime(byte[] b, int at, DateTime t, int yearBase)
        {
            Put(b, at, (byte)(t.Year - yearBase), (byte)t.Month, (byte)t.Day, (byte)t.Hour, (byte)t.Minute, (byte)t.Second);
        }

        static void Put(byte[] b, int at, params byte[] bytes)
        {
            bytes.CopyTo(b, at);
        }

        static void Segment(BinaryWriter file, int address, byte[] bytes)
        {
            file.Write(address);
            file.Write(bytes.Length);
            file.Write(bytes);
        }
    }
}
