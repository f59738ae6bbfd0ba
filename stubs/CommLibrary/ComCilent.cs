// Replaces the maker's CommLibrary, which cannot be had: the USB serial link.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Management;
using System.Text.RegularExpressions;

namespace CommLibrary
{
    public delegate void ReceiveByteHandler(int index, string addr, byte[] data, int dlen, EventArgs e);
    public delegate void ConnectedHandler(int index, string conIP, EventArgs e);
    public delegate void DisconnectHandler(int index, string addr, EventArgs e);

    public class ComCilent : Cilent
    {
        /// <summary>
        /// The device's serial speed.
        /// </summary>
        public const int BaudRate = 115200;

        public static ComCilent comCilent;

        public event ReceiveByteHandler ReceiveByteEvent;
        public event ConnectedHandler onConnectedEvent;
        public event DisconnectHandler onDisconnectEvent;

        private SerialPort port;

        public static void shareCilent()
        {
            if (comCilent == null)
                comCilent = new ComCilent();
        }

        /// <summary>
        /// The COM ports whose device description contains one of names.
        /// </summary>
        public static string[] listUsbPort(string[] names)
        {
            List<string> ports = new List<string>();
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_PnPEntity WHERE Caption LIKE '%(COM%'"))
            {
                foreach (ManagementBaseObject device in searcher.Get())
                {
                    string caption = device["Caption"] as string;
                    Match com = Regex.Match(caption ?? "", @"\((COM\d+)\)");
                    foreach (string name in names)
                    {
                        if (com.Success && caption.Contains(name))
                        {
                            ports.Add(com.Groups[1].Value);
                            break;
                        }
                    }
                }
            }
            return ports.ToArray();
        }

        public override bool isConnected()
        {
            return port != null && port.IsOpen;
        }

        public override void connect(string addr)
        {
            port = new SerialPort(addr, BaudRate);
            port.DataReceived += onDataReceived;
            port.Open();
            onConnectedEvent?.Invoke(0, addr, EventArgs.Empty);
        }

        private void onDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort sp = (SerialPort)sender;
            byte[] buffer = new byte[sp.BytesToRead];
            int dlen = sp.Read(buffer, 0, buffer.Length);
            ReceiveByteEvent?.Invoke(0, sp.PortName, buffer, dlen, EventArgs.Empty);
        }

        public override void sendByte(byte[] data)
        {
            port.Write(data, 0, data.Length);
        }

        public override void disConnect()
        {
            if (port == null)
                return;
            string addr = port.PortName;
            port.DataReceived -= onDataReceived;
            port.Close();
            port = null;
            onDisconnectEvent?.Invoke(0, addr, EventArgs.Empty);
        }

        public override void clear()
        {
            disConnect();
        }

        public override void clearRlease()
        {
            disConnect();
        }
    }
}
