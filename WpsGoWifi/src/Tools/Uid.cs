/*
 * Builds an identifier from the machine's first active IPv4 address and a random six-digit suffix.
 * GetAllLocalIPv4 supplies the addresses in the order the network interfaces are enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace WpsGoWifi.Tools
{
    internal static class Uid
    {
        public static string GenerateUid()
        {
            // With no qualifying address the prefix is empty, so the result starts with the colon.
            var firstIP = GetAllLocalIPv4().FirstOrDefault() ?? string.Empty;
           
            // Next's upper bound is exclusive, so values run from 0 to 999998 and are zero-padded
            // to six digits: 4217 becomes "004217".
            var randDigits = new Random().Next(0, 999999).ToString("000000");

            return firstIP + ":" + randDigits;
        }

        public static List<string> GetAllLocalIPv4()
        {
            var ipAddrList = new List<string>();

            foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Only interfaces that are up and are neither loopback nor of Unknown type are
                // read, and only their IPv4 unicast addresses are collected.
                if (item.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                    item.NetworkInterfaceType != NetworkInterfaceType.Unknown && // skip suspected virtual adapter
                    item.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (UnicastIPAddressInformation ip in item.GetIPProperties().UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            Console.WriteLine(string.Format("Find interface={0} tpye={1} IP={2}", item.Name, item.NetworkInterfaceType, ip.Address));
                            ipAddrList.Add(ip.Address.ToString());
                        }
                    }
                }
            }

            return ipAddrList;
        }
    }
}
