/*
 * Splash window that loads the app settings file and then, on a background task, swaps in a
 * pending database before opening MainWindow and closing itself. If DB\TDL.Temp exists under
 * AppServer.AppDataPath, it replaces DB\TDL.db. The current database is copied to a timestamped
 * _backup_ file and deleted, then the temporary file is copied in and deleted, with percentages
 * shown along the way. Labels change only through Dispatcher.BeginInvoke, because the restore runs
 * off the UI thread. A failure shows an error box, and startup still continues to MainWindow.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using VibrationManage.Model;

namespace VibrationManage
{
    /// <summary>
    /// 启动画面
    /// </summary>
    public partial class StartWindow : Window
    {
        public Setting _Setting;

        public StartWindow()
        {
            InitializeComponent();

            labTip.Content = Properties.Resources.l_454;

            Initialize();

            // The pauses of 1 s and 0.5 s keep the splash visible for at least 1.5 s, even when
            // there is nothing to restore.
            Task.Run(() =>
            {
                Thread.Sleep(1000);
                //数据还原
                DataRestore();

                Thread.Sleep(500);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MainWindow mainWindow = new MainWindow();
                    mainWindow.Show();

                    this.Close();
                }));
            });
        }

        /// <summary>
        /// Runs synchronously in the constructor, before the background task starts.
        /// </summary>
        public void Initialize()
        {
            AppConfigUtil.GetAppSettingConfigFile();
        }

        /// <summary>
        /// 数据还原
        /// </summary>
        public void DataRestore()
        {
            try
            {
                string dbFile = AppServer.AppDataPath + "DB\\TDL.db";
                string dbFileTemp = AppServer.AppDataPath + "DB\\TDL.Temp";

                if (File.Exists(dbFileTemp))//存在更新数据库
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        labTip.Content = Properties.Resources.l_456;
                    }));
                    ShowProgress("1%");

                    if (File.Exists(dbFile))//备份原数据库
                    {
                        // The name ends in yyMMddHHmmss, so backups from different seconds do not
                        // collide. File.Copy without overwrite throws if a file with that name
                        // already exists.
                        File.Copy(dbFile, dbFile + "_backup_" + DateTime.Now.ToString("yyMMddHHmmss"));

                        Thread.Sleep(200);
                        ShowProgress("10%");

                        File.Delete(dbFile);

                        Thread.Sleep(200);
                        ShowProgress("30%");
                    }
                    // If TDL.db did not exist, the temporary file is simply copied in.
                    File.Copy(dbFileTemp, dbFile);//复制新数据库

                    Thread.Sleep(200);
                    ShowProgress("50%");

                    // Reached only after the copy succeeded, so a failed copy leaves TDL.Temp for
                    // the next start.
                    File.Delete(dbFileTemp);//删除临时数据库

                    Thread.Sleep(200);
                    ShowProgress("100%");
                }
            }
            catch (Exception)
            {
                // The user is told before the main window starts; the old database is still in
                // place or in its _backup_ copy.
                MessageBox.Show(Properties.Resources.l_211, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }

        /// <summary>
        /// Safe to call from any thread. The label update is queued on the UI thread, and this
        /// method does not wait for it.
        /// </summary>
        public void ShowProgress(string strProgress)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                labProgress.Content = strProgress;
            }));
        }

    }
}
