/*
 * One IP configuration request, filled by CopyParam and packed by Cmd.sendParam.
 */
namespace D500point4
{
    public class IP_Config_Data
    {
        public byte[] DefMacs, SendMacs;

        public int
            IpType,
            BaudRate = 2;

        public int[] SendIpAddrs = new int[4];
        public int[] SubMasks = new int[4];
        public int[] Gates = new int[4];
    }
}
