/*
 * Keeps the client-side model of a four-channel unit's settings and converts it to and from the
 * byte payloads that CMDSender sends. Callers share one instance through shareData. Each sendCMD_
 * method reads model fields, builds a small payload and passes it to CMDSender together with
 * MainWindow.gCilent() and devProvision. Each iRead_ method takes reply bytes at a given offset
 * and writes them back into the same fields. An 80 ms dispatcher timer sets isReady, and most
 * senders need it and clear it, so they send at most one command per tick. When workMode is 4,
 * per-channel replies are applied to all four channels. The preset package and the copy buffer use
 * fixed byte orders that the paired writer and reader must keep in step.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Threading;
using Lib.Controls;
using System.Windows.Media.Animation;
using CommLibrary;

namespace D500point4
{
    /// <summary>
    /// One object holds the whole device state. shareData creates it on first use and keeps it in
    /// the static D500point4data field, so the senders, the readers and the UI all work on the same
    /// arrays.
    /// </summary>
    public class D500point4Data
    {
        /// <summary>
        /// Stays null until the first call to shareData, which fills it and then returns it on
        /// every later call.
        /// </summary>
        static public D500point4Data D500point4data = null;
        /// <summary>
        /// Static, so all instances share one DispatcherTimer. Its Tick handler only sets isReady,
        /// and the gated send methods clear that flag again.
        /// </summary>
        static DispatcherTimer scanIDtimer = new DispatcherTimer();

        /// <summary>
        /// Channel count used by most loops. Several array sizes and loops use a literal 4 instead,
        /// so both must change together.
        /// </summary>
        private const int CHANELNUM = 4;
        /// <summary>
        /// Has two uses: the scan timer interval in milliseconds and the length of the gain table.
        /// </summary>
        private const int MilliCycle = 80;

        public string CDeviceIP { get; set; }
        public byte[] inputChannel;
        /// <summary>
        /// getPackageOfPreset sizes its buffer as presetLength - 18, which gives 289 bytes at this
        /// value.
        /// </summary>
        public int presetLength = 307;
		/// <summary>
		/// Per-channel settings. Each is built in the constructor with 10. The code indexes EQ
		/// bands 0–9, and bands 8 and 9 are the HPF/LPF pair that the hlp methods handle.
		/// </summary>
		public CHEdit[] m_ChanelEdit = new CHEdit[4];
        public byte temperature = 20;
        /// <summary>
        /// Lookup table of 80 values filled in the constructor. Its piecewise formula gives the
        /// value for each index.
        /// </summary>
        public double[] gain = new double[MilliCycle];        
        public byte gainIndex = 0;
		public byte workMode = 0;
		public byte[] DeviceSerialNo = new byte[5];
		public byte[][] m_chanelName = new byte[4][];
        /// <summary>
        /// Per-channel noise gate value index and bypass flag. They are sent by sendCMD_noiseGate
        /// and stored in both the preset package and the copy buffer.
        /// </summary>
        public byte[] noiseGateValueIndex = new byte[4];
        public byte[] NoiseGate_bypass = new byte[4];
		public DeviceProvision devProvision = new DeviceProvision();
		/// <summary>
		/// Sets isLinkReady every 240 ms. Because no SynchronizingObject is set, Elapsed is raised
		/// on a thread pool thread, not on the UI dispatcher.
		/// </summary>
		private System.Timers.Timer LinkTimer;
		/// <summary>
		/// Lock state byte. It is sent alone by sendCMD_lock and also stored in the preset package
		/// after temperature.
		/// </summary>
		public byte isLock=1;
		public byte[] PIN = new byte[4];
        public int eq_index = 0;
        /// <summary>
        /// The scan timer sets this flag every tick, and each gated sendCMD_ method clears it after
        /// sending. A second send in the same tick is therefore dropped, not queued.
        /// </summary>
        public bool isReady = false;

        /// <summary>
        /// sendCMD_limiter needs this extra flag only while workMode is 4, and clears it after it
        /// sends.
        /// </summary>
        private bool isLinkReady = false;
		public byte[] invert = new byte[4];
		public byte[] meters = new byte[4];
		/// <summary>
		/// 25 preset name slots of 20 bytes each. setPresetName fills them, and resetData sets all
		/// of them to the empty-preset name.
		/// </summary>
		public byte[][] m_presetName = new byte[25][];
        private bool wasLinkMode = false;
        
        /// <summary>
        /// Clipboard for one channel. copyParameter swaps in a new 70-byte array, and
        /// pasteParameter reads it back in the same order.
        /// </summary>
        public byte[] copydata = new byte[70];

		public string DeviceName = "";
        /// <summary>
        /// Static, so all instances share it. It is the last byte written by getPackageOfPreset and
        /// is overwritten by iRead_Preset.
        /// </summary>
        public static byte currentFactoryPresetIndex = 0;         //output selected
        public static String[] FactoryPresetNames = new String[]{
			"FACTORY DEFAULT","Q3x16_SUB12x2_Far","Q3x16_SUB12x2",
			"Q3x16_SUB28x2","Q3x8_SUB12x2",
			"Q3x8_SUB28x2","CH1/2/3/4_70V","CH12/34_BRI_100V"
		};

        /// <summary>
        /// Sixteen decoded preset names. They are filled by iRead_getPresetsNameList and read by
        /// sendCMD_setPresetsName.
        /// </summary>
        public string[] presetsName_string = new string[16];
        /// <summary>
        /// Raw name codes, 16 names × 16 bytes. Name n starts at offset n*16.
        /// </summary>
        public byte[] presetsName_byte = new byte[256];

        /// <summary>
        /// Holds one 309-byte preset as copied by iRead_getSinglePresets.
        /// </summary>
        public byte[] receiveSinglePresets = new byte[309];
        /// <summary>
        /// 16 presets × 309 bytes. Preset n occupies offsets n*309 to n*309+308, as
        /// iRead_getAllPresets fills them.
        /// </summary>
        public byte[] receiveAllPresets = new byte[4944];
        /// <summary>
        /// Set once preset number 15 has been stored by iRead_getAllPresets.
        /// </summary>
        public bool isReadEnd = false;

		public D500point4Data()
        {
            // Each construction adds another handler to the shared static timer. The timer is
            // started before the arrays below are filled.
            scanIDtimer.Tick += new EventHandler(scanIDtimer_Tick);
            scanIDtimer.Interval = new TimeSpan(0, 0, 0, 0, MilliCycle);
            scanIDtimer.Start();

            // The timer is enabled here, and iRead_workmode later switches it on or off as the
            // mode changes.
            LinkTimer = new System.Timers.Timer(240);
            LinkTimer.Enabled = true;
            LinkTimer.Elapsed += new System.Timers.ElapsedEventHandler(LinkTimer_Tick);
            LinkTimer.AutoReset = true;

			if (devProvision == null) 
				devProvision = new DeviceProvision();

			// inputChannel has no field initializer, so it is allocated here before the loop
			// writes its four entries.
			if (inputChannel == null)
				inputChannel = new byte[4];
            for (int i = 0; i < CHANELNUM; i++)
            {	
				m_chanelName[i] = new byte[20];
                // Every channel starts with chGain 59, no invert and a zero meter. resetData later
                // sets the EQ and limiter defaults.
                m_ChanelEdit[i] = new CHEdit(10);
                invert[i] = 0;
                meters[i] = 0;
                inputChannel[i]=0;
                m_ChanelEdit[i].chGain = 59;
            }
			for (int i = 0; i < 25; i++) {
				m_presetName [i] = new byte[20];
            }

			workMode = 0;
			// Builds the gain table in four parts that join up. Index 0 gives 0. Indexes 1–9 give
			// 5i−75: 1 gives −70 and 9 gives −30. Indexes 10–19 give i−39: 10 gives −29 and 19
			// gives −20. Indexes 20–79 give 0.5i−29.5: 20 gives −19.5 and 79 gives 10.
			for (int i = 0; i < MilliCycle; i++)
			{
				if (i == 0)
				{
					gain[i] = 0;
				}
				else if (i < 10)
				{
					gain[i] = 5 * i - 75;
				}
				else if (i < 20)
				{
					double cell = i - 39;
					gain[i] = cell;
				}
				else if (i < MilliCycle)
				{
					double cell = i * 0.5 - 29.5;
					gain[i] = cell;
				}
			}
            // Must run last, because setUser_EQFlat and the limiter defaults write into the
            // m_ChanelEdit objects created above.
            resetData();
        }

        /// <summary>
        /// Only raises the flag. sendCMD_limiter consumes it in linked mode.
        /// </summary>
        private void LinkTimer_Tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            isLinkReady = true;
        }

        /// <summary>
        /// Re-arms the send gate. With an 80 ms interval, gated commands go out at about 12 per
        /// second at most.
        /// </summary>
        private void scanIDtimer_Tick(object sender, EventArgs e)
		{
			isReady = true;
		}
		/// <summary>
		/// Puts every channel's ten EQ bands back to flat and sets limiter attack 8 and release 11.
		/// It also blanks all 25 preset names. Gain, mute, delay and invert are left as they are.
		/// </summary>
		public void resetData()
		{
			for (int i = 0; i < 4; i++)
			{
                setUser_EQFlat(i);
				m_ChanelEdit[i].dynLimitData.limit_attack = 8;
				m_ChanelEdit[i].dynLimitData.limit_release = 11;
			}
			initAllPresetName();
		}

		/// <summary>
		/// Sets all 25 slots through setPresetName, so each one is cleared and refilled the same
		/// way.
		/// </summary>
		private void initAllPresetName(){
			for (int i = 0; i < 25; i++) {
				setPresetName(i, Final.Empty_Presets);
			}
		}

		/// <summary>
		/// Zeroes the whole 20-byte slot first, so a shorter name leaves no bytes from the previous
		/// one. The copy needs the converted array to be no longer than 20 bytes.
		/// </summary>
		public void setPresetName(int pindex,string strname){
			byte[] bytes = UtilCover.stringToBytes (strname,16);
			Array.Clear (m_presetName [pindex], 0, 20);
			Array.Copy (bytes, m_presetName [pindex], bytes.Length);
		}

        /// <summary>
        /// Creates the instance lazily on first call. Because the constructor starts the timers,
        /// the first caller decides when the send gate starts ticking.
        /// </summary>
        public static D500point4Data shareData()
        {
            if (D500point4data == null)
            {
                D500point4data = new D500point4Data();
            }
            return D500point4data;
        }

        ////需要配合数据修改，每通道10个频段
        public void setUser_EQFlat(int chindex)
        {
			// Resets bands 0–9: filter 0, not bypassed, and the start frequency for that band from
			// CFinal.inital_freq_ary. The gain and Q indexes are fixed at 36 and 35, so the array
			// must hold at least ten entries.
			int count = 10;
			for (byte i = 0; i < count; i++) {
				m_ChanelEdit [chindex].m_eqEdit [i].eq_byPass = 0;
				m_ChanelEdit [chindex].m_eqEdit [i].eq_Filterindex = 0;
				m_ChanelEdit [chindex].m_eqEdit [i].eq_freqindex = CFinal.inital_freq_ary[i];
				m_ChanelEdit [chindex].m_eqEdit [i].eq_gainindex = 36;//20171026(0-0db)改，不用转换到UI界面刻度;9;
				m_ChanelEdit [chindex].m_eqEdit [i].eq_qfactorindex = 35;//20171026(1.732)
			}
        }

        /// <summary>
        /// Works like paramOfEQ, but always uses gain index 36, the same index setUser_EQFlat
        /// stores. The result keeps the band's frequency, Q, filter type and bypass but has flat
        /// gain.
        /// </summary>
        public EQParam paramOfFlatEQ(int eindex,int chindex)
        {
            EQParam param = new EQParam();
            int freqindex = m_ChanelEdit[chindex].m_eqEdit[eindex].eq_freqindex;
            System.Diagnostics.Debug.WriteLine("*******************");
            System.Diagnostics.Debug.WriteLine("eqindex = "+eindex);
            System.Diagnostics.Debug.WriteLine("freqindex = "+freqindex);
            System.Diagnostics.Debug.WriteLine("*******************");
            int gainindex = 36;//20171026(0-0db)改，不用转换到UI界面刻度;9;
            int qfactorindex = m_ChanelEdit[chindex].m_eqEdit[eindex].eq_qfactorindex;
            int filterindex = m_ChanelEdit[chindex].m_eqEdit[eindex].eq_Filterindex;
            byte eqbypass = m_ChanelEdit[chindex].m_eqEdit[eindex].eq_byPass;
            param.Freq = FFTConstaint.FreqTable[freqindex];
            param.Gain = FFTConstaint.EqGain[gainindex];
			// Bands 8 and 9 get a fixed Q of 0.05 in place of a table lookup, so their stored Q
			// index has no effect here.
			if (eindex >= 8)
				param.QValue = 0.05;
			else
				param.QValue = StrValueTables.QVFactorTable [qfactorindex];
            // Bands 0–7 report their filter index plus one. Any other band casts its index to
            // FFTConstaint.XoverType and lets getFilterWithType choose the type number.
            if ((0 <= eindex) && (eindex < 8))//the type param of hlp is not 0
                param.TypeFilter = filterindex + 1; else
            {
                FFTConstaint.XoverType index = (FFTConstaint.XoverType)filterindex;
                filterindex = FFTConstaint.getFilterWithType(index); ;
                param.TypeFilter = filterindex;
            }
            param.ByPass = eqbypass;
            return param;
        }

		/// <summary>
		/// Turns a stored band into an EQParam by table lookup. The frequency index goes to
		/// FreqTable, the gain index to EqGain and the Q index to QVFactorTable, so each index must
		/// lie within its table.
		/// </summary>
		public EQParam paramOfEQ(int eqindex,int chindex)
        {
            EQParam param = new EQParam();
			int freqindex = m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_freqindex;
			int gainindex = m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_gainindex;
			int qfactorindex = m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_qfactorindex;
			int filterindex = m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_Filterindex;
			byte eqbypass = m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_byPass;
            param.Freq = FFTConstaint.FreqTable[freqindex];
            param.Gain = FFTConstaint.EqGain[gainindex];
			if (eqindex >= 8)
				param.QValue = 0.05;
			else
				param.QValue = StrValueTables.QVFactorTable [qfactorindex];
            if ((0 <= eqindex) && (eqindex < 8))//the type param of hlp is not 0
                param.TypeFilter = filterindex + 1; else
            {
                FFTConstaint.XoverType index = (FFTConstaint.XoverType)filterindex;
                filterindex = FFTConstaint.getFilterWithType(index); ;
                param.TypeFilter = filterindex;
            }
            param.ByPass = eqbypass;

            return param;
        }        

		/// <summary>
		/// Payload is the four input selections in channel order. It is sent only when the scan
		/// timer has re-armed isReady.
		/// </summary>
		public void sendCMD_inputSelect()
		{
			if (isReady == true)
			{
                byte[] datas = new byte[CHANELNUM];
                datas[0] = inputChannel[0];
                datas[1] = inputChannel[1];
                datas[2] = inputChannel[2];
                datas[3] = inputChannel[3];
				CMDSender.sendCMD_Input_Select(datas, MainWindow.gCilent () ,devProvision);

				isReady = false;
			}
		}
        /// <summary>
        /// Reads four consecutive bytes from location into channels 0–3.
        /// </summary>
        public void iRead_input_select(List<byte> data, int location)
        {
            inputChannel[0] = data[location++];
            inputChannel[1] = data[location++];
            inputChannel[2] = data[location++];
            inputChannel[3] = data[location++];
        }

		/// <summary>
		/// Payload is [channel, gain]. iRead_gain reads replies in the same layout.
		/// </summary>
		public void sendCMD_gain(int chindex)
		{
			if (isReady == true)
			{
				byte[] datas = new byte[2];
				datas[0] = (byte)chindex;
				datas[1] = (byte)(m_ChanelEdit[chindex].chGain);

				CMDSender.sendCMD_GAIN (datas, MainWindow.gCilent () ,devProvision);
                isReady = false;
			}
		}
        /// <summary>
        /// Reply layout is [channel, value]. In workMode 4 the channel byte is ignored and the
        /// value goes to all four channels. Otherwise a channel of 4 or more is dropped before any
        /// write.
        /// </summary>
        public void iRead_gain(List<byte> data, int location)
        {
			if (workMode == 4) {
				byte gaindata = data [location + 1];
				m_ChanelEdit [0].chGain= gaindata;
				m_ChanelEdit [1].chGain = gaindata;
				m_ChanelEdit [2].chGain = gaindata;
				m_ChanelEdit [3].chGain = gaindata;
			} else {
				int chindex = data [location];
				if (chindex >= CHANELNUM)
					return;
				byte gain = data [location + 1];
				m_ChanelEdit [chindex].chGain = gain;
			}

        }

        /// <summary>
        /// Payload is [channel, mute byte]. It is gated on isReady like the other per-channel
        /// setters.
        /// </summary>
        public void sendCMD_mute(int chindex)
        {
            if (isReady == true)
            {
                byte[] datas = new byte[2];
                datas[0] = (byte)chindex;
                datas[1] = (byte)(m_ChanelEdit[chindex].chMute);

				Debug.WriteLine("@@@ mute= {0}", m_ChanelEdit[chindex].chMute);

				CMDSender.sendCMD_MUTE (datas, MainWindow.gCilent () ,devProvision);

                isReady = false;
            }

        }
        public void iRead_mute(List<byte> data, int location)
        {
			if (workMode == 4) {
				int mute = data [location + 1];
				m_ChanelEdit [0].chMute = (byte)mute;
				m_ChanelEdit [1].chMute = (byte)mute;
				m_ChanelEdit [2].chMute = (byte)mute;
				m_ChanelEdit [3].chMute = (byte)mute;
			} else {
				int chindex = data [location];
				if (chindex >= CHANELNUM)
					return;
				int mute = data [location + 1];
				m_ChanelEdit [chindex].chMute = (byte)mute;
			}
        }

        /// <summary>
        /// Splits delayTime into a hundreds byte and a remainder byte: 1234 goes out as 12 and 34.
        /// From 25600 upward the hundreds part no longer fits, and the byte cast keeps only its low
        /// eight bits.
        /// </summary>
        public void sendCMD_delay(int chindex)
        {
            if (isReady == true)
            {
				byte[] datas = new byte[3];
				datas[0] = (byte)chindex;
				datas[1] = (byte)(m_ChanelEdit[chindex].delayTime / 100);
				datas[2] = (byte)(m_ChanelEdit[chindex].delayTime % 100);

                CMDSender.sendCMD_DELAY(datas, MainWindow.gCilent(), devProvision);

                isReady = false;
            }
        }

        /// <summary>
        /// Rebuilds delayTime as 100 × high byte + low byte, so 12 and 34 give 1234. In linked mode
        /// the same value goes to every channel.
        /// </summary>
        public void iRead_delay(List<byte> data, int location)
        {
			if (workMode == 4) {
				m_ChanelEdit [0].delayTime= 100 * data [location + 1] + data [location + 2];
				m_ChanelEdit [1].delayTime = 100 * data [location + 1] + data [location + 2];
				m_ChanelEdit [2].delayTime = 100 * data [location + 1] + data [location + 2];
				m_ChanelEdit [3].delayTime = 100 * data [location + 1] + data [location + 2];
			} else {
				int chindex = data [location];
				if (chindex >= CHANELNUM)
					return;
				m_ChanelEdit [chindex].delayTime = 100 * data [location + 1] + data [location + 2];
			}
        }

		/// <summary>
		/// Payload is [channel, invert flag] taken from the shared invert array, not from the
		/// channel object.
		/// </summary>
		public void sendCMD_invert(int chindex)
		{
			if (isReady == true)
			{
				byte[] datas = new byte[2];
				datas[0] = (byte)chindex;
				datas[1] = this.invert[chindex];
                
				Debug.WriteLine("invert = {0}", datas[0]);

				CMDSender.sendCMD_INVERT (datas, MainWindow.gCilent () ,devProvision);

				isReady = false;
			}
		}
        /// <summary>
        /// Follows the gain reply rule. In linked mode byte location+1 goes to all four channels,
        /// and otherwise an out-of-range channel is ignored.
        /// </summary>
        public void iRead_invert(List<byte> data, int location)
        {
			if (workMode == 4) {
				int inv = data [location + 1];
				invert [0] = (byte)inv;
				invert [1] = (byte)inv;
				invert [2] = (byte)inv;
				invert [3] = (byte)inv;
			} else {
				int chindex = data [location];
				if (chindex >= CHANELNUM)
					return;
				int inv = data [location + 1];
				invert [chindex] = (byte)inv;
			}
        }

        /// <summary>
        /// Bands 8 and 9 use the separate hlp command and its 6-byte layout. Every other band is
        /// sent as [channel, band, filter+1, freqHi, freqLo, Q, gain, bypass].
        /// </summary>
        public void sendCMD_eq(int chindex,int eqindex)
        {
            if ((eqindex >= 8)&&(eqindex < 10)) {
                sendCMD_hlp(chindex, eqindex); 
            }                
            else
            {
                if (isReady == true)
                {
					byte[] datas = new byte[8];
					datas[0] = (byte)chindex;
					datas[1] = (byte)eqindex;
					// The filter index goes on the wire one higher, so 0 is sent as 1. iRead_eq
					// and iRead_Preset subtract the one again.
					datas[2] = (byte)(m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_Filterindex + 1);
					// The frequency index is split like delay: 256 is sent as 2 and 56.
					datas[3] = (byte)(m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_freqindex / 100);
					datas[4] = (byte)(m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_freqindex % 100);
					datas[5] = (byte)(m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_qfactorindex);
					datas[6] = (byte)(m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_gainindex);
					datas[7] = (byte)(m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_byPass);

                    CMDSender.sendCMD_EQ(datas, MainWindow.gCilent(), devProvision);

                    isReady = false;
                }
            }            
        }
        /// <summary>
        /// Reply layout is [channel, band, filter+1, freqHi, freqLo, Q, gain, bypass]. A band of 10
        /// or more is dropped before indexing. The band number is also left in the eq_index field.
        /// </summary>
        public void iRead_eq(List<byte> data, int location)
        {            
			if (workMode == 4) {
				if (data[location + 1] >= 10)
					return;
				for (int chindex = 0; chindex < 4; chindex++) {
			    	eq_index=data[location + 1];
            		// The filter byte is reduced by one before the byte cast, so a received 5 is
            		// stored as 4. A received 0 would come out as 255 here, while iRead_Preset
            		// keeps 0 as 0.
            		m_ChanelEdit[chindex].m_eqEdit[eq_index].eq_Filterindex = (byte)(data[location + 2] - 1);
            		m_ChanelEdit[chindex].m_eqEdit[eq_index].eq_freqindex = data[location + 3] * 100 + data[location + 4];
            		m_ChanelEdit[chindex].m_eqEdit[eq_index].eq_qfactorindex = (byte)data[location + 5];
            		m_ChanelEdit[chindex].m_eqEdit[eq_index].eq_gainindex = data[location + 6];
            		m_ChanelEdit[chindex].m_eqEdit[eq_index].eq_byPass = data[location + 7];
				}
			} else {
				int chindex = data [location];
				if (chindex >= CHANELNUM || data[location + 1] >= 10)
					return;
			    eq_index=data[location + 1];
				m_ChanelEdit[chindex].m_eqEdit[eq_index].eq_Filterindex = (byte)(data[location + 2]-1);
				m_ChanelEdit[chindex].m_eqEdit[eq_index].eq_freqindex = data[location + 3] *100 + data[location + 4];
				m_ChanelEdit[chindex].m_eqEdit[eq_index].eq_qfactorindex = data[location + 5];
				m_ChanelEdit[chindex].m_eqEdit[eq_index].eq_gainindex = data[location + 6];
				m_ChanelEdit[chindex].m_eqEdit[eq_index].eq_byPass = data[location + 7];
			}
        }

        /// <summary>
        /// Payload is [channel, whole-EQ bypass byte] for that channel.
        /// </summary>
        public void sendCMD_eqBypass(int chindex)
        {
            if (isReady == true)
            {
				byte[] datas = new byte[2];
				datas[0] = (byte)chindex;
				datas[1] = (byte)m_ChanelEdit[chindex].eqAll_bypas;

                CMDSender.sendCMD_EQ_BYPASS(datas, MainWindow.gCilent(), devProvision);

                isReady = false;
            }
        }

		/// <summary>
		/// In linked mode byte location+1 sets the whole-EQ bypass of all four channels. Otherwise
		/// the addressed channel must be below 4.
		/// </summary>
		public void iRead_eqBypass(List<byte> data, int location)
		{
			if (workMode == 4) {
				for (int chindex = 0; chindex < 4; chindex++) {
					
					m_ChanelEdit [chindex].eqAll_bypas = data [location + 1];
				}
			}else{
				int chindex = data [location];
				if (chindex >= CHANELNUM)
					return;
				m_ChanelEdit [chindex].eqAll_bypas = data [location + 1];
			}
		}


		/// <summary>
		/// Sends only the current workMode byte. The model changes mode only when iRead_workmode or
		/// iRead_Preset processes a reply.
		/// </summary>
		public void sendCMD_workmode()
		{
			if (isReady == true)
			{
				byte[] datas = new byte[1];
				datas[0] = (byte)workMode;

				CMDSender.sendCMD_ChangeWorkMode (datas, MainWindow.gCilent (), devProvision);

				isReady = false;
			}
		}
		/// <summary>
		/// Entering mode 4 copies channel 0's settings onto channels 1–3. Bands 8 and 9 copy only
		/// filter, frequency and bypass, so their Q and gain stay per channel. Leaving mode 4 once
		/// copies channel 1's EQ bands 0–7 back onto channel 0.
		/// </summary>
		public void iRead_workmode(List<byte> data, int location)
		{
			this.workMode = data [location++];
            if (workMode == 4)
            {
                // wasLinkMode marks that linked mode was active, so the next non-4 mode can run
                // the one-time unlink step below.
                wasLinkMode = true;
                // Restarts the 240 ms link flag, which sendCMD_limiter needs in linked mode.
                LinkTimer.Enabled = true;
                //GAIN MUTE DELAY INVERT EQ(exclude eqindex 8、9) LIMIT：一致拷贝，不然会出现不同步
                for (int i = 1; i < 4; i++)
                {
                    //GAIN
                    m_ChanelEdit[i].chGain = m_ChanelEdit[0].chGain;
                    //MUTE
                    m_ChanelEdit[i].chMute = m_ChanelEdit[0].chMute;
                    //DELAY
                    m_ChanelEdit[i].delayTime = m_ChanelEdit[0].delayTime;
                    //INVERT
                    this.invert[i] = this.invert[0];
                    //EQ(exclude eqindex 8、9)
                    for (int j = 0; j < 8; j++ )
                    {
                        m_ChanelEdit[i].m_eqEdit[j].eq_Filterindex = m_ChanelEdit[0].m_eqEdit[j].eq_Filterindex;
                        m_ChanelEdit[i].m_eqEdit[j].eq_freqindex = m_ChanelEdit[0].m_eqEdit[j].eq_freqindex;
                        m_ChanelEdit[i].m_eqEdit[j].eq_qfactorindex = m_ChanelEdit[0].m_eqEdit[j].eq_qfactorindex;
                        m_ChanelEdit[i].m_eqEdit[j].eq_gainindex = m_ChanelEdit[0].m_eqEdit[j].eq_gainindex;
                        m_ChanelEdit[i].m_eqEdit[j].eq_byPass = m_ChanelEdit[0].m_eqEdit[j].eq_byPass;
                    }
                    m_ChanelEdit[i].eqAll_bypas = m_ChanelEdit[0].eqAll_bypas;
                    // HLP(8 and 9)
                    m_ChanelEdit[i].m_eqEdit[9].eq_Filterindex = m_ChanelEdit[0].m_eqEdit[9].eq_Filterindex;
                    m_ChanelEdit[i].m_eqEdit[9].eq_freqindex = m_ChanelEdit[0].m_eqEdit[9].eq_freqindex;
                    m_ChanelEdit[i].m_eqEdit[9].eq_byPass = m_ChanelEdit[0].m_eqEdit[9].eq_byPass;
                    m_ChanelEdit[i].m_eqEdit[8].eq_Filterindex = m_ChanelEdit[0].m_eqEdit[8].eq_Filterindex;
                    m_ChanelEdit[i].m_eqEdit[8].eq_freqindex = m_ChanelEdit[0].m_eqEdit[8].eq_freqindex;
                    m_ChanelEdit[i].m_eqEdit[8].eq_byPass = m_ChanelEdit[0].m_eqEdit[8].eq_byPass;
                    //LIMIT
                    m_ChanelEdit[i].dynLimitData.limit_threshold = m_ChanelEdit[0].dynLimitData.limit_threshold;
                    m_ChanelEdit[i].dynLimitData.limit_ratio = m_ChanelEdit[0].dynLimitData.limit_ratio;
                    m_ChanelEdit[i].dynLimitData.limit_attack = m_ChanelEdit[0].dynLimitData.limit_attack;
                    m_ChanelEdit[i].dynLimitData.limit_release = m_ChanelEdit[0].dynLimitData.limit_release;
                    m_ChanelEdit[i].dynLimitData.limit_bypas = m_ChanelEdit[0].dynLimitData.limit_bypas;
                    //NOISEGATE
					noiseGateValueIndex[i] = noiseGateValueIndex[0];
                    NoiseGate_bypass[i] = NoiseGate_bypass[0];
                }
            }
            else if(wasLinkMode)
            {
                // Clears the marker first, so a later non-linked mode goes to the branch that
                // stops LinkTimer. Only EQ bands 0–7 of channel 0 change here, and LinkTimer stays
                // enabled until that later call.
                wasLinkMode = false;
                //EQ(exclude eqindex 8、9)
                for (int j = 0; j < 8; j++)
                {
                    m_ChanelEdit[0].m_eqEdit[j].eq_Filterindex = m_ChanelEdit[1].m_eqEdit[j].eq_Filterindex;
                    m_ChanelEdit[0].m_eqEdit[j].eq_freqindex = m_ChanelEdit[1].m_eqEdit[j].eq_freqindex;
                    m_ChanelEdit[0].m_eqEdit[j].eq_qfactorindex = m_ChanelEdit[1].m_eqEdit[j].eq_qfactorindex;
                    m_ChanelEdit[0].m_eqEdit[j].eq_gainindex = m_ChanelEdit[1].m_eqEdit[j].eq_gainindex;
                    m_ChanelEdit[0].m_eqEdit[j].eq_byPass = m_ChanelEdit[1].m_eqEdit[j].eq_byPass;
                }              
            }
            else
            {
                // Outside linked mode the link flag is not used, so the timer is stopped.
                LinkTimer.Enabled = false;
            }
			System.Diagnostics.Debug.WriteLine(" workMode = " + workMode);
		}

		#region Commands

        /// <summary>
        /// Payload is the single temperature byte held in the model.
        /// </summary>
        public void sendCMD_Temperature()
        {
            if (isReady == true)
            {
				byte[] datas = new byte[1];
				datas[0] = this.temperature;

				CMDSender.sendCMD_TEMPERATURE (datas, MainWindow.gCilent () ,devProvision);

                isReady = false;
            }
        }

		/// <summary>
		/// Reads one byte at location, with no channel prefix.
		/// </summary>
		public void iRead_temperature(List<byte> data, int location)
		{
			this.temperature = data [location];
		}

		/// <summary>
		/// Reads four level bytes for channels 0–3 in order.
		/// </summary>
		public void iRead_meter(List<byte> data, int location)
		{
			meters [0] = data [location++];
			meters [1] = data [location++];
			meters [2] = data [location++];
			meters [3] = data [location++];
		}

		/// <summary>
		/// Payload is [channel, 1]. The model is not flattened here; setUser_EQFlat does that on
		/// the client side.
		/// </summary>
		public void sendCMD_eqFlat(int chindex, int eqindex)
		{
			if (isReady == true)
			{
				byte[] datas = new byte[2];
				datas[0] = (byte)chindex;
				datas[1] = 1;

				CMDSender.sendCMD_EQ_FLAT (datas, MainWindow.gCilent () ,devProvision);

				isReady = false;
			}
		}

		/// <summary>
		/// The outer isReady test means the inner test only adds the link requirement. Outside mode
		/// 4 the command goes out when isReady is set. In mode 4 the link timer must also have
		/// fired since the last limiter send.
		/// </summary>
		public void sendCMD_limiter(int chindex)
		{
			if (isReady == true)
			{
				if (((workMode == 4) && isLinkReady)
					||((workMode != 4)&&isReady))
				{
					// Payload is [channel, threshold, ratio, attack, release, bypass]. Attack and
					// release are cast to byte, and iRead_limiter reads the same order.
					byte[] datas = new byte[6];
					datas [0] = (byte)chindex;
					datas [1] = m_ChanelEdit [chindex].dynLimitData.limit_threshold;
					datas [2] = m_ChanelEdit [chindex].dynLimitData.limit_ratio;
					datas [3] = (byte)m_ChanelEdit [chindex].dynLimitData.limit_attack;
					datas [4] = (byte)m_ChanelEdit [chindex].dynLimitData.limit_release;
					datas [5] = m_ChanelEdit [chindex].dynLimitData.limit_bypas;

					CMDSender.sendCMD_LIMITER (datas, MainWindow.gCilent () ,devProvision);

					isLinkReady = false;
					isReady = false;
				}
				// isReady is cleared even when linked mode skipped the send. A retried call must
				// then wait for both a new scan tick and a new link tick.
				isReady = false;
			}
		}

		/// <summary>
		/// Reply layout matches the send payload. In mode 4 the channel byte is ignored and all
		/// four channels get the five values. Otherwise a channel of 4 or more is dropped.
		/// </summary>
		public void iRead_limiter(List<byte> data, int location)
		{
			Debug.WriteLine ("WorkMode = " + workMode);
			if (workMode == 4) {
				for (int chindex = 0; chindex < 4; chindex++) {
					m_ChanelEdit [chindex].dynLimitData.limit_threshold = data [location + 1];
					m_ChanelEdit [chindex].dynLimitData.limit_ratio = data [location + 2];
					m_ChanelEdit [chindex].dynLimitData.limit_attack = data [location + 3];
					m_ChanelEdit [chindex].dynLimitData.limit_release = data [location + 4];
					m_ChanelEdit [chindex].dynLimitData.limit_bypas = data [location + 5];
				}
			} else {
				int chindex = data [location];
				if (chindex >= CHANELNUM)
					return;

				m_ChanelEdit [chindex].dynLimitData.limit_threshold = data [location + 1];
				m_ChanelEdit [chindex].dynLimitData.limit_ratio = data [location + 2];
				m_ChanelEdit [chindex].dynLimitData.limit_attack = data [location + 3];
				m_ChanelEdit [chindex].dynLimitData.limit_release = data [location + 4];
				m_ChanelEdit [chindex].dynLimitData.limit_bypas = data [location + 5];
			}
		}

		/// <summary>
		/// Payload is [channel, 1 for band 8 and 0 for band 9, filter code, freqHi, freqLo,
		/// bypass]. The Q and gain indexes of these bands are not sent.
		/// </summary>
		public void sendCMD_hlp(int chindex, int eqindex)
		{
			if (isReady == true)
			{
				byte[] datas = new byte[6];
				datas[0] = (byte)chindex;
				datas[1] =(byte)((eqindex == 8) ? 1 : 0);
                // Filter index 0 stays 0, and any other index is sent three higher: 2 becomes 5.
                // iRead_hlp and iRead_Preset subtract the three again.
                datas[2] = (m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_Filterindex == 0) ? (byte)0 : (byte)(m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_Filterindex+3);
                Debug.WriteLine("****************************The FilterType of HLP is  " + datas[2]);
				datas[3] = (byte)(m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_freqindex / 100);
				datas[4] = (byte)(m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_freqindex % 100);
				datas[5] = m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_byPass;

				CMDSender.sendCMD_HLP(datas, MainWindow.gCilent() ,devProvision);

				isReady = false;
			}
		}

		/// <summary>
		/// Undoes sendCMD_hlp. Flag 1 selects band 8 and any other value selects band 9. Filter
		/// code 0 stays 0, and 5 becomes 2. In linked mode all four channels get the values,
		/// otherwise the addressed channel must be below 4.
		/// </summary>
		public void iRead_hlp(List<byte> data, int location)
		{
			if (workMode == 4) {
				for (int chindex = 0; chindex < 4; chindex++) {
                    eq_index = data[location + 1] == 1 ? 8 : 9;//一个频段作为LPF，一个为HPF
                    m_ChanelEdit[chindex].m_eqEdit[eq_index].eq_Filterindex = (byte)((data[location + 2] == 0) ? 0 : (data[location + 2] - 3));
					m_ChanelEdit[chindex].m_eqEdit[eq_index].eq_freqindex = data[location + 3] * 100 + data[location + 4];
					m_ChanelEdit[chindex].m_eqEdit[eq_index].eq_byPass = data[location + 5];
				}
			} else {
				int chindex = data [location];
				if (chindex >= CHANELNUM)
					return;

				eq_index = data[location + 1] == 1 ? 8 : 9;//一个频段作为LPF，一个为HPF
                m_ChanelEdit[chindex].m_eqEdit[eq_index].eq_Filterindex = (byte)((data[location + 2] == 0) ? 0 : (data[location + 2] - 3));
				m_ChanelEdit[chindex].m_eqEdit[eq_index].eq_freqindex = data[location + 3] * 100 + data[location + 4];
				m_ChanelEdit[chindex].m_eqEdit[eq_index].eq_byPass = data[location + 5];
			}
		}

		/// <summary>
		/// Sends a recall request with no payload. Its reply is parsed by iRead_recall.
		/// </summary>
		public void sendCMD_recall()
		{
			if (isReady == true)
			{
				CMDSender.sendCMD_RECALL (MainWindow.gCilent () ,devProvision);

				isReady = false;
			}
		}

        /// <summary>
        /// Always calls iRead_Preset with false, whatever isLoad is passed. The 11-byte header is
        /// therefore skipped and the PIN bytes are taken over.
        /// </summary>
        public void iRead_recall(byte[] data,bool isLoad)
		{
            iRead_Preset(data,false);          
		}

		/// <summary>
		/// Not gated on isReady, so it goes out at once. MainWindow.ConnectionIsNormal is set to
		/// false before sending.
		/// </summary>
		public void sendCMD_ack()
		{
			MainWindow.ConnectionIsNormal = false;
			CMDSender.sendCMD_ACK (MainWindow.gCilent () ,devProvision);
		}

		public void iRead_ack(List<byte> data)
		{
			int tempvalue = data [11] * 100 + data [12];
		}

		/// <summary>
		/// Not gated on isReady. It packs the current model with getPackageOfPreset and sends it at
		/// once.
		/// </summary>
		public void sendCMD_load()
		{
			byte[] data = getPackageOfPreset ();
			CMDSender.sendCMD_LOAD (data, MainWindow.gCilent () ,devProvision);
			
		}

		//use for copy & paste
		public void copyParameter(byte ch){

			// The layout fills exactly 70 bytes: 6 header bytes, 8 bands × 6 = 48, 1 bypass, 4 for
			// HPF, 4 for LPF, 5 for the limiter and 2 for the noise gate. Filter indexes are
			// stored raw, without the +1 and +3 offsets the preset package uses.
			byte[] datapackage = new byte[70];
			int location = 0;
			
			datapackage[location++] = inputChannel[ch];
            
			datapackage [location++] = m_ChanelEdit [ch].chGain;
			datapackage [location++] = m_ChanelEdit [ch].chMute;

			datapackage [location++] = (byte)(m_ChanelEdit [ch].delayTime / 100);
			datapackage [location++] = (byte)(m_ChanelEdit [ch].delayTime % 100);

			datapackage [location++] = invert [ch];


			int eqcount = 8;
			for (int jj = 0; jj < eqcount; jj++) {
				datapackage [location++] = m_ChanelEdit [ch].m_eqEdit [jj].eq_Filterindex;
				datapackage [location++] = (byte)(m_ChanelEdit [ch].m_eqEdit [jj].eq_freqindex / 100);
				datapackage [location++] = (byte)(m_ChanelEdit [ch].m_eqEdit [jj].eq_freqindex % 100);
				datapackage [location++] = (byte)(m_ChanelEdit [ch].m_eqEdit [jj].eq_qfactorindex);
				datapackage [location++] = (byte)(m_ChanelEdit [ch].m_eqEdit [jj].eq_gainindex);
				datapackage [location++] = (byte)(m_ChanelEdit [ch].m_eqEdit [jj].eq_byPass);
			}

			datapackage [location++] = m_ChanelEdit [ch].eqAll_bypas;

			//HPF
			datapackage [location++] = m_ChanelEdit [ch].m_eqEdit [9].eq_Filterindex;
			datapackage [location++] = (byte)(m_ChanelEdit [ch].m_eqEdit [9].eq_freqindex / 100);
			datapackage [location++] = (byte)(m_ChanelEdit [ch].m_eqEdit [9].eq_freqindex % 100);
			datapackage [location++] = (byte)(m_ChanelEdit [ch].m_eqEdit [9].eq_byPass);

			//LPF
			datapackage [location++] = m_ChanelEdit [ch].m_eqEdit [8].eq_Filterindex;
			datapackage [location++] = (byte)(m_ChanelEdit [ch].m_eqEdit [8].eq_freqindex / 100);
			datapackage [location++] = (byte)(m_ChanelEdit [ch].m_eqEdit [8].eq_freqindex % 100);
			datapackage [location++] = (byte)(m_ChanelEdit [ch].m_eqEdit [8].eq_byPass);

			datapackage[location++] = m_ChanelEdit[ch].dynLimitData.limit_threshold;
			datapackage[location++] = m_ChanelEdit[ch].dynLimitData.limit_ratio;
			datapackage[location++] = (byte)m_ChanelEdit[ch].dynLimitData.limit_attack;
			datapackage[location++] = (byte)m_ChanelEdit[ch].dynLimitData.limit_release;
			datapackage[location++] = m_ChanelEdit[ch].dynLimitData.limit_bypas;

			datapackage [location++] = noiseGateValueIndex [ch];
			datapackage [location++] = NoiseGate_bypass [ch];

			// Swaps in the new array, so any earlier reference to copydata still holds the
			// previous copy.
			copydata = datapackage;
		}

		//use for copy & paste
		public void pasteParameter(byte ch){
			// Reads copydata in exactly the order copyParameter wrote it. Any change to one layout
			// must be made to the other.
			int location = 0;

            inputChannel[ch]=copydata[location++];

			m_ChanelEdit [ch].chGain =  copydata[location++];
			m_ChanelEdit [ch].chMute = copydata[location++];

			// C# evaluates operands left to right, so the first byte read is the hundreds part: 12
			// then 34 gives 1234.
			m_ChanelEdit [ch].delayTime =100* copydata[location++] + copydata[location++];

			invert [ch] = copydata[location++];

			//EQ
			int eqcount = 8;
			for (int i = 0; i < eqcount; i++) {
				m_ChanelEdit [ch].m_eqEdit [i].eq_Filterindex = copydata[location++];
				m_ChanelEdit [ch].m_eqEdit [i].eq_freqindex = 100* copydata[location++] + copydata[location++];
				m_ChanelEdit [ch].m_eqEdit [i].eq_qfactorindex = copydata[location++];
				m_ChanelEdit [ch].m_eqEdit [i].eq_gainindex = copydata[location++];
				m_ChanelEdit [ch].m_eqEdit [i].eq_byPass = copydata[location++];
			}

			m_ChanelEdit [ch].eqAll_bypas = copydata[location++];
			
			//HPF
			m_ChanelEdit [ch].m_eqEdit [9].eq_Filterindex = copydata[location++];
			m_ChanelEdit [ch].m_eqEdit [9].eq_freqindex = 100* copydata[location++] + copydata[location++];
			m_ChanelEdit [ch].m_eqEdit [9].eq_byPass = copydata[location++];
			
			//LPF
			m_ChanelEdit [ch].m_eqEdit [8].eq_Filterindex = copydata[location++];
			m_ChanelEdit [ch].m_eqEdit [8].eq_freqindex = 100* copydata[location++] + copydata[location++];
			m_ChanelEdit [ch].m_eqEdit [8].eq_byPass = copydata[location++];

			//limiter
			m_ChanelEdit [ch].dynLimitData.limit_threshold = copydata[location++];
			m_ChanelEdit [ch].dynLimitData.limit_ratio = copydata[location++];
			m_ChanelEdit [ch].dynLimitData.limit_attack =  copydata[location++];
			m_ChanelEdit [ch].dynLimitData.limit_release = copydata[location++];
			m_ChanelEdit [ch].dynLimitData.limit_bypas = copydata[location++];
			
			//noise gate
			noiseGateValueIndex [ch] = copydata[location++];
			NoiseGate_bypass [ch] = copydata[location++];

			// Sends nothing itself, but clearing isReady makes the next gated send after a paste
			// wait for a fresh timer tick.
			isReady = false;
		}

		//use for load & save
		public byte[] getPackageOfPreset(){

                        // The buffer is 289 bytes, and the layout below fills 288 of them. That is
                        // 24 for input, gain, mute, delay and invert, 192 for EQ, 4 for EQ bypass,
                        // 32 for HPF/LPF, 20 for the limiter, 3 for mode, temperature and lock, 4
                        // for PIN, 8 for the noise gate and 1 for the factory index. The last byte
                        // stays zero.
                        byte[] datapackage = new byte[((int)presetLength - 18)];
			int location = 0;
			int eqcount = 8;

			for (int ii = 0 ; ii <  CHANELNUM; ii++)
			{//inputSelect
				datapackage[location++] = (byte)inputChannel[ii];
			}


			for (int ii = 0 ; ii <  CHANELNUM; ii++) 
			{//chGain
				datapackage [location++] = m_ChanelEdit [ii].chGain;
			}

			for (int ii = 0 ; ii <  CHANELNUM; ii++) 
			{//chMute
				datapackage [location++] = m_ChanelEdit [ii].chMute;
			}

			for (int ii = 0 ; ii <  CHANELNUM; ii++)
			{//chDelay
				datapackage [location++] = (byte)(m_ChanelEdit [ii].delayTime / 100);
				datapackage [location++] = (byte)(m_ChanelEdit [ii].delayTime % 100);
			} 

			for (int ii = 0 ; ii <  CHANELNUM; ii++) 
			{//invert
				datapackage [location++] = invert [ii];
			}

			for (int j = 0 ; j < CHANELNUM ; j++) 
			{//eq
				for (int jj = 0; jj < eqcount; jj++) {
					// Written one higher, as in sendCMD_eq. iRead_Preset maps it back, with 0 kept
					// as 0.
					datapackage [location++] = (byte)(m_ChanelEdit [j].m_eqEdit [jj].eq_Filterindex+1);
					datapackage [location++] = (byte)(m_ChanelEdit [j].m_eqEdit [jj].eq_freqindex / 100);
					datapackage [location++] = (byte)(m_ChanelEdit [j].m_eqEdit [jj].eq_freqindex % 100);
					datapackage [location++] = (byte)(m_ChanelEdit [j].m_eqEdit [jj].eq_qfactorindex);
					datapackage [location++] = (byte)(m_ChanelEdit [j].m_eqEdit [jj].eq_gainindex);
					datapackage [location++] = (byte)(m_ChanelEdit [j].m_eqEdit [jj].eq_byPass);
				}
			}

			for (int ii = 0; ii <  CHANELNUM; ii++) 
			{//eq bypass
				datapackage [location++] = m_ChanelEdit [ii].eqAll_bypas;
			}

			for (int ii = 0; ii < CHANELNUM; ii++) 
			{
				//HPF
				datapackage [location++] = (m_ChanelEdit [ii].m_eqEdit [9].eq_Filterindex == 0)?(byte)0:(byte)(m_ChanelEdit [ii].m_eqEdit [9].eq_Filterindex+3);
				datapackage [location++] = (byte)(m_ChanelEdit [ii].m_eqEdit [9].eq_freqindex / 100);
				datapackage [location++] = (byte)(m_ChanelEdit [ii].m_eqEdit [9].eq_freqindex % 100);
				datapackage [location++] = (byte)(m_ChanelEdit [ii].m_eqEdit [9].eq_byPass);
				//LPF
				datapackage [location++] = (m_ChanelEdit [ii].m_eqEdit [8].eq_Filterindex == 0) ? (byte)0 : (byte)(m_ChanelEdit[ii].m_eqEdit [8].eq_Filterindex + 3);
				datapackage [location++] = (byte)(m_ChanelEdit [ii].m_eqEdit [8].eq_freqindex / 100);
				datapackage [location++] = (byte)(m_ChanelEdit [ii].m_eqEdit [8].eq_freqindex % 100);
				datapackage [location++] = (byte)(m_ChanelEdit [ii].m_eqEdit [8].eq_byPass);
			}

			for (int ii = 0; ii < CHANELNUM; ii++) 
			{//limiter
				datapackage [location++] = m_ChanelEdit [ii].dynLimitData.limit_threshold;
				datapackage [location++] = m_ChanelEdit [ii].dynLimitData.limit_ratio;
				datapackage [location++] = (byte)m_ChanelEdit [ii].dynLimitData.limit_attack;
				datapackage [location++] = (byte)m_ChanelEdit [ii].dynLimitData.limit_release;
				datapackage [location++] = m_ChanelEdit [ii].dynLimitData.limit_bypas;
			}

			// Device-wide bytes follow the per-channel blocks in this order. iRead_Preset reads
			// them back in the same order.
			datapackage [location++] = workMode; 
			datapackage [location++] = temperature; 
			datapackage [location++] = isLock; 

            for (int ii = 0; ii < 4; ii++)	/*PIN0 PIN1 PIN2 PIN3*/
				datapackage [location++] = PIN [ii];

			for (int ii = 0; ii < 4; ii++)
				datapackage [location++] = noiseGateValueIndex [ii];

            for (int i = 0; i < 4; i++)
                datapackage[location++] = NoiseGate_bypass[i];

            datapackage[location++] = currentFactoryPresetIndex;

			return datapackage;
		}

		//use for load & recall
		public void iRead_Preset(byte[] data,bool isLoad)
		{
			int len = data.Length;
			int location = 0;

			// On the recall path the packet's first 11 bytes are a header, so reading starts at
			// 11. On the load path data starts at 0. The reader then consumes 288 bytes in
			// getPackageOfPreset's order, so data must hold at least location+288 bytes.
			if (isLoad == false) {
				location = 11;//CMD_RECALL skip head
			}

			//inputselect
			for (int ii = 0 ; ii <  CHANELNUM; ii++) 
			{
				inputChannel[ii] = data [location++];
				
			} 

			//gain
			for (int ii = 0 ; ii <  CHANELNUM; ii++) 
			{
				m_ChanelEdit [ii].chGain = data [location++];
			} 

			//mute
			for (int ii = 0 ; ii <  CHANELNUM; ii++) 
			{
				m_ChanelEdit [ii].chMute = data [location++];
			} 

			//delayTime
			for (int ii = 0 ; ii <  CHANELNUM; ii++) 
			{
				// Left-to-right evaluation makes the first byte the hundreds part, matching how
				// getPackageOfPreset splits delayTime.
				m_ChanelEdit [ii].delayTime = 100 * data [location++] + data [location++];
			}

			//invert
			for (int ii = 0 ; ii <  CHANELNUM; ii++) 
			{
				this.invert[ii] = data [location++];
			}

			//eq
			for (int ii = 0 ; ii < CHANELNUM; ii++) 
			{
				for (int jj = 0; jj < (int)8; jj++) {
				// location has already advanced when the second operand runs, so data[location-1]
				// is the same filter byte. A received 0 stays 0, and 4 becomes 3.
				m_ChanelEdit [ii].m_eqEdit [jj].eq_Filterindex = (data [location++] == 0) ? (byte)0 : (byte)(data [location - 1] - 1);
				m_ChanelEdit [ii].m_eqEdit [jj].eq_freqindex = 100 * data [location++] + data [location++];
				m_ChanelEdit [ii].m_eqEdit [jj].eq_qfactorindex = data [location++];
				m_ChanelEdit [ii].m_eqEdit [jj].eq_gainindex = data [location++];
				m_ChanelEdit [ii].m_eqEdit [jj].eq_byPass = data [location++];
				}
			}

			//eq all bypass
			for (int ii = 0 ; ii < CHANELNUM; ii++) 
			{
				m_ChanelEdit [ii].eqAll_bypas = data [location++];
			}

            //HPF & LPF
            for (int i = 0; i < CHANELNUM; i++)
			{
				// Same -3 mapping as iRead_hlp. Band 9 is read before band 8, mirroring the
				// writer.
				m_ChanelEdit[i].m_eqEdit[9].eq_Filterindex=(data [location++] == 0) ? (byte)0 : (byte)(data [location - 1] - 3);
                m_ChanelEdit[i].m_eqEdit[9].eq_freqindex = data[location++] * 100 + data[location++];
                m_ChanelEdit[i].m_eqEdit[9].eq_byPass = data[location++];
                m_ChanelEdit[i].m_eqEdit[8].eq_Filterindex = (data [location++] == 0) ? (byte)0 : (byte)(data [location - 1] - 3);
                m_ChanelEdit[i].m_eqEdit[8].eq_freqindex = data[location++] * 100 + data[location++];
				m_ChanelEdit[i].m_eqEdit[8].eq_byPass = data[location++];
            }
			//limiter
			for (int ii = 0 ; ii < CHANELNUM; ii++) 
			{
				m_ChanelEdit [ii].dynLimitData.limit_threshold = data [location++];
				m_ChanelEdit [ii].dynLimitData.limit_ratio = data [location++];
				m_ChanelEdit [ii].dynLimitData.limit_attack = data [location++];
				m_ChanelEdit [ii].dynLimitData.limit_release = data [location++];
				m_ChanelEdit [ii].dynLimitData.limit_bypas = data [location++];
			}
			//workmode
			this.workMode = data [location++];
			this.temperature = data [location++];
			this.isLock = data [location++];

			for (int ii = 0 ; ii < 4; ii++)
            {	/*PIN0 PIN1 PIN2 PIN3*/
				// The PIN is copied only on the recall path. On the load path its four bytes are
				// stepped over so the later fields stay aligned.
				if (isLoad == false)
					this.PIN [ii] = data [location++];
				else
					location++;
            }
			//noise gate value
			for (int ii = 0 ; ii < 4; ii++) 
			{
				this.noiseGateValueIndex [ii] = data [location++];
			}
            for (int ii = 0; ii < 4; ii++)
            {
                NoiseGate_bypass[ii] = data[location++];
            }

            // Overwrites the shared static index with the package's last byte.
            currentFactoryPresetIndex = data[location++];
            System.Diagnostics.Debug.WriteLine("currentFactoryPresetIndex = " + currentFactoryPresetIndex);
        }

		public void sendCMD_meter()
		{
			if (isReady == true)
			{
				// The payload is four zero bytes, and the levels come back through iRead_meter.
				byte[] datas = new byte[4];

				CMDSender.sendCMD_METER (datas, MainWindow.gCilent () ,devProvision);

				isReady = false;
			}
		}

        /// <summary>
        /// Takes ten bytes as raw character codes, with no mapping. iRead_DeviceName uses the coded
        /// alphabet instead.
        /// </summary>
        public void iRead_getDVName(List<byte> data, int location)
        {
            DeviceName = "";
			for (int ii = 0; ii < 10; ii++)
            {
                DeviceName = DeviceName + (Char)data[location + ii];
            }
        }

        /// <summary>
        /// Decodes ten name codes: 1–10 give '0'–'9', 11–36 give 'A'–'Z', 37–62 give 'a'–'z', 63
        /// gives '.' and anything else a space. For example 11 gives 'A' and 37 gives 'a'. It logs
        /// the partial name after each character.
        /// </summary>
        public void iRead_DeviceName(List<byte> data, int location)
        {
            DeviceName = "";
            for (int ii = 0; ii < 10; ii++)
            {
                byte c = data[location + ii];
                if ((1 <= c) && (c <= 10))
                    DeviceName += ((char)(c + 47)).ToString();
                else if ((11 <= c) && (c <= 36))
                    DeviceName += ((char)(c + 54)).ToString();
                else if ((37 <= c) && (c <= 62))
                    DeviceName += ((char)(c + 60)).ToString();
                else if (c == 63)
                    DeviceName += ".";
                else
                    DeviceName += " ";
               Debug.WriteLine("+++++" + DeviceName + "+++++");
            }
        }

        /// <summary>
        /// Payload is the single factory preset index, cast to byte.
        /// </summary>
        public void sendCMD_loadDefaultPresets(int index)
        {
            if (isReady == true)
            {
				byte[] datas = new byte[1];
				datas [0] = (byte)index;
                
				CMDSender.sendCMD_LOADDEFAULTPRESETS (datas, MainWindow.gCilent () ,devProvision);

                isReady = false;
            }
        }

        /// <summary>
        /// Sends a request with no payload. The reply can be read by iRead_DeviceName or
        /// iRead_getDVName.
        /// </summary>
        public void sendCMD_getDeviceName()
        {
            if (isReady == true)
            {
                CMDSender.sendCMD_GETDEVICENAME(MainWindow.gCilent (), devProvision);

                isReady = false;
            }
        }

        /// <summary>
        /// Passes the caller's bytes through unchanged, so they must already be in the device's
        /// coding.
        /// </summary>
        public void sendCMD_setDeviceName(byte[] name)
        {
            if (isReady == true)
            {
                CMDSender.sendCMD_SET_DEVICENAME(name, MainWindow.gCilent (), devProvision);

                isReady = false;
            }
        }

        /// <summary>
        /// Payload is [channel, gate value index, gate bypass] from the per-channel arrays.
        /// </summary>
        public void sendCMD_noiseGate(int chindex)
        {
            if (isReady == true)
            {
				byte[] datas = new byte[3];
				datas [0] = (byte)chindex;
				datas [1] = noiseGateValueIndex [chindex];
				datas [2] = NoiseGate_bypass [chindex];

				CMDSender.sendCMD_NOISEGATE (datas, MainWindow.gCilent () ,devProvision);

                isReady = false;
            }
        }

        /// <summary>
        /// Reply layout is [channel, value index, bypass]. In linked mode the pair goes to all
        /// channels, otherwise a channel of 4 or more is ignored.
        /// </summary>
        public void iRead_noiseGate(List<byte> data, int location)
        {
			if (workMode == 4) {
				byte valueindex = data [location + 1];
				byte bypass = data [location + 2];

				for (int i = 0 ; i < CHANELNUM; i++)
					noiseGateValueIndex [i] = valueindex;
				
				for (int i = 0 ; i < CHANELNUM; i++)
					NoiseGate_bypass [i] = bypass;
			} else {
				int chindex = data [location];
				if (chindex >= CHANELNUM)
					return;
				noiseGateValueIndex [chindex] = data [location + 1];
				NoiseGate_bypass [chindex] = data [location + 2];
			} 
        }

        public void sendCMD_lock()
        {
            if(isReady == true){
                
				// The payload is just the current isLock byte, so set isLock before calling.
				byte[] buffer=new byte[1]{isLock};
				CMDSender.sendCMD_LOCK (buffer, MainWindow.gCilent () ,devProvision);
                
                isReady=false;
            }
        }
        /// <summary>
        /// Reads the lock byte at location.
        /// </summary>
        public void iRead_lock(List<byte> data, int location)
        {
			isLock = data [location++];
        }

		/// <summary>
		/// Sends the caller's bytes as given. The local PIN array changes only when iRead_changePIN
		/// or a recall reply is read.
		/// </summary>
		public void sendCMD_changePIN(byte[] data)
		{
			if (isReady == true)
			{	
				CMDSender.sendCMD_CHANGEPIN (data, MainWindow.gCilent () ,devProvision);

				isReady = false;
			}
		}

		/// <summary>
		/// Reads four PIN bytes starting at location.
		/// </summary>
		public void iRead_changePIN(List<byte> data, int location)
		{
			PIN [0] = data [location++];
			PIN [1] = data [location++];
			PIN [2] = data [location++];
			PIN [3] = data [location++];
		}

        /// <summary>
        /// Same mapping as iRead_DeviceName, but returns an ASCII byte. 46 is '.', and 32, a space,
        /// is returned for codes outside 1–63.
        /// </summary>
        public byte arrayIndexToAscii(byte c)
        {
            byte result;
            if ((1 <= c) && (c <= 10))
                result = (byte)(c + 47);
            else if ((11 <= c) && (c <= 36))
                result = (byte)(c + 54);
            else if ((37 <= c) && (c <= 62))
                result = (byte)(c + 60);
            else if (c == 63)
                result = 46; 
            else
                result = 32; 
            return result;
        }

        /// <summary>
        /// Inverse of arrayIndexToAscii: '0' (48) gives 1, 'A' (65) gives 11, 'a' (97) gives 37,
        /// '.' gives 63. Any other character gives 0, which arrayIndexToAscii turns back into a
        /// space.
        /// </summary>
        public byte asciiToArrayIndex(byte c)
        {
            byte result = 0;
            if((47 < c) && (c < 58))
                result = (byte)(c - 47); 
            else  if ((64 < c) && (c < 91))
                result = (byte)(c - 54); 
            else if ((96 < c) && (c < 123))
                result = (byte)(c - 60); 
            else if(c == 46)
                result = 63;
            return result;
        }

        public void sendCMD_getPresetsNameList()
        {
            if (isReady == true)
            {
				CMDSender.sendCMD_GETPRESETSNAMELIST (MainWindow.gCilent () ,devProvision);

				isReady = false;
            }
        }

        /// <summary>
        /// Needs 256 bytes from location: 16 names of 16 codes each. It keeps the raw codes in
        /// presetsName_byte and the decoded text in presetsName_string.
        /// </summary>
        public void iRead_getPresetsNameList(List<byte> data, int location)
        {
            StringBuilder stringBuilder = new StringBuilder();

            for (int i = 0; i < 16; i++)
            {
                stringBuilder.Clear();
                for (int j = 0; j < 16; j++)
                {
                    byte c = data[location + j + i * 16];
                    presetsName_byte[j + i * 16] = c;
                    stringBuilder.Append((char)arrayIndexToAscii(c));
                }
                presetsName_string[i] = stringBuilder.ToString();
            }
        }

        /// <summary>
        /// Payload is [index, 16 name codes]. It also updates the presetsName_byte cache. index
        /// must be 0–15 and presetsName_string[index] must be set.
        /// </summary>
        public void sendCMD_setPresetsName(int index)
        {
            if (isReady == true)
            {
				byte[] datas = new byte[17];
				datas [0] = (byte)index;
				char[] chars = presetsName_string [index].ToCharArray ();

				for (int i = 0; i < 16; i++) {

					if (chars.Length > i) {						
						// Each character is cast to a byte before encoding, and the same code is
						// written into the local byte cache at index*16+i.
						datas [i + 1] = (byte)asciiToArrayIndex ((byte)chars [i]);
						Debug.Write ("******************PresetName[" + index + "] = " + chars [i].ToString ());
						presetsName_byte [i + index * 16] = datas [i + 1];
					} else {						
						// Names shorter than 16 characters are padded with 0, which decodes to a
						// space.
						datas [i + 1] = 0;
						presetsName_byte [i + index * 16] = 0;
					}
				}

				CMDSender.sendCMD_SETPRESETSNAME (datas, MainWindow.gCilent () ,devProvision);

                isReady = false;
            }
        }

        /// <summary>
        /// Payload is the preset index. The answer is parsed by iRead_getSinglePresets.
        /// </summary>
        public void sendCMD_getSinglePresets(byte index)
        {
            if (isReady == true)
            {
				byte[] datas = new byte[1];
				datas [0] = (byte)index;

				CMDSender.sendCMD_GETSINGLEPRESETS (datas, MainWindow.gCilent () ,devProvision);

                isReady = false;
            }
        }

        /// <summary>
        /// Builds a 310-byte buffer: index first, then presetData from offset 1. presetData longer
        /// than 309 bytes would throw, and a shorter one leaves trailing zeros.
        /// </summary>
        public void sendCMD_sendSinglePresets(byte index,byte[] presetData)
        {
            if (isReady == true)
            {
				byte[] datas = new byte[310];
				datas [0] = index;
                for (int i = 0; i < presetData.Length; i++)
                {
					datas [i + 1] = presetData [i];
                }
				CMDSender.sendCMD_SENDSINGLEPRESETS (datas, MainWindow.gCilent () ,devProvision);

                isReady = false;
            }
        }

        /// <summary>
        /// Not gated on isReady. The caller's bytes are sent unchanged.
        /// </summary>
        public void sendCMD_sendAllPresets(byte[] datas)
        {
            CMDSender.sendCMD_SENDALLPRESETS(datas, MainWindow.gCilent (), devProvision);
        }

        /// <summary>
        /// Sends the request. Replies arrive one preset at a time through iRead_getAllPresets.
        /// </summary>
        public void sendCMD_getAllPresets()
        {
            if (isReady == true)
            {
                CMDSender.sendCMD_GETALLPRESETS(MainWindow.gCilent (), devProvision);

                isReady = false;
            }
        }

        /// <summary>
        /// Payload is the preset index to delete.
        /// </summary>
        public void sendCMD_deleteSinglePresets(byte index)
        {
            if (isReady == true)
            {
				byte[] datas = new byte[1];
				datas [0] = index;

				CMDSender.sendCMD_DELETESINGLEPRESET (datas, MainWindow.gCilent () ,devProvision);

                isReady = false;
            }
        }

        /// <summary>
        /// Payload is the preset index to load on the device.
        /// </summary>
        public void sendCMD_loadPresets(byte index)
        {
            if (isReady == true)
            {
				byte[] datas = new byte[1];
				datas[0] = index;

				CMDSender.sendCMD_LOADPRESETS (datas, MainWindow.gCilent () ,devProvision);

                isReady = false;
            }
        }

        /// <summary>
        /// Copies 309 bytes starting at fixed offset 12 of the package, so the package must hold at
        /// least 321 bytes.
        /// </summary>
        public void iRead_getSinglePresets(List<byte> package, int dataLocation)
        {
            for (int i = 0; i < 309; i++)
            {
                receiveSinglePresets[i] = package[i + 12];
            }
        }

        public void sendCMD_scanD500(RouterInfo ri)
        {
            if (isReady == true)
            {
                byte[] datas = new byte[5];

                // Network routes send 1 and the four dotted address parts. Serial routes send 0,
                // three zeros and the number after "COM": "COM12" gives 12.
                datas[0] = ri.RouterStyle == Device_AccesType.Serial_Port ? (byte)0 : (byte)1;

                if (datas[0] == 1)
                {
                    string[] ipAddr = ri.RouterAddr.Split('.');
                    for (int i = 1; i < 5; i++)
                    {
                        // int.Parse throws on a non-numeric part, and fewer than four dotted parts
                        // throws when indexing. A part above 255 keeps only its low eight bits
                        // after the byte cast.
                        datas[i] = (byte)int.Parse(ipAddr[i - 1]);
                    }
                }
                else
                {
                    datas[1] = 0;
                    datas[2] = 0;
                    datas[3] = 0;
					// Substring(3) drops the first three characters, so the name must be at least
					// that long and followed by digits.
					datas [4] = (byte)int.Parse (ri.RouterAddr.Substring (3));
                }
                
				CMDSender.sendCMD_SCAND500 (datas, MainWindow.gCilent () ,devProvision);

                isReady = false;
            }
        }

		/// <summary>
		/// Builds the same five-byte payload as sendCMD_scanD500, but sends it through the given
		/// client instead of MainWindow.gCilent().
		/// </summary>
		public void sendCMD_scanD500_NET(RouterInfo ri,MyNetClient nc)
		{
			if (isReady == true)
			{
				byte[] datas = new byte[5];

				datas[0] = ri.RouterStyle == Device_AccesType.Serial_Port ? (byte)0 : (byte)1;

				if (datas[0] == 1)
				{
					string[] ipAddr = ri.RouterAddr.Split('.');
					for (int i = 1; i < 5; i++)
					{
						datas[i] = (byte)int.Parse(ipAddr[i - 1]);
					}
				}
				else
				{
					datas[1] = 0;
					datas[2] = 0;
					datas[3] = 0;
					datas [4] = (byte)int.Parse (ri.RouterAddr.Substring (3));
				}

				CMDSender.sendCMD_SCAND500 (datas, nc,devProvision);

				isReady = false;
			}
		}

        /// <summary>
        /// The byte at dataLocation is the preset number and also the first of the 309 bytes
        /// stored. Preset 2 goes to offsets 618–926. Numbers above 15 are ignored.
        /// </summary>
        public void iRead_getAllPresets(List<byte> package,int dataLocation)
        {
            if (package[dataLocation] <= 15)
            {
                int baselocation = package[dataLocation] * 309;
                for (int i = 0; i < 309; i++)
                {
                    receiveAllPresets[baselocation + i] = package[dataLocation + i];
                }
            }
            // Preset 15 is treated as the last one. isReadEnd is never reset here, so the caller
            // must clear it before the next full read.
            if (package[dataLocation] == 15)
            {
                isReadEnd = true;
            }
        }
		#endregion
    }
}
