/*
 * Holds one channel's limiter settings in glimtData and keeps the controls and that object in step
 * in both directions. refreshControl copies glimtData into the four spinners and the bypass
 * button. A spinner step or a bypass click writes the new value into glimtData first and only then
 * raises onCompressorChangedEvent, so a listener reads data that is already updated.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lib.Controls;

namespace D500point4
{
    /// <summary>
    /// Edits the limiter of a channel: threshold (the 0-50 positions GainAndDelaySlider draws),
    /// ratio (an index of GainAndDelaySlider.dynRatioTable), attack, release and bypass. A user
    /// change writes glimtData, then raises onCompressorChangedEvent.
    /// </summary>
    public partial class CompressorControl : UserControl
    {
        public delegate void compressorChanged(object sender);
        public event compressorChanged onCompressorChangedEvent;

        /// <summary>
        /// refreshControl reads this object and the handlers write to it, so an assigned object
        /// must have limit_ratio within the range of dynRatioTable.
        /// </summary>
        public LimitEdit glimtData = new LimitEdit();

        public CompressorControl()
        {
            InitializeComponent();
            threSpin.onSpinValueClickChangeEvent += spinnerChanged;
            ratioSpin.onSpinValueClickChangeEvent += spinnerChanged;
            attackSpin.onSpinValueClickChangeEvent += spinnerChanged;
            releaseSpin.onSpinValueClickChangeEvent += spinnerChanged;
        }

        public void refreshControl()
        {
            threSpin.Value = glimtData.limit_threshold;
            threSpin.valueTxt = glimtData.limit_threshold.ToString();
            ratioSpin.Value = glimtData.limit_ratio;
            // The ratio is stored as an index and shown as the table entry followed by ":1", so an
            // index past the end of the table throws here.
            ratioSpin.valueTxt = GainAndDelaySlider.dynRatioTable[glimtData.limit_ratio] + ":1";
            attackSpin.Value = glimtData.limit_attack;
            attackSpin.valueTxt = glimtData.limit_attack.ToString();
            releaseSpin.Value = glimtData.limit_release;
            releaseSpin.valueTxt = glimtData.limit_release.ToString();
            bypasBtn.IsSelected = glimtData.limit_bypas == 1;
        }

        private void raise()
        {
            if (onCompressorChangedEvent != null)
                onCompressorChangedEvent(this);
        }

        /// <summary>
        /// All four spinners share this handler, and any sender that is not the threshold, ratio or
        /// attack spinner is taken as release.
        /// </summary>
        private void spinnerChanged(object sender, int cvalue, EQFragType etype, int itg, EventArgs e)
        {
            // Threshold and ratio are bytes, so the cast keeps only the low eight bits; a value of
            // 300 would be stored as 44.
            if (sender == threSpin)
                glimtData.limit_threshold = (byte)cvalue;
            else if (sender == ratioSpin)
                glimtData.limit_ratio = (byte)cvalue;
            else if (sender == attackSpin)
                glimtData.limit_attack = cvalue;
            else
                glimtData.limit_release = cvalue;
            raise();
        }

        /// <summary>
        /// Stores the opposite of the shown state; refreshControl then shows it.
        /// </summary>
        private void bypasBtn_Click(object sender, RoutedEventArgs e)
        {
            // A value of 1 means bypassed, since refreshControl selects the button when
            // limit_bypas is 1.
            glimtData.limit_bypas = bypasBtn.IsSelected ? (byte)0 : (byte)1;
            raise();
        }
    }
}
