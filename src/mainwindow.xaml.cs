using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using CommLibrary;
using Lib.Controls;
using Library_For_All.Communication_Class;

using Timer = System.Timers.Timer;

namespace D500point4
{
    public partial class MainWindow : Window
    {
        #region Model APPID
        /// <summary>
        /// Model IDs. D500_2_APPID also marks USB serial devices and D300_4_APPID network devices.
        /// </summary>
        public const int D500_4_APPID = 23;
        public const int D1000_4_APPID = 99;
        public const int D300_4_APPID = 100;
        public const int D300_2_APPID = 101;
        public const int D500_2_APPID = 102;
        #endregion
        #region Variable & Property
        public const int WM_DEVICECHANGE = 537;
        public const int DBT_DEVICEARRIVAL = 32768;
        public const int DBT_DEVICEREMOVECOMPLETE = 32772;

        /// <summary>
        /// Local address that Refresh hands to the UDP discovery receiver along with port 5005;
        /// while it is null or empty, Refresh skips network discovery and only lists serial ports.
        /// </summary>
        public static string IP
        {
            get;
            set;
        }

        /// <summary>
        /// Work mode labels for four-channel models. The index of a label is the workMode value
        /// sent to the device, except that the last entry of whichever list is showing maps to 4
        /// (LINK); see workMode_Changed.
        /// </summary>
        public string[] Work_Mode_4 = { "NORMAL", "CH1 CH2 BRI", "CH3 CH4 BRI", "CH1 CH2BRI & CH3 CH4 BRI", "LINK" };
        /// <summary>
        /// Two-channel work modes: index 0 and 1 match the device values 0 and 1, and LINK at index
        /// 2 is sent as 4, not 2.
        /// </summary>
        public string[] Work_Mode_2 = { "NORMAL", "CH1 CH2 BRI", "LINK"};
        public string[] Output_4 = { "CH1", "CH2", "CH3", "CH4" };
        public string[] Output_2 = { "CH1", "CH2" };
        /// <summary>
        /// The device codes an input as its index in Input_Items_4, e.g. "A+B" is 4. Input_Items_2
        /// is a display subset, so its "A+B" at position 2 is still sent as 4; Get_Input_Index and
        /// Get_Dev_Index_to_Index convert between the two.
        /// </summary>
        public string[] Input_Items_4 = { "A", "B", "C", "D", "A+B", "C+D" };
        public string[] Input_Items_2 = { "A", "B", "A+B" };
        /// <summary>
        /// Port descriptions that Refresh passes to ComCilent.listUsbPort to choose which serial
        /// ports become candidate devices.
        /// </summary>
        public static string[] ProficUSB = new string[] { "Prolific USB", "Prolific PL2303GC", "USB-Enhanced" };
        public static int[][] DefaultPresetTag = new int[][] {
            new int[]{0,0,0,0},
            new int[]{0,0,1,1},
            new int[]{0,0,1,1}};

        public static string[] DefaultPresetText = new string[] { "GS", "DF12P" };
        /// <summary>
        /// Temporary TCP clients opened by onScanStop to probe network devices; ScanStop closes
        /// them and Refresh clears the list before a new search.
        /// </summary>
        private List<Library_For_All.Communication_Class.TCP_Comm_Client> TCP_Get_Name_Links = new List<TCP_Comm_Client>();
        public delegate void updateDo();
        /// <summary>
        /// Noise gate thresholds in dB below zero. The device stores and sends an index into this
        /// array, and the UI shows the negated value, so index 0 is "-80dB" and index 8 is "-40dB".
        /// </summary>
        public byte[] noiseGateValue = new byte[] { 80, 75, 70, 65, 60, 55, 50, 45, 40 };
        static Microsoft.Win32.SaveFileDialog saveFD = new Microsoft.Win32.SaveFileDialog();
        static Microsoft.Win32.OpenFileDialog loadFD = new Microsoft.Win32.OpenFileDialog();

        private DrawerFFT myfft;
        private Copy copy;
        /// <summary>
        /// Channel (0 to 3) that the edits and update…_fromData calls apply to; only
        /// updateCH_withChidex changes it.
        /// </summary>
        int currentchindex = 0;
        /// <summary>
        /// True while the UI is locked. The device's lock byte has the opposite sense:
        /// updateLOCK_fromData sets this to true when data.isLock is 0.
        /// </summary>
        bool isLock = false;
        /// <summary>
        /// Cleared by refreshAllpages and by most received parameter changes, set to true after a
        /// preset file is written successfully.
        /// </summary>
        bool isSaved = false;
        SetDeviceName setDevName;
        PresetListWindow presetListWin;
        /// <summary>
        /// Chooses the link gCilent returns: D500_2_APPID selects the serial client, any other
        /// value the TCP client. onScanStop and onDeviceModule_Click overwrite it with the style of
        /// the device being probed or opened.
        /// </summary>
        public static Device_AccesType acilentType = (Device_AccesType)D500_2_APPID;
        /// <summary>
        /// Holds the model ID of the open device; onDeviceModule_Click sets pMachineID from the
        /// clicked tile and copyBtn_Click passes it to the Copy window.
        /// </summary>
        DeviceProvision activeDevProvision = new DeviceProvision();

        MessageReceiver m_MsgRecver;
        /// <summary>
        /// Receive buffer for one frame at a time. recByte and recScanByte both add to and clear
        /// this same list, so bytes from the main link and from scan probes go through one buffer.
        /// </summary>
        private List<byte> m_recCmd = new List<byte>();
        private Data data;

        private NetCilent[] scanNetCilent = new NetCilent[255];

        /// <summary>
        /// Device tiles in the order ScanStop added them; a tile's iTag is its index here and also
        /// in validRouterList and deviceNameList, because Refresh clears all three and they are
        /// filled in the same order.
        /// </summary>
        public static List<CDeviceModule> devList = new List<CDeviceModule>();
        private List<CDeviceModule> deleModules = new List<CDeviceModule>();
        public DeviceScaner deviceScaner;
        /// <summary>
        /// Network entry currently being probed in onScanStop; TCPCC_Fast_Connect_Handle_Event
        /// sends the scan command for it.
        /// </summary>
        private RouterInfo netRouter = null;
        /// <summary>
        /// False from the start of Refresh until ScanStop; searching_Tick shows the dots animation
        /// while false and the device list once true.
        /// </summary>
        private bool isSearchEnd = false;


        /// <summary>
        /// Set when the device confirms the last preset (index 15) of a send-all sequence in
        /// convertData; the window message handler then clears it and asks for the preset name list
        /// again.
        /// </summary>
        bool sendOver = false;
        /// <summary>
        /// Step of the searching animation: 0, 1 and 2 show one, two and three dots, then it wraps
        /// to 0.
        /// </summary>
        int times = 0;
        private Timer searchingTimer;
        /// <summary>
        /// Candidate devices from the current search: serial ports added by Refresh and addresses
        /// that answered the UDP broadcast. Entries whose scan reply arrives are copied into
        /// validRouterList, with their decoded name appended to deviceNameList at the same
        /// position.
        /// </summary>
        private List<RouterInfo> router_list = new List<RouterInfo>();
        private int socketIndex = 0;
        private int indexOfRouterList = 0;
        /// <summary>
        /// How many times a probe's connect handler sends the scan request; onScanStop resets it to
        /// 3 for each network device and any probe reply sets it to 0 to end the loop.
        /// </summary>
        private int Resend_Times = 3;
        private List<string> deviceNameList = new List<string>();

        private CDeviceModule cModule = null;
        private bool Is_Do_DisConnect = true;
        /// <summary>
        /// Keepalive timer, firing every 4 s; onDeviceModule_Click replaces it for each new
        /// connection and send_ack sends one ACK per tick.
        /// </summary>
        private System.Timers.Timer ackTimer = new System.Timers.Timer(4000);
        private List<RouterInfo> validRouterList = new List<RouterInfo>();
        /// <summary>
        /// Number of ACK ticks since the last valid frame; convertData resets it to 0 on any
        /// received frame and send_ack stops the keepalive once it passes 5.
        /// </summary>
        private int ACK_Times = 0;
        /// <summary>
        /// Set true by convertData whenever a valid frame arrives; set false by send_ack after six
        /// silent ticks, by a TYPE_ACK reply while the client is not connected, and by a user
        /// disconnect. checkConnectionTimer_Tick drops the link when it stays false.
        /// </summary>
        public static bool ConnectionIsNormal = false;
        /// <summary>
        /// Outcome of the last connect attempt in setConnectStatus; it becomes true as soon as the
        /// connect call returns without throwing.
        /// </summary>
        private bool isConnectSuccess = true;
        /// <summary>
        /// Index of the open device in devList and validRouterList, -1 before any device is
        /// clicked.
        /// </summary>
        public int currentIPIndex = -1;
        private Timer checkConnectionTimer = null;
        /// <summary>
        /// Lets checkConnectionTimer_Tick require two silent checks in a row before it disconnects;
        /// see that method.
        /// </summary>
        private bool firstCheck = true;

        #endregion Variable & Property

        /// <summary>
        /// True while the device list panel is hidden; SearchDevices_Click uses it to toggle the
        /// panel.
        /// </summary>
        bool IsHide = true;

        public MainWindow()
        {
            // Runs first because it can end the process before any window or connection is
            // created.
            CheckDotNetEnvironment();
            // Shows the network card dialog modally, so the main window is only built after the
            // user closes it.
            GetCurrentIP();

            // data must exist before InitializeComponent: the gain loop below reads data.gain, and
            // handlers wired in the markup use data as soon as they fire.
            InitCommunicationTools();
            InitializeComponent();

            // Sets en-US as the default culture for threads of the app that have not set their
            // own, so number text on those threads does not follow the machine's regional
            // settings.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("en-US");
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = new System.Globalization.CultureInfo("en-US");

            // Starts with the four-channel lists; Change_Model swaps in the two-channel lists when
            // a two-channel device is opened.
            InputSelect.ItemsSource = Input_Items_4;
            InputSelect.setSelectindex(0);

            OutputSelect.ItemsSource = Output_4;
            OutputSelect.setSelectindex(0);

            WorkModeSelect.ItemsSource = Work_Mode_4;
            WorkModeSelect.setSelectindex(0);

            // myfft redraws the EQ curve of a channel into userFFT through drawEQ.
            myfft = new DrawerFFT(10, userFFT);
            InitializeDisplayParameter();

            List<string> s = new List<string>();
            List<double> l = new List<double>();
            // Builds the gain box's label and value arrays in step, so position i stands for gain
            // step i, the value stored in chGain; step 0 is labelled "Mute" instead of a dB
            // figure.
            for (int i = 0; i < data.gain.Length; i++)
            {
                s.Add((i == 0) ? "Mute":data.gain[i].ToString() + "dB");
                l.Add(data.gain[i]);
            }
            Gain_Textbox_UD_V1.ItemsSource = s.ToArray();
            Gain_Textbox_UD_V1.Double_ItemsSource = l.ToArray();

            List<string> nategate_disp_list = new List<string>();
            List<double> nategate_double_list = new List<double>();
            // Noise gate labels and values are negated, e.g. 80 becomes "-80dB" and -80; the
            // control's position is the index stored in noiseGateValueIndex.
            for (int i = 0; i < noiseGateValue.Length; i++)
            {
                nategate_disp_list.Add((0 - noiseGateValue[i]).ToString()+"dB");
                nategate_double_list.Add(0 - noiseGateValue[i]);
            }
            GATE_Threshold_Textbox_UD_V1.ItemsSource = nategate_disp_list.ToArray();
            GATE_Threshold_Textbox_UD_V1.Double_ItemsSource = nategate_double_list.ToArray();
        }

        private void CheckDotNetEnvironment()
        {
            try
            {
                // Any failure of the registry check, including an exception while the helper type
                // loads, is treated as a missing framework: a message is shown and the process
                // exits with code 0.
                if(!UtilCover.Get45or451FromRegistry())
                {
                    AlertWindow.show("Please install .Net Framework4.5 or above first.");
                    System.Environment.Exit(0);
                }
            }
            catch(TypeInitializationException e)
            {
                AlertWindow.show("Please install .Net Framework4.5 or above first.\t"+e.ToString());
                System.Environment.Exit(0);
            }
            catch(Exception e)
            {
                AlertWindow.show("Please install .Net Framework4.5 or above first.\t" + e.ToString());
                System.Environment.Exit(0);
            }

        }

        #region Initialization

        private void InitializeDisplayParameter()
        {
            // Maximizes the window but gives it restore bounds of two thirds of the primary
            // screen, centred; on a 1920 by 1080 area that is 1280 by 720 at left 320, top 180.
            this.WindowState = System.Windows.WindowState.Maximized;
            double Height = System.Windows.SystemParameters.FullPrimaryScreenHeight;
            double Width = System.Windows.SystemParameters.FullPrimaryScreenWidth;
            this.Height = Height * 2 / 3;
            this.Width = Width * 2 / 3;
            this.Top = (Height - this.Height) / 2;
            this.Left = (Width - this.Width) / 2;
            
            // The gain and noise gate text boxes start read-only: a double-click makes them
            // editable, Enter moves focus away, and losing focus commits the typed value in
            // TextBox_LostFocus and makes them read-only again.
            text_dynEdGain.MouseDoubleClick += Spinner_MouseDoubleClick;
            text_dynEdGain.PreviewKeyDown+=Text_Preview_KeyDown;
            text_dynEdGain.TextChanged += Text_TextChanged;
            text_dynEdGain.LostFocus += TextBox_LostFocus;
            text_dynEdGain.IsReadOnly = true;

            text_noiseGate.MouseDoubleClick += Spinner_MouseDoubleClick;
            text_noiseGate.PreviewKeyDown += Text_Preview_KeyDown;
            text_noiseGate.TextChanged += Text_TextChanged;
            text_noiseGate.LostFocus += TextBox_LostFocus;
            text_noiseGate.IsReadOnly = true;
        }
        #endregion Initialization

