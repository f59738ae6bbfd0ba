/*
 * Draws a WPF control that plots a two-segment line: from the bottom-left corner to a knee point,
 * then on to the right edge. The threshold position against its maximum sets the knee's height,
 * and dynRatioTable at the ratio position sets the slope after the knee. The position properties
 * have no change callbacks, so setLimitData_fresh and flatControl set them and then call Redraw;
 * only a penBrush change redraws by itself. The pen and the three points live in static fields
 * that OnRender rebuilds each time.
 */
using System.Windows;
using System.Windows.Controls;
using Lib.Controls;


namespace D500point4
{
    public class GainAndDelaySlider : CommControl
    {
        
        /// <summary>
        /// Both tables are public, static and writable, so changing an entry affects every
        /// instance.
        /// </summary>
        public static double[] dynExpRatioTable = new double[25] { 1.0, 1.2, 1.3,
            1.5, 1.7, 2.0, 2.2, 2.3, 2.5, 3.0, 3.5, 4.0, 4.5, 5.0, 5.5, 5.6, 5.9, 6.0, 6.2, 6.5, 7.0, 7.2, 7.4, 7.8, 8.0 };
        /// <summary>
        /// Twenty-three entries with indexes 0 to 22, matching DefaultGDRatioMax; index 0 is 1.0, a
        /// 1:1 slope.
        /// </summary>
        public static double[] dynRatioTable = new double[23] { 1.0, 1.17,
            1.28, 1.47, 1.69, 2, 2.17, 2.23, 2.71, 3.03, 3.29, 3.48, 3.89, 4.59, 4.98, 6.06, 6.96, 7.78, 8.22, 8.68, 9.71, 10.8, 20 };



        /// <summary>
        /// Shared by every instance and overwritten on each render: point 0 is the bottom-left
        /// corner, point 1 the knee and point 2 the end, in WPF coordinates where y grows downward.
        /// </summary>
        static private Point[] dPoints = new Point[3];

        /// <summary>
        /// OnRender treats a ratio position equal to this maximum as the level, no-rise case, and
        /// the maximum must not exceed 22, the last index of dynRatioTable.
        /// </summary>
        private const int DefaultGDRatioMax = 22;
        /// <summary>
        /// Registered with only a default value, with no callback or render flag, so setting it
        /// does not redraw by itself; the same holds for the other position and maximum properties.
        /// </summary>
        public static readonly DependencyProperty dp_gdRatioMaxProperty =
         DependencyProperty.Register("dp_gdRatioMax", typeof(int), typeof(GainAndDelaySlider),
            new PropertyMetadata(DefaultGDRatioMax));
        public int dp_gdRatioMax
        {
            get
            {
                return (int)GetValue(dp_gdRatioMaxProperty);
            }
            set
            {
                SetValue(dp_gdRatioMaxProperty, value);
            }
        }

        private const int DefaultGDRatioPos = 0;
        public static readonly DependencyProperty dp_gdRatioPosProperty =
         DependencyProperty.Register("dp_gdRatioPos", typeof(int), typeof(GainAndDelaySlider),
            new PropertyMetadata(DefaultGDRatioPos));         
        public int dp_gdRatioPos
        {
            get
            {
                return (int)GetValue(dp_gdRatioPosProperty);
            }
            set
            {
                SetValue(dp_gdRatioPosProperty, value);
            }
        }

        private const int DefaultGDThreshold = 0;
        public static readonly DependencyProperty dp_gdThresholdPosProperty =
         DependencyProperty.Register("dp_gdThresholdPos", typeof(int), typeof(GainAndDelaySlider),
        new PropertyMetadata(DefaultGDThreshold));
        public int dp_gdThresholdPos
        {
            get
            {
                return (int)GetValue(dp_gdThresholdPosProperty);
            }
            set
            {
                SetValue(dp_gdThresholdPosProperty, value);
            }
        }

        /// <summary>
        /// Sets the vertical scale: each threshold step is height / dp_gdThresholdMax pixels, so
        /// the maximum must be above zero.
        /// </summary>
        private const int DefaultGDThresdMax = 50;
        public static readonly DependencyProperty dp_gdThresholdMaxProperty =
         DependencyProperty.Register("dp_gdThresholdMax", typeof(int), typeof(GainAndDelaySlider),
        new PropertyMetadata(DefaultGDThresdMax));
        public int dp_gdThresholdMax
        {
            get
            {
                return (int)GetValue(dp_gdThresholdMaxProperty);
            }
            set
            {
                SetValue(dp_gdThresholdMaxProperty, value);
            }
        }

        private const int DefaultGDGainMax = 24;
        public static readonly DependencyProperty dp_gdGainMaxProperty =
         DependencyProperty.Register("dp_gdGainMax", typeof(int), typeof(GainAndDelaySlider),
        new PropertyMetadata(DefaultGDGainMax));
        public int dp_gdGainMax
        {
            get
            {
                return (int)GetValue(dp_gdGainMaxProperty);
            }
            set
            {
                SetValue(dp_gdGainMaxProperty, value);
            }
        }

