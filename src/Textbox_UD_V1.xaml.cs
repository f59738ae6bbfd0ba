/*
 * A spin-style picker that shows one entry of a string list in a text box, chosen by Show_Num. The
 * up/down buttons step from Show_Num, and a held button repeats through a background task that
 * marshals each step back to the UI thread. Typed text is resolved on focus loss, either by exact
 * string match or by the nearest value in a parallel list of numbers. Each result is written to
 * Send_Num and announced with the bubbling Value_Change event. The control never writes Show_Num
 * from Send_Num itself, so the shown entry moves only when Show_Num is set, by itself or through a
 * binding.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace D500point4
{
    /// <summary>
    /// Textbox_UD_V1.xaml 的互動邏輯
    /// </summary>
    public partial class Textbox_UD_V1 : UserControl
    {
        public Textbox_UD_V1()
        {
            InitializeComponent();
        }
        #region Private_Function
        private List<string> Str_List = new List<string>();
        private List<double> Double_List = new List<double>();
        /// <summary>
        /// Maps typed text to an index. An empty list gives -1. An exact match gives the first
        /// equal position. Otherwise, when the text parses as a double and Double_List has values,
        /// it gives the position of the nearest value, and ties go to the earlier position because
        /// of the strict less-than. For example, with values {1, 2.5, 4}, the input "3" has
        /// distances 2, 0.5 and 1 and gives 1. Failing both, it gives Show_Num, or -1 if the text
        /// equals Old_Str.
        /// </summary>
        private int Str_Num_Enter(string Str)
        {
            int Num = -1;
            if (Str_List.Count == 0)
                return Num;
            else if (Str_List.Contains(Str))
            {
                for (int i = 0; i < Str_List.Count(); i++)
                {
                    if (Str_List[i] == Str)
                    {
                        Num = i;
                        break;
                    }
                }
                // Whatever was typed, the box is reset to the entry at the current Show_Num. Any
                // move comes later, through Show_Num.
                Text_Value.Text = Show_Str();
                return Num;
            }
            else
            {
                if (Double_List.Count > 0)
                {
                    double Str_double = 0;
                    // TryParse uses the current culture, so the decimal separator follows the
                    // system settings.
                    if (double.TryParse(Str, out Str_double))
                    {
                        Num = 0;
                        double Minnum = Math.Abs(Str_double - Double_List[0]);
                        for (int i = 0; i < Double_List.Count; i++)
                        {
                            if (Math.Abs(Str_double - Double_List[i]) < Minnum)
                            {
                                Minnum = Math.Abs(Str_double - Double_List[i]);
                                Num = i;
                            }
                        }
                        Text_Value.Text = Show_Str();
                        return Num;
                    }
                }
                // In this branch an unmatched entry sends back the current position, so the
                // display and Send_Num stay consistent.
                if (Old_Str != Str)
                {
                    Text_Value.Text = Show_Str();
                    return Show_Num;
                }
                else
                    return -1;
            }
        }
        /// <summary>
        /// The entry at Show_Num, or "" while Show_Num is outside the list.
        /// </summary>
        private string Show_Str()
        {
            return (Show_Num >= 0 && Show_Num <= Str_List.Count - 1) ? Str_List[Show_Num] : "";
        }
        #endregion
        #region DependencyProperty
        #region ItemsSource
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable<string>), typeof(Textbox_UD_V1),
            new PropertyMetadata(new PropertyChangedCallback(ItemsSource_Chenge)));

        public IEnumerable<string> ItemsSource
        {
            get { return (IEnumerable<string>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
        public static void ItemsSource_Chenge(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Textbox_UD_V1 Textbox_UD = d as Textbox_UD_V1;
            Textbox_UD.Str_List.Clear();
            // Caches a copy, so later edits to the source reach this control only through
            // CollectionChanged. A null source leaves the list empty.
            Textbox_UD.Str_List = (Textbox_UD.GetValue(ItemsSourceProperty) as IEnumerable<string> ?? new List<string>()).ToList();
            // If the previously kept text exists in the new list, Show_Num jumps to its index.
            // Setting Show_Num runs Show_Num_Change, which updates the text.
            if (Textbox_UD.Str_List.Contains(Textbox_UD.Old_Str))
            {
                Textbox_UD.Show_Num = Textbox_UD.Str_Num_Enter(Textbox_UD.Old_Str);
            }
            else
            {
                // Otherwise only the text is refreshed to the entry at the unchanged Show_Num,
                // which may now be a different string or "" if the new list is shorter.
                if (Textbox_UD.Str_List.Count > 0)
                    Textbox_UD.Text_Value.Text = Textbox_UD.Show_Str();
            }
            // Moves the change subscription from the old collection to the new one, so that only
            // the current source can refresh the cache.
            if (Textbox_UD != null)
                Textbox_UD.OnItemsSourceChanged((IEnumerable<string>)e.OldValue, (IEnumerable<string>)e.NewValue);
        }

        /// <summary>
        /// Unsubscribing from the old source stops a replaced collection from still overwriting
        /// Str_List when it changes.
        /// </summary>
        private void OnItemsSourceChanged(IEnumerable<string> oldValue, IEnumerable<string> newValue)
        {
            INotifyCollectionChanged oldValueINotifyCollectionChanged = oldValue as INotifyCollectionChanged;
            if (oldValueINotifyCollectionChanged != null)
            {
                oldValueINotifyCollectionChanged.CollectionChanged -= NewValueINotifyCollectionChanged_CollectionChanged;
            }

            INotifyCollectionChanged newValueINotifyCollectionChanged = newValue as INotifyCollectionChanged;
            if (newValueINotifyCollectionChanged != null)
            {
                newValueINotifyCollectionChanged.CollectionChanged += NewValueINotifyCollectionChanged_CollectionChanged;
            }
        }

        private void NewValueINotifyCollectionChanged_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Str_List.Clear();
            // The whole list is re-copied for every kind of change, such as an add, remove or
            // reset. The text then shows whatever now sits at Show_Num, or "" past the end.
            Str_List = (this.GetValue(ItemsSourceProperty) as IEnumerable<string>).ToList();
            Text_Value.Text = Show_Str();
        }
        #endregion
        #region Double_ItemsSource
        /// <summary>
        /// Numeric values used only by Str_Num_Enter to resolve typed numbers that match no string.
        /// No collection-change subscription is made, so edits to the source are seen only when the
        /// property itself is replaced.
        /// </summary>
        public static readonly DependencyProperty Double_ItemsSourceProperty = DependencyProperty.Register("Double_ItemsSource", typeof(IEnumerable<double>), typeof(Textbox_UD_V1),
                new PropertyMetadata(new PropertyChangedCallback(Double_ItemsSource_Chenge)));

        public IEnumerable<double> Double_ItemsSource
        {
            get { return (IEnumerable<double>)GetValue(Double_ItemsSourceProperty); }
            set { SetValue(Double_ItemsSourceProperty, value); }
        }
        public static void Double_ItemsSource_Chenge(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Textbox_UD_V1 Textbox_UD = d as Textbox_UD_V1;
            Textbox_UD.Double_List.Clear();
            Textbox_UD.Double_List = (Textbox_UD.GetValue(Double_ItemsSourceProperty) as IEnumerable<double> ?? new List<double>()).ToList();
        }
        #endregion
        #region Send_Num
        /// <summary>
        /// The control's output index. It starts at -1 and is written on focus loss, which can give
        /// -1, and by the step buttons, which only give in-range values.
        /// </summary>
        public static readonly DependencyProperty Send_Num_Property
        = DependencyProperty.Register("Send_Num", typeof(int), typeof(Textbox_UD_V1), new PropertyMetadata(-1));

        public int Send_Num
        {
            get { return (int)(GetValue(Send_Num_Property)); }
            set { SetValue(Send_Num_Property, value); }
        }
        #endregion
        #region Show_Num
        /// <summary>
        /// The displayed index. The default of -1 shows nothing until a valid index is set.
        /// </summary>
        public static readonly DependencyProperty Show_Num_Property =
            DependencyProperty.Register("Show_Num", typeof(int), typeof(Textbox_UD_V1), new PropertyMetadata(-1, Show_Num_Change_P));

        public int Show_Num
        {
            get { return (int)(GetValue(Show_Num_Property)); }
            set { SetValue(Show_Num_Property, value); }
        }
        public static void Show_Num_Change_P(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Textbox_UD_V1).Show_Num_Change();
        }
        public void Show_Num_Change()
        {
            // A negative index or an empty list leaves the text as it is.
            if (Show_Num < 0 || Str_List.Count == 0)
                return;
            // An index past the end is clamped to the last entry. For example, with 3 entries, 7
            // becomes 2. That write re-enters this method and shows entry 2.
            if (Show_Num > Str_List.Count - 1)
                Show_Num = Str_List.Count - 1;
            Text_Value.Text = Str_List[Show_Num];
        }
        #endregion
        #region Value_Change_Event
        /// <summary>
        /// Raised after each write to Send_Num, including a -1 result from typed text. It bubbles,
        /// so an ancestor can handle it and read Send_Num from the source control.
        /// </summary>
        public static readonly RoutedEvent Value_Change_Event = EventManager.RegisterRoutedEvent("Value_Change_Event", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventArgs<object>), typeof(Textbox_UD_V1));

        public event RoutedEventHandler Value_Change
        {
            add { this.AddHandler(Value_Change_Event, value); }
            remove { this.RemoveHandler(Value_Change_Event, value); }
        }
        #endregion
        #region Textbox_Width
        /// <summary>
        /// A property-changed callback does not run for a default value, so the text box keeps its
        /// XAML width until Textbox_Width is actually set.
        /// </summary>
        public static readonly DependencyProperty Textbox_Width_Property
           = DependencyProperty.Register("Textbox_Width", typeof(int), typeof(Textbox_UD_V1), new PropertyMetadata(80, Textbox_Width_Change_P));

        public int Textbox_Width
        {
            get { return (int)GetValue(Textbox_Width_Property); }
            set { SetValue(Textbox_Width_Property, value); }
        }
        public static void Textbox_Width_Change_P(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Textbox_UD_V1).Textbox_Width_Change();
        }
        public void Textbox_Width_Change()
        {
            Text_Value.Width = Textbox_Width;
        }
        #endregion
        #region Is_Enter_By_Key
        /// <summary>
        /// When false, the text box is read-only and only the buttons pick entries. As with the
        /// width, the default alone does not run the callback.
        /// </summary>
        public static readonly DependencyProperty Is_Enter_By_Key_Property
           = DependencyProperty.Register("Is_Enter_By_Key", typeof(bool), typeof(Textbox_UD_V1), new PropertyMetadata(false, Is_Enter_By_Key_Change_P));

        public bool Is_Enter_By_Key
        {
            get { return (bool)GetValue(Is_Enter_By_Key_Property); }
            set { SetValue(Is_Enter_By_Key_Property, value); }
        }
        public static void Is_Enter_By_Key_Change_P(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Textbox_UD_V1).Is_Enter_By_Key_Change();
        }
        public void Is_Enter_By_Key_Change()
        {
            Text_Value.IsReadOnly = !Is_Enter_By_Key;
        }
        #endregion
        #endregion        
        #region Control Function
        /// <summary>
        /// Used as the reference text: Str_Num_Enter returns -1 when the typed text equals it, and
        /// a new ItemsSource jumps to it when the list contains it.
        /// </summary>
        private string Old_Str = "";
        private void Enter_Text_Value(object sender, KeyEventArgs e)
        {
            // Enter commits by moving focus away. The text is resolved only in the LostFocus
            // handler, so both paths share one code path.
            if (e.Key == Key.Enter)
            {
                For_Lost_Focus.Focus();
            }
        }
        private void Lost_Focus_Text_Value(object sender, RoutedEventArgs e)
        {
            Send_Num = Str_Num_Enter(Text_Value.Text);
            RoutedEventArgs args = new RoutedEventArgs(Value_Change_Event, this);
            RaiseEvent(args);
        }
        private void Send_Num_Change(int Num)
        {
            // Steps that leave the list are dropped silently, and no event is raised. For example,
            // at the last entry "up" does nothing. With Show_Num at -1, "up" sends 0.
            if (Num > Str_List.Count - 1)
                return;
            if (Num < 0)
                return;
            Send_Num = Num;
            RoutedEventArgs args = new RoutedEventArgs(Value_Change_Event, this);
            RaiseEvent(args);
        }

        private void Text_Value_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Text_Value.SelectAll();
        }
        /// <summary>
        /// Read by the repeat worker on every repeat, so it follows the most recently pressed
        /// button.
        /// </summary>
        private bool UP_OR_DOWN = true;
        private bool Is_Pressed = false;
        /// <summary>
        /// Counts presses, so the worker of an earlier press stops once a new press begins.
        /// </summary>
        private int Press_Count = 0;
        private void Button_Set_Value(object sender, MouseButtonEventArgs e)
        {
            // The button's Tag string selects the direction, and any tag other than "up" counts as
            // down.
            if ((string)(sender as Button).Tag == "up")
            {
                UP_OR_DOWN = true;
                // The first step happens at once. Repetition starts only if the button is still
                // held after 500 ms.
                Send_Num_Change(Show_Num + 1);
            }
            else
            {
                UP_OR_DOWN = false;
                Send_Num_Change(Show_Num - 1);
            }
            Is_Pressed = true;
            int press = ++Press_Count;
            Task.Factory.StartNew(() =>
            {
                System.Threading.Thread.Sleep(500);
                while (Is_Pressed && press == Press_Count)
                {
                    // The 250 ms wait between repeats is split into five 50 ms sleeps, so a
                    // release is noticed within about 50 ms.
                    for (int i = 0; i < 5; i++)
                    {
                        System.Threading.Thread.Sleep(50);
                        if (!Is_Pressed)
                        {
                            break;
                        }

                    }
                    // Rechecked after the wait, so a release or a newer press during the sleep
                    // sends no extra step.
                    if (Is_Pressed && press == Press_Count)
                    {
                        if (UP_OR_DOWN)
                        {
                            // Invoke is needed because Send_Num and RaiseEvent touch dependency
                            // objects owned by the UI thread. Show_Num is read at that moment, so
                            // if no one updates Show_Num, every repeat sends the same index.
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                Send_Num_Change(Show_Num + 1);

                            }));
                        }
                        else
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                Send_Num_Change(Show_Num - 1);
                            }));
                        }
                    }
                }
            });
        }
        private void Value_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing this flag ends the repeat loop of the current worker on its next check.
            Is_Pressed = false;
        }
        #endregion
    }
}
