// Replaces the maker's Library_For_All.Communication_Class, which cannot be had: the UDP
// broadcast of the device search.
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Library_For_All.Communication_Class
{
    public class Udp_Broadcast
    {
        public enum PortType { UDP, TCP }

        public delegate void ReceiveHandler(string ip, byte[] data);

        public static Udp_Broadcast Udp_broadcast { get; set; }

        public event ReceiveHandler Rec_D_Handler;

        private readonly UdpClient udp;
        private readonly int remotePort;

        public Udp_Broadcast(string localIp, int localPort, int remotePort)
        {
            this.remotePort = remotePort;
            udp = new UdpClient(new IPEndPoint(IPAddress.Parse(localIp), localPort));
            udp.EnableBroadcast = true;
        }

        /// <summary>
        /// Receives in the background until Close.
        /// </summary>
        public void Begin_Receive()
        {
            Task.Run(async () =>
            {
                try
                {
                    while (true)
                    {
                        UdpReceiveResult result = await udp.ReceiveAsync();
                        Rec_D_Handler?.Invoke(result.RemoteEndPoint.Address.ToString(), result.Buffer);
                    }
                }
                catch (ObjectDisposedException)
                {
                }
                catch (SocketException)
                {
                }
            });
        }

        public void Send_Data_To_All(byte[] data)
        {
            udp.Send(data, data.Length, new IPEndPoint(IPAddress.Broadcast, remotePort));
        }

        public void Close()
        {
            udp.Close();
        }

        /// <summary>
        /// Whether a listener on this machine already holds port.
        /// </summary>
        public static bool PortInUse(int port, PortType type)
        {
            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] listeners = type == PortType.UDP ? properties.GetActiveUdpListeners() : properties.GetActiveTcpListeners();
            return listeners.Any(l => l.Port == port);
        }
    }
}
