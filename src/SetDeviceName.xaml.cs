/*
 * Dialog that takes a new device name and hands it to the owning MainWindow when the dialog
 * closes. The main window's controls are re-enabled on every close, whether the user confirmed,
 * cancelled or closed the window another way.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace D500point4
{
    /// <summary>
    /// SetDeviceName.xaml 的互動邏輯
    /// </summary>
    public partial class SetDeviceName : Window
    {
        public static string devName;

        private MainWindow win;
        /// <summary>
        /// Set only by the OK button, so Window_Closing can tell a confirmed close from Cancel or
        /// the title-bar close.
        /// </summary>
        private Boolean ok=false;

        public SetDeviceName(MainWindow win)
        {
            InitializeComponent();
            this.win = win;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            inputTB.Text = string.Empty;
            Close();
        }
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            ok = true;
            Close();
        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The name is passed on only after OK with non-empty text. An empty box after OK
            // changes nothing.
            if(inputTB.Text != string.Empty && ok)
                win.setDevicName(inputTB.Text);
            // Enable
            win.deviceName_view.IsEnabled = true;
            win.device_name.IsEnabled = true;
            win.Focusable = true;
            win.IsEnabled = true;

        }
    }
}
