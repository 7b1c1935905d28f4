/*
 * Draws a relay-controlled button whose first input relay, BNJ, starts up; its rectangle is dark
 * green while BNJ is up and red otherwise.
 */
using System.Windows.Input;
using 线路绘图工具;

namespace LineSimulation
{
    /// <summary>
    /// 继电器按钮
    /// </summary>
    public class RelayButton : 线路绘图工具.RelayButton, ITrackSide
    {
        private IOItem BNJ;

        public void InitRelays()
        {
            BNJ = InputRelays[0];
            BNJ.IsRelayUp = true;   //默认吸起
        }

        public void OnRelayStatusChange(IOItem ioItem)
        {
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // A left click goes straight to the base right-button handler, so both buttons act
            // alike.
            base.OnMouseRightButtonUp(e);
        }

        protected override void OnRender(System.Windows.Media.DrawingContext dc)
        {
            var rect = graphics_[0] as Rectangle;
            rect.BackBrush = BNJ.IsRelayUp ? System.Windows.Media.Brushes.DarkGreen : System.Windows.Media.Brushes.Red;
            rect.OnRender(dc);
            dc.DrawText(formattedName_, namePoint_);
        }
    }
}
