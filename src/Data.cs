/*
 * Holds the single shared in-memory copy of a four-channel device's settings and converts it to
 * and from the byte packets exchanged with the device. The settings are input selection, gain,
 * mute, delay, invert, ten EQ bands, limiter, noise gate, preset names, PIN, lock and work mode.
 * The iRead_* methods parse incoming packets into the arrays and CHEdit objects. The sendCMD_*
 * methods read the same state, pack it into byte arrays and pass them to CMDSender with
 * MainWindow.gCilent() and devProvision. An 80 ms DispatcherTimer sets isReady and each gated
 * sender clears it, so at most one gated command goes out per tick and calls in between are
 * dropped. When workMode is 4 (link mode), single-channel updates apply to all four channels, and
 * copyParameter/pasteParameter and getPackageOfPreset/iRead_Preset rely on fixed field orders that
 * must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Lib.Controls;
using CommLibrary;
using System.Timers;
using Library_For_All.Communication_Class;

namespace D500point4
{
    /// <summary>
    /// Singleton reached through getInstance. The private constructor allocates the per-channel
    /// state and starts both timers, so every caller works on the same arrays and flags.
    /// </summary>
    public class Data
    {



        /// <summary>
        /// One input-selection byte per channel. It has no initializer and is allocated in the
        /// constructor; it is the first field of every preset package and of the copy/paste record.
        /// </summary>
        public byte[] inputChannel;
        private const int CHANELNUM = 4;
        private const int EQNUM = 10;
        /// <summary>
        /// Used both as the scanIDtimer period in milliseconds and as the length of the gain table,
        /// so changing it changes the send throttle rate as well as the table size.
        /// </summary>
        private const int Intervals =80;

        /// <summary>
        /// Static, so it is created on the first access to the class. A DispatcherTimer raises Tick
        /// on the dispatcher of the thread that created it, so that thread must run a dispatcher
        /// loop or isReady is never set.
        /// </summary>
        private static DispatcherTimer scanIDtimer = new DispatcherTimer();
        /// <summary>
        /// volatile so the unlocked read in getInstance sees a fully constructed instance.
        /// </summary>
        private static volatile Data data;
        /// <summary>
        /// Its Elapsed handler runs on thread-pool threads and only sets isLinkReady, which paces
        /// limiter sends in link mode.
        /// </summary>
        private System.Timers.Timer LinkTimer;
        /// <summary>
        /// Clipboard buffer. copyParameter replaces it with a new 70-byte snapshot of one channel,
        /// and pasteParameter reads it back field by field in the same order.
        /// </summary>
        public byte[] copydata = new byte[70];

        /// <summary>
        /// Last byte of a preset package: written by iRead_Preset and emitted by
        /// getPackageOfPreset.
        /// </summary>
        public byte currentFactoryPresetIndex = 0;

        public string CDeviceIP { get; set; }
        public string DeviceName = "";
        public byte[] DeviceSerialNo = new byte[5];

        /// <summary>
        /// Passed unchanged to every CMDSender call made by this class.
        /// </summary>
        public DeviceProvision devProvision = new DeviceProvision();
        /// <summary>
        /// Band index written by the latest iRead_eq or iRead_hlp call. It is a shared field, not a
        /// local, so it keeps that last value afterwards.
        /// </summary>
        public int eq_index = 0;
        /// <summary>
        /// Eight display names, all starting with the same text.
        /// </summary>
        public string[] FactoryPresetNames = {"FACTORY DEFAULT", "FACTORY DEFAULT","FACTORY DEFAULT", "FACTORY DEFAULT","FACTORY DEFAULT", "FACTORY DEFAULT","FACTORY DEFAULT", "FACTORY DEFAULT"};

        /// <summary>
        /// Holds Intervals entries filled by the piecewise loop in the constructor.
        /// </summary>
        public double[] gain = new double[Intervals];

        public byte gainIndex = 0;
        public byte[] invert = new byte[CHANELNUM];

        /// <summary>
        /// Lock state, 1 at start. Set by iRead_lock and iRead_Preset, sent by sendCMD_lock and
        /// carried in preset packages.
        /// </summary>
        public byte isLock = 1;
        /// <summary>
        /// Becomes true when iRead_getAllPresets stores preset 15.
        /// </summary>
        public bool isReadEnd = false;
        /// <summary>
        /// Send throttle flag. It is set on every scanIDtimer tick and cleared by every gated
        /// sendCMD_* call and by pasteParameter.
        /// </summary>
        public bool isReady = false;

        /// <summary>
        /// One CHEdit per channel, each built with EQNUM bands. Bands 0 to 7 go through iRead_eq
        /// and sendCMD_eq; bands 8 and 9 go through the hlp methods, which use a different filter
        /// encoding.
        /// </summary>
        public CHEdit[] m_ChanelEdit = new CHEdit[CHANELNUM];
        /// <summary>
        /// A 20-byte buffer per channel, allocated in the constructor.
        /// </summary>
        public byte[][] m_chanelName = new byte[CHANELNUM][];

        /// <summary>
        /// One buffer of Final.Len_PresetName bytes per preset, filled through setPresetName.
        /// </summary>
        public byte[][] m_presetName = new byte[Final.Max_Presets][];
        /// <summary>
        /// Filled by iRead_meter together with COMP_Status.
        /// </summary>
        public byte[] meters = new byte[CHANELNUM];
        public byte[] COMP_Status = new byte[CHANELNUM];
        public byte[] NoiseGate_bypass = new byte[CHANELNUM];
        /// <summary>
        /// Per-channel noise gate setting and bypass, kept in two parallel arrays that are written
        /// and sent together.
        /// </summary>
        public byte[] noiseGateValueIndex = new byte[CHANELNUM];
        /// <summary>
        /// Four PIN bytes, set by iRead_changePIN or by iRead_Preset when isLoad is false.
        /// </summary>
        public byte[] PIN = new byte[CHANELNUM];
        /// <summary>
        /// getPackageOfPreset sizes its buffer as presetLength - 18, which is 289 bytes.
        /// </summary>
        public int presetLength = 307;
        /// <summary>
        /// 16 names of 16 bytes each in the device character code; name i occupies bytes i*16 to
        /// i*16+15.
        /// </summary>
        public byte[] presetsName_byte = new byte[256];
        /// <summary>
        /// Decoded text of the 16 names, with the same index as the blocks in presetsName_byte.
        /// </summary>
        public string[] presetsName_string = new string[16];

        /// <summary>
        /// Assembly buffer for iRead_getAllPresets; preset n is stored at n *
        /// Final.LEN_SINGLEPRESETS.
        /// </summary>
        public byte[] receiveAllPresets = new byte[4944];
        /// <summary>
        /// Filled by iRead_getSinglePresets.
        /// </summary>
        public byte[] receiveSinglePresets = new byte[Final.LEN_SINGLEPRESETS];
        public byte temperature = 20;
        /// <summary>
        /// 4 means link mode, in which incoming single-channel updates are written to every
        /// channel. It also decides which timer gate sendCMD_limiter checks.
        /// </summary>
        public byte workMode = 0;
        /// <summary>
        /// Set every 240 ms by LinkTimer and cleared after a limiter packet is sent in link mode.
        /// </summary>
        private bool isLinkReady = false;
        /// <summary>
        /// Records that link mode was active, so iRead_workmode can react once when the device
        /// leaves it.
        /// </summary>
        private bool wasLinkMode = false;
        /// <summary>
        /// Runs once, from getInstance. Order matters: the CHEdit objects must exist before
        /// resetData runs, because resetData flattens their EQ bands and sets limiter times.
        /// </summary>
        private Data()
        {
            scanIDtimer.Tick += scanIDtimer_Tick;
            // Period of Intervals milliseconds, i.e. 80 ms between isReady refreshes.
            scanIDtimer.Interval = new TimeSpan(0, 0, 0, 0, Intervals);
            scanIDtimer.Start();
            //-----------LinkTimer-----------------
            LinkTimer = new System.Timers.Timer(200 + 40);
            LinkTimer.Enabled = true;
            LinkTimer.Elapsed += LinkTimer_Tick;
            LinkTimer.AutoReset = true;
            //-------------------------------------
            if (devProvision== null)
            {
                devProvision = new DeviceProvision();
            }
                
            // The field has no initializer, so this allocates it.
            if (this.inputChannel == null)
                inputChannel = new byte[CHANELNUM];
            for (int n = 0; n < CHANELNUM; n++)
            {
                m_chanelName[n] = new byte[20];
                m_ChanelEdit[n] = new CHEdit(EQNUM);
                invert[n] = 0;
                meters[n] = 0;
                inputChannel[n] = 0;
                // Every channel starts at gain index 59.
                m_ChanelEdit[n].chGain = 59;
            }
            // Each preset gets its own name buffer; initAllPresetName, called through resetData,
            // fills them afterwards.
            for (int i = 0; i < Final.Max_Presets; i++)
            {
                m_presetName[i] = new byte[Final.Len_PresetName];
            }
            workMode = 0;
            // Builds a piecewise table. Index 0 holds 0. Indices 1 to 9 step by 5 from -70 to -30,
            // indices 10 to 19 step by 1 from -29 to -20, and indices 20 to 79 step by 0.5 from
            // -19.5 to 10. Example: i = 25 gives 25*0.5 - 29.5 = -17.
            for (int i = 0; i < Intervals; i++)
            {
                if (i == 0)
                {
                    gain[i] = 0;
                }
                else if (i < 10)
                {
                    gain[i] = i*5 - 75;
                }
                else if (i < 20)
                {
                    gain[i] = i - 39;
                }
                else if (i < Intervals)
                {
                    gain[i] = i*0.5 - 29.5;
                }
            }
            // Runs after every CHEdit exists; it sets flat EQ, limiter times and empty preset
            // names.
            resetData();
        }



        /// <summary>
        /// Runs on a thread-pool thread every 240 ms while LinkTimer is enabled.
        /// </summary>
        private void LinkTimer_Tick(object sender, EventArgs e)
        {
            isLinkReady = true;
        }

        /// <summary>
        /// Double-checked locking. The unlocked test skips the lock once the instance exists. The
        /// second test inside the lock stops two threads that both saw null from each building an
        /// instance and subscribing the static timer twice.
        /// </summary>
        public static Data getInstance()
        {
            if (data == null)
            {
                lock (typeof (Data))
                {
                    if (data == null)
                        data = new Data();
                }
            }
            return data;
        }

        /// <summary>
        /// Reopens the send slot; the next gated sendCMD_* call will go out.
        /// </summary>
        private void scanIDtimer_Tick(object sender, EventArgs e)
        {
            isReady = true;
        }
        /// <summary>
        /// D500.4的编码表转换为ASCII
        /// </summary>
        public byte arrayIndexToAscii(byte c)
        {
            // Codes 1 to 10 become '0' to '9', 11 to 36 become 'A' to 'Z', 37 to 62 become 'a' to
            // 'z', and 63 becomes '.'. Everything else, including 0, becomes a space. Example: 11
            // + 54 = 65, which is 'A'.
            byte o = 32;
            if (1 <= c && c <= 10) o = (byte) (c + 47);
            else if (11 <= c && c <= 36) o = (byte) (c + 54);
            else if (37 <= c && c <= 62) o = (byte) (c + 60);
            else if (63 == c) o = 46;
            else o = 32;
            return o;
        }
        /// <summary>
        /// ASCII转换为D500.4的编码表
        /// </summary>
        public byte asciiToArrayIndex(byte c)
        {
            // Inverse of arrayIndexToAscii. Any byte outside digits, letters and '.' maps to 0,
            // which decodes back as a space. Example: 'a' (97) - 60 = 37.
            byte o=0;
            if (47 < c && c < 58) //数字0到9
                o = (byte) (c - 47);
            else if (64 < c && c < 91) //大于@字符,低于'Z'
                o = (byte) (c - 54);
            else if (96 < c && c < 123) //大于'a',低于'z'
                o = (byte) (c - 60);
            else if (46 == c) //'.'
                o = 63;
            return o;
        }
        /// <summary>
        /// Snapshots one channel into a 70-byte record in this order: input, gain, mute, delay high
        /// and low, invert, bands 0 to 7 at six bytes each, EQ-wide bypass, band 9 then band 8 at
        /// four bytes each, five limiter bytes and two noise-gate bytes. Filter indices are stored
        /// raw, without the +1 and +3 offsets used in device packets.
        /// </summary>
        public void copyParameter(byte ch)//复制输入通道
        {
            byte[] copyPackage = new byte[70];
            int temp = 0;
            copyPackage[temp++] = inputChannel[ch];
            copyPackage[temp++] = m_ChanelEdit[ch].chGain;
            copyPackage[temp++] = m_ChanelEdit[ch].chMute;
            // Delay is split into value/100 and value%100, so 1234 becomes 12 and 34;
            // pasteParameter rebuilds it as 12*100 + 34.
            copyPackage[temp++] = (byte) (m_ChanelEdit[ch].delayTime/100);
            copyPackage[temp++] = (byte) (m_ChanelEdit[ch].delayTime%100);
            copyPackage[temp++] = invert[ch];
            for (int eqIndex = 0; eqIndex < 8; eqIndex++)
            {
                copyPackage[temp++] = m_ChanelEdit[ch].m_eqEdit[eqIndex].eq_Filterindex;
                copyPackage[temp++] = (byte) (m_ChanelEdit[ch].m_eqEdit[eqIndex].eq_freqindex/100);
                copyPackage[temp++] = (byte) (m_ChanelEdit[ch].m_eqEdit[eqIndex].eq_freqindex%100);
                copyPackage[temp++] = m_ChanelEdit[ch].m_eqEdit[eqIndex].eq_qfactorindex;
                copyPackage[temp++] = (byte) (m_ChanelEdit[ch].m_eqEdit[eqIndex].eq_gainindex);
                copyPackage[temp++] = m_ChanelEdit[ch].m_eqEdit[eqIndex].eq_byPass;
            }
            copyPackage[temp++] = m_ChanelEdit[ch].eqAll_bypas; //eq总bypass
            copyPackage[temp++] = m_ChanelEdit[ch].m_eqEdit[9].eq_Filterindex;
            copyPackage[temp++] = (byte) (m_ChanelEdit[ch].m_eqEdit[9].eq_freqindex/100);
            copyPackage[temp++] = (byte) (m_ChanelEdit[ch].m_eqEdit[9].eq_freqindex%100);
            copyPackage[temp++] = m_ChanelEdit[ch].m_eqEdit[9].eq_byPass;
            copyPackage[temp++] = m_ChanelEdit[ch].m_eqEdit[8].eq_Filterindex;
            copyPackage[temp++] = (byte) (m_ChanelEdit[ch].m_eqEdit[8].eq_freqindex/100);
            copyPackage[temp++] = (byte) (m_ChanelEdit[ch].m_eqEdit[8].eq_freqindex%100);
            copyPackage[temp++] = m_ChanelEdit[ch].m_eqEdit[8].eq_byPass;
            copyPackage[temp++] = m_ChanelEdit[ch].dynLimitData.limit_threshold;
            copyPackage[temp++] = m_ChanelEdit[ch].dynLimitData.limit_ratio;
            copyPackage[temp++] = (byte) m_ChanelEdit[ch].dynLimitData.limit_attack;
            copyPackage[temp++] = (byte) m_ChanelEdit[ch].dynLimitData.limit_release;
            copyPackage[temp++] = m_ChanelEdit[ch].dynLimitData.limit_bypas;
            copyPackage[temp++] = noiseGateValueIndex[ch];
            copyPackage[temp++] = NoiseGate_bypass[ch];
            // Replaces the reference rather than writing into the previous buffer.
            copydata = copyPackage;
        }

        /// <summary>
        /// Serialises all four channels, writing each field for every channel before moving to the
        /// next field. The order is exactly the one iRead_Preset reads, so a package built here
        /// parses back into the same state.
        /// </summary>
        public byte[] getPackageOfPreset()
        {
            // presetLength - 18 = 289 bytes. The writes below total 288, so the final byte stays
            // zero.
            byte[] bytePackage = new byte[presetLength - 18];
            int temp = 0;
            for (int i = 0; i < CHANELNUM; i++)
            {
                bytePackage[temp++] = inputChannel[i];
            }
            for (int i = 0; i < CHANELNUM; i++)
            {
                bytePackage[temp++] = m_ChanelEdit[i].chGain;
            }

            for (int i = 0; i < CHANELNUM; i++)
            {
                bytePackage[temp++] = m_ChanelEdit[i].chMute;
            }

            for (int i = 0; i < CHANELNUM; i++)
            {
                bytePackage[temp++] = (byte) (m_ChanelEdit[i].delayTime/100);
                bytePackage[temp++] = (byte) (m_ChanelEdit[i].delayTime%100);
            }

            for (int i = 0; i < CHANELNUM; i++)
            {
                bytePackage[temp++] = invert[i];
            }
            for (int i = 0; i < CHANELNUM; i++)
            {
                for (int n = 0; n < 8; n++)
                {
                    // Stored filter index plus one; iRead_Preset subtracts one again.
                    bytePackage[temp++] = (byte) (m_ChanelEdit[i].m_eqEdit[n].eq_Filterindex + 1);
                    bytePackage[temp++] = (byte) (m_ChanelEdit[i].m_eqEdit[n].eq_freqindex/100);
                    bytePackage[temp++] = (byte) (m_ChanelEdit[i].m_eqEdit[n].eq_freqindex%100);
                    bytePackage[temp++] = m_ChanelEdit[i].m_eqEdit[n].eq_qfactorindex;
                    bytePackage[temp++] = (byte) m_ChanelEdit[i].m_eqEdit[n].eq_gainindex;
                    bytePackage[temp++] = m_ChanelEdit[i].m_eqEdit[n].eq_byPass;
                }
            }
            for (int i = 0; i < CHANELNUM; i++)
            {
                bytePackage[temp++] = m_ChanelEdit[i].eqAll_bypas;
            }

            for (int i = 0; i < CHANELNUM; i++)
            {
                // For bands 9 and 8, filter index 0 stays 0 and any other index gets 3 added, the
                // same encoding sendCMD_hlp uses. Band 9 comes before band 8.
                bytePackage[temp++] = m_ChanelEdit[i].m_eqEdit[9].eq_Filterindex==0?(byte)0: (byte)(m_ChanelEdit[i].m_eqEdit[9].eq_Filterindex+3);
                bytePackage[temp++] = (byte) (m_ChanelEdit[i].m_eqEdit[9].eq_freqindex/100);
                bytePackage[temp++] = (byte) (m_ChanelEdit[i].m_eqEdit[9].eq_freqindex%100);
                bytePackage[temp++] = m_ChanelEdit[i].m_eqEdit[9].eq_byPass;
                bytePackage[temp++] = m_ChanelEdit[i].m_eqEdit[8].eq_Filterindex == 0 ? (byte)0 : (byte)(m_ChanelEdit[i].m_eqEdit[8].eq_Filterindex + 3);
                bytePackage[temp++] = (byte) (m_ChanelEdit[i].m_eqEdit[8].eq_freqindex/100);
                bytePackage[temp++] = (byte) (m_ChanelEdit[i].m_eqEdit[8].eq_freqindex%100);
                bytePackage[temp++] = m_ChanelEdit[i].m_eqEdit[8].eq_byPass;
            }
            for (int i = 0; i < CHANELNUM; i++)
            {
                bytePackage[temp++] = m_ChanelEdit[i].dynLimitData.limit_threshold;
                bytePackage[temp++] = m_ChanelEdit[i].dynLimitData.limit_ratio;
                bytePackage[temp++] = (byte) m_ChanelEdit[i].dynLimitData.limit_attack;
                bytePackage[temp++] = (byte) m_ChanelEdit[i].dynLimitData.limit_release;
                bytePackage[temp++] = m_ChanelEdit[i].dynLimitData.limit_bypas;
            }
            // Device-wide fields follow the per-channel blocks: work mode, temperature, lock, then
            // the four PIN bytes.
            bytePackage[temp++] = workMode;
            bytePackage[temp++] = temperature;
            bytePackage[temp++] = isLock;
            // The PIN is always written here; iRead_Preset skips these four bytes when isLoad is
            // true.
            for (int i = 0; i < 4; i++)
                bytePackage[temp++] = PIN[i];
            for (int i = 0; i < CHANELNUM; i++)
            {
                bytePackage[temp++] = noiseGateValueIndex[i];
            }
            for (int i = 0; i < CHANELNUM; i++)
                bytePackage[temp++] = NoiseGate_bypass[i];
            // Final byte, read last by iRead_Preset.
            bytePackage[temp++] = currentFactoryPresetIndex;
            return bytePackage;
        }

        public void iRead_ack(List<byte> data)
        {
            int temp = data[11]*100 + data[12];
        }

        /// <summary>
        /// Copies four PIN bytes starting at location, so data needs at least location + 4 entries.
        /// </summary>
        public void iRead_changePIN(List<byte> data, int location)
        {
            PIN[0] = data[location];
            PIN[1] = data[location + 1];
            PIN[2] = data[location + 2];
            PIN[3] = data[location + 3];
        }

        /// <summary>
        /// Decodes 16 bytes with the same mapping as arrayIndexToAscii, one character per byte.
        /// DeviceName is reset first, so the result is always exactly 16 characters, with unknown
        /// codes turned into spaces.
        /// </summary>
        public void iRead_DeviceName(List<byte> data, int location)
        {
            DeviceName = "";
            for (int i = 0; i < 16; i++)
            {
                byte temp = data[location + i];
                if (1 <= temp && temp <= 10)
                    DeviceName += ((char) (temp + 47)).ToString();
                else if (11 <= temp && temp <= 36)
                    DeviceName += ((char) (temp + 54)).ToString();
                else if (37 <= temp && temp <= 62)
                    DeviceName += ((char) (temp + 60)).ToString();
                else if (63 == temp)
                    DeviceName += ".";
                else DeviceName += " ";

                System.Diagnostics.Debug.WriteLine("+++++" + DeviceName + "+++++");
            }
        }







        /// <summary>
        /// Applies one EQ band record: channel, band, filter code, frequency high and low, Q, gain
        /// and bypass. A band number at or above EQNUM is rejected before anything is written. In
        /// link mode the channel byte is skipped and the same values go to all four channels.
        /// </summary>
        public void iRead_eq(List<byte> data, int location)
        {
            if (data[location + 1] >= EQNUM)
                return;

            if (workMode == 4) //--------------link mode----------
            {
                for (int i = 0; i < CHANELNUM; i++)
                {
                    eq_index = data[location + 1];
                    // Filter code minus one, undoing the +1 added by sendCMD_eq and
                    // getPackageOfPreset.
                    m_ChanelEdit[i].m_eqEdit[eq_index].eq_Filterindex = (byte) (data[location + 2]-1);
                    // Frequency index rebuilt as high*100 + low; for example 3 and 15 give 315.
                    m_ChanelEdit[i].m_eqEdit[eq_index].eq_freqindex = data[location + 3]*100 + data[location + 4];
                    m_ChanelEdit[i].m_eqEdit[eq_index].eq_qfactorindex = data[location + 5];
                    m_ChanelEdit[i].m_eqEdit[eq_index].eq_gainindex = data[location + 6];
                    m_ChanelEdit[i].m_eqEdit[eq_index].eq_byPass = data[location + 7];

                }
            }
            else
            {
                // This path moves location forward with post-increments. Channel numbers of 4 or
                // more are dropped.
                int chIndex = data[location++];
                if (chIndex >= CHANELNUM)
                    return;
                eq_index = data[location++];
                m_ChanelEdit[chIndex].m_eqEdit[eq_index].eq_Filterindex = (byte) (data[location++]-1);
                // C# evaluates operands left to right, so the first post-increment reads the high
                // byte and the second reads the low byte.
                m_ChanelEdit[chIndex].m_eqEdit[eq_index].eq_freqindex = data[location++]*100 + data[location++];
                m_ChanelEdit[chIndex].m_eqEdit[eq_index].eq_qfactorindex = data[location++];
                m_ChanelEdit[chIndex].m_eqEdit[eq_index].eq_gainindex = data[location++];
                m_ChanelEdit[chIndex].m_eqEdit[eq_index].eq_byPass = data[location];
            }
        }

        /// <summary>
        /// Sets the EQ-wide bypass from the byte after the channel number; in link mode every
        /// channel gets it.
        /// </summary>
        public void iRead_eqBypass(List<byte> data, int location)
        {
            if (workMode == 4) //--------------link mode----------
            {
                for (int i = 0; i < CHANELNUM; i++)
                {
                    m_ChanelEdit[i].eqAll_bypas = data[location + 1];
                }
            }
            else
            {
                int chIndex = data[location];
                if (chIndex >= CHANELNUM)
                    return;
                m_ChanelEdit[chIndex].eqAll_bypas = data[location + 1];
            }
        }

        /// <summary>
        /// The byte at dataLocation is the preset number. Presets 0 to 15 are copied into
        /// receiveAllPresets at number * Final.LEN_SINGLEPRESETS, including that number byte.
        /// Preset 15 counts as the last one and sets isReadEnd after it is stored.
        /// </summary>
        public void iRead_getAllPresets(List<byte> package, int dataLocation)
        {
            if (package[dataLocation] <= 15)
            {
                int addr = package[dataLocation]*Final.LEN_SINGLEPRESETS;
                for (int i = 0; i < Final.LEN_SINGLEPRESETS; i++)
                {
                    receiveAllPresets[addr + i] = package[dataLocation + i];
                }
            }
            if (package[dataLocation] == 15)
            {
                isReadEnd = true;
            }
        }

        /// <summary>
        /// Reads 10 bytes as raw character codes, without the arrayIndexToAscii mapping that
        /// iRead_DeviceName applies.
        /// </summary>
        public void iRead_getDVName(List<byte> data, int location)
        {
            DeviceName = "";
            for (int i = 0; i < 10; i++)
            {
                DeviceName += ((char) data[location + i]).ToString();
            }
        }

        /// <summary>
        /// Reads 16 names of 16 bytes each, 256 bytes from location. The raw codes go to
        /// presetsName_byte and the decoded text to presetsName_string.
        /// </summary>
        public void iRead_getPresetsNameList(List<byte> data, int location)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < 16; i++)
            {
                // One builder is reused; Clear starts each name empty.
                sb.Clear();
                for (int j = 0; j < 16; j++)
                {
                    byte byTemp = data[location + j + i*16];
                    presetsName_byte[j + i*16] = byTemp;
                    sb.Append((char) arrayIndexToAscii(byTemp));
                }
                presetsName_string[i] = sb.ToString();
            }
        }

        /// <summary>
        /// Copies Final.LEN_SINGLEPRESETS bytes starting at package index 12 into
        /// receiveSinglePresets.
        /// </summary>
        public void iRead_getSinglePresets(List<byte> package, int dataLocation)
        {
            for (int i = 0; i < Final.LEN_SINGLEPRESETS; i++)
            {
                receiveSinglePresets[i] = package[i + 12];
            }
        }

        /// <summary>
        /// Handles records for bands 8 and 9: channel, selector, filter code, frequency high and
        /// low, bypass. A selector of 1 picks band 8 and any other value picks band 9, matching
        /// sendCMD_hlp, which sends 1 for band 8 and 0 otherwise. A filter code of 0 stays 0; any
        /// other code has 3 subtracted.
        /// </summary>
        public void iRead_hlp(List<byte> data, int location)
        {
            if (workMode == 4) //--------------link mode----------
            {
                for (int i = 0; i < CHANELNUM; i++)
                {
                    eq_index = data[location + 1] == 1 ? 8 : 9;
                    m_ChanelEdit[i].m_eqEdit[eq_index].eq_Filterindex = (byte) (data[location + 2] == 0 ? 0 : data[location + 2] - 3);
                    m_ChanelEdit[i].m_eqEdit[eq_index].eq_freqindex = data[location + 3]*100 + data[location + 4];
                    m_ChanelEdit[i].m_eqEdit[eq_index].eq_byPass = data[location + 5];
                }
            }
            else
            {
                int chIndex = data[location];
                if (chIndex >= CHANELNUM)
                    return;
                eq_index = data[location + 1] == 1 ? 8 : 9;

                m_ChanelEdit[chIndex].m_eqEdit[eq_index].eq_Filterindex = (byte) (data[location + 2] == 0 ? 0 : data[location + 2] - 3);
                m_ChanelEdit[chIndex].m_eqEdit[eq_index].eq_freqindex = data[location + 3]*100 + data[location + 4];
                m_ChanelEdit[chIndex].m_eqEdit[eq_index].eq_byPass = data[location + 5];
            }
        }

        /// <summary>
        /// Five limiter bytes follow the channel byte: threshold, ratio, attack, release and
        /// bypass. In link mode the channel byte is ignored and every channel is updated.
        /// </summary>
        public void iRead_limiter(List<byte> data, int location)
        {
            System.Diagnostics.Debug.WriteLine("WorkMode = " + workMode);
            if (workMode == 4) //--------------link mode----------
            {
                for (int i = 0; i < CHANELNUM; i++)
                {
                    m_ChanelEdit[i].dynLimitData.limit_threshold = data[location + 1];
                    m_ChanelEdit[i].dynLimitData.limit_ratio = data[location + 2];
                    m_ChanelEdit[i].dynLimitData.limit_attack = data[location + 3];
                    m_ChanelEdit[i].dynLimitData.limit_release = data[location + 4];
                    m_ChanelEdit[i].dynLimitData.limit_bypas = data[location + 5];
                }
            }
            else
            {
                int chIndex = data[location];
                if (chIndex >= CHANELNUM)
                    return;
                m_ChanelEdit[chIndex].dynLimitData.limit_threshold = data[location + 1];
                m_ChanelEdit[chIndex].dynLimitData.limit_ratio = data[location + 2];
                m_ChanelEdit[chIndex].dynLimitData.limit_attack = data[location + 3];
                m_ChanelEdit[chIndex].dynLimitData.limit_release = data[location + 4];
                m_ChanelEdit[chIndex].dynLimitData.limit_bypas = data[location + 5];
            }
        }

        /// <summary>
        /// Single byte from the device replaces the lock state.
        /// </summary>
        public void iRead_lock(List<byte> data, int location)
        {
            isLock = data[location];
        }

        /// <summary>
        /// Reads nine bytes: four meter values, one byte that is skipped, then four COMP_Status
        /// values.
        /// </summary>
        public void iRead_meter(List<byte> data, int location)
        {
            meters[0] = data[location++];
            meters[1] = data[location++];
            meters[2] = data[location++];
            meters[3] = data[location++];
            // Steps over the byte between the two groups.
            location++;
            COMP_Status[0] = data[location++];
            COMP_Status[1] = data[location++];
            COMP_Status[2] = data[location++];
            COMP_Status[3] = data[location++];
        }

        /// <summary>
        /// Record is channel, gate setting and bypass. In link mode both values are copied to all
        /// four channels; otherwise a channel number of 4 or more is ignored.
        /// </summary>
        public void iRead_noiseGate(List<byte> data, int location)
        {
            if (workMode == 4) //--------------link mode----------
            {
                byte noiseGateIndex = data[location + 1];
                byte noiseGateBypass = data[location + 2];
                for (int i = 0; i < CHANELNUM; i++)
                {
                    noiseGateValueIndex[i] = noiseGateIndex;
                }

                for (int i = 0; i < CHANELNUM; i++)
                    NoiseGate_bypass[i] = noiseGateBypass;
            }
            else
            {
                int chIndex = data[location];

                if (chIndex >= CHANELNUM)
                    return;
                noiseGateValueIndex[chIndex] = data[location + 1];
                NoiseGate_bypass[chIndex] = data[location + 2];
            }
        }

        /// <summary>
        /// Parses a preset in the field order written by getPackageOfPreset. With isLoad false,
        /// parsing starts at index 11 and the stored PIN is taken. With isLoad true, parsing starts
        /// at 0 and the four PIN bytes are stepped over, keeping the current PIN. workMode,
        /// temperature and isLock are overwritten in both cases.
        /// </summary>
        public void iRead_Preset(byte[] data, bool isLoad)
        {
            int temp = 0;
            if (isLoad == false)
            {
                // Index 11 skips the bytes that come before the preset body in this case.
                temp = 11;
            }
            for (int i = 0; i < CHANELNUM; i++)
            {
                this.inputChannel[i] = data[temp++];
            }

            for (int i = 0; i < CHANELNUM; i++)
            {
                m_ChanelEdit[i].chGain = data[temp++];
            }
            for (int i = 0; i < CHANELNUM; i++)
            {
                m_ChanelEdit[i].chMute = data[temp++];
            }
            for (int i = 0; i < CHANELNUM; i++)
            {
                // Left-to-right evaluation reads the high byte, then the low byte.
                m_ChanelEdit[i].delayTime = data[temp++]*100 + data[temp++];
            }

            for (int i = 0; i < CHANELNUM; i++)
            {
                invert[i] = data[temp++];
            }
            for (int i = 0; i < CHANELNUM; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    // The byte is read once and data[temp - 1] refers back to it. 0 stays 0; any
                    // other value has 1 subtracted.
                    m_ChanelEdit[i].m_eqEdit[j].eq_Filterindex = data[temp++]==0?(byte)0:(byte) (data[temp - 1]-1);
                    m_ChanelEdit[i].m_eqEdit[j].eq_freqindex = data[temp++]*100 + data[temp++];
                    m_ChanelEdit[i].m_eqEdit[j].eq_qfactorindex = data[temp++];
                    m_ChanelEdit[i].m_eqEdit[j].eq_gainindex = data[temp++];
                    m_ChanelEdit[i].m_eqEdit[j].eq_byPass = data[temp++];
                }
            }
            for (int i = 0; i < CHANELNUM; i++)
            {
                m_ChanelEdit[i].eqAll_bypas = data[temp++];
            }
            for (int i = 0; i < CHANELNUM; i++)
            {
                // For bands 9 and 8, 0 stays 0 and any other value has 3 subtracted, undoing the
                // +3 written by getPackageOfPreset.
                m_ChanelEdit[i].m_eqEdit[9].eq_Filterindex = data[temp++]==0?(byte)0:(byte)(data[temp - 1]-3);
                m_ChanelEdit[i].m_eqEdit[9].eq_freqindex = data[temp++]*100 + data[temp++];
                m_ChanelEdit[i].m_eqEdit[9].eq_byPass = data[temp++];
                m_ChanelEdit[i].m_eqEdit[8].eq_Filterindex = data[temp++] == 0 ? (byte)0 : (byte)(data[temp - 1] - 3);
                m_ChanelEdit[i].m_eqEdit[8].eq_freqindex = data[temp++]*100 + data[temp++];
                m_ChanelEdit[i].m_eqEdit[8].eq_byPass = data[temp++];
            }
            for (int i = 0; i < CHANELNUM; i++)
            {
                m_ChanelEdit[i].dynLimitData.limit_threshold = data[temp++];
                m_ChanelEdit[i].dynLimitData.limit_ratio = data[temp++];
                m_ChanelEdit[i].dynLimitData.limit_attack = data[temp++];
                m_ChanelEdit[i].dynLimitData.limit_release = data[temp++];
                m_ChanelEdit[i].dynLimitData.limit_bypas = data[temp++];
            }
            // workMode is written directly here; the channel copying done by iRead_workmode does
            // not run on this path.
            this.workMode = data[temp++];
            temperature = data[temp++];
            isLock = data[temp++];
            for (int i = 0; i < 4; i++)
            {
                // temp still advances when the PIN is skipped, so the noise-gate fields stay
                // aligned.
                if (isLoad == false)
                    PIN[i] = data[temp++];
                else temp++;
            }
            for (int i = 0; i < CHANELNUM; i++)
            {
                noiseGateValueIndex[i] = data[temp++];
            }
            for (int i = 0; i < CHANELNUM; i++)
                NoiseGate_bypass[i] = data[temp++];

            currentFactoryPresetIndex = data[temp++];
            System.Diagnostics.Debug.WriteLine("currentFactoryPresetIndex = " + currentFactoryPresetIndex);
        }

        /// <summary>
        /// Always parses with isLoad false, so reading starts at offset 11 and the PIN is replaced.
        /// </summary>
        public void iRead_recall(byte[] data, bool isLoad)
        {
            iRead_Preset(data, false);
        }

        public void iRead_temperature(List<byte> data, int location)
        {
            temperature = data[location];
        }

        /// <summary>
        /// Stores the new mode and keeps channel data and LinkTimer consistent with it.
        /// </summary>
        public void iRead_workmode(List<byte> data, int location)
        {
            workMode = data[location++];
            // Entering link mode turns LinkTimer on and copies channel 0 onto channels 1 to 3. The
            // copy covers gain, mute, delay, invert, all ten bands, EQ bypass, limiter and noise
            // gate, so every channel starts from channel 0's values; inputChannel is not copied.
            if (workMode == 4)
            {
                wasLinkMode = true;
                LinkTimer.Enabled = true;
                for (int i = 1; i < CHANELNUM; i++)
                {
                    m_ChanelEdit[i].chGain = m_ChanelEdit[0].chGain;
                    m_ChanelEdit[i].chMute = m_ChanelEdit[0].chMute;
                    m_ChanelEdit[i].delayTime = m_ChanelEdit[0].delayTime;
                    invert[i] = invert[0];
                    for (int j = 0; j < 8; j++)
                    {
                        m_ChanelEdit[i].m_eqEdit[j].eq_Filterindex = m_ChanelEdit[0].m_eqEdit[j].eq_Filterindex;
                        m_ChanelEdit[i].m_eqEdit[j].eq_freqindex = m_ChanelEdit[0].m_eqEdit[j].eq_freqindex;
                        m_ChanelEdit[i].m_eqEdit[j].eq_qfactorindex = m_ChanelEdit[0].m_eqEdit[j].eq_qfactorindex;
                        m_ChanelEdit[i].m_eqEdit[j].eq_gainindex = m_ChanelEdit[0].m_eqEdit[j].eq_gainindex;
                        m_ChanelEdit[i].m_eqEdit[j].eq_byPass = m_ChanelEdit[0].m_eqEdit[j].eq_byPass;
                    }
                    m_ChanelEdit[i].eqAll_bypas = m_ChanelEdit[0].eqAll_bypas;
                    m_ChanelEdit[i].m_eqEdit[9].eq_Filterindex = m_ChanelEdit[0].m_eqEdit[9].eq_Filterindex;
                    m_ChanelEdit[i].m_eqEdit[9].eq_freqindex = m_ChanelEdit[0].m_eqEdit[9].eq_freqindex;

                    m_ChanelEdit[i].m_eqEdit[9].eq_byPass = m_ChanelEdit[0].m_eqEdit[9].eq_byPass;
                    m_ChanelEdit[i].m_eqEdit[8].eq_Filterindex = m_ChanelEdit[0].m_eqEdit[8].eq_Filterindex;
                    m_ChanelEdit[i].m_eqEdit[8].eq_freqindex = m_ChanelEdit[0].m_eqEdit[8].eq_freqindex;
                    m_ChanelEdit[i].m_eqEdit[8].eq_byPass = m_ChanelEdit[0].m_eqEdit[8].eq_byPass;
                    m_ChanelEdit[i].dynLimitData.limit_threshold = m_ChanelEdit[0].dynLimitData.limit_threshold;
                    m_ChanelEdit[i].dynLimitData.limit_ratio = m_ChanelEdit[0].dynLimitData.limit_ratio;
                    m_ChanelEdit[i].dynLimitData.limit_attack = m_ChanelEdit[0].dynLimitData.limit_attack;
                    m_ChanelEdit[i].dynLimitData.limit_release = m_ChanelEdit[0].dynLimitData.limit_release;
                    m_ChanelEdit[i].dynLimitData.limit_bypas = m_ChanelEdit[0].dynLimitData.limit_bypas;
                    noiseGateValueIndex[i] = noiseGateValueIndex[0];
                    NoiseGate_bypass[i] = NoiseGate_bypass[0];
                }
            }else if (wasLinkMode)
            {
                // On the first non-link mode after link mode, channel 1's bands 0 to 7 are copied
                // onto channel 0. The flag is then cleared, so later non-link mode messages take
                // the else branch.
                wasLinkMode = false;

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
                // Any other non-link mode stops LinkTimer.
                LinkTimer.Enabled = false;
            }
            System.Diagnostics.Debug.WriteLine(" workMode = " + workMode);
        }

        /// <summary>
        /// Converts a stored band into an EQParam by looking up frequency and gain in the
        /// FFTConstaint tables, so the stored indices must lie within those tables. Bands 0 to 7
        /// take Q from QVFactorTable and a filter type of index + 1. Bands 8 and 9 use a fixed Q of
        /// 0.05 and map their filter index through XoverType and getFilterWithType.
        /// </summary>
        public Lib.Controls.EQParam paramOfEQ(int eqindex, int chindex)
        {
            EQParam ep = new EQParam();
            int tempFreq = m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_freqindex;
            int tempGain = m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_gainindex;
            int tempQ = m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_qfactorindex;
            int tempFilter = m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_Filterindex ;
            byte tempByPass = m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_byPass;
            ep.Freq = Lib.Controls.FFTConstaint.FreqTable[tempFreq];
            ep.Gain = Lib.Controls.FFTConstaint.EqGain[tempGain];
            if(eqindex < 8)
            {
                ep.QValue = StrValueTables.QVFactorTable[tempQ];
            }
            else
            {
                ep.QValue = 0.05;
            }

            if (eqindex >= 0 && eqindex < 8)
                ep.TypeFilter = tempFilter + 1;
            else
            {
                Lib.Controls.FFTConstaint.XoverType xoverType = (Lib.Controls.FFTConstaint.XoverType)tempFilter;
                tempFilter = Lib.Controls.FFTConstaint.getFilterWithType(xoverType);
                ep.TypeFilter = tempFilter;
            }
            ep.ByPass = tempByPass;
            return ep;
        }
        /// <summary>
        /// Same conversion as paramOfEQ, except the gain index is fixed at 36, the value
        /// setUser_EQFlat assigns. The band is therefore shown at flat gain whatever gain it has
        /// stored.
        /// </summary>
        public Lib.Controls.EQParam paramOfFlatEQ(int eindex ,int chindex)
        {
            EQParam ep = new EQParam();
            int tempFreq = m_ChanelEdit[chindex].m_eqEdit[eindex].eq_freqindex;
            System.Diagnostics.Debug.WriteLine("*******************");
            System.Diagnostics.Debug.WriteLine("eqindex = " + eindex);
            System.Diagnostics.Debug.WriteLine("freqindex = " + tempFreq);
            System.Diagnostics.Debug.WriteLine("*******************");
            int tempGain = 36; 
            int tempQ = m_ChanelEdit[chindex].m_eqEdit[eindex].eq_qfactorindex;
            int tempFilter = m_ChanelEdit[chindex].m_eqEdit[eindex].eq_Filterindex;
            byte tempByPass = m_ChanelEdit[chindex].m_eqEdit[eindex].eq_byPass;
            ep.Freq = Lib.Controls.FFTConstaint.FreqTable[tempFreq];
            ep.Gain = Lib.Controls.FFTConstaint.EqGain[tempGain];
            if (eindex < 8)
            {
                ep.QValue = StrValueTables.QVFactorTable[tempQ];
            }
            else
            {
                ep.QValue = 0.05;
            }

            if (eindex >= 0 && eindex < 8)
                ep.TypeFilter = tempFilter + 1;
            else
            {
                Lib.Controls.FFTConstaint.XoverType xoverType = (Lib.Controls.FFTConstaint.XoverType)tempFilter;
                tempFilter = Lib.Controls.FFTConstaint.getFilterWithType(xoverType);
                ep.TypeFilter = tempFilter;
            }
            ep.ByPass = tempByPass;
            return ep;
        }
        /// <summary>
        /// Restores a channel from copydata in the order copyParameter wrote it. It changes only
        /// local state and sends nothing. It clears isReady, which uses up the current send slot.
        /// </summary>
        public void pasteParameter(byte ch)//-----paste to other channel-----------
        {
            int temp = 0;
            inputChannel[ch] = copydata[temp++];
            m_ChanelEdit[ch].chGain = copydata[temp++];
            m_ChanelEdit[ch].chMute = copydata[temp++];
            // High byte times 100 plus low byte; 12 and 34 give 1234.
            m_ChanelEdit[ch].delayTime = copydata[temp++]*100 + copydata[temp++];
            invert[ch] = copydata[temp++];
            for (int eqIndex = 0; eqIndex < 8; eqIndex++)
            {
                m_ChanelEdit[ch].m_eqEdit[eqIndex].eq_Filterindex = copydata[temp++];
                m_ChanelEdit[ch].m_eqEdit[eqIndex].eq_freqindex = copydata[temp++]*100 + copydata[temp++];
                m_ChanelEdit[ch].m_eqEdit[eqIndex].eq_qfactorindex = copydata[temp++];
                m_ChanelEdit[ch].m_eqEdit[eqIndex].eq_gainindex = copydata[temp++];
                m_ChanelEdit[ch].m_eqEdit[eqIndex].eq_byPass = copydata[temp++];
            }
            m_ChanelEdit[ch].eqAll_bypas = copydata[temp++];//eq总bypass
            m_ChanelEdit[ch].m_eqEdit[9].eq_Filterindex = copydata[temp++];
            m_ChanelEdit[ch].m_eqEdit[9].eq_freqindex = copydata[temp++]*100 + copydata[temp++];
            m_ChanelEdit[ch].m_eqEdit[9].eq_byPass = copydata[temp++];
            m_ChanelEdit[ch].m_eqEdit[8].eq_Filterindex = copydata[temp++];
            m_ChanelEdit[ch].m_eqEdit[8].eq_freqindex = copydata[temp++]*100 + copydata[temp++];
            m_ChanelEdit[ch].m_eqEdit[8].eq_byPass = copydata[temp++];
            m_ChanelEdit[ch].dynLimitData.limit_threshold = copydata[temp++];
            m_ChanelEdit[ch].dynLimitData.limit_ratio = copydata[temp++];
            m_ChanelEdit[ch].dynLimitData.limit_attack = copydata[temp++];
            m_ChanelEdit[ch].dynLimitData.limit_release = copydata[temp++];
            m_ChanelEdit[ch].dynLimitData.limit_bypas = copydata[temp++];
            noiseGateValueIndex[ch] = copydata[temp++];
            NoiseGate_bypass[ch] = copydata[temp++];
            isReady = false;
        }

        /// <summary>
        /// Flattens every channel's EQ, sets limiter attack to 8 and release to 11, then resets all
        /// preset names.
        /// </summary>
        public void resetData()
        {
            for (int i = 0; i < CHANELNUM; i++)
            {
                setUser_EQFlat(i);
                m_ChanelEdit[i].dynLimitData.limit_attack = 8;
                m_ChanelEdit[i].dynLimitData.limit_release = 11;
            }
            initAllPresetName();
        }

        /// <summary>
        /// Not gated by isReady and does not clear it.
        /// </summary>
        public void sendCMD_ack()
        {
            CMDSender.sendCMD_ACK(MainWindow.gCilent(),devProvision);
        }

        /// <summary>
        /// Like every gated sender below: it does nothing unless isReady is set, then clears it, so
        /// the next gated send waits for the following 80 ms tick. A call made in between is
        /// dropped, not queued.
        /// </summary>
        public void sendCMD_changePIN(byte[] data)
        {
            if (isReady)
            {
                CMDSender.sendCMD_CHANGEPIN(data, MainWindow.gCilent(), devProvision);
                isReady = false;
            }
        }

        public void sendCMD_deleteSinglePresets(byte index)
        {
            if (isReady)
            {
                byte[] data = {index};
                CMDSender.sendCMD_DELETESINGLEPRESET(data, MainWindow.gCilent(), devProvision);
                isReady = false;
            }
        }

        /// <summary>
        /// Bands 8 and 9 are routed to sendCMD_hlp, which uses a different record. Other bands send
        /// an 8-byte record: channel, band, filter index + 1, frequency high and low, Q, gain and
        /// bypass.
        /// </summary>
        public void sendCMD_eq(int chindex, int eqindex)
        {
            if (7 < eqindex && 10 > eqindex)
            {
                sendCMD_hlp(chindex, eqindex);
            }
            else
            {
                if (isReady)
                {
                    byte[] data = new byte[8];
                    data[0] = (byte) chindex;
                    data[1] = (byte) eqindex;
                    data[2] = (byte) (m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_Filterindex + 1);
                    data[3] = (byte) (m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_freqindex/100);
                    data[4] = (byte) (m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_freqindex%100);
                    data[5] = m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_qfactorindex;
                    data[6] = (byte) (m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_gainindex);
                    data[7] = m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_byPass;
                    CMDSender.sendCMD_EQ(data, MainWindow.gCilent(), devProvision);
                    isReady = false;
                }
            }
        }

        /// <summary>
        /// Same encoding as the other overload, but the values come from Change_EQEdit, which need
        /// not match the band stored in m_ChanelEdit.
        /// </summary>
        public void sendCMD_eq(int chindex, int eqindex, EQEdit Change_EQEdit)
        {
            if (7 < eqindex && 10 > eqindex)
            {
                sendCMD_hlp(chindex, eqindex, Change_EQEdit);
            }
            else
            {
                if (isReady)
                {
                    byte[] data = new byte[8];
                    data[0] = (byte) chindex;
                    data[1] = (byte) eqindex;
                    data[2] = (byte) (Change_EQEdit.eq_Filterindex + 1);
                    data[3] = (byte) (Change_EQEdit.eq_freqindex/100);
                    data[4] = (byte) (Change_EQEdit.eq_freqindex%100);
                    data[5] = Change_EQEdit.eq_qfactorindex;
                    data[6] = (byte) (Change_EQEdit.eq_gainindex);
                    data[7] = Change_EQEdit.eq_byPass;
                    CMDSender.sendCMD_EQ(data, MainWindow.gCilent(), devProvision);
                    isReady = false;
                }
            }
        }

        /// <summary>
        /// Sends the channel number and its EQ-wide bypass byte.
        /// </summary>
        public void sendCMD_eqBypass(int chindex)
        {
            if (isReady)
            {
                byte[] data = new byte[2];
                data[0] = (byte) chindex;
                data[1] = m_ChanelEdit[chindex].eqAll_bypas;
                CMDSender.sendCMD_EQ_BYPASS(data, MainWindow.gCilent(), devProvision);
                isReady = false;
            }
        }

        /// <summary>
        /// Packet is the channel number followed by a fixed 1.
        /// </summary>
        public void sendCMD_eqFlat(int chindex, int eqindex)
        {
            if (isReady)
            {
                byte[] data = new byte[2];
                data[0] = (byte) chindex;
                data[1] = 1;
                CMDSender.sendCMD_EQ_FLAT(data, MainWindow.gCilent(), devProvision);
                isReady = false;
            }
        }


        /// <summary>
        /// Request only; replies are stored by iRead_getAllPresets, which sets isReadEnd after
        /// preset 15.
        /// </summary>
        public void sendCMD_getAllPresets()
        {
            if (isReady)
            {
                CMDSender.sendCMD_GETALLPRESETS(MainWindow.gCilent(), devProvision);
                isReady = false;
            }
        }

        /// <summary>
        /// Request only; the reply is decoded by iRead_DeviceName or iRead_getDVName.
        /// </summary>
        public void sendCMD_getDeviceName()
        {
            if (isReady)
            {
                CMDSender.sendCMD_GETDEVICENAME(MainWindow.gCilent(), devProvision);
                isReady = false;
            }
        }

        /// <summary>
        /// Request only; the reply is decoded by iRead_getPresetsNameList.
        /// </summary>
        public void sendCMD_getPresetsNameList()
        {
            if (isReady)
            {
                CMDSender.sendCMD_GETPRESETSNAMELIST(MainWindow.gCilent(), devProvision);
                isReady = false;
            }
        }

        /// <summary>
        /// Request for one preset by index; the reply is stored by iRead_getSinglePresets.
        /// </summary>
        public void sendCMD_getSinglePresets(byte index)
        {
            if (isReady)
            {
                byte[] data = new byte[] {index};
                CMDSender.sendCMD_GETSINGLEPRESETS(data, MainWindow.gCilent(), devProvision);
                isReady = false;
            }
        }

        /// <summary>
        /// Six-byte record for bands 8 and 9: channel, 1 when eqindex is 8 and 0 otherwise, filter
        /// code, frequency high and low, bypass. Filter index 0 is sent as 0 and any other index
        /// gets 3 added, so index 2 goes out as 5. iRead_hlp decodes the same layout.
        /// </summary>
        public void sendCMD_hlp(int chindex, int eqindex)
        {
            if (isReady)
            {
                byte[] data = new byte[6];
                data[0] = (byte) chindex;
                data[1] = (byte) (eqindex == 8 ? 1 : 0);
                data[2] = m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_Filterindex == 0 ? (byte)0 : (byte)(m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_Filterindex + 3);
                System.Diagnostics.Debug.WriteLine("****************************The FilterType of HLP is  " + data[2]);
                data[3] = (byte) (m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_freqindex/100);
                data[4] = (byte) (m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_freqindex%100);
                data[5] = m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_byPass;
                CMDSender.sendCMD_HLP(data, MainWindow.gCilent(), devProvision);
                isReady = false;
            }
        }


        /// <summary>
        /// Same record as the other overload, but the values are taken from Change_EQEdit.
        /// </summary>
        public void sendCMD_hlp(int chindex, int eqindex,EQEdit Change_EQEdit)
        {
            if (isReady)
            {
                byte[] data = new byte[6];
                data[0] = (byte)chindex;
                data[1] = (byte)(eqindex == 8 ? 1 : 0);
                data[2] = Change_EQEdit.eq_Filterindex == 0 ? (byte)0 : (byte)(Change_EQEdit.eq_Filterindex + 3);
                System.Diagnostics.Debug.WriteLine("****************************The FilterType of HLP is  " + data[2]);
                data[3] = (byte)(Change_EQEdit.eq_freqindex / 100);
                data[4] = (byte)(Change_EQEdit.eq_freqindex % 100);
                data[5] = Change_EQEdit.eq_byPass;
                CMDSender.sendCMD_HLP(data, MainWindow.gCilent(), devProvision);
                isReady = false;
            }
        }

        /// <summary>
        /// In link mode a send also needs isLinkReady from the 240 ms LinkTimer, so limiter packets
        /// go out at most about every 240 ms there. In other modes the inner test is already met by
        /// the outer one. isReady is cleared whether or not a packet was sent.
        /// </summary>
        public void sendCMD_limiter(int chindex)
        {
            if (isReady)
            {
                if ((workMode == 4 && isLinkReady) || (workMode != 4 && isReady))
                {
                    byte[] data = new byte[6];
                    data[0] = (byte) chindex;
                    data[1] = m_ChanelEdit[chindex].dynLimitData.limit_threshold;
                    data[2] = (this.m_ChanelEdit[chindex].dynLimitData.limit_ratio);
                    data[3] = (byte) m_ChanelEdit[chindex].dynLimitData.limit_attack;
                    data[4] = (byte) m_ChanelEdit[chindex].dynLimitData.limit_release;
                    data[5] = m_ChanelEdit[chindex].dynLimitData.limit_bypas;
                    CMDSender.sendCMD_LIMITER(data, MainWindow.gCilent(), devProvision);
                    isLinkReady = false;
                    isReady = false;
                }
                isReady = false;
            }
        }

        /// <summary>
        /// Not gated: it sends the full getPackageOfPreset package at once and leaves isReady
        /// unchanged.
        /// </summary>
        public void sendCMD_load()
        {
            byte[] data = this.getPackageOfPreset();
            CMDSender.sendCMD_LOAD(data,MainWindow.gCilent(), devProvision);
        }

        /// <summary>
        /// The index is narrowed to a byte, so only values 0 to 255 survive unchanged.
        /// </summary>
        public void sendCMD_loadDefaultPresets(int index)
        {
            if (isReady)
            {
                byte[] data = new byte[1];
                data[0] = (byte) index;
                CMDSender.sendCMD_LOADDEFAULTPRESETS(data, MainWindow.gCilent(), devProvision);
                isReady = false;
            }
        }

        public void sendCMD_loadPresets(byte index)
        {
            if (isReady)
            {
                byte[] data = new byte[] {index};
                CMDSender.sendCMD_LOADPRESETS(data, MainWindow.gCilent(), devProvision);
                isReady = false;
            }
        }

        /// <summary>
        /// Sends the current isLock byte.
        /// </summary>
        public void sendCMD_lock()
        {
            if (isReady)
            {
                byte[] data = new byte[] {isLock};
                CMDSender.sendCMD_LOCK(data, MainWindow.gCilent(), devProvision);
                isReady = false;
            }
        }

        /// <summary>
        /// Sends four zero bytes as the request body; readings come back through iRead_meter.
        /// </summary>
        public void sendCMD_meter()
        {
            if (isReady)
            {
                byte[] data = new byte[4];
                CMDSender.sendCMD_METER(data, MainWindow.gCilent(), devProvision);
                isReady = false;
            }
        }

        /// <summary>
        /// Sends channel, gate setting and bypass, the same layout iRead_noiseGate reads.
        /// </summary>
        public void sendCMD_noiseGate(int chindex)
        {
            if (isReady)
            {
                byte[] data = new byte[3];
                data[0] = (byte) chindex;
                data[1] = noiseGateValueIndex[chindex];
                data[2] = NoiseGate_bypass[chindex];
                CMDSender.sendCMD_NOISEGATE(data, MainWindow.gCilent(), devProvision);
                isReady = false;
            }
        }

        public void sendCMD_recall()
        {
            if (isReady)
            {
                CMDSender.sendCMD_RECALL(MainWindow.gCilent(), devProvision);
                isReady = false;
            }
        }

        public void sendCMD_scanD500(RouterInfo ri)
        {
            if (isReady)
            {
                byte[] data = new byte[5];
                data[0] = ri.RouterStyle == Device_AccesType.Serial_Port ? (byte) 0 : (byte) 1;
                if (data[0] == 1)
                {
                    string[] ips = ri.RouterAddr.Split('.');
                    for (int i = 1; i < 5; i++)
                    {
                        data[i] = (byte) int.Parse(ips[i - 1]);
                    }
                }
                else
                {
                    data[1] = 0;
                    data[2] = 0;
                    data[3] = 0;
                    string s = ri.RouterAddr.Substring(3, ri.RouterAddr.Length - 3);
                    data[4] = (byte) int.Parse(s);
                }
                CMDSender.sendCMD_SCAND500(data, MainWindow.gCilent(), devProvision);
                isReady = false;
            }
        }
        /// <summary>
        /// Same packet as sendCMD_scanD500, sent through the given NetCilent instead of
        /// MainWindow.gCilent().
        /// </summary>
        public void sendCMD_scanD500_NET(RouterInfo ri,NetCilent nc)
        {
            if (isReady)
            {
                byte[] data = new byte[5];
                data[0] = (ri.RouterStyle == Device_AccesType.Serial_Port ? (byte) 0 : (byte) 1);
                if (data[0] == 1)
                {
                    string[] ips = ri.RouterAddr.Split('.');

                    for (int i = 1; i < 5; i++)
                    {
                        data[i] = (byte) int.Parse(ips[i - 1]);
                    }
                }
                else
                {
                    data[1] = 0;
                    data[2] = 0;
                    data[3] = 0;
                    data[4] = (byte) int.Parse(ri.RouterAddr.Substring(3));
                } 
                CMDSender.sendCMD_SCAND500(data, nc, devProvision);
                isReady = false;
            }
        }
        /// <summary>
        /// Same packet again, sent through the given TCP_Comm_Client.
        /// </summary>
        public void sendCMD_scanD500_NET(RouterInfo ri, TCP_Comm_Client nc)
        {
            if (isReady)
            {
                byte[] data = new byte[5];
                data[0] = (ri.RouterStyle == Device_AccesType.Serial_Port ? (byte)0 : (byte)1);
                if (data[0] == 1)
                {
                    string[] ips = ri.RouterAddr.Split('.');

                    for (int i = 1; i < 5; i++)
                    {
                        data[i] = (byte)int.Parse(ips[i - 1]);
                    }
                }
                else
                {
                    data[1] = 0;
                    data[2] = 0;
                    data[3] = 0;
                    data[4] = (byte)int.Parse(ri.RouterAddr.Substring(3));
                }
                CMDSender.sendCMD_SCAND500(data, nc, devProvision);
                isReady = false;
            }
        }
        /// <summary>
        /// Not gated; the caller's bytes are passed through unchanged.
        /// </summary>
        public void sendCMD_sendAllPresets(byte[] datas)
        {
            CMDSender.sendCMD_SENDALLPRESETS(datas,  MainWindow.gCilent(),devProvision);
        }

        /// <summary>
        /// Puts the preset index in byte 0 of a 310-byte buffer and copies presetData from byte 1
        /// on. Bytes after the copied data stay zero.
        /// </summary>
        public void sendCMD_sendSinglePresets(byte index, byte[] presetData)
        {
            if (isReady)
            {
                byte[] data = new byte[310];
                data[0] = index;
                for (int i = 0; i < presetData.Length; i++)
                {
                    data[i + 1] = presetData[i];
                }
                CMDSender.sendCMD_SENDSINGLEPRESETS(data, MainWindow.gCilent(), devProvision);
                isReady = false;
            }
        }

        /// <summary>
        /// The name bytes are passed as given, with no character mapping applied here.
        /// </summary>
        public void sendCMD_setDeviceName(byte[] name)
        {
            if (isReady)
            {
                CMDSender.sendCMD_SET_DEVICENAME(name, MainWindow.gCilent(), devProvision);
                isReady = false;
            }
        }

        /// <summary>
        /// Encodes presetsName_string[index] into 16 codes with asciiToArrayIndex, padding with 0
        /// past the end of the string; characters beyond 16 are dropped. The same codes are written
        /// into presetsName_byte at index*16, so the local byte list matches what was sent.
        /// Example: "Ab" at index 2 sends 2, 11, 38, then thirteen zeros.
        /// </summary>
        public void sendCMD_setPresetsName(int index)
        {
            if (isReady)
            {
                byte[] data = new byte[17];
                data[0] = (byte) index;
                char[] temp = presetsName_string[index].ToCharArray();
                for (int i = 0; i < 16; i++)
                {
                    if (temp.Length > i)
                    {
                        // The char is narrowed to a byte before mapping.
                        data[i + 1] = asciiToArrayIndex((byte) temp[i]);
                        System.Diagnostics.Debug.Write("******************PresetName[" + index + "] = " +
                                                       temp[i].ToString());
                        presetsName_byte[i + index*16] = data[i + 1];
                    }
                    else
                    {
                        data[i + 1] = 0;
                        presetsName_byte[i + index*16] = 0;
                    }
                }
                CMDSender.sendCMD_SETPRESETSNAME(data, MainWindow.gCilent(), devProvision);
                isReady = false;
            }
        }

        /// <summary>
        /// Sends the stored temperature byte.
        /// </summary>
        public void sendCMD_Temperature()
        {
            if (isReady)
            {
                byte[] data = new byte[1];
                data[0] = temperature;
                CMDSender.sendCMD_TEMPERATURE(data, MainWindow.gCilent(), devProvision);
                isReady = false;
            }
        }

        /// <summary>
        /// Sends only the mode byte; the channel copying tied to link mode happens in
        /// iRead_workmode.
        /// </summary>
        public void sendCMD_workmode()
        {
            if (isReady)
            {
                byte[] data = new byte[1];
                data[0] = workMode;
                CMDSender.sendCMD_ChangeWorkMode(data, MainWindow.gCilent(), devProvision);
                isReady = false;
            }
        }

        /// <summary>
        /// Converts strname with a length argument of 16, clears the whole Len_PresetName buffer,
        /// then copies the bytes in. A shorter name therefore leaves nothing of the previous one.
        /// </summary>
        public void setPresetName(int pindex, string strname)
        {
            byte[] temBytes = UtilCover.stringToBytes(strname, 16);
            Array.Clear(m_presetName[pindex], 0, Final.Len_PresetName);
            Array.Copy(temBytes, m_presetName[pindex], temBytes.Length);
        }

        /// <summary>
        /// Returns all ten bands of one channel to their starting state: not bypassed, filter index
        /// 0, frequency from CFinal.inital_freq_ary[i], gain index 36 and Q index 35. The frequency
        /// table is also printed to the console. CFinal.inital_freq_ary needs at least EQNUM
        /// entries.
        /// </summary>
        public void setUser_EQFlat(int chindex)
        {
            string s = "";
            for (int i = 0; i < CFinal.inital_freq_ary.Length; i++)
            {
                s += CFinal.inital_freq_ary[i] + ",";
            }
            Console.WriteLine(s);
            for (byte i = 0; i < EQNUM; i++)
            {
                m_ChanelEdit[chindex].m_eqEdit[i].eq_byPass = 0;
                m_ChanelEdit[chindex].m_eqEdit[i].eq_Filterindex = 0;
                m_ChanelEdit[chindex].m_eqEdit[i].eq_freqindex = CFinal.inital_freq_ary[i];
                m_ChanelEdit[chindex].m_eqEdit[i].eq_gainindex = 36;
                m_ChanelEdit[chindex].m_eqEdit[i].eq_qfactorindex = 35;
            }
        }

        /// <summary>
        /// Four consecutive bytes, one per channel, with no channel number and no link-mode special
        /// case.
        /// </summary>
        public void iRead_input_select(List<byte> data, int location)
        {
            inputChannel[0] = data[location++];
            inputChannel[1] = data[location++];
            inputChannel[2] = data[location++];
            inputChannel[3] = data[location++];
        }
        /// <summary>
        /// Sends all four input selections together, in the same order iRead_input_select reads
        /// them.
        /// </summary>
        public void sendCMD_inputSelect()
        {
            if (isReady)
            {
                byte[] data = new byte[4];
                data[0] = inputChannel[0];
                data[1] = inputChannel[1];
                data[2] = inputChannel[2];
                data[3] = inputChannel[3];
                CMDSender.sendCMD_Input_Select(data, MainWindow.gCilent(), devProvision);
                isReady = false;
            }
        }

        /// <summary>
        /// The record is channel then gain index. In link mode the channel byte is ignored and all
        /// four channels get the gain; otherwise a channel number of 4 or more is dropped.
        /// </summary>
        public void iRead_gain(List<byte> data, int location)
        {
           
            if (workMode == 4) //--------------link mode----------
            {
                byte chGainIndex = data[location + 1];
                m_ChanelEdit[0].chGain = chGainIndex;
                m_ChanelEdit[1].chGain = chGainIndex;
                m_ChanelEdit[2].chGain = chGainIndex;
                m_ChanelEdit[3].chGain = chGainIndex;
            }
            else
            {
                int chIndex = data[location];
                if (chIndex >= CHANELNUM)
                    return;
                byte chGainIndex = data[location + 1];
                m_ChanelEdit[chIndex].chGain = chGainIndex;
            }
        }
        /// <summary>
        /// Sends channel and gain index, the layout iRead_gain reads.
        /// </summary>
        public void sendCMD_gain(int chindex)
        {
            if (isReady)
            {
                byte[] data = new byte[2];
                data[0] = (byte)chindex;
                data[1] = m_ChanelEdit[chindex].chGain;
                CMDSender.sendCMD_GAIN(data, MainWindow.gCilent() ,devProvision);
                isReady = false;
            }
        }
        /// <summary>
        /// Same pattern as iRead_gain, applied to the mute byte.
        /// </summary>
        public void iRead_mute(List<byte> data, int location)
        {
            if (workMode == 4) //--------------link mode----------
            {
                int chMute = data[location + 1];
                m_ChanelEdit[0].chMute = (byte) chMute;
                m_ChanelEdit[1].chMute = (byte) chMute;
                m_ChanelEdit[2].chMute = (byte) chMute;
                m_ChanelEdit[3].chMute = (byte) chMute;
            }
            else
            {
                int chIndex = data[location];
                if (chIndex >= CHANELNUM)
                    return;
                int chMute = data[location + 1];
               
                m_ChanelEdit[chIndex].chMute =  (byte)chMute;
            }
        }
        /// <summary>
        /// Sends channel and mute byte.
        /// </summary>
        public void sendCMD_mute(int chindex)
        {
            if (isReady)
            {
                byte[] data = new byte[2];
                data[0] = (byte)chindex;
                data[1] = m_ChanelEdit[chindex].chMute;
                System.Diagnostics.Debug.WriteLine("@@@ mute= {0}", m_ChanelEdit[chindex].chMute);
                CMDSender.sendCMD_MUTE(data, MainWindow.gCilent(), devProvision);
                isReady = false;
            }
        }
        /// <summary>
        /// Delay arrives as high and low bytes after the channel byte; 2 and 50 give 250. Link mode
        /// writes the value to all four channels.
        /// </summary>
        public void iRead_delay(List<byte> data, int location)
        {
            if (workMode == 4) //--------------link mode----------
            {
                m_ChanelEdit[0].delayTime = data[location + 1] * 100 + data[location + 2];
                m_ChanelEdit[1].delayTime = data[location + 1] * 100 + data[location + 2];
                m_ChanelEdit[2].delayTime = data[location + 1] * 100 + data[location + 2];
                m_ChanelEdit[3].delayTime = data[location + 1] * 100 + data[location + 2];
            }
            else
            {
                int chIndex = data[location];
                
                if (chIndex >= CHANELNUM)
                    return;
                m_ChanelEdit[chIndex].delayTime = data[location + 1]*100 + data[location + 2];
            }
        }
        /// <summary>
        /// Unlike the other senders, this request is not dropped when isReady is false: a pool task
        /// spins until the flag is set and then sends channel, delay/100 and delay%100. It does not
        /// clear isReady, and the delay value is read when the task runs, not when the call is
        /// made.
        /// </summary>
        public void sendCMD_delay(int chindex)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                while (!isReady) ;
                byte[] data = new byte[3];
                data[0] = (byte)chindex;
                data[1] = (byte)(m_ChanelEdit[chindex].delayTime / 100);
                data[2] = (byte)(m_ChanelEdit[chindex].delayTime % 100);
                CMDSender.sendCMD_DELAY(data, MainWindow.gCilent(), devProvision);
            });
        }


        /// <summary>
        /// Same pattern as iRead_gain, applied to the invert byte.
        /// </summary>
        public void iRead_invert(List<byte> data, int location)
        {
            if (workMode == 4) //--------------link mode----------
            {
                int chInvert = data[location + 1];
                invert[0] = (byte) chInvert;
                invert[1] = (byte) chInvert;
                invert[2] = (byte) chInvert;
                invert[3] = (byte) chInvert;
            }
            else
            {
                int chIndex = data[location];
                int chInvert = data[location + 1];
              
                if (chIndex >= CHANELNUM)
                    return;
                invert[chIndex] = (byte)chInvert;
            }
        }
        /// <summary>
        /// Sends channel and invert byte.
        /// </summary>
        public void sendCMD_invert( int chindex)
         {          
            if (isReady)
            {
                
                byte[] data = new byte[2];
                data[0] = (byte)chindex;
                data[1] = invert[chindex];
                System.Diagnostics.Debug.WriteLine("invert = {0}", data[0]);
                CMDSender.sendCMD_INVERT(data, MainWindow.gCilent(), devProvision);
                isReady = false;
            }
            
        }
        /// <summary>
        /// Sets every preset name buffer to Final.Empty_Presets through setPresetName.
        /// </summary>
        private void initAllPresetName()
        {
            for (int i = 0; i < Final.Max_Presets; i++)
            {
                setPresetName(i, Final.Empty_Presets);
            }
        }
    }
}
