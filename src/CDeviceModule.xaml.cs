using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CommLibrary;

namespace D500point4
{
    /// <summary>
    /// One entry of the device list: the device's name, its address and a mark shown when the link
    /// is lost. A click raises onclickEvent with the module as sender.
    /// </summary>
    public partial class CDeviceModule : UserControl
    {
        public event RoutedEventHandler onclickEvent;

        public int Appid;
        public int iTag;
        public string DevMac;
        public Device_AccesType RouterStyle;
        private bool selected;

        public CDeviceModule()
        {
            InitializeComponent();
        }

        public string DevAddr
        {
            get { return edAddr.Text; }
            set { edAddr.Text = value; }
        }

        public bool isSelected
        {
            get { return selected; }
            set
            {
                selected = value;
                frame.Background = value ? Brushes.Orange : Brushes.Transparent;
            }
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (onclickEvent != null)
                onclickEvent(this, e);
        }
    }
}
