using System.Collections.Generic;
using System.Xml;

namespace 线路绘图工具
{
    /// <summary>
    /// 道岔
    /// </summary>
    public class RailSwitch : TrackSideDevice
    {
        public enum SwitchPosition
        {
            定位,
            反位,
            四开,
            /// <summary>
            /// The normal position under another name.
            /// </summary>
            LEFT = 定位,
        }

        /// <summary>
        /// The switch section the switch lies in.
        /// </summary>
        public string SectionName { get; private set; }
        public int SectionID { get; private set; }

        /// <summary>
        /// Whether the two legs leave the switch on its left.
        /// </summary>
        public bool IsLeft { get; private set; }

        /// <summary>
        /// The switch this one is paired with; no name and ID -1 for a single switch.
        /// </summary>
        public string DoubleName { get; private set; }
        public int DoubleID { get; private set; }

        /// <summary>
        /// Indexes into the graphics of the stem, the normal leg and the reverse leg.
        /// </summary>
        public List<List<int>> SectionIndexList { get; } = new List<List<int>>();

        /// <summary>
        /// SectionIndexList is written as "stem;normal;reverse", each a comma-separated list.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            SectionName = reader.GetAttribute("SectionName");
            SectionID = int.Parse(reader.GetAttribute("SectionID"));
            IsLeft = bool.Parse(reader.GetAttribute("IsLeft"));
            DoubleName = reader.GetAttribute("DoubleName");
            DoubleID = int.Parse(reader.GetAttribute("DoubleID") ?? "-1");
            foreach (string part in reader.GetAttribute("SectionIndexList").Split(';'))
            {
                List<int> indexes = new List<int>();
                foreach (string index in part.Split(','))
                {
                    indexes.Add(int.Parse(index));
                }
                SectionIndexList.Add(indexes);
            }
            base.ReadXml(reader);
        }
    }
}
