/*
 * Applies the language from the saved settings, when they hold one, to the UI and formatting
 * culture of the startup thread, then creates the export folder before startup goes on.
 */
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;

namespace VibrationManage
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            var setting = AppConfigUtil.GetAppSettingConfigFile();
            if (setting != null && !string.IsNullOrEmpty(setting.SysLanguage))
            {
                AppServer.AppLanguage = setting.SysLanguage;
            }
            // Only this thread changes; resource strings read on it follow CurrentUICulture, and
            // dates and numbers follow CurrentCulture.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
            Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);

            //导出文件目录
            Directory.CreateDirectory(AppServer.AppDataPath + "OutPut");

            base.OnStartup(e);
        }
    }
}
