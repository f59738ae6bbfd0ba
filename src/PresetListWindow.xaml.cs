/*
 * Drives a window that lists 8 factory presets and 16 user presets, and sends preset commands
 * through the shared Data singleton. The constructor looks up each row's XAML elements by numbered
 * names, stores them in parallel arrays indexed from 0 and attaches the hover, click and rename
 * handlers. Tags tell the handlers which row fired: factory row Tags are used as the index
 * directly, while user row Tags are 1-based and have 1 subtracted. The handlers share
 * selectedIndex, dselectedIndex, the selection flags, isSingleSelect and old_presetsNames, which
 * holds each row's last confirmed name. Every command button shows the running indicator, and it
 * is hidden again only by updatePresetsName, the two save-to-file methods or the
 * dependency-property-free constructor path when disconnected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using System.ComponentModel;
using System.Threading;
using CommLibrary;

namespace D500point4
{
    /// <summary>
    /// PresetListWindow.xaml 的交互逻辑
    /// </summary>

    public partial class PresetListWindow : Window 
    {

        /// <summary>
        /// Registered with ScrollViewer as owner type, so its change callback can run for a
        /// ScrollViewer. The constructor binds it to the factory radio button's IsChecked. The
        /// default is true, and the callback runs only when the value changes.
        /// </summary>
        public static readonly DependencyProperty DefalutPresetListVisibilityProperty = DependencyProperty.Register(
          "DefalutPresetListVisibility", typeof(bool), typeof(ScrollViewer), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, onGridVisibilityChange));

        /// <summary>
        /// Bound on both preset control Borders, each to its own radio button's IsChecked. Its
        /// callback uses Hidden rather than Collapsed, so a hidden Border keeps its layout space.
        /// </summary>
        public static readonly DependencyProperty PresetControlListVisibilityProperty = DependencyProperty.Register(
            "PresetControlListVisibility", typeof(bool), typeof(Border), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, onPresetControlListVisibilityChange));
        
        /// <summary>
        /// Works the same way as the factory list property, but is bound to the user radio button's
        /// IsChecked.
        /// </summary>
        public static readonly DependencyProperty UserPresetListVisibilityProperty = DependencyProperty.Register(
            "UserPresetListVisibility", typeof(bool), typeof(ScrollViewer), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, onScrollViewerVisibilityChange));
        
        /// <summary>
        /// The wrapper reads and writes the value on the window itself, while the constructor's
        /// bindings set the property on the list and control elements.
        /// </summary>
        public bool DefalutPresetListVisibility
        {
            get
            {
                return (bool)GetValue(DefalutPresetListVisibilityProperty);
            }
            set
            {
                SetValue(DefalutPresetListVisibilityProperty, value);
            }
        }
        public bool PresetControlListVisibility
        {
            get
            {
                return (bool)GetValue(PresetControlListVisibilityProperty);
            }
            set
            {
                SetValue(PresetControlListVisibilityProperty, value);
            }
        }
        public bool UserPresetListVisibility
        {
            get
            {
                return (bool)GetValue(UserPresetListVisibilityProperty);
            }
            set
            {
                SetValue(UserPresetListVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Writes whatever data.receiveAllPresets holds at the time of the call. Whether or not the
        /// dialog is cancelled, it resets data.isReadEnd and hides the running indicator, so it
        /// must run on the window's dispatcher thread.
        /// </summary>
        public void saveAsAllPresetsFile()
        {
           
            saveAllPresetsFD.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
         
            saveAllPresetsFD.Filter = "All Preset File|*.allpreset|All File|*.*";
            saveAllPresetsFD.OverwritePrompt = true;
            bool? result = saveAllPresetsFD.ShowDialog();
            if (result == true)
            {
                string path = saveAllPresetsFD.FileName;
                // The file gets the received bytes as they are. importAllBtn_Click accepts only a
                // file of exactly 4944 bytes, so a file written from a buffer of any other size
                // cannot be imported back.
                IOBinaryOperation.WriteBinaryToFile(path, data.receiveAllPresets);
            }
            data.isReadEnd = false;
            running.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Works like saveAsAllPresetsFile, but uses the per-window exportFD and
        /// data.receiveSinglePresets, and leaves data.isReadEnd alone.
        /// </summary>
        public void saveAsSinglePresetsFile()
        {

            exportFD.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
            exportFD.Filter = "Preset File|*.preset|Single File|*.*";
            exportFD.OverwritePrompt = true;
            bool? result = exportFD.ShowDialog();
            if (result == true)
            {
                string path = exportFD.FileName;
                IOBinaryOperation.WriteBinaryToFile(path, data.receiveSinglePresets);
            }
            running.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Refreshes all 16 user names from data.presetsName_string. The work is queued onto the
        /// dispatcher, so this can be called from a non-UI thread.
        /// </summary>
        public void updatePresetsName()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                for (int i = 0; i < 16; i++)
                {
                    // A null slot falls back to a generated name. For example, index 0 becomes
                    // "preset1", which matches the names the constructor seeds.
                    if (data.presetsName_string[i] != null)
                    {
                        old_presetsNames[i] = data.presetsName_string[i];
                        // Setting Text raises TextChanged, which shows the cancel and confirm
                        // marks. The changingPresetName(i,false) call right after it hides them
                        // again and locks the box, so that order must be kept.
                        presetsName_tbs[i].Text = old_presetsNames[i];
                        changingPresetName(i,false);
                    }
                    else
                    {
                        // The constructor already fills old_presetsNames with 16 entries, so
                        // writing to old_presetsNames[i] by index is valid here.
                        if (old_presetsNames.Count != 0)
                        {
                            old_presetsNames[i] = "preset" + (i + 1);
                        }
                        else
                        {
                            old_presetsNames.Add("preset" + i);
                        }
                        presetsName_tbs[i].Text = old_presetsNames[i];
                        changingPresetName(i,false);
                    }
                    // Clears only the selection flags and does not repaint the borders or the
                    // select marks.
                    presetsIsSelect[i] = false;
                }
                // Hides the running indicator once the queued refresh has finished.
                running.Visibility = Visibility.Collapsed;
            }));
        }

        /// <summary>
        /// Number of factory preset rows. The user rows are fixed at 16 by the literal sizes used
        /// throughout the class.
        /// </summary>
        private const int dpresetsCount = 8;
        /// <summary>
        /// Index of the last factory row that was selected. Deselecting a row does not reset it;
        /// dLoad is hidden instead.
        /// </summary>
        private int dselectedIndex = 0;
        /// <summary>
        /// Index of the user row that the single-preset buttons act on. It is set only when a row
        /// is selected and is kept after that row is deselected.
        /// </summary>
        private int selectedIndex = 0;
        /// <summary>
        /// False while the "select all" mode from mutipleChoice_MouseDown is on.
        /// </summary>
        private bool isSingleSelect = true;
        private Border[] borders;
        private TextBlock[] cancel_Btns;
        private TextBlock[] confirm_Btns;
        private Data data;
        private TextBlock[] edit_tbs;
        private MainWindow mainWin;
        /// <summary>
        /// Filled by importAllBtn_Click with sixteen 309-byte chunks of an all-preset file, and
        /// cleared before each import.
        /// </summary>
        public List<byte[]> sendPresetList = new List<byte[]>();
        /// <summary>
        /// The last confirmed name of each user row. Cancel, Escape and focus loss restore the text
        /// box from it, and confirm and Return overwrite it.
        /// </summary>
        private List<string> old_presetsNames;
        /// <summary>
        /// The factory-row arrays are sized by dpresetsCount here. The user-row arrays are
        /// allocated in the constructor.
        /// </summary>
        private Border[] dborders = new Border[dpresetsCount];
        private bool[] dpresetsIsSelect = new bool[dpresetsCount];
        private TextBlock[] dselect_tbs = new TextBlock[dpresetsCount];
        private TextBlock[] dunselect_tbs = new TextBlock[dpresetsCount];
        private bool[] presetsIsSelect;
        private TextBox[] presetsName_tbs;
        private TextBlock[] select_tbs;
        private TextBlock[] unselect_tbs;
        /// <summary>
        /// The dialogs for importing, saving all presets and sending all presets are static, so
        /// every instance of this window shares them; exportFD belongs to each window.
        /// </summary>
        private static OpenFileDialog importFD = new OpenFileDialog();
        private SaveFileDialog exportFD = new SaveFileDialog();
        private static SaveFileDialog saveAllPresetsFD = new SaveFileDialog();
        private static OpenFileDialog sendAllPresetsFD = new OpenFileDialog();

        /// <summary>
        /// The caller supplies its MainWindow so that Window_Closing can re-enable it.
        /// </summary>
        public PresetListWindow(MainWindow mainWindow)
        {
            // Data is fetched before InitializeComponent, so data.FactoryPresetNames is ready when
            // the factory names are filled in below.
            data = Data.getInstance();
            InitializeComponent();
            mainWin = mainWindow;
            unselect_tbs = new TextBlock[16];
            select_tbs = new TextBlock[16];
            edit_tbs = new TextBlock[16];
            presetsName_tbs = new TextBox[16];
            cancel_Btns = new TextBlock[16];
            confirm_Btns = new TextBlock[16];
            borders = new Border[16];
            old_presetsNames = new List<string>();
            presetsIsSelect = new bool[16];

            // Factory rows use names with 0-based numbers such as "dborder0". If any element is
            // missing, FindName returns null and the cast or the handler attach throws.
            for (int i = 0; i < dpresetsCount; i++)
            {
                var dunselected_tb = (TextBlock)FindName("dpresets" + i + "_unSelect");
                dunselect_tbs[i] = dunselected_tb;

                var dselected_tb = (TextBlock)FindName("dpresets" + i + "_select");
                dselect_tbs[i] = dselected_tb;

                var dborder = (Border)FindName("dborder" + i);
                dborders[i] = dborder;
                dpresetsIsSelect[i] = false;

                var dfactoryPresetNames_tb = (TextBox)FindName("factoryPresetName" + i);
                // data.FactoryPresetNames must hold at least dpresetsCount entries.
                dfactoryPresetNames_tb.Text = data.FactoryPresetNames[i];


                
                dborder.MouseEnter += DBorder_MouseEnter;
                dborder.MouseLeave += DBorder_MouseLeave;
                dborder.MouseUp += DBorder_MouseUp;
            }
            // User rows run from 1 to 16 to match XAML names such as "border1" and
            // "presets1_name". Each array slot is i - 1.
            for (int i = 1; i < 17; i++)
            {
                // Seeds "preset1" through "preset16", so old_presetsNames always has 16 entries
                // afterwards.
                old_presetsNames.Add("preset" + i);
                presetsIsSelect[i - 1] = false;
                var border = (Border)FindName("border" + i);
                borders[i - 1] = border;
                border.MouseEnter += Border_MouseEnter;
                border.MouseLeave += Border_MouseLeave;
                border.MouseUp += Border_MouseUp;
                var unselect_tb = (TextBlock)FindName("presets" + i + "_unSelect");
                unselect_tbs[i - 1] = unselect_tb;
                var select_tb = (TextBlock)FindName("presets" + i + "_select");
                select_tbs[i - 1] = select_tb;

                var edit_tb = (TextBlock)FindName("presets" + i + "_edit");
                edit_tbs[i - 1] = edit_tb;
                edit_tb.MouseUp += Edit_tb_MouseUp;

                var presetsName_tb = (TextBox)FindName("presets" + i + "_name");
                presetsName_tbs[i - 1] = presetsName_tb;
                presetsName_tb.TextChanged += PresetsName_tb_TextChanged;
                presetsName_tb.KeyUp += PresetsName_tb_KeyUp;
                presetsName_tb.LostFocus += PresetsName_tb_LostFocus;

                var cancel_btn = (TextBlock)FindName("presets" + i + "_cancel");
                cancel_Btns[i - 1] = cancel_btn;
                cancel_btn.MouseDown += Cancel_tb_MouseDown;

                var confirm_btn = (TextBlock)FindName("presets" + i + "_confirm");
                confirm_Btns[i - 1] = confirm_btn;
                confirm_btn.MouseDown += Confirm_tb_MouseDown;
            }
            // While a client connection exists, the running indicator starts visible and the
            // action buttons are enabled. Without a connection, the indicator is hidden and every
            // action button is disabled.
            if (MainWindow.gCilent().isConnected() == true)
            {
                running.Visibility = Visibility.Visible;
                importBtn.IsEnabled = true;
                exportBtn.IsEnabled = true;
                importAllBtn.IsEnabled = true;
                exportAllBtn.IsEnabled = true;
                deleteAllBtn.IsEnabled = true;
                deleteBtn.IsEnabled = true;
                saveBtn.IsEnabled = true;
                loadBtn.IsEnabled = true;

            }
            else
            {
                running.Visibility = Visibility.Collapsed;
                importBtn.IsEnabled = false;
                exportBtn.IsEnabled = false;
                importAllBtn.IsEnabled = false;
                exportAllBtn.IsEnabled = false;
                deleteAllBtn.IsEnabled = false;
                deleteBtn.IsEnabled = false;
                saveBtn.IsEnabled = false;
                loadBtn.IsEnabled = false;
            }

            // Each list and control panel uses its radio button as DataContext, so the "IsChecked"
            // binding path resolves against that radio button and drives the visibility callbacks.
            defaultPresetList.DataContext = defaultPresetRadioBtn;
            defaultPresetList.SetBinding(DefalutPresetListVisibilityProperty, "IsChecked");
            userPresetList.DataContext = userPresetRadioBtn;
            userPresetList.SetBinding(UserPresetListVisibilityProperty, "IsChecked");
            defaultPresetControl.DataContext = defaultPresetRadioBtn;
            defaultPresetControl.SetBinding(PresetControlListVisibilityProperty, "IsChecked");
            userPresetControl.DataContext = userPresetRadioBtn;
            userPresetControl.SetBinding(PresetControlListVisibilityProperty, "IsChecked");
        }

        /// <summary>
        /// Maps true to Visible and false to Collapsed. An object that is not a ScrollViewer is
        /// ignored.
        /// </summary>
        private static void onGridVisibilityChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var grid = obj as ScrollViewer;
            if (grid != null)
            {
                if ((bool)args.NewValue)
                    grid.Visibility = Visibility.Visible;
                else
                    grid.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Maps true to Visible and false to Hidden, and only for Border instances.
        /// </summary>
        private static void onPresetControlListVisibilityChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var grid = obj as Border;
            if (grid != null)
            {
                if ((bool)args.NewValue)
                    grid.Visibility = Visibility.Visible;
                else
                    grid.Visibility = Visibility.Hidden;
            }
        }

        private static void onScrollViewerVisibilityChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var scrViewer = obj as ScrollViewer;
            if (scrViewer != null)
            {
                if ((bool)args.NewValue)
                    scrViewer.Visibility = Visibility.Visible;
                else
                    scrViewer.Visibility = Visibility.Collapsed;
            }
        }
        #region borderControl

        /// <summary>
        /// Factory row Tags are 0-based and are used directly as the array index. Hovering always
        /// paints the row teal, whatever its selection state.
        /// </summary>
        private void DBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            var dborder = sender as Border;
            dborder.Background = new SolidColorBrush(Color.FromRgb(0, 169, 157));
            // Int32.Parse throws if a Tag is missing or not numeric.
            int i = Int32.Parse(dborder.Tag.ToString());
            dunselect_tbs[i].Visibility = Visibility.Visible;
           
        }

        /// <summary>
        /// A selected row keeps its teal background. The hover mark is hidden either way.
        /// </summary>
        private void DBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            var dborder = sender as Border;
            int i = Int32.Parse(dborder.Tag.ToString());
            if (dpresetsIsSelect[i] == false)
            {
                dborder.Background = new SolidColorBrush(Color.FromRgb(22, 22, 21));
               // Sets the whole element's Opacity, so child text fades as well. The other resets
               // in this class set the brush's opacity instead.
               dborder.Opacity = 0.9;
            }
           
            dunselect_tbs[i].Visibility = Visibility.Hidden;
           
        }

        /// <summary>
        /// Toggles the clicked factory row. isDSelectedSingleBorder makes the selection exclusive.
        /// </summary>
        private void DBorder_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var dborder = sender as Border;
            int i = Int32.Parse(dborder.Tag.ToString());
            isDSelectedSingleBorder(i, !dpresetsIsSelect[i]);
        }


        /// <summary>
        /// User row Tags are 1-based. For example, Tag "3" gives index 2.
        /// </summary>
        private void Cancel_tb_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marks the MouseDown as handled so it does not bubble on to the row's parent
            // elements.
            e.Handled = true;
            var textBlock = sender as TextBlock;
            int index = Int32.Parse(textBlock.Tag.ToString()) - 1;
            // Restoring Text raises TextChanged, which shows both marks again. The following lines
            // hide them, so they must come after this assignment.
            presetsName_tbs[index].Text = old_presetsNames[index];
            textBlock.Visibility = Visibility.Hidden;
            presetsName_tbs[index].IsEnabled = false;
            confirm_Btns[index].Visibility = Visibility.Hidden;
            edit_tbs[index].Visibility = Visibility.Visible;
        }

        /// <summary>
        /// isChanging true shows the cancel and confirm marks. isChanging false drops any
        /// unconfirmed edit by restoring the last confirmed name and locks the box.
        /// </summary>
        private void changingPresetName(int index, bool isChanging)
        {

            if (isChanging)
            {
                cancel_Btns[index].Visibility = Visibility.Visible;
                confirm_Btns[index].Visibility = Visibility.Visible;
                
            }
            else
            {
                // The summary above already says what this branch does. Text is assigned before
                // the marks are hidden because the assignment itself raises TextChanged and shows
                // them.
                presetsName_tbs[index].Text = old_presetsNames[index];
                presetsName_tbs[index].IsEnabled = false;
                edit_tbs[index].Visibility = Visibility.Hidden;
                confirm_Btns[index].Visibility = Visibility.Hidden;
                cancel_Btns[index].Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Commits the edit locally and on the device. It stores the text in old_presetsNames and
        /// data.presetsName_string, then sends the set-name command for this index.
        /// </summary>
        private void Confirm_tb_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            var textBlock = sender as TextBlock;
            int index = Int32.Parse(textBlock.Tag.ToString()) - 1;
            // Text is not changed here, so no TextChanged fires and the marks stay hidden.
            old_presetsNames[index] = presetsName_tbs[index].Text;
            textBlock.Visibility = Visibility.Hidden;
            presetsName_tbs[index].IsEnabled = false;
            cancel_Btns[index].Visibility = Visibility.Hidden;
            edit_tbs[index].Visibility = Visibility.Visible;
            data.presetsName_string[index] = presetsName_tbs[index].Text;
            data.sendCMD_setPresetsName(index);
            running.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Editing starts only while connected. The current text is saved as the name that cancel,
        /// Escape or focus loss will restore.
        /// </summary>
        private void Edit_tb_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (MainWindow.gCilent().isConnected() == true)
            {
                Debug.WriteLine(" Edit_tb_MouseUp ");
                var textBlock = sender as TextBlock;
                int index = Int32.Parse(textBlock.Tag.ToString()) - 1;
                old_presetsNames[index] = presetsName_tbs[index].Text;
                textBlock.Visibility = Visibility.Hidden;
                presetsName_tbs[index].IsEnabled = true;
                presetsName_tbs[index].Focus();
            }
        }
        /// <summary>
        /// Handles keyboard shortcuts for the name box.
        /// </summary>
        private void PresetsName_tb_KeyUp(object sender, KeyEventArgs e)
        {
            // Return keeps the typed text as the confirmed name in old_presetsNames only. Unlike
            // the confirm mark, it does not write to data or send any command.
            if(e.Key.ToString() == "Return")
            {
                var textBox = sender as TextBox;
                int index = Int32.Parse(textBox.Tag.ToString()) - 1;
                old_presetsNames[index] = presetsName_tbs[index].Text;
                textBox.IsEnabled = false;
                textBox.Background = System.Windows.Media.Brushes.Transparent;
                cancel_Btns[index].Visibility = Visibility.Hidden;
                edit_tbs[index].Visibility = Visibility.Visible; 
             }
            if(e.Key.ToString() == "Escape")
            {
                var textBox = sender as TextBox;
                int index = Int32.Parse(textBox.Tag.ToString()) - 1;
                // Restoring Text raises TextChanged and shows both marks. The cancel mark is
                // hidden afterwards.
                textBox.Text = old_presetsNames[index];
                textBox.IsEnabled = false;
                textBox.Background = System.Windows.Media.Brushes.Transparent;
                cancel_Btns[index].Visibility = Visibility.Hidden;
                edit_tbs[index].Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// When the box loses focus, any text not yet copied to old_presetsNames is dropped. Text
        /// committed with Return survives because it already matches.
        /// </summary>
        private void PresetsName_tb_LostFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            int index = Int32.Parse(textBox.Tag.ToString()) - 1;
            changingPresetName(index, false);
        }
        /// <summary>
        /// Every change to Text, including ones made by code, shows the cancel and confirm marks.
        /// </summary>
        private void PresetsName_tb_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            int index = Int32.Parse(textBox.Tag.ToString()) - 1;
            changingPresetName(index, true);
        }

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            // While all rows are selected isSingleSelect is false, and hover and click on rows do
            // nothing.
            if (isSingleSelect)
            {
                var border = sender as Border;
                border.Background = new SolidColorBrush(Color.FromRgb(0, 169, 157));
                int index = Int32.Parse(border.Tag.ToString()) - 1;
                // The edit mark appears on hover only when it is hidden and the box is locked, so
                // it stays away while a name is being typed.
                if (edit_tbs[index].Visibility ==
                    Visibility.Hidden && presetsName_tbs[index].IsEnabled == false)
                {
                    edit_tbs[index].Visibility = Visibility.Visible;
                }
                unselect_tbs[index].Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The teal background is kept while the row is selected or its name box is being edited.
        /// Both hover marks are always hidden.
        /// </summary>
        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            if (isSingleSelect)
            {

                var border = sender as Border;
                int index = Int32.Parse(border.Tag.ToString()) - 1;
                if (presetsIsSelect[index] == false && presetsName_tbs[index].IsEnabled == false)
                {
                    border.Background = new SolidColorBrush(Color.FromRgb(22, 22, 21));
                    border.Background.Opacity = 0.9;
                }

                unselect_tbs[index].Visibility = Visibility.Hidden;
                edit_tbs[index].Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Handles selection clicks on user rows while isSingleSelect is true.
        /// </summary>
        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
           
            if (isSingleSelect == true)
            {
                var border = sender as Border;
                int index = Int32.Parse(border.Tag.ToString()) - 1;
                // A click on an unselected row, or on a row whose name is being edited, selects
                // it. A click on a row that is already selected and locked deselects it.
                if (presetsIsSelect[index] == false || presetsName_tbs[index].IsEnabled == true)
                {
                    // Deselects every other row and reverts its unconfirmed name, which gives
                    // radio-like behaviour. For example, if row 5 was selected and row 3 (Tag "3")
                    // is clicked, index 4 is cleared and then index 2 is selected.
                    for (int i = 0; i < 16; i++)
                    {
                        if (i != index)
                        {
                            isSelectedSingleBorder(i, false);
                            changingPresetName(i,false);
                        }
                    }

                    // Must come after the loop, because each deselect in the loop collapses the
                    // shared action buttons and this call makes them visible again.
                    isSelectedSingleBorder(index, true);
                }
                else
                {
                    // The pointer is still over the row, so the hover mark is shown again after
                    // the deselect hides it.
                    isSelectedSingleBorder(index, false);
                    unselect_tbs[index].Visibility = Visibility.Visible;
                    
                }
            }
        }
        #endregion

        //Single preset Border
        #region borderEvent
        private void isDSelectedSingleBorder(int index, bool isSelected)
        {
            // Selecting a factory row clears the others and shows dLoad. Deselecting hides dLoad,
            // so dLoad is visible only while a factory row is selected.
            if (isSelected == true)
            {
                dselectedIndex = index;
                dpresetsIsSelect[index] = true;
                dunselect_tbs[index].Visibility = Visibility.Hidden;

                dselect_tbs[index].Visibility = Visibility.Visible;
                dborders[index].Background = new SolidColorBrush(Color.FromRgb(0, 169, 157));
                dLoad.Visibility = Visibility.Visible;
                // The other rows get their select marks hidden and are repainted dark. Their hover
                // marks are left as they are.
                for (int i = 0; i < dpresetsCount; i++)
                {
                    if (i != index)
                    {
                        dpresetsIsSelect[i] = false;
                        dselect_tbs[i].Visibility = Visibility.Hidden;
                        dborders[i].Background =
                            new SolidColorBrush(Color.FromRgb(22, 22, 21));
                        dborders[i].Background.Opacity = 0.9;
                    
                    }
                }
            }
            else
            {
            
                dselect_tbs[index].Visibility = Visibility.Hidden;
                dunselect_tbs[index].Visibility = Visibility.Hidden;
                dborders[index].Background = new SolidColorBrush(Color.FromRgb(22, 22, 21));
                dborders[index].Background.Opacity = 0.9;
                dpresetsIsSelect[index] = false;
                dLoad.Visibility = Visibility.Hidden;
            }
        }


        //Single preset Border
        private void isSelectedSingleBorder(int index, bool isSelected)
        {
            // An index of -1 collapses the single-preset action buttons without touching any row.
            // mutipleChoice_MouseDown uses it.
            if (index == -1)
            {
                importBtn.Visibility = Visibility.Collapsed;
                exportBtn.Visibility = Visibility.Collapsed;
                saveBtn.Visibility = Visibility.Collapsed;
                loadBtn.Visibility = Visibility.Collapsed;
                deleteBtn.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (isSelected == true)
                {
                    // Selecting a row does not clear the other rows; Border_MouseUp does that
                    // before calling this.
                    selectedIndex = index;
                    importBtn.Visibility = Visibility.Visible;
                    exportBtn.Visibility = Visibility.Visible;
                    saveBtn.Visibility = Visibility.Visible;
                    loadBtn.Visibility = Visibility.Visible;
                    deleteBtn.Visibility = Visibility.Visible;
                    presetsIsSelect[index] = true;
                    unselect_tbs[index].Visibility = Visibility.Hidden;
                    select_tbs[index].Visibility = Visibility.Visible;
                    borders[index].Background = new SolidColorBrush(Color.FromRgb(0, 169, 157));
                }
                else
                {
                    // Deselecting any row collapses the shared action buttons, even if another row
                    // is still marked selected.
                    importBtn.Visibility = Visibility.Collapsed;
                    exportBtn.Visibility = Visibility.Collapsed;
                    saveBtn.Visibility = Visibility.Collapsed;
                    loadBtn.Visibility = Visibility.Collapsed;
                    deleteBtn.Visibility = Visibility.Collapsed;
                    select_tbs[index].Visibility = Visibility.Hidden;
                    unselect_tbs[index].Visibility = Visibility.Hidden;
                    borders[index].Background = new SolidColorBrush(Color.FromRgb(22, 22, 21));
                    borders[index].Background.Opacity = 0.9;
                    presetsIsSelect[index] = false;
                }
            }
        }
        #endregion

        #region btnEvent

        /// <summary>
        /// Toggles between single-row mode and all-rows mode.
        /// </summary>
        private void mutipleChoice_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Hides the single-preset buttons in both directions, because neither mode has a
            // single row selected afterwards.
            isSelectedSingleBorder(-1, false);
            if (isSingleSelect == true)
            {
                importAllBtn.Visibility = Visibility.Visible;
                exportAllBtn.Visibility = Visibility.Visible;
                deleteAllBtn.Visibility = Visibility.Collapsed;
                for (int i = 0; i < 16; i++)
                {
                    unselect_tbs[i].Visibility = Visibility.Hidden;
                    select_tbs[i].Visibility = Visibility.Visible;
                    // Paints every row as selected. The hover and click handlers ignore rows while
                    // isSingleSelect is false.
                    borders[i].Background = new SolidColorBrush(Color.FromRgb(0, 169, 154));
                    presetsIsSelect[i] = true;
                    // A name that is still being edited is reverted to its confirmed value and
                    // locked.
                    if (presetsName_tbs[i].IsEnabled == true)
                    {
                        presetsName_tbs[i].Text = old_presetsNames[i];
                        presetsName_tbs[i].IsEnabled = false;
                    }
                }

                isSingleSelect = false;
            }
            else
            {
                importAllBtn.Visibility = Visibility.Collapsed;
                exportAllBtn.Visibility = Visibility.Collapsed;
                deleteAllBtn.Visibility = Visibility.Collapsed;
                for (int i = 0; i < 16; i++)
                {
                    unselect_tbs[i].Visibility = Visibility.Hidden;
                    select_tbs[i].Visibility = Visibility.Hidden; 
                    borders[i].Background = new SolidColorBrush(Color.FromRgb(22, 22, 21));
                    borders[i].Background.Opacity = 0.9;
                    presetsIsSelect[i] = false;
                }
                isSingleSelect = true;
            }
        }


        private void default_Click(object sender, RoutedEventArgs e)
        {
             
            
        }
        //Single preset
        private void deleteBtn_Click(object sender, RoutedEventArgs e)
        {
            // The index is cast to byte. Valid indexes are 0 to 15, so the value always fits.
            data.sendCMD_deleteSinglePresets((byte)selectedIndex);
            running.Visibility = Visibility.Visible;

        }

        private void dLoad_Click(object sender, RoutedEventArgs e)
        {
          
            Debug.WriteLine("dselectedIndex : " + dselectedIndex);
            // Sends the factory index chosen by the last factory-row selection.
            data.sendCMD_loadDefaultPresets(dselectedIndex);
            running.Visibility = Visibility.Visible;
        }

        private void exportAllBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only requests the presets. Writing them to disk is done by saveAsAllPresetsFile from
            // data.receiveAllPresets.
            data.sendCMD_getAllPresets();
            running.Visibility = Visibility.Visible;
        }

        private void exportBtn_Click(object sender, RoutedEventArgs e)
        {
            data.sendCMD_getSinglePresets((byte)selectedIndex);
            running.Visibility = Visibility.Visible;
        }

        private void importAllBtn_Click(object sender, RoutedEventArgs e)
        {

            // Cleared first so that earlier imports leave no chunks behind.
            sendPresetList.Clear();
            sendAllPresetsFD.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string fileFilter = "All Preset File|*.allpreset|All File|*.*";
            sendAllPresetsFD.Filter = fileFilter;
            sendAllPresetsFD.CheckFileExists = true;
            bool? result = sendAllPresetsFD.ShowDialog();
            if (result == true)
            {
                string path = sendAllPresetsFD.FileName;
                int fileLength = (int)IOBinaryOperation.FileLength(path);
                // 4944 equals 16 × 309, so the file must hold exactly 16 full presets. Files of
                // any other length are ignored without a message.
                if (fileLength == 4944)
                {
                    running.Visibility = Visibility.Visible;
                    byte[] fileTemp = IOBinaryOperation.ReadBinaryFile(path, fileLength);
                    for (int i = 0; i < 16; i++)
                    {
                        if (i < 16)
                        {
                            byte[] temp = new byte[309];
                            // Chunk i starts at byte 309 × i. For example, chunk 2 covers bytes
                            // 618 to 926.
                            Array.Copy(fileTemp, 309 * i, temp, 0, 309);
                            sendPresetList.Add(temp);
                        }
                    }
                    // Only the first chunk is sent here. The other 15 remain in sendPresetList.
                    data.sendCMD_sendAllPresets(sendPresetList[0]);
                }
            }
        }

        private void importBtn_Click(object sender, RoutedEventArgs e)
        {
            importFD.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string fileFilter = "Preset File|*.preset|Single File|*.*";
            importFD.Filter = fileFilter;
            importFD.CheckFileExists = true;
            bool? result = importFD.ShowDialog();
            if (result == true)
            {
                string path = importFD.FileName;
                int fileLength = (int)IOBinaryOperation.FileLength(path);
                Debug.WriteLine("************ file length = " + fileLength);
                // A 289-byte file has no name. The row's current 16 name bytes are added, and the
                // result is padded to a 309-byte buffer.
                if (fileLength == 289)
                {
                    byte[] temp = IOBinaryOperation.ReadBinaryFile(path, fileLength);
                    byte[] newPresetList = new byte[309];
                    for (int i = 0; i < temp.Length; i++) newPresetList[i] = temp[i];
                    // Name bytes come from data.presetsName_byte, 16 per preset. For selectedIndex
                    // 2, bytes 32 to 47 are copied to positions 289 to 304, and positions 305 to
                    // 308 stay zero.
                    for (int i = 0; i < 16; i++) newPresetList[fileLength + i] = data.presetsName_byte[selectedIndex * 16 + i];
                    data.sendCMD_sendSinglePresets((byte) selectedIndex, newPresetList);
                    running.Visibility = Visibility.Visible;
                }
                // A 309-byte file is sent unchanged. Any other length does nothing.
                if(fileLength == 309) 
                {
                    byte[] temp = IOBinaryOperation.ReadBinaryFile(path, fileLength);
                    data.sendCMD_sendSinglePresets((byte)selectedIndex, temp);
                    running.Visibility = Visibility.Visible;
                }
            }
        }

        private void loadBtn_Click(object sender, RoutedEventArgs e)
        {

            // Sends the load command for the selected user row.
            data.sendCMD_loadPresets((byte)selectedIndex);
            running.Visibility = Visibility.Visible;
        }

        private void saveBtn_Click(object sender, RoutedEventArgs e)
        {

            
           // Sends whatever the selected row's box shows, even if the edit was never confirmed,
           // and does not update old_presetsNames.
           data.presetsName_string[selectedIndex] = presetsName_tbs[selectedIndex].Text;
            data.sendCMD_setPresetsName(selectedIndex);
            running.Visibility = Visibility.Visible;
        }

        private void user_Click(object sender, RoutedEventArgs e)
        {
            
            
        }

        /// <summary>
        /// Makes mainWin enabled and focusable again so it accepts input once this window closes.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            mainWin.Focusable = true;
            mainWin.IsEnabled = true;
        }
        #endregion

        private void deleteAllBtn_Click(object sender, RoutedEventArgs e)
        {
            running.Visibility = Visibility.Visible;
        }
    }
}
