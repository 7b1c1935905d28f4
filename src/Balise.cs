using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
namespace LineSimulation
{
    /// <summary>
    /// For read balise in XML file. 
    /// </summary>
    public class Balise : IXmlSerializable
    {
        private string name_;
        private string parentName_;
        private int parentID_;

        internal string Name { get { return name_; } }
        internal string ParentName { get { return parentName_; } }
        internal int ParentID { get { return parentID_; } }
        /// <summary>
        /// This Balise was put the object of Section right that its ID was equal to the ID in Topoloty Node (ID+1)
        /// </summary>
        public bool isLoaded = false;

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            // Returning null follows the IXmlSerializable convention; the XML layout is fixed by
            // ReadXml.
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            name_ = reader.GetAttribute("Name");
            parentName_ = reader.GetAttribute("ParentName");
            // GetAttribute returns null when ParentID is absent, so int.Parse throws and the
            // element is not read.
            parentID_ = int.Parse(reader.GetAttribute("ParentID"));
            // Skip moves the reader past this element, including any children, so the serializer
            // can go on to the next sibling.
            reader.Skip();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {

        }

        public override string ToString()
        {
            return string.Format("{0} / {1} {2}", name_, parentName_, parentID_);
        }
    }

    
}
