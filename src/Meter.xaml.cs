using System.Windows.Controls;

namespace D500point4
{
    /// <summary>
    /// A channel's level, 0-255, as a bar.
    /// </summary>
    public partial class Meter : UserControl
    {
        public Meter()
        {
            InitializeComponent();
        }

        public int posvalue
        {
            set { level.Value = value; }
        }
    }
}
