/*
 * Simulates a signal whose shown aspect is computed from named input relays. InitRelays looks each
 * relay up by name, leaving absent ones null, and must run before anything reads them; ReadXml
 * splits the loaded graphics into lamp circles and post lines. SColor checks the power relays DJ
 * and 2DJ first and otherwise picks an aspect in GetSignalColor from the signal type and relay
 * states, and OnRender paints the lamps from that aspect. SetInputRelays copies output relays onto
 * inputs by index, and SUJ's state is mirrored into SNJJ.
 */
using System.Collections.Generic;
using System.Windows.Input;
using 线路绘图工具;
namespace LineSimulation
{
    /// <summary>
    /// 信号机
    /// </summary>
    public class Signal : 线路绘图工具.Signal, ITrackSide, IFlashWarnning, IDriveable
    {
        private IOItem LXJ_IN;
        private IOItem ZXJ_IN;
        private IOItem DXJ_IN;
        private IOItem TXJ_IN;
        private IOItem LUXJ_IN;
        private IOItem YXJ_IN;
        private IOItem SUJ_IN;
        private IOItem SNJJ_IN;
        /// <summary>
        /// DJ must exist, since IsFlashing, SColor and InitRelays read it without a null check;
        /// DJ2, named 2DJ, is optional.
        /// </summary>
        private IOItem DJ;
        private IOItem DJ2;

        private IOItem LXJ_OUT;
        private IOItem ZXJ_OUT;
        private IOItem DXJ_OUT;
        private IOItem TXJ_OUT;
        private IOItem LUXJ_OUT;
        private IOItem YXJ_OUT;
        private IOItem SUJ_OUT;

        #region IFlashWarnning接口
        /// <summary>
        /// SUJ is optional, hence the null check; DJ is read unconditionally.
        /// </summary>
        public bool IsFlashing
        {
            get
            {
                //有双断条件且双断条件是否触动
                return (!DJ.IsRelayUp) ||(SUJ_IN != null && SUJ_IN.IsRelayUp);
            }
        }

        public bool FlashFlag { get; set; }
        #endregion

        /// <summary>
        /// Power relays override the relay table: DJ down gives DSFail whatever the others say, and
        /// an existing 2DJ that is down forces plain red.
        /// </summary>
        private SignalColor SColor
        {
            get
            {
                //信号机电源继电器断电时
                if (!DJ.IsRelayUp)
                    return SignalColor.DSFail;

                //信号机电源继电器2断电
                if (DJ2 != null)
                {
                    if (!DJ2.IsRelayUp)
                        return SignalColor.Red;
                }

                return GetSignalColor();
            }
        }

        /// <summary>
        /// 状态是否改变
        /// </summary>
        public bool IsStatusChanged { get; set; }

        /// <summary>
        /// 驱动剩余秒数
        /// </summary>
        public int DrivingSeconds { get; set; }

