using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;

namespace VibrationManage.Utils
{
    public static class EmailHelper
    {
        /// <summary>
        /// Sends one message from the account to the receiver with the files attached (files may
        /// be null). Returns 1 when sent, else 0 with the reason in error.
        /// </summary>
        public static int ToSendEmail(string subject, string body, List<string> files, string from, string password, string smtp, int port, bool ssl, string to, out string error)
        {
            error = "";
            try
            {
                using (MailMessage message = new MailMessage(from, to, subject, body))
                using (SmtpClient client = new SmtpClient(smtp, port))
                {
                    if (files != null)
                    {
                        foreach (string file in files)
                        {
                            message.Attachments.Add(new Attachment(file));
                        }
                    }
                    client.EnableSsl = ssl;
                    client.Credentials = new NetworkCredential(from, password);
                    client.Send(message);
                }
                return 1;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                LogHelper.WriteLog(LogFile.Error, "EmailHelper ToSendEmail => " + ex.Message);
                return 0;
            }
        }
    }
}
