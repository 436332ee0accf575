/*
 * Builds a support-request e-mail and hands it to the system's default mail client as a mailto:
 * URI. SendSupportMail assembles the mail and passes it to SendMailToURI. The subject carries the
 * title and the current local time. The body holds system information and, if asked, the newest
 * lines of today's UDP, TCP and connection logs. SendMailToURI returns an empty string on success
 * or the exception text when building or launching the URI fails, so callers test the result
 * instead of catching.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using WpsGoWifi.Properties;

namespace WpsGoWifi.Tools
{
    static class MailToUtility
    {
        public static string SendSupportMail(bool withLog)
        {
            // Subject and body are escaped later with EscapeDataString, so the spaces, brackets
            // and colons here end up percent-encoded in the URI.
            string subject = Resources.TitleMessage + " - Technology Support Request (" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ")";
            string body = SystemInfo.GetFullSystemInfo();
            body += "\n ";

            // add log
            if (withLog)
            {
                // A read error inside GetLastLogs arrives as text at the end of this section
                // rather than as an exception.
                string log = GetLastLogs();
                body += "\n\n[Error Logs]\n" + log;
            }
            return SendMailToURI(new List<string>() { "support@vendor.example" }, null, null, subject, body);
        }

        /// <summary>
        /// Reads up to three files named by prefix, today's invariant-culture yyyyMMdd and ".log".
        /// For each existing, non-empty file it appends a heading and at most the last 10 lines,
        /// newest first. Missing or empty files add nothing, so the result may be an empty string.
        /// </summary>
        private static string GetLastLogs()
        {
            string log = string.Empty;

            // Called outside the try, so an exception from the log path reaches the caller instead
            // of becoming log text.
            string physDir = Logger.GetLogPath();
            try
            {
                string strFile = "Udp" + DateTime.Today.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log";
                strFile = Path.Combine(physDir, strFile);
                if (File.Exists(strFile))
                {
                    string[] strFileLine = File.ReadAllLines(strFile);
                    if (strFileLine.Length > 0)
                    {
                        log += "UDP:\n";
                        // Example: a 25-line file gives n = 10, and i runs from 24 down to 15; a
                        // 3-line file gives n = 3 and i runs 2, 1, 0.
                        int n = Math.Min(strFileLine.Length, 10);
                        for (int i = strFileLine.Length - 1; i >= strFileLine.Length - n; i--)
                        {
                            log += strFileLine[i] + Environment.NewLine;
                        }
                    }
                }

                strFile = "Tcp" + DateTime.Today.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log";
                strFile = Path.Combine(physDir, strFile);
                if (File.Exists(strFile))
                {
                    string[] strFileLine = File.ReadAllLines(strFile);
                    if (strFileLine.Length > 0)
                    {
                        log += "TCP:\n";
                        int n = Math.Min(strFileLine.Length, 10);
                        for (int i = strFileLine.Length - 1; i >= strFileLine.Length - n; i--)
                        {
                            log += strFileLine[i] + Environment.NewLine;
                        }
                    }
                }

                strFile = "Connect" + DateTime.Today.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log";
                strFile = Path.Combine(physDir, strFile);
                if (File.Exists(strFile))
                {
                    string[] strFileLine = File.ReadAllLines(strFile);
                    if (strFileLine.Length > 0)
                    {
                        log += "Connection:\n";
                        int n = Math.Min(strFileLine.Length, 10);
                        for (int i = strFileLine.Length - 1; i >= strFileLine.Length - n; i--)
                        {
                            log += strFileLine[i] + Environment.NewLine;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // A failure stops reading at that point; sections already gathered are kept and
                // the exception message is appended after them.
                log += err.Message;
            }
            return log;
        }

        private static string GetRegionInfo()
        {
            return "\n\n[Locale]\n" + CultureInfo.CurrentUICulture.EnglishName + "\n";
        }


        /// <summary>
        /// 使用 mailto 创建邮件
        /// </summary>
        public static string SendMailToURI(List<string> vAddress, List<string> vCC, List<string> vBCC, string strSubject, string strBody)
        {
            // 邮件地址部分
            string mailto = "mailto:";
            // Each address list is joined with semicolons. The To list goes straight after
            // "mailto:", and CC and BCC go into the query after the subject and body. A "?" is
            // always appended, so with no parameters the URI simply ends in "?".
            try
            {
                // A null or empty vAddress leaves no recipient between "mailto:" and "?".
                if (vAddress != null && vAddress.Count > 0)
                {
                    string address = string.Join(";", vAddress);
                    if (!string.IsNullOrEmpty(address))
                    {
                        mailto += Uri.EscapeUriString(address);
                    }
                }

                // 邮件参数部分
                mailto += "?";

                // 将要加入到 mailto 中的参数列表
                var content = new List<string>();

                // EscapeDataString encodes &, ?, = and line breaks, so subject and body text
                // cannot split the query. For example, "A & B" becomes "subject=A%20%26%20B". The
                // address lists use EscapeUriString instead, which keeps reserved characters such
                // as ; and @ as they are.
                if (!string.IsNullOrEmpty(strSubject))
                {
                    content.Add("subject=" + Uri.EscapeDataString(strSubject)); // 邮件主题
                }
                if (!string.IsNullOrEmpty(strBody))
                {
                    content.Add("body=" + Uri.EscapeDataString(strBody));       // 邮件正文
                }

                if (vCC != null && vCC.Count > 0)
                {
                    string query = string.Join(";", vCC);
                    if (!string.IsNullOrEmpty(query))
                    {
                        content.Add("cc=" + Uri.EscapeUriString(query));           // 抄送
                    }
                }
                if (vBCC != null && vBCC.Count > 0)
                {
                    string query = string.Join(";", vBCC);
                    if (!string.IsNullOrEmpty(query))
                    {
                        content.Add("bcc=" + Uri.EscapeUriString(query));          // 密送
                    }
                }

                // 添加邮件参数到 mailto 上下文中
                mailto += string.Join("&", content);

                // 启动操作系统的默认邮件客户端程序
                Process.Start(mailto);
            }
            catch (Exception ex)
            {
                // 无法创建邮件
                return ex.ToString();
            }
            // Reached only when Process.Start returned without throwing.
            return string.Empty;
        }
    }
}
