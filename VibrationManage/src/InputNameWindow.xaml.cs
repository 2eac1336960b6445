/*
 * Modal dialog that returns a trimmed name through OutputName, which is non-empty whenever the
 * dialog closes with a true result.
 */
using System;
using System.Windows;


namespace VibrationManage
{
    /// <summary>
    /// InputNameWindow.xaml 的交互逻辑
    /// </summary>
    public partial class InputNameWindow : Window
    {
        public string OutputName;

        public InputNameWindow()
        {
            InitializeComponent();
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OutputName = txtName.Text.Trim();
                // Blank or whitespace-only input keeps the dialog open, yet OutputName already
                // holds the empty string.
                if (!string.IsNullOrEmpty(OutputName))
                {
                    DialogResult = true;
                }
            }
            catch (Exception)
            {

            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