        private void initTimer()
        {
            // Closes any earlier check timer first, so at most one is ticking; the new one fires
            // every 5 s on a thread-pool thread.
            if(checkConnectionTimer != null)
            {
                checkConnectionTimer.Enabled = false;
                checkConnectionTimer.Close();
            }
            checkConnectionTimer = new Timer(5000);
            checkConnectionTimer.Elapsed += checkConnectionTimer_Tick;
            checkConnectionTimer.AutoReset = true;
            checkConnectionTimer.Enabled = true;
        }

        private void mainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The title is built from the WindowTitle and Version keys of the Setting section in
            // Setting.ini beside the executable.
            RW_INI Versioninfo = new RW_INI(AppDomain.CurrentDomain.BaseDirectory + "Setting.ini");
            Title = Versioninfo.IniReadvalue("Setting", "WindowTitle") + " " + Versioninfo.IniReadvalue("Setting", "Version");
            Debug.WriteLine("*********************Load");
            // Without a connection the controls are filled from the values already held in Data.
            if (!gCilent().isConnected())
            {
                refreshAllpages();
            }
        }

        private void mainWindow_Closing(object sender, CancelEventArgs e)
        {
            // One try block covers every step, so an exception in an earlier step skips the later
            // ones; it is only written to the debug output.
            try {
                if (checkConnectionTimer != null && checkConnectionTimer.Enabled)
                    checkConnectionTimer.Close();
                if (gCilent() != null && gCilent().isConnected())
                    gCilent().clearRlease();
                if (searchingTimer != null && searchingTimer.Enabled)
                    searchingTimer.Close();
                this.ReleaseSocketTCP_Connect();
            }catch(Exception ex) {
                    System.Diagnostics.Debug.WriteLine(ex.StackTrace);
            }
        }

        private void updateDefaultPresetTag(byte presetIndex,int cIndex)
        {
        }

        #region device setting
        private void changeDelay(object sender)
        {
            // Stores the new delay first. Connected, only the command is sent and the control is
            // redrawn when the device's TYPE_DELAY reply is parsed; offline, it is redrawn at once
            // from Data.
            DelayControl dc = sender as DelayControl;
            int chindex = currentchindex;
            data.m_ChanelEdit[chindex].delayTime = dc.delayPosvalue;
            Debug.WriteLine(" delayTime = " + dc.delayPosvalue);
            if (gCilent().isConnected())
            {
                data.sendCMD_delay(chindex);
            }
            else
            {
                this.updateDelay_fromData(chindex);
            }
        }

        /// <summary>
        /// Redraws the delay control from a value taken out of a TYPE_DELAY reply; chindex is not
        /// used. convertData builds delayTime from two bytes as high*100+low, so 3 and 45 give 345.
        /// Exceptions are ignored.
        /// </summary>
        public void updateDelay_fromData(int chindex, int delayTime)
        {
            try
            {
                delayCtl.delayPosvalue = delayTime;
                delayCtl.edmS.Value = delayTime;
                delayCtl.refreshControl();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Redraws the delay control from the stored delay of channel chindex.
        /// </summary>
        public void updateDelay_fromData(int chindex)
        {
            delayCtl.delayPosvalue = data.m_ChanelEdit[chindex].delayTime;
            delayCtl.edmS.Value = delayCtl.delayPosvalue;
            delayCtl.refreshControl();
        }

        #endregion device setting
        
        #region compressor setting
        private void compressorRadio_Checked(object sender, RoutedEventArgs e)
        {
            // Either view can still be null if the radio's Checked event fires while the markup is
            // loading.
            if(compressorView != null && noiseGateView != null)
            {
                compressorView.Visibility = System.Windows.Visibility.Visible;
                noiseGateView.Visibility = Visibility.Hidden;
            }
        }

        private void noiseGateRadio_Checked(object sender, RoutedEventArgs e)
        {
            if(compressorView != null && noiseGateView != null)
            {
                compressorView.Visibility = Visibility.Hidden;
                noiseGateView.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void compressorChanged(object sender)
        {
            CompressorControl cc = sender as CompressorControl;
            int chindex = currentchindex;
            // In LINK mode (workMode 4) the stored limiter settings of all four channels are
            // overwritten with the edit, but the command below is sent for the current channel
            // only.
            if (data.workMode == 4)
            {
                for (int i = 0; i < 4; i++)
                    data.m_ChanelEdit[i].dynLimitData.copyLimitData(cc.glimtData);
            }
            data.m_ChanelEdit[chindex].dynLimitData.copyLimitData(cc.glimtData);
            if (gCilent().isConnected())
            {
                Debug.WriteLine("SendCMD_Limiter=====================================");
                data.sendCMD_limiter(chindex);
            }
            else
            {
                updateCompressor_fromData(chindex);
            }
        }


        public void updateCompressor_fromData(int chindex)
        {
            // compressorShow gets its own LimitEdit copy, so the graph does not share the object
            // stored in Data.
            compressorControl.glimtData.copyLimitData( data.m_ChanelEdit[chindex].dynLimitData);
            compressorControl.refreshControl();
            LimitEdit limitCopy = new LimitEdit();
            limitCopy.copyLimitData(data.m_ChanelEdit[chindex].dynLimitData);
            compressorShow.setLimitData_fresh(limitCopy);
            // While the bypass switch is selected, the threshold, ratio, attack and release
            // spinners are disabled and the curve is drawn grey instead of yellow.
            bool enable = !compressorControl.bypasBtn.IsSelected;
            compressorControl.threSpin.IsEnabled = enable;
            compressorControl.ratioSpin.IsEnabled = enable;
            compressorControl.attackSpin.IsEnabled = enable;
            compressorControl.releaseSpin.IsEnabled = enable;
            if (enable)
                compressorShow.penBrush = Brushes.Yellow;
            else
                compressorShow.penBrush = Brushes.Gray;
        }

        #endregion compressor setting

        #region noisegate

        private void noiseGateChanged(object sender,int cvalue, EQFragType etype, int itg, EventArgs e)
        {
            // cvalue is an index into noiseGateValue, not a dB figure.
            Debug.WriteLine("NoiceGate: index = "+cvalue);
            data.noiseGateValueIndex[currentchindex] = (byte)cvalue;
            if (gCilent().isConnected())
            {
                data.sendCMD_noiseGate(currentchindex);
            }
            else
            {
                updateNoiseGate_fromData(currentchindex);
            }
        }

        private void updateNoiseGate_fromData(int currentchindex)
        {
            // Posted to the dispatcher so it can be called from any thread; the controls are
            // updated later on the UI thread.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                int vindex = data.noiseGateValueIndex[currentchindex];
                noiseGate.Value =vindex;
                GATE_Threshold_Textbox_UD_V1.Show_Num = vindex;

                // An index outside noiseGateValue, 9 or more, shows "Error" and leaves the graph
                // as it was; index 2 shows "-70dB".
                if (vindex < noiseGateValue.Length)
                {
                    noiseGate.valueTxt = "-" + noiseGateValue[vindex] + "dB";
                    noiseGateShow.dp_gdThresholdPos = vindex;
                    noiseGateShow.Redraw();
                } else noiseGate.valueTxt = "Error";

                // A bypass value of 0 means the gate is active, with a yellow curve and an enabled
                // slider; any other value shows it bypassed.
                if(data.NoiseGate_bypass[currentchindex] == 0)
                {
                    ngBypass.IsSelected = false;
                    noiseGateShow.penBrush = Brushes.Yellow;
                    noiseGate.IsEnabled = true;
                }
                else
                {
                    ngBypass.IsSelected = true;
                    noiseGateShow.penBrush = Brushes.Gray;
                    noiseGate.IsEnabled = false;
                }
                text_noiseGate.Text = noiseGate.valueTxt;
            }));
        }

        private void ngBypass_Click(object sender, RoutedEventArgs e)
        {
            CSwitcher csw = sender as CSwitcher;
            // The switch state after the click decides the stored flag: selected stores 0, cleared
            // stores 1.
            if (csw.IsSelected)
            {
                data.NoiseGate_bypass[currentchindex] = 0;
            }
            else
            {
                data.NoiseGate_bypass[currentchindex] = 1;
            }
            if (gCilent().isConnected())
            {
                data.sendCMD_noiseGate(currentchindex);
            }
            else
            {
                updateNoiseGate_fromData(currentchindex);
            }
        }
        #endregion noisegate

        #region mySliderMouseMove



        private void gainSpinnerChanged(object sender, int cvalue, EQFragType etype, int itg, EventArgs e)
        {
            // Routed through the slider handler so spinner and slider changes share the same
            // isReady gate and send path.
            mySliderMouseMove(dynGSlider, cvalue, e);
        }

        public void mySliderMouseMove(object sender, int newPos, EventArgs e)
        {
            // data.isReady gates gain and temperature changes: the gain branch clears it after
            // each change, and connecting sets it true again (setConnectStatus and the scan code);
            // while it is false, moves are dropped.
            if (data.isReady)
            {
                CSlider cs = (CSlider)sender;
                // The slider's iTag selects the parameter: 0 is the channel gain, any other value
                // the temperature.
                if (cs.iTag == 0)
                {
                    data.m_ChanelEdit[currentchindex].chGain = (byte)newPos;
                    dynEdGain.Value = newPos;
                    if (gCilent().isConnected())
                    {
                        data.sendCMD_gain(currentchindex);
                    }
                    else
                    {
                        updateGain_fromData(currentchindex);
                    }
                    data.isReady = false;
                }
                else
                {
                    data.temperature = (byte)newPos;
                    if (gCilent().isConnected())
                    {
                        data.sendCMD_Temperature();
                    }
                    else
                    {
                        // Offline, the delay readout is redrawn along with the temperature, as on
                        // a TYPE_TEMPERATURE reply.
                        updateTemperature_fromData();
                        updateDelay_fromData(currentchindex);
                    }
                }
            }
        }

        public void updateGain_fromData(int chindex)
        {
            // The stored gain is a step index: it positions the slider and the box, and data.gain
            // turns it into the dB label, with step 0 shown as "Mute".
            int new_gain = data.m_ChanelEdit[chindex].chGain;
            dynGSlider.Posvalue = new_gain;
            Gain_Textbox_UD_V1.Show_Num = new_gain;
            dynEdGain.Value = new_gain;
            if (new_gain != 0)
            {
                dynEdGain.valueTxt = data.gain[new_gain]  + "dB";
            }
            else
            {
                dynEdGain.valueTxt = "Mute";
            }
            text_dynEdGain.Text = dynEdGain.valueTxt;
        }

        private void updateTemperature_fromData()
        {
            tempSlider.Posvalue = data.temperature;
            // Temperature is a whole number of degrees; the mouse wheel keeps it between 0 and 45.
            tempTextBox.Text = data.temperature + "°C";
        }
        #endregion mySliderMouseMove

        #region cEQController
        /// <summary>
        /// Applies an EQ change from the EQ controller to the current channel.
        /// </summary>
        /// <param name="sender">cEQController</param>
        /// <param name="eqindex">band index; 10 is EQ flat, 11 is the whole EQ bypass</param>
        private void ChangedEQ(object sender, int eqindex)
        {
            // Bypass and flat change Data before sending; a single band is sent from a copy while
            // connected and only written to Data offline, so Data keeps the device's value until
            // the reply comes back.
            int chindex = currentchindex;
            if (eqindex == 11)
            {
                Debug.WriteLine("eqControl.mEntireByPass = " + eqControl.mEntireByPass);
                data.m_ChanelEdit[chindex].eqAll_bypas = eqControl.mEntireByPass;
                if (gCilent().isConnected())
                {
                    data.sendCMD_eqBypass(chindex);
                }
                else
                {
                    updateEQ_byIndex(chindex);
                }
            }
            else if (eqindex == 10)
            {
                // Resets the current channel; in LINK mode the loop then resets all four. The ten
                // bands are copied into the controller so it shows flat values before any reply
                // arrives.
                data.setUser_EQFlat(chindex);
                if (data.workMode == 4)
                {
                    for (int i = 0; i < 4; i++)
                        data.setUser_EQFlat(i);
                }
                for (int i = 0; i < 10; i++)
                {
                    eqControl.m_eqEdit[i].copyEQ(data.m_ChanelEdit[chindex].m_eqEdit[i]);
                }
                if (gCilent().isConnected())
                {
                    // eqindex is 10 here, so the flat command carries that index.
                    data.sendCMD_eqFlat(chindex, eqindex);
                }
                else
                {
                    updateEQ_byIndex(chindex);
                }
            }
            else 
            {
                // The band is sent from a copy of the controller's band; Data is not written here
                // but when the TYPE_EQ reply is parsed.
                EQEdit temp = new EQEdit();
                temp.copyEQ(eqControl.m_eqEdit[eqindex]);
                if (gCilent().isConnected())
                {
                    data.sendCMD_eq(chindex, eqindex, temp);
                }
                else
                {
                    data.m_ChanelEdit[chindex].m_eqEdit[eqindex].copyEQ(eqControl.m_eqEdit[eqindex]);
                    updateEQ_fromData(chindex, eqindex);
                }
            }
        }

        public void onfftDrawMouseMove(int freqindex, int gaindex,int qindex, int pkindex, MouseEventArgs e)
        {
            int chindex = currentchindex;
            // Mouse edits on the graph are ignored while the whole EQ or the picked band is
            // bypassed; pkindex below 0 means no band was picked.
            if(data.m_ChanelEdit[chindex].eqAll_bypas == 1)
            {
                return;
            }
            if (pkindex >= 0 && data.m_ChanelEdit[chindex].m_eqEdit[pkindex].eq_byPass == 1)
                return;
            Debug.WriteLine("qindex = " + qindex);
            if (userFFT.IsEnabled)
            {
                if (pkindex >= 0 && data != null)
                {
                    chindex = currentchindex;
                    EQEdit editedBand = new EQEdit();
                    editedBand.copyEQ(data.m_ChanelEdit[chindex].m_eqEdit[pkindex]);
                    // Sentinels select the edit: freqindex -101 with a real qindex changes only
                    // the Q; qindex -100 with a real freqindex changes frequency and gain. Any
                    // other combination sends the band unchanged.
                    if (freqindex == -101 && qindex != -100)
                    {
                        editedBand.eq_qfactorindex = (byte)qindex;
                    }
                    else if (freqindex != -101 && qindex == -100)
                    {
                        editedBand.eq_freqindex = freqindex;
                        editedBand.eq_gainindex = (byte)gaindex;
                    }

                    // Connected, the edited copy is sent and Data waits for the reply; offline,
                    // the same fields are written to Data and the curve and controller are
                    // redrawn.
                    if (gCilent().isConnected())
                    {
                        data.sendCMD_eq(chindex, pkindex, editedBand);
                    }
                    else
                    {
                        if (freqindex == -101 && qindex != -100)
                        {
                            data.m_ChanelEdit[chindex].m_eqEdit[pkindex].eq_qfactorindex = (byte)qindex;
                        }
                        else if (freqindex != -101 && qindex == -100)
                        {
                            data.m_ChanelEdit[chindex].m_eqEdit[pkindex].eq_freqindex = freqindex;
                            data.m_ChanelEdit[chindex].m_eqEdit[pkindex].eq_gainindex = (byte)gaindex;
                        }
                        myfft.drawEQ(chindex);
                        updateEQ_fromData(chindex, pkindex);
                    }
                }
            }
        }

        public void updateEQ_byIndex(int chindex)
        {

            // Copies all ten bands and the whole-EQ bypass of the channel into the controller; the
            // graph is disabled while the whole EQ is bypassed.
            for (int i = 0; i < 10; i++)
            {
                eqControl.m_eqEdit[i].copyEQ(data.m_ChanelEdit[chindex].m_eqEdit[i]);
            }
            eqControl.mEntireByPass = data.m_ChanelEdit[chindex].eqAll_bypas;

            if(data.m_ChanelEdit[currentchindex].eqAll_bypas == 1)
            {
                userFFT.IsEnabled = false;
            }
            else
            {
                userFFT.IsEnabled = true;
            }
            myfft.drawEQ(chindex);
            eqControl.refreshControl();
        }

        public void updateEQ_fromData(int chindex, int eqindex)
        {
            // Only bands 0 to 9 are redrawn; other indexes, such as 10 or 11, are ignored.
            if (eqindex >= 0 && eqindex < 10)
            {
                eqControl.m_eqEdit[eqindex].copyEQ(data.m_ChanelEdit[chindex].m_eqEdit[eqindex]);
                eqControl.updateGUI_withEqindex(eqindex);
                myfft.drawEQ(chindex);
            }
        }

        #endregion cEQController

        #region meter
        //***************************************************METER***************************************************//
        private void updateMeter_fromData()
        {
            // The four meters are fed whatever the model; the limiter LED is lime when the current
            // channel's COMP_Status is 0 and red otherwise.
            iMeter1.posvalue = data.meters[0];
            iMeter2.posvalue = data.meters[1];
            iMeter3.posvalue = data.meters[2];
            iMeter4.posvalue = data.meters[3];
            COMPLED.Background = data.COMP_Status[currentchindex] == 0 ? Brushes.Lime : Brushes.Red;
        }
        #endregion meter

        #region mute and invert!
        //***************************************************MUTE***************************************************//
        private void MuteBtn_Click(object sender, RoutedEventArgs e)
        {
            byte chindex = (byte)currentchindex;
            // The stored mute is the opposite of the button state read here; updateMute_fromData
            // shows a stored 1 as a selected button.
            data.m_ChanelEdit[chindex].chMute = muteBtn.IsSelected ? (byte)0 : (byte)1;
            if (gCilent().isConnected())
            {
                data.sendCMD_mute(chindex);
            }
            else
            {
                updateMute_fromData(chindex);
            }
        }

        public void updateMute_fromData(int chindex)
        {
            byte mute = data.m_ChanelEdit[chindex].chMute;
            if (mute == 1)
                muteBtn.IsSelected = true;
            else
                muteBtn.IsSelected = false;
        }

        //***************************************************INVERT***************************************************//
        private void InvertBtn_Click(object sender, RoutedEventArgs e)
        {
            int chindex = currentchindex;
            // Same inverse mapping as mute; a stored 1 is shown as "180°", anything else as "0°".
            data.invert[chindex] = InvertBtn.IsSelected ? (byte)0 : (byte)1;
            if (gCilent().isConnected())
            {
                data.sendCMD_invert(chindex);
            }
            else
            {
                updateInvertFromData(chindex);
            }
        }

        private void updateInvertFromData(int chindex)
        {
            byte invert = data.invert[chindex];
            if (invert == 1)
            {
                InvertBtn.IsSelected = true;
                InvertBtn.Content = "180°";
            }
            else
            {
                InvertBtn.IsSelected = false;
                InvertBtn.Content = "0°";
            }
        }
        #endregion mute and invert!

        #region Input & Output & WorkMode
        //***************************************************INPUT & OUTPUT***************************************************//
        private void workMode_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Choosing the last item of the list sends 4 (LINK) whatever the list's length; any
            // other item sends its index. With the two-channel list, "LINK" at index 2 becomes 4.
            data.workMode = (byte)(((WorkModeSelect.SelectedIndex == WorkModeSelect.Items.Count - 1) ? Work_Mode_4.Length-1 : WorkModeSelect.SelectedIndex));
            if (gCilent().isConnected())
            {
                data.sendCMD_workmode();
            }
            else
            {
                updateWorkMode_fromData();
            }
        }

