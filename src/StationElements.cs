/*
 * Holds the station's drawable elements as read from XML and places them on a canvas. After
 * loading, CheckDoubleSwitch links each pair of switches in which one names the other as its
 * double.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Xml.Serialization;
using 线路绘图工具;

namespace LineSimulation
{
    public class StationElements
    {
        /// <summary>
        /// Each XmlElement attribute maps a tag to the concrete type to create, so one list holds
        /// every kind of element, and untyped base elements use the GraphicElement tag.
        /// </summary>
        [XmlElement("Section", typeof(Section))]
        [XmlElement("RailSwitch", typeof(RailSwitch))]
        [XmlElement("Signal", typeof(Signal))]
        [XmlElement("CommandButton", typeof(CommandButton))]
        [XmlElement("PSDoor", typeof(PSDoor))]
        [XmlElement("RelayButton", typeof(RelayButton))]
        [XmlElement("Station", typeof(Station))] // Station is a virtual device in Stationtoploty
        [XmlElement("GraphicElement", typeof(GraphicElement))]
        public List<GraphicElement> Elements { get; set; }


        /// <summary>
        /// Every deserialized element is added to the canvas children, so the returned list and the
        /// canvas hold the same element objects.
        /// </summary>
        public static StationElements Open(string path, Canvas canvas) //打开文件
        {
            using (StreamReader sr = new StreamReader(path))// only need read file.
            {
                XmlSerializer serializer = new XmlSerializer(typeof(StationElements));

                StationElements elements = serializer.Deserialize(sr) as StationElements;

                foreach (var s in elements.Elements)
                {
                    canvas.Children.Add(s);
                }

                return elements;
            }
        }

        /// <summary>
        /// A pair forms only when an earlier switch's DoubleName and DoubleID equal a later
        /// switch's Name and ID, and then both are linked to each other. Switches already linked
        /// are skipped both as starting points and as later partners.
        /// </summary>
        public void CheckDoubleSwitch()
        {
            for (int i = 0; i < Elements.Count; i++)
            {
                if (Elements[i] is RailSwitch)
                {
                    RailSwitch rs_1 = Elements[i] as RailSwitch;
                    if (rs_1.DoubleSwitch == null)
                    {
                        for (int j = i + 1; j < Elements.Count; j++)
                        {
                            if (Elements[j] is RailSwitch)
                            {
                                RailSwitch rs_2 = Elements[j] as RailSwitch;
                                if (rs_2.DoubleSwitch == null)
                                {
                                    if (rs_1.DoubleName == rs_2.Name && rs_1.DoubleID == rs_2.ID)
                                    {
                                        rs_1.DoubleSwitch = rs_2;
                                        rs_2.DoubleSwitch = rs_1;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

    }
}
