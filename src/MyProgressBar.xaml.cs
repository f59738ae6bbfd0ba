/*
 * Progress bar control loaded from XAML. The first instance lowers the default frame rate of every
 * Timeline in the application to 20.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace D500point4 {
    public partial class MyProgressBar : UserControl {
        #region Private Static Variables
        private static bool hasInited = false;
        #endregion

        public MyProgressBar() { 
        // Required to initialize variables
        InitializeComponent();

        // hasInited is static, so OverrideMetadata runs once per process. Overriding the same
        // type's metadata a second time would throw.
        if (!hasInited) {
          Timeline.DesiredFrameRateProperty.OverrideMetadata(
            typeof(Timeline), new FrameworkPropertyMetadata { DefaultValue = 20 });
          hasInited = true;
        }
      }
    }
}
