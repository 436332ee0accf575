/*
 * Finds attached Android devices by running the bundled adb.exe and parsing its device list, picks
 * out the one that passes the model and serial checks, and forwards a local TCP port to it. Every
 * adb call goes through CallAdb, which runs adb hidden and logs the command and output to the ADB
 * log. It returns the output lines, or null when adb exits non-zero or cannot start. ListDevices
 * turns each line of "devices -l" into an AdbDevice with AdbDevice.Parse, dropping header and
 * blank lines, and GetWpsWifiUsbDevice returns the first listed device whose IsWpsUsb check
 * passes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace WpsGoWifi
{
    internal static class AdbClient
    {
        /// <summary>
        /// In the executable's folder, whatever the working directory (a shortcut or autostart
        /// sets another).
        /// </summary>
        private static readonly string ADB_EXE = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"platform-tools\adb.exe");

        /// <summary>
        /// Returns an empty list, not null, when adb fails, so callers can always iterate the
        /// result.
        /// </summary>
        public static List<AdbDevice> ListDevices()
        {
            List<AdbDevice> list = new List<AdbDevice>();
            string[] lines = CallAdb("devices -l");
            if (lines == null) return list;

            foreach (string line in lines)
            {
                AdbDevice device = AdbDevice.Parse(line);
                if (device != null) list.Add(device);
            }
            return list;
        }

        /// <summary>
        /// Returns null when no listed device passes IsWpsUsb or when adb fails; with several
        /// matches, the first in adb's output order wins.
        /// </summary>
        public static AdbDevice GetWpsWifiUsbDevice()
        {
            foreach (var device in ListDevices())
            {
                if (device.IsWpsUsb())
                {
                    return device;
                }
            }
            return null;
        }

        public static bool ForwardPort(string serial, int port)
        {
            // Quotes are stripped so the serial cannot close the quoted -s argument early; a null
            // serial becomes an empty string in the interpolated command.
            string safeSerial = serial?.Replace("\"", string.Empty);
            string[] results = CallAdb($"-s \"{safeSerial}\" forward tcp:{port} tcp:10071");
            if (results == null) return false;

            // adb prints nothing when the requested port was bound as asked, so empty output
            // counts as success.
            if (results.Length == 0 || results[0] == "") return true;

            // When adb prints a port number, it must equal the requested one; unparsable output
            // leaves outputPort at 0, which fails unless port 0 was requested.
            int.TryParse(results[0], out int outputPort);
            return outputPort == port;
        }

        /// <summary>
        /// run "adb.exe {command}", and get output.
        /// </summary>
        /// <param name="command">command. (do not include "adb") options.</param>
        private static string[] CallAdb(string command)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "adb " + command);
            try
            {
                using (Process p = new Process
                {
                    StartInfo =
                    {
                        FileName = ADB_EXE,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        Arguments = command
                    }
                })
                {
                    p.Start();

                    // Stderr is read alongside, so that neither stream fills up and blocks adb.
                    var error = p.StandardError.ReadToEndAsync();
                    // To avoid deadlocks, always read the output stream first and then wait.
                    string output = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();

                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, output);
                    // adb tells a failure (device offline, port taken) on stderr and by its exit code.
                    if (p.ExitCode != 0)
                    {
                        WriteLog(LOG_LEVEL.LL_ERROR_LOG, "adb " + command + " failed: " + error.Result);
                        return null;
                    }
                    // Lines are split on Environment.NewLine with empty entries removed, so
                    // trailing blank lines never reach the parsers.
                    return output.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                }
            }
            catch (Exception ex)
            {
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "CallAdb error: " + ex);
                return null;
            }
        }

        /// <summary>
        /// Logger adds ".log" and the date, so entries land in ADB{yyyyMMdd}.log, and only if the
        /// configured level allows them.
        /// </summary>
        private static void WriteLog(LOG_LEVEL level, string log)
        {
            WpsGoWifi.Logger.WriteLog("ADB", level, log);
        }
    }

    class AdbDevice
    {
        public string SerialNumber;
        public AdbState State;
        public string Description;
        public string Product;
        public string Model;
        public string DeviceName;

        /// <summary>
        /// Both checks must hold: the model must begin with "MSE" and the serial with one of the
        /// two prefixes below; a device parsed from a non-"device" state never has a Model, so it
        /// always fails.
        /// </summary>
        public bool IsWpsUsb()
        {
            if (string.IsNullOrEmpty(Model) || string.IsNullOrEmpty(SerialNumber))
            {
                return false;
            }

            if (!Model.StartsWith("MSE"))
            {
                return false;
            }

            if (SerialNumber.StartsWith("36636") || SerialNumber.StartsWith("36836"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Drops the first five characters, so a 15-character serial yields the last 10; serials
        /// shorter than 15 give null.
        /// </summary>
        public string GetPenIdWithoutRegion()
        {
            if (SerialNumber.Length >= 15)
                return SerialNumber.Substring(5);
            else
                return null;
        }

        public static AdbDevice Parse(string line)
        {
            if (string.IsNullOrWhiteSpace(line)) return null;

            if (line.StartsWith("List of devices attached"))
                return null;
            if (line.StartsWith("* daemon"))
                return null;

            // Splitting on spaces and tabs and then dropping the empties copes with adb's column
            // padding; "ABC  device model:MSE1" becomes ["ABC", "device", "model:MSE1"].
            string[] split = line.Split(new char[] { ' ', '\t' });
            split = split.Where(s => !string.IsNullOrWhiteSpace(s)).ToArray();
            if (split.Length >= 2)
            {
                AdbDevice device = new AdbDevice();
                device.SerialNumber = split[0];
                // If the state word does not parse, State keeps the enum's default value and the
                // extra fields below are skipped.
                Enum.TryParse(split[1], out AdbState outState);
                device.State = outState;

                if (outState == AdbState.device)
                {
                    for (int i = 2; i < split.Length; i++)
                    {
                        // Unprefixed tokens are concatenated into Description with no separator,
                        // starting from null.
                        if (split[i].StartsWith("product:"))
                            device.Product = split[i].Substring("product:".Length);
                        else if (split[i].StartsWith("model:"))
                            device.Model = split[i].Substring("model:".Length);
                        else if (split[i].StartsWith("device:"))
                            device.DeviceName = split[i].Substring("device:".Length);
                        else
                            device.Description += split[i];
                    }
                }

                return device;
            }
            return null;
        }
    }
}
