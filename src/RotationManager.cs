/*
 * Lets XAML rotate any UIElement through an attached Angle value. Each change of that value
 * replaces the element's render transform with a rotation about its center.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace D500point4
{
    class RotationManager : DependencyObject
    {
        public static readonly DependencyProperty AngleProperty =
            DependencyProperty.RegisterAttached(
                    "Angle", typeof(double), typeof(RotationManager),
                    new PropertyMetadata(0d, OnAngleChanged));

        public static double GetAngle(DependencyObject obj)
        {
            return (double)obj.GetValue(AngleProperty);
        }

        public static void SetAngle(DependencyObject obj, double value)
        {
            obj.SetValue(AngleProperty, value);
        }

        private static void OnAngleChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs e)
        {
            UIElement el = obj as UIElement;
            if (el != null)
            {
                // A relative origin of (0.5, 0.5) pivots on the element's center at any size. Any
                // RenderTransform set earlier is replaced, not combined.
                el.RenderTransformOrigin = new Point(0.5, 0.5);
                el.RenderTransform = new RotateTransform((double)e.NewValue);
            }
        }
    }
}
