// CommonInfra.ipArp: the in-house ARP look-ups that no folder holds, written from their callers
// (MX.Gateway, for terminals on DHCP): the MAC address of an IP address and the current IP address of
// a MAC address, read from the system's ARP table (/proc/net/arp, else the output of `arp -a`).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace CommonInfra
{
    public static class ipArp
    {
        /// <summary>The MAC address the ARP table holds for the IP address, or "" when it holds none.</summary>
        public static string GetMACAddress(string ip)
        {
            foreach (var entry in ReadTable())
                if (entry.Key == ip)
                    return entry.Value;
            return "";
        }

        /// <summary>The IP address the ARP table holds for the MAC address; the old IP address when it holds none.</summary>
        public static string GetNewIPfromMac(string mac, string oldIp)
        {
            string wanted = Normalize(mac);
            if (wanted == "")
                return oldIp;
            foreach (var entry in ReadTable())
                if (Normalize(entry.Value) == wanted)
                    return entry.Key;
            return oldIp;
        }

        private static string Normalize(string mac)
        {
            return (mac ?? "").Replace("-", "").Replace(":", "").Trim().ToUpperInvariant();
        }

        private static List<KeyValuePair<string, string>> ReadTable()
        {
            var table = new List<KeyValuePair<string, string>>();
            var row = new Regex(@"(\d{1,3}(?:\.\d{1,3}){3}).*?([0-9a-fA-F]{2}(?:[:-][0-9a-fA-F]{2}){5})");
            string text = "";
            try
            {
                if (File.Exists("/proc/net/arp"))
                    text = File.ReadAllText("/proc/net/arp");
                else
                {
                    var info = new ProcessStartInfo("arp", "-a") { RedirectStandardOutput = true, UseShellExecute = false };
                    using (var p = Process.Start(info))
                    {
                        text = p.StandardOutput.ReadToEnd();
                        p.WaitForExit();
                    }
                }
            }
            catch (Exception)
            {
                return table;
            }
            foreach (string line in text.Split('\n'))
            {
                Match m = row.Match(line);
                if (m.Success)
                    table.Add(new KeyValuePair<string, string>(m.Groups[1].Value, m.Groups[2].Value.Replace(':', '-').ToUpperInvariant()));
            }
            return table;
        }
    }
}
