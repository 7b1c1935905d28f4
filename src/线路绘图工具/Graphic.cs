using System.Globalization;
using System.Windows.Media;
using System.Xml;

namespace 线路绘图工具
{
    /// <summary>
    /// A shape of an element, read from a child element of it in the station file.
    /// </summary>
    public abstract class Graphic
    {
        /// <summary>
        /// Draws the shape in its default colours.
        /// </summary>
        public abstract void OnRender(DrawingContext dc);

        protected abstract void ReadAttributes(XmlReader reader);

        /// <summary>
        /// Reads the graphic the reader stands on and moves past it.
        /// </summary>
        internal static Graphic Read(XmlReader reader)
        {
            Graphic graphic;
            switch (reader.LocalName)
            {
                case "Line":
                    graphic = new Line();
                    break;
                case "Circle":
                    graphic = new Circle();
                    break;
                case "Rectangle":
                    graphic = new Rectangle();
                    break;
                default:
                    throw new XmlException("Unknown graphic " + reader.LocalName);
            }
            graphic.ReadAttributes(reader);
            reader.Skip();
            return graphic;
        }

        internal static double ReadDouble(XmlReader reader, string name)
        {
            return double.Parse(reader.GetAttribute(name), CultureInfo.InvariantCulture);
        }
    }
}
