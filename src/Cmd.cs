/*
 * Builds the raw byte frames sent to devices over UDP. Scan_IP returns a fixed 76-byte search
 * request. sendParam packs an IP_Config_Data into a 43-byte configuration frame: start bytes,
 * length, MAC_TYPE, two MAC fields, a baud byte, the address mode, then IP, mask and gateway, and
 * a closing stop byte. getInstance hands out one shared instance. IP_CONFIG_Win treats a received
 * packet as the reply when it finds MAC_TYPE at offset 10, the same offset sendParam writes it.
 */
namespace D500point4
{
    class Cmd
    {
        public static Cmd cmd = null;

        /// <summary>
        /// These three bytes open the configuration frame at offsets 0 to 2. Strat_Bit_0 and
        /// Strat_Bit_1 also appear in the scan frame, at offsets 1 and 24.
        /// </summary>
        public const byte Strat_Bit_0 = 0x01;
        public const byte Strat_Bit_1 = 0x20;
        public const byte Strat_Bit_2 = 0x03;

        public const byte Stop_Bit_0 = 0x40;

        /// <summary>
        /// Written at offset 10 of the configuration frame, and checked at the same offset in
        /// received packets to recognise the reply.
        /// </summary>
        public const byte MAC_TYPE = 0xBC;


        public Cmd()
        {

        }

        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static Cmd getInstance()
        {
            if (cmd == null)
            {
                cmd = new Cmd();
            }

            return cmd;
        }


        //发送搜索的命令SCAN_IP
        public byte[] Scan_IP()
       {
            // Only the listed offsets are set and every other byte stays zero. Each call builds a
            // new array with the same contents, so a caller can change one without affecting later
            // calls.
            byte[] datas = new byte[76];
            datas[1] = Strat_Bit_0;
            datas[3] = 24;
            datas[5] = 13;

            datas[23] = 1;
            datas[24] = Strat_Bit_1;
            datas[25] = 17;
            datas[26] = 30;
            datas[27] = 17;
            datas[28] = 35;
            datas[29] = 31;
            datas[30] = 30;
            datas[31] = 25;
            datas[32] = 19;
            datas[36] = 1;
            datas[48] = 255;
            datas[49] = 240;
            datas[51] = 20;
            datas[55] = 32;
            datas[57] = 33;
            datas[59] = 34;
            datas[61] = 160;
            datas[63] = 161;
            datas[65] = 162;
            datas[67] = 167;
            datas[69] = 168;
            datas[71] = 37;
            datas[72] = 255;
            datas[73] = 255;

            datas[74] = 8;
            datas[75] = 208;

            return datas;
        }
       

        //发送命令IP_Config
        public byte[] sendParam(IP_Config_Data bean)
        {
            int IpType = 0;
            
            // Layout: 0-2 start bytes, 4 frame length, 10 MAC_TYPE, 12-17 DefMacs, 18 baud, 20-25
            // SendMacs, 26 IpType, 27-30 IP, 31-34 mask, 35-38 gateway, and 42 stop byte. Offsets
            // 3, 5-9, 11, 19 and 39-41 are zero.
            byte[] datas = new byte[43];
            datas[0] = Strat_Bit_0;
            datas[1] = Strat_Bit_1;
            datas[2] = Strat_Bit_2;
            datas[4] = (byte)(43);
            datas[10] = MAC_TYPE;

            // Reads DefMacs[0] through DefMacs[5], so the array needs at least six bytes. SendMacs
            // below has the same requirement.
            for (int i = 12, ei = 0; i < 18; i++, ei++)
            {
                datas[i] = bean.DefMacs[ei];
            }
            ConsoleUtil.Log("发送的波特==="+ bean.BaudRate);
            // The baud value is sent one higher than stored. With the IP_Config_Data default of 2,
            // byte 18 becomes 3.
            datas[18] = (byte)(bean.BaudRate + 1);
            datas[19] = 0;
            for (int i = 20, ei=0; i < 26; i++, ei++)
            {
                datas[i] = bean.SendMacs[ei];
            }
            
            datas[26] = (byte)bean.IpType;
            
            for (int i = 27, ei = 0; i < 27+4; i++, ei++)
            {
                // When IpType is 0, the mode IP_CONFIG_Win uses while its static radio button is
                // unchecked, the IP, mask and gateway fields are all sent as zeros. Otherwise each
                // int is narrowed to a byte. CopyParam fills these ints with Convert.ToByte, so
                // they already lie between 0 and 255.
                datas[i] = (bean.IpType == IpType ? (byte)0 : (byte)bean.SendIpAddrs[ei]);
            }
            for (int i = 31, ei = 0; i < 31 + 4; i++, ei++)
            {
                datas[i] = (bean.IpType == IpType ? (byte)0 : (byte)bean.SubMasks[ei]);
            }
            for (int i = 35, ei = 0; i < 35 + 4; i++, ei++)
            {
                datas[i] = (bean.IpType == IpType ? (byte)0 : (byte)bean.Gates[ei]);
            }
            // The stop byte sits at index 42, the last byte of the 43-byte frame.
            datas[datas.Length - 1] = Stop_Bit_0;
            
            return datas;
        }
    }
}