        /// <summary>
        /// Each case tests its conditions in order and returns the first match, falling back to
        /// red. A type reads only the relays its case names, so the configuration must provide
        /// those names or the fields stay null.
        /// </summary>
        private SignalColor GetSignalColor()
        {
            switch (ioType_)
            {
                //进站兼调车信号机
                case SignalType.进站兼调车:
                    // For this type the fallback is blue rather than red.
                    return DXJ_IN.IsRelayUp ? 
                        SignalColor.White : SignalColor.Blue;
                //进站信号机
                case SignalType.直线两个亮灯进站信号机:
                    return DXJ_IN.IsRelayUp ?
                        SignalColor.White : SignalColor.Red;
                //进站信号机
                case SignalType.直线三个亮灯进站信号机:
                    return LXJ_IN.IsRelayUp ?
                        SignalColor.Yellow : SignalColor.Red;
                //带灭灯进站信号机
                case SignalType.直线三个亮灯带灭灯进站信号机:
                    return LXJ_IN.IsRelayUp ?
                        SignalColor.Green : SignalColor.Red;
                //直线四个亮灯出站信号机
                case SignalType.直线四个亮灯出站信号机:
                    //显示绿色
                    if (LXJ_IN.IsRelayUp && !DXJ_IN.IsRelayUp)
                        return SignalColor.Green;
                    //显示白色
                    if (!LXJ_IN.IsRelayUp && DXJ_IN.IsRelayUp)
                        return SignalColor.White;
                    // Green needs LXJ up with DXJ down and white the reverse; both up or both down
                    // reach this red.
                    return SignalColor.Red;
                //直线四个亮灯进路信号机
                case SignalType.直线四个亮灯进路信号机:
                    //显示黄色
                    if (LXJ_IN.IsRelayUp && !YXJ_IN.IsRelayUp)
                        return SignalColor.Yellow;
                    //显示红黄
                    if (!LXJ_IN.IsRelayUp && YXJ_IN.IsRelayUp)
                        return SignalColor.RedYellow;
                    // LXJ alone gives yellow, YXJ alone red plus yellow; both or neither give red.
                    return SignalColor.Red;
                //直线四个亮灯出站兼调车信号机
                case SignalType.直线四个亮灯出站兼调车信号机:
                    //显示黄色
                    if (LXJ_IN.IsRelayUp && !YXJ_IN.IsRelayUp)
                        return SignalColor.Yellow;
                    //显示白色
                    if (!LXJ_IN.IsRelayUp && YXJ_IN.IsRelayUp)
                        return SignalColor.White;
                    return SignalColor.Red;
                //直线五个亮灯补充出站信号机
                case SignalType.直线五个亮灯补充出站信号机:
                    //显示绿色
                    if (LXJ_IN.IsRelayUp && ZXJ_IN.IsRelayUp)
                        return SignalColor.Green;
                    //显示双绿
                    if(LXJ_IN.IsRelayUp && !ZXJ_IN.IsRelayUp)
                        return SignalColor.DoubleGreen;
                    //显示白色
                    if (!LXJ_IN.IsRelayUp && DXJ_IN.IsRelayUp)
                        return SignalColor.White;
                    // Green needs LXJ and ZXJ, LXJ without ZXJ shows two greens, and white needs
                    // LXJ down with DXJ up.
                    return SignalColor.Red;
                //直线五个亮灯进站信号机
                case SignalType.直线五个亮灯进站信号机:
                    // Example: LXJ up, ZXJ down, YXJ down fails this test and matches the yellow
                    // one; any state with YXJ up falls through to red plus yellow, even with LXJ
                    // up.
                    if (LXJ_IN.IsRelayUp && ZXJ_IN.IsRelayUp && (!YXJ_IN.IsRelayUp))
                        return SignalColor.Green;
                    if (LXJ_IN.IsRelayUp && (!ZXJ_IN.IsRelayUp) && (!YXJ_IN.IsRelayUp))
                        return SignalColor.Yellow;
                    if (YXJ_IN.IsRelayUp)
                        return SignalColor.RedYellow;
                    return SignalColor.Red;
                //直线五个亮灯通过信号机
                case SignalType.直线五个亮灯通过信号机:
                    // Once LXJ and ZXJ are up, TXJ chooses green or yellow; LXJ up with ZXJ down
                    // gives double yellow whatever TXJ is.
                    if(LXJ_IN.IsRelayUp && ZXJ_IN.IsRelayUp && TXJ_IN.IsRelayUp)
                        return SignalColor.Green;
                    if (LXJ_IN.IsRelayUp && ZXJ_IN.IsRelayUp && (!TXJ_IN.IsRelayUp))
                        return SignalColor.Yellow;
                    if (LXJ_IN.IsRelayUp && (!ZXJ_IN.IsRelayUp))
                        return SignalColor.DoubleYellow;
                    if (!LXJ_IN.IsRelayUp && YXJ_IN.IsRelayUp)
                        return SignalColor.White;
                    return SignalColor.Red;
                //直线6灯兼进路色灯出站通过信号机
                case SignalType.直线6灯兼进路色灯出站通过信号机:
                    if (LXJ_IN.IsRelayUp && ZXJ_IN.IsRelayUp && TXJ_IN.IsRelayUp)
                        return SignalColor.Green;
                    // LUXJ splits the state LXJ and ZXJ up with TXJ down: down gives yellow, up
                    // gives green plus yellow; the two tests exclude each other.
                    if (LXJ_IN.IsRelayUp && ZXJ_IN.IsRelayUp && (!TXJ_IN.IsRelayUp) && (!LUXJ_IN.IsRelayUp))
                        return SignalColor.Yellow;
                    if (LXJ_IN.IsRelayUp && (!ZXJ_IN.IsRelayUp))
                        return SignalColor.DoubleYellow;
                    if (LXJ_IN.IsRelayUp && ZXJ_IN.IsRelayUp && (!TXJ_IN.IsRelayUp) && LUXJ_IN.IsRelayUp)
                        return SignalColor.GreenYellow;
                    if (!LXJ_IN.IsRelayUp && YXJ_IN.IsRelayUp)
                        return SignalColor.White;
                    return SignalColor.Red;
                //直线五个亮灯进出站信号机
                case SignalType.直线五个亮灯进出站信号机:
                    // Same table as the five-lamp through signal, plus white when DXJ is up and
                    // LXJ down.
                    if (LXJ_IN.IsRelayUp && ZXJ_IN.IsRelayUp && TXJ_IN.IsRelayUp)
                        return SignalColor.Green;
                    if (LXJ_IN.IsRelayUp && ZXJ_IN.IsRelayUp && (!TXJ_IN.IsRelayUp))
                        return SignalColor.Yellow;
                    if (LXJ_IN.IsRelayUp && (!ZXJ_IN.IsRelayUp))
                        return SignalColor.DoubleYellow;
                    if (!LXJ_IN.IsRelayUp && YXJ_IN.IsRelayUp)
                        return SignalColor.White;
                    if (!LXJ_IN.IsRelayUp && DXJ_IN.IsRelayUp)
                        return SignalColor.White;
                    return SignalColor.Red;
                //直线7灯兼进路色灯出站信号机
                case SignalType.直线7灯兼进路色灯出站信号机:
                    // The six-lamp table with the extra DXJ white test.
                    if (LXJ_IN.IsRelayUp && ZXJ_IN.IsRelayUp && TXJ_IN.IsRelayUp)
                        return SignalColor.Green;
                    if (LXJ_IN.IsRelayUp && ZXJ_IN.IsRelayUp && (!TXJ_IN.IsRelayUp) && (!LUXJ_IN.IsRelayUp))
                        return SignalColor.Yellow;
                    if (LXJ_IN.IsRelayUp && (!ZXJ_IN.IsRelayUp))
                        return SignalColor.DoubleYellow;
                    if (LXJ_IN.IsRelayUp && ZXJ_IN.IsRelayUp && (!TXJ_IN.IsRelayUp) && LUXJ_IN.IsRelayUp)
                        return SignalColor.GreenYellow;
                    if (!LXJ_IN.IsRelayUp && YXJ_IN.IsRelayUp)
                        return SignalColor.White;
                    if (!LXJ_IN.IsRelayUp && DXJ_IN.IsRelayUp)
                        return SignalColor.White;
                    return SignalColor.Red;
                //高柱多灯出站信号机
                case SignalType.高柱多灯出站信号机:
                    // Here LXJ up with ZXJ down gives a single yellow, LUXJ picks between green
                    // and green plus yellow, and TXJ is not read.
                    if (LXJ_IN.IsRelayUp && ZXJ_IN.IsRelayUp && (!LUXJ_IN.IsRelayUp))
                        return SignalColor.Green;
                    if (LXJ_IN.IsRelayUp && ZXJ_IN.IsRelayUp && LUXJ_IN.IsRelayUp)
                        return SignalColor.GreenYellow;
                    if (LXJ_IN.IsRelayUp && (!ZXJ_IN.IsRelayUp))
                        return SignalColor.Yellow;
                    if (!LXJ_IN.IsRelayUp && DXJ_IN.IsRelayUp)
                        return SignalColor.White;
                    return SignalColor.Red;
                //高柱多灯通过信号机
                case SignalType.高柱多灯通过信号机:
                    if (LXJ_IN.IsRelayUp && ZXJ_IN.IsRelayUp && TXJ_IN.IsRelayUp)
                        return SignalColor.Green;
                    if (LXJ_IN.IsRelayUp && ZXJ_IN.IsRelayUp && (!TXJ_IN.IsRelayUp))
                        return SignalColor.Yellow;
                    // Placed after green and yellow, so LXJ and ZXJ both up never reach it; with
                    // LXJ up, ZXJ down and SUJ up it wins over double yellow. SUJ_IN is read
                    // without a null check, so this type needs an SUJ relay.
                    if (LXJ_IN.IsRelayUp && SUJ_IN.IsRelayUp)
                        return SignalColor.YellowFlashYellow;
                    if (LXJ_IN.IsRelayUp && (!ZXJ_IN.IsRelayUp))
                        return SignalColor.DoubleYellow;
                    if (!LXJ_IN.IsRelayUp && YXJ_IN.IsRelayUp)
                        return SignalColor.White;
                    return SignalColor.Red;

                // Any type not listed shows red.
                default:
                    return SignalColor.Red;
            }
        }
        /// <summary>
        /// 初始化信号继电器
        /// </summary>
        public void InitRelays()
        {
            //输入中继器
            LXJ_IN = GetRelay(InputRelays, "LXJ");
            ZXJ_IN = GetRelay(InputRelays, "ZXJ");
            DXJ_IN = GetRelay(InputRelays, "DXJ");
            TXJ_IN = GetRelay(InputRelays, "TXJ");
            LUXJ_IN = GetRelay(InputRelays, "LUXJ");
            YXJ_IN = GetRelay(InputRelays, "YXJ");
            SUJ_IN = GetRelay(InputRelays, "SUJ");
            SNJJ_IN = GetRelay(InputRelays, "SNJJ");
            // Names must match RelayName exactly; a missing name leaves the field null, and only
            // DJ2 and SUJ_IN are checked for null later.
            DJ = GetRelay(InputRelays, "DJ");
            DJ2 = GetRelay(InputRelays, "2DJ");
            

            //输出中继器
            LXJ_OUT = GetRelay(OutputRelays, "LXJ");
            ZXJ_OUT = GetRelay(OutputRelays, "ZXJ");
            DXJ_OUT = GetRelay(OutputRelays, "DXJ");
            TXJ_OUT = GetRelay(OutputRelays, "TXJ");
            LUXJ_OUT = GetRelay(OutputRelays, "LUXJ");
            YXJ_OUT = GetRelay(OutputRelays, "YXJ");
            SUJ_OUT = GetRelay(OutputRelays, "SUJ");

            // Both power relays start up, so a new signal shows its type's aspect instead of
            // DSFail.
            DJ.IsRelayUp = true;
            if (DJ2 != null)
                DJ2.IsRelayUp = true;
        }

