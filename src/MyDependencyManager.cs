/*
 * Declares an attached boolean property registered as "IsSelected" on this class, defaulting to
 * false, so any DependencyObject can carry a selected flag. GetSelected and SetSelected read and
 * write it through GetValue and SetValue.
 */
using System.Windows;

namespace D500point4 {
  internal class MyDependencyManager : DependencyObject {
    public static readonly DependencyProperty IsSelectedProperty =
        DependencyProperty.RegisterAttached(
            "IsSelected",
            typeof(bool),
            typeof(MyDependencyManager),
            new PropertyMetadata(false));

    public static bool GetSelected(DependencyObject obj) {
      return (bool)obj.GetValue(IsSelectedProperty);
    }

    public static void SetSelected(DependencyObject obj, bool value) {
      obj.SetValue(IsSelectedProperty, value);
    }

    static void OnSelectedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
      UIElement uie = obj as UIElement;
      if (uie != null) {
      }
    }
  }
}
