/*
 * Optionally clears the application's roaming AppData folder, then launches Windows Installer to
 * remove a fixed product code. DeleteAppDataFolders runs only when the first argument is
 * "DeleteAppData", and UninstallProgram runs afterwards in every case. Both steps log through
 * LogHelper into the same folder being cleaned and echo to the console.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Linq;

namespace Uninstall
{
    class Program
    {
        /// <summary>
        /// The trailing backslash is needed because the settings file names and LogHelper's file
        /// name are appended directly.
        /// </summary>
        public static string AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + "BELRARIA" + "\\";
        /// <summary>
        /// The name is fixed once at startup and carries the day's date, so runs on different days
        /// write separate logs.
        /// </summary>
        public static String LogFileName = "Uninstall_" + DateTime.Now.ToString("yyyyMMdd");
        static void Main(string[] args)
        {
            if (args != null && args.Count() > 0 && args[0] == "DeleteAppData")
            {
                DeleteAppDataFolders();
            }
            UninstallProgram("{240A6C06-1A42-4E4C-8635-F98B11BA56A0}");
        }
        static void DeleteAppDataFolders()
        {
            if (Directory.Exists(AppDataPath))
            {
                try
                {
                    // Only these two top-level files are deleted; other loose files, including the
                    // log, remain.
                    if (File.Exists(AppDataPath + "Setting.config"))
                        File.Delete(AppDataPath + "Setting.config");
                    if (File.Exists(AppDataPath + "Setting.xml"))
                        File.Delete(AppDataPath + "Setting.xml");

                    // An exception on any subfolder ends the loop, so later subfolders stay and
                    // the catch reports it.
                    string[] subfolders = Directory.GetDirectories(AppDataPath);
                    foreach (string subfolder in subfolders)
                    {
                        Directory.Delete(subfolder, true);
                        LogHelper.WriteLog(AppDataPath, LogFileName, "Delete the directory " + subfolder + ".");
                    }
                    LogHelper.WriteLog(AppDataPath, LogFileName, "All file have been successfully deleted.");
                    Console.WriteLine("All file have been successfully deleted.");
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog(AppDataPath, LogFileName, "Error deleting file : " + ex.Message);
                    Console.WriteLine("Error deleting file : " + ex.Message);
                }
            }
            else
            {
                // Because LogHelper creates missing folders, this message recreates the AppData
                // folder with a log file in it.
                LogHelper.WriteLog(AppDataPath, LogFileName, "The specified directory does not exist.");
                Console.WriteLine("The specified directory does not exist.");
            }
        }

        static void UninstallProgram(string productCode)
        {
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = Path.Combine(Environment.SystemDirectory, "msiexec.exe"),
                    Arguments = "/x " + productCode
                };

                // Start does not wait for msiexec to exit, so the message below is logged once it
                // has been launched.
                using (Process process = new Process())
                {
                    process.StartInfo = psi;
                    process.Start();
                }
                LogHelper.WriteLog(AppDataPath, LogFileName, "Uninstallation process completed.");
                Console.WriteLine("Uninstallation process completed.");
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(AppDataPath, LogFileName, "Error during uninstallation: " + ex.Message);
                Console.WriteLine("Error during uninstallation: " + ex.Message);
            }
        }
    }
}
