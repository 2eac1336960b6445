using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using VibrationManage.Model;

namespace VibrationManage
{
    /// <summary>
    /// Edits the logger's two alarm levels, each a low and a high limit with its own enable flag,
    /// type and delay. It works on clones, so the caller's list changes only when it takes
    /// _AlarmSettingList after OK.
    /// </summary>
    public partial class AlarmSettingWindow : Window
    {
        public List<AlarmSetting> _AlarmSettingList;
        private List<AlarmSetting> _List = new List<AlarmSetting>();
        private double _Min;
        private double _Max;
        private string _Unit;
        // Indexed level * 2 for low and level * 2 + 1 for high.
        private CheckBox[] _Enables;
        private TextBox[] _Limits;
        private ComboBox[] _Types;
        private TextBox[] _Delays;

        /// <summary>
        /// unit 1 is ℉, any other value ℃. The limit range is the one GetConfig checks for the
        /// device type and unit.
        /// </summary>
        public AlarmSettingWindow(DeviceType deviceType, string name, int unit, List<AlarmSetting> alarmSettingList)
        {
            InitializeComponent();
            if (deviceType == DeviceType.TDL06)
            {
                _Min = -40;
                _Max = unit == 1 ? 185 : 85;
            }
            else
            {
                _Min = unit == 1 ? -22 : -30;
                _Max = unit == 1 ? 140 : 60;
            }
            _Unit = unit == 1 ? "℉" : "℃";
            Title = name + " Alarm Setting";
            txtLimit.Text = "Limit [" + _Min + "-" + _Max + "]" + _Unit;

            if (alarmSettingList != null)
            {
                foreach (AlarmSetting item in alarmSettingList)
                {
                    _List.Add((AlarmSetting)item.Clone());
                }
            }
            // A level the list lacks starts disabled.
            while (_List.Count < 2)
            {
                _List.Add(new AlarmSetting());
            }

            _Enables = new CheckBox[] { ccbL1, ccbH1, ccbL2, ccbH2 };
            _Limits = new TextBox[] { txtL1, txtH1, txtL2, txtH2 };
            _Types = new ComboBox[] { cbbL1, cbbH1, cbbL2, cbbH2 };
            _Delays = new TextBox[] { txtL1Delay, txtH1Delay, txtL2Delay, txtH2Delay };
            for (int level = 0; level < 2; level++)
            {
                AlarmSetting item = _List[level];
                ShowSide(level * 2, item.L_Enable, item.L, item.L_AlarmType, item.L_DelayTime);
                ShowSide(level * 2 + 1, item.H_Enable, item.H, item.H_AlarmType, item.H_DelayTime);
            }
        }

        private void ShowSide(int index, bool enable, double limit, int alarmType, long delayTime)
        {
            _Enables[index].IsChecked = enable;
            _Limits[index].Text = limit != DeviceConfig.Temperature_None ? limit.ToString() : "";
            // 0 continuous, 1 cumulative.
            _Types[index].Items.Add(Properties.Resources.l_441);
            _Types[index].Items.Add(Properties.Resources.l_442);
            _Types[index].SelectedIndex = alarmType == 1 ? 1 : 0;
            _Delays[index].Text = delayTime.ToString();
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                for (int level = 0; level < 2; level++)
                {
                    AlarmSetting item = _List[level];
                    int l = level * 2;
                    int h = level * 2 + 1;
                    item.L_Enable = _Enables[l].IsChecked == true;
                    item.H_Enable = _Enables[h].IsChecked == true;
                    // A disabled side keeps its old values; the logger ignores them. The delay is
                    // whole seconds, stored by the logger as an unsigned 32-bit number.
                    if (item.L_Enable)
                    {
                        item.L = Convert.ToDouble(_Limits[l].Text.Trim());
                        item.L_AlarmType = _Types[l].SelectedIndex;
                        item.L_DelayTime = Convert.ToUInt32(_Delays[l].Text.Trim());
                    }
                    if (item.H_Enable)
                    {
                        item.H = Convert.ToDouble(_Limits[h].Text.Trim());
                        item.H_AlarmType = _Types[h].SelectedIndex;
                        item.H_DelayTime = Convert.ToUInt32(_Delays[h].Text.Trim());
                    }
                    if ((item.L_Enable && (item.L < _Min || item.L > _Max))
                        || (item.H_Enable && (item.H < _Min || item.H > _Max))
                        || (item.L_Enable && item.H_Enable && item.L >= item.H))
                    {
                        MessageBox.Show(Properties.Resources.l_157 + " [" + _Min + "-" + _Max + "]" + _Unit + "！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        return;
                    }
                }
                _AlarmSettingList = _List;
                DialogResult = true;
            }
            catch (Exception)
            {
                // A limit or delay that is not a number.
                MessageBox.Show(Properties.Resources.l_169, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
