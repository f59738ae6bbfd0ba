using System.Windows;

namespace D500point4
{
    /// <summary>
    /// Lets the user pick the local address that the device search and the IP settings use.
    /// </summary>
    public partial class NIC_Select : Window
    {
        public NIC_Select()
        {
            InitializeComponent();
            addressList.ItemsSource = Multiple_NIC.IPv4_List;
            if (Multiple_NIC.IPv4_List.Count > 0)
                addressList.SelectedIndex = 0;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // With no card there is nothing to choose: only USB ports are searched.
            if (Multiple_NIC.IPv4_List.Count == 0)
                Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (addressList.SelectedItem != null)
            {
                MainWindow.IP = (string)addressList.SelectedItem;
                Const.localIp = MainWindow.IP;
            }
            Close();
        }
    }
}
