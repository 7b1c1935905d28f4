/*
 * Adds only a protected static white pen, 3 wide.
 */
using System.Windows.Media;

namespace 线路绘图工具
{
    /// <summary>
    /// 屏蔽门
    /// </summary>
    public class PSDoor : TrackSideDevice
    {
        protected static Pen DefaultPen_ = new Pen(Brushes.White, 3);
    }
}
