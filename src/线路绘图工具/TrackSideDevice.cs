using System.Collections.Generic;

namespace 线路绘图工具
{
    /// <summary>
    /// A field device with relays: inputs are what the field reports, outputs what the
    /// interlocking commands.
    /// </summary>
    public class TrackSideDevice : Device
    {
        public List<IOItem> InputRelays { get; } = new List<IOItem>();

        public List<IOItem> OutputRelays { get; } = new List<IOItem>();
    }
}
