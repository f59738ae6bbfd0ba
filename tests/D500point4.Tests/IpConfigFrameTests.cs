/*
 * Checks the byte layout of the UDP frames that the Cmd singleton builds for the device search and
 * for sending address settings.
 */
using D500point4;
using Xunit;

namespace D500point4.Tests
{
    /// <summary>
    /// The device IP settings job: the UDP frames that IP_CONFIG_Win sends through Cmd.
    /// </summary>
    public class IpConfigFrameTests
    {
        /// <summary>
        /// Each field gets distinct values so every assertion can tell which field landed at which
        /// offset. ipType 1 is the static case and 0 the DHCP case in the tests below.
        /// </summary>
        private static IP_Config_Data settings(int ipType)
        {
            IP_Config_Data data = new IP_Config_Data();
            data.DefMacs = new byte[] { 1, 2, 3, 4, 5, 6 };
            data.SendMacs = new byte[] { 11, 12, 13, 14, 15, 16 };
            data.IpType = ipType;
            data.SendIpAddrs = new[] { 10, 0, 0, 7 };
            data.SubMasks = new[] { 255, 255, 255, 0 };
            data.Gates = new[] { 10, 0, 0, 1 };
            return data;
        }

        [Fact]
        public void ScanFrameIsTheFixedSearchRequest()
        {
            byte[] frame = Cmd.getInstance().Scan_IP();

            Assert.Equal(76, frame.Length);
            Assert.Equal(Cmd.Strat_Bit_0, frame[1]);
            Assert.Equal(Cmd.Strat_Bit_1, frame[24]);
            Assert.Equal(new byte[] { 255, 255, 8, 208 }, frame[72..76]);
            // Each call gives a new array, so a caller that changes one frame does not alter the
            // next.
            Assert.NotSame(frame, Cmd.getInstance().Scan_IP());
        }

        [Fact]
        public void StaticAddressIsSentWithMacsAndBaud()
        {
            byte[] frame = Cmd.getInstance().sendParam(settings(1));

            Assert.Equal(43, frame.Length);
            Assert.Equal(new byte[] { 0x01, 0x20, 0x03 }, frame[0..3]);
            // Only the low length byte is checked, since 43 fits in it.
            Assert.Equal(43, frame[4]);
            Assert.Equal(Cmd.MAC_TYPE, frame[10]);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, frame[12..18]);
            // A fixed 3 sits between the two MAC fields.
            Assert.Equal(3, frame[18]);
            Assert.Equal(new byte[] { 11, 12, 13, 14, 15, 16 }, frame[20..26]);
            // The address type at 26 is followed by address, mask and gateway, four bytes each, in
            // that order.
            Assert.Equal(1, frame[26]);
            Assert.Equal(new byte[] { 10, 0, 0, 7, 255, 255, 255, 0, 10, 0, 0, 1 }, frame[27..39]);
            Assert.Equal(0x40, frame[42]);
        }

        [Fact]
        public void DhcpSendsNoAddress()
        {
            byte[] frame = Cmd.getInstance().sendParam(settings(0));

            Assert.Equal(0, frame[26]);
            // With DHCP the twelve address bytes stay zero even though the settings hold
            // addresses, while the MACs are still sent.
            Assert.Equal(new byte[12], frame[27..39]);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, frame[12..18]);
        }
    }
}
