/*
 * Builds diagnostic text and values about the app, the OS, the runtime, the hardware and the
 * connected device, plus localized help addresses. Most getters return a section that starts with
 * a blank line and a bracketed heading, and GetFullSystemInfo joins them with the device id block
 * from MatomoAnalytics. OS details come from VersionTool.exe, with the runtime's
 * Environment.OSVersion as fallback; the .NET Framework version comes from a registry release
 * number. Device sections read the static last-known values of the client that matches
 * GlobalEvent.CurrentConnectType. Language-dependent methods switch on the current UI culture's
 * two-letter ISO code and fall back to English.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Globalization;
using System.Reflection;

namespace WpsGoWifi.Tools
{
    /// <summary>
    /// Colloect the system info
    /// </summary>
    internal static class SystemInfo
    {
        /// <summary>
        /// GetUiLanguage returns these values as plain ints, with ENGLISH as the default.
        /// </summary>
        private enum WCUI_CharSet
        {
            CHINESE_TC = 1028,
            CHINESE_SC = 2052,
            GERMAN = 1031,
            ENGLISH = 1033,
            SPANISH = 1034,
            FRENCH = 1036,
            ITALIAN = 1040,
            JAPANESE = 1041,
            KOREAN = 1042
        }

        #region 1. Get Informtion

        /// <summary>
        /// 取得CPU資訊
        /// Gets the CPU information.
        /// </summary>
        /// <returns></returns>
        public static string GetCPUInfo()
        {
            try
            {
                // Any failure of the CPU id library gives an empty string, so the CPU section
                // simply drops out of the full info.
                CpuClrNet45.CpuId cpuId = new CpuClrNet45.CpuId();
                return "\n\n[CPU Info]\n" + cpuId.GetName();
            }
            catch { }
            return string.Empty;
        }

        /// <summary>
        /// 取得記憶體資訊
        /// Gets the memoryinfo.
        /// </summary>
        /// <returns></returns>
        public static string GetMemoryinfo()
        {
            Process proc = Process.GetCurrentProcess();
            // Integer division truncates to whole megabytes: 1,572,864,000 bytes / 1024 =
            // 1,536,000, then / 1024 = 1500 MB.
            long paged = proc.PagedMemorySize64 / 1024 / 1024;
            long working = proc.WorkingSet64 / 1024 / 1024;
            // Machine-wide physical memory comes from ComputerInfo; the paged and working-set
            // figures above belong to this process only. The format prints the total before the
            // available amount.
            Microsoft.VisualBasic.Devices.ComputerInfo myCompuyterInfo = new Microsoft.VisualBasic.Devices.ComputerInfo();
            ulong available = myCompuyterInfo.AvailablePhysicalMemory / 1024 / 1024;
            ulong totalAvailable = myCompuyterInfo.TotalPhysicalMemory / 1024 / 1024;
            return string.Format("\n\n[Memory Info]\nPagedMemorySize = {0} MB\nWorkingSet = {1} MB\nTotalMemory = {2} MB\nAvailableMemory = {3} MB", paged, working, totalAvailable, available);
        }

        /// <summary>
        /// 取得作業系統資訊
        /// Gets the os information.
        /// </summary>
        /// <returns></returns>
        public static string GetOSInfo()
        {
            ProcessStartInfo info = new ProcessStartInfo()
            {
                FileName = @"VersionTool.exe",
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            };

            string osVersion = null;
            try
            {
                using (var proc = Process.Start(info))
                {
                    // Reading all output before WaitForExit keeps the child from blocking on a
                    // full output pipe.
                    osVersion = proc.StandardOutput.ReadToEnd();
                    proc.WaitForExit();
                }

                // Removing line breaks joins the tool output into one line; the trailing space
                // separates it from the architecture suffix added at the end.
                osVersion = osVersion.Replace("\r", string.Empty);
                osVersion = osVersion.Replace("\n", string.Empty);
                osVersion = osVersion + @" ";
            }
            catch
            {
                // The fallback ends in ", " so the final text reads like "..., X64".
                osVersion = Environment.OSVersion.VersionString + @", ";
            }
            finally
            {
                // Runs on both paths. For example, "Microsoft Windows NT 10.0.22621.0, " becomes
                // "Microsoft Windows 10.0.22621.0, ".
                if (!string.IsNullOrEmpty(osVersion))
                {
                    osVersion = osVersion.Replace(@"Windows NT", @"Windows");
                }
            }

            //Win 11 判斷
            try
            {
                // The text is replaced only when the part after the prefix parses as a Version of
                // at least 10.0.22000.0. For example, 10.0.22631.0 gives "Microsoft Windows 11
                // (10.0.22631.0) ". Text that does not parse is kept as it is.
                Version win11BeginVersion = new Version(10, 0, 22000, 0);
                var osVWithoutPrefix = osVersion.Replace(@"Microsoft Windows ", "");
                if (Version.TryParse(osVWithoutPrefix, out var windowsVersion) && windowsVersion >= win11BeginVersion)
                {
                    osVersion = @"Microsoft Windows 11 (" + osVWithoutPrefix + @") ";
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            // Adds the architecture, the .NET Framework version, a newline and the culture's
            // English name, for example "X64, .NET Framework 4.8.0" followed by "English (United
            // States)".
            return osVersion + (Environment.Is64BitOperatingSystem ? @"X64" : @"X86") + ", .NET Framework " + CheckFor45DotVersion()
                + "\n" + CultureInfo.CurrentCulture.EnglishName;
        }

        /// <summary>
        /// Removes the "Microsoft Windows NT " prefix before parsing. A start failure, an exception
        /// or unparsable output all fall back to Environment.OSVersion.Version.
        /// </summary>
        public static Version GetOSVersion()
        {
            ProcessStartInfo info = new ProcessStartInfo()
            {
                FileName = "VersionTool.exe",
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            };

            string osVersionString = null;
            try
            {
                using (var proc = Process.Start(info))
                {
                    osVersionString = proc.StandardOutput.ReadToEnd();
                    proc.WaitForExit();
                }

                osVersionString = osVersionString.Replace(@"Microsoft Windows NT ", "");

                if (Version.TryParse(osVersionString, out var osVersion))
                {
                    return osVersion;
                }
            }
            catch { }

            return Environment.OSVersion.Version;
        }

        #region .NET Framework version
        /// <summary>
        /// Reads the 32-bit registry view. A missing Release value converts to 0, which matches
        /// none of the thresholds below.
        /// </summary>
        private static int Get45or451FromRegistry()
        {
            using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                return Convert.ToInt32(ndpKey.GetValue("Release"));
            }
        }

        private static string CheckFor45DotVersion()
        {
            // Thresholds are tested from highest to lowest, so the first one met wins. For
            // example, 528049 fails 533320 but passes 528040, giving "4.8.0".
            int releaseKey = Get45or451FromRegistry();
            if (releaseKey >= 533320)
            {
                return @"4.8.1";
            }
            else if (releaseKey >= 528040)
            {
                return @"4.8.0";
            }
            else if (releaseKey >= 461808)
            {
                return @"4.7.2";
            }
            else if (releaseKey >= 461308)
            {
                return @"4.7.1";
            }
            else if (releaseKey >= 460798)
            {
                return @"4.7";
            }
            else if (releaseKey >= 394802)
            {
                return @"4.6.2";
            }
            else if (releaseKey >= 394254)
            {
                return @"4.6.1";
            }
            else if (releaseKey >= 393295)
            {
                return @"4.6";
            }
            else if (releaseKey >= 393273)
            {
                return @"4.6 RC";
            }
            else if (releaseKey >= 379893)
            {
                return @"4.5.2";
            }
            else if (releaseKey >= 378675)
            {
                return @"4.5.1";
            }
            else if (releaseKey >= 378389)
            {
                return @"4.5";
            }
            // This code should never execute. A non-null release key should mean
            // that 4.5 or later is installed.
            return @"No 4.5 or later version detected";
        }
        #endregion

        /// <summary>
        /// 取得專案版本資訊
        /// Gets the version information.
        /// </summary>
        /// <returns></returns>
        public static string GetVersionInfo()
        {
            return @"v" + Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
        }

        /// <summary>
        /// 取得更新軟體所需專案版本資訊
        /// </summary>
        /// <returns></returns>
        public static string GetUpdateVersionInfo()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            // The numbers are joined with no separator: version 2.1.5 gives "215".
            return version.Major.ToString() + version.Minor.ToString() + version.Build.ToString();
        }

        /// <summary>
        /// 取得專案Log路徑
        /// Gets the log pat.
        /// </summary>
        /// <returns></returns>
        public static string GetLogPath()
        {
            return Logger.GetLogPath();
        }

        /// <summary>
        /// 取得系統訊息
        /// Gets the system information.
        /// </summary>
        /// <returns></returns>
        public static string GetSystemInfo()
        {
            // Wraps the GetOSInfo text under its own heading for GetFullSystemInfo.
            return "\n\n[OS Info]\n" + GetOSInfo();
        }

        /// <summary>
        /// 取得UI顯示語系
        /// Gets the cet UI language.
        /// </summary>
        /// <returns></returns>
        public static int GetUiLanguage()
        {
            var lang = WCUI_CharSet.ENGLISH;
            // Chinese is split by the full culture name, and only zh-CN and zh-CHS count as
            // simplified. Other Chinese names, such as zh-SG, get CHINESE_TC. A language not
            // listed keeps ENGLISH.
            switch(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
            {
                case "zh":
                {
                    if(CultureInfo.CurrentUICulture.Name == "zh-CN" || CultureInfo.CurrentUICulture.Name == "zh-CHS")
                    {
                        lang = WCUI_CharSet.CHINESE_SC;
                    }
                    else
                    {
                        lang = WCUI_CharSet.CHINESE_TC;
                    }
                    }
                    break;
                case "de":
                    lang = WCUI_CharSet.GERMAN;
                    break;
                case "en":
                    lang = WCUI_CharSet.ENGLISH;
                    break;
                case "es":
                    lang = WCUI_CharSet.SPANISH;
                    break;
                case "fr":
                    lang = WCUI_CharSet.FRENCH;
                    break;
                case "it":
                    lang = WCUI_CharSet.ITALIAN;
                    break;
                case "ja":
                    lang = WCUI_CharSet.JAPANESE;
                    break;
                case "ko":
                    lang = WCUI_CharSet.KOREAN;
                    break;
                default:
                    break;
            }
            return (int)lang;
        }

        /// <summary>
        /// Gets the name of the application.
        /// </summary>
        /// <returns></returns>
        public static string GetAppName()
        {
            // For example "[App]" on one line, then the resource title, "v1.2.3" and "(ja-JP)".
            return "[App]\n" + Properties.Resources.TitleMessage + @" " + GetVersionInfo() + @" (" + GetAppLocale() + @")";
        }

        /// <summary>
        /// 取得app語系
        /// Gets the cet application locale.
        /// </summary>
        /// <returns></returns>
        public static string GetAppLocale()
        {
            string cultureName;

            // Maps each language to one fixed region. Only zh-CN gives simplified Chinese here,
            // whereas GetUiLanguage also accepts zh-CHS.
            switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
            {
                case "zh":
                    {
                        if (CultureInfo.CurrentUICulture.Name == "zh-CN")
                        {
                            cultureName = "zh-CN";
                        }
                        else
                        {
                            cultureName = "zh-TW";
                        }
                    }
                    break;
                case "ja":
                    cultureName = "ja-JP";
                    break;
                case "de":
                    cultureName = "de-DE";
                    break;
                case "es":
                    cultureName = "es-ES";
                    break;
                case "fr":
                    cultureName = "fr-FR";
                    break;
                case "it":
                    cultureName = "it-IT";
                    break;
                case "ko":
                    cultureName = "ko-KR";
                    break;
                case "en":
                default:
                    cultureName = "en-US";
                    break;
            }
            return cultureName;
        }

        /// <summary>
        /// Gets the full system information.
        /// </summary>
        /// <returns></returns>
        public static string GetFullSystemInfo()
        {
            // GetAppName starts the text without leading newlines; every later section begins with
            // a blank line, and the id block comes last. Building the id block can write a new
            // device id to the registry.
            return GetAppName() + GetSystemInfo() + GetCPUInfo() + GetMemoryinfo() + GetLastModel() + GetLastFW() + GetLastSN() + "\n\n" + MatomoAnalytics.GetFrieldlyIDInfo();
        }

        /// <summary>
        /// WebSocket reads the WiFi client, ADB the USB TCP manager and UsbCom the USB COM manager;
        /// any other type reads WpsGoClient. An empty model prints "(Disconnected)".
        /// </summary>
        static string GetLastModel()
        {
            string text = "\n\n[Model]\n";

            if (GlobalEvent.CurrentConnectType == ConnectType.WebSocket)
            {
                if (string.IsNullOrEmpty(WpsWifiClient.LastModel))
                {
                    text = text + "(Disconnected)";
                }
                else
                {
                    text = text + WpsWifiClient.LastModel + " (WiFi mode)";
                }

            }
            else if (GlobalEvent.CurrentConnectType == ConnectType.ADB)
            {
                if (string.IsNullOrEmpty(UsbTcpClientManager.LastModel))
                {
                    text = text + "(Disconnected)";
                }
                else
                {
                    text = text + UsbTcpClientManager.LastModel + " (USB mode)";
                }
            }
            else if (GlobalEvent.CurrentConnectType == ConnectType.UsbCom)
            {
                if (string.IsNullOrEmpty(UsbComClientManager.LastModel))
                {
                    text = text + "(Disconnected)";
                }
                else
                {
                    text = text + UsbComClientManager.LastModel + " (USB Com mode)";
                }
            }
            else
            {
                if (string.IsNullOrEmpty(WpsGoClient.LastModel))
                {
                    text = text + "(Disconnected)";
                }
                else
                {
                    text = text + WpsGoClient.LastModel + " (WPS Go)";
                }
            }


            return text;
        }

        /// <summary>
        /// Uses the same branch order as GetLastModel but adds no mode suffix.
        /// </summary>
        static string GetLastFW()
        {
            string text = "\n\n[Firmware]\n";

            if (GlobalEvent.CurrentConnectType == ConnectType.WebSocket)
            {
                if (string.IsNullOrEmpty(WpsWifiClient.LastFwVersion))
                {
                    text = text + "(Disconnected)";
                }
                else
                {
                    text = text + WpsWifiClient.LastFwVersion;
                }
            }
            else if (GlobalEvent.CurrentConnectType == ConnectType.ADB)
            {
                if (string.IsNullOrEmpty(UsbTcpClientManager.LastFwVersion))
                {
                    text = text + "(Disconnected)";
                }
                else
                {
                    text = text + UsbTcpClientManager.LastFwVersion;
                }
            }
            else if (GlobalEvent.CurrentConnectType == ConnectType.UsbCom)
            {
                if (string.IsNullOrEmpty(UsbComClientManager.LastFwVersion))
                {
                    text = text + "(Disconnected)";
                }
                else
                {
                    text = text + UsbComClientManager.LastFwVersion;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(WpsGoClient.LastFwVersion))
                {
                    text = text + "(Disconnected)";
                }
                else
                {
                    text = text + WpsGoClient.LastFwVersion;
                }
            }

            return text;
        }

        /// <summary>
        /// The same branches as above, except that the last branch prints WpsGoClient.PenId, since
        /// it has no LastSN value.
        /// </summary>
        static string GetLastSN()
        {
            string text = "\n\n[SN]\n";

            if (GlobalEvent.CurrentConnectType == ConnectType.WebSocket)
            {
                if (string.IsNullOrEmpty(WpsWifiClient.LastSN))
                {
                    text = text + "(Disconnected)";
                }
                else
                {
                    text = text + WpsWifiClient.LastSN;
                }
            }
            else if (GlobalEvent.CurrentConnectType == ConnectType.ADB)
            {
                if (string.IsNullOrEmpty(UsbTcpClientManager.LastSN))
                {
                    text = text + "(Disconnected)";
                }
                else
                {
                    text = text + UsbTcpClientManager.LastSN;
                }
            }
            else if (GlobalEvent.CurrentConnectType == ConnectType.UsbCom)
            {
                if (string.IsNullOrEmpty(UsbComClientManager.LastSN))
                {
                    text = text + "(Disconnected)";
                }
                else
                {
                    text = text + UsbComClientManager.LastSN;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(WpsGoClient.PenId))
                {
                    text = text + "(Disconnected)";
                }
                else
                {
                    text = text + WpsGoClient.PenId;
                }
            }

            return text;
        }

        /// <summary>
        /// Gets the product URL.
        /// </summary>
        /// <returns></returns>
        public static string GetProductUrl()
        {
            // Chooses by PreferredConnectType rather than the current connection; only zh-CN gets
            // the alternate product address in the WpsGO case.
            if(GlobalEvent.PreferredConnectType == ConnectType.WpsGO)
            {
                string productUrl = @"https://www.product.example/";
                if (CultureInfo.CurrentUICulture.Name == "zh-CN")
                {
                    productUrl = @"https://www.product-cn.example/";
                }
                return productUrl;
            }
            else
            {
                return @"https://www.vendor.example/";
            }
        }

        /// <summary>
        /// Gets the faq URL.
        /// </summary>
        /// <returns></returns>
        public static string GetFaqUrl()
        {
            // Chooses by PreferredConnectType, like GetProductUrl.
            if (GlobalEvent.PreferredConnectType == ConnectType.WpsGO)
            {
                return @"https://support.vendor.example/";
            }
            else
            {
                return @"https://d.vendor.example/wpsgousb";
            }
        }

        /// <summary>
        /// Gets the connect faql URL.
        /// </summary>
        /// <returns></returns>
        public static string GetConnectFaqlUrl() => GetZendeskBaseUrl() + "sections/4402746157337";

        /// <summary>
        /// Gets the firewall faql URL.
        /// </summary>
        /// <returns></returns>
        public static string GetFirewallFaqlUrl() => GetZendeskBaseUrl() + "articles/4403089350297";

        /// <summary>
        /// Gets the tutorial URL.
        /// </summary>
        /// <returns></returns>
        public static string GetTutorialUrl()
        {
            // WpsGO gets a localized help article; any other type gets the same fixed page as
            // GetFaqUrl.
            if (GlobalEvent.PreferredConnectType == ConnectType.WpsGO)
            {
                return GetZendeskBaseUrl() + "articles/4413819744409";
            }
            else
            {
                return @"https://d.vendor.example/wpsgousb";
            }
        }

        /// <summary>
        /// Gets the zendesk base URL.
        /// </summary>
        /// <returns></returns>
        static string GetZendeskBaseUrl()
        {
            string langName = "";
            // Chinese maps to zh-cn or zh-tw by full culture name. Korean and English both fall to
            // en-us here, unlike GetAppLocale, which has a Korean entry. The language segment is
            // followed by a slash, so ja ends the base address with "ja/".
            switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
            {
                case "zh":
                    {
                        langName = CultureInfo.CurrentUICulture.Name == "zh-CN"? "zh-cn" : "zh-tw";
                    }
                    break;
                case "ja":
                    langName = "ja";
                    break;
                case "de":
                    langName = "de";
                    break;
                case "es":
                    langName = "es";
                    break;
                case "fr":
                    langName = "fr";
                    break;
                case "it":
                    langName = "it";
                    break;
                default:
                    langName = "en-us";
                    break;
            }
            return @"https://support.vendor.example/hc/" + langName + @"/";
        }

        #endregion
    }
}
