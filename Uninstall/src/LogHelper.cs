/*
 * Appends timestamped entries to a log file whose path is the folder path, the base name and
 * ".Log" joined directly. WriteLog creates the file first when it is missing, through CreateFile
 * and FolderCreate, then appends to it. Any exception in WriteLog is caught and discarded, so
 * logging never throws to callers.
 */
using System;
using System.IO;
using System.Text;

namespace Uninstall
{
    public class LogHelper
    {
        public static void WriteLog(string path, string fileName, string msg)
        {
            try
            {
                // The path must end with a separator: for example, "C:\\Data\\" and "Run" give
                // "C:\\Data\\Run.Log".
                string filePath = path + fileName + ".Log";
                if (!FileExists(filePath))
                {
                    CreateFile(filePath, "");
                }
                using (StreamWriter streamWriter = File.AppendText(filePath))
                {
                    // This CRLF and WriteLine's own line ending leave a blank line after each
                    // entry.
                    msg += "\r\n";
                    streamWriter.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss: ") + msg);
                    streamWriter.Close();
                }
            }
            catch
            {
            }
        }
        public static bool FileExists(string filename)
        {
            return File.Exists(filename);
        }

        public static void CreateFile(string filename, string content)
        {
            filename = filename.Replace("/", "\\");
            if (filename.IndexOf("\\") > -1)
                FolderCreate(filename.Substring(0, filename.LastIndexOf("\\")));
            // The file is overwritten with GB2312 encoding; WriteLog passes empty content.
            StreamWriter streamWriter = new StreamWriter(filename, false, Encoding.GetEncoding("GB2312"));
            streamWriter.Write(content);
            streamWriter.Close();
        }

        public static void FolderCreate(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

    }
}