        private const int DefaultGDGainPos = 0;
        public static readonly DependencyProperty dp_gdGainPosProperty =
         DependencyProperty.Register("dp_gdGainPos", typeof(int), typeof(GainAndDelaySlider),
        new PropertyMetadata(DefaultGDGainPos));
        public int dp_gdGainPos
        {
            get
            {
                return (int)GetValue(dp_gdGainPosProperty);
            }
            set
            {
                SetValue(dp_gdGainPosProperty, value);
            }
        }

        private const GDSliderType DefaultSliderType = GDSliderType.GDSLIDER_Exp;
        public static readonly DependencyProperty dp_GDSliderTypeProperty =
         DependencyProperty.Register("dp_GDSliderType", typeof(GDSliderType), typeof(GainAndDelaySlider),
        new PropertyMetadata(DefaultSliderType));
        public GDSliderType dp_GDSliderType
        {
            get
            {
                return (GDSliderType) GetValue(dp_GDSliderTypeProperty);
            }
            set
            {
                SetValue(dp_GDSliderTypeProperty, value);
            }
        }

        public GainAndDelaySlider()
        {
        }
        /// <summary>
        /// Copies only ratio and threshold from the limit data, leaving the gain position as it
        /// was; the explicit Redraw is needed because the properties do not trigger one.
        /// </summary>
        public void setLimitData_fresh(LimitEdit limData)
        {
            this.dp_gdRatioPos = limData.limit_ratio;
            this.dp_gdThresholdPos = limData.limit_threshold;

            this.Redraw();
        }
        /// <summary>
        /// Zero ratio and zero threshold select the first case in OnRender, the plain
        /// corner-to-corner diagonal.
        /// </summary>
        public void flatControl()
        {
            this.dp_gdGainPos = 0;
            this.dp_gdRatioPos = 0;
            this.dp_gdThresholdPos = 0;
            this.Redraw();
        }
        protected override void OnRender(System.Windows.Media.DrawingContext dc)
        {
            // A new 1-pixel pen is built from penBrush on every render and stored in the static
            // field, so a brush change shows at the next render.
            pen = new System.Windows.Media.Pen(this.penBrush, 1.0);
            base.OnRender(dc);

            double width, height;

            width = this.ActualWidth;
            height = this.ActualHeight;

            // A default Pen has no brush, so the rectangle is filled with BackBrush and no outline
            // is drawn.
            dc.DrawRectangle(this.BackBrush, new System.Windows.Media.Pen(), new System.Windows.Rect(0, 0, width, height));

            double ratio = 0;   //  height/width
            // dp_gdRatioPos indexes dynRatioTable directly, so it must lie in 0 to 22 or the
            // render throws IndexOutOfRangeException.
            double slope=0;

            // The drop in y per pixel of x along the 1:1 diagonal; for width 200 and height 100 it
            // is 0.5.
            ratio = height / width;

            // Position 5 gives ratio 2.0 and slope 0.5, half the rise of the 1:1 diagonal above
            // the knee.
            slope = 1.0 / dynRatioTable[dp_gdRatioPos];
            // Pixels per threshold step: with height 100 and maximum 50, each step is 2 pixels.
            double ratio_threshold = (height / dp_gdThresholdMax);
           
            

            // Knee y is measured from the top. Position 10 of 50 in a 100-pixel control gives (50
            // - 10) * 2 = 80, 20 pixels above the bottom; the maximum position gives 0, the top
            // edge.
            double thresholdInDraw = (dp_gdThresholdMax - dp_gdThresholdPos) * ratio_threshold;

            
            
            dPoints[0].X = 0;
            dPoints[0].Y = height;

            // With both at zero the knee sits on the start point, so the first segment has no
            // length and the second is the full diagonal.
            if ((dp_gdThresholdPos == 0) && (dp_gdRatioPos == 0))
            {
                dPoints[1].X = 0;
                dPoints[1].Y = height;
                dPoints[2].X = width;
                dPoints[2].Y = 0;
            }
            else if((dp_gdRatioPos == 0) &&(dp_gdThresholdPos > 0)&&(dp_gdThresholdPos<dp_gdThresholdMax))
            {
                // thresholdInDraw / ratio equals thresholdInDraw * width / height, the x where the
                // diagonal reaches the knee height, so with slope 1.0 both segments lie on one
                // straight line.
                dPoints[1].X = width - thresholdInDraw/ratio;
                dPoints[1].Y = thresholdInDraw;
                dPoints[2].X = width;
                dPoints[2].Y = 0;
            }
            else if ((dp_gdRatioPos == 0) && (dp_gdThresholdPos == dp_gdThresholdMax))
            {
                // At the threshold maximum thresholdInDraw is 0, so knee and end collapse onto the
                // top-right corner and only the diagonal shows; the later branches for this
                // maximum do the same.
                dPoints[1].X = width;
                dPoints[1].Y = 0;
                dPoints[2].X = width;
                dPoints[2].Y = 0;
            }
            else if ((dp_gdRatioPos > 0) && (dp_gdRatioPos < dp_gdRatioMax) && (dp_gdThresholdPos > 0) && (dp_gdThresholdPos < dp_gdThresholdMax))
            {
                // Same knee as above, and the slope is scaled by height / width as the diagonal is.
                // Width 200, height 100, knee (40, 80), ratio 2: end y = 80 - 0.5 * 0.5 * 160 = 40.
                dPoints[1].X = (width - thresholdInDraw * width / height);
                dPoints[1].Y = thresholdInDraw;
                dPoints[2].X = width ;
                dPoints[2].Y = thresholdInDraw - slope * ratio * (width - dPoints[1].X);
            }
            else if ((dp_gdRatioPos > 0) && (dp_gdRatioPos < dp_gdRatioMax) && (dp_gdThresholdPos ==dp_gdThresholdMax))
            {
                dPoints[1].X = width;
                dPoints[1].Y = 0;
                dPoints[2].X = width;
                dPoints[2].Y = 0;
            }

            else if ((dp_gdThresholdPos == 0) && (dp_gdRatioPos > 0) && (dp_gdRatioPos < dp_gdRatioMax))
            {
                // Zero threshold puts the knee at the start, so the whole line uses the reduced
                // slope: width 200, height 100 and table value 2 end at y = 100 - 0.5 * 0.5 * 200
                // = 50.
                dPoints[1].X = 0;
                dPoints[1].Y = height;
                dPoints[2].X = width;
                dPoints[2].Y = height - slope * ratio * width;
            }
            else if ((dp_gdRatioPos == dp_gdRatioMax) && (dp_gdThresholdPos == dp_gdThresholdMax))
            {
                dPoints[1].X = width;
                dPoints[1].Y = 0;
                dPoints[2].X = width;
                dPoints[2].Y = 0;
            }
            else if ((dp_gdRatioPos == dp_gdRatioMax) && (dp_gdThresholdPos == 0))
            {
                // At maximum ratio with zero threshold, the line runs along the bottom edge; the
                // table value at that index is not used here.
                dPoints[1].X = width;
                dPoints[1].Y = height;
                dPoints[2].X = width;
                dPoints[2].Y = height;
            }
            else if ((dp_gdRatioPos == dp_gdRatioMax) && (dp_gdThresholdPos < dp_gdThresholdMax) && (dp_gdThresholdPos > 0))
            {
                // At maximum ratio the line runs level from the knee on the diagonal to the right
                // edge.
                dPoints[1].X = (width - thresholdInDraw * width / height);
                dPoints[1].Y = thresholdInDraw;
                dPoints[2].X = width;
                dPoints[2].Y = thresholdInDraw;
            }

            // No branch matches when the threshold position is outside 0 to dp_gdThresholdMax or
            // the ratio position is above dp_gdRatioMax; points 1 and 2 then keep what the last
            // render of any instance left in the static array.
            if (dPoints[0].X < 0)
                dPoints[0].X = 0;
            
            // Both segments share point 1, so the drawn line has no gap at the knee.
            dc.DrawLine(pen, dPoints[0], dPoints[1]);
            dc.DrawLine(pen, dPoints[1], dPoints[2]);
        }
        public System.Windows.Media.SolidColorBrush penBrush
        {
            get { return (System.Windows.Media.SolidColorBrush)base.GetValue(penBrushProperty); }
            set { base.SetValue(penBrushProperty, value); }
        }

