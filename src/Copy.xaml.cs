/*
 * Lets the user copy one channel's parameters onto another. Clicking a source switcher selects it
 * and enables the targets. Clicking a target makes the shared Data instance copy from the source
 * and paste to the target, then either sends a load command or refreshes the main window. The
 * selected source carries the choice between the two clicks.
 */
using System.Windows;

namespace D500point4
{
    /// <summary>
    /// Interaction logic for Copy.xaml
    /// </summary>
    public partial class Copy : Window
    {
        public MainWindow mainWin;

        /// <summary>
        /// setEnable indexes fCHs by iTag, so each switcher's iTag must equal its channel number
        /// 0–3.
        /// </summary>
        Lib.Controls.CSwitcher[] fCHs = new Lib.Controls.CSwitcher[4];
        Lib.Controls.CSwitcher[] tCHs = new Lib.Controls.CSwitcher[4];
        Data data;

        private byte from;
        private byte to;

        public Copy(MainWindow mainWin, int APPID)
        {
            data = Data.getInstance();
            
            InitializeComponent();
            this.mainWin = mainWin;

            for (int i = 0; i < fCHs.Length; i++)
            {
                this.fCHs[i] = (Lib.Controls.CSwitcher)this.FindName("fCH" + i);
                this.tCHs[i] = (Lib.Controls.CSwitcher)this.FindName("tCH" + i);
            }
            // This runs before the work-mode switch, so every target starts disabled; later calls
            // with true skip targets whose source the work mode disabled.
            setEnable(tCHs, false);


            // For example, mode 3 disables sources 1 and 3, and a mode outside 0–4 leaves all four
            // enabled.
            switch (data.workMode)
            {
                case 0:
                    break;
                case 1:
                    fCH1.IsEnabled = false;
                    break;
                case 2:
                    fCH3.IsEnabled = false;
                    break;
                case 3:
                    fCH1.IsEnabled = false;
                    fCH3.IsEnabled = false;
                    break;
                case 4:
                    fCH1.IsEnabled = false;
                    fCH2.IsEnabled = false;
                    fCH3.IsEnabled = false;
                    break;
            }

            if (APPID == MainWindow.D1000_4_APPID || APPID == MainWindow.D300_4_APPID || APPID == MainWindow.D500_4_APPID)
            {
                fCH2.Visibility = Visibility.Visible;
                fCH3.Visibility = Visibility.Visible;
                tCH2.Visibility = Visibility.Visible;
                tCH3.Visibility = Visibility.Visible;
            }
            else if(APPID == MainWindow.D300_2_APPID || APPID == MainWindow.D500_2_APPID)
            {
                fCH2.Visibility = Visibility.Hidden;
                fCH3.Visibility = Visibility.Hidden;
                tCH2.Visibility = Visibility.Hidden;
                tCH3.Visibility = Visibility.Hidden;
            }
        }

        public void setEnable(Lib.Controls.CSwitcher[] cs,bool enable)
        {
            foreach (var cs1 in cs)
            {
                // A target is changed only while the source of the same channel is enabled.
                if (fCHs[cs1.iTag].IsEnabled)
                    cs1.IsEnabled = enable;
            }
        }


        private void fCH_Click(object sender, RoutedEventArgs e)
        {
            var cs = (Lib.Controls.CSwitcher)sender;
            var tCH = (Lib.Controls.CSwitcher)this.FindName("tCH" + cs.iTag);
            // selectCH clears any selected source, storing its tag in from, and then selects the
            // clicked one, so at most one source stays selected.
            selectCH(cs, true);
            setEnable(tCHs, true);
            // This keeps a channel from being pasted onto itself.
            tCH.IsEnabled = false;
        }

        private void selectCH(Lib.Controls.CSwitcher cs,bool select)
        {
            foreach (var fCH in fCHs)
            {
                if (fCH.IsSelected)
                {
                    from = (byte)fCH.iTag;
                    fCH.IsSelected = false;
                }
            }

            if (select)
            {
                cs.IsSelected = select;
            }
        }

        private void tCH_Click(object sender, RoutedEventArgs e)
        {
            var cs = (Lib.Controls.CSwitcher)sender;
            var tCH = (Lib.Controls.CSwitcher)this.FindName("tCH" + cs.iTag);

			to = (byte)cs.iTag;
            // Clearing the source selection here is what sets from to the source chosen in
            // fCH_Click.
            selectCH(tCH,false);
            setEnable(tCHs, false);
            data.copyParameter(from);
            data.pasteParameter(to);
            if (MainWindow.gCilent().isConnected()) 
            { 
                running.Visibility = Visibility.Visible;  
                data.sendCMD_load();
 
            }
            else
                mainWin.refreshAllpages();
        }
    }
}