        private void updateWorkMode_fromData()
        {
            // Reverse mapping: workMode 4 selects the list's last item, any other value selects
            // that index.
            WorkModeSelect.SelectedIndex = (data.workMode == Work_Mode_4.Length - 1) ? WorkModeSelect.Items.Count - 1 : data.workMode;
            // Each mode disables the channel buttons it bridges away and moves the current channel
            // off a disabled button: mode 1 disables CH2 and moves channel 1 to 0, mode 2 disables
            // CH4 and moves 3 to 2, mode 3 does both, and LINK leaves only CH1.
            if (data.workMode == 0)
            {
                if (CH2 != null && CH3 != null && CH4 != null)
                {
                    CH2.IsEnabled = true;
                    CH3.IsEnabled = true;
                    CH4.IsEnabled = true;
                }
            }
            else if (data.workMode == 1)
            {
                CH2.IsEnabled = false;
                CH3.IsEnabled = true;
                CH4.IsEnabled = true;
                if (currentchindex == 1)
                {
                    updateCH_withChidex(0);
                }
            }
            else if (data.workMode == 2)
            {
                CH2.IsEnabled = true;
                CH3.IsEnabled = true;
                CH4.IsEnabled = false;
                if (currentchindex == 3)
                {
                    updateCH_withChidex(2);
                }
            }
            else if (data.workMode == 3)
            {
                CH2.IsEnabled = false;
                CH3.IsEnabled = true;
                CH4.IsEnabled = false;
                if (currentchindex == 1)
                {
                    updateCH_withChidex(0);
                }
                else if (currentchindex == 3)
                {
                    updateCH_withChidex(2);
                }
            }
            else if (data.workMode == 4)
            {
                CH2.IsEnabled = false;
                CH3.IsEnabled = false;
                CH4.IsEnabled = false;
                if (currentchindex != 0)
                    updateCH_withChidex(0);
            }
        }

