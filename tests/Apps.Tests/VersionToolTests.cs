/*
 * Starts VersionTool.exe from the output folder the way SystemInfo.GetOSInfo does, and checks that
 * its output, minus line endings, equals Environment.OSVersion.VersionString. It joins the
 * "WorkingDirectory" collection because it changes the process-wide current directory, as
 * AdbClientTests does.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Apps.Tests
{
    [Collection("WorkingDirectory")]
    public class VersionToolTests
    {
        [Fact]
        public void PrintsTheOsVersionStringAsSystemInfoReadsIt()
        {
            // As SystemInfo.GetOSInfo starts it: VersionTool.exe from the working folder, output redirected.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            var info = new ProcessStartInfo
            {
                FileName = "VersionTool.exe",
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            string output;
            using (var proc = Process.Start(info))
            {
                output = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();
                Assert.Equal(0, proc.ExitCode);
            }
            Assert.Equal(Environment.OSVersion.VersionString, output.TrimEnd('\r', '\n'));
        }
    }
}
