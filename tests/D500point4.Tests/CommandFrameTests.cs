/*
 * Checks the command frames CMDSender writes by reading them as raw bytes on the far end of a real
 * loopback TCP link. The constructor opens a listener, links a TCP_Comm_Client to it and keeps the
 * accepted socket as the device side. Each test sends through the client, reads back the exact
 * frame length from that socket, and checks it with assertFrame plus its own payload checks.
 * Frames are read in send order, so a test that sends two commands expects the first read to hold
 * the first frame.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CommLibrary;
using D500point4;
using Library_For_All.Communication_Class;
using Xunit;

namespace D500point4.Tests
{
    /// <summary>
    /// The device command frames: CMDSender called as Data calls it, over a TCP_Comm_Client
    /// linked to a listener on 127.0.0.1 (as MainWindow.setConnectStatus makes TCPCC), read back
    /// and checked against the program's receiver rules (MainWindow.recByte and convertData).
    /// </summary>
    public sealed class CommandFrameTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port, which the constructor reads back from
        /// LocalEndpoint.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly TCP_Comm_Client client;
        private readonly TcpClient device;
        private readonly DeviceProvision devp = new DeviceProvision();

        public CommandFrameTests()
        {
            listener.Start();
            client = new TCP_Comm_Client(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            using (ManualResetEventSlim connected = new ManualResetEventSlim())
            {
                // The handler is added before TCP_BeginConnect so the connect event, raised from
                // another thread, cannot come before it is hooked up. AcceptTcpClient blocks until
                // the client's connect arrives, and the wait then gives the event five seconds.
                client.Connect_Handle_Event += c => connected.Set();
                client.TCP_BeginConnect();
                device = listener.AcceptTcpClient();
                Assert.True(connected.Wait(5000));
            }
            // With a receive timeout, a frame that never comes fails the read after five seconds
            // instead of hanging the test.
            device.ReceiveTimeout = 5000;
            devp.pMachineID = MainWindow.D500_4_APPID;
            // assertFrame expects these five bytes just before the checksum, at length-7 to
            // length-3.
            devp.pDevSNONumber = new byte[] { 0x11, 0x22, 0x33, 0x44, 0x55 };
        }

        public void Dispose()
        {
            client.TCP_Close();
            device.Close();
            listener.Stop();
        }

        private byte[] receive(int length)
        {
            byte[] frame = new byte[length];
            // ReadExactly gathers the bytes over as many reads as TCP needs and throws if the link
            // ends first, so a short frame fails here.
            device.GetStream().ReadExactly(frame, 0, length);
            return frame;
        }

        /// <summary>
        /// recByte's rules: header, length, the XOR of every other byte before the end byte, and
        /// convertData's ids and command code.
        /// </summary>
        private void assertFrame(byte[] frame, int cmdID)
        {
            Assert.Equal(new byte[] { 0x01, 0x20, 0x03 }, frame[0..3]);
            Assert.Equal(frame.Length, frame[3] * 256 + frame[4]);
            Assert.Equal(0x40, frame[^1]);
            // The expected checksum is the XOR of every byte except its own slot at length-2, with
            // the header and the end byte included.
            byte xor = 0;
            for (int i = 0; i < frame.Length; i++)
            {
                if (i != frame.Length - 2)
                    xor ^= frame[i];
            }
            Assert.Equal(xor, frame[^2]);
            // Each id is two bytes read as high * 100 + low.
            Assert.Equal(MainWindow.D500_4_APPID, frame[5] * 100 + frame[6]);
            Assert.Equal(cmdID, frame[9] * 100 + frame[10]);
            Assert.Equal(devp.pDevSNONumber, frame[^7..^2]);
        }

        [Fact]
        public void GainFrameCarriesChannelAndGain()
        {
            CMDSender.sendCMD_GAIN(new byte[] { 2, 59 }, client, devp);

            byte[] frame = receive(21);
            assertFrame(frame, Final.TYPE_GAIN);
            // The length 21 is written as high byte 0x00 and low byte 0x15.
            Assert.Equal(new byte[] { 0x00, 0x15 }, frame[3..5]);
            Assert.Equal(new byte[] { 2, 59 }, frame[11..13]);
        }

        [Fact]
        public void RecallAndPresetLoadFramesPassTheReceiver()
        {
            CMDSender.sendCMD_RECALL(client, devp);
            assertFrame(receive(19), Final.TYPE_RECALL);

            // A 289-byte pattern of i * 7 cut to a byte, so a shifted or dropped byte shows in the
            // comparison.
            byte[] preset = Enumerable.Range(0, 289).Select(i => (byte)(i * 7)).ToArray();
            CMDSender.sendCMD_LOAD(preset, client, devp);
            byte[] frame = receive(307);
            assertFrame(frame, Final.TYPE_LOAD);
            // 307 is 0x01 * 256 + 0x33. The preset fills offsets 11 to 299, ending just where the
            // serial starts at 307 - 7 = 300.
            Assert.Equal(new byte[] { 0x01, 0x33 }, frame[3..5]);
            Assert.Equal(preset, frame[11..300]);
        }

        [Fact]
        public void ScanFrameOverTheSearchLinkCarriesTheAddress()
        {
            // As TCPCC_Fast_Connect_Handle_Event sends it through Data.sendCMD_scanD500_NET: the
            // network form, 1 then the four octets.
            CMDSender.sendCMD_SCAND500(new byte[] { 1, 127, 0, 0, 1 }, client, devp);

            byte[] frame = receive(24);
            // The expected command code here is the D1000_4_APPID constant rather than a Final
            // type.
            assertFrame(frame, MainWindow.D1000_4_APPID);
            Assert.Equal(new byte[] { 1, 127, 0, 0, 1 }, frame[11..16]);
        }

        [Fact]
        public void WithoutClientNothingIsSent()
        {
            // With a null client the send must neither throw nor write anything. If a 21-byte gain
            // frame went out, the next 19 bytes read would be its bytes and the recall checks
            // below would fail.
            CMDSender.sendCMD_GAIN(new byte[] { 0, 1 }, null, devp);
            CMDSender.sendCMD_RECALL(client, devp);

            assertFrame(receive(19), Final.TYPE_RECALL);
        }
    }
}
