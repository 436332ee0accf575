// Stand-in for the CpuClrNet45 library (not served by a registry): the processor name, read from WMI.
using System.Management;

namespace CpuClrNet45
{
    public class CpuId
    {
        public string GetName()
        {
            using (var searcher = new ManagementObjectSearcher("SELECT Name FROM Win32_Processor"))
            {
                foreach (ManagementObject processor in searcher.Get())
                {
                    return processor["Name"]?.ToString()?.Trim() ?? string.Empty;
                }
            }
            return string.Empty;
        }
    }
}
