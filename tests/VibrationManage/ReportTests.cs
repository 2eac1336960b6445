/*
 * Checks Report.Generate and Report.CalcMKT directly, without a database. Readings builds readings
 * one minute apart with vibration 1. Generate wraps alarm levels, readings and optional trigger
 * events in a report with a 60 s interval and HighAcceleration 5. The tests cover continuous
 * against cumulative alarm delays, a second alarm level with a marked reading, vibration taken
 * from trigger events, and statistics that pass over Temperature_None readings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VibrationManage.Model;
using Xunit;

namespace Tests
{
    public class ReportTests
    {
        static readonly DateTime Begin = new DateTime(2024, 1, 1, 12, 0, 0);

        static List<TerminalData> Readings(params double[] temperatures)
        {
            // CreateTime is in milliseconds: reading i falls at 1000000 + 60000 × i, so four
            // readings span 180000.
            return temperatures.Select((t, i) => new TerminalData { Temperature = t, Vibration = 1, CreateTime = 1000000 + i * 60000L }).ToList();
        }

        static Report Generate(List<AlarmSetting> alarms, List<TerminalData> datas, int accelerationMode = 0, List<AccelerationTriggerEventData> events = null)
        {
            var report = new Report(new DeviceConfig { Interval = 60, AccelerationMode = accelerationMode, TemperatureAlarmList = alarms, HighAcceleration = 5 });
            report.Generate(datas, events);
            return report;
        }

        [Fact]
        public void ContinuousDelay_NeedsOneRun_CumulativeAddsRuns()
        {
            // Two runs of two readings above 8: each run lasts 120 s, together 240 s.
            double[] temperatures = { 9, 9, 5, 9, 9, 5 };
            var continuous = Generate(new List<AlarmSetting> { new AlarmSetting { H_Enable = true, H = 8, H_DelayTime = 120, H_AlarmType = 0 } }, Readings(temperatures));
            // Status stays 0 with H_AlarmType 0; the alarm row holds 2 in column 5 and 0 in column
            // 6.
            Assert.Equal(0, continuous.Status);
            Assert.Equal(new[] { "0", "2" }, new[] { continuous.TempAlarmInfo[1][6], continuous.TempAlarmInfo[1][5] });

            var datas = Readings(temperatures);
            var cumulative = Generate(new List<AlarmSetting> { new AlarmSetting { H_Enable = true, H = 8, H_DelayTime = 120, H_AlarmType = 1 } }, datas);
            Assert.Equal(ReportStatus.Alarm, cumulative.Status);
            string[] row = cumulative.TempAlarmInfo[1];
            Assert.Equal("1", row[6]);
            // Column 3 holds the raw CreateTime of reading 3, where the second run starts, and
            // column 4 holds the TimeSpan text for 180 s.
            Assert.Equal(datas[3].CreateTime.ToString(), row[3]);
            Assert.Equal(TimeSpan.FromSeconds(180).ToString(), row[4]);
            // Only the second run's readings 3 and 4 are flagged Alarm_H; the first run and the
            // readings of 5 stay Normal.
            Assert.Equal(new[] { DataType.Normal, DataType.Normal, DataType.Normal, DataType.Alarm_H, DataType.Alarm_H, DataType.Normal }, datas.Select(a => a.DataTypeID).ToArray());
        }

        [Fact]
        public void SecondLevel_HasItsOwnRows_AndKeepsMarks()
        {
            var datas = Readings(3, 1, 0.5, 0, 3);
            // Reading 2 is marked before Generate runs and is expected to come out as MarkAlarm,
            // so the mark is kept alongside the alarm.
            datas[2].DataTypeID = DataType.Mark;
            var report = Generate(new List<AlarmSetting>
            {
                new AlarmSetting { L_Enable = true, L = 2, L_DelayTime = 600 },
                new AlarmSetting { L_Enable = true, L = 1.5, L_DelayTime = 60, H_Enable = true, H = 30 },
            }, datas);

            Assert.Equal(ReportStatus.Alarm, report.Status);
            // Each alarm row carries its result in column 6 as "0" or "1"; row 1 stays null here.
            Assert.Equal("0", report.TempAlarmInfo[2][6]);
            Assert.Equal("1", report.TempAlarmInfo[3][6]);
            Assert.Equal("0", report.TempAlarmInfo[0][6]);
            Assert.Null(report.TempAlarmInfo[1]);
            Assert.Equal(new[] { DataType.Normal, DataType.Normal, DataType.MarkAlarm, DataType.Alarm_L, DataType.Normal }, datas.Select(a => a.DataTypeID).ToArray());
            // LT is expected to be 2, the first level's L, and HT 30, the only H set.
            Assert.Equal(2, report.LT);
            Assert.Equal(30, report.HT);
        }

        [Fact]
        public void TriggerEventMode_TakesVibrationFromEvents()
        {
            var events = new List<AccelerationTriggerEventData>
            {
                new AccelerationTriggerEventData { Vibration = 2, CreateTime = 1000 },
                new AccelerationTriggerEventData { Vibration = 6.5, CreateTime = 2000 },
                new AccelerationTriggerEventData { Vibration = 7, CreateTime = 3000 },
            };
            // The readings' own vibration of 1 is not used: V_Max, V_Min and V_Average come from
            // the three events.
            var report = Generate(new List<AlarmSetting>(), Readings(5, 5), AccelerationMode.Trigger, events);

            Assert.Equal(7, report.V_Max);
            Assert.Equal(2, report.V_Min);
            // (2 + 6.5 + 7) / 3 = 5.1667, expected as 5.1.
            Assert.Equal(5.1, report.V_Average);
            // 6.5 at 2000 is the first event above HighAcceleration 5, two events exceed it, and
            // column 6 reads 1 for the alarm.
            Assert.Equal(new[] { "2000", "2", "1" }, new[] { report.VAlarmInfo[1][3], report.VAlarmInfo[1][5], report.VAlarmInfo[1][6] });
            Assert.Equal(ReportStatus.Alarm, report.Status);
        }

        [Fact]
        public void Statistics_SkipMissingReadings()
        {
            var report = Generate(new List<AlarmSetting>(), Readings(20, DeviceConfig.Temperature_None, 20, 23.47));
            // DataCount includes the missing reading; TotalTime is 3 × 60000 ms from the first
            // reading to the last.
            Assert.Equal(4, report.DataCount);
            Assert.Equal(180000, report.TotalTime);
            Assert.Equal(23.47, report.T_Max);
            Assert.Equal(20, report.T_Min);
            // The average skips Temperature_None: (20 + 20 + 23.47) / 3 = 21.157, expected as
            // 21.1.
            Assert.Equal(21.1, report.T_Average);
            // CalcMKT also skips the missing reading, leaving the MKT of two readings of 20, which
            // is 20.
            Assert.Equal(20.0, Report.CalcMKT(Readings(20, 20, DeviceConfig.Temperature_None)));
            // 20 and 30 °C are 293.1 and 303.1 K; 10000 / T gives 34.1180 and 32.9924. The mean of
            // e^-34.1180 and e^-32.9924 is e^-32.9924 × (1 + e^-1.1256) / 2 = e^-32.9924 × 0.66222,
            // whose log is -32.9924 - 0.4122 = -33.4046. MKT = 10000 / 33.4046 = 299.360 K = 26.26 °C.
            Assert.Equal(26.2, Report.CalcMKT(Readings(20, 30)));
            // MKT weights high temperatures more heavily, so it lies between the mean and the
            // maximum.
            Assert.InRange(report.MKT, report.T_Average, report.T_Max);

            var none = Generate(new List<AlarmSetting>(), Readings(DeviceConfig.Temperature_None, DeviceConfig.Temperature_None));
            // With no valid temperature, T_Max and MKT come back as Temperature_None itself.
            Assert.Equal(new[] { DeviceConfig.Temperature_None, DeviceConfig.Temperature_None }, new[] { none.T_Max, none.MKT });
        }
    }
}
