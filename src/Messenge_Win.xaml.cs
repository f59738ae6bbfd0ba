/*
 * Message window that only loads its XAML layout and adds no behavior.
 */
using System.Windows;
using System.Windows.Controls;

namespace D500point4
{
    /// <summary>
    /// Messenge_Win.xaml 的交互逻辑
    /// </summary>
    public partial class Messenge_Win : Window
    {
        public Messenge_Win()
        {
            InitializeComponent();
        }
    }
}
