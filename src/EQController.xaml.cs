/*
 * Builds the band grid in code rather than markup: one row per band, holding a label, a filter
 * box, a frequency spinner, gain and Q spinners for the peaking bands only, and a bypass switch.
 * Each control is kept in a per-band array and carries its band number in Tag or iTag. That lets a
 * single shared handler per control kind find the m_eqEdit entry to change. refreshControl and
 * updateGUI_withEqindex push m_eqEdit back into the controls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lib.Controls;

namespace D500point4
{
    /// <summary>
    /// Edits the 10 EQ bands of a channel: bands 0-7 peaking, 8 the high pass and 9 the low pass.
    /// A user change updates m_eqEdit or mEntireByPass first, then raises onEQChangedEvent with
    /// the band, 10 for FLAT or 11 for the whole bypass.
    /// </summary>
    public partial class EQController : UserControl
    {
        /// <summary>
        /// BAND_COUNT sizes every per-band array and loop. FLAT_INDEX and ENTIRE_BYPASS_INDEX begin
        /// just past the last band, 9, so a listener can tell them apart from band numbers.
        /// </summary>
        public const int BAND_COUNT = 10;
        public const int FLAT_INDEX = 10;
        public const int ENTIRE_BYPASS_INDEX = 11;
        /// <summary>
        /// Bands 0-7 are below this, so they get the peaking filter list and gain and Q spinners.
        /// Band 8 becomes the HPF and band 9 the LPF.
        /// </summary>
        private const int PEAK_BANDS = 8;

        public delegate void eqChanged(object sender, int eqindex);
        public event eqChanged onEQChangedEvent;

        public EQEdit[] m_eqEdit = new EQEdit[BAND_COUNT];
        public byte mEntireByPass;

        /// <summary>
        /// For bands 0-7, eq_Filterindex is a position in this list. For bands 8 and 9, it is a
        /// position in the XoverType names.
        /// </summary>
        private static readonly string[] PeakFilters = { "PEAK", "LOW SHELF", "HIGH SHELF" };

        private TComboBox[] filterBox = new TComboBox[BAND_COUNT];
        private SpinnerControl[] freqSpin = new SpinnerControl[BAND_COUNT];
        /// <summary>
        /// gainSpin and qSpin stay null for bands 8 and 9, and updateGUI_withEqindex checks for
        /// that null before using them.
        /// </summary>
        private SpinnerControl[] gainSpin = new SpinnerControl[BAND_COUNT];
        private SpinnerControl[] qSpin = new SpinnerControl[BAND_COUNT];
        private CSwitcher[] bypassBtn = new CSwitcher[BAND_COUNT];

        public EQController()
        {
            InitializeComponent();
            // The six columns are label, filter, frequency, gain, Q and bypass, matching the
            // column numbers passed to addCell.
            for (int i = 0; i < 6; i++)
                bandGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            for (int band = 0; band < BAND_COUNT; band++)
            {
                m_eqEdit[band] = new EQEdit();
                bandGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Band 0 is labelled "EQ1", band 7 "EQ8", band 8 "HPF" and band 9 "LPF".
                addCell(new TextBlock { Text = band < PEAK_BANDS ? "EQ" + (band + 1) : (band == PEAK_BANDS ? "HPF" : "LPF") }, band, 0);

                // The band is stored boxed in Tag, and filter_SelectionChanged unboxes it to find
                // the band.
                filterBox[band] = new TComboBox { Tag = band, ItemsSource = band < PEAK_BANDS ? PeakFilters : Enum.GetNames(typeof(FFTConstaint.XoverType)) };
                filterBox[band].SelectionChanged += filter_SelectionChanged;
                addCell(filterBox[band], band, 1);

                // Maximum is the table's last index, so the spinner's value can stay a valid index
                // into FreqTable.
                freqSpin[band] = newSpinner(band, FFTConstaint.FreqTable.Length - 1, freqSpinner_Changed, 2);
                if (band < PEAK_BANDS)
                {
                    gainSpin[band] = newSpinner(band, FFTConstaint.EqGain.Length - 1, gainSpinner_Changed, 3);
                    qSpin[band] = newSpinner(band, StrValueTables.QVFactorTable.Length - 1, qSpinner_Changed, 4);
                }

                bypassBtn[band] = new CSwitcher { iTag = band, Content = "BYPASS" };
                bypassBtn[band].Click += bypassBtn_Click;
                addCell(bypassBtn[band], band, 5);
            }
        }

        /// <summary>
        /// The band goes into iTag, and the spinner hands it back to the handler as itg.
        /// </summary>
        private SpinnerControl newSpinner(int band, int maximum, SpinnerControl.spinValueClickChange handler, int column)
        {
            SpinnerControl spinner = new SpinnerControl { iTag = band, Maximum = maximum, Width = 90 };
            spinner.onSpinValueClickChangeEvent += handler;
            addCell(spinner, band, column);
            return spinner;
        }

        private void addCell(UIElement element, int row, int column)
        {
            Grid.SetRow(element, row);
            Grid.SetColumn(element, column);
            bandGrid.Children.Add(element);
        }

        private void raise(int eqindex)
        {
            if (onEQChangedEvent != null)
                onEQChangedEvent(this, eqindex);
        }

        public void refreshControl()
        {
            for (int band = 0; band < BAND_COUNT; band++)
                updateGUI_withEqindex(band);
            // The whole-EQ bypass button is selected when mEntireByPass is 1, the value
            // entireBypassBtn_Click writes for bypassed.
            entireBypassBtn.IsSelected = mEntireByPass == 1;
        }

        /// <summary>
        /// eqindex must be a band, 0-9. Each stored index must lie within its table, or the text
        /// lookup throws.
        /// </summary>
        public void updateGUI_withEqindex(int eqindex)
        {
            EQEdit eq = m_eqEdit[eqindex];
            filterBox[eqindex].setSelectindex(eq.eq_Filterindex);
            freqSpin[eqindex].Value = eq.eq_freqindex;
            freqSpin[eqindex].valueTxt = FFTConstaint.FreqTable[eq.eq_freqindex] + "Hz";
            if (gainSpin[eqindex] != null)
            {
                gainSpin[eqindex].Value = eq.eq_gainindex;
                gainSpin[eqindex].valueTxt = FFTConstaint.EqGain[eq.eq_gainindex] + "dB";
            }
            if (qSpin[eqindex] != null)
            {
                qSpin[eqindex].Value = eq.eq_qfactorindex;
                qSpin[eqindex].valueTxt = "Q " + StrValueTables.QVFactorTable[eq.eq_qfactorindex];
            }
            bypassBtn[eqindex].IsSelected = eq.eq_byPass == 1;
        }

        private void filter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TComboBox box = (TComboBox)sender;
            // SelectedIndex is -1 when nothing is selected. It is skipped so that -1 is never cast
            // to the byte 255 and stored.
            if (box.SelectedIndex < 0)
                return;
            int band = (int)box.Tag;
            m_eqEdit[band].eq_Filterindex = (byte)box.SelectedIndex;
            raise(band);
        }

        private void freqSpinner_Changed(object sender, int cvalue, EQFragType etype, int itg, EventArgs e)
        {
            // itg is the band that newSpinner put in iTag. The frequency index is stored unchanged
            // as an int.
            m_eqEdit[itg].eq_freqindex = cvalue;
            raise(itg);
        }

        private void gainSpinner_Changed(object sender, int cvalue, EQFragType etype, int itg, EventArgs e)
        {
            m_eqEdit[itg].eq_gainindex = cvalue;
            raise(itg);
        }

        private void qSpinner_Changed(object sender, int cvalue, EQFragType etype, int itg, EventArgs e)
        {
            // The Q index is narrowed to a byte, matching eq_qfactorindex.
            m_eqEdit[itg].eq_qfactorindex = (byte)cvalue;
            raise(itg);
        }

        /// <summary>
        /// Stores the opposite of the shown state; the update methods then show it.
        /// </summary>
        private void bypassBtn_Click(object sender, RoutedEventArgs e)
        {
            CSwitcher cs = (CSwitcher)sender;
            // A value of 1 means bypassed, as updateGUI_withEqindex selects the switch when
            // eq_byPass is 1.
            m_eqEdit[cs.iTag].eq_byPass = cs.IsSelected ? (byte)0 : (byte)1;
            raise(cs.iTag);
        }

        private void flatBtn_Click(object sender, RoutedEventArgs e)
        {
            // FLAT changes nothing in m_eqEdit here, and only the listener acts on index 10.
            raise(FLAT_INDEX);
        }

        private void entireBypassBtn_Click(object sender, RoutedEventArgs e)
        {
            // The new state is stored before raising index 11, so the listener reads the updated
            // mEntireByPass.
            mEntireByPass = entireBypassBtn.IsSelected ? (byte)0 : (byte)1;
            raise(ENTIRE_BYPASS_INDEX);
        }
    }
}
