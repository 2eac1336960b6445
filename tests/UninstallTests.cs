/*
 * These tests start Uninstall.exe under Mono as a child process, with HOME pointed at a new
 * temporary folder so that the program's AppData lands in HOME/.config/BELRARIA. PATH can put the
 * stubs folder first, which is where the program's installer call is found. The tests read the
 * removal request back from the file named in MSIEXEC_LOG. Each test checks the program's standard
 * output, what is left in the AppData folder, and the day's Uninstall log that the program writes
 * there.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>Runs the built Uninstall.exe under Mono, the way a user starts it.</summary>
    public class UninstallTests : IDisposable
    {
        /// <summary>
        /// The stubs folder is four levels above the test output folder.
        /// </summary>
        static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a home folder of its own.
        /// </summary>
        readonly string _Home = Path.Combine(Path.GetTempPath(), "uninst_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Mono resolves the application data folder to XDG_CONFIG_HOME when that variable is set
        /// and to HOME/.config otherwise, so the variable is removed below to make this path hold.
        /// </summary>
        string AppData => Path.Combine(_Home, ".config", "BELRARIA");
        string MsiLog => Path.Combine(_Home, "msiexec.log");

        /// <summary>
        /// Every test calls Run, which creates _Home, so the folder exists here.
        /// </summary>
        public void Dispose() { Directory.Delete(_Home, true); }

        string Run(string args, bool withStub = true)
        {
            Directory.CreateDirectory(_Home);
            var psi = new ProcessStartInfo("mono", "Uninstall.exe " + args)
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            psi.EnvironmentVariables["HOME"] = _Home;
            psi.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            // Mono's IOMAP setting makes file lookups ignore case and accept backslash separators,
            // so Windows-style paths in the program resolve on this system.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["MSIEXEC_LOG"] = MsiLog;
            // Without the stubs folder, the program's installer call cannot be found, which the
            // NoInstaller test relies on.
            psi.EnvironmentVariables["PATH"] = withStub ? Stubs + ":/usr/bin:/bin" : "/usr/bin:/bin";
            using (var p = Process.Start(psi))
            {
                // The output is read to the end before WaitForExit, so a full pipe cannot block
                // the child while the test waits for it.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        string WaitForMsiLog()
        {
            // The log can appear after Run returns, so this polls for up to 50 × 100 ms, which is
            // 5 s. If the file never appears, ReadAllText throws and the test fails.
            for (int i = 0; i < 50 && !File.Exists(MsiLog); i++)
                System.Threading.Thread.Sleep(100);
            return File.ReadAllText(MsiLog).Trim();
        }

        /// <summary>
        /// Creates two subfolders, with Log holding a nested Old, two settings files, and one
        /// unrelated file, so the tests can tell which items the program removes.
        /// </summary>
        void MakeAppData()
        {
            Directory.CreateDirectory(Path.Combine(AppData, "DB"));
            Directory.CreateDirectory(Path.Combine(AppData, "Log", "Old"));
            File.WriteAllText(Path.Combine(AppData, "Setting.config"), "x");
            File.WriteAllText(Path.Combine(AppData, "Setting.xml"), "x");
            File.WriteAllText(Path.Combine(AppData, "other.txt"), "x");
        }

        /// <summary>
        /// With DeleteAppData, both settings files and every subfolder go, other.txt stays, and the
        /// log names each removed folder as its path plus a period.
        /// </summary>
        [Fact]
        public void DeleteAppData_RemovesSettingsAndFolders_ThenRequestsRemoval()
        {
            MakeAppData();
            string output = Run("DeleteAppData");

            Assert.Contains("All file have been successfully deleted.", output);
            Assert.False(File.Exists(Path.Combine(AppData, "Setting.config")));
            Assert.False(File.Exists(Path.Combine(AppData, "Setting.xml")));
            Assert.Empty(Directory.GetDirectories(AppData));
            Assert.True(File.Exists(Path.Combine(AppData, "other.txt")));
            string log = File.ReadAllText(Path.Combine(AppData, "Uninstall_" + DateTime.Now.ToString("yyyyMMdd") + ".Log"));
            Assert.Contains("Delete the directory", log);
            Assert.Contains("/DB.", log);
            Assert.Contains("/Log.", log);
            Assert.Contains("All file have been successfully deleted.", log);
            Assert.Contains("Uninstallation process completed.", log);
            Assert.Equal("/x {240A6C06-1A42-4E4C-8635-F98B11BA56A0}", WaitForMsiLog());
        }

        /// <summary>
        /// Matching is case-sensitive: "deleteappdata" deletes nothing, and DB and Log remain, yet
        /// removal is still requested.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("deleteappdata")]
        public void OtherArguments_DeleteNothing_ButStillRequestRemoval(string args)
        {
            MakeAppData();
            Assert.Contains("Uninstallation process completed.", Run(args));
            Assert.True(File.Exists(Path.Combine(AppData, "Setting.config")));
            Assert.Equal(2, Directory.GetDirectories(AppData).Length);
            Assert.Equal("/x {240A6C06-1A42-4E4C-8635-F98B11BA56A0}", WaitForMsiLog());
        }

        [Fact]
        public void MissingFolder_IsReported()
        {
            // MakeAppData is not called, so the AppData folder is absent.
            Assert.Contains("The specified directory does not exist.", Run("DeleteAppData"));
        }

        [Fact]
        public void NoInstaller_ErrorIsPrintedAndLogged()
        {
            MakeAppData();
            string output = Run("", withStub: false);
            Assert.Contains("Error during uninstallation: ", output);
            string log = File.ReadAllText(Path.Combine(AppData, "Uninstall_" + DateTime.Now.ToString("yyyyMMdd") + ".Log"));
            Assert.Contains("Error during uninstallation: ", log);
        }
    }
}
