/*
 * Modal dialog whose submit returns the user's choice as an integer code in unit; cancel leaves
 * unit unchanged.
 */
using System.Windows;


namespace VibrationManage
{
    /// <summary>
    /// SelectTempRHWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SelectTempRHWindow : Window
    {
        public int unit;

        public SelectTempRHWindow()
        {
            InitializeComponent();
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            // Starts at 0 so that an unchecked vibration button, or no selection at all, yields 0;
            // only a checked one yields 1.
            unit = 0;
            if (rbtnVibration.IsChecked == true)
            {
                unit = 1;
            }
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
