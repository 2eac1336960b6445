/*
 * Dialog that edits a time range held as timestamps converted through DateTimeUtil. Submit parses
 * both text boxes into the public BeginTime and EndTime fields and closes with DialogResult true
 * only when the start is before the end. Cancel closes with false, and callers read the fields
 * after a true result.
 */
using System;
using System.Windows;
using VibrationManage.Utils;

namespace VibrationManage
{
    public partial class SelectDateTimeSpanWindow : Window
    {
        public long BeginTime;
        public long EndTime;

        public SelectDateTimeSpanWindow(long beginTime, long endTime)
        {
            InitializeComponent();
            BeginTime = beginTime;
            EndTime = endTime;

            txtDataBeginTime.Text = DateTimeUtil.GetDateTime(BeginTime).ToString("yyyy-MM-dd HH:mm:ss");
            txtDataEndTime.Text = DateTimeUtil.GetDateTime(EndTime).ToString("yyyy-MM-dd HH:mm:ss");
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If only the end time fails to parse, BeginTime already holds the new value when
                // the error is shown.
                BeginTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(txtDataBeginTime.Text.Trim()));
                EndTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(txtDataEndTime.Text.Trim()));
            }
            catch (FormatException)
            {
                // A date that does not parse shows an error and leaves the dialog open.
                MessageBox.Show(Properties.Resources.l_453, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return;
            }
            // Equal times are refused. When the order is wrong, the fields still hold the parsed
            // values while the dialog stays open.
            if (BeginTime < EndTime)
            {
                this.DialogResult = true;
                return;
            }

            MessageBox.Show(Properties.Resources.l_474, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

    }
}
