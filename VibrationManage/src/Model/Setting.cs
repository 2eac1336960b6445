using VibrationManage.Database;
using VibrationManage.Utils;

namespace VibrationManage.Model
{
    public class Setting
    {
        /// <summary>
        /// 日期时间格式
        /// </summary>
        public int DateTimeFormat { get; set; }

        /// <summary>
        /// 邮件人
        /// </summary>
        public string MailName { get; set; }

        /// <summary>
        /// 邮件人密码
        /// </summary>
        public string MailPassword { get; set; }

        /// <summary>
        /// 服务器
        /// </summary>
        public string MailSMTP { get; set; }

        /// <summary>
        /// SSL
        /// </summary>
        public bool MailSSL { get; set; }

        /// <summary>
        /// 端口
        /// </summary>
        public int MailPort { get; set; }

        /// <summary>
        /// 显示的Logo图标
        /// </summary>
        public string Logo { get; set; }

        /// <summary>
        /// LogoLink
        /// </summary>
        public string WebUrl { get; set; }

        /// <summary>
        /// SysLanguage
        /// </summary>
        public string SysLanguage { get; set; }

        /// <summary>
        /// Defaults used until stored settings are loaded; MailPassword gets no default and stays
        /// null.
        /// </summary>
        public Setting()
        {
            //设置初始化默认值
            DateTimeFormat = 0;

            // Placeholder mail values; MailSSL stays false, so mail starts on port 25 without SSL.
            MailName = "name@example.com";
            MailSMTP = "smtp.example.com";
            MailPort = 25;

            // Empty strings rather than null, so Logo and WebUrl can be read without a null check.
            Logo = "";
            WebUrl = "";

            SysLanguage = "en-US";
        }
    }
}
