using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace D500point4
{
    class UdpConn
    {
        #region UdpConn单例
        //创建UdpConn 对象的唯一实例
        private static UdpConn connect;

        public UdpClient client;
        private IPEndPoint groupEP;
        //线程 发送 锁信号
        AutoResetEvent lockEvent;
        public byte[] dymCMD;
        /// <summary>
        /// Creates the instance on the first call and returns that same object afterward. init must
        /// still be called before sending or receiving.
        /// </summary>
        public static UdpConn getInstance()
        {
            if (connect == null)
            {
                connect = new UdpConn();
            }

            return connect;
        }
        #endregion

        CancellationTokenSource tokenSource;
        CancellationToken token;
        #region 网络请求方法
        public delegate void onReceive(string ip, byte[] datas, EventArgs e);

        public void init(string localIp)
        {
            tokenSource = new CancellationTokenSource();
            token = tokenSource.Token;
            // The conn flag is raised before the socket exists. It gates the first receive
            // callback and keeps the send loop running.
            conn = true;
            this.pcAddress = localIp;
            lockEvent = new AutoResetEvent(false);
            // With an empty address a message is shown, and then IPAddress.Parse throws. The
            // exception is only logged, and no socket is created.
            if (string.IsNullOrEmpty(pcAddress))
            {
                MessageBox.Show("Pc Address is null");
            }

            try
            {
                groupEP = new IPEndPoint(IPAddress.Parse(broadcastIP), broadcastPort);
                IPEndPoint localPoint = new IPEndPoint(IPAddress.Parse(pcAddress), 8000);
                client = new UdpClient(localPoint);
                // Only this first receive uses ReceiveSynDante. Every later receive is chained
                // through ReceiveCallback.
                client.BeginReceive(new AsyncCallback(ReceiveSynDante), client);

            }
            catch (Exception e)
            {
                ConsoleUtil.Log("------" + e.ToString());
            }
        }

        public event onReceive onReceiveEvent;
        private bool conn = false;

        public string pcAddress = "";
        public static string broadcastIP = "255.255.255.255";
        public static int broadcastPort = 8000;
        #endregion

        private int count = 0;

        public void StartConnect()
        {
            Task.Factory.StartNew(SendDante);
        }

        //接收数据
        public void ReceiveDante()
        {
            if (client != null)
                client.BeginReceive(new AsyncCallback(ReceiveCallback), client);
        }
        public void ReceiveSynDante(IAsyncResult ar)
        {
            try
            {
                if (conn)
                {
                    UdpClient user = (UdpClient)ar.AsyncState;
                    IPEndPoint localpath = (IPEndPoint)user.Client.LocalEndPoint;
                    // EndReceive overwrites localpath with the sender's endpoint, so receiveIP is
                    // the remote address, not the local one.
                    byte[] receiveBytes = user.EndReceive(ar, ref localpath);
                    string receiveIP = localpath.Address.ToString();
                    if (receiveIP != pcAddress)
                    {
                        if (onReceiveEvent != null)
                        {
                            onReceiveEvent.Invoke(receiveIP, receiveBytes, new EventArgs());
                        }
                    }
                    // The next receive is queued only while conn is true. A datagram that arrives
                    // after conn is cleared ends the chain here.
                    IAsyncResult ret = user.BeginReceive(new AsyncCallback(ReceiveCallback), user);
                }
            }
            catch (Exception e)
            {
                ConsoleUtil.Log(e.StackTrace.ToString());
                e.ToString();
            }
        }

        //接收数据(回调函数)
        private void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                // A local, so a receive that ends after closeSocket does not put the closed client
                // back into the field.
                UdpClient user = (UdpClient)ar.AsyncState;
                IPEndPoint localpath = (IPEndPoint)user.Client.LocalEndPoint;
                // After closeSocket, the pending EndReceive throws. The catch logs the exception
                // and starts no new receive, which ends the chain.
                byte[] receiveBytes = user.EndReceive(ar, ref localpath);
                String receiveIP = localpath.Address.ToString();

                if (receiveIP != pcAddress)
                {
                    if (onReceiveEvent != null)
                    {
                        onReceiveEvent.Invoke(receiveIP, receiveBytes, new EventArgs());
                    }
                }
                user.BeginReceive(new AsyncCallback(ReceiveCallback), user);
            }
            catch (Exception e)
            {
                ConsoleUtil.Log(e.StackTrace.ToString());
                e.ToString();

            }
        }
        //发送数据(不需要connect直接用发送函数)
        public void SendDante()
        {
            try
            {
                // Any exception, such as sending after closeSocket has cleared client, clears conn
                // and ends this loop for good. A new StartConnect is then needed.
                while (conn)
                {
                    lockEvent.WaitOne();
                    // count is reread on each pass, so a Notify call during a burst changes how
                    // many sends remain. NotifySendMulThread(cmd, 3) gives three broadcasts, with
                    // 80 ms before each.
                    for (int i = 0; i < count; i++)
                    {
                        System.Threading.Thread.Sleep(80);
                        // Read once, so a Notify call in between cannot pair another array with
                        // this length.
                        byte[] cmd = dymCMD;
                        printAryByte("發送的命令===", cmd);
                        client.Send(cmd, cmd.Length, groupEP);
                    }
                }
            }
            catch (Exception e)
            {
                conn = false;
                ConsoleUtil.Log("发送异常=====" + e.StackTrace.ToString());
            }
        }

        //線程函數
        public void NotifySendMulThread(byte[] cmd, int count)
        {
            this.count = count;
            dymCMD = cmd;
            // lockEvent is an AutoResetEvent, so one Set releases one wait. Several Set calls made
            // before the loop waits again collapse into one, and only the latest cmd and count are
            // sent.
            lockEvent.Set();
        }
        //線程函數
        public void NotifySendThread(byte[] cmd)
        {
            count = 1;
            dymCMD = cmd;
            lockEvent.Set();
        }

        //關閉Socket
        public void closeSocket()
        {
            // Clears conn so that both the receive chain and the send loop stop. Either path,
            // success or exception, leaves conn false.
            try
            {
                if (client != null)
                {
                    client.Client.Shutdown(SocketShutdown.Both);
                    client.Client.Close();
                    client.Client.Dispose();
                    client = null;
                    conn = false;
                    ConsoleUtil.Log("正常關閉UdpSocket");
                }
            }
            catch (Exception)
            {
                ConsoleUtil.Log("關閉異常");
                conn = false;//线程发送循环标志管理
            }
            finally
            {

            }
        }


        //输出二进制格式数据
        public static void printAryByte(string prestr, byte[] mdata)
        {
            string rt = string.Format("{0} data length {1}", prestr, mdata.Length);
            // BitConverter writes hyphen-separated hex pairs, for example {0x01, 0xAB} becomes
            // "01-AB".
            rt += "  " + BitConverter.ToString(mdata);
            ConsoleUtil.Log("--------" + rt);
        }


    }
}
