/*
 * A lamp: a grey-outlined circle read from X, Y and R, filled black by default or with any brush a
 * caller passes.
 */
using System.Windows;
using System.Windows.Media;
using System.Xml;

namespace 线路绘图工具
{
    /// <summary>
    /// A lamp.
    /// </summary>
    public class Circle : Graphic
    {
        /// <summary>
        /// One static pen serves every lamp.
        /// </summary>
        private static Pen outlinePen_ = new Pen(Brushes.Gray, 1);
        private Point center_;
        private double radius_;

        public void OnRender(DrawingContext dc, Brush brush)
        {
            dc.DrawEllipse(brush, outlinePen_, center_, radius_, radius_);
        }

        public override void OnRender(DrawingContext dc)
        {
            OnRender(dc, Brushes.Black);
        }

        protected override void ReadAttributes(XmlReader reader)
        {
            // R serves as both radii, so the shape stays round.
            center_ = new Point(ReadDouble(reader, "X"), ReadDouble(reader, "Y"));
            radius_ = ReadDouble(reader, "R");
        }
    }
}