        private void outputSelect_SelectChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when no output is selected; nothing is shown then.
            if (OutputSelect.SelectedIndex < 0)
                return;
            updateInputSelect_withIndex(OutputSelect.SelectedIndex);
        }

        private int Get_Input_Index(string Vstr)
        {
            // Returns the position of Vstr in Input_Items_4; text that matches no entry, including
            // null, gives 0 ("A").
            int Val = 0;
            for (int i = 0; i < Input_Items_4.Length;i++ )
            {
                if(Vstr == Input_Items_4[i])
                {
                    Val = i;
                }
            }
            return Val;
        }

        private int Get_Dev_Index_to_Index(int Dev_Index)
        {
            // Maps a device input code to the position of its label in the list now shown, e.g.
            // code 4 ("A+B") is position 2 in the two-channel list. A code with no label in that
            // list gives 0, and a code outside 0 to 5 makes the Input_Items_4 lookup throw.
            int Comm_Index = 0;
            string[] Cur = (string[])InputSelect.ItemsSource;
            string Tot = Input_Items_4[Dev_Index];
            for (int i = 0; i < Cur.Length; i++)
            {
                if (Tot == Cur[i])
                {
                    Comm_Index = i;
                }
            }
            return Comm_Index;
        }

        private void input_SelectChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected input is stored for the output chosen in OutputSelect, which
            // updateCH_withChidex keeps equal to the current channel, though OutputSelect can also
            // be changed on its own.
            data.inputChannel[OutputSelect.SelectedIndex] = (byte)Get_Input_Index((string)InputSelect.SelectedValue);
            if (gCilent().isConnected())
            {
                data.sendCMD_inputSelect();
            }
            else
            {
                updateInputSelect_withIndex(OutputSelect.SelectedIndex);
            }
        }

        private void updateInputSelect_withIndex(int index)
        {
            if (InputSelect != null)
                InputSelect.SelectedIndex =Get_Dev_Index_to_Index(data.inputChannel[index]);
        }



        private void CH_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag holds the 0-based channel index as text. onDeviceModule_Click also
            // calls this with CH1 and null event args to start on channel 0.
            CSwitcher csw = (CSwitcher)sender;
            csw.IsSelected = true;
            int chindex = int.Parse(csw.Tag.ToString());
            updateCH_withChidex(chindex);
        }

        private void updateCH_withChidex(int chindex)
        {
            // Selecting a channel also selects the same output in OutputSelect, so the input list
            // shows that channel's routing.
            OutputSelect.SelectedIndex = chindex;
            currentchindex = chindex;
            // Buttons are looked up by the names CH1 to CH4, and button i stands for channel i -
            // 1; only the current one stays selected.
            for (int i = 1; i < 5; i++)
            {
                string name = "CH" + i;
                CSwitcher csw = (CSwitcher)this.FindName(name);
                if (i - 1 == currentchindex)
                {
                    csw.IsSelected = true;
                }
                else
                {
                    csw.IsSelected = false;
                }
            }
            updateGUI_withChindex(currentchindex);
        }
        #endregion Input & Output & WorkMode

        #region PIN
        //***************************************************PIN***************************************************//
        private void PIN_Btn_RightClick(object sender, MouseButtonEventArgs e)
        {
            // The main window is disabled while the PIN dialog is open.
            EditPinWindow editPin = new EditPinWindow(this);
            editPin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.IsEnabled = false;
            this.Focusable = false;
            editPin.Show();
            editPin.Topmost = true;
            editPin.Pin_0.Focus();
        }

        public void changePIN(byte[] b)
        {
            if (gCilent().isConnected())
            {
                data.sendCMD_changePIN(b);
            }
            else
            {
                data.PIN = b;
            }
        }

        /// <summary>
        /// Toggles the lock: when the UI is locked it stores 1, which updateLOCK_fromData shows as
        /// unlocked, and otherwise stores 0, shown as locked.
        /// </summary>
        public void LockOrUnlock()
        {
            if (isLock)//was locked, now unlock
            {
                data.isLock = 1;
            }
            else//was unlocked,now lock
            {
                data.isLock = 0;
            }
            if (gCilent().isConnected())
            {
                data.sendCMD_lock();
            }
            else
            {
                updateLOCK_fromData();
            }
        }

        private void PIN_btn_Click(object sender, RoutedEventArgs e)
        {
            PINWindow pinWindow = new PINWindow(this);
            pinWindow.Show();
            this.IsEnabled = false;
            pinWindow.Topmost = true;
            pinWindow.Pin_0.Focus();
        }

        private void updateLOCK_fromData()
        {
            // A device lock value of 0 means locked; the editing controls below are disabled then,
            // while the PIN button stays usable to unlock.
            if (data.isLock == 0)
            {
                isLock = true;
            }
            else
            {
                isLock = false;
            }
            changeLockStatus(isLock);
            userFFT.IsEnabled = !isLock;
            compressorControl.IsEnabled = !isLock;
            noiseGate.IsEnabled = !isLock;
            workmodeAndRouting.IsEnabled = !isLock;
            eqControl.IsEnabled = !isLock;
            muteBtn.IsEnabled = !isLock;
            InvertBtn.IsEnabled = !isLock;
            tempSlider.IsEnabled = !isLock;
            delayCtl.IsEnabled = !isLock;
            presetBtn.IsEnabled = !isLock;
            deviceName_view.IsEnabled = !isLock;
            SearchDevices.IsEnabled = !isLock;
            saveBtn.IsEnabled = !isLock;
            loadBtn.IsEnabled = !isLock;
            noiseGateView.IsEnabled = !isLock; 
            ngBypass.IsEnabled = !isLock;
            copyBtn.IsEnabled = !isLock;
        }

        private void changeLockStatus(bool isLock)
        {
            if (isLock)
            {
                PIN_btn.Content = "UNLOCK";
                PIN_btn.ToolTip = "Left click to unlock, right click to change PIN.";
            }
            else
            {
                PIN_btn.Content = "LOCK";
                PIN_btn.ToolTip = "Left click to lock, right click to change PIN.";
            }
        }
        #endregion LOCK

        #region Device name & Preset name
        //***************************************************DEVICE_SET_NAME***************************************************//
        private void device_name_Click(object sender, MouseButtonEventArgs e)
        {
            // Renaming is offered only while a device is connected; the main window stays disabled
            // while the naming dialog is open.
            if (gCilent().isConnected())
            {
                this.IsEnabled = false;
                this.Focusable = false;
                deviceName_view.IsEnabled = false;
                device_name.IsEnabled = false;
                setDevName = new SetDeviceName(this);
                setDevName.Topmost = true;
                setDevName.inputTB.Focus();
                setDevName.Show();
            }
        }

        public void setDevicName(string inputDeviceName)
        {
            CH1.Focus();
            // Names longer than 16 characters are dropped without a message; shorter ones are
            // padded with spaces to exactly 16.
            int validInput = inputDeviceName.Length;
            if (validInput > 16)
                return;
            if (validInput < 16)
            {
                for (int i = 0; i < (16 - validInput); i++)
                {
                    inputDeviceName = inputDeviceName + " ";
                }
            }
            char[] chars = inputDeviceName.ToArray();
            byte[] bytes = new byte[chars.Length];
            int j = 0;
            // Each character becomes a device code: '0' to '9' give 1 to 10, 'A' to 'Z' give 11 to
            // 36, 'a' to 'z' give 37 to 62, '.' gives 63, and anything else, including the
            // padding, gives 0. "A1" becomes 11, 2 and fourteen zeros.
            foreach (char ch in chars)
            {
                if (ch > 0x2F && ch < 0x3A) //valid number range 0x30 - 0x39
                    bytes[j++] = (byte)(ch - 0x2F);
                else if (ch > 0x40 && ch < 0x5B)//valid Capital letter 0x41 - 0x5A
                    bytes[j++] = (byte)(ch - 0x36);
                else if (ch > 0x60 && ch < 0x7B)//valid small letter 0x61 - 0x7A
                    bytes[j++] = (byte)(ch - 0x3C);
                else if (ch == 0x2E)
                    bytes[j++] = 0x3F; //"."
                else bytes[j++] = 0x00;//space or NULL
            }
            // The new name is only shown once the device answers with TYPE_SET_DEVICENAME, which
            // calls updateDeviceName.
            data.sendCMD_setDeviceName(bytes);
        }

        public void updateDeviceName()
        {
            // Also writes the name into the tile of the open device, so cModule has to be set.
            device_name.Text = data.DeviceName;
            cModule.deviceName.Text = data.DeviceName;
        }

        public void refreshAllpages()
        {
            // Marks the state unsaved and redraws the controls for the current channel from Data.
            isSaved = false;
            updateGUI_withChindex(currentchindex);
        }

        public void updateGUI_withChindex(int chindex)
        {
            // updateWorkMode_fromData may move the selection through updateCH_withChidex, which
            // runs this whole method again for the new channel before the remaining calls here
            // finish.
            updateCompressor_fromData(chindex);
            updateEQ_byIndex(chindex);
            updateDelay_fromData(chindex);
            updateGain_fromData(chindex);
            updateInvertFromData(chindex);
            updateMute_fromData(chindex);
            updateMeter_fromData();
            updateInputSelect_withIndex(OutputSelect.SelectedIndex);
            updateWorkMode_fromData();
            updateTemperature_fromData();
            updateNoiseGate_fromData(chindex);
            updateLOCK_fromData();
            updateFactoryPresetName();
            updateDefaultPresetTag(data.currentFactoryPresetIndex, chindex);
        }

        private void updateFactoryPresetName()
        {
            // currentFactoryPresetIndex indexes FactoryPresetNames directly; an index outside that
            // array throws.
            currentFactoryPreset.Text = data.FactoryPresetNames[data.currentFactoryPresetIndex];
        }
        #endregion Device name & Preset name

        #region Preset operate
        //****************************************************PRESET***************************************************//
        //****************************************************PRESET***************************************************//
        //****************************************************PRESET***************************************************//
        //****************************************************PRESET***************************************************//
        //****************************************************PRESET***************************************************//

        private void saveBtn_Click(object sender, RoutedEventArgs e)
        {
            saveFD.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
            saveFD.Filter = "Preset File|*.preset|All File|*.*";
            saveFD.OverwritePrompt = true;
            // The preset is written as the raw bytes from getPackageOfPreset; isSaved follows the
            // write result.
            if (saveFD.ShowDialog() == true)
            {
                string v_FileName = saveFD.FileName;
                byte[] presetData = data.getPackageOfPreset();
                bool ret = IOBinaryOperation.WriteBinaryToFile(v_FileName, presetData);
                isSaved=ret;
                AlertWindow.show(ret ? "Save successfully" : "Save Failed!");
            }
        }

        private void loadBtn_Click(object sender, RoutedEventArgs e)
        {
            loadFD.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string Filter = "Preset File|*.preset|All File|*.*";
            loadFD.Filter = Filter;
            loadFD.CheckFileExists = true;
            if (loadFD.ShowDialog() == true)
            {
                string Filename = loadFD.FileName;
                int flen = (int)IOBinaryOperation.FileLength(Filename);
                if (flen == 289 || flen == 309)//with no EQFLAt and with EQFLAT
                {
                    // The whole file goes to iRead_Preset. Connected, the load command is sent and
                    // the TYPE_LOAD reply redraws the controls; offline they are redrawn at once.
                    byte[] dataFromPreset = IOBinaryOperation.ReadBinaryFile(Filename, flen);
                    data.iRead_Preset(dataFromPreset, true);
                    if (gCilent().isConnected())
                    {
                        data.sendCMD_load();
                    }
                    else
                    {
                        refreshAllpages();
                    }

                    eqControl.CurrentPresetName.Text = Filename;
                    eqControl.CurrentPresetName.ToolTip = Filename;
                }
                else
                {
                    AlertWindow.show("The file format is incorrect!");
                }
            }
        }

        private void presetBtn_Click(object sender, RoutedEventArgs e)
        {
            // The name list is requested before the window opens; the names reach it later through
            // updatePresetsName when the reply arrives.
            if(gCilent().isConnected())
                data.sendCMD_getPresetsNameList();
            presetBtn.IsEnabled = false;
            this.Focusable = false;
            this.IsEnabled = false;
            presetListWin = new PresetListWindow(this);
            presetListWin.Show();
            presetListWin.Topmost = true;
            presetListWin.Focus();
            presetBtn.IsEnabled = true;
        }

        /// <summary>
        /// update presets list in presetListWin
        /// </summary>
        private void updatePresetsName()
        {
            // A one-shot 800 ms timer; its Elapsed runs on a thread-pool thread, which then calls
            // presetListWin.updatePresetsName.
            Timer timers = new Timer(800);
            timers.Elapsed += updatePresetsName_Timers;
            timers.AutoReset = false;
            timers.Enabled = true;
        }
        private void updatePresetsName_Timers(object sender,ElapsedEventArgs e)
        {
            presetListWin.updatePresetsName();
        }

        #endregion Preset operate

        #region Search From local network
        /// <summary>
        /// 获取当前IP
        /// </summary>
        private void GetCurrentIP()
        {
            // Opens the NIC_Select dialog modally before the main window is built.
            Multiple_NIC Obtain_Current_IP = new Multiple_NIC();
            NIC_Select NS = new NIC_Select();
            NS.ShowDialog();
        }
        public void Search_TCP_Net_Card()
        {
            List<Byte> searchFrame = new List<byte>()
            {
                0x01,0x02,
                0x00,0x0C,
                0x00,0x00,
                0x00,0x00,
                0x00,0x01,
                0xFF,0xFF,
            };
            // The discovery frame goes out as a UDP broadcast three times, 500 ms apart, on a
            // background task so the UI does not wait; replies arrive through
            // Udp_broadcast_Data_Handler.
            Task.Factory.StartNew(() =>
            {
                for (int i = 0; i < 3; i++)
                {
                    Udp_Broadcast.Udp_broadcast.Send_Data_To_All(searchFrame.ToArray());
                    Thread.Sleep(500);
                }
            });
        }

        #endregion Search From local network

        #region COMMUNICATION

        private void InitCommunicationTools()
        {
            Debug.WriteLine("*********************InitCommunicationTools");
            data = Data.getInstance();
            if (m_recCmd == null)
                m_recCmd = new List<byte>();
            m_recCmd.Clear();
            // The message receiver is the window class that sendMSG_NOTE addresses; its WndProc
            // event carries each parsed command to WindowMsg_receiverWndProc.
            if (m_MsgRecver == null)
                m_MsgRecver = new MessageReceiver(Final.D500point4GUIClass, null);

            m_MsgRecver.WndProc += WindowMsg_receiverWndProc;

            if (activeDevProvision == null)
                activeDevProvision = new DeviceProvision();
            // Until a device is opened the model ID is D500_4_APPID.
            activeDevProvision.pMachineID = D500_4_APPID;
            // Creates the shared serial client and subscribes to its receive, connect and
            // disconnect events; the TCP client gets its handlers later, in setConnectStatus.
            ComCilent.shareCilent();
            ComCilent.comCilent.ReceiveByteEvent += onCommuteReceiveByte;
            ComCilent.comCilent.onConnectedEvent += onCommuteConnected;
            ComCilent.comCilent.onDisconnectEvent += onCommuteDisconnected;
        }

        private void Data_Handler(string IP, byte[] Rec_Data)
        {
            // Bytes from the main TCP link go one at a time into the same frame assembler as the
            // serial link.
            for (int i = 0; i < Rec_Data.Length; i++)
            {
                recByte(Rec_Data[i]);
            }
        }

        private void Connect_Handle(TCP_Comm_Client T)
        {
            // Red is the connected colour of conLed; grey means no link.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                conLed.LedStatus = LED_Status.Red;
            }));
            // On connect, a recall is requested only when a device tile is open, so the
            // TYPE_RECALL reply can refresh every control.
            if(gCilent().isConnected() && cModule != null)
            {
                data.sendCMD_recall();
            }
        }

        private void DISConnect_Handle()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                if (Is_Do_DisConnect)
                {
                    conLed.LedStatus = LED_Status.Grey;
                    edRemotDevIP.Text = "null";
                    device_name.Text = "null";
                    cModule = null;
                }
                Is_Do_DisConnect = true;
            }));
        }

        private void Udp_broadcast_Data_Handler(string IP_Adr, byte[] Rec_D)
        {
            // Each address that answers the broadcast becomes a network candidate with
            // D300_4_APPID as its style and a MAC from IPProces.getMac; an address already in
            // router_list is ignored.
            RouterInfo newRouter = new RouterInfo();
            newRouter.RouterStyle = (Device_AccesType)MainWindow.D300_4_APPID;
            newRouter.RouterMac_Bytes = IPProces.getMac(IP_Adr);
            newRouter.RouterMac = BitConverter.ToString(newRouter.RouterMac_Bytes, 0, 6);
            newRouter.RouterAddr = IP_Adr;
            for (int i = 0; i < router_list.Count; i++)
            {
                if (router_list[i].RouterAddr == IP_Adr)
                {
                    return;
                }
            }
            router_list.Add(newRouter);
        }

        #region void net_received
        private void onNetScanCommuteDisconnected(int cilentindex, EventArgs e)
        {

        }
        private void onNetScanCommuteConnected(int cilentindex, string conIP, EventArgs e)
        {
            data.isReady = true;
            data.sendCMD_scanD500_NET(netRouter, scanNetCilent[socketIndex]);
            data.sendCMD_getDeviceName();
        }

        private void onNetScanCommuteReceiveByte(int SocketIndex, string addr, byte[] m_rData, int dlen, EventArgs e)
        {
            for (int i = 0; i < dlen; i++)
            {
                recScanByte(m_rData[i]);
            }
        }

        private void recScanByte(byte ch)
        {
            // Frame rules shared with recByte: bytes 0 to 2 must be 0x01, 0x20, 0x03, and a byte
            // out of place at those positions is dropped and the buffer cleared. Bytes 3 and 4
            // give the whole frame length, high byte first.
            if (m_recCmd.Count() == 0 && ch != 0x01)
            {
                m_recCmd.Clear();
                return;
            }
            if (m_recCmd.Count() == 1 && ch != 0x20)
            {
                m_recCmd.Clear();
                return;
            }
            if (m_recCmd.Count() == 2 && ch != 0x03)
            {
                m_recCmd.Clear();
                return;
            }

            m_recCmd.Add(ch);

            int curcount = m_recCmd.Count();

            // Once five bytes are in, the frame is checked as soon as its length is reached, e.g.
            // 0x00 0x0C waits for 12 bytes; a length below 5 is checked at once.
            if (m_recCmd.Count() > 4)
            {
                if (curcount < (m_recCmd[3] * 256 + m_recCmd[4]))
                {
                    return;
                }

                // The frame must end with 0x40, and the byte before it must equal the XOR of every
                // other byte, the 0x40 included. Frames failing either test are discarded.
                if ((m_recCmd[curcount - 1] == 0x40))//take middle bytes do xor equals .
                {
                    byte xory = m_recCmd[0];
                    for (int i = 1; i < curcount - 2; i++)
                    {
                        xory ^= m_recCmd[i];
                    }
                    xory ^= m_recCmd[curcount - 1];

                    if (xory == m_recCmd[curcount - 2])//checking over valid data
                    {
                        // The frame is copied before the buffer is cleared, so the parser works on
                        // its own array.
                        byte[] package = m_recCmd.ToArray();
                        m_recCmd.Clear();
                        convertNetScanData(package);
                    }
                }
                m_recCmd.Clear();
            }
        }

        private void convertNetScanData(byte[] Package)
        {
            // Two-byte IDs are read as high*100+low, so bytes 1 and 2 give 102 (D500_2_APPID).
            int destid = (Package[5] * 100 + Package[6]);
            int cmdID = (Package[9] * 100 + Package[10]);

            switch (cmdID)
            {
                case Final.TYPE_SCAND500:
                    IPProces.printAryByte("Receive Scan D-500.4 :--", Package.ToArray());
                    string ip = null;
                    // Byte 11 = 0 marks a serial device whose port number is in byte 15 (3 gives
                    // "COM3"); otherwise bytes 12 to 15 form the IPv4 address. The result is
                    // matched against router_list addresses.
                    if (Package[11] == 0)
                    {
                        ip = "COM" + Package[15];
                    }
                    else
                    {
                        ip = Package[12] + "." + Package[13] + "." + Package[14] + "." + Package[15];
                    }

                    foreach (RouterInfo routerinfo in router_list)
                    {
                        if (ip.Equals(routerinfo.RouterAddr))
                        {
                            routerinfo.APPID = destid;
                            validRouterList.Add(routerinfo);
                            string dname = null;
                            // Reverses the coding in setDevicName: 1 to 10 give digits, 11 to 36
                            // capitals, 37 to 62 small letters, 63 a dot, and any other byte a
                            // space, so the name is 16 characters long.
                            for (int i = 0; i < 16; i++)
                            {
                                byte a = Package[16 + i];
                                if (0x01 <= a && a <= 0x0A)
                                    dname += ((char)(a + 0x2F)).ToString();
                                else if (0x0B <= a && a <= 0x24)
                                    dname += ((char)(a + 0x36)).ToString();
                                else if (0x25 <= a && a <= 0x3E)
                                    dname += ((char)(a + 0x3C)).ToString();
                                else if (a == 0x3F)
                                    dname += ".";
                                else dname += " ";
                            }
                            deviceNameList.Add(dname);
                        }
                    }
                    sendMSG_NOTE(cmdID, 0);
                    break;
            }
        }
        #endregion

        public static CommLibrary.Cilent gCilent()
        {
            // Serial when acilentType is D500_2_APPID, otherwise the static TCP client.
            if (acilentType == (Device_AccesType)D500_2_APPID)
            {
                return ComCilent.comCilent;
            }
            else
            {
                return TCP_Comm_Client.TCPCC;
            }
        }

        #endregion

        #region Prepare to Scan Devices

        private void SearchDevices_Click(object sender, RoutedEventArgs e)
        {
            if (!IsHide)
            {
                hideDeviceList();
            }
            else
            {
                showDeviceList();
                // Opening the panel while it lists no devices starts a search.
                int Count = Int16.Parse(deviceCountLabel.Content.ToString());
                if (Count == 0)
                    this.Refresh();
            }
        }

        private void refreshBtn_Click(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        public void Refresh()
        {
            // Links are dropped and the lists emptied before the new UDP receiver starts, so
            // replies are collected into empty lists.
            TCP_Get_Name_Links.Clear();
            // The window stays disabled until onScanStop re-enables it about 3 s later.
            this.IsEnabled = false;
            isSearchEnd = false;
            cModule = null;
            if (checkConnectionTimer != null)
            {
                checkConnectionTimer.Enabled = false;
                checkConnectionTimer.Close();
                checkConnectionTimer = null;
            }
            try
            {
                // Both links are closed whatever was open; failures are ignored because either
                // client may not be open.
                TCP_Comm_Client.TCPCC.TCP_Close();
            }
            catch (Exception)
            {
            }
            try
            {
                ComCilent.comCilent.disConnect();
            }
            catch (Exception)
            {
            }
            SearchingTxt.Visibility = Visibility.Collapsed;
            edRemotDevIP.Text = "null";
            device_name.Text = "null";
            conLed.LedStatus = LED_Status.Grey;
            if (searchingTimer != null)
            {
                searchingTimer.Enabled = false;
                searchingTimer.Close();
            }
            // The 400 ms timer drives the searching animation and keeps running after the search
            // ends.
            searchingTimer = new Timer(400);
            searchingTimer.Enabled = true;
            searchingTimer.Elapsed += searching_Tick;
            searchingTimer.AutoReset = true;
            devList.Clear();
            DeviceListPanel.Children.Clear();
            validRouterList.Clear();
            router_list.Clear();
            deviceNameList.Clear();
            indexOfRouterList = 0;
            deviceCountLabel.Content = "0";
            try
            {
                Udp_Broadcast.Udp_broadcast.Close();
            }
            catch (Exception)
            {
            }
            try
            {
                if (!string.IsNullOrEmpty(IP))
                {
                    // A busy port 5005 only raises a message; the receiver is still created.
                    if (Udp_Broadcast.PortInUse(5005, Library_For_All.Communication_Class.Udp_Broadcast.PortType.UDP))
                    {
                        MessageBox.Show(string.Format("Port 5005 is used."));
                    }
                    Udp_Broadcast.Udp_broadcast = new Udp_Broadcast(IP, 5005, 8000);
                    Udp_Broadcast.Udp_broadcast.Rec_D_Handler += Udp_broadcast_Data_Handler;
                    Udp_Broadcast.Udp_broadcast.Begin_Receive();
                    // Waits 300 ms on the UI thread so the receiver is listening before the
                    // broadcast goes out.
                    Thread.Sleep(300);
                    Search_TCP_Net_Card();
                }
            }
            catch (Exception)
            {
            }
            string[] devPorts = ComCilent.listUsbPort(ProficUSB);
            // Each non-blank port name becomes a serial candidate addressed by that name.
            if (devPorts != null && devPorts.Length > 0)
            {
                foreach (string p in devPorts)
                {
                    if (p.Trim().Length > 0)
                    {
                        RouterInfo r = new RouterInfo();
                        r.RouterStyle = (Device_AccesType)D500_2_APPID;
                        if (r.RouterStyle == (Device_AccesType)D500_2_APPID)
                            r.RouterMac = "FF-FF-FF-FF-FF-FF";//fake mac address
                        r.RouterAddr = p;
                        router_list.Add(r);
                    }
                }
            }
            // Gives broadcast replies 3 s to arrive before onScanStop probes the candidates.
            Task.Factory.StartNew(()=> 
            {
                System.Threading.Thread.Sleep(3000);
                onScanStop(null, null);
            });
        }

        private void searching_Tick(object sender, EventArgs e)
        {
            // Runs on a timer thread, so the work is posted to the UI thread.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                if (isSearchEnd)
                {
                    deviceListScroll.Visibility = Visibility.Visible;
                    DeviceListPanel.Visibility = Visibility.Visible;
                    SearchingTxt.Visibility = Visibility.Collapsed;
                }
                else
                {
                    SearchingTxt.Visibility = Visibility.Visible;
                    deviceListScroll.Visibility = Visibility.Collapsed;
                    DeviceListPanel.Visibility = Visibility.Collapsed;
                    if (times == 0)
                    {
                        SearchingTxt.Content = "Searching .";
                        times = 1;
                    }
                    else if (times == 1)
                    {
                        SearchingTxt.Content = "Searching . .";
                        times = 2;
                    }
                    else if (times == 2)
                    {
                        SearchingTxt.Content = "Searching . . .";
                        times = 0;
                    }
                }
            }));
        }

        //扫描设备开始
        private void onScanBegin(object sender, EventArgs e)
        {
            dtInvoke(ScanBegin);
        }

        public void ScanBegin()
        {
            Debug.WriteLine("ScanBegin");
            this.IsEnabled = false;
        }

        private void onScanChanged(object sender, RouterInfo rpinfo, EventArgs e)
        {
            Debug.WriteLine("onScanChanged");
            router_list.Add(rpinfo);
        }

        //扫描设备结束后做的处理
        private void onScanStop(object sender, EventArgs e)
        {
            // Called from a background task, so re-enabling the window is posted to the UI thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.IsEnabled = true;
            }));
            try
            {
                // Candidates are probed one after another on a background task. A serial port is
                // opened, sent the scan command, given 150 ms to answer and closed; its reply
                // reaches validRouterList through recByte and convertData. A network address equal
                // to the local address is skipped; any other gets a probe TCP client on port 5000
                // and 2 s to answer through recScanByte. Two ports and three addresses take at
                // least 6.3 s of waiting.
                Task.Factory.StartNew(() =>
                {
                    if (router_list.Count > 0)
                    {
                        foreach (RouterInfo r in router_list)//Traverse router list 
                        {
                            // Setting acilentType here makes gCilent return the serial client for
                            // the port being probed; after the loop it holds the style of the last
                            // candidate.
                            acilentType = r.RouterStyle;
                            if (acilentType == (Device_AccesType)D500_2_APPID)
                            {
                                gCilent().connect(r.RouterAddr);
                                data.isReady = true;
                                data.sendCMD_scanD500(r);
                                Thread.Sleep(150);
                                gCilent().disConnect();
                            }
                            else
                            {
                                string LocalIPstr = IPProces.getIPAddress();
                                netRouter = r;
                                if (r.RouterAddr == LocalIPstr)
                                {
                                    socketIndex++;
                                }
                                else if (r.RouterAddr.Length > 1)
                                {
                                    TCP_Comm_Client TCPC = new TCP_Comm_Client(IPAddress.Parse(r.RouterAddr), 5000);
                                    TCPC.Connect_TCP = TCPC;
                                    Resend_Times = 3;
                                    TCPC.Connect_Handle_Event += TCPCC_Fast_Connect_Handle_Event;
                                    TCPC.Rec_Data_Handle += TCP_Fast_Handler;
                                    TCP_Get_Name_Links.Add(TCPC);
                                    TCPC.TCP_BeginConnect();
                                    Thread.Sleep(2000);
                                    socketIndex++;
                                }
                            }
                            indexOfRouterList++;
                        }
                    }
                    // ScanStop runs on the UI thread after the candidates have been probed.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        dtInvoke(ScanStop);
                    }));
                });
            }
            catch (Exception ex)
            {
                AlertWindow.show(ex.ToString());
            }
        }

        private void TCPCC_Fast_Connect_Handle_Event(TCP_Comm_Client TCPC)
        {
            data.isReady = true;
            // Sends the scan and name requests up to three times, 500 ms apart. It stops early
            // once any reply has set Resend_Times to 0.
            for (int i = 0; i < Resend_Times; i++)
            {
                data.sendCMD_scanD500_NET(netRouter, TCPC);
                data.sendCMD_getDeviceName();
                Thread.Sleep(500);
            }
        }

        private void TCP_Fast_Handler(string IP, byte[] Rec_Data)
        {
            // Any reply stops the resend loop of the probe's connect handler.
            Resend_Times = 0;
            for (int i = 0; i < Rec_Data.Length; i++)
            {
                recScanByte(Rec_Data[i]);
            }
        }

        public void ScanStop()
        {
            try
            {
                // Closes the probe links before the tiles are built.
                for (int i = 0; i < TCP_Get_Name_Links.Count; i++)
                {
                    TCP_Get_Name_Links[i].TCP_Close();
                }
                isSearchEnd = true;
                deviceListScroll.Visibility = Visibility.Visible;
                DeviceListPanel.Visibility = Visibility.Visible;
                Debug.WriteLine("ScanStop");
                // One tile per device that answered, in reply order.
                foreach (RouterInfo info in validRouterList)
                    AddNewModule(info, validRouterList.IndexOf(info));
                this.IsEnabled = true;
                deviceCountLabel.Content = validRouterList.Count;
            }
            catch (Exception ex)
            {
                AlertWindow.show(ex.ToString());
            }
        }

        public void AddNewModule(RouterInfo rpif, int index)
        {
            CDeviceModule module = new CDeviceModule();
            module.Appid = rpif.APPID;
            module.Margin = new Thickness(5);
            DeviceListPanel.Children.Add(module);
            // iTag is the tile's position in devList, which equals its index in validRouterList
            // because both are filled in the same order; onDeviceModule_Click uses it as
            // currentIPIndex.
            module.iTag = devList.Count;
            devList.Add(module);
            module.deviceName.Text = deviceNameList[index];
            module.DevAddr = rpif.RouterAddr;//设置IP设置
            module.DevMac = rpif.RouterMac;//设置Mac
            module.RouterStyle = rpif.RouterStyle;//连接类型
            module.onclickEvent += onDeviceModule_Click;
            deviceListScroll.ScrollToBottom();
        }

        /*! \brief Change default IP Connect
         * 
         */
        public void Change_IP_Connect(int Model)
        {
            // Model 0 marks the current tile as selected so the click handler takes its disconnect
            // branch, then searches again; any other value clears every selection so the click
            // handler reconnects to the same device.
            if (Model == 0)
            {
                if (devList.Count < 1)
                    return;
                devList[currentIPIndex].isSelected = true;
                onDeviceModule_Click(devList[currentIPIndex], null);
                this.Refresh();
            }
            else
            {
                foreach (CDeviceModule m in devList)
                {
                    m.isSelected = false;
                }
                onDeviceModule_Click(devList[currentIPIndex], null);
            }
        }

        private void onDeviceModule_Click(object sender, RoutedEventArgs e)
        {
            // Dropping a link that is up raises a disconnect event: the serial link just below,
            // the TCP link in setConnectStatus or on a second click. While this flag is false,
            // that handler leaves cModule and the labels alone, and then sets the flag back to
            // true. With no link up no event comes, so the flag stays true.
            Is_Do_DisConnect = !(ComCilent.comCilent != null && ComCilent.comCilent.isConnected())
                && !(TCP_Comm_Client.TCPCC != null && TCP_Comm_Client.TCPCC.isConnected());
            if (ComCilent.comCilent != null && ComCilent.comCilent.isConnected())
                ComCilent.comCilent.disConnect();
            // Selects channel 0 before the model switch.
            CH_Click(CH1, null);
            
            CDeviceModule module = cModule = sender as CDeviceModule;
            int moduleIndex = module.iTag;
            currentIPIndex = moduleIndex;
            // acilentType has to be set before setConnectStatus and any gCilent call below.
            acilentType = module.RouterStyle;
            refreshBtn.IsEnabled = true;

            // Swaps the channel, input and work mode lists to the two- or four-channel set of the
            // clicked model.
            Change_Model(module.Appid);

            // A tile that is not selected opens a link; clicking the selected tile again closes
            // it.
            if (!module.isSelected)
            {
                module.isSelected = true;
                activeDevProvision.pMachineID = (ushort)module.Appid;
                setConnectStatus(module, true);
                if (isConnectSuccess)
                {
                    // The first ACK goes out 50 ms later from a background task; the keepalive
                    // timer sends the rest.
                    Task.Factory.StartNew(() =>
                    {
                        Thread.Sleep(50);
                        data.sendCMD_ack();
                    });

                    // A new 4 second ACK timer is made for each connection, once the last one is
                    // disposed, and ACK_Times restarts from 0.
                    ackTimer.Dispose();
                    ackTimer = new Timer(4000);
                    ackTimer.Elapsed += send_ack;
                    ackTimer.AutoReset = true;
                    ackTimer.Enabled = true;
                    ACK_Times = 0;

                    initTimer();
                    refreshBtn.IsEnabled = false;
                    device_name.Text = module.deviceName.Text;
                    edRemotDevIP.Text = module.edAddr.Text;
                    conLed.LedStatus = LED_Status.Red;
                    hideDeviceList();
                }
                else
                {
                    AlertWindow.show("Can not connect to \n'" + module.deviceName.Text + "'");
                }
                // Only the clicked tile stays selected.
                foreach (CDeviceModule m in devList)
                {
                    if (m.iTag != module.iTag)
                    {
                        m.isSelected = false;
                    }
                }
            }
            else
            {
                // setConnectStatus runs while ConnectionIsNormal still holds its last value, so a
                // user disconnect of a live link shows no "Disconnected !!" alert.
                setConnectStatus(module, false);
                module.isSelected = false;
                conLed.LedStatus = LED_Status.Grey;
                edRemotDevIP.Text = "null";
                device_name.Text = "null";
                ConnectionIsNormal = false;
                ackTimer.Stop();
            }
        }

        public void setConnectStatus(CDeviceModule sender, bool stats)
        {
            // Connects to validRouterList[currentIPIndex]; the tile passed in is only touched on
            // failure.
            if (currentIPIndex >= 0 & stats)
            {
                try
                {
                    string ip = validRouterList[currentIPIndex].RouterAddr;
                    if (validRouterList[currentIPIndex].RouterStyle == (Device_AccesType)D500_2_APPID)
                    {
                        // Waits 500 ms on the UI thread before opening the serial port.
                        Thread.Sleep(500);
                        data.isReady = true;
                        ComCilent.comCilent.connect(ip);
                        isConnectSuccess = true;
                        cModule.edDisconnected.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        string LocalIPstr = IPProces.getIPAddress();
                        if (ip.Length > 1)
                        {
                            edRemotDevIP.Text = ip;
                            // Any earlier TCP client is closed and replaced; the new static client
                            // gets the handlers for received bytes, connect and disconnect.
                            if (TCP_Comm_Client.TCPCC != null)
                                TCP_Comm_Client.TCPCC.TCP_Close();
                            if (Udp_Broadcast.PortInUse(5000, Library_For_All.Communication_Class.Udp_Broadcast.PortType.TCP))
                            {
                                MessageBox.Show(string.Format("Port 5000 is used."));
                            }
                            TCP_Comm_Client.TCPCC = new TCP_Comm_Client(IPAddress.Parse(ip), 5000);
                            TCP_Comm_Client.TCPCC.Rec_Data_Handle += Data_Handler;
                            TCP_Comm_Client.TCPCC.Connect_Handle_Event += Connect_Handle;
                            TCP_Comm_Client.TCPCC.DisConnect_Event += DISConnect_Handle;
                            TCP_Comm_Client.TCPCC.TCP_BeginConnect();
                            isConnectSuccess = true;
                            cModule.edDisconnected.Visibility = Visibility.Collapsed;
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.ToString());
                    // The alert shows the exception text between the first colon and the first
                    // line feed, minus the character before it; for "X: Port busy" followed by a
                    // carriage return and line feed, that is " Port busy".
                    int index_startof_msgInStr = e.ToString().IndexOf(':') + 1;
                    int index_endof_msgInStr = e.ToString().IndexOf("\n");
                    string msg = e.ToString().Substring(index_startof_msgInStr, index_endof_msgInStr - index_startof_msgInStr - 1);
                    sender.isSelected = false;
                    AlertWindow.show(msg);
                    isConnectSuccess = false;
                    cModule.edDisconnected.Visibility = Visibility.Visible;
                }
            }
            else if (!stats)
            {
                try
                {
                    isConnectSuccess = false;
                    conLed.LedStatus = LED_Status.Grey;
                    if (cModule != null)
                        cModule.isSelected = false;
                    // The link is closed first; the alert follows only when the link had gone
                    // quiet (ConnectionIsNormal false) and a tile is open, which is how a
                    // check-timer disconnect differs from a user one.
                    if(gCilent().isConnected())
                        gCilent().disConnect();
                    if (!ConnectionIsNormal)
                    {
                        if (cModule != null)
                        {
                            ackTimer.Stop();
                            cModule.edDisconnected.Visibility = Visibility.Visible;
                            cModule.edDisconnected.Visibility = Visibility.Visible;
                            AlertWindow.show("Disconnected !!");
                            refreshBtn.IsEnabled = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    if (cModule != null)
                        cModule.edDisconnected.Visibility = Visibility.Visible;
                    Debug.WriteLine(e.ToString());
                    AlertWindow.show(e.ToString());
                }
            }
        }

        private void checkConnectionTimer_Tick(object sender, ElapsedEventArgs e)
        {
            Debug.WriteLine("Check Connection...");
            // Two-strike check: the first tick that finds ConnectionIsNormal false only clears
            // firstCheck, and the next tick 5 s later disconnects on the UI thread if it is still
            // false. The second tick sets firstCheck back in either case, so a link that recovers
            // in between starts over; while the last connect failed, firstCheck stays true and
            // nothing is dropped.
            if (isConnectSuccess)
            {
                if (firstCheck)
                {
                    if (!ConnectionIsNormal)
                    {
                        firstCheck = false;
                    }
                }
                else
                {
                    firstCheck = true;
                    if (!ConnectionIsNormal)
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                        {
                            if (cModule != null)
                                setConnectStatus(cModule, false);
                        }));
                    }
                }
            }
            else
            {
                firstCheck = true;
            }
        }

        #endregion Prepare to Scan Devices

        #region DeviceList
        //*************************Close DeviceList*************************//
        private void CloseDevCanvas_MouseEnter(object sender, MouseEventArgs e)
        {
            CloseDevLine1.Stroke = Brushes.Red;
            CloseDevLine2.Stroke = Brushes.Red;
        }

        private void CloseDevCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            CloseDevLine1.Stroke = Brushes.White;
            CloseDevLine2.Stroke = Brushes.White;
        }

        private void CloseDevCanvas_MouseDown(object sender, RoutedEventArgs e)
        {
            hideDeviceList();
        }

        private void hideDeviceList()
        {
            // The panel is moved 220 px off to the left and collapsed.
            deviceBordList.Margin = new Thickness(-220, 10, 10, 10);
            deviceBordList.Visibility = Visibility.Collapsed;
            IsHide = true;
            SearchDevices.IsEnabled = true;
        }

        private void showDeviceList()
        {
            deviceBordList.Visibility = Visibility.Visible;
            deviceBordList.Margin = new Thickness(10, 10, 10, 10);
            IsHide = false;
            SearchDevices.IsEnabled = true;
        }

        #endregion DeviceList

        #region Command Send/Parse
        /*! \brief Send_RECALL Model
        * 
       */
        private void send_recall(object sender, ElapsedEventArgs e)
        {
            // Asks the device to send its full state; the TYPE_RECALL reply refreshes every
            // control.
            data.sendCMD_recall();
        }

        private void send_ack(object sender, ElapsedEventArgs e)
        {
            // Ticks 1 to 5 each send an ACK; on the sixth tick without any received frame, between
            // 20 and 24 s after the last one, the link is marked abnormal and the keepalive stops.
            ACK_Times++;
            if (ACK_Times > 5)
            {
                ConnectionIsNormal = false;
                ackTimer.Stop();
            }
            else
                data.sendCMD_ack();
        }

        public void ReleaseSocketTCP_Connect()
        {
            try
            {
                // clear on the active client releases it; errors only go to the debug output.
                gCilent().clear();
            }
            catch (Exception ee)
            {

                System.Diagnostics.Debug.WriteLine("Disconnnect Error:  {0}", ee.ToString());
            }
        }

        private void onCommuteConnected(int i, string conIP, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                conLed.LedStatus = LED_Status.Red;
            }));
            // Serial counterpart of Connect_Handle: recall only when a tile is open.
            if (gCilent().isConnected() && cModule != null)
            {
                data.sendCMD_recall();
            }
        }

        private void onCommuteDisconnected(int SocketIndex, string addr, EventArgs ee)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                if (Is_Do_DisConnect)
                {
                    conLed.LedStatus = LED_Status.Grey;
                    edRemotDevIP.Text = "null";
                    device_name.Text = "null";
                    cModule = null;
                }
                Is_Do_DisConnect = true;
            }));

        }

        private void onCommuteReceiveByte(int SocketIndex, string addr, byte[] m_rData, int dlen,EventArgs e)
        {
            // Serial bytes go into the same frame assembler as the TCP link.
            for (int i = 0; i < dlen; i++)
            {
                recByte(m_rData[i]);
            }
        }

        private void recByte(byte ch)
        {
            // Same framing and checks as recScanByte; valid frames go to convertData.
            if (m_recCmd.Count() == 0 && ch != 0x01)
            {
                m_recCmd.Clear();
                return;
            }
            if (m_recCmd.Count() == 1 && ch != 0x20)
            {
                m_recCmd.Clear();
                return;
            }
            if (m_recCmd.Count() == 2 && ch != 0x03)
            {
                m_recCmd.Clear();
                return;
            }

            m_recCmd.Add(ch);

            int curcount = m_recCmd.Count();

            if (m_recCmd.Count() > 4)
            {

                if (curcount < (m_recCmd[3] * 256 + m_recCmd[4]))
                {
                    return;
                }

                if ((m_recCmd[curcount - 1] == 0x40))//take middle bytes do xor equals .
                {
                    byte xory = m_recCmd[0];
                    for (int i = 1; i < curcount - 2; i++)
                    {
                        xory ^= m_recCmd[i];
                    }
                    xory ^= m_recCmd[curcount - 1];

                    if (xory == m_recCmd[curcount - 2])//checking over valid data
                    {
                        try
                        {
                            // convertData gets the live buffer, which is cleared as soon as it
                            // returns, so any work it queues must copy the bytes first, as the
                            // TYPE_DELAY case does; parse errors are ignored and the frame
                            // dropped.
                            convertData(m_recCmd);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                m_recCmd.Clear();
            }
        }

        private void convertData(List<byte> Package)
        {
            // Any valid frame, not only an ACK, marks the link alive and restarts the ACK count.
            ConnectionIsNormal = true;
            ACK_Times = 0;
            int destid = (Package[5] * 100 + Package[6]);
            int cmdID = (Package[9] * 100 + Package[10]);
            int pkLen = (Package[3] * 100 + Package[4]);

            // Payloads start at byte 11, after the header with length (bytes 3 and 4), destination
            // (5 and 6) and command ID (9 and 10).
            int dataLocation = 11;

            // Each case stores the payload in Data and then posts the command ID through
            // sendMSG_NOTE. The case with the same TYPE_ name in WindowMsg_receiverWndProc then
            // refreshes the controls.
            switch (cmdID)
            {
                case Final.TYPE_SCAND500:
                    IPProces.printAryByte("Receive Scan D-500.4 :--", Package.ToArray());
                    string ip = null;
                    // A scan reply on the main link registers the device just as
                    // convertNetScanData does.
                    if (Package[11] == 0)
                    {
                        ip = "COM" + Package[15];
                    }
                    else
                    {
                        ip = Package[12] + "." + Package[13] + "." + Package[14] + "." + Package[15];
                    }

                    foreach (RouterInfo routerinfo in router_list)
                    {
                        if (ip.Equals(routerinfo.RouterAddr))
                        {
                            routerinfo.APPID = destid;
                            validRouterList.Add(routerinfo);
                            string dname = null;
                            for (int i = 0; i < 16; i++)
                            {
                                byte a = Package[16 + i];
                                if (0x01 <= a && a <= 0x0A)
                                    dname += ((char)(a + 0x2F)).ToString();
                                else if (0x0B <= a && a <= 0x24)
                                    dname += ((char)(a + 0x36)).ToString();
                                else if (0x25 <= a && a <= 0x3E)
                                    dname += ((char)(a + 0x3C)).ToString();
                                else if (a == 0x3F)
                                    dname += ".";
                                else dname += " ";
                            }
                            deviceNameList.Add(dname);
                        }
                    }
                    sendMSG_NOTE(cmdID, 0);
                    break;
                case Final.TYPE_INPUTSELECT:
                    IPProces.printAryByte("Receive InputSelect :--", Package.ToArray());
                    data.iRead_input_select(Package,dataLocation);
                    sendMSG_NOTE(cmdID, 0);
                    break;
                case Final.TYPE_GAIN:
                    IPProces.printAryByte("Receive Gain :--", Package.ToArray());
                    data.iRead_gain(Package,dataLocation);
                    sendMSG_NOTE(cmdID, 0);
                    break;
                case Final.TYPE_MUTE:
                    IPProces.printAryByte("Receive Mute :--", Package.ToArray());
                    data.iRead_mute(Package,dataLocation);
                    sendMSG_NOTE(cmdID, 0);
                    break;
                case Final.TYPE_DELAY:
                    IPProces.printAryByte("Receive Delay :--", Package.ToArray());
                    data.iRead_delay(Package,dataLocation);
                    // The delay control is updated straight from the reply, channel in the first
                    // payload byte and delay in the next two as high*100+low; a copy of the bytes
                    // is passed because the buffer is cleared afterwards.
                    this.Dispatcher.BeginInvoke(new Action<object>((T) =>
                    {
                        byte[] Data = (byte[])T;
                        updateDelay_fromData(Data[dataLocation], Data[dataLocation+1] * 100 + Data[dataLocation+2]);
                    }), Package.ToArray());
                    sendMSG_NOTE(cmdID, 0);
                    break;
                case Final.TYPE_INVERT:
                    IPProces.printAryByte("Receive Invert :--", Package.ToArray());
                    data.iRead_invert(Package,dataLocation);
                    sendMSG_NOTE(cmdID, 0);
                    break;
                case Final.TYPE_EQ:
                    IPProces.printAryByte("Receive EQ :--", Package.ToArray());
                    data.iRead_eq(Package,dataLocation);
                    sendMSG_NOTE(cmdID, 0);
                    break;
                case Final.TYPE_EQ_ALLBYPASS:
                    IPProces.printAryByte("Receive EQ_AllByPass :--", Package.ToArray());
                    data.iRead_eqBypass(Package,dataLocation);
                    sendMSG_NOTE(cmdID, 0);
                    break;
                case Final.TYPE_HLP:
                    IPProces.printAryByte("Receive HLP :--", Package.ToArray());
                    data.iRead_hlp(Package,dataLocation);
                    sendMSG_NOTE(cmdID, 0);
                    break;
                case Final.TYPE_LIMITER:
                    IPProces.printAryByte("Receive Limiter :--", Package.ToArray());
                    data.iRead_limiter(Package,dataLocation);
                    sendMSG_NOTE(cmdID, 0);
                    break;
                case Final.TYPE_EQ_FLAT:
                    IPProces.printAryByte("Receive EQ_Flat :--", Package.ToArray());
                    sendMSG_NOTE(cmdID, 0);
                    break;
                case Final.TYPE_METER:
                    IPProces.printAryByte("Receive Meter :--", Package.ToArray());
                    data.iRead_meter(Package,dataLocation);
                    sendMSG_NOTE(cmdID, 0);
                    break;
                case Final.TYPE_WORKMODE:
                    IPProces.printAryByte("Receive WorkMode :--", Package.ToArray());
                    data.iRead_workmode(Package,dataLocation);
                    sendMSG_NOTE(cmdID, 0);
                    break;
                case Final.TYPE_TEMPERATURE:
                    IPProces.printAryByte("Receive Temperature :--", Package.ToArray());
                    data.iRead_temperature(Package,dataLocation);
                    sendMSG_NOTE(cmdID, 0);
                    break;
                case Final.TYPE_ACK:
                    IPProces.printAryByte("Receive ACK :--", Package.ToArray());
                    // The connection is checked on a new thread; if the client reports no link,
                    // ConnectionIsNormal is cleared again despite the reply.
                    new Thread(new ThreadStart(() => 
                    {
                        if (gCilent().isConnected())
                        {
                        }
                        else
                        {
                            ConnectionIsNormal = false;
                        }
                            
                    })).Start();
                    sendMSG_NOTE(cmdID, 0);
                    break;
                case Final.TYPE_RECALL:
                    IPProces.printAryByte("Receive Recall :--", Package.ToArray());
                    data.iRead_recall(Package.ToArray(), false);
                    sendMSG_NOTE(cmdID, 0);
                    break;
                case Final.TYPE_LOAD:
                    IPProces.printAryByte("Receive Load :--", Package.ToArray());
                    sendMSG_NOTE(cmdID, 0);
                    break;
                case Final.TYPE_SET_DEVICENAME:
                    IPProces.printAryByte("Receive SetDeviceName :--", Package.ToArray());
                    data.iRead_DeviceName(Package,dataLocation);
                    sendMSG_NOTE(cmdID, 0);
                    break;
                case Final.TYPE_GET_DEVICENAME:
                    IPProces.printAryByte("Receive GetDeviceName :--", new byte[] { (byte)pkLen });
                    IPProces.printAryByte("Receive GetDeviceName :--", Package.ToArray());
                    data.iRead_getDVName(Package,dataLocation);
                    sendMSG_NOTE(cmdID, 0);
                    break;
                case Final.TYPE_LOCK:
                    IPProces.printAryByte("Receive Lock :--", Package.ToArray());
                    data.iRead_lock(Package,dataLocation);
                    sendMSG_NOTE(cmdID, 0);
                    break;
                case Final.TYPE_CHANGEPIN:
                    IPProces.printAryByte("Receive ChangePin :--", Package.ToArray());
                    data.iRead_changePIN(Package,dataLocation);
                    sendMSG_NOTE(cmdID, 0);
                    break;
                case Final.TYPE_GETPRESETSNAMELIST:
                    data.iRead_getPresetsNameList(Package,dataLocation);
                    sendMSG_NOTE(cmdID, 0);
                    IPProces.printAryByte("Receive GetPresetsNameList :--", Package.ToArray());
                    break;
                case Final.TYPE_SETPRESETSNAME:
                    IPProces.printAryByte("Receive SetPresetsName (SaveSinglePresets) :--", Package.ToArray());
                    sendMSG_NOTE(cmdID, 0);
                    break;
                case Final.TYPE_GETSINGLEPRESETS:
                    IPProces.printAryByte("Receive GetSinglePresets :--", Package.ToArray());
                    data.iRead_getSinglePresets(Package,dataLocation);
                    sendMSG_NOTE(cmdID, 0);
                    break;
                case Final.TYPE_SENDSINGLEPRESETS:
                    IPProces.printAryByte("Receive SendSinglePresets :--", Package.ToArray());
                    sendMSG_NOTE(cmdID, 0);
                    break;
                case Final.TYPE_GETALLPRESETS:
                    IPProces.printAryByte("Receive GetAllPresets :--", Package.ToArray());
                    data.iRead_getAllPresets(Package,dataLocation);
                    sendMSG_NOTE(cmdID, 0);
                    break;
                case Final.TYPE_SENDALLPRESETS:
                    IPProces.printAryByte("Receive SendAllPresets :--", Package.ToArray());
                    // Send-all sequence: each confirmation carries the index of the preset the
                    // device took, and the next one from presetListWin.sendPresetList is sent, so
                    // confirming 3 sends preset 4; index 15 is the last, after which an ACK is
                    // sent and sendOver set.
                    if (Package[11] < 15)
                        data.sendCMD_sendAllPresets(presetListWin.sendPresetList[Package[11] + 1]);
                    if (Package[11] == 15)
                    {
                        sendOver = true;
                        if (gCilent().isConnected())
                        {
                            data.sendCMD_ack();
                        }
                        else
                        {
                            ConnectionIsNormal = false;
                        }
                    }
                    sendMSG_NOTE(cmdID, 0);
                    break;
                case Final.TYPE_DELETESINGEPRESETS:
                    data.iRead_getPresetsNameList(Package,dataLocation);
                    sendMSG_NOTE(cmdID, 0);
                    IPProces.printAryByte("Receive DeleteSinglePresets :--", Package.ToArray());
                    break;
                case Final.TYPE_NOISE_GATE:
                    IPProces.printAryByte("Receive NoiseGate :--", Package.ToArray());
                    data.iRead_noiseGate(Package,dataLocation);
                    sendMSG_NOTE(cmdID, 0);
                    break;
                case Final.TYPE_LOADPRESETS:
                    IPProces.printAryByte("Receive LoadPresets :--", Package.ToArray());
                    sendMSG_NOTE(cmdID, 0);
                    break;
                case Final.TYPE_LOADDEFAULTPRESET:
                    IPProces.printAryByte("Receive Load Default Presets :--", Package.ToArray());
                    sendMSG_NOTE(cmdID, 0);
                    break;
                default: break;
            }

        }

        private void WindowMsg_receiverWndProc(object sender, MessageEventArgs e)
        {
            // D500point4_MSG_Transfer is the message that sendMSG_NOTE posts. preWph carries the
            // command ID from convertData, so each case here matches the case with the same TYPE_
            // name there.
            if (e.Message == Final.D500point4_MSG_Transfer)//background send the note.
            {
                COPYDATASTRUCT revVal = new COPYDATASTRUCT();
                Type vType = revVal.GetType();
                // lParam points to the COPYDATASTRUCT that sendMSG_NOTE sent; it is copied into a
                // managed struct before preWph is read.
                revVal = (COPYDATASTRUCT)Marshal.PtrToStructure(e.lParam, vType);
                // The cases update the channel that is current when the message is handled.
                int cindex = currentchindex;
                switch (revVal.preWph)
                {
                    case Final.TYPE_INPUTSELECT:
                        updateInputSelect_withIndex(OutputSelect.SelectedIndex);
                        isSaved = false;
                        break;
                    case Final.TYPE_GAIN:
                        updateGain_fromData(cindex);
                        isSaved = false;
                        break;
                    case Final.TYPE_MUTE:
                        updateMute_fromData(cindex);
                        isSaved = false;
                        break;
                    case Final.TYPE_DELAY:
                        isSaved = false;
                        break;
                    case Final.TYPE_INVERT:
                        updateInvertFromData(cindex);
                        isSaved = false;
                        break;
                    case Final.TYPE_EQ://EQ
                        updateEQ_fromData(cindex, data.eq_index);
                        isSaved = false;
                        break;
                    case Final.TYPE_EQ_ALLBYPASS:
                        updateEQ_byIndex(cindex);
                        isSaved = false;
                        break;
                    case Final.TYPE_HLP:
                        updateEQ_fromData(cindex, data.eq_index);
                        isSaved = false;
                        break;
                    case Final.TYPE_LIMITER:
                        updateCompressor_fromData(cindex);
                        isSaved = false;
                        break;
                    case Final.TYPE_EQ_FLAT://EQFlat
                        updateEQ_byIndex(cindex);
                        isSaved = false;
                        break;
                    case Final.TYPE_METER:
                        updateMeter_fromData();
                        break;
                    case Final.TYPE_WORKMODE:
                        updateWorkMode_fromData();
                        isSaved = false;
                        break;
                    case Final.TYPE_TEMPERATURE:
                        updateTemperature_fromData();
                        updateDelay_fromData(cindex);
                        isSaved = false;
                        break;
                    case Final.TYPE_ACK://ACK
                        break;
                    case Final.TYPE_RECALL:
                        // Posted again to the dispatcher, the full redraw after a recall also
                        // hides the preset window's running indicator.
                        this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                this.refreshAllpages();
                                if (presetListWin != null && presetListWin.running != null)
                                {
                                    presetListWin.running.Visibility = Visibility.Collapsed;
                                }
                            }));
                        break;
                    case Final.TYPE_LOAD:
                        refreshAllpages();
                        // A load reply redraws the controls and hides the copy window's running
                        // indicator if it is showing.
                        if(copy!=null&&copy.running.Visibility == Visibility.Visible)
                            copy.running.Visibility = Visibility.Collapsed;
                        break;
                    case Final.TYPE_SET_DEVICENAME://device name changed.
                        updateDeviceName();
                        break;
                    case Final.TYPE_GET_DEVICENAME://getdevicename back.
                        updateDeviceName();
                        break;
                    case Final.TYPE_LOCK://lock/unlock.
                        updateLOCK_fromData();
                        break;
                    case Final.TYPE_CHANGEPIN://change pin.
                        isSaved = false;
                        break;
                    case Final.TYPE_GETPRESETSNAMELIST://getpresetsnamelist.
                        updatePresetsName();
                        break;
                    case Final.TYPE_SETPRESETSNAME://save as singlepreset.
                        presetListWin.running.Visibility = Visibility.Collapsed;
                        break;
                    case Final.TYPE_GETSINGLEPRESETS://getsingledata.
                        // Saving the received preset to a file is handed back to the UI thread
                        // through a new thread and dtInvoke.
                        new Thread(() =>
                        {
                            dtInvoke(presetListWin.saveAsSinglePresetsFile);
                        }).Start();
                        break;
                    case Final.TYPE_SENDSINGLEPRESETS://sendsingledata.
                        data.sendCMD_getPresetsNameList();
                        break;
                    case Final.TYPE_GETALLPRESETS://get all presets.
                        // Presets arrive in several replies; the file is only written once
                        // data.isReadEnd reports the last one.
                        if (data.isReadEnd)
                        {
                            new Thread(() =>
                            {
                                dtInvoke(presetListWin.saveAsAllPresetsFile);
                            }).Start();
                        }
                        break;
                    case Final.TYPE_SENDALLPRESETS://send all presets.
                        // After the final preset of a send-all, the name list is requested again
                        // so the preset window shows the new names.
                        if (sendOver)
                        {
                            sendOver = false;
                            if (gCilent().isConnected())
                                data.sendCMD_getPresetsNameList();
                        }
                        break;
                    case Final.TYPE_LOADPRESETS:
                        Timer presetRecallTimer = new Timer(1000);
                        presetRecallTimer.Elapsed += send_recall;
                        presetRecallTimer.AutoReset = false;
                        presetRecallTimer.Enabled = true;
                        break;
                    case Final.TYPE_LOADDEFAULTPRESET:
                        // A one-shot timer of its own, so the ACK timer keeps running. Both this case
                        // and TYPE_LOADPRESETS only schedule one recall, one second after the device
                        // reports a preset load.
                        Timer defaultPresetRecallTimer = new Timer(1000);
                        defaultPresetRecallTimer.Elapsed += send_recall;
                        defaultPresetRecallTimer.AutoReset = false;
                        defaultPresetRecallTimer.Enabled = true;
                        break;
                    case Final.TYPE_DELETESINGEPRESETS:
                        updatePresetsName();
                        break;
                    case Final.TYPE_NOISE_GATE:
                        updateNoiseGate_fromData(cindex);
                        break;
                    case Final.TYPE_SCAND500:
                        break;
                    default: break;
                }
            }
        }

        public void sendMSG_NOTE(int hcmd, int lcmd)
        {
            // Hands the command ID to CMDSender addressed to the receiver window class created in
            // InitCommunicationTools; lcmd goes as the second value.
            CMDSender.sendMsgWithoutData(Final.D500point4GUIClass, Final.D500point4_MSG_Transfer, hcmd, lcmd);
        }

        public void sendMSG_NOTE(int hcmd, byte[] data)
        {
            CMDSender.sendMsgWithData(Final.D500point4GUIClass, Final.D500point4_MSG_Transfer, data, hcmd, 0);
        }
        public void dtInvoke(updateDo fdo)
        {
            // Queues fdo on the UI thread at normal priority and returns without waiting.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                fdo.Invoke();
            }));
        }

        #endregion Command Send/Parse

        private void copyBtn_Click(object sender, RoutedEventArgs e)
        {
            // The Copy dialog is modal and gets the open device's model ID.
            copy = new Copy(this,activeDevProvision.pMachineID);
            copy.ShowDialog();
        }

        private void dynGSlider_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if(e.Delta > 0)
            {
                // One wheel notch moves the gain four steps, clamped to 0 to 79; from 77, up gives
                // 79. The change goes through the isReady gate like a slider move.
                int customVal = dynEdGain.Value + 4;
                if (customVal <= 79) mySliderMouseMove(dynGSlider, customVal, e);
                else mySliderMouseMove(dynGSlider, 79, e);
            }
            else
            {
                int customVal = dynEdGain.Value - 4;
                if (customVal >= 0) mySliderMouseMove(dynGSlider, customVal, e);
                else mySliderMouseMove(dynGSlider, 0, e);
            }
        }

        private void tempSlider_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                // One notch changes the temperature by one degree, clamped to 0 to 45.
                int customVal = data.temperature + 1;
                if (customVal <= 45) mySliderMouseMove(tempSlider, customVal, e);
                else mySliderMouseMove(tempSlider, 45, e);
            }
            else
            {
                int customVal = data.temperature - 1;
                if (customVal >= 0) mySliderMouseMove(tempSlider, customVal, e);
                else mySliderMouseMove(tempSlider, 0, e);
            }
        }

        private void Spinner_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TextBox TB = (TextBox)sender;
            // Makes the box editable and selects its text for overtyping.
            TB.IsReadOnly = false;
            TB.Focus();
            TB.SelectAll();
        }

        private void Text_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox TB = (TextBox)sender;
            TextChange[] change = new TextChange[e.Changes.Count];
            e.Changes.CopyTo(change, 0);

            int offset = change[0].Offset;
            // Only the first change is checked, and only typed input: programmatic updates happen
            // while the box is read-only and pass unchecked. A lone "-" is allowed so a negative
            // value can be started; any other text that does not parse as a number has the
            // inserted characters removed and the caret put back.
            if (change[0].AddedLength > 0)
            {
                if (TB.IsReadOnly)
                {
                    return;
                }
                if (TB.Text.Equals("-"))//负号
                {
                    return;
                }

                double val;
                if (!double.TryParse(TB.Text, out val))
                {
                    TB.Text = TB.Text.Remove(offset, change[0].AddedLength);
                    TB.Select(offset, 0);
                }
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox TB = (TextBox)sender;
            TB.IsReadOnly = true;
            string name = TB.Name;
            // The box name minus its 5-character "text_" prefix names its spinner: text_noiseGate
            // gives noiseGate and text_dynEdGain gives dynEdGain.
            name = name.Remove(0, 5);

            string text = TB.Text.Trim();
            SpinnerControl SC = (SpinnerControl)this.FindName(name);

            // The spinner's iTag picks the table: 10 is the noise gate, with the negated
            // thresholds, and 11 is the gain, with data.gain. Text that does not parse, such as an
            // unchanged "-70dB", keeps the current index.
            switch (SC.iTag)
            {
                case 10:
                    double[] arry = new double[noiseGateValue.Length];
                    for(int i = 0;i < arry.Length; i++)
                    {
                        double ele = 0 - noiseGateValue[i];
                        arry[i] = ele;                     
                    }
                    SC.Value = StrToInt(text, SC.Value, arry);
                    data.noiseGateValueIndex[currentchindex] = (byte)SC.Value;
                    if (gCilent().isConnected())
                    {
                        data.sendCMD_noiseGate(currentchindex);
                    }
                    else
                    {
                        updateNoiseGate_fromData(currentchindex);
                    }
                    break;
                case 11:
                    SC.Value = StrToInt(text, SC.Value, data.gain);
                    // The gain goes through mySliderMouseMove, so it is dropped while data.isReady
                    // is false.
                    mySliderMouseMove(dynGSlider, SC.Value, e);
                    break;
                default:
                    break;
            }
            SC.Focus();
        }

        private void Text_Preview_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Enter))
            {
                // Enter moves focus to Focus_Box, which fires LostFocus and commits the value.
                Focus_Box.Focus();
            }
        }

        private int StrToInt(string str, int Index, double[] table)
        {
            double val;
            // A number is turned into an index with HalfSearcher.search over the table; text that
            // does not parse returns Index unchanged.
            if (double.TryParse(str, out val))
            {
                return HalfSearcher.search(table, table.Length, val);
            }
            else
            {
                return Index;
            }
        }

        private double[] StrTodouble(string[] vs)
        {
            // Parses labels with units: text that is not a number loses its last two characters,
            // and if that still fails, one more with the result multiplied by 1000; "1.2kHz" gives
            // 1200 and "-3dB" gives -3. Text that never parses gives 0.
            double[] doubles = new double[vs.Length];
            for (int i = 0; i < vs.Length; i++)
            {
                double dou;
                string g = vs[i];
                if (!double.TryParse(g, out dou))
                {
                    g = vs[i].Remove(vs[i].Length - 2, 2);
                    if (!double.TryParse(g, out dou))
                    {
                        g = g.Remove(g.Length - 1, 1);
                        double.TryParse(g, out dou);
                        dou = dou * 1000;
                    }
                }
                doubles[i] = dou;
            }
            return doubles;
        }

        private void disableWindowBriefly_Click(object sender, RoutedEventArgs e)
        {
            // Disables the window for 3 s; the re-enable is posted back from a background task.
            this.IsEnabled = false;
            Task.Factory.StartNew(() => 
            {
                Thread.Sleep(3000);
                this.Dispatcher.BeginInvoke(new Action(() => 
                {
                    this.IsEnabled = true;
                }));
            });
        }

        public void Change_Model(int APPID)
        {
            // Four-channel models show CH3, CH4 and their meters and get the four-channel lists;
            // two-channel models hide them, keeping their layout space, and get the two-channel
            // lists. Any other ID leaves the window unchanged. Each list starts at its first item.
            if (APPID == MainWindow.D500_4_APPID || APPID == MainWindow.D1000_4_APPID || APPID == MainWindow.D300_4_APPID)
            {
                CH3.Visibility = Visibility.Visible;
                CH4.Visibility = Visibility.Visible;
                Meter3.Visibility = Visibility.Visible;
                Meter4.Visibility = Visibility.Visible;

                WorkModeSelect.ItemsSource = Work_Mode_4;
                WorkModeSelect.setSelectindex(0);

                OutputSelect.ItemsSource = Output_4;
                OutputSelect.setSelectindex(0);

                InputSelect.ItemsSource = Input_Items_4;
                InputSelect.setSelectindex(0);
            }
            else if (APPID == MainWindow.D300_2_APPID || APPID == MainWindow.D500_2_APPID)
            {               
                CH3.Visibility = Visibility.Hidden;
                CH4.Visibility = Visibility.Hidden;
                Meter3.Visibility = Visibility.Hidden;
                Meter4.Visibility = Visibility.Hidden;

                WorkModeSelect.ItemsSource = Work_Mode_2;
                WorkModeSelect.setSelectindex(0);

                OutputSelect.ItemsSource = Output_2;
                OutputSelect.setSelectindex(0);

                InputSelect.ItemsSource = Input_Items_2;
                InputSelect.setSelectindex(0);
            }
        }

        private void device_IP_Click(object sender, MouseButtonEventArgs e)
        {
            // IP settings are offered only for a connected network device; serial devices and the
            // offline state return at once.
            if (!gCilent().isConnected()) return;
            if (validRouterList[currentIPIndex].RouterStyle == (Device_AccesType)D500_2_APPID) return;
            IP_CONFIG_Win iw = new IP_CONFIG_Win(validRouterList[currentIPIndex]);
            // The dialog gets this window as MW along with the device entry.
            iw.MW = this;
            iw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            iw.ShowDialog();
        }
        private void Gain_Value_Change(object sender, RoutedEventArgs e)
        {
            Textbox_UD_V1 gainBox = sender as Textbox_UD_V1;
            // Same path as the gain branch of mySliderMouseMove, including the isReady gate.
            if (data.isReady)
            {
                data.m_ChanelEdit[currentchindex].chGain = (byte)gainBox.Send_Num;
                dynEdGain.Value = gainBox.Send_Num;
                if (gCilent().isConnected())
                {
                    data.sendCMD_gain(currentchindex);
                }
                else
                {
                    updateGain_fromData(currentchindex);
                }
                data.isReady = false;
            }
        }

        private void GATE_Threshold_Change(object sender, RoutedEventArgs e)
        {
            // Send_Num is a noise gate index, mirrored into the box and stored for the current
            // channel.
            GATE_Threshold_Textbox_UD_V1.Show_Num = (sender as Textbox_UD_V1).Send_Num;
            data.noiseGateValueIndex[currentchindex] = (byte)GATE_Threshold_Textbox_UD_V1.Show_Num;
            if (gCilent().isConnected())
            {
                data.sendCMD_noiseGate(currentchindex);
            }
            else
            {
                updateNoiseGate_fromData(currentchindex);
            }
        }
    }
}
