/*
 * A straight line between the points X1,Y1 and X2,Y2, drawn white and 3 wide by default or with a
 * pen the caller passes.
 */
using System.Windows;
using System.Windows.Media;
using System.Xml;

namespace 线路绘图工具
{
    public class Line : Graphic
    {
        /// <summary>
        /// Shared by every line that draws in its default look.
        /// </summary>
        private static Pen defaultPen_ = new Pen(Brushes.White, 3);

        /// <summary>
        /// The two ends of the line.
        /// </summary>
        public Point[] Points { get; } = new Point[2];

        public void OnRender(DrawingContext dc, Pen pen)
        {
            dc.DrawLine(pen, Points[0], Points[1]);
        }

        public override void OnRender(DrawingContext dc)
        {
            OnRender(dc, defaultPen_);
        }

        protected override void ReadAttributes(XmlReader reader)
        {
            // Fills the fixed two-point array in place.
            Points[0] = new Point(ReadDouble(reader, "X1"), ReadDouble(reader, "Y1"));
            Points[1] = new Point(ReadDouble(reader, "X2"), ReadDouble(reader, "Y2"));
        }
    }
}
