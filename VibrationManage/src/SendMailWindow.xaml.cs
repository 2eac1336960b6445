/*
 * Modal dialog gathering mail settings: submit copies the trimmed recipient, subject and message
 * plus both attachment checkbox states into public fields and closes with a true result; no field
 * is validated, so empty strings can come back.
 */
using System;
using System.Windows;


namespace VibrationManage
{
    /// <summary>
    /// SendMailWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SendMailWindow : Window
    {
        public string ReceiveEmail;
        public string Subject;
        public bool PDF;
        public bool CSV;
        public string MsgContent;

        public SendMailWindow()
        {
            InitializeComponent();
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ReceiveEmail = txtReceiveEmail.Text.Trim();
                Subject= txtSubject.Text.Trim();
                // IsChecked is a nullable bool; comparing with true turns null into false.
                PDF = ccbPDF.IsChecked==true;
                CSV = ccbCSV.IsChecked == true;
                MsgContent = txtContent.Text.Trim();
                DialogResult = true;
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
