/*
 * A preset list row whose look is driven by three bool dependency properties, IsEditting, IsHover
 * and IsSelected. Each property has a static change callback that shows or hides one overlay
 * element, and IsHover and IsSelected also set the background. Mouse handlers feed these
 * properties: entering and leaving set IsHover, a click toggles IsSelected, and a click on the
 * edit element sets IsEditting. Both hover and selection paint the row teal (0, 169, 154). Only
 * leaving the row restores the dark colour, so a selected row turns dark once the pointer leaves.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace D500point4
{
    public partial class PresetListItem : UserControl
    {
        /// <summary>
        /// All three properties default to false, so each overlay starts in the state given in XAML
        /// until a change fires its callback.
        /// </summary>
        public static readonly DependencyProperty IsEdittingProperty = DependencyProperty.Register("IsEditting", typeof(bool), typeof(PresetListItem), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, onIsEdittingPropertyChange));
        public static readonly DependencyProperty IsHoverProperty = DependencyProperty.Register("IsHover", typeof(bool), typeof(PresetListItem), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, onIsHoverChange));
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(PresetListItem), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, onIsSelectedChange));

        public PresetListItem()
        {
            InitializeComponent();
            // With the control as its own data context, path bindings, including the ones below,
            // resolve against its own properties.
            this.DataContext = this;
            this.SetBinding(IsSelectedProperty, "IsSelected");
            this.SetBinding(IsHoverProperty, "IsHover");
            this.SetBinding(IsSelectedProperty, "IsSelected");
        }

        public bool IsEditting
        {
            get { return (bool)GetValue(IsEdittingProperty); }
            set { SetValue(IsEdittingProperty, value); }
        }

        /// <summary>
        /// As in the other callbacks, the as-cast with a null check does nothing for any
        /// DependencyObject that is not a PresetListItem. Hidden keeps the edit element's layout
        /// space.
        /// </summary>
        private static void onIsEdittingPropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            PresetListItem item = obj as PresetListItem;
            if (item != null)
            {
                if ((bool)args.NewValue)
                {
                    item.presets_edit.Visibility = Visibility.Visible;
                }
                else
                {
                    item.presets_edit.Visibility = Visibility.Hidden;
                }
            }
        }

        public bool IsHover
        {
            get { return (bool)GetValue(IsHoverProperty); }
            set { SetValue(IsHoverProperty, value); }
        }

        private static void onIsHoverChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            PresetListItem item = obj as PresetListItem;
            if (item != null)
            {
                if ((bool)args.NewValue)
                {
                    // While hovered, the row shows presets_unSelect whether or not it is selected.
                    item.presets_unSelect.Visibility = Visibility.Visible;
                    item.Background = new SolidColorBrush(Color.FromRgb(0, 169, 154));
                }
                else
                {
                    // Leaving also ends editing, which hides the edit glyph, and restores the dark
                    // base colour (22, 22, 21), the same as #161615 in XAML, whatever IsSelected is.
                    item.presets_unSelect.Visibility = Visibility.Hidden;
                    item.IsEditting = false;
                    item.Background = new SolidColorBrush(Color.FromRgb(22, 22, 21));
                }
            }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        private static void onIsSelectedChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            PresetListItem item = obj as PresetListItem;
            if (item != null)
            {
                if ((bool)args.NewValue)
                {
                    item.presets_select.Visibility = Visibility.Visible;
                    item.Background = new SolidColorBrush(Color.FromRgb(0, 169, 154));
                }
                else
                {
                    // Deselecting only hides presets_select and leaves the background alone. The
                    // row is under the pointer when clicked, so it stays teal until MouseLeave.
                    item.presets_select.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Nothing here clears IsEditting; only the hover-off callback sets it back to false.
        /// </summary>
        private void presets_edit_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.IsEditting = true;
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Each mouse down flips only this row's selection, so a second click deselects it;
            // other rows are not touched.
            this.IsSelected = (IsSelected == true) ? false : true;
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            this.IsHover = true;
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            this.IsHover = false;
        }
    }
}
