/*
 * Handles the main window's menu actions for the logo, database backup and restore, and update
 * checks, along with help, report filtering, and closing the window. Backup copies the database
 * file in AppServer.AppDataPath's DB folder to a chosen path, while restore copies a chosen file
 * into that folder as TDL.Temp and then restarts the application. The update check downloads a
 * small XML manifest on a background task and hands the result back to the UI thread through the
 * dispatcher. CheckUpdated and IsRestart link the calls. CheckUpdated lets a second update click
 * skip the download, and IsRestart keeps Window_Closing from asking for exit confirmation during a
 * programmatic restart or shutdown.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml;
using VibrationManage.Model;
using VibrationManage.Utils;

namespace VibrationManage
{
    public partial class MainWindow : Window
    {
        private void btnSettingLogo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Copying into the Resources folder needs administrator rights, so the handler
                // stops with a message before any dialog opens.
                if (!AppServer.CheckAdministrator())
                {
                    MessageBox.Show(VibrationManage.Properties.Resources.l_463, VibrationManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    return;
                }
                OpenFileDialog dialog = new OpenFileDialog
                {
                    Filter = "Image|*.png;*.jpg",
                    // The working directory stays the program's folder, where Resources is
                    // looked up.
                    RestoreDirectory = true
                };
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    string sourcePath = dialog.FileName;
                    // The stored name is a fresh GUID in "N" format (32 hex digits, no dashes)
                    // plus the original extension. For example, "logo.png" becomes "<32 hex
                    // digits>.png", so a new pick never collides with or overwrites the image the
                    // previous setting points at.
                    string logoName = Guid.NewGuid().ToString("N") + dialog.SafeFileName.Substring(dialog.SafeFileName.LastIndexOf('.'));
                    string targetPath = Directory.GetCurrentDirectory() + "\\Resources\\" + logoName;
                    if (!Directory.Exists(Directory.GetCurrentDirectory() + "\\Resources"))
                    {
                        Directory.CreateDirectory(Directory.GetCurrentDirectory() + "\\Resources");
                    }
                    // The GUID name makes a clash unlikely, but any existing file is deleted
                    // anyway because File.Copy without the overwrite flag throws when the target
                    // exists.
                    if (File.Exists(targetPath))
                    {
                        File.Delete(targetPath);
                    }
                    File.Copy(sourcePath, targetPath);
                    // Only the bare file name is saved. It is resolved against the current
                    // directory each time it is used, as in the check below.
                    _AppServer.AppSetting.Logo = logoName;
                }
                // This runs even when the dialog was cancelled, so the preview shows the logo that
                // is currently configured, as long as its file still exists.
                if (!string.IsNullOrEmpty(_AppServer.AppSetting.Logo) && File.Exists(Directory.GetCurrentDirectory() + "\\Resources\\" + _AppServer.AppSetting.Logo))
                {
                    imgSettingLogo.Source = new BitmapImage(new Uri(Directory.GetCurrentDirectory() + "\\Resources\\" + _AppServer.AppSetting.Logo, UriKind.Absolute));
                }
                // The statistics and report views are redrawn after the setting changes, and the
                // statistics view only when a device report has been loaded.
                if (_LastDeviceReport != null)
                {
                    ShowStatistical(_LastDeviceReport);
                }
                ShowReport(_Report);
            }
            catch (Exception ex)
            {
                MessageBox.Show(VibrationManage.Properties.Resources.l_205 + ex, VibrationManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }

        private void btnBackupData_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled during the dialog and the copy, and the finally block turns
            // it back on on every path, including cancel and failure.
            btnBackupData.IsEnabled = false;
            try
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Filter = "Database|*.db";
                dialog.FilterIndex = 0;
                dialog.RestoreDirectory = true;
                dialog.CreatePrompt = true;
                dialog.Title = VibrationManage.Properties.Resources.l_206;
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    string dbPath = AppServer.AppDataPath + "DB\\TDL.db";
                    string backupPath = dialog.FileName;
                    // The dialog may point at an existing file (CreatePrompt only adds a
                    // confirmation), and File.Copy cannot overwrite, so the old backup is removed
                    // first.
                    if (File.Exists(backupPath))
                    {
                        File.Delete(backupPath);
                    }
                    // The source is the live database file, copied byte for byte, and any error
                    // (missing source, locked file, denied path) ends in the generic failure
                    // message.
                    File.Copy(dbPath, backupPath);
                    MessageBox.Show(VibrationManage.Properties.Resources.l_207, VibrationManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    btnBackupData.IsEnabled = true;
                }
            }
            catch (Exception)
            {
                MessageBox.Show(VibrationManage.Properties.Resources.l_208, VibrationManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
            finally
            {
                btnBackupData.IsEnabled = true;
            }
        }

        private void btnRestoreData_Click(object sender, RoutedEventArgs e)
        {
            btnRestoreData.IsEnabled = false;
            try
            {
                // The user must confirm before any file is touched. Returning here still runs the
                // finally block, which re-enables the button.
                if (MessageBox.Show(VibrationManage.Properties.Resources.l_209, VibrationManage.Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }
                OpenFileDialog dialog = new OpenFileDialog
                {
                    Filter = "Database|*.db",
                    RestoreDirectory = true
                };
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    string fileName = dialog.FileName;
                    // The chosen file is only staged as TDL.Temp beside the database, and the
                    // database file itself is not replaced here.
                    string tempPath = AppServer.AppDataPath + "DB\\TDL.Temp";
                    // The DB folder may not exist yet, for example on a fresh install, and
                    // File.Copy would fail without it.
                    if (!Directory.Exists(AppServer.AppDataPath + "DB"))
                    {
                        Directory.CreateDirectory(AppServer.AppDataPath + "DB");
                    }
                    // A failed staging copy shows the restore error and returns before the restart
                    // prompt, so the application never restarts with a partly copied temp file.
                    try
                    {
                        if (File.Exists(tempPath))
                        {
                            File.Delete(tempPath);
                        }
                        File.Copy(fileName, tempPath);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show(VibrationManage.Properties.Resources.l_211, VibrationManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        return;
                    }
                    if (MessageBox.Show(VibrationManage.Properties.Resources.l_210, VibrationManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        try
                        {
                            // IsRestart has to be set before Restart and Shutdown start closing
                            // the window, so that Window_Closing skips its exit confirmation and
                            // does not cancel the close.
                            IsRestart = true;
                            // Restart starts a new instance of the application, and the Shutdown
                            // below closes the current WPF instance. Errors here are ignored, so
                            // the staged file stays in place.
                            System.Windows.Forms.Application.Restart();
                            Application.Current.Shutdown();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show(VibrationManage.Properties.Resources.l_211, VibrationManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
            finally
            {
                btnRestoreData.IsEnabled = true;
            }
        }

        /// <summary>
        /// The first call fetches the manifest in the background and reports the result. Once a
        /// check has succeeded, CheckUpdated is true, and later calls skip the fetch and start the
        /// updater directly. isErrTip controls whether the outcomes of the fetch path (failure and
        /// no update) also appear in a message box, or only on the button text.
        /// </summary>
        private void AppCheckUpdate(bool isErrTip)
        {
            btnCheckUpdate.IsEnabled = false;
            if (!CheckUpdated)
            {
                btnCheckUpdate.Content = VibrationManage.Properties.Resources.l_279;
                // The network read runs off the UI thread, and every control access inside the
                // task goes through Dispatcher.BeginInvoke because WPF controls may only be
                // touched from their own thread.
                Task task = new Task(delegate
                {
                    string[] updateInfo = GetCheckUpdate();
                    btnCheckUpdate.Dispatcher.BeginInvoke(new Action(delegate
                    {
                        // GetCheckUpdate returns null on any download or parse error. Fewer than
                        // three entries is treated the same way, and the button is re-enabled so
                        // the user can retry.
                        if (updateInfo == null || updateInfo.Length < 3)
                        {
                            btnCheckUpdate.Content = VibrationManage.Properties.Resources.l_276;
                            btnCheckUpdate.IsEnabled = true;
                            if (isErrTip)
                            {
                                MessageBox.Show(VibrationManage.Properties.Resources.l_281, VibrationManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            }
                        }
                        else
                        {
                            // A readable manifest marks the check as done, even when there is no
                            // new version, so the next call goes to the updater branch below.
                            CheckUpdated = true;

                            // The comparison is exact string equality between the local version in
                            // "major.minor.build" form and the manifest ID. For example, "1.2.3"
                            // against "1.2.4" counts as an update, and so would any other
                            // difference. In this branch the button stays disabled.
                            if (GetVersion() == updateInfo[0])
                            {
                                //没有更新
                                btnCheckUpdate.Content = VibrationManage.Properties.Resources.l_277;
                                if (isErrTip)
                                {
                                    MessageBox.Show(VibrationManage.Properties.Resources.l_277, VibrationManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                }
                            }
                            else
                            {
                                //有更新了
                                btnCheckUpdate.Content = VibrationManage.Properties.Resources.l_278;
                                btnCheckUpdate.IsEnabled = true;
                                string tip = VibrationManage.Properties.Resources.l_282 + ":" + updateInfo[0] + "\n";
                                tip = tip + VibrationManage.Properties.Resources.l_283 + ":" + updateInfo[1] + "\n";
                                // Both the full-width "；" and the ASCII ";" in the description
                                // become line breaks, so "Fix A;Fix B" shows as two lines.
                                tip = tip + "\n" + updateInfo[2].Replace("；", "\n").Replace(";", "\n") + "\n";

                                if (MessageBox.Show(tip, VibrationManage.Properties.Resources.l_278, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                {
                                    try
                                    {
                                        // Only neutral builds pass the "N" argument to
                                        // AppUpdater.exe. The updater is looked up in the current
                                        // directory.
                                        if (AppServer.IsNeutralVersion)
                                        {
                                            Process.Start(Directory.GetCurrentDirectory() + "\\AppUpdater.exe", "N");
                                        }
                                        else
                                        {
                                            Process.Start(Directory.GetCurrentDirectory() + "\\AppUpdater.exe");
                                        }
                                        // The application shuts down after the updater starts,
                                        // with IsRestart set so Window_Closing does not show its
                                        // confirmation. If the updater fails to start, an error
                                        // message is shown instead and the application keeps
                                        // running.
                                        IsRestart = true;
                                        Application.Current.Shutdown();
                                    }
                                    catch (Exception)
                                    {
                                        MessageBox.Show(VibrationManage.Properties.Resources.l_280, VibrationManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    }
                                }
                            }
                        }
                    }));
                });
                task.Start();
            }
            else
            {
                // This branch is reached only after a successful earlier check, and it launches
                // the updater the same way as the confirmed case above, without asking again.
                try
                {
                    if (AppServer.IsNeutralVersion)
                    {
                        Process.Start(Directory.GetCurrentDirectory() + "\\AppUpdater.exe", "N");
                    }
                    else
                    {
                        Process.Start(Directory.GetCurrentDirectory() + "\\AppUpdater.exe");
                    }
                    IsRestart = true;
                    Application.Current.Shutdown();
                }
                catch (Exception)
                {
                    MessageBox.Show(VibrationManage.Properties.Resources.l_280, VibrationManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                }
                // This line also runs after Shutdown has been requested.
                btnCheckUpdate.IsEnabled = true;
            }
        }

        private void btnCheckUpdate_Click(object sender, RoutedEventArgs e)
        {
            AppCheckUpdate(isErrTip: true);
        }

        /// <summary>
        /// The number passed to ShowMenu selects the page: 0 device info, 1 report, 2 config, 3
        /// data, 4 import/export, 5 backup, 6 settings, 7 info.
        /// </summary>
        private void btnDeviceInfo_Click(object sender, RoutedEventArgs e)
        {
            ShowMenu(0);
        }

        private void btnReport_Click(object sender, RoutedEventArgs e)
        {
            ShowMenu(1);
        }

        private void btnConfig_Click(object sender, RoutedEventArgs e)
        {
            ShowMenu(2);
        }

        private void btnData_Click(object sender, RoutedEventArgs e)
        {
            ShowMenu(3);
            // Before the data list is refreshed, the time boxes are filled from BeginTime and
            // EndTime in "yyyy-MM-dd HH:mm:ss" form.
            txtDataBeginTime.Text = DateTimeUtil.GetDateTime(BeginTime).ToString("yyyy-MM-dd HH:mm:ss");
            txtDataEndTime.Text = DateTimeUtil.GetDateTime(EndTime).ToString("yyyy-MM-dd HH:mm:ss");
            ShowData();
        }

        private void btnImportExport_Click(object sender, RoutedEventArgs e)
        {
            ShowMenu(4);
        }

        private void btnBackup_Click(object sender, RoutedEventArgs e)
        {
            ShowMenu(5);
        }

        private void btnSetting_Click(object sender, RoutedEventArgs e)
        {
            ShowMenu(6);
        }

        private void btnInfo_Click(object sender, RoutedEventArgs e)
        {
            ShowMenu(7);
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The help file is chosen by language and build. Chinese UI gets the zh-CN file,
                // and any other language gets en-US. The neutral build overrides both, so a
                // neutral build in zh-CN opens Help_Neutral_zh-CN.pdf.
                string helpPath = Directory.GetCurrentDirectory() + "\\Help_en-US.pdf";
                if (AppServer.AppLanguage == "zh-CN")
                {
                    helpPath = Directory.GetCurrentDirectory() + "\\Help_zh-CN.pdf";
                }
                if (AppServer.IsNeutralVersion)
                {
                    helpPath = Directory.GetCurrentDirectory() + "\\Help_Neutral_en-US.pdf";
                    if (AppServer.AppLanguage == "zh-CN")
                    {
                        helpPath = Directory.GetCurrentDirectory() + "\\Help_Neutral_zh-CN.pdf";
                    }
                }
                if (!File.Exists(helpPath))
                {
                    MessageBox.Show(VibrationManage.Properties.Resources.l_271, VibrationManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    return;
                }
                if (MessageBox.Show(VibrationManage.Properties.Resources.l_270, VibrationManage.Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // Passing a file path to Process.Start opens it with the system's associated
                    // PDF viewer. Any failure is silently ignored.
                    Process.Start(helpPath);
                }
            }
            catch (Exception)
            {
            }
        }

        private void btnLogout_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            // Without a loaded report there is no time range to offer, so the click does nothing.
            if (_Report == null)
            {
                return;
            }
            try
            {
                SelectDateTimeSpanWindow window = new SelectDateTimeSpanWindow(_Report.BeginTime, _Report.EndTime);
                if (window.ShowDialog().GetValueOrDefault())
                {
                    // The report is fetched again by ID so that the range is applied to the stored
                    // full data set. The filtered copy gets its own new Datas list, and adding to
                    // it leaves the source's list unchanged.
                    Report source = _AppServer.GetReport(_Report.ID);
                    Report report = (Report)source.Clone();
                    report.Datas = new List<TerminalData>();
                    // MKT is cleared before Generate so the value is recalculated from the
                    // filtered data instead of being carried over from the full report.
                    report.MKT = DeviceConfig.Temperature_None;
                    foreach (TerminalData data in source.Datas)
                    {
                        // Both bounds are inclusive, so a reading exactly at the chosen begin or
                        // end time is kept.
                        if (data.CreateTime >= window.BeginTime && data.CreateTime <= window.EndTime)
                        {
                            report.Datas.Add(data);
                        }
                    }
                    report.Generate();
                    ShowReport(report);
                }
            }
            catch (Exception)
            {
                MessageBox.Show(VibrationManage.Properties.Resources.l_453, VibrationManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }

        private void btnRunAsAdministrator_Click(object sender, RoutedEventArgs e)
        {
            // The path given is the assembly CodeBase, which is in URI form rather than a plain
            // file path.
            AppServer.RunAdministrator(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The timer is stopped first so it stops firing even when the user cancels the close
            // below.
            if (_Timer != null)
            {
                _Timer.Stop();
            }
            // During a programmatic restart or update IsRestart is true, and the window closes
            // without a prompt. Yes disposes the server and ends the process immediately, and No
            // cancels the close.
            if (!IsRestart && _AppServer != null)
            {
                MessageBoxResult messageBoxResult = MessageBox.Show(VibrationManage.Properties.Resources.l_212, VibrationManage.Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (messageBoxResult == MessageBoxResult.Yes)
                {
                    _AppServer.Dispose();
                    e.Cancel = false;
                    Environment.Exit(0);
                }
                if (messageBoxResult == MessageBoxResult.No)
                {
                    e.Cancel = true;
                }
            }
        }

        public string GetVersion()
        {
            try
            {
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
            }
            catch (Exception)
            {
                return "0.0.0";
            }
        }

        public string[] GetCheckUpdate()
        {
            // Missing parts of the manifest stay as empty strings, so a manifest that loads always
            // yields a three-element array.
            string ID = "";
            string PublishDate = "";
            string Description = "";
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                // Both the document and the reader have no resolver and ignore DTDs, so a loaded
                // manifest cannot make the parser fetch any further external resources.
                xmlDocument.XmlResolver = null;
                XmlReaderSettings settings = new XmlReaderSettings
                {
                    DtdProcessing = DtdProcessing.Ignore,
                    XmlResolver = null
                };
                using (XmlReader reader = XmlReader.Create("http://updates.example/app/TDL/app_publish.xml", settings))
                {
                    xmlDocument.Load(reader);
                }
                XmlElement documentElement = xmlDocument.DocumentElement;
                // The version comes from the ID attribute of the root element. PublishDate and the
                // PublishDescription children are read from the root's direct children.
                if (documentElement.HasAttribute("ID"))
                {
                    ID = documentElement.Attributes["ID"].Value;
                }
                if (documentElement.HasChildNodes)
                {
                    foreach (XmlNode childNode in documentElement.ChildNodes)
                    {
                        if (childNode.Name == "PublishDate")
                        {
                            PublishDate = childNode.InnerText;
                        }
                        if (childNode.Name == "PublishDescription")
                        {
                            foreach (XmlNode item in childNode)
                            {
                                // The description is the text of the child element whose name
                                // equals the current UI language, such as "zh-CN". If several
                                // match, the last one wins, and if none match the description
                                // stays empty.
                                if (item.Name == AppServer.AppLanguage)
                                {
                                    Description = item.InnerText;
                                }
                            }
                        }
                    }
                }
                return new string[3]
                {
                    ID,
                    PublishDate,
                    Description
                };
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Returns the milliseconds since the last keyboard or mouse input, using the Win32
        /// GetLastInputInfo call. For example, TickCount 120000 and a last input at 90000 give
        /// 30000. If the call fails, the result is 0, which reads as "just active".
        /// </summary>
        public static long GetIdleTick()
        {
            LASTINPUTINFO plii = default(LASTINPUTINFO);
            // cbSize must hold the structure's size before the call, or GetLastInputInfo rejects
            // it.
            plii.cbSize = Marshal.SizeOf(plii);
            if (!GetLastInputInfo(ref plii))
            {
                return 0L;
            }
            return Environment.TickCount - plii.dwTime;
        }

        public T GetControlObject<T>(string controlName)
        {
            try
            {
                // Controls are looked up by field name, ignoring case, among the window's
                // non-public instance fields, which is where named XAML elements are generated.
                // For example, "BTNHELP" finds btnHelp.
                System.Reflection.FieldInfo field = GetType().GetField(controlName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.NonPublic);
                if (field != null)
                {
                    return (T)field.GetValue(this);
                }
                // A missing field, or a value that cannot be cast to T, gives default(T) instead
                // of an exception, so callers must check for null.
                return default(T);
            }
            catch (Exception)
            {
                return default(T);
            }
        }

    }
}
