/*
 * Elements of the station drawing read themselves from the station file through IXmlSerializable:
 * ReadXml takes the attributes, then hands each child element to Graphic.Read, which builds a
 * shape and moves past it. OnRender draws every shape in its default colours, then the name on
 * top. Releasing the right mouse button opens the element's own menu, which AddMenuItem fills.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace 线路绘图工具
{
    /// <summary>
    /// An element of the station drawing: a name and the graphics it is drawn with.
    /// </summary>
    public class GraphicElement : FrameworkElement, IXmlSerializable
    {
        protected string name_ = "";
        protected List<Graphic> graphics_ = new List<Graphic>();
        protected FormattedText formattedName_;
        protected Point namePoint_;

        /// <summary>
        /// The name read from the file; FrameworkElement's own Name stays empty.
        /// </summary>
        public new string Name { get { return name_; } }

        public int StationID { get; private set; }

        public ContextMenu RightButtonMenu { get; } = new ContextMenu();

        public GraphicElement()
        {
            // Text for the empty name, so rendering works before ReadXml replaces it.
            formattedName_ = CreateFormattedName();
        }

        public MenuItem AddMenuItem(string header, RoutedEventHandler click)
        {
            MenuItem item = new MenuItem();
            item.Header = header;
            item.Click += click;
            RightButtonMenu.Items.Add(item);
            return item;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the name, station and name position, then the child graphics, and moves the
        /// reader past the element.
        /// </summary>
        public virtual void ReadXml(XmlReader reader)
        {
            // Name, StationID, NameX and NameY must all be present: a null name makes
            // FormattedText throw, and the parses throw on null.
            name_ = reader.GetAttribute("Name");
            StationID = int.Parse(reader.GetAttribute("StationID"));
            namePoint_ = new Point(Graphic.ReadDouble(reader, "NameX"), Graphic.ReadDouble(reader, "NameY"));
            formattedName_ = CreateFormattedName();

            // Checked before ReadStartElement: an empty element has no end tag, so ReadEndElement
            // would fail on it.
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (!isEmpty)
            {
                // MoveToContent skips whitespace and comments; the loop stops at the end tag,
                // since each Graphic.Read leaves the reader past its shape.
                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    graphics_.Add(Graphic.Read(reader));
                }
                reader.ReadEndElement();
            }
        }

        public void WriteXml(XmlWriter writer)
        {

        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            RightButtonMenu.PlacementTarget = this;
            RightButtonMenu.IsOpen = true;
        }

        protected override void OnRender(DrawingContext dc)
        {
            foreach (Graphic g in graphics_)
            {
                g.OnRender(dc);
            }
            // Drawn last so the name lies over the shapes.
            dc.DrawText(formattedName_, namePoint_);
        }

        private FormattedText CreateFormattedName()
        {
            return new FormattedText(name_, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface("Microsoft YaHei"), 12, Brushes.White, 1.0);
        }
    }
}
