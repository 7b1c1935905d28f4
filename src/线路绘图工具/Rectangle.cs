/*
 * A filled block from X, Y, Width and Height, drawn in BackBrush with no outline.
 */
using System.Windows;
using System.Windows.Media;
using System.Xml;

namespace 线路绘图工具
{
    public class Rectangle : Graphic
    {
        private Rect rect_;

        public Brush BackBrush { get; set; } = Brushes.Gray;

        public override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(BackBrush, null, rect_);
        }

        protected override void ReadAttributes(XmlReader reader)
        {
            // Width and Height must not be negative, or the Rect constructor throws.
            rect_ = new Rect(ReadDouble(reader, "X"), ReadDouble(reader, "Y"),
                ReadDouble(reader, "Width"), ReadDouble(reader, "Height"));
        }
    }
}
