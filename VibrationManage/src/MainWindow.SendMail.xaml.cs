/*
 * Handles the main window's report-loaded, clock-tick and mail-sending work, moving results from
 * background threads back to the UI through the window's Dispatcher. Handlers that run off the UI
 * thread first set the thread's culture to AppServer.AppLanguage, so the Resources strings they
 * read come out in the app language. A mail send is built as a SendMailContext wrapped in a
 * SendMailJob, whose Run builds the attachments, sends the mail and queues the result message and
 * the loading cleanup on the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using VibrationManage.Builder;
using VibrationManage.Model;
using VibrationManage.Properties;
using VibrationManage.Utils;
using VibrationManage.WpfControls;
using Application = System.Windows.Application;
using ComboBox = System.Windows.Controls.ComboBox;

namespace VibrationManage
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Sets the calling thread's cultures before reading l_148, so that status text resolves in
        /// the app language; the loading overlay and the statistical and report views are then
        /// updated through the Dispatcher.
        /// </summary>
        private void OnReportLoaded(VibrationManage.Model.Report report)
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
            Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);
            this.SetStatus(Properties.Resources.l_148);
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this._loading.Visibility = Visibility.Collapsed;
                this.ShowStatistical(report);
                this.ShowReport(report);
            }));
        }

        /// <summary>
        /// Any exception is swallowed, so a failing tick leaves the clock and status as they were.
        /// While IsReadWrite is set, both the clock and the status refresh are skipped.
        /// </summary>
        private void ClockTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (this._AppServer.IsReadWrite)
                    return;
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The displayed time is UTC shifted by the configured offset. For example,
                    // with _TimeZone 8 and _TimeZone_Min 30, 01:00 UTC shows as 09:30.
                    DateTime localTime = DateTime.UtcNow;
                    localTime = localTime.AddHours(this._TimeZone);
                    localTime = localTime.AddMinutes(this._TimeZone_Min);
                    this.txtDateTime.Text = localTime.ToString(this.TimeFormat);
                }));
                // The status is refreshed only when more than five seconds have passed since
                // LastStatusTime, so a recent status message stays visible.
                if ((DateTime.Now - this.LastStatusTime).TotalSeconds <= 5.0)
                    return;
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);
                // If connected, the device name is shown only for a known device type. If not
                // connected, l_264 is shown unless IsUseRemoveDevice is set.
                if (this._AppServer.IsConnected)
                {
                    if (this._AppServer._Report != null && this._AppServer._Report.DType != DeviceType.Unknown)
                        this.SetStatus(this._AppServer._Report.GetDeviceTypeName() + " " + Properties.Resources.l_136);
                }
                else if (!this._AppServer.IsUseRemoveDevice)
                {
                    this.SetStatus(Properties.Resources.l_264);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the same status and error box as the send-failure branch in SendMailJob.Run; the
        /// job queues it on the Dispatcher when it catches an exception.
        /// </summary>
        private void ShowSendMailFailed()
        {
            this.SetStatus(Properties.Resources.l_198);
            System.Windows.MessageBox.Show(Properties.Resources.l_199, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
        }

        private void HideLoading()
        {
            this._loading.Visibility = Visibility.Collapsed;
            this.SetStatus(Properties.Resources.l_033);
        }

        /// <summary>
        /// Holds the inputs of one send and the callback that reports success; SendMailJob fills
        /// attachmentPaths and receiveEmail, then reads them from a worker thread.
        /// </summary>
        private sealed class SendMailContext
        {
            public SendMailWindow sendMailWindow;
            public List<string> attachmentPaths;
            public string receiveEmail;
            public string subject;
            public string contents;
            public MainWindow owner;

            internal void ShowSent()
            {
                owner.SetStatus(Properties.Resources.l_196);
                System.Windows.MessageBox.Show(String.Format(Properties.Resources.l_197, receiveEmail), Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }

        /// <summary>
        /// Holds the chart image paths used for the PDF attachment; Run is meant to execute on a
        /// worker thread and touches the UI only through the owner's Dispatcher.
        /// </summary>
        private sealed class SendMailJob
        {
            public string chartPngPathByTemp;
            public string chartPngPathByV;
            public SendMailContext context;

            internal void Run()
            {
                try
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);
                    // Each export is added only when its option is ticked and the generator
                    // returns a non-null path; a null path is skipped rather than attached.
                    if (context.sendMailWindow.PDF)
                    {
                        BuilderOptions options = new BuilderOptions();
                        PdfUtil pdfUtil = new PdfUtil(options);
                        String pdfPath = pdfUtil.GeneratePDF(context.owner._AppServer, context.owner._Report, this.chartPngPathByTemp, this.chartPngPathByV);
                        if (pdfPath != null) context.attachmentPaths.Add(pdfPath);
                    }
                    if (context.sendMailWindow.CSV)
                    {
                        BuilderOptions options = new BuilderOptions();
                        CsvUtil csvUtil = new CsvUtil(options);
                        String csvPath = csvUtil.GenerateCSV(context.owner._AppServer, context.owner._Report, false);
                        if (csvPath != null) context.attachmentPaths.Add(csvPath);
                    }
                    // With no attachments, the list is replaced by null, so EmailHelper receives
                    // null instead of an empty list.
                    if (context.attachmentPaths.Count == 0)
                    {
                        context.attachmentPaths = null;
                    }

                    // receiveEmail is copied here, before sending, because ShowSent formats it
                    // into the success message.
                    context.receiveEmail = context.sendMailWindow.ReceiveEmail;
                    // Only a positive return counts as sent; zero or below shows the failure
                    // message, and the error text is not shown.
                    if (EmailHelper.ToSendEmail(context.subject, context.contents, context.attachmentPaths, context.owner._AppServer.AppSetting.MailName, context.owner._AppServer.AppSetting.MailPassword, context.owner._AppServer.AppSetting.MailSMTP, context.owner._AppServer.AppSetting.MailPort, context.owner._AppServer.AppSetting.MailSSL, context.receiveEmail, out _) > 0)
                    {
                        context.owner.Dispatcher.BeginInvoke(new Action(context.ShowSent));
                    }
                    else
                    {
                        context.owner.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            context.owner.SetStatus(Properties.Resources.l_198);
                            System.Windows.MessageBox.Show(Properties.Resources.l_199, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        }));
                    }
                }
                catch (Exception)
                {
                    context.owner.Dispatcher.BeginInvoke(new Action(context.owner.ShowSendMailFailed));
                }

                // Queued after the success or failure message on every path, including the
                // exception path, so the loading overlay is hidden and the status is reset to
                // l_033 whatever the outcome.
                context.owner.Dispatcher.BeginInvoke(new Action(() =>
                {
                    context.owner._loading.Visibility = Visibility.Collapsed;
                    context.owner.SetStatus(Properties.Resources.l_033);
                }));
            }
        }

        /// <summary>
        /// Lays out two fields that are both marshaled as 4-byte unsigned values; cbSize is
        /// declared as int but marshaled as U4.
        /// </summary>
        private struct LASTINPUTINFO
        {
            [MarshalAs(UnmanagedType.U4)]
            public int cbSize;
            [MarshalAs(UnmanagedType.U4)]
            public uint dwTime;
        }
    }
}
