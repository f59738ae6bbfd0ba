// Replaces the maker's CommLibrary, which cannot be had: the link types that the program uses.
namespace CommLibrary
{
    /// <summary>
    /// A link to one device: the serial ComCilent or the TCP client of Library_For_All.
    /// </summary>
    public abstract class Cilent
    {
        public abstract bool isConnected();
        public abstract void sendByte(byte[] data);
        public abstract void connect(string addr);
        public abstract void disConnect();
        public abstract void clear();
        public abstract void clearRlease();
    }

    /// <summary>
    /// The link type of the older network scan; the program only keeps an array of them.
    /// </summary>
    public abstract class NetCilent : Cilent
    {
    }

    /// <summary>
    /// The older scanner; the program only declares a field of it.
    /// </summary>
    public class DeviceScaner
    {
    }

    public class DeviceProvision
    {
        public ushort pMachineID;
        public ushort pDeviceID;
        public byte[] pDevSNONumber = new byte[5];
    }

    /// <summary>
    /// How a device is reached; the program casts its model ids 100 and 102 to it.
    /// </summary>
    public enum Device_AccesType
    {
        IP_ADDR = 100,
        Serial_Port = 102
    }

    public class RouterInfo
    {
        public string RouterAddr;
        public string RouterMac;
        public byte[] RouterMac_Bytes;
        public Device_AccesType RouterStyle;
        public int APPID;

        public byte[] SubMasks { get; set; }

        /// <summary>
        /// The four octets of RouterAddr.
        /// </summary>
        public byte[] RouterAddr_Bytes
        {
            get { return System.Net.IPAddress.Parse(RouterAddr).GetAddressBytes(); }
        }
    }
}
