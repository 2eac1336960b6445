/*
 * Reads and writes the Setting object as XML with XmlSerializer in one file under the application
 * data folder. Reading turns any failure (a missing file, a locked file or malformed XML) into
 * null and a log line, so every caller must handle null. Writing lets exceptions through and
 * replaces the whole file each time.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using VibrationManage.Model;
using VibrationManage.Utils;

namespace VibrationManage
{
    /// <summary>
    /// Keeps the program settings as XML in AppDataPath\Setting.config.
    /// </summary>
    public static class AppConfigUtil
    {
        private static string ConfigFile
        {
            get { return AppServer.AppDataPath + "Setting.config"; }
        }

        /// <summary>
        /// Null when there is no readable settings file.
        /// </summary>
        public static Setting GetAppSettingConfigFile()
        {
            try
            {
                if (!File.Exists(ConfigFile))
                {
                    return null;
                }
                using (FileStream stream = File.OpenRead(ConfigFile))
                {
                    return (Setting)new XmlSerializer(typeof(Setting)).Deserialize(stream);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, "AppConfigUtil GetAppSettingConfigFile => " + ex.Message);
                return null;
            }
        }

        public static void SetAppSettingConfigFile(Setting setting)
        {
            // Creates the data folder first so that File.Create has a place to write; nothing
            // happens when the folder already exists.
            Directory.CreateDirectory(AppServer.AppDataPath);
            using (FileStream stream = File.Create(ConfigFile))
            {
                new XmlSerializer(typeof(Setting)).Serialize(stream, setting);
            }
        }
    }
}