        //根据继电器名字来查找继电器
        private IOItem GetRelay(List<IOItem> relays, string relayName)
        {
            // Linear search returning the first relay with that name, or null when none matches;
            // with duplicate names the later entries are never found.
            foreach (var item in relays)
            {
                if (item.RelayName == relayName)
                    return item;
            }
            return null;
        }

        public override void ReadXml(System.Xml.XmlReader reader)
        {
            base.ReadXml(reader);
            // Relay lists filled by the base reader are emptied, so InitRelays finds only relays
            // added after this point.
            InputRelays.Clear();
            OutputRelays.Clear();

            // Circles become lamps in file order, so the first circle is lights_[0]; every other
            // graphic goes to lines_.
            foreach (var item in graphics_)
            {
                if (item is Circle)
                {
                    lights_.Add(item as Circle);
                }
                else
                {
                    lines_.Add(item as Line);
                }
            }
        }
        
        /// <summary>
        /// The post lines are always white; lights_[0] is the main lamp and lights_[1] the second
        /// lamp.
        /// </summary>
        protected override void OnRender(System.Windows.Media.DrawingContext dc)
        {
            foreach (Line item in lines_)
            {
                item.OnRender(dc, linePen);
            }

            //绘制灯光
            switch (SColor)
            {
                // Single-colour aspects blank the second lamp if there is one; two-colour aspects
                // write lights_[1] directly, so they need a signal with at least two circles.
                case SignalColor.Red:
                    lights_[0].OnRender(dc, System.Windows.Media.Brushes.Red);
                    DrawEmptyLight_1(dc);
                    break;
                case SignalColor.Green:
                    lights_[0].OnRender(dc, System.Windows.Media.Brushes.Green);
                    DrawEmptyLight_1(dc);
                    break;
                case SignalColor.Yellow:
                    lights_[0].OnRender(dc, System.Windows.Media.Brushes.Yellow);
                    DrawEmptyLight_1(dc);
                    break;
                case SignalColor.Blue:
                    lights_[0].OnRender(dc, System.Windows.Media.Brushes.Blue);
                    DrawEmptyLight_1(dc);
                    break;
                case SignalColor.White:
                    lights_[0].OnRender(dc, System.Windows.Media.Brushes.White);
                    DrawEmptyLight_1(dc);
                    break;
                case SignalColor.RedYellow:
                    lights_[0].OnRender(dc, System.Windows.Media.Brushes.Red);
                    lights_[1].OnRender(dc, System.Windows.Media.Brushes.Yellow);
                    break;
                case SignalColor.RedWhite:
                    lights_[0].OnRender(dc, System.Windows.Media.Brushes.Red);
                    lights_[1].OnRender(dc, System.Windows.Media.Brushes.White);
                    break;
                case SignalColor.GreenYellow:
                    lights_[0].OnRender(dc, System.Windows.Media.Brushes.Green);
                    lights_[1].OnRender(dc, System.Windows.Media.Brushes.Yellow);
                    break;
                case SignalColor.DoubleYellow:
                    lights_[0].OnRender(dc, System.Windows.Media.Brushes.Yellow);
                    lights_[1].OnRender(dc, System.Windows.Media.Brushes.Yellow);
                    break;
                case SignalColor.DoubleGreen:
                    lights_[0].OnRender(dc, System.Windows.Media.Brushes.Green);
                    lights_[1].OnRender(dc, System.Windows.Media.Brushes.Green);
                    break;
                case SignalColor.DSFail:
                    // Alternates red and black as FlashFlag changes; IsFlashing is true whenever
                    // DJ is down, which is the only way SColor returns DSFail.
                    lights_[0].OnRender(dc, FlashFlag ? System.Windows.Media.Brushes.Red : System.Windows.Media.Brushes.Black);
                    DrawEmptyLight_1(dc);
                    break;
                case SignalColor.DS2Fail:
                    lights_[0].OnRender(dc, defaultBrush_);
                    DrawEmptyLight_1(dc);
                    break;
                case SignalColor.YellowFlashYellow:
                    // The main lamp stays yellow while the second alternates yellow and black with
                    // FlashFlag.
                    lights_[0].OnRender(dc, System.Windows.Media.Brushes.Yellow);
                    lights_[1].OnRender(dc, FlashFlag ? System.Windows.Media.Brushes.Yellow : System.Windows.Media.Brushes.Black);
                    break;
                default:
                    break;
            }

            dc.DrawText(formattedName_, namePoint_);
            IsStatusChanged = false;
        }

