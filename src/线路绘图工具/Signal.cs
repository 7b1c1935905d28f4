using System;
using System.Windows.Media;
using System.Xml;

namespace 线路绘图工具
{
    /// <summary>
    /// 信号机
    /// </summary>
    public class Signal : TrackSideDevice
    {
        protected SignalType ioType_;

        /// <summary>
        /// The lamp colour of the default aspect, red.
        /// </summary>
        protected Brush defaultBrush_ = Brushes.Red;

        public override void ReadXml(XmlReader reader)
        {
            ioType_ = Enum.Parse<SignalType>(reader.GetAttribute("Type"));
            base.ReadXml(reader);
        }
    }
}
