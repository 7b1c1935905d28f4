/*
 * Holds one balise's name, section name, ID and station ID, plus lists of neighbouring balises in
 * the up and down directions. FillSectionInfo attaches the balise to the matching Section in a
 * station topology. ContainsSelf tests a list for a balise on the same section name, and ToString
 * prints the balise with its neighbours' IDs in hex. The neighbour lists are returned by reference
 * through properties, so callers can change them.
 */
using System.Collections.Generic;


namespace LineSimulation
{
    internal class XBalise
    {
        private string baliseName_ = "null";
        private string sectionName_ = "null";
        private int id_ = -1;
        private int stationID_ = -1;
        //相邻应答器所在股道，确认本应答器位移。
        private List<XBalise> upwardBalises_ = new List<XBalise> { };
        //相邻应答器所在股道，确认本应答器位移。
        private List<XBalise> downwardBalises_ = new List<XBalise> { };

        /// <param name="baliseName">应答器名称，原始值</param>
        /// <param name="sectionName">应答器所在区段，原始值</param>
        /// <param name="baliseID"> 应答器ID</param>
        /// <param name="stationID">区段所在车站ID</param>
        internal XBalise(string baliseName,string sectionName,int baliseID,int stationID)
        {
            sectionName_ = sectionName;
            baliseName_ = baliseName;
            id_ = baliseID;
            stationID_ = stationID;
        }

        /// <summary>
        /// Adds this balise to the XBalises of the first Section node whose name and station ID
        /// both match, and returns true. It returns false if no node matches. Calling it twice adds
        /// the balise twice.
        /// </summary>
        internal bool FillSectionInfo(线路绘图工具.StationTopoloty topo)
        {
            foreach (线路绘图工具.TopolotyNode rt in topo.Nodes)
            {
                if (rt.NodeDevice is Section)
                {
                    if (rt.NodeDevice.Name == sectionName_ && rt.NodeDevice.StationID == stationID_)
                    {
                        (rt.NodeDevice as Section).XBalises.Add(this);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Drops the first character, for example "XG1" becomes "G1". FillSectionInfo, ContainsSelf
        /// and ToString all use the changed name afterwards. Remove throws on an empty name.
        /// </summary>
        internal void RemoveFirstChar()
        {
            sectionName_ = sectionName_.Remove(0, 1);
        }

        public override string ToString()
        {
            // IDs are printed in hex, so ID 26 shows as "1A". The balise name is not included.
            string info = string.Format("{0} {1:X} {2}, up: ", sectionName_, id_, stationID_);
            foreach (var item in upwardBalises_)
            {
                info += string.Format("{0} {1:X} {2}, ", item.sectionName_, item.ID, item.stationID_);
            }
            info += "down: ";
            foreach (var item in downwardBalises_)
            {
                info += string.Format("{0} {1:X} {2}, ", item.sectionName_, item.ID, item.stationID_);
            }

            return info;
        }

        /// <summary>
        /// Compares section names only, ignoring ID and station, so a balise on a same-named
        /// section in another station also counts.
        /// </summary>
        internal bool ContainsSelf(List<XBalise> sideBalises)
        {
            foreach (var item in sideBalises)
            {
                if (item.sectionName_ == sectionName_)
                {
                  return true;
                }
            }
            return false;
        }

        public string SectionName { get { return sectionName_; }  } 
        public int ID { get { return id_; } } 

        public List<XBalise> UpwardBalises { get { return upwardBalises_; } }
        public List<XBalise> DownwardBalises { get { return downwardBalises_; } }

    }

}
