// Replaces the maker's Lib.Controls.MyControls, which cannot be had. A plain stand-in for its EQ
// curve renderer: one point per band, log frequency across and gain up, each point draggable.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Lib.Controls
{
    /// <summary>
    /// Hands each band's EQParam to a drawer.
    /// </summary>
    public class XChannelFFTDataGenerator
    {
        private readonly Dictionary<int, EQParam> bands = new Dictionary<int, EQParam>();

        public XChannelFFTDataGenerator(int eqCount)
        {
        }

        public void setEQParam(EQParam param, int slot, FFTDrawer drawer)
        {
            bands[slot] = param;
        }

        public void setFFTAdapter(FFTDrawer drawer)
        {
            drawer.bands = new Dictionary<int, EQParam>(bands);
        }
    }

    public class FFTDrawer : Control
    {
        public delegate void fftMouseMove(int freqindex, int gaindex, int qindex, int pkindex, MouseEventArgs e);

        /// <summary>
        /// Raised while a point is dragged: its nearest frequency and gain indexes, qindex -100
        /// and the band's index.
        /// </summary>
        public event fftMouseMove onFFTMouseMoveEvent;

        private const double Radius = 6;

        internal Dictionary<int, EQParam> bands = new Dictionary<int, EQParam>();
        private int dragged = -1;

        public int CEQNumber { get; set; } = 10;
        public bool isSupportMutiLine { get; set; }

        public void Redraw()
        {
            InvalidateVisual();
        }

        private double minGain { get { return FFTConstaint.EqGain[0]; } }
        private double maxGain { get { return FFTConstaint.EqGain[FFTConstaint.EqGain.Length - 1]; } }
        private double minFreq { get { return FFTConstaint.FreqTable[0]; } }
        private double maxFreq { get { return FFTConstaint.FreqTable[FFTConstaint.FreqTable.Length - 1]; } }

        private Point pointOf(EQParam band)
        {
            double x = Math.Log(band.Freq / minFreq) / Math.Log(maxFreq / minFreq) * ActualWidth;
            double y = (maxGain - band.Gain) / (maxGain - minGain) * ActualHeight;
            return new Point(x, y);
        }

        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Background ?? Brushes.Black, null, new Rect(0, 0, ActualWidth, ActualHeight));
            Pen axis = new Pen(Brushes.DimGray, 1);
            dc.DrawLine(axis, new Point(0, ActualHeight / 2), new Point(ActualWidth, ActualHeight / 2));
            foreach (KeyValuePair<int, EQParam> band in bands)
            {
                Brush fill = band.Value.ByPass == 0 ? Brushes.Yellow : Brushes.Gray;
                dc.DrawEllipse(fill, null, pointOf(band.Value), Radius, Radius);
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Point at = e.GetPosition(this);
            foreach (KeyValuePair<int, EQParam> band in bands)
            {
                if ((pointOf(band.Value) - at).Length <= Radius)
                {
                    dragged = band.Key;
                    CaptureMouse();
                    return;
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragged < 0 || ActualWidth <= 0 || ActualHeight <= 0)
                return;
            Point at = e.GetPosition(this);
            double x = Math.Max(0, Math.Min(1, at.X / ActualWidth));
            double y = Math.Max(0, Math.Min(1, at.Y / ActualHeight));
            double freq = minFreq * Math.Pow(maxFreq / minFreq, x);
            double gain = maxGain - y * (maxGain - minGain);
            int freqindex = HalfSearcher.search(FFTConstaint.FreqTable, FFTConstaint.FreqTable.Length, freq);
            int gainindex = HalfSearcher.search(FFTConstaint.EqGain, FFTConstaint.EqGain.Length, gain);
            if (onFFTMouseMoveEvent != null)
                onFFTMouseMoveEvent(freqindex, gainindex, -100, dragged, e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            dragged = -1;
            ReleaseMouseCapture();
        }
    }
}
