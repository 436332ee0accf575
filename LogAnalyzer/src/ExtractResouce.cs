using System;
using System.IO;
using System.Reflection;

namespace LogAnalyzer
{
    /// <summary>
    /// Writes the TWAIN caller test files embedded under "TwainCallerTest/" into a folder. The
    /// test program is an outside binary: what is embedded is what is written.
    /// </summary>
    public static class ExtractResouce
    {
        private const string Prefix = "TwainCallerTest/";

        /// <summary>
        /// False with failedPath set to the first file that could not be written.
        /// </summary>
        public static bool ExtractExes(string folder, out string failedPath)
        {
            failedPath = null;
            Assembly assembly = Assembly.GetExecutingAssembly();
            foreach (string name in assembly.GetManifestResourceNames())
            {
                if (!name.StartsWith(Prefix, StringComparison.Ordinal))
                    continue;

                string path = Path.Combine(folder, name.Substring(Prefix.Length).Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar));
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (Stream source = assembly.GetManifestResourceStream(name))
                    using (FileStream target = new FileStream(path, FileMode.Create, FileAccess.Write))
                    {
                        source.CopyTo(target);
                    }
                }
                catch (Exception ex)
                {
                    CommonLog.ExceptionHandler.HandleException("ExtractResouce", ex);
                    failedPath = path;
                    return false;
                }
            }
            return true;
        }
    }
}