        private void DrawEmptyLight_1(System.Windows.Media.DrawingContext dc)
        {
            // The check lets one-lamp signals use the single-colour cases.
            if (lights_.Count > 1)
            {
                lights_[1].OnRender(dc, System.Windows.Media.Brushes.Black);
            }
        }

        /// <summary>
        /// SUJ is the only relay handled: its state is copied to SNJJ, so SNJJ_IN must exist
        /// whenever SUJ changes.
        /// </summary>
        public void OnRelayStatusChange(IOItem ioItem)
        {
            //在立即解锁后，点灯条件与双断条件同步
            if (ioItem == SUJ_IN)
            {
                SNJJ_IN.IsRelayUp = SUJ_IN.IsRelayUp;
            }
        }


        /// <summary>
        /// 将输出继电器的值赋给输入继电器，用于设置零点灯条件
        /// </summary>
        public void SetInputRelays()
        {
            // Pairs relays by index, so InputRelays must start with the same relays in the same
            // order as OutputRelays and be at least as long; output 0 feeds input 0, output 1
            // feeds input 1, and so on.
            for (int i = 0; i < OutputRelays.Count; i++)
            {
                InputRelays[i].IsRelayUp = OutputRelays[i].IsRelayUp;
            }
            //在立即解锁后，点灯条件与双断条件同步
            if(SUJ_IN != null)
            {
                // Done after the copy, so SNJJ takes the value SUJ has just received.
                SNJJ_IN.IsRelayUp = SUJ_IN.IsRelayUp;
            }
            InvalidateVisual();
        }
        /// <summary>
        /// Signals have no timed drive, so there is nothing to finish here.
        /// </summary>
        public void OnDriveTime()
        {

        }

