// Replaces the maker's CommLibrary, which cannot be had: address, string and file helpers.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace CommLibrary
{
    public static class IPProces
    {
        [DllImport("iphlpapi.dll")]
        private static extern int SendARP(int destIp, int srcIp, byte[] mac, ref int macLength);

        /// <summary>
        /// Writes a log line: the title, then the bytes in hex.
        /// </summary>
        public static void printAryByte(string title, byte[] data)
        {
            Debug.WriteLine(title + BitConverter.ToString(data).Replace('-', ' '));
        }

        /// <summary>
        /// The 6-byte MAC of the host at ip, asked by ARP.
        /// </summary>
        public static byte[] getMac(string ip)
        {
            byte[] mac = new byte[6];
            int length = mac.Length;
            SendARP(BitConverter.ToInt32(IPAddress.Parse(ip).GetAddressBytes(), 0), 0, mac, ref length);
            return mac;
        }

        /// <summary>
        /// This PC's IPv4 address.
        /// </summary>
        public static string getIPAddress()
        {
            IPAddress address = Dns.GetHostAddresses(Dns.GetHostName())
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            return address == null ? null : address.ToString();
        }
    }

    public static class UtilCover
    {
        /// <summary>
        /// The ASCII bytes of s, cut or zero-padded to len.
        /// </summary>
        public static byte[] stringToBytes(string s, int len)
        {
            byte[] bytes = new byte[len];
            byte[] text = Encoding.ASCII.GetBytes(s ?? "");
            Array.Copy(text, bytes, Math.Min(len, text.Length));
            return bytes;
        }

        /// <summary>
        /// True when the .NET Framework 4.5 or later is installed (release key 378389 or more).
        /// </summary>
        public static bool Get45or451FromRegistry()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                return key != null && key.GetValue("Release") is int release && release >= 378389;
            }
        }
    }

    public static class IOBinaryOperation
    {
        public static bool WriteBinaryToFile(string path, byte[] data)
        {
            try
            {
                File.WriteAllBytes(path, data);
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }

        public static long FileLength(string path)
        {
            return new FileInfo(path).Length;
        }

        public static byte[] ReadBinaryFile(string path, int len)
        {
            byte[] data = new byte[len];
            using (FileStream stream = File.OpenRead(path))
            {
                int read = 0;
                while (read < len)
                {
                    int n = stream.Read(data, read, len - read);
                    if (n == 0)
                        break;
                    read += n;
                }
            }
            return data;
        }
    }
}
