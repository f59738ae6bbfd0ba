// Replaces the maker's Lib.Controls.MyControls, which cannot be had: plain controls with the
// default look. Setting a value from code raises no event; only a user action does.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Lib.Controls
{
    /// <summary>
    /// A button that shows IsSelected; a click does not toggle it.
    /// </summary>
    public class CSwitcher : ButtonBase
    {
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(CSwitcher), new PropertyMetadata(false));

        static CSwitcher()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CSwitcher), new FrameworkPropertyMetadata(typeof(CSwitcher)));
        }

        public int iTag { get; set; }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
    }

    /// <summary>
    /// A slider whose user moves raise onSliderMouseMoveEvent with the new whole position.
    /// </summary>
    public class CSlider : Slider
    {
        public delegate void sliderMouseMove(object sender, int newPos, EventArgs e);

        public event sliderMouseMove onSliderMouseMoveEvent;

        private bool settingFromCode;

        public CSlider()
        {
            IsSnapToTickEnabled = true;
            TickFrequency = 1;
        }

        public int iTag { get; set; }

        /// <summary>
        /// Moves the slider without raising onSliderMouseMoveEvent.
        /// </summary>
        public int Posvalue
        {
            set
            {
                settingFromCode = true;
                Value = value;
                settingFromCode = false;
            }
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            if (!settingFromCode && onSliderMouseMoveEvent != null)
                onSliderMouseMoveEvent(this, (int)newValue, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Shows valueTxt between an up and a down button; each steps Value by one within Minimum and
    /// Maximum and raises onSpinValueClickChangeEvent.
    /// </summary>
    [TemplatePart(Name = "PART_Up", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_Down", Type = typeof(ButtonBase))]
    public class SpinnerControl : Control
    {
        public delegate void spinValueClickChange(object sender, int cvalue, EQFragType etype, int itg, EventArgs e);

        public event spinValueClickChange onSpinValueClickChangeEvent;

        public static readonly DependencyProperty valueTxtProperty =
            DependencyProperty.Register("valueTxt", typeof(string), typeof(SpinnerControl), new PropertyMetadata(""));

        static SpinnerControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SpinnerControl), new FrameworkPropertyMetadata(typeof(SpinnerControl)));
        }

        public int iTag { get; set; }
        public int Value { get; set; }
        public int Minimum { get; set; }
        public int Maximum { get; set; } = int.MaxValue;

        public string valueTxt
        {
            get { return (string)GetValue(valueTxtProperty); }
            set { SetValue(valueTxtProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_Up") is ButtonBase up)
                up.Click += (s, e) => step(1);
            if (GetTemplateChild("PART_Down") is ButtonBase down)
                down.Click += (s, e) => step(-1);
        }

        private void step(int delta)
        {
            int next = Math.Max(Minimum, Math.Min(Maximum, Value + delta));
            if (next == Value)
                return;
            Value = next;
            if (onSpinValueClickChangeEvent != null)
                onSpinValueClickChangeEvent(this, Value, EQFragType.EQ_Gain, iTag, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A combo box whose setSelectindex selects without raising SelectionChanged.
    /// </summary>
    public class TComboBox : ComboBox
    {
        private bool settingFromCode;

        public void setSelectindex(int index)
        {
            settingFromCode = true;
            SelectedIndex = index;
            settingFromCode = false;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (settingFromCode)
                e.Handled = true;
            base.OnSelectionChanged(e);
        }
    }

    /// <summary>
    /// A round lamp: red when connected, grey otherwise.
    /// </summary>
    public class CLed : Control
    {
        private LED_Status status = LED_Status.Grey;

        public LED_Status LedStatus
        {
            set
            {
                status = value;
                InvalidateVisual();
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return new Size(16, 16);
        }

        protected override void OnRender(DrawingContext dc)
        {
            Brush fill = status == LED_Status.Red ? Brushes.Red : Brushes.Gray;
            dc.DrawEllipse(fill, null, new Point(ActualWidth / 2, ActualHeight / 2), ActualWidth / 2 - 1, ActualHeight / 2 - 1);
        }
    }

    /// <summary>
    /// The base of the program's drawn controls.
    /// </summary>
    public class CommControl : Control
    {
        public Brush BackBrush
        {
            get { return Background ?? Brushes.Black; }
        }

        public void Redraw()
        {
            InvalidateVisual();
        }
    }
}
