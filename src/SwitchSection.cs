using System.Collections.Generic;

namespace LineSimulation
{
    /// <summary>
    /// 道岔区段: the switches that share one track section.
    /// </summary>
    public class SwitchSection
    {
        public string Name { get; set; }
        public int StationID { get; set; }
        public int ID { get; set; }
        public List<RailSwitch> Switches { get; } = new List<RailSwitch>();
    }
}
