// Replaces the maker's Lib.Controls.MyControls, which cannot be had: the frame of a device
// command, laid out as the program's own receiver reads it.
using System;

namespace Lib.Controls
{
    /// <summary>
    /// Bytes 0-2 are 01 20 03, 3-4 the frame length (high * 256 + low), 5-6 ID_Machine, 7-8
    /// Device_ID and 9-10 the command code (each high * 100 + low), the data from 11 and 0x40
    /// last. The sender fills the serial at length-7 and the checksum at length-2.
    /// </summary>
    public class LCommand
    {
        public const int DataStart = 11;

        public ushort ID_Machine;
        public ushort Device_ID;

        private readonly int frameLength;
        private readonly int cmdCode;

        public LCommand(int frameLength, int cmdCode)
        {
            this.frameLength = frameLength;
            this.cmdCode = cmdCode;
        }

        public byte[] getPackage_withoutDataArray()
        {
            return getPackage_withDataArray(new byte[0]);
        }

        /// <summary>
        /// Data beyond the room before the serial slot is cut.
        /// </summary>
        public byte[] getPackage_withDataArray(byte[] data)
        {
            byte[] frame = new byte[frameLength];
            frame[0] = 0x01;
            frame[1] = 0x20;
            frame[2] = 0x03;
            frame[3] = (byte)(frameLength / 256);
            frame[4] = (byte)(frameLength % 256);
            frame[5] = (byte)(ID_Machine / 100);
            frame[6] = (byte)(ID_Machine % 100);
            frame[7] = (byte)(Device_ID / 100);
            frame[8] = (byte)(Device_ID % 100);
            frame[9] = (byte)(cmdCode / 100);
            frame[10] = (byte)(cmdCode % 100);
            Array.Copy(data, 0, frame, DataStart, Math.Min(data.Length, frameLength - 7 - DataStart));
            frame[frameLength - 1] = 0x40;
            return frame;
        }
    }
}
