/*
 * Simulated platform screen door that adds relay logic and its own drawing to the drawing tool's
 * PSDoor. InitRelays binds four IO items by position from InputRelays and OutputRelays and raises
 * both inputs. OnRelayStatusChange, SetInputRelays and OnRender read these fields, so InitRelays
 * must run first. The PSOJ_IN input follows the PSCJ_OUT output when the two outputs disagree,
 * drops whenever PSDJ drops, and controls whether the middle line is drawn.
 */
using System.Windows.Input;
using System.Windows.Media;
using 线路绘图工具;

namespace LineSimulation
{
    public class PSDoor : 线路绘图工具.PSDoor, ITrackSide, IDriveable
    {
        /// <summary>
        /// Shown as the middle line; it is forced down when PSDJ drops.
        /// </summary>
        private IOItem PSOJ_IN;     // P24/10
        private IOItem PSDJ;        // P24
        private IOItem PSOJ_OUT;    // P14/6
        private IOItem PSCJ_OUT;    // P14/8
        public bool IsStatusChanged { get; set; }
        public int DrivingSeconds { get; set; }
        /// <summary>
        /// Shared yellow pen, 3 wide, used for both outer lines while PSDJ is down.
        /// </summary>
        private static Pen disconnectPen_ = new Pen(Brushes.Yellow, 3);

        /// <summary>
        /// Needs at least two input and two output relays; index 0 or 1 decides each item's role.
        /// </summary>
        public void InitRelays()
        {
            PSOJ_IN     = InputRelays[0];
            PSDJ        = InputRelays[1];
            PSOJ_OUT    = OutputRelays[0];
            PSCJ_OUT    = OutputRelays[1];
            PSOJ_IN.IsRelayUp = true;
            PSDJ.IsRelayUp = true;
        }

        public void OnDriveTime()
        {
        }

        /// <summary>
        /// Only a PSDJ drop has an effect here: PSOJ_IN is forced down too. PSDJ rising again does
        /// not raise PSOJ_IN; only SetInputRelays can do that.
        /// </summary>
        public void OnRelayStatusChange(IOItem ioItem)
        {
            // 关门二极管失电
            if (ioItem == PSDJ)
            {
                if (PSDJ.IsRelayUp == false)
                {
                    PSOJ_IN.IsRelayUp = false;
                }
            }
        }

        /// <summary>
        /// When both outputs are equal, PSOJ_IN is left as it is. When they differ, PSOJ_IN copies
        /// PSCJ_OUT; for example, OJ_OUT down and CJ_OUT up give PSOJ_IN up, and the door is
        /// redrawn.
        /// </summary>
        public void SetInputRelays()
        {
            // OJ_IN ← OJ_OUT and CJ_OUT
            // 屏蔽门就绪表示屏蔽门已关闭且故障被消除
            if (PSOJ_OUT.IsRelayUp != PSCJ_OUT.IsRelayUp)
            {
                PSOJ_IN.IsRelayUp = PSCJ_OUT.IsRelayUp;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Passes a left-button release to the base class's right-button-up handler.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
        }

        /// <summary>
        /// Expects graphics_ to hold Line objects at indexes 0–2, with 0 and 2 as the outer lines
        /// and 1 as the middle line. When PSDJ is down, the middle line is not drawn at all.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            if (PSDJ.IsRelayUp)
            {
                (graphics_[0] as Line).OnRender(dc, PSDoor.DefaultPen_);
                (graphics_[2] as Line).OnRender(dc, PSDoor.DefaultPen_);
                if (PSOJ_IN.IsRelayUp)
                {
                    (graphics_[1] as Line).OnRender(dc, PSDoor.DefaultPen_);
                }
            }
            else
            {
                (graphics_[0] as Line).OnRender(dc, disconnectPen_);
                (graphics_[2] as Line).OnRender(dc, disconnectPen_);
            }
        }
    }
}
