// Replaces the maker's Library_For_All.Communication_Class, which cannot be had: the TCP link to
// a network device.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using CommLibrary;

namespace Library_For_All.Communication_Class
{
    public class TCP_Comm_Client : Cilent
    {
        public delegate void ConnectHandler(TCP_Comm_Client client);
        public delegate void ReceiveHandler(string ip, byte[] data);
        public delegate void DisconnectHandler();

        /// <summary>
        /// The link to the chosen network device.
        /// </summary>
        public static TCP_Comm_Client TCPCC { get; set; }

        /// <summary>
        /// Handed to Connect_Handle_Event once the link is up.
        /// </summary>
        public TCP_Comm_Client Connect_TCP { get; set; }

        public event ConnectHandler Connect_Handle_Event;
        public event ReceiveHandler Rec_Data_Handle;
        public event DisconnectHandler DisConnect_Event;

        private readonly IPAddress address;
        private readonly int port;
        private readonly TcpClient client = new TcpClient();

        public TCP_Comm_Client(IPAddress address, int port)
        {
            this.address = address;
            this.port = port;
        }

        /// <summary>
        /// Connects without blocking the caller, then reads until the link closes.
        /// </summary>
        public void TCP_BeginConnect()
        {
            Task.Run(async () =>
            {
                try
                {
                    await client.ConnectAsync(address, port);
                    new Thread(() => Connect_Handle_Event?.Invoke(Connect_TCP)).Start();
                    NetworkStream stream = client.GetStream();
                    byte[] buffer = new byte[4096];
                    int n;
                    while ((n = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        byte[] data = new byte[n];
                        Array.Copy(buffer, data, n);
                        Rec_Data_Handle?.Invoke(address.ToString(), data);
                    }
                }
                catch (Exception)
                {
                }
                client.Close();
                DisConnect_Event?.Invoke();
            });
        }

        public void TCP_Close()
        {
            client.Close();
        }

        public void Send(byte[] data)
        {
            client.GetStream().Write(data, 0, data.Length);
        }

        public override bool isConnected()
        {
            return client.Client != null && client.Connected;
        }

        public override void sendByte(byte[] data)
        {
            Send(data);
        }

        /// <summary>
        /// The address is given to the constructor; this only starts the link.
        /// </summary>
        public override void connect(string addr)
        {
            TCP_BeginConnect();
        }

        public override void disConnect()
        {
            TCP_Close();
        }

        public override void clear()
        {
            TCP_Close();
        }

        public override void clearRlease()
        {
            TCP_Close();
        }
    }
}
