/*
 * Checks a four-digit PIN typed into the password boxes Pin_0 to Pin_3 against the PIN held by
 * Data. Each key release accepts only a digit key, records it by box index and moves focus to the
 * next box. Once all four boxes hold text, a match calls the main window's LockOrUnlock and closes
 * this window. A mismatch clears every box and shows an error. Closing the window always
 * re-enables the main window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace D500point4
{
    /// <summary>
    /// PINWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PINWindow : Window
    {
        private Data data;
        private string[] pins = new string[4];
        private int[] pins_int = new int[4];
        private MainWindow mainWin;

        public PINWindow(MainWindow main)
        {
            InitializeComponent();
            mainWin = main;
            // Boxes are found by the names Pin_0 to Pin_3; Pb_KeyUp parses the digit after the
            // underscore back into the same index.
            for (int i = 0; i < 4; i++)
            {
                string name = "Pin_" + i;
                PasswordBox pb = (PasswordBox)this.FindName(name);
                pb.KeyUp += Pb_KeyUp;
                pins[i] = "0";
            }
            data = Data.getInstance();
        }

        private void Pb_KeyUp(object sender, KeyEventArgs e)
        {
            PasswordBox pb = sender as PasswordBox;
            string[] s = pb.Name.Split('_');
            int index = int.Parse(s[1]);
            int result = 0;
            string input = e.Key.ToString();
            bool allow = false;
            // A key name such as D7 or NumPad7 maps to 7. Any other key, such as Back, clears that
            // box and ends the handler.
            for (int i = 0; i < 10; i++)
            {
                string D_i = "D" + i;
                string num_Pad_i = "NumPad" + i;
                if (input == D_i || input == num_Pad_i)
                {
                    result = i;
                    pins_int[index] = i;
                    allow = true;
                }
            }
            if (allow == false)
            {
                pb.Password = "";
                return;
            }
            pins[index] = result.ToString();
            if (pb.Password != "" && index < 3)
            {
                PasswordBox box = (PasswordBox)this.FindName(s[0] + "_" + (int.Parse(s[1]) + 1));
                box.Focus();
            }
            // The match uses pins_int, the digits taken from the keys, and not the boxes' masked
            // text.
            if (Pin_0.Password != "" && Pin_1.Password != "" && Pin_2.Password != "" && Pin_3.Password != "")
            {
                if (data.PIN[0] == pins_int[0] && data.PIN[1] == pins_int[1] && data.PIN[2] == pins_int[2] && data.PIN[3] == pins_int[3])
                {
                    mainWin.LockOrUnlock();
                    this.Close();
                    return;
                }
                else
                {
                    Pin_0.Focus();
                    Pin_0.Password = "";
                    Pin_1.Password = "";
                    Pin_2.Password = "";
                    Pin_3.Password = "";
                    MessageBox.Show("Wrong PIN !");
                    return;
                }



            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            mainWin.IsEnabled = true;
        }
    }
}