        /// <summary>
        /// Static, so all instances write one field; each render replaces it before drawing.
        /// </summary>
        private static System.Windows.Media.Pen pen;
        /// <summary>
        /// One brush instance serves as the default for every control that does not set penBrush.
        /// </summary>
        private static System.Windows.Media.SolidColorBrush DefaultPen = new System.Windows.Media.SolidColorBrush(
            (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#00A99D"));

        public static readonly System.Windows.DependencyProperty penBrushProperty =
            System.Windows.DependencyProperty.Register("penBrush",
            typeof(System.Windows.Media.SolidColorBrush),
            typeof(GainAndDelaySlider),
            new System.Windows.FrameworkPropertyMetadata(
                DefaultPen,
                System.Windows.FrameworkPropertyMetadataOptions.None,
                new System.Windows.PropertyChangedCallback(onPenBrushChanged)));

        /// <summary>
        /// The assignment stores the value the property already holds, and WPF raises no change for
        /// an equal value, so this does not recurse; the Redraw is what makes the new colour show.
        /// </summary>
        private static void onPenBrushChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            GainAndDelaySlider cdisplay = obj as GainAndDelaySlider;

            if (cdisplay != null)
            {
                cdisplay.penBrush = (System.Windows.Media.SolidColorBrush)args.NewValue;
                cdisplay.Redraw();
            }
        }

        static GainAndDelaySlider()
        {
            // Makes WPF look up a default style keyed to GainAndDelaySlider instead of the base
            // control's style.
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(GainAndDelaySlider),
                new System.Windows.FrameworkPropertyMetadata(typeof(GainAndDelaySlider)));
        }

    }
}
