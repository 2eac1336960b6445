/*
 * Handles the main window's report list, exports, import and settings. In the list grid `dgData`,
 * column 0 holds a selection CheckBox and column 1 holds a TextBlock with the report ID.
 * `GetCheckIds` reads both columns, and its result drives the multi-report chart, detail view and
 * delete handlers. Every export works on `_Report`, the report currently shown: it asks for a
 * target path, shows `_loading`, builds the file on a pool thread set to the app language, then
 * copies it to the chosen path back on the UI thread. Import reads back what the DAT export
 * writes, using the same `ReportXmlSerializer`. `ShowSetting` fills the settings controls from the
 * config file, and the save and default handlers write them back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using VibrationManage.Builder;
using VibrationManage.Model;
using VibrationManage.Properties;
using VibrationManage.Utils;
using VibrationManage.WpfControls;
using VibrationManage.WpfControls.DataGrid;

namespace VibrationManage
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {

        #region 页面分页事件
        /// <summary>
        /// Jumps straight to the last page of the pager. Nothing is reloaded when already there:
        /// with PageIndex 5 and TotalPage 5 the test fails, while with PageIndex 3 and TotalPage 5
        /// PageIndex becomes 5 and ShowData reloads the grid.
        /// </summary>
        private void pagerData_LastPage(object sender, RoutedEventArgs e)
        {
            if (PageIndex < Convert.ToInt32(pagerData.TotalPage))
            {
                PageIndex = Convert.ToInt32(pagerData.TotalPage);
                ShowData();
            }
        }

        #endregion
        #region 多选设备.全选

        /// <summary>
        /// The header CheckBox copies its own IsChecked, including a null from a three-state box,
        /// into the column-0 CheckBox of every row. A sender that is not a CheckBox is ignored.
        /// </summary>
        private void dgDataAllSelet_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            if (chk == null)
                return;
            for (int i = 0; i < dgData.Items.Count; i++)
            {
                // The state lives in the row's CheckBox control, so the row container is fetched
                // by index and the cell content is taken from column 0 and cast to CheckBox.
                DataGridRow rowItem = (DataGridRow)dgData.ItemContainerGenerator.ContainerFromIndex(i);
                CheckBox checkBoxSelected = (CheckBox)dgData.Columns[0].GetCellContent(rowItem);
                checkBoxSelected.IsChecked = chk.IsChecked;
            }
        }

        #endregion

        /// <summary>
        /// 获取选中的ID
        /// </summary>
        /// <returns></returns>
        public int[] GetCheckIds()
        {
            // Only rows whose CheckBox is exactly true are counted; false and null (indeterminate)
            // are skipped. The ID is parsed from the text of column 1's TextBlock, so the grid
            // must keep the checkbox first and the ID second. Text that is not a whole number
            // makes Convert.ToInt32 throw out of this method.
            List<int> ids = new List<int>();
            for (int i = 0; i < dgData.Items.Count; i++)
            {
                DataGridRow rowItem = (DataGridRow)dgData.ItemContainerGenerator.ContainerFromIndex(i);
                CheckBox checkBoxSelected = (CheckBox)dgData.Columns[0].GetCellContent(rowItem);
                if (checkBoxSelected.IsChecked != null)
                {
                    if ((bool)checkBoxSelected.IsChecked)
                    {
                        ids.Add(Convert.ToInt32((dgData.Columns[1].GetCellContent(rowItem) as TextBlock).Text));
                    }
                }
            }
            // With nothing checked this returns an empty array, not null, so callers reach their
            // "nothing selected" message through the length test.
            return ids.ToArray();
        }
        #region 多设备图表

        /// <summary>
        /// Opens one combined chart window for between one and five checked reports. Zero or more
        /// than five stop with a warning before any report is loaded.
        /// </summary>
        private void btnMultChoice_Click(object sender, RoutedEventArgs e)
        {
            int[] ckIds = GetCheckIds();
            if (ckIds == null || ckIds.Count() == 0)
            {
                MessageBox.Show(Properties.Resources.l_180, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return;
            }
            if (ckIds.Count() > 5)
            {
                MessageBox.Show(Properties.Resources.l_181, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return;
            }
            try
            {
                List<Report> reports = new List<Report>();
                // -1 means no report has been read yet, and the first report's TemperatureUnit
                // becomes the reference. Example: units 0, 0, 1 pass the first two reports and
                // stop at the third with a warning, so no window opens.
                int tmpTemperatureUnit = -1;
                for (int i = 0; i < ckIds.Length; i++)
                {
                    var report = this._AppServer.GetReport(ckIds[i]);
                    if (tmpTemperatureUnit == -1)
                    {
                        tmpTemperatureUnit = report.TemperatureUnit;
                    }
                    else
                    {
                        if (tmpTemperatureUnit != report.TemperatureUnit)
                        {
                            MessageBox.Show(Properties.Resources.l_263, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            return;
                        }
                    }
                    reports.Add(report);
                }
                // The selected reports are combined only after the user picks a unit in this
                // dialog. Cancel or close (false or null from ShowDialog) ends the handler
                // quietly, and the picked `unit` is passed on to MultReport.
                var winTmpRH = new SelectTempRHWindow();
                winTmpRH.Title = Properties.Resources.l_284;
                if (winTmpRH.ShowDialog().GetValueOrDefault())
                {
                    MultReport multReport = new MultReport(this._AppServer, reports, winTmpRH.unit);
                    multReport.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Failures while loading reports or opening either window are shown as the
                // exception's own message.
                MessageBox.Show(ex.Message, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }

        /// <summary>
        /// Shows one report in detail. It needs exactly one checked row, so zero or several checked
        /// rows give the same warning. The report is displayed first and then ShowMenu(1) is
        /// called.
        /// </summary>
        private void btnViewDetail_Click(object sender, RoutedEventArgs e)
        {
            int[] ckIds = GetCheckIds();
            if (ckIds == null || ckIds.Count() != 1)
            {
                MessageBox.Show(Properties.Resources.l_182, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return;
            }
            try
            {
                ShowReport(this._AppServer.GetReport(ckIds[0]));
                ShowMenu(1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }
        #endregion
        #region 删除多设备
        /// <summary>
        /// Deletes every checked report after a Yes/No question. The success message is formatted
        /// with the number of selected IDs, not with the value DelReports returned. It appears only
        /// when that value is above zero, and the list is reloaded after any Yes.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {

            int[] ckIds = GetCheckIds();
            if (ckIds == null || ckIds.Count() == 0)
            {
                MessageBox.Show(Properties.Resources.l_183, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return;
            }
            if (MessageBox.Show(Properties.Resources.l_391, Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                if (this._AppServer.DelReports(ckIds) > 0)
                {
                    MessageBox.Show(String.Format(Properties.Resources.l_184, ckIds.Count()), Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                }
                ShowData();
            }

        }
        #endregion
        #region 导出PDF

        /// <summary>
        /// Exports `_Report` as a PDF. The two chart images (types 1 and 2) are rendered here on
        /// the UI thread before the task starts, and only their paths are handed to the PDF
        /// generator. The outer catch covers the dialog, chart rendering and task start; work
        /// inside the task runs after this method has returned.
        /// </summary>
        private void btnExportPDF_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_Report == null)
                {
                    MessageBox.Show(Properties.Resources.l_185, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    return;
                }
                // Cancelling the dialog returns before the loading overlay is shown, so there is
                // no state to undo.
                var saveFilePath = string.Empty;
                var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
                saveFileDialog.RestoreDirectory = true;
                saveFileDialog.Filter = "PDF(*.pdf)|*.pdf";
                if (saveFileDialog.ShowDialog().GetValueOrDefault())
                {
                    saveFilePath = saveFileDialog.FileName;
                }
                else
                {
                    return;
                }

                _loading.Visibility = Visibility.Visible;
                var chartPngPathByTemp = new PngChartUtil(new BuilderOptions()).GeneratePngChart(_AppServer, _Report, 1);
                var chartPngPathByV = new PngChartUtil(new BuilderOptions()).GeneratePngChart(_AppServer, _Report, 2);
                // `new Task(...).Start()` schedules the work on the default scheduler, away from
                // the UI thread.
                new Task(() =>
                {
                    // Pool threads do not carry the app's language, so both cultures are set here.
                    // Resource lookups use CurrentUICulture and number and date formatting use
                    // CurrentCulture inside the generator.
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);
                    var strFilePath = new PdfUtil(new BuilderOptions()).GeneratePDF(_AppServer, _Report, chartPngPathByTemp, chartPngPathByV);
                    // WPF controls and message boxes belong to the UI thread, so the result is
                    // handled through the Dispatcher, after the generator has returned.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _loading.Visibility = Visibility.Hidden;

                        if (!string.IsNullOrEmpty(saveFilePath))
                        {
                            try
                            {
                                // File.Copy without an overwrite flag throws when the target
                                // exists, so a file the user chose to replace is deleted first.
                                if (File.Exists(saveFilePath))
                                {
                                    File.Delete(saveFilePath);
                                }

                                // The generator writes to its own path; the copy puts that file
                                // where the user asked. A failure here, or a report that was not
                                // generated, is shown as a failed export.
                                File.Copy(strFilePath, saveFilePath);

                                // The user may open the saved file at once. Process.Start is given
                                // the saved path, not the generator's path.
                                if (MessageBox.Show(String.Format(Properties.Resources.l_230, saveFilePath), Properties.Resources.l_229, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                {
                                    Process.Start(saveFilePath);
                                }
                            }
                            catch (Exception)
                            {
                                SetStatus(Properties.Resources.l_192);
                                MessageBox.Show(Properties.Resources.l_192, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                return;
                            }
                        }

                        // This success status is reached only when the copy succeeded, because the
                        // catch returns.
                        SetStatus(Properties.Resources.l_186);
                    }));
                }).Start();
            }
            catch (Exception)
            {
                MessageBox.Show(Properties.Resources.l_192, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }


        #endregion

        #region 导出CSV

        /// <summary>
        /// Exports `_Report` as CSV in the same order of steps as the PDF export: dialog, overlay,
        /// generate on a pool thread, then copy on the UI thread. No charts are rendered for this
        /// format.
        /// </summary>
        private void btnExportCSV_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_Report == null)
                {
                    MessageBox.Show(Properties.Resources.l_185, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    return;
                }

                var saveFilePath = string.Empty;
                var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
                saveFileDialog.RestoreDirectory = true;
                saveFileDialog.Filter = "CSV(*.csv)|*.csv";
                if (saveFileDialog.ShowDialog().GetValueOrDefault())
                {
                    saveFilePath = saveFileDialog.FileName;
                }
                else
                {
                    return;
                }

                _loading.Visibility = Visibility.Visible;
                new Task(() =>
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);
                    // The false flag selects the CSV layout of the shared generator; the text
                    // export passes true.
                    var strFilePath = new CsvUtil(new BuilderOptions()).GenerateCSV(_AppServer, _Report, false);
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _loading.Visibility = Visibility.Hidden;

                        if (!string.IsNullOrEmpty(saveFilePath))
                        {
                            try
                            {
                                if (File.Exists(saveFilePath))
                                {
                                    File.Delete(saveFilePath);
                                }

                                // The generator's file stays where it was written; only a copy
                                // goes to the chosen path.
                                File.Copy(strFilePath, saveFilePath);
                                if (MessageBox.Show(String.Format(Properties.Resources.l_246, saveFilePath), Properties.Resources.l_229, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                {
                                    Process.Start(saveFilePath);
                                }
                            }
                            catch (Exception)
                            {
                                SetStatus(Properties.Resources.l_192);
                                MessageBox.Show(Properties.Resources.l_192, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                return;
                            }
                        }
                        SetStatus(Properties.Resources.l_187);
                    }));
                }).Start();
            }
            catch (Exception)
            {
                MessageBox.Show(Properties.Resources.l_192, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }

        #endregion

        #region 导出XLS

        private void btnExportXLS_Click(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region 导出WORD

        private void btnExportWord_Click(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region 导出Notepad

        /// <summary>
        /// Text export reuses the CSV generator, and the true flag switches it to the text layout.
        /// As in the CSV path, a failed copy is shown as a failed export.
        /// </summary>
        private void btnExportTXT_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_Report == null)
                {
                    MessageBox.Show(Properties.Resources.l_185, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    return;
                }

                var saveFilePath = string.Empty;
                var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
                saveFileDialog.RestoreDirectory = true;
                saveFileDialog.Filter = "Notepad(*.txt)|*.txt";
                if (saveFileDialog.ShowDialog().GetValueOrDefault())
                {
                    saveFilePath = saveFileDialog.FileName;
                }
                else
                {
                    return;
                }
                // Same flow as the CSV export, including the pre-delete of an existing target and
                // the offer to open the saved file.
                _loading.Visibility = Visibility.Visible;
                new Task(() =>
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);
                    var strFilePath = new CsvUtil(new BuilderOptions()).GenerateCSV(_AppServer, _Report, true);
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _loading.Visibility = Visibility.Hidden;

                        if (!string.IsNullOrEmpty(saveFilePath))
                        {
                            try
                            {
                                if (File.Exists(saveFilePath))
                                {
                                    File.Delete(saveFilePath);
                                }
                                File.Copy(strFilePath, saveFilePath);
                                if (MessageBox.Show(String.Format(Properties.Resources.l_247, saveFilePath), Properties.Resources.l_229, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                {
                                    Process.Start(saveFilePath);
                                }
                            }
                            catch (Exception)
                            {
                                SetStatus(Properties.Resources.l_192);
                                MessageBox.Show(Properties.Resources.l_192, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                return;
                            }
                        }
                        SetStatus(Properties.Resources.l_190);
                    }));
                }).Start();
            }
            catch (Exception)
            {
                MessageBox.Show(Properties.Resources.l_192, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }

        #endregion

        #region 导出XML

        /// <summary>
        /// Exports `_Report` as a DAT file that `btnImportXML_Click` can read back. Unlike the
        /// other exports, the save dialog runs outside the try block.
        /// </summary>
        private void btnExportXML_Click(object sender, RoutedEventArgs e)
        {
            if (_Report == null)
            {
                MessageBox.Show(Properties.Resources.l_185, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return;
            }
            var saveFilePath = string.Empty;
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.Filter = "DAT(*.dat)|*.dat";
            if (saveFileDialog.ShowDialog().GetValueOrDefault())
            {
                saveFilePath = saveFileDialog.FileName;
            }
            else
            {
                return;
            }
            try
            {
                _loading.Visibility = Visibility.Visible;
                new Task(() =>
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);
                    // The name joins DeviceID, SerialID and a GUID in "N" form (32 hex digits, no
                    // hyphens), so repeated exports of one report never share a working file.
                    // Example: DeviceID "D1" and SerialID "S9" give "D1-S9-" followed by the 32
                    // digits.
                    var fileName = string.Format("{0}-{1}-{2}", _Report.DeviceID, _Report.SerialID, Guid.NewGuid().ToString("N"));
                    // AppDataPath is joined by plain concatenation, so it must end with a
                    // directory separator for the file to land inside OutPut.
                    var strFilePath = AppServer.AppDataPath + "OutPut\\" + fileName + ".dat";
                    using (StreamWriter writer = new StreamWriter(strFilePath, false))
                    {
                        // The same serializer instance is used for import, so the file format is
                        // whatever it writes for a Report, and a change to either side affects
                        // both.
                        ReportXmlSerializer.Serialize(writer, _Report);
                        writer.Close();
                    }

                    // Success ends with an information box naming the saved path rather than an
                    // offer to open the file.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _loading.Visibility = Visibility.Hidden;

                        if (!string.IsNullOrEmpty(saveFilePath))
                        {
                            try
                            {
                                if (File.Exists(saveFilePath))
                                {
                                    File.Delete(saveFilePath);
                                }
                                File.Copy(strFilePath, saveFilePath);
                            }
                            catch (Exception)
                            {
                                SetStatus(Properties.Resources.l_192);
                                MessageBox.Show(Properties.Resources.l_192, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                return;
                            }
                        }
                        SetStatus(Properties.Resources.l_191);
                        MessageBox.Show(String.Format(Properties.Resources.l_193, saveFilePath), Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    }));
                }).Start();
            }
            catch (Exception)
            {
                SetStatus(Properties.Resources.l_192);
                MessageBox.Show(Properties.Resources.l_192, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }

        #endregion


        #region 导出到邮件发送

        /// <summary>
        /// Emails `_Report` after the user fills in the send dialog; a cancelled dialog does
        /// nothing. Chart images are rendered on the UI thread before the job starts, as in the PDF
        /// export.
        /// </summary>
        private void btnExportEmail_Click(object sender, RoutedEventArgs e)
        {
            if (_Report == null)
            {
                MessageBox.Show(Properties.Resources.l_185);
                return;
            }
            try
            {
                string subject = Properties.Resources.l_195;
                string contents = "";
                // The attachment list starts empty and is handed to the job through its context.
                List<string> attachmentPaths = new List<string>();
                var win = new SendMailWindow();
                if (win.ShowDialog().GetValueOrDefault())
                {
                    subject = win.Subject;
                    contents = win.MsgContent;
                    SetStatus(Properties.Resources.l_194);
                    _loading.Visibility = Visibility.Visible;
                    var chartPngPathByTemp = new PngChartUtil(new BuilderOptions()).GeneratePngChart(_AppServer, _Report, 1);
                    var chartPngPathByV = new PngChartUtil(new BuilderOptions()).GeneratePngChart(_AppServer, _Report, 2);
                    // SendMailJob builds the attachments chosen in the dialog and sends them off the UI
                    // thread.
                    SendMailJob job = new SendMailJob { chartPngPathByTemp = chartPngPathByTemp, chartPngPathByV = chartPngPathByV };
                    job.context = new SendMailContext { sendMailWindow = win, attachmentPaths = attachmentPaths, subject = subject, contents = contents, owner = this };
                    new Task(job.Run).Start();
                }
            }
            catch (Exception)
            {
                // Only the synchronous part reaches this catch. It clears the overlay, which was
                // already shown if the failure came during chart rendering, and reports the send
                // as failed.
                HideLoading();
                ShowSendMailFailed();
            }
        }

        #endregion

        #region 导出到打印机

        /// <summary>
        /// Builds the PDF and prints it on a pool thread. There is no save dialog and no try block
        /// here; a missing report only gets a plain message box.
        /// </summary>
        private void btnExportPrinter_Click(object sender, RoutedEventArgs e)
        {
            if (_Report == null)
            {
                MessageBox.Show(Properties.Resources.l_185);
                return;
            }
            SetStatus(Properties.Resources.l_200);
            var chartPngPathByTemp = new PngChartUtil(new BuilderOptions()).GeneratePngChart(_AppServer, _Report, 1);
            var chartPngPathByV = new PngChartUtil(new BuilderOptions()).GeneratePngChart(_AppServer, _Report, 2);
            _loading.Visibility = Visibility.Visible;
            new Task(() =>
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);
                // Printer is called on the same PdfUtil instance that just ran GeneratePDF, and
                // right after it, before the null result is checked on the UI thread.
                PdfUtil pdfUtil = new PdfUtil(new BuilderOptions());
                var strFilePath = pdfUtil.GeneratePDF(_AppServer, _Report, chartPngPathByTemp, chartPngPathByV);
                pdfUtil.Printer();
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    _loading.Visibility = Visibility.Hidden;
                    // GeneratePDF logs its own failure and returns null; nothing was printed then.
                    if (strFilePath == null)
                    {
                        SetStatus(Properties.Resources.l_192);
                        MessageBox.Show(Properties.Resources.l_192, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        return;
                    }
                    SetStatus(Properties.Resources.l_201);
                }));
            }).Start();
        }

        #endregion

        #region 导入XML

        /// <summary>
        /// Imports a report from a DAT file written by the XML export. Steps: read and cast the
        /// file, require DeviceID and SerialID, reject a pair already in the list, store it, then
        /// reload it from the database and show it. Any exception, such as a malformed file or a
        /// file holding another type, ends in the same import-failed message.
        /// </summary>
        private void btnImportXML_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without an app server there is nowhere to store the report, so the click is
                // ignored silently.
                if (_AppServer == null)
                {
                    return;
                }
                var openFileDialog = new Microsoft.Win32.OpenFileDialog();
                openFileDialog.Filter = "DAT|*.dat";
                openFileDialog.RestoreDirectory = true;
                if (openFileDialog.ShowDialog().GetValueOrDefault())
                {
                    var path = openFileDialog.FileName;
                    int totlecount = 0;
                    // The list used for the duplicate check comes from this one call, made before
                    // the file is read. The check only sees the reports this call returns.
                    var dbReports = _AppServer.GetReports(1, 1000, 0, DateTimeUtil.GetTimestamp(DateTime.Now.AddDays(1)), "", out totlecount);
                    using (StreamReader reader = new StreamReader(path))
                    {
                        var report = (Report)ReportXmlSerializer.Deserialize(reader);
                        reader.Close();
                        // Both keys are required because DeviceID and SerialID together identify a
                        // report, both for the duplicate test and for the reload after Create.
                        if (string.IsNullOrEmpty(report.DeviceID) || string.IsNullOrEmpty(report.SerialID))
                        {
                            MessageBox.Show(Properties.Resources.l_203, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            return;
                        }
                        // Example: a file with DeviceID "D1" and SerialID "S9" is refused with a
                        // warning if any listed report has that same pair. Matching one field
                        // alone does not count.
                        if (dbReports != null && dbReports.Count(a => a.DeviceID == report.DeviceID && a.SerialID == report.SerialID) > 0)
                        {
                            MessageBox.Show(Properties.Resources.l_255, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            return;
                        }
                        // Null means the report or its readings were not stored.
                        if (AppServer._ReportDbService.Create(report) == null)
                        {
                            MessageBox.Show(Properties.Resources.l_203, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            return;
                        }
                        // After a successful Create, the shown report is the copy read back from
                        // the database, not the deserialized object.
                        report = AppServer._ReportDbService.GetReport(report.DeviceID, report.SerialID);
                        MessageBox.Show(Properties.Resources.l_202, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        ShowReport(report);
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show(Properties.Resources.l_203, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }

        #endregion

        #region 系统设置
        /// <summary>
        /// Loads the settings file, or a fresh Setting when none is returned, into
        /// `_AppServer.AppSetting`, then fills the settings controls and sets TimeFormat.
        /// </summary>
        public void ShowSetting()
        {
            try
            {
                var appSetting = AppConfigUtil.GetAppSettingConfigFile();
                if (appSetting == null)
                {
                    appSetting = new Setting();
                }
                _AppServer.AppSetting = appSetting;
                // Under zh-CN the date order is fixed: any DateTimeFormat above 0 is reset to 0
                // and TimeFormat becomes year-first. Under any other language, 1 gives "dd/MM/yyyy
                // HH:mm:ss" and every other value gives "MM/dd/yyyy HH:mm:ss". For example, en-US
                // with 1 is day-first and en-US with 0 is month-first.
                if (_AppServer.AppSetting.SysLanguage == "zh-CN")
                {
                    if (_AppServer.AppSetting.DateTimeFormat > 0)
                    {
                        _AppServer.AppSetting.DateTimeFormat = 0;
                    }
                    TimeFormat = "yyyy/MM/dd HH:mm:ss";
                }
                else
                {
                    TimeFormat = _AppServer.AppSetting.DateTimeFormat == 1 ? "dd/MM/yyyy HH:mm:ss" : "MM/dd/yyyy HH:mm:ss";
                }
                // The combo box index and DateTimeFormat are the same number, so the combo's item
                // order must match the values tested above.
                cbbSettingDateTimeFormat.SelectedIndex = _AppServer.AppSetting.DateTimeFormat;
                txtSettingEmailName.Text = _AppServer.AppSetting.MailName;
                txtSettingEmailPassword.Password = _AppServer.AppSetting.MailPassword;
                txtSettingEmailSMTP.Text = _AppServer.AppSetting.MailSMTP;

                if (_AppServer.AppSetting.MailSSL)
                {
                    ccbSettingSSL.IsChecked = true;
                }
                else
                {
                    ccbSettingSSL.IsChecked = false;
                }
                txtSettingEmailPort.Text = _AppServer.AppSetting.MailPort.ToString();

                // A custom logo is used only if it is named and the file exists in a Resources
                // folder under the current working directory. Otherwise a neutral build loads a
                // file from that folder and other builds load the image embedded in the
                // application.
                if (!string.IsNullOrEmpty(_AppServer.AppSetting.Logo) && File.Exists(System.IO.Directory.GetCurrentDirectory() + "\\Resources\\" + _AppServer.AppSetting.Logo))
                {
                    imgSettingLogo.Source = new BitmapImage(new Uri(System.IO.Directory.GetCurrentDirectory() + "\\Resources\\" + _AppServer.AppSetting.Logo, UriKind.Absolute));
                }
                else
                {
                    if (AppServer.IsNeutralVersion)
                    {
                        imgSettingLogo.Source = new BitmapImage(new Uri(System.IO.Directory.GetCurrentDirectory() + "\\Resources\\logo_NotCopyright.png", UriKind.Absolute));
                    }
                    else
                    {
                        imgSettingLogo.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/logo.png"));
                    }
                }
                // Index 0 is zh-CN and every other stored language shows as index 1. The save
                // handler maps index 1 back to "en-US", so any other stored value becomes en-US on
                // the next save.
                cbbSettingLanguage.SelectedIndex = _AppServer.AppSetting.SysLanguage == "zh-CN" ? 0 : 1;

                // An empty web address gets a fixed default in non-neutral builds. The default is
                // set only in memory and reaches the file only if the user saves.
                if (string.IsNullOrEmpty(_AppServer.AppSetting.WebUrl))
                {
                    if (!AppServer.IsNeutralVersion)
                    {
                        _AppServer.AppSetting.WebUrl = "http://www.vendor.example";
                    }
                }
                txtSettingUrl.Text = _AppServer.AppSetting.WebUrl;
            }
            catch (Exception)
            {
                MessageBox.Show(Properties.Resources.l_250, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }



        /// <summary>
        /// Copies the controls into the live `_AppServer.AppSetting` object, writes it to the
        /// config file and then refreshes the views. The object is changed field by field, so if
        /// the port line throws, the fields set before it already hold their new values in memory
        /// although nothing is written.
        /// </summary>
        private void btnSettingSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _AppServer.AppSetting.DateTimeFormat = cbbSettingDateTimeFormat.SelectedIndex;
                _AppServer.AppSetting.MailName = txtSettingEmailName.Text;
                _AppServer.AppSetting.MailPassword = txtSettingEmailPassword.Password;
                _AppServer.AppSetting.MailSMTP = txtSettingEmailSMTP.Text;
                if (ccbSettingSSL.IsChecked.GetValueOrDefault())
                {
                    _AppServer.AppSetting.MailSSL = true;
                }
                else
                {
                    _AppServer.AppSetting.MailSSL = false;
                }

                // A port that is not a number throws here, and the outer handler then discards the
                // whole save, so nothing is written, and says that a setting is not valid.
                _AppServer.AppSetting.MailPort = Convert.ToInt32(txtSettingEmailPort.Text);
                string selectedLanguage = cbbSettingLanguage.SelectedIndex == 0 ? "zh-CN" : "en-US";
                bool reload = false;
                if (_AppServer.AppSetting.SysLanguage != selectedLanguage)
                {
                    reload = true;
                }

                _AppServer.AppSetting.SysLanguage = selectedLanguage;
                _AppServer.AppSetting.WebUrl = txtSettingUrl.Text;
                // The same zh-CN rule as in ShowSetting applies: a day-first or month-first choice
                // is stored as 0 under Chinese.
                if (_AppServer.AppSetting.SysLanguage == "zh-CN")
                {
                    if (_AppServer.AppSetting.DateTimeFormat > 0)
                    {
                        _AppServer.AppSetting.DateTimeFormat = 0;
                    }
                }
                // The file is written before the restart question so that a restarted process
                // reads the new language.
                AppConfigUtil.SetAppSettingConfigFile(_AppServer.AppSetting);
                if (reload)
                {
                    // On Yes, IsRestart is set, a new instance is started through Windows Forms,
                    // and this WPF application shuts down. Errors there are ignored, and the
                    // handler returns in either case, skipping the saved message and the refresh.
                    // On No, the new language is saved but this session continues in the old one.
                    if (MessageBox.Show(Properties.Resources.l_273, Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        try
                        {
                            IsRestart = true;
                            System.Windows.Forms.Application.Restart();
                            Application.Current.Shutdown();
                        }
                        catch (Exception)
                        {

                        }
                        return;
                    }
                }
                MessageBox.Show(Properties.Resources.l_172, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                // The statistics view is redrawn only when one was shown before. ShowReport is
                // called with `_Report` as it stands, even when no report is open.
                if (this._LastDeviceReport != null)
                {
                    ShowStatistical(_LastDeviceReport);
                }
                ShowReport(_Report);
            }
            catch (Exception)
            {
                MessageBox.Show(Properties.Resources.l_169, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }

        /// <summary>
        /// Resets to a new Setting, writes it to the file and reloads the controls through
        /// ShowSetting, which re-reads the file. Any failure here is swallowed without a message.
        /// </summary>
        private void btnSettingDefault_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _AppServer.AppSetting = new Setting();
                AppConfigUtil.SetAppSettingConfigFile(_AppServer.AppSetting);
                MessageBox.Show(Properties.Resources.l_204, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                ShowSetting();
            }
            catch (Exception)
            {
            }
        }

        #endregion


    }
}
