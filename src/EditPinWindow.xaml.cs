/*
 * Checks a PIN change typed one digit per box into twelve password boxes: Pin_0–Pin_3 hold the
 * current PIN, Pin_4–Pin_7 the new PIN and Pin_8–Pin_11 its repetition. Each key release resets
 * every indicator and both flags, records the digit, moves focus forward and reruns the checks. OK
 * is enabled only after a keystroke that leaves the old PIN matching data.PIN and both new-PIN
 * rows equal, and it then passes the four new digits to the main window as bytes.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace D500point4
{
    /// <summary>
    /// Interaction logic for EditPinWindow.xaml
    /// </summary>
    public partial class EditPinWindow : Window
    {
        private PasswordBox[] passwordBoxs = new PasswordBox[12];

        /// <summary>
        /// pins keeps each box's digit as text, starting at "0", for the new-PIN comparison and for
        /// OK; pins_int keeps the same digits as numbers for the comparison with data.PIN.
        /// </summary>
        private string[] pins = new string[12];
        private int[] pins_int = new int[12];

        private Data data;

        private bool newPinBool = false;
        private bool oldPinBool = true;

        private MainWindow mainWindow;


        public EditPinWindow(MainWindow mainWindow)
        {
            InitializeComponent();
            this.mainWindow = mainWindow;
            for (int i = 0; i < 12; i++)
            {
                string IDName = "Pin_" + i;
                PasswordBox pb = (PasswordBox)this.FindName(IDName);
                pb.KeyUp += Pb_KeyUp;
                pins[i] = "0";
                passwordBoxs[i] = pb;
            }
            ok.Click += Ok_Click;
            data = Data.getInstance();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            byte[] newPin = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                // Each entry is a single digit, so byte.Parse yields 0–9; for example, new digits
                // 1, 2, 3, 4 become {1, 2, 3, 4}.
                newPin[i] = byte.Parse(pins[i + 4]);
            }
            mainWindow.changePIN(newPin);
            this.Close();
        }

        private void Pb_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            oldPinWrong.Visibility = Visibility.Hidden;
            newPinWrong1.Visibility = Visibility.Hidden;
            newPinWrong2.Visibility = Visibility.Hidden;

            oldPinRight.Visibility = Visibility.Hidden;
            newPinRight1.Visibility = Visibility.Hidden;
            newPinRight2.Visibility = Visibility.Hidden;

            ok.IsEnabled = false;

            // Because both flags are cleared on every key, any later keystroke disables OK until
            // both checks pass again.
            oldPinBool = false;
            newPinBool = false;


            PasswordBox pb = sender as PasswordBox;
            string[] pbNames = pb.Name.Split('_');
            // The box index comes from its name, e.g. Pin_5 splits into Pin and 5.
            int index = int.Parse(pbNames[1]);

            int digit = 0;
            string key = e.Key.ToString();
            bool isDigit = false;
            // Key names D0–D9 and NumPad0–NumPad9 map to their digit, e.g. NumPad7 gives 7.
            for (int i = 0; i < 10; i++)
            {
                string digitKey = "D" + i;
                string numPadKey = "NumPad" + i;

                if (key == digitKey || key == numPadKey)
                {
                    digit = i;
                    pins_int[index] = i;
                    isDigit = true;
                }
            }

            if (!isDigit)
            {
                // Any other key, Tab included, empties the box, while pins and pins_int keep the
                // digit stored earlier for it.
                pb.Password = "";
            }
            else
            {
                Debug.WriteLine(e.Key.ToString() + isDigit);
                pins[index] = digit + "";

                // Focus moves to the box named with the next index, e.g. from Pin_5 to Pin_6;
                // Pin_11 has no successor.
                if (index < 11 && pb.Password != "")
                {
                    PasswordBox pb1 = (PasswordBox)this.FindName(pbNames[0] + "_" + (int.Parse(pbNames[1]) + 1));
                    pb1.Focus();
                }

                if (Pin_0.Password != ""
                    && Pin_1.Password != ""
                    && Pin_2.Password != ""
                    && Pin_3.Password != "")
                {
                    // A mismatch clears all four old-PIN boxes and returns focus to the first.
                    if (data.PIN[0] != pins_int[0] ||
                    data.PIN[1] != pins_int[1] ||
                    data.PIN[2] != pins_int[2] ||
                    data.PIN[3] != pins_int[3])
                    {
                        oldPinWrong.Visibility = Visibility.Visible;
                        Pin_0.Focus();
                        Pin_0.Password = "";
                        Pin_1.Password = "";
                        Pin_2.Password = "";
                        Pin_3.Password = "";

                        MessageBox.Show("Wrong PIN !");
                    }
                    else
                    {
                        oldPinBool = true;
                        oldPinRight.Visibility = Visibility.Visible;

                        if (Pin_4.Password != ""
                                && Pin_5.Password != ""
                                && Pin_6.Password != ""
                                && Pin_7.Password != ""
                                && Pin_8.Password != ""
                                && Pin_9.Password != ""
                                && Pin_10.Password != ""
                                && Pin_11.Password != "")
                        {
                            // The rows are compared as digit strings; a mismatch clears all eight
                            // new-PIN boxes, so both rows must be typed again.
                            if (pins[4] == pins[8]
                            && pins[5] == pins[9]
                            && pins[6] == pins[10]
                            && pins[7] == pins[11])
                            {
                                newPinRight1.Visibility = Visibility.Visible;
                                newPinRight2.Visibility = Visibility.Visible;
                                newPinBool = true;
                            }
                            else
                            {
                                newPinWrong1.Visibility = Visibility.Visible;
                                newPinWrong2.Visibility = Visibility.Visible;
                                Pin_4.Focus();

                                for (int i = 4; i < 12; i++)
                                {
                                    passwordBoxs[i].Password = "";
                                }
                                MessageBox.Show("The new PIN entered twice is inconsistent !");
                            }
                        }
                    }
                }

                if (oldPinBool && newPinBool)
                {
                    ok.IsEnabled = true;
                    ok.Focus();
                }
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Restores the main window's enabled and focusable state however this window is
            // closed.
            mainWindow.IsEnabled = true;
            mainWindow.Focusable = true;
        }
    }
}
