using System;

namespace VibrationManage.Utils
{
    /// <summary>
    /// One dated log file per LogFile value under AppDataPath\Log\, written by the uninstaller's
    /// LogHelper.
    /// </summary>
    public static class LogHelper
    {
        public static void WriteLog(LogFile logFile, string msg)
        {
            Uninstall.LogHelper.WriteLog(AppServer.AppDataPath + "Log\\", logFile.ToString() + "_" + DateTime.Now.ToString("yyyyMMdd"), msg);
        }
    }
}
