/*
 * Provides small form helpers. Three methods fill combo boxes with zero-padded number strings for
 * years, months, days or a 0-to-max range, and each selects the first item. GetTime splits a count
 * of seconds into hours, minutes and seconds, and GetTimeString formats that split as HH:mm:ss.
 */
using System.Windows;
using System.Windows.Controls;
using VibrationManage.Model;
using VibrationManage.Utils;
using System.Windows.Controls.Primitives;
namespace VibrationManage
{
    public partial class MainWindow : System.Windows.Window
    {
        private void SetComboBoxYear(ComboBox cbb, int begin, int end)
        {
            // Both bounds are included: begin 2020 and end 2025 give six items, "2020" to "2025".
            // If end is less than begin - 1, the array size is negative and the allocation throws.
            string[] years = new string[end - begin + 1];
            for (int i = 0; i <= end - begin; i++)
            {
                years[i] = (begin + i).ToString().PadLeft(4, '0');
            }
            cbb.ItemsSource = years;
            cbb.SelectedIndex = 0;
        }

        private void SetComboBoxMonth(ComboBox cbb)
        {
            // Days always run from 01 to 31, whatever month is chosen.
            string[] months = new string[12];
            for (int i = 0; i < 12; i++)
            {
                months[i] = (i + 1).ToString().PadLeft(2, '0');
            }
            cbb.ItemsSource = months;
            cbb.SelectedIndex = 0;
        }

        private void SetComboBoxDay(ComboBox cbb)
        {
            string[] days = new string[31];
            for (int i = 0; i < 31; i++)
            {
                days[i] = (i + 1).ToString().PadLeft(2, '0');
            }
            cbb.ItemsSource = days;
            cbb.SelectedIndex = 0;
        }

        /// <summary>
        /// 下拉框0-max
        /// </summary>
        /// <param name="cbb"></param>
        private void SetComboBox(ComboBox cbb, int max)
        {
            // For max 5 the items are "00" to "05". Values of 100 or more keep all their digits,
            // because PadLeft never shortens a string.
            string[] items = new string[max + 1];
            for (int i = 0; i <= max; i++)
            {
                items[i] = i.ToString().PadLeft(2, '0');
            }
            cbb.ItemsSource = items;
            cbb.SelectedIndex = 0;
        }

        /// <summary>
        /// 转换时间返回数组 0-小时 1-分 2-秒
        /// </summary>
        /// <param name="totalSeconds"></param>
        /// <returns></returns>
        public int[] GetTime(int totalSeconds)
        {
            int[] time = new int[3];
            // Integer division truncates. For 3725 seconds, hours = 3725/3600 = 1, minutes =
            // (3725-3600)/60 = 2, and seconds = 3725-3600-120 = 5.
            time[0] = totalSeconds / 60 / 60;
            time[1] = (totalSeconds - time[0] * 60 * 60) / 60;
            time[2] = totalSeconds - time[0] * 60 * 60 - time[1] * 60;
            return time;
        }

        /// <summary>
        /// 转换时间返回字符串
        /// </summary>
        /// <param name="totalSeconds"></param>
        /// <returns></returns>
        public string GetTimeString(int totalSeconds)
        {
            int[] time = GetTime(totalSeconds);
            // Hours are not capped: 360000 seconds gives "100:00:00", since PadLeft only pads
            // values that are shorter than two characters.
            return time[0].ToString().PadLeft(2, '0') + ":" + time[1].ToString().PadLeft(2, '0') + ":" +
                   time[2].ToString().PadLeft(2, '0');
        }
    }
}
