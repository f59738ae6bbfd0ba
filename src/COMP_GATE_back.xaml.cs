/*
 * Draws a light blue grid on the Draw_back panel: seven vertical and seven horizontal one-pixel
 * lines, each added as a Path holding a LineGeometry.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace D500point4
{
    /// <summary>
    /// COMP_GATE_Back.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class COMP_GATE_Back : UserControl
    {
        public COMP_GATE_Back()
        {
            InitializeComponent();

            for (int i = 0; i < 7 ; i++)
            {
                Point p1 = new Point();
                Point p2 = new Point();

                // Lines are 22.5 apart, shifted by -1: i = 0 gives x = 21.5 and i = 6 gives x =
                // 156.5, splitting 0 to 180 into eight cells.
                p2.X = p1.X = 22.5 * (i + 1) - 1;
                // p1 keeps its default Y of 0, so each vertical line spans y = 0 to 180.
                p2.Y = 180;

                Draw_Line_Back(p1, p2, 1, Brushes.LightBlue);
            }
     

            for (int i = 0; i < 7; i++)
            {
                Point p1 = new Point();
                Point p2 = new Point();

                // Same spacing on y, and each horizontal line runs from x = 0 to x = 180.
                p2.Y = p1.Y = 22.5 * (i + 1) - 1 ;
                p2.X = 180;

                Draw_Line_Back(p1, p2, 1, Brushes.LightBlue);
            }
        }

        private void Draw_Line_Back(Point P1, Point P2, double thickness, Brush brush)
        {
            LineGeometry lineGeometry = new LineGeometry();
            lineGeometry.StartPoint = P1;
            lineGeometry.EndPoint = P2;

            System.Windows.Shapes.Path myPath = new System.Windows.Shapes.Path();
            myPath.Stroke = brush;
            myPath.StrokeThickness = thickness;

            myPath.Data = lineGeometry;

            Draw_back.Children.Add(myPath);
        }
    }
}
