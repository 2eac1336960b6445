/*
 * Builds the summary of one logger run and marks its alarm readings. The constructor copies device
 * settings and alarm limits from a DeviceConfig, and sets every statistic to the Temperature_None
 * sentinel. Generate(list, events) then fills timing, min/max/average and MKT. It folds all alarm
 * entries into the HT/LT/HV/LV display limits. Last, it calls HandleData_KeepAlarm, which checks
 * readings against the first two entries of each alarm list, rewrites DataTypeID on the shared
 * TerminalData objects, raises Status and builds the TempAlarmInfo/VAlarmInfo string rows. Those
 * rows and GetMarkList depend on a data-bearing Generate call having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VibrationManage.Utils;

namespace VibrationManage.Model
{
    /// <summary>
    /// Summary of one logger run: timing, min/max/average, mean kinetic temperature and alarm rows.
    /// Clone is shallow, so copies share the reading and alarm lists.
    /// </summary>
    public class Report : ICloneable
    {
        public int ID { get; set; }
        public string DeviceID { get; set; }
        public string SerialID { get; set; }
        public DeviceType DType { get; set; }
        public int FirmwareVersion { get; set; }
        /// <summary>
        /// Read only by GetTemperatureUnit, which picks the unit symbol appended to temperature
        /// limits in the alarm rows.
        /// </summary>
        public int TemperatureUnit { get; set; }
        public long StartDelay { get; set; }
        /// <summary>
        /// Multiplied by reading counts to get seconds, both for delay checks and for the durations
        /// shown through TimeSpan.FromSeconds. For example, 60 means three readings count as 180
        /// seconds.
        /// </summary>
        public long LogInterval { get; set; }
        /// <summary>
        /// Compared with Model.AccelerationMode.Trigger. That mode takes vibration statistics and
        /// vibration alarms from AccelerationTriggerEventDatas instead of from the readings.
        /// </summary>
        public int AccelerationMode { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Set by Generate from the CreateTime of the first reading. EndTime comes from the last
        /// reading, and TotalTime is their difference in the same units. For example, 1000 and 4600
        /// give TotalTime 3600.
        /// </summary>
        public long BeginTime { get; set; }
        public long EndTime { get; set; }
        public int DataCount { get; set; }
        public long TotalTime { get; set; }
        public int StartMode { get; set; }
        public int StopMode { get; set; }
        /// <summary>
        /// These hold the sentinel until a data-bearing Generate call replaces them. A field also
        /// stays the sentinel when every relevant reading is the sentinel.
        /// </summary>
        public double T_Max { get; set; }
        public double T_Min { get; set; }
        public double T_Average { get; set; }
        public double MKT { get; set; }
        public double V_Max { get; set; }
        public double V_Min { get; set; }
        public double V_Average { get; set; }
        /// <summary>
        /// Every enabled limit in this list feeds the combined HT/LT values. Only the first two
        /// entries get their own alarm rows and mark readings.
        /// </summary>
        public List<AlarmSetting> TemperatureAlarmList { get; set; }
        public List<AlarmSetting> VibrationAlarmList { get; set; }
        /// <summary>
        /// Set to ReportStatus.Alarm by the alarm handlers. Generate never resets it, so once any
        /// call finds an alarm, later calls with calmer data leave it raised.
        /// </summary>
        public int Status { get; set; }
        public long CreateTime { get; set; }
        public int IsDelete { get; set; }
        /// <summary>
        /// Generate stores the caller's list here. Alarm handling changes DataTypeID on these
        /// objects in place, and nothing clears an earlier mark, so a reading stays marked across
        /// later Generate calls.
        /// </summary>
        public List<TerminalData> Datas { get; set; }
        public List<AccelerationTriggerEventData> AccelerationTriggerEventDatas { get; set; }
        
        /// <summary>
        /// Alarm rows for display. Each row holds eight strings: limit label, delay, alarm type,
        /// first alarm time, alarm duration, event count, "1"/"0" alarm flag and status text. Slots
        /// may stay null when a limit is disabled.
        /// </summary>
        public string[][] TempAlarmInfo { get; set; }
        /// <summary>
        /// Uses the same eight-string row layout as TempAlarmInfo. HandleData_KeepAlarm replaces
        /// both arrays with four-slot arrays on each Generate call.
        /// </summary>
        public string[][] VAlarmInfo { get; set; }

        /// <summary>
        /// Leaves both alarm lists null, and all statistics at the Temperature_None sentinel.
        /// </summary>
        public Report() : this(null)
        {

        }

        /// <summary>
        /// TemperatureAlarmList holds the same list object as the config, so later edits to either
        /// one show in both.
        /// </summary>
        public Report(DeviceConfig deviceConfig)
        {
            // With a null config, DeviceID, Description, DType, LogInterval and the other copied
            // settings keep their type defaults.
            if (deviceConfig != null)
            {
                DeviceID = deviceConfig.ID;
                DType = deviceConfig.DType;
                FirmwareVersion = deviceConfig.FirmwareVersion;
                TemperatureUnit = deviceConfig.TemperatureUnit;
                StartDelay = deviceConfig.DelayTime;
                LogInterval = deviceConfig.Interval;
                AccelerationMode = deviceConfig.AccelerationMode;
                Description = deviceConfig.Description;

                TemperatureAlarmList = deviceConfig.TemperatureAlarmList;
                // A vibration list exists only when the acceleration alarm is on. It then has a
                // single high limit with zero delay. Otherwise it stays null and no vibration rows
                // are built.
                if (deviceConfig.IsOpenAccelerationAlarm)
                {
                    VibrationAlarmList = new List<AlarmSetting>();
                    VibrationAlarmList.Add(new AlarmSetting()
                    {
                        H = deviceConfig.HighAcceleration,
                        H_Enable = true,
                        H_AlarmType = (int)TemperatureAlarmType.Persistent,
                        H_DelayTime = 0,
                    });
                }
            }

            // These reset values apply whether or not a config was given.
            SerialID = "";
            BeginTime = 0;
            EndTime = 0;
            DataCount = 0;
            TotalTime = 0;
            StartMode = 0;
            StopMode = 0;
            // Temperature_None is the "no value" sentinel for both temperature and vibration
            // fields. Every calculation below filters on it.
            T_Max = DeviceConfig.Temperature_None;
            T_Min = DeviceConfig.Temperature_None;
            T_Average = DeviceConfig.Temperature_None;
            MKT = DeviceConfig.Temperature_None;
            V_Max = DeviceConfig.Temperature_None;
            V_Min = DeviceConfig.Temperature_None;
            V_Average = DeviceConfig.Temperature_None;
            Status = 0;
            // CreateTime records when this object is built, not when the readings were taken.
            CreateTime = DateTimeUtil.GetTimestamp(DateTime.Now);
            IsDelete = 0;
            // Datas stays null until the two-argument Generate runs. Until then, the parameterless
            // Generate does nothing and GetMarkList cannot iterate.
            Datas = null;
        }

        /// <summary>
        /// 温度高报警值
        /// </summary>
        public double HT { get; set; }

        /// <summary>
        /// 温度低报警值
        /// </summary>
        public double LT { get; set; }

        /// <summary>
        /// 加速度高报警值
        /// </summary>
        public double HV { get; set; }

        /// <summary>
        /// 加速度低报警值
        /// </summary>
        public double LV { get; set; }

        /// <summary>
        /// Precondition: terminalDatas is non-empty, because index 0 is read directly. It should
        /// also be in time order, since BeginTime and EndTime come from the first and last entries.
        /// Alarm handling rewrites DataTypeID on these same objects.
        /// </summary>
        public void Generate(List<TerminalData> terminalDatas, List<AccelerationTriggerEventData> accelerationTriggerEventDatas)
        {
            // On an empty list, this indexer throws ArgumentOutOfRangeException before any field
            // changes.
            BeginTime = terminalDatas[0].CreateTime;
            EndTime = terminalDatas[terminalDatas.Count - 1].CreateTime;
            DataCount = terminalDatas.Count;
            TotalTime = EndTime - BeginTime;

            // 计算温度值
            T_Max = terminalDatas.Where(a => a.Temperature != DeviceConfig.Temperature_None).Count() > 0 ? terminalDatas.Where(a => a.Temperature != DeviceConfig.Temperature_None)
                .OrderByDescending(a => a.Temperature).First().Temperature : DeviceConfig.Temperature_None;

            // Readings equal to the sentinel are excluded. If none remain, the result is the
            // sentinel itself.
            T_Min = terminalDatas.Where(a => a.Temperature != DeviceConfig.Temperature_None).Count() > 0 ? terminalDatas.Where(a => a.Temperature != DeviceConfig.Temperature_None)
                .OrderBy(a => a.Temperature).First().Temperature : DeviceConfig.Temperature_None;

            // The average is truncated toward zero to one decimal, not rounded. For example, 23.47
            // becomes 23.4, and -5.68 becomes -5.6.
            T_Average = terminalDatas.Where(a => a.Temperature != DeviceConfig.Temperature_None).Count() > 0 ? Math.Truncate(terminalDatas.Where(a => a.Temperature != DeviceConfig.Temperature_None).Average(a => a.Temperature) * 10) / 10 : DeviceConfig.Temperature_None;
            // MKT is computed only while it is still the sentinel. Calling Generate again keeps
            // the earlier MKT even if the readings changed.
            if (MKT == DeviceConfig.Temperature_None)
            {
                // CalcMKT applies the same sentinel filter. When every temperature is the
                // sentinel, MKT stays the sentinel and will be computed again on the next call.
                MKT = CalcMKT(terminalDatas);
            }

            // 计算加速度值
            if (AccelerationMode == Model.AccelerationMode.Trigger)
            {
                // In trigger-event mode, statistics come only from the event list. If that list is
                // null or empty, the V_ fields keep their previous values.
                if (accelerationTriggerEventDatas != null && accelerationTriggerEventDatas.Count > 0)
                {
                    // The Count() > 0 guards make a list of only sentinel vibrations produce the
                    // sentinel, not an exception from First() or Average().
                    V_Max = accelerationTriggerEventDatas.Where(a => a.Vibration != DeviceConfig.Temperature_None).Count() > 0 ? accelerationTriggerEventDatas.Where(a => a.Vibration != DeviceConfig.Temperature_None)
                        .OrderByDescending(a => a.Vibration).First().Vibration : DeviceConfig.Temperature_None;

                    V_Min = accelerationTriggerEventDatas.Where(a => a.Vibration != DeviceConfig.Temperature_None).Count() > 0 ? accelerationTriggerEventDatas.Where(a => a.Vibration != DeviceConfig.Temperature_None)
                        .OrderBy(a => a.Vibration).First().Vibration : DeviceConfig.Temperature_None;

                    V_Average = accelerationTriggerEventDatas.Where(a => a.Vibration != DeviceConfig.Temperature_None).Count() > 0 ? Math.Truncate(accelerationTriggerEventDatas.Where(a => a.Vibration != DeviceConfig.Temperature_None).Average(a => a.Vibration) * 10) / 10 : DeviceConfig.Temperature_None;
                }
            }
            else
            {
                // In every mode other than Trigger, vibration comes from the readings. It uses the
                // same filtering and the same one-decimal truncation as temperature.
                V_Max = terminalDatas.Where(a => a.Vibration != DeviceConfig.Temperature_None).Count() > 0 ? terminalDatas.Where(a => a.Vibration != DeviceConfig.Temperature_None)
                    .OrderByDescending(a => a.Vibration).First().Vibration : DeviceConfig.Temperature_None;

                V_Min = terminalDatas.Where(a => a.Vibration != DeviceConfig.Temperature_None).Count() > 0 ? terminalDatas.Where(a => a.Vibration != DeviceConfig.Temperature_None)
                    .OrderBy(a => a.Vibration).First().Vibration : DeviceConfig.Temperature_None;

                V_Average = terminalDatas.Where(a => a.Vibration != DeviceConfig.Temperature_None).Count() > 0 ? Math.Truncate(terminalDatas.Where(a => a.Vibration != DeviceConfig.Temperature_None).Average(a => a.Vibration) * 10) / 10 : DeviceConfig.Temperature_None;
            }

            // This stores references to the caller's lists. The caller's later edits to them
            // change what the parameterless Generate and GetMarkList see.
            Datas = terminalDatas;
            AccelerationTriggerEventDatas = accelerationTriggerEventDatas;

            // These locals hide the properties of the same name. The properties change only at the
            // end of this method.
            double HT = DeviceConfig.Temperature_None;
            double LT = DeviceConfig.Temperature_None;

            // For a list built by the constructor, the single entry sets HV to HighAcceleration.
            // LV stays the sentinel unless an entry has L_Enable set.
            double HV = DeviceConfig.Temperature_None;
            double LV = DeviceConfig.Temperature_None;
            // Across all entries, the lowest enabled high limit and the highest enabled low limit
            // win. For example, highs of 8 and 6 give HT = 6, and lows of 2 and 3 give LT = 3.
            if (TemperatureAlarmList != null && TemperatureAlarmList.Count > 0)
            {
                foreach (AlarmSetting alarm in TemperatureAlarmList)
                {
                    if (alarm.H_Enable && alarm.H != DeviceConfig.Temperature_None)
                    {
                        if (HT == DeviceConfig.Temperature_None)
                        {
                            HT = alarm.H;
                        }
                        else if (alarm.H < HT)
                        {
                            HT = alarm.H;
                        }
                    }

                    if (alarm.L_Enable && alarm.L != DeviceConfig.Temperature_None)
                    {
                        if (LT == DeviceConfig.Temperature_None)
                        {
                            LT = alarm.L;
                        }
                        else if (alarm.L > LT)
                        {
                            LT = alarm.L;
                        }
                    }
                }
            }

            // Vibration limits follow the same rule: the lowest enabled high limit and the highest
            // enabled low limit win.
            if (VibrationAlarmList != null && VibrationAlarmList.Count > 0)
            {
                foreach (AlarmSetting alarm in VibrationAlarmList)
                {
                    if (alarm.H_Enable && alarm.H != DeviceConfig.Temperature_None)
                    {
                        if (HV == DeviceConfig.Temperature_None)
                        {
                            HV = alarm.H;
                        }
                        else if (alarm.H < HV)
                        {
                            HV = alarm.H;
                        }
                    }

                    if (alarm.L_Enable && alarm.L != DeviceConfig.Temperature_None)
                    {
                        if (LV == DeviceConfig.Temperature_None)
                        {
                            LV = alarm.L;
                        }
                        else if (alarm.L > LV)
                        {
                            LV = alarm.L;
                        }
                    }
                }
            }

            // The combined limits are stored for display only. HandleData_KeepAlarm below
            // evaluates each alarm entry on its own.
            this.HT = HT;
            this.LT = LT;
            this.HV = HV;
            this.LV = LV;

            // This must run after Datas and AccelerationTriggerEventDatas are assigned, because it
            // reads those properties.
            HandleData_KeepAlarm();
        }

        /// <summary>
        /// Rebuilds from the stored readings. When there are none it does nothing, which avoids the
        /// index 0 access in the overload.
        /// </summary>
        public void Generate()
        {
            if (Datas != null && Datas.Count > 0)
            {
                Generate(Datas, AccelerationTriggerEventDatas);
            }
        }

        /// <summary>
        /// 报警(普通模式)
        /// </summary>
        private void HandleData_Alarm()
        {
            // 温度数据报警处理
            long HT_CreateTime = 0;
            // Here, unlike the persistent handlers, the counts are individual readings past the
            // combined limit, not runs, and no delay is applied.
            int HT_Count = 0;
            long LT_CreateTime = 0;
            int LT_Count = 0;

            // 加速度数据报警处理
            long HV_CreateTime = 0;
            int HV_Count = 0;
            long LV_CreateTime = 0;
            int LV_Count = 0;

            // One flag covers all four limits, so any single out-of-range reading is enough to
            // raise Status.
            bool isAlarm = false;

            // Checks each reading against the combined limits HT/LT/HV/LV with no delay. A single
            // reading beyond a limit counts.
            foreach (TerminalData data in this.Datas)
            {
                // 温度
                if (data.Temperature != DeviceConfig.Temperature_None)
                {
                    if (HT != DeviceConfig.Temperature_None && data.Temperature > HT)
                    {
                        // A marked reading stays marked as MarkAlarm instead of losing its mark to
                        // Alarm_H or Alarm_L.
                        if (data.DataTypeID == DataType.Mark || data.DataTypeID == DataType.MarkAlarm)
                        {
                            data.DataTypeID = DataType.MarkAlarm;
                        }
                        else
                        {
                            data.DataTypeID = DataType.Alarm_H;
                        }

                        if (HT_CreateTime == 0)
                        {
                            HT_CreateTime = data.CreateTime;
                        }

                        HT_Count++;

                        isAlarm = true;
                    }

                    if (LT != DeviceConfig.Temperature_None && data.Temperature < LT)
                    {
                        if (data.DataTypeID == DataType.Mark || data.DataTypeID == DataType.MarkAlarm)
                        {
                            data.DataTypeID = DataType.MarkAlarm;
                        }
                        else
                        {
                            data.DataTypeID = DataType.Alarm_L;
                        }

                        if (LT_CreateTime == 0)
                        {
                            LT_CreateTime = data.CreateTime;
                        }

                        LT_Count++;

                        isAlarm = true;
                    }
                }

                // 加速度
                if (data.Vibration != DeviceConfig.Temperature_None)
                {
                    // A reading can match both a temperature and a vibration limit. The vibration
                    // branch runs later, so a mark it sets overwrites the temperature mark unless
                    // the reading was marked.
                    if (HV != DeviceConfig.Temperature_None && data.Vibration > HV)
                    {
                        if (data.DataTypeID == DataType.Mark || data.DataTypeID == DataType.MarkAlarm)
                        {
                            data.DataTypeID = DataType.MarkAlarm;
                        }
                        else
                        {
                            data.DataTypeID = DataType.Alarm_H;
                        }

                        if (HV_CreateTime == 0)
                        {
                            HV_CreateTime = data.CreateTime;
                        }

                        HV_Count++;

                        isAlarm = true;
                    }

                    if (LV != DeviceConfig.Temperature_None && data.Vibration < LV)
                    {
                        if (data.DataTypeID == DataType.Mark || data.DataTypeID == DataType.MarkAlarm)
                        {
                            data.DataTypeID = DataType.MarkAlarm;
                        }
                        else
                        {
                            data.DataTypeID = DataType.Alarm_L;
                        }

                        if (LV_CreateTime == 0)
                        {
                            LV_CreateTime = data.CreateTime;
                        }

                        LV_Count++;

                        isAlarm = true;
                    }
                }
            }

            if (isAlarm)
            {
                // Status is only ever raised to 1 here, never reset to 0.
                this.Status = ReportStatus.Alarm;
            }

            // This layout has only two slots: 0 for the high limit and 1 for the low limit.
            // HandleData_KeepAlarm uses four slots instead.
            TempAlarmInfo = new string[2][];
            VAlarmInfo = new string[2][];

            if (HT != DeviceConfig.Temperature_None)
            {
                // A negative delay shows as "--". A missing alarm list shows a zero delay.
                long HT_DelayTime = 0;
                if (TemperatureAlarmList != null && TemperatureAlarmList.Count > 0)
                {
                    // The delay shown comes from the first alarm entry only.
                    HT_DelayTime = TemperatureAlarmList[0].H_DelayTime;
                }

                // The duration column assumes the counted readings are LogInterval apart. For
                // example, LogInterval 300 and a count of 4 give 900 seconds, shown as "00:15:00".
                // The first alarm time stays "0" when no reading exceeded the limit.
                TempAlarmInfo[0] = new string[] {
                    Properties.Resources.l_224 + " " + GetStringTemperature(HT) + GetTemperatureUnit(),
                    HT_DelayTime >= 0 ? TimeSpan.FromSeconds(HT_DelayTime).ToString() : "--",
                    "--",
                    HT_CreateTime.ToString(),
                    HT_Count > 0 ? TimeSpan.FromSeconds(LogInterval * (HT_Count - 1)).ToString() : TimeSpan.FromSeconds(0).ToString(),
                    HT_Count.ToString(),
                    HT_Count > 0 ? "1" : "0",
                    HT_Count > 0 ? Properties.Resources.l_226 : Properties.Resources.l_227
                };
            }

            if (LT != DeviceConfig.Temperature_None)
            {
                long LT_DelayTime = 0;
                if (TemperatureAlarmList != null && TemperatureAlarmList.Count > 0)
                {
                    LT_DelayTime = TemperatureAlarmList[0].L_DelayTime;
                }

                TempAlarmInfo[1] = new string[] {
                    Properties.Resources.l_225 + " " + GetStringTemperature(LT) + GetTemperatureUnit(),
                    LT_DelayTime >= 0 ? TimeSpan.FromSeconds(LT_DelayTime).ToString() : "--",
                    "--",
                    LT_CreateTime.ToString(),
                    LT_Count > 0 ? TimeSpan.FromSeconds(LogInterval * (LT_Count - 1)).ToString() : TimeSpan.FromSeconds(0).ToString(),
                    LT_Count.ToString(),
                    LT_Count > 0 ? "1" : "0",
                    LT_Count > 0 ? Properties.Resources.l_226 : Properties.Resources.l_227
                };
            }

            if (HV != DeviceConfig.Temperature_None)
            {
                // The vibration delay is fixed at zero here, so it always shows as "00:00:00".
                long HV_DelayTime = 0;

                // The limit is written with default double formatting, not through
                // GetStringVibration.
                VAlarmInfo[0] = new string[] {
                    Properties.Resources.l_224 + " " + this.HV.ToString()+"g",
                    HV_DelayTime >= 0 ? TimeSpan.FromSeconds(HV_DelayTime).ToString() : "--",
                    "--",
                    HV_CreateTime.ToString(),
                    HV_Count > 0 ? TimeSpan.FromSeconds(LogInterval * (HV_Count - 1)).ToString() : TimeSpan.FromSeconds(0).ToString(),
                    HV_Count.ToString(),
                    HV_Count > 0 ? "1" : "0",
                    HV_Count > 0 ? Properties.Resources.l_226 : Properties.Resources.l_227
                };
            }

            if (LV != DeviceConfig.Temperature_None)
            {
                long LV_DelayTime = 0;

                VAlarmInfo[1] = new string[] {
                    Properties.Resources.l_225 + " " + this.LV.ToString() + "g",
                    LV_DelayTime >= 0 ? TimeSpan.FromSeconds(LV_DelayTime).ToString() : "--",
                    "--",
                    LV_CreateTime.ToString(),
                    LV_Count > 0 ? TimeSpan.FromSeconds(LogInterval * (LV_Count - 1)).ToString() : TimeSpan.FromSeconds(0).ToString(),
                    LV_Count.ToString(),
                    LV_Count > 0 ? "1" : "0",
                    LV_Count > 0 ? Properties.Resources.l_226 : Properties.Resources.l_227
                };
            }
        }

        /// <summary>
        /// 报警(持续报警模式)
        /// </summary>
        private void HandleData_KeepAlarm()
        {
            // Slot layout: 0 = H2, 1 = H1, 2 = L1, 3 = L2. Slots are filled as slot = index_H - 1
            // or index_L - 1.
            TempAlarmInfo = new string[4][];
            // Because the arrays are rebuilt on every call, a slot whose limit is disabled or
            // missing stays null even if an earlier call filled it.
            VAlarmInfo = new string[4][];

            // Temperature entries are evaluated before vibration entries. Where both mark the same
            // reading, the vibration mark written later is the one that remains.
            if (TemperatureAlarmList != null && TemperatureAlarmList.Count > 0)
            {
                if (TemperatureAlarmList.Count > 0)
                {
                    // The first entry fills slots 1 (high) and 2 (low). The second entry fills
                    // slots 0 (high) and 3 (low). Entries after the second are ignored.
                    HandleData_KeepAlarm_Temperature(TemperatureAlarmList[0], 1, 2, 3);
                }

                if (TemperatureAlarmList.Count > 1)
                {
                    HandleData_KeepAlarm_Temperature(TemperatureAlarmList[1], 2, 1, 4);
                }
            }

            // A list built by the constructor has one entry, so at most slots 1 and 2 of
            // VAlarmInfo are filled.
            if (VibrationAlarmList != null && VibrationAlarmList.Count > 0)
            {
                if (VibrationAlarmList.Count > 0)
                {
                    HandleData_KeepAlarm_Vibration(VibrationAlarmList[0], 1, 2, 3);
                }

                if (VibrationAlarmList.Count > 1)
                {
                    HandleData_KeepAlarm_Vibration(VibrationAlarmList[1], 2, 1, 4);
                }
            }
        }

        /// <summary>
        /// 温度持续报警处理
        /// </summary>
        /// <param name="alarm"></param>
        /// <param name="index"></param>
        private void HandleData_KeepAlarm_Temperature(AlarmSetting alarm, int index, int index_H, int index_L)
        {
            // 报警时间
            long HT_CreateTime = 0;
            // A value of 0 means no reading has crossed the delay yet. The value is written into
            // the row as a raw timestamp string.
            long LT_CreateTime = 0;

            if (alarm.H_Enable && alarm.H != DeviceConfig.Temperature_None)
            {
                // list_Alarm holds the current unbroken run of readings past the limit. count is
                // the running total of such readings across the whole log and is never reset.
                List<TerminalData> list_Alarm = new List<TerminalData>();
                int count = 0;
                // This counts runs that start past the limit, whether or not they ever outlast the
                // delay. So the count can be above zero while the row's alarm flag is "0".
                int HT_Count = 0;

                bool isAlarm = false;
                // The delay logic assumes consecutive readings are LogInterval apart, because
                // elapsed time is derived from counts, not from CreateTime values.
                for (int i = 0; i < Datas.Count; i++)
                {
                    TerminalData data = Datas[i];
                    // A sentinel reading neither extends nor breaks the current run.
                    if (data.Temperature != DeviceConfig.Temperature_None)
                    {
                        if (data.Temperature > alarm.H)
                        {
                            count++;
                            // A new run starts here, so HT_Count counts separate excursions rather
                            // than readings.
                            if (list_Alarm.Count == 0)
                            {
                                HT_Count++;
                            }
                            list_Alarm.Add(data);

                            // Example of the persistent type with LogInterval 60 and H_DelayTime
                            // 120: in a run, the first reading gives 60 and the second gives 120,
                            // and neither is greater than 120. The third gives 180 and alarms, as
                            // does every later reading in that run. The first two readings stay
                            // unmarked.
                            if (alarm.H_AlarmType == (int)TemperatureAlarmType.Persistent)
                            {
                                // 持续时间外插方式
                                if (list_Alarm.Count * LogInterval > alarm.H_DelayTime)
                                {
                                    // The alarm time is that of the reading that first crosses the
                                    // delay, not the start of its run.
                                    if (HT_CreateTime == 0)
                                    {
                                        HT_CreateTime = data.CreateTime;
                                    }

                                    isAlarm = true;

                                    if (data.DataTypeID == DataType.Mark || data.DataTypeID == DataType.MarkAlarm)
                                    {
                                        data.DataTypeID = DataType.MarkAlarm;
                                    }
                                    else
                                    {
                                        data.DataTypeID = DataType.Alarm_H;
                                    }
                                }
                            }
                            else
                            {
                                // 累计时间外插方式
                                if (count * LogInterval > alarm.H_DelayTime)
                                {
                                    // Example of the cumulative type with LogInterval 60 and delay
                                    // 120: readings past the limit at positions 2, 5 and 9 give
                                    // count 1, 2 and 3. Position 9 alarms because 180 > 120, even
                                    // though the three readings are far apart.
                                    if (HT_CreateTime == 0)
                                    {
                                        HT_CreateTime = data.CreateTime;
                                    }

                                    isAlarm = true;

                                    if (data.DataTypeID == DataType.Mark || data.DataTypeID == DataType.MarkAlarm)
                                    {
                                        data.DataTypeID = DataType.MarkAlarm;
                                    }
                                    else
                                    {
                                        data.DataTypeID = DataType.Alarm_H;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A reading within the limit ends the run, which restarts the
                            // duration-mode delay.
                            list_Alarm.Clear();
                        }
                    }
                }

                // With a delay of 0, any single reading past the limit alarms, because count ×
                // LogInterval > 0. With LogInterval 0, a non-negative delay is never exceeded.
                if (isAlarm)
                {
                    this.Status = ReportStatus.Alarm;
                }

                // The row goes into slot index_H - 1. The duration column uses count, the total
                // readings past the limit across the whole log, not the longest run. For example,
                // count 5 with LogInterval 60 shows "00:04:00".
                TempAlarmInfo[index_H - 1] = new string[] {
                    "H" + index.ToString() + ":" + Properties.Resources.l_224 + " " + GetStringTemperature(alarm.H) + GetTemperatureUnit(),
                    TimeSpan.FromSeconds(alarm.H_DelayTime).ToString(),
                    alarm.H_AlarmType == 1 ? Properties.Resources.l_442 : Properties.Resources.l_441,
                    HT_CreateTime.ToString(),
                    count > 0 ? TimeSpan.FromSeconds(LogInterval * (count - 1)).ToString() : TimeSpan.FromSeconds(0).ToString(),
                    HT_Count.ToString(),
                    isAlarm ? "1" : "0",
                    isAlarm ? Properties.Resources.l_226 : Properties.Resources.l_227
                };
            }

            // The low limit uses the same logic mirrored, with "<" and Alarm_L.
            if (alarm.L_Enable && alarm.L != DeviceConfig.Temperature_None)
            {
                List<TerminalData> list_Alarm = new List<TerminalData>();
                int count = 0;
                int LT_Count = 0;
                bool isAlarm = false;
                for (int i = 0; i < Datas.Count; i++)
                {
                    TerminalData data = Datas[i];
                    if (data.Temperature != DeviceConfig.Temperature_None)
                    {
                        if (data.Temperature < alarm.L)
                        {
                            count++;
                            if (list_Alarm.Count == 0)
                            {
                                LT_Count++;
                            }
                            list_Alarm.Add(data);

                            // Example of the persistent low limit with LogInterval 30 and
                            // L_DelayTime 60: the third consecutive reading below L is the first
                            // to alarm (90 > 60).
                            if (alarm.L_AlarmType == (int)TemperatureAlarmType.Persistent)
                            {
                                // 持续时间外插方式
                                if (list_Alarm.Count * LogInterval > alarm.L_DelayTime)
                                {
                                    if (LT_CreateTime == 0)
                                    {
                                        LT_CreateTime = data.CreateTime;
                                    }

                                    isAlarm = true;

                                    if (data.DataTypeID == DataType.Mark || data.DataTypeID == DataType.MarkAlarm)
                                    {
                                        data.DataTypeID = DataType.MarkAlarm;
                                    }
                                    else
                                    {
                                        data.DataTypeID = DataType.Alarm_L;
                                    }
                                }
                            }
                            else
                            {
                                // 累计时间外插方式
                                if (count * LogInterval > alarm.L_DelayTime)
                                {
                                    if (LT_CreateTime == 0)
                                    {
                                        LT_CreateTime = data.CreateTime;
                                    }

                                    isAlarm = true;

                                    if (data.DataTypeID == DataType.Mark || data.DataTypeID == DataType.MarkAlarm)
                                    {
                                        data.DataTypeID = DataType.MarkAlarm;
                                    }
                                    else
                                    {
                                        data.DataTypeID = DataType.Alarm_L;
                                    }
                                }
                            }

                        }
                        else
                        {
                            list_Alarm.Clear();
                        }
                    }
                }

                if (isAlarm)
                {
                    this.Status = ReportStatus.Alarm;
                }

                // The isAlarm flag, not the run count, decides the "1"/"0" column and the status
                // text.
                TempAlarmInfo[index_L - 1] = new string[] {
                    "L" + index.ToString() + ":" + Properties.Resources.l_225 + " " + GetStringTemperature(alarm.L) + GetTemperatureUnit(),
                    TimeSpan.FromSeconds(alarm.L_DelayTime).ToString(),
                    alarm.L_AlarmType == 1 ? Properties.Resources.l_442 : Properties.Resources.l_441,
                    LT_CreateTime.ToString(),
                    count > 0 ? TimeSpan.FromSeconds(LogInterval * (count - 1)).ToString() : TimeSpan.FromSeconds(0).ToString(),
                    LT_Count.ToString(),
                    isAlarm ? "1" : "0",
                    isAlarm ? Properties.Resources.l_226 : Properties.Resources.l_227
                };
            }
        }

        /// <summary>
        /// 振动持续报警处理
        /// </summary>
        /// <param name="alarm"></param>
        /// <param name="index"></param>
        private void HandleData_KeepAlarm_Vibration(AlarmSetting alarm, int index, int index_H, int index_L)
        {
            // Mode 1 reads trigger events. Those events are not TerminalData, so no reading is
            // marked here. The delay and alarm type are shown but not applied, and the duration is
            // always zero.
            if (AccelerationMode == Model.AccelerationMode.Trigger)
            {
                // 报警时间
                long HV_CreateTime = 0;
                long LV_CreateTime = 0;
                // Each event past the limit counts on its own here. There is no run tracking, so
                // the high count equals the number of qualifying events.
                if (alarm.H_Enable && alarm.H != DeviceConfig.Temperature_None)
                {
                    int HV_Count = 0;

                    bool isAlarm = false;
                    // The null check sits in the loop condition, so a null event list simply
                    // yields zero counts and no alarm.
                    for (int i = 0; AccelerationTriggerEventDatas != null && i < AccelerationTriggerEventDatas.Count; i++)
                    {
                        AccelerationTriggerEventData data = AccelerationTriggerEventDatas[i];
                        // Sentinel vibrations are skipped. Other events count only when strictly
                        // above the limit, so an event equal to H does not alarm.
                        if (data.Vibration != DeviceConfig.Temperature_None && data.Vibration > alarm.H)
                        {
                            HV_Count++;

                            if (HV_CreateTime == 0)
                            {
                                HV_CreateTime = data.CreateTime;
                            }

                            isAlarm = true;
                        }
                    }

                    if (isAlarm)
                    {
                        this.Status = ReportStatus.Alarm;
                    }

                    // This is filled even when the event list is null, showing zero counts, "0" as
                    // the alarm time and the no-alarm status text.
                    VAlarmInfo[index_H - 1] = new string[] {
                        "H" + index.ToString() + ":" +  Properties.Resources.l_224 + " " + GetStringVibration(alarm.H) + "g",
                        TimeSpan.FromSeconds(alarm.H_DelayTime).ToString(),
                        alarm.H_AlarmType == 1 ? Properties.Resources.l_442 : Properties.Resources.l_441,
                        HV_CreateTime.ToString(),
                        TimeSpan.FromSeconds(0).ToString(),
                        HV_Count.ToString(),
                        isAlarm ? "1" : "0",
                        isAlarm ? Properties.Resources.l_226 : Properties.Resources.l_227
                    };
                }

                if (alarm.L_Enable && alarm.L != DeviceConfig.Temperature_None)
                {
                    int LV_Count = 0;

                    bool isAlarm = false;
                    for (int i = 0; AccelerationTriggerEventDatas != null && i < AccelerationTriggerEventDatas.Count; i++)
                    {
                        AccelerationTriggerEventData data = AccelerationTriggerEventDatas[i];
                        // Events strictly below L count. Those equal to L do not.
                        if (data.Vibration != DeviceConfig.Temperature_None && data.Vibration < alarm.L)
                        {
                            LV_Count++;

                            if (LV_CreateTime == 0)
                            {
                                LV_CreateTime = data.CreateTime;
                            }

                            isAlarm = true;
                        }
                    }

                    if (isAlarm)
                    {
                        this.Status = ReportStatus.Alarm;
                    }

                    VAlarmInfo[index_L - 1] = new string[] {
                        "L" + index.ToString() + ":" + Properties.Resources.l_225 + " " + GetStringVibration(alarm.L) + "g",
                        TimeSpan.FromSeconds(alarm.L_DelayTime).ToString(),
                        alarm.L_AlarmType == 1 ? Properties.Resources.l_442 : Properties.Resources.l_441,
                        LV_CreateTime.ToString(),
                        TimeSpan.FromSeconds(0).ToString(),
                        LV_Count.ToString(),
                        isAlarm ? "1" : "0",
                        isAlarm ? Properties.Resources.l_226 : Properties.Resources.l_227
                    };
                }
            }
            else
            {
                // 报警时间
                long V_HCreateTime = 0;
                long V_LCreateTime = 0;
                // In other modes each vibration reading past the limit alarms immediately. The
                // configured delay is only displayed.
                if (alarm.H_Enable && alarm.H != DeviceConfig.Temperature_None)
                {
                    int V_HCount = 0;

                    bool isAlarm = false;
                    // Datas is the list Generate stored just before calling HandleData_KeepAlarm,
                    // so it is not null here.
                    for (int i = 0; i < Datas.Count; i++)
                    {
                        TerminalData data = Datas[i];
                        // Every reading past the limit counts and is marked. Unlike temperature,
                        // there is no run grouping, so the count equals the number of readings.
                        if (data.Vibration != DeviceConfig.Temperature_None && data.Vibration > alarm.H)
                        {
                            V_HCount++;

                            if (V_HCreateTime == 0)
                            {
                                V_HCreateTime = data.CreateTime;
                            }

                            isAlarm = true;

                            // The vibration pass runs after the temperature pass. A reading
                            // already set to Alarm_H or Alarm_L by temperature is overwritten
                            // here, but Mark and MarkAlarm readings become MarkAlarm.
                            if (data.DataTypeID == DataType.Mark || data.DataTypeID == DataType.MarkAlarm)
                            {
                                data.DataTypeID = DataType.MarkAlarm;
                            }
                            else
                            {
                                data.DataTypeID = DataType.Alarm_H;
                            }
                        }
                    }

                    if (isAlarm)
                    {
                        this.Status = ReportStatus.Alarm;
                    }

                    VAlarmInfo[index_H - 1] = new string[] {
                        "H" + index.ToString() + ":" +  Properties.Resources.l_224 + " " + GetStringVibration(alarm.H) + "g",
                        TimeSpan.FromSeconds(alarm.H_DelayTime).ToString(),
                        alarm.H_AlarmType == 1 ? Properties.Resources.l_442 : Properties.Resources.l_441,
                        V_HCreateTime.ToString(),
                        TimeSpan.FromSeconds(0).ToString(),
                        V_HCount.ToString(),
                        isAlarm ? "1" : "0",
                        isAlarm ? Properties.Resources.l_226 : Properties.Resources.l_227
                    };
                }

                if (alarm.L_Enable && alarm.L != DeviceConfig.Temperature_None)
                {
                    int V_LCount = 0;

                    bool isAlarm = false;
                    for (int i = 0; i < Datas.Count; i++)
                    {
                        TerminalData data = Datas[i];
                        // Strictly below L only. A reading equal to the limit is left unmarked.
                        if (data.Vibration != DeviceConfig.Temperature_None && data.Vibration < alarm.L)
                        {
                            V_LCount++;

                            if (V_LCreateTime == 0)
                            {
                                V_LCreateTime = data.CreateTime;
                            }

                            isAlarm = true;

                            if (data.DataTypeID == DataType.Mark || data.DataTypeID == DataType.MarkAlarm)
                            {
                                data.DataTypeID = DataType.MarkAlarm;
                            }
                            else
                            {
                                data.DataTypeID = DataType.Alarm_L;
                            }
                        }
                    }

                    if (isAlarm)
                    {
                        this.Status = ReportStatus.Alarm;
                    }

                    VAlarmInfo[index_L - 1] = new string[] {
                        "L" + index.ToString() + ":" + Properties.Resources.l_225 + " " + GetStringVibration(alarm.L) + "g",
                        TimeSpan.FromSeconds(alarm.L_DelayTime).ToString(),
                        alarm.L_AlarmType == 1 ? Properties.Resources.l_442 : Properties.Resources.l_441,
                        V_LCreateTime.ToString(),
                        TimeSpan.FromSeconds(0).ToString(),
                        V_LCount.ToString(),
                        isAlarm ? "1" : "0",
                        isAlarm ? Properties.Resources.l_226 : Properties.Resources.l_227
                    };
                }
            }
        }

        /// <summary>
        /// 标记的数据
        /// </summary>
        /// <returns></returns>
        public List<TerminalData> GetMarkList()
        {
            // Returns a new list that holds the same TerminalData objects, in reading order. If
            // Datas is null, the foreach throws NullReferenceException.
            List<TerminalData> list = new List<TerminalData>();
            foreach (var data in this.Datas)
            {
                // Marked readings that later alarmed have become MarkAlarm and are still included.
                if (data.DataTypeID == DataType.Mark || data.DataTypeID == DataType.MarkAlarm)
                {
                    list.Add(data);
                }
            }

            return list;
        }

        /// <summary>
        /// 计算MKT值
        /// </summary>
        /// <param name="list">温度值列表</param>
        /// <returns></returns>
        public static double CalcMKT(List<TerminalData> list)
        {
            // The sentinel is returned for a null or empty list, for a list of only sentinel
            // temperatures, and when the try block throws.
            double MKT = DeviceConfig.Temperature_None;

            if (list == null || list.Count == 0)
            {
                return MKT;
            }

            try
            {
                // This is a filtered copy, so the average below divides by the count of real
                // readings only.
                List<TerminalData> list_temp = list.Where(a => a.Temperature != DeviceConfig.Temperature_None).ToList();
                // With no temperature reading MKT stays the sentinel.
                if (list_temp.Count == 0)
                {
                    return MKT;
                }
                double sum = 0;
                for (int i = 0; i < list_temp.Count; i++)
                {
                    double temp = list_temp[i].Temperature;
                    // Readings are in °C: to kelvin, then e^(-ΔH/RT) with ΔH/R = 10000 K.
                    temp += 273.1;
                    // For example, 20 °C gives 293.1 K. -10000 / 293.1 is about -34.118, and its
                    // exponent is about 1.5e-15. Warmer readings give much larger terms and so
                    // dominate the sum.
                    temp = -(10000 / temp);
                    temp = Math.Exp(temp);
                    sum += temp;
                }

                // Worked example for readings 20 and 30. The terms are e^-34.118 and e^-32.992,
                // and their mean is e^-32.992 × 0.6622. The log is about -33.4045, -10000 divided
                // by that gives 299.361 K, and that is 26.261 °C. It is cut to 26.2, above the
                // arithmetic mean of 25.
                double mkt = sum / list_temp.Count;
                mkt = Math.Log(mkt);
                mkt = -10000 / mkt;

                mkt -= 273.1;

                // Rounded to six places before the cut, so that a steady 20 (19.99999…) stays 20.0.
                MKT = Math.Truncate(Math.Round(mkt * 10, 6)) / 10;
            }
            catch (Exception)
            {

            }

            return MKT;
        }

        /// <summary>
        /// 计算MKT值
        /// </summary>
        /// <param name="list">温度值列表</param>
        /// <returns></returns>
        public static double CalcMKT_TS(List<TerminalData> list)
        {
            // Unlike CalcMKT, this starts at 0, not the sentinel, so a null list returns 0 once
            // the exception from Where is caught.
            double deltRH = 10000, tempTotal = 0, count = 0, MKT = 0;
            try
            {
                // This treats each Temperature as hundredths of a degree, because (T + 27310) /
                // 100 equals T / 100 + 273.1. For example, 2000 becomes 293.1 K.
                foreach (TerminalData terminalData in list.Where(a => a.Temperature != DeviceConfig.Temperature_None).ToList())
                {
                    tempTotal += Math.Exp(-deltRH / ((terminalData.Temperature + 27310) / 100));
                    count++;
                }
                // With no non-sentinel readings, count is 0 and 0 / 0 is NaN. Log and Round pass
                // NaN through without throwing, so NaN is returned.
                double avgLn = Math.Log((tempTotal / count));
                // Multiplying by 100 returns the result in the same hundredths scale as the input.
                // Math.Round then keeps one decimal of that scaled value, using banker's rounding
                // on ties.
                MKT = (deltRH / -avgLn - 273.1) * 100;
                MKT = Math.Round(MKT, 1);
            }
            catch { }

            return MKT;
        }

        /// <summary>
        /// 获取温度值，保留小数点后1位，截断
        /// </summary>
        /// <param name="temperature"></param>
        /// <returns></returns>
        public double GetTemperature(double temperature)
        {
            // Truncates toward zero, so 36.99 becomes 36.9 and -0.05 becomes -0.0.
            return Math.Truncate(temperature * 10) / 10;
        }

        /// <summary>
        /// Returns "--" for the sentinel, so a missing limit displays as a dash.
        /// </summary>
        public string GetStringTemperature(double temperature)
        {
            if (temperature == DeviceConfig.Temperature_None)
            {
                return "--";
            }

            // Truncation comes before "F1", so 23.47 shows as "23.4", not "23.5". The decimal
            // separator follows the current culture.
            return GetTemperature(temperature).ToString("F1");
        }

        public string GetTemperatureUnit()
        {
            // 1 selects Fahrenheit. Every other value shows Celsius.
            if (this.TemperatureUnit == 1)
            {
                return "℉";
            }

            return "℃";
        }

        public string GetStringVibration(double vibration)
        {
            // The vibration sentinel check uses the same Temperature_None value as temperatures.
            if (vibration == DeviceConfig.Temperature_None)
            {
                return "--";
            }

            // "F1" rounds to one decimal, whereas temperatures are truncated first.
            return vibration.ToString("F1");
        }

        public string GetDeviceTypeName()
        {
            return Device.GetDeviceTypeName(this.DType);
        }

        public Object Clone()
        {
            // This is a shallow copy. Datas, the alarm lists and the alarm info arrays stay shared
            // with the original.
            return this.MemberwiseClone();
        }
    }
}
