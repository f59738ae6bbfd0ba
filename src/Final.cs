/*
 * Gathers the program's shared constants: two window message identifiers, channel and EQ counts,
 * numeric type codes for device packets, a fixed length for most of those codes, preset limits and
 * a few strings. A type code and its LEN_ value are paired only by name, and nothing here links
 * them, so a change to one must be matched by hand in the other.
 */
using System.Windows;

namespace D500point4
{
    /*
     *  数据类定义
     * 
     * */
    public class Final
    {
        //远程消息定义
        public const int D500point4_MSG_Transfer = 1281; //主窗口向外部传送消息定义
        /// <summary>
        /// Being const, these values are copied into each calling assembly at compile time, so
        /// changing one means rebuilding every user.
        /// </summary>
        public const int ChangeDevName_MSG_Transfer = 1282;  //改设备名窗口向外部传送消息定义

        public const int EQ_NUM = 3;

        public const int NUMBER_OF_CHANNELS = 4;
        

        public const int MIN_IP_LEN = 8;


        /// <summary>
        /// Each LEN_ constant in this class is at least 19, which is above this minimum.
        /// </summary>
        public const int MIN_LEN_PACK = 18;
        //types
        public const int TYPE_INPUTSELECT = 1;
        public const int TYPE_GAIN = 2;
        public const int TYPE_MUTE = 3;
        public const int TYPE_DELAY = 4;
        public const int TYPE_INVERT = 5;
        public const int TYPE_EQ = 6;
        public const int TYPE_EQ_ALLBYPASS = 7;
        public const int TYPE_HLP = 8;
        public const int TYPE_LIMITER = 9;
        public const int TYPE_EQ_FLAT = 10;
        public const int TYPE_METER = 11;
        public const int TYPE_WORKMODE = 12;
        public const int TYPE_TEMPERATURE = 13;
        public const int TYPE_ACK =14;
        public const int TYPE_LOAD = 16;
        /// <summary>
        /// TYPE_RECALL is declared after TYPE_LOAD though its code is lower; the codes 1 to 30 are
        /// all distinct with none skipped, and the scan code 99 stands apart.
        /// </summary>
        public const int TYPE_RECALL = 15;
        public const int TYPE_SET_DEVICENAME = 17;
        public const int TYPE_GET_DEVICENAME = 18;
        public const int TYPE_LOCK = 19;
        public const int TYPE_CHANGEPIN = 20;

        public const int TYPE_GETPRESETSNAMELIST = 21;
        public const int TYPE_SETPRESETSNAME = 22;

        public const int TYPE_GETSINGLEPRESETS = 23;
        public const int TYPE_SENDSINGLEPRESETS = 24;

        public const int TYPE_GETALLPRESETS = 25;
        public const int TYPE_SENDALLPRESETS = 26;
        public const int TYPE_DELETESINGEPRESETS = 27;
        public const int TYPE_NOISE_GATE = 28;
        public const int TYPE_LOADPRESETS = 29;
       
        public const int TYPE_LOADDEFAULTPRESET = 30;

        public const int TYPE_SCAND500 = 99;

        public const int LEN_CHANGEPIN = 23;
        public const int LEN_LOCK = 20;

        //Length
        public const int LEN_INPUTSELECT = 23;
        public const int LEN_GAIN = 21;
        public const int LEN_MUTE = 21;
        public const int LEN_DELAY = 22;
        public const int LEN_INVERT = 21;
        public const int LEN_EQ = 26;
        public const int LEN_EQ_ALLBYPASS = 21;
        public const int LEN_HLP = 25;
        public const int LEN_LIMITER = 25;
        public const int LEN_EQFLAT = 20;
        public const int LEN_METER = 23;
        public const int LEN_WORKMODE = 23;
        public const int LEN_TEMPERATURE = 23;
        public const int LEN_ACK = 23;
        public const int LEN_RECALL = 19;
        /// <summary>
        /// The single-setting packets above all lie between 19 and 26, while the load and preset
        /// packets are far larger.
        /// </summary>
        public const int LEN_LOAD = 307;
        public const int LEN_SET_DEVICENAME = 34;
        public const int LEN_GET_DEVICENAME = 19;
        public const int LEN_NOISE_GATE =22;

        public const int LEN_GETPRESETSNAMELIST = 19;
        public const int LEN_SETPRESETSNAME = 36;

        public const int LEN_GETSINGLEPRESETS = 20;
        /// <summary>
        /// LEN_SINGLEPRESETS has no TYPE_ code of its own and is 17 less than
        /// LEN_SENDSINGLEPRESETS.
        /// </summary>
        public const int LEN_SINGLEPRESETS = 309;
        public const int LEN_SENDSINGLEPRESETS = 326;

        public const int LEN_GETALLPRESETS = 19;
        public const int LEN_SENDALLPRESETS = 342;

        public const int LEN_DELETESINGEPRESETS = 20;

        public const int LEN_LOADPRESETS =20;

        public const int LEN_LOADDEFAULTPRESET =24;

        public const int LEN_SCAND500 = 24;

        /// <summary>
        /// Max_Presets (25) exceeds PresetsNum and PresetName_Num (both 16) and FACTORYPRESET_COUNT
        /// (8); nothing in this class relates these counts.
        /// </summary>
        public const int Max_Presets = 25;
        public const int Len_PresetName = 20;
        public const int Len_FactPName = 16;
        public const int PresetName_Num = 16;

        public const int FACTORYPRESET_COUNT = 8;
        public const int PresetsNum = 16;

        //GUI class name

        public static string D500point4GUIClass = "MainWindow";
        /// <summary>
        /// Unlike the constants, these strings are static but not readonly, so any code can
        /// reassign them at run time.
        /// </summary>
        public static string CGNewDevNameGUIClass = "CNewDeveName";

        /// <summary>
        /// The placeholder is 17 characters long, which fits Len_PresetName (20) but not
        /// Len_FactPName (16).
        /// </summary>
        public static string Empty_Presets = "------empty------";
    }
}
