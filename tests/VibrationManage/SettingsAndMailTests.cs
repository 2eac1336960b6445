/*
 * Checks the settings file helpers and the mail sender against local resources under the test's
 * Root. Settings written by SetAppSettingConfigFile are read back field by field, and an absent or
 * malformed Setting.config reads as null. For mail, ReceiveOne plays the server side of an SMTP
 * exchange on a loopback listener and returns everything the client sent. The test then looks for
 * the recipient, subject and attachment name in that raw text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using VibrationManage;
using VibrationManage.Model;
using VibrationManage.Utils;
using Xunit;

namespace Tests
{
    public class SettingsAndMailTests : AppDataTest
    {
        [Fact]
        public void Settings_SavedComeBack_MissingOrBrokenGiveNull()
        {
            // No settings file exists yet, so the read gives null.
            Assert.Null(AppConfigUtil.GetAppSettingConfigFile());

            AppConfigUtil.SetAppSettingConfigFile(new Setting { DateTimeFormat = 1, MailName = "a@b.c", MailPort = 587, MailSSL = true, SysLanguage = "zh-CN", WebUrl = "http://example.com" });
            var setting = AppConfigUtil.GetAppSettingConfigFile();
            Assert.Equal(new object[] { 1, "a@b.c", 587, true, "zh-CN", "http://example.com" },
                new object[] { setting.DateTimeFormat, setting.MailName, setting.MailPort, setting.MailSSL, setting.SysLanguage, setting.WebUrl });

            // Overwriting Setting.config with cut-off XML makes the read return null rather than
            // throw.
            File.WriteAllText(Path.Combine(Root, "Setting.config"), "<Setting><broken");
            Assert.Null(AppConfigUtil.GetAppSettingConfigFile());
        }

        /// <summary>A one-message SMTP listener on 127.0.0.1 that returns what it was sent.</summary>
        static async Task<string> ReceiveOne(TcpListener listener)
        {
            using (var client = await listener.AcceptTcpClientAsync())
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                var received = new StringBuilder();
                // The 220 greeting goes first because an SMTP client waits for it before sending
                // EHLO.
                await writer.WriteLineAsync("220 localhost");
                string line;
                // Lines with no known command, such as headers and body after DATA, are recorded
                // without a reply; the loop ends on QUIT or when the client closes the stream.
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    received.AppendLine(line);
                    if (line.StartsWith("EHLO")) await writer.WriteLineAsync("250 localhost");
                    else if (line == "DATA") await writer.WriteLineAsync("354 go");
                    else if (line == ".") await writer.WriteLineAsync("250 queued");
                    else if (line == "QUIT") { await writer.WriteLineAsync("221 bye"); break; }
                    else if (line.StartsWith("MAIL") || line.StartsWith("RCPT")) await writer.WriteLineAsync("250 ok");
                }
                return received.ToString();
            }
        }

        [Fact]
        public void Email_IsSentWithAttachments_AndFailsWhenNothingListens()
        {
            string attachment = Path.Combine(Root, "OutPut", "report.csv");
            File.WriteAllText(attachment, "a,b");
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The receive task starts before the send; Result then blocks until the exchange ends
            // at QUIT.
            var received = ReceiveOne(listener);

            int sent = EmailHelper.ToSendEmail("Report", "See attached", new List<string> { attachment }, "from@example.com", "secret", "127.0.0.1", port, false, "to@example.com", out string error);
            string message = received.Result;
            listener.Stop();

            Assert.Equal("", error);
            Assert.True(sent > 0);
            Assert.Contains("RCPT TO:<to@example.com>", message);
            Assert.Contains("Subject: Report", message);
            Assert.Contains("report.csv", message);

            // After Stop nothing listens on the port, so this send returns 0 and fills error.
            Assert.Equal(0, EmailHelper.ToSendEmail("Report", "x", null, "from@example.com", "secret", "127.0.0.1", port, false, "to@example.com", out error));
            Assert.NotEmpty(error);
        }
    }
}
