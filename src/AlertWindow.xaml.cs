/*
 * Shows modal message boxes and reports which button closed them through a static result field.
 * Each helper builds a window, fills in the text and buttons, blocks in ShowDialog, then returns
 * result. The button handlers set result before closing, and the closing handler sets Cancel when
 * no button was used.
 */
using System.Windows;
using System.Windows.Controls;

namespace D500point4
{
    /// <summary>
    /// Interaction logic for AlertWindow.xaml
    /// </summary>
    public partial class AlertWindow : Window
    {
        /// <summary>
        /// Set before Close so Window_Closing can tell a button close from any other close, such as
        /// the title-bar X.
        /// </summary>
        bool closedByButton = false;
        

        // result: Yes = 0 , No = 1 , Cancel = 2
        public enum AlertWindowResult
        {
            Yes,
            No,
            Cancel
        }
        /// <summary>
        /// Static, so every window shares it; each dialog overwrites it, and callers read it right
        /// after ShowDialog returns.
        /// </summary>
        public static AlertWindowResult result;

        public AlertWindow()
        {
            InitializeComponent();
        }

        public static void show(string message)
        {
            AlertWindow win = new AlertWindow();
            win.message.Text = message;
            win.Title = "Info";
            // Hidden rather than Collapsed, so the Yes button keeps its layout space.
            win.yes.Visibility = Visibility.Hidden;
            win.no.Content = "OK";
            // The relabelled OK button runs no_Click, which sets result to No; this method does
            // not return it.
            win.ShowDialog();
        }
        


        public static AlertWindowResult ShowYesNo(string title, string message)
        {
            AlertWindow win = new AlertWindow();
            win.Title = title;
            win.message.Text = message;
            win.ShowDialog();

            return result;
        }

        public static AlertWindowResult ShowYesNo(string title, string message, string yesbuttonText, string nobuttonText)
        {
            AlertWindow win = new AlertWindow();
            win.Title = title;
            win.message.Text = message;
            win.yes.Content = yesbuttonText;
            win.no.Content = nobuttonText;
            win.ShowDialog();

            return result;
        }

        private void no_Click(object sender, RoutedEventArgs e)
        {
            closedByButton = true;
            result = AlertWindowResult.No;
            this.Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!closedByButton)
            {
                result = AlertWindowResult.Cancel;
            }

        }

        private void yes_Click(object sender, RoutedEventArgs e)
        {
            closedByButton = true;
            result = AlertWindowResult.Yes;
            this.Close();
        }

    }
}
