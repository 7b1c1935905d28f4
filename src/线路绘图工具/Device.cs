using System.Xml;

namespace 线路绘图工具
{
    /// <summary>
    /// An element with an ID, named together with it in the IO lists, topology and balises.
    /// </summary>
    public class Device : GraphicElement
    {
        public int ID { get; private set; }

        public override void ReadXml(XmlReader reader)
        {
            ID = int.Parse(reader.GetAttribute("ID"));
            base.ReadXml(reader);
        }
    }
}
