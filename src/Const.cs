/*
 * Shared settings: UI language, the local IP used by UdpConn, and a connection flag.
 */
namespace D500point4
{
    public class Const
    {
        public const int Chinese = 1, English = 0;
        public static int lanType = English;
        public static string localIp;

        public static bool CONN = false;

    }
}
