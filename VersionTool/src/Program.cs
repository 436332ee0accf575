/*
 * Prints the OS version string; from build 22000 on, it swaps the ".0" after the build number for
 * the UBR DWORD from the CurrentVersion registry key, and prints the plain string if that value is
 * missing, has another kind, or reading it throws.
 */
using System;
using Microsoft.Win32;

namespace VersionTool
{
    class Program
    {
        static void Main(string[] args)
        {
            Version windows11 = new Version(10, 0, 22000, 0);

            if (Environment.OSVersion.Version < windows11)
            {
                Console.WriteLine(Environment.OSVersion.VersionString);
            }
            else
            {
                // Figure out what's in the registry.
                try
                {
                    RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion");

                    if (key != null)
                    {
                        object value = key.GetValue("UBR");

                        if (value != null)
                        {
                            if (key.GetValueKind("UBR") == RegistryValueKind.DWord)
                            {
                                int ubr = Convert.ToInt32(value);
                                string result = Environment.OSVersion.VersionString;
                                string build = Environment.OSVersion.Version.Build.ToString();
                                // With build 22631 and UBR 3007, "22631.0" becomes "22631.3007";
                                // if the text lacks build plus ".0", Replace returns it unchanged.
                                result = result.Replace(build + ".0", build + "." + ubr.ToString());
                                Console.WriteLine(result);
                                // Returning here skips the fallback print below, so exactly one
                                // line is written.
                                return;
                            }
                        }
                    }
                }
                catch
                {
                    // Trap error and fall back to the default approach.
                }

                // If something goes wrong, just display the default value.
                Console.WriteLine(Environment.OSVersion.VersionString);
            }
        }
    }
}