        /// <summary>
        /// 操作区段菜单项
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            //按继电器状态设置菜单项的勾选
            foreach (var item in InputRelays)
            {
                // Ticks menu items whose header equals an input relay name according to that
                // relay's state, before the base handler runs.
                foreach (System.Windows.Controls.MenuItem ci in RightButtonMenu.Items)
                {
                    if (item.RelayName == ci.Header as string)
                    {
                        ci.IsChecked = item.IsRelayUp;
                    }
                }
            }
            base.OnMouseRightButtonUp(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // A left click reuses the right-click handling.
            OnMouseRightButtonUp(e);
        }

        //灯光
        private List<Circle> lights_ = new List<Circle>();
        /// <summary>
        /// Filled by ReadXml and drawn on every render, alongside the lamp circles in lights_.
        /// </summary>
        private List<Line> lines_ = new List<Line>();

        /// <summary>
        /// One white pen shared by the post lines of every signal.
        /// </summary>
        private static System.Windows.Media.Pen linePen = new System.Windows.Media.Pen(System.Windows.Media.Brushes.White, 3);

        /// <summary>
        /// Aspects produced by SColor; values naming two colours make OnRender light lights_[1] as
        /// well.
        /// </summary>
        public enum SignalColor
        {
            /// <summary>
            /// 红灯
            /// </summary>
            Red = 0,
            /// <summary>
            /// 绿灯
            /// </summary>
            Green = 1,
            /// <summary>
            /// 黄灯
            /// </summary>
            Yellow = 2,
            /// <summary>
            /// 蓝灯
            /// </summary>
            Blue = 3,
            /// <summary>
            /// 白灯
            /// </summary>
            White = 4,
            /// <summary>
            /// 红+黄灯
            /// </summary>
            RedYellow = 5,
            /// <summary>
            /// 红+白灯
            /// </summary>
            RedWhite = 6,
            /// <summary>
            /// 绿+黄灯
            /// </summary>
            GreenYellow = 7,
            /// <summary>
            /// 双黄灯
            /// </summary>
            DoubleYellow = 8,
            /// <summary>
            /// 双绿
            /// </summary>
            DoubleGreen = 9,
            /// <summary>
            /// 双闪黄
            /// </summary>
            YellowFlashYellow = 10,
            /// <summary>
            /// DS断时的红灯
            /// </summary>
            DSFail = 11,
            /// <summary>
            /// DS2断时的红灯
            /// </summary>
            DS2Fail = 12,
        }
    }
}
