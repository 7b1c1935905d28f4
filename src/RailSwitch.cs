/*
 * Simulates a rail switch on the line drawing, keeping its state in relays: DBJ and FBJ give the
 * indicated position, DGJ the occupancy, and DCJ, FCJ and SJ_OUT are the drive commands.
 * InitRelays must bind these fields before any other member reads them. SetInputRelays starts a
 * drive by dropping both position relays, setting DrivingSeconds to 6 and remembering the
 * direction, and OnDriveTime later raises the matching position relay. SetOccupy tracks train ids
 * so the switch clears only when the last train leaves. OnRelayStatusChange passes changes to
 * sibling switches in the same SwitchSection or to the paired DoubleSwitch, and OnRender colours
 * each leg from occupancy and position.
 */
using System.Collections.Generic;
using System.Windows.Input;
using System.Xml;
using 线路绘图工具;

namespace LineSimulation
{
    /// <summary>
    /// 道岔
    /// </summary>
    public class RailSwitch : 线路绘图工具.RailSwitch, IFlashWarnning, ITrackSide, IDriveable, IOccupy, IBaliseTrack
    {
        //继电器
        private IOItem DBJ;
        /// <summary>
        /// DBJ and FBJ are the normal and reverse indication relays read by Position; SJ_IN takes
        /// SJ_OUT's value when a drive starts and is dropped by OnDriveTime; DGJ is up while no
        /// train is registered.
        /// </summary>
        private IOItem FBJ;
        private IOItem SJ_IN;
        private IOItem DGJ;

        private IOItem DCJ;
        private IOItem FCJ;
        private IOItem SJ_OUT;

        /// <summary>
        /// 该道岔是否被占用
        /// </summary>
        public bool IsOccupied
        {
            // A dropped DGJ means occupied; SetOccupy keeps it down while any train id remains in
            // the set.
            get { return !DGJ.IsRelayUp; }
        }

        /// <summary>
        /// 表户位置
        /// </summary>
        internal SwitchPosition Position
        {
            get
            {
                // A definite position needs exactly one indication relay up; both up, or both down
                // as during a drive, gives 四开.
                if(DBJ.IsRelayUp && !FBJ.IsRelayUp)
                    return SwitchPosition.定位;
                if (!DBJ.IsRelayUp && FBJ.IsRelayUp)
                    return SwitchPosition.反位;
                return SwitchPosition.四开;
            }
        }

        public List<Balise> Balises { get; }

        #region IFlashWarnning接口
        public bool IsFlashing
        {
            get
            {
                return Position == SwitchPosition.四开;
            }
        }

        public bool FlashFlag { get; set; }
        #endregion

        #region IRemoteControled
        /// <summary>
        /// 与该道岔组合的另一个道岔
        /// </summary>
        public RailSwitch DoubleSwitch { get; set; }
        #endregion

        /// <summary>
        /// 道岔所在的道岔区段
        /// </summary>
        public SwitchSection SSection { get; set; }

        /// <summary>
        /// 状态是否改变
        /// </summary>
        public bool IsStatusChanged { get; set; }

        /// <summary>
        /// 驱动剩余秒数
        /// </summary>
        public int DrivingSeconds { get; set; }

        //经过该道岔的所有列车的编号
        HashSet<int> trains = new HashSet<int>();

        //已经绘制的表示道岔底表示线
        Line normalNail_ = new Line();
        /// <summary>
        /// Short strokes from the end of the common leg to the start of the normal or reverse leg;
        /// ReadXml places them and OnRender draws one to show which way the switch lies.
        /// </summary>
        Line reverseNail_ = new Line();
        #region 驱动道岔方向表示线的isDriving参数

        /// <summary>
        /// 是否驱动定位继电器
        /// </summary>
        bool bDrivingNormal_ = false;

        /// <summary>
        /// 是否驱动反位继电器
        /// </summary>
        bool bDrivintReverse_ = false;
        #endregion

        /// <summary>
        /// Only Balises is created here; the relay fields stay null until InitRelays runs.
        /// </summary>
        public RailSwitch()
        {
            Balises = new List<Balise>();
        }

        /// <summary>
        /// The id set lets several trains overlap on the switch; adding an id already present
        /// changes nothing but still forces DGJ down, and DGJ rises only when the set is empty
        /// after a removal.
        /// </summary>
        public void SetOccupy(bool value, int trainId)
        {
            if (value)
            {
                trains.Add(trainId);
                DGJ.IsRelayUp = false;
            }
            else
            {
                trains.Remove(trainId);
                if (trains.Count == 0)
                {
                    DGJ.IsRelayUp = true;
                }
            }
            InvalidateVisual(); //重绘

            OnRelayStatusChange(DGJ);   //通知定位道岔
        }

        protected override void OnRender(System.Windows.Media.DrawingContext dc)
        {
            DrawSection(dc, SectionIndexList[0], IsOccupied);
            // When occupied, the normal leg is red unless the switch lies reverse, and the reverse
            // leg red unless it lies normal, so 四开 shows both red. Example: occupied and 定位 gives
            // a red common leg, a red normal leg and a cyan reverse leg.
            DrawSection(dc, SectionIndexList[1], IsOccupied && Position != SwitchPosition.反位);
            DrawSection(dc, SectionIndexList[2], IsOccupied && Position != SwitchPosition.定位);

            switch (Position)
            {
                case SwitchPosition.定位:
                    normalNail_.OnRender(dc, IsOccupied ? Section.OccupyPen : Section.DefaultPen);

                    break;

                case SwitchPosition.反位:
                    reverseNail_.OnRender(dc, IsOccupied ? Section.OccupyPen : Section.DefaultPen);
                    break;

                case SwitchPosition.四开:
                    // Both nails are drawn red only on frames where FlashFlag is set and are left
                    // undrawn otherwise, so alternating FlashFlag makes them blink.
                    if (IsFlashing && FlashFlag)
                    {
                        normalNail_.OnRender(dc, Section.OccupyPen);
                        reverseNail_.OnRender(dc, Section.OccupyPen);
                    }

                    break;
                default:
                    break;
            }

            dc.DrawText(formattedName_, namePoint_);

            IsStatusChanged = false;
        }

        /// <summary>
        /// 根据绘图对象序号，绘制对象
        /// </summary>
        /// <param name="sectionIndexs">绘图对象序号</param>
        /// <param name="dc"></param>
        /// <param name="isOccupied">是否被占用</param>
        private void DrawSection(System.Windows.Media.DrawingContext dc, List<int> sectionIndexs, bool isOccupied)
        {
            foreach (var item in sectionIndexs)
            {
                var line = graphics_[item] as Line;
                line.OnRender(dc, isOccupied ? Section.OccupyPen : Section.DefaultPen);
            }
        }

        public override void ReadXml(XmlReader reader)
        {
            base.ReadXml(reader);

            // Needs the base reader to have filled graphics_ and SectionIndexList: both nails
            // start at the second point of the common leg's first line and end at the first point
            // of the normal or reverse leg's first line.
            normalNail_.Points[0] = reverseNail_.Points[0] = (graphics_[SectionIndexList[0][0]] as Line).Points[1];
            normalNail_.Points[1] = (graphics_[SectionIndexList[1][0]] as Line).Points[0];
            reverseNail_.Points[1] = (graphics_[SectionIndexList[2][0]] as Line).Points[0];
        }

        /// <summary>
        /// Binding is by position, so inputs must be listed as DBJ, FBJ, SJ_IN, DGJ and outputs as
        /// DCJ, FCJ, SJ_OUT; raising DBJ and DGJ makes a new switch read as normal and unoccupied.
        /// </summary>
        public void InitRelays()
        {
            //继电器
            DBJ = InputRelays[0];
            FBJ = InputRelays[1];
            SJ_IN = InputRelays[2];
            DGJ = InputRelays[3];

            DCJ = OutputRelays[0];
            FCJ = OutputRelays[1];
            SJ_OUT = OutputRelays[2];

            DBJ.IsRelayUp = true;
            DGJ.IsRelayUp = true;
        }

        public void OnRelayStatusChange(IOItem ioItem)
        {
            //占用状态改变时，重绘同区段的其他道岔
            if (ioItem == DGJ)
            {
                foreach (var item in SSection.Switches)
                {
                    if (item != this)
                    {
                        item.InvalidateVisual();
                    }
                }
            }
            //同步到组合道岔的同名继电器，并重绘组合道岔
            else if (DoubleSwitch != null)
            {
                foreach (var item in DoubleSwitch.InputRelays)
                {
                    // Matching is by RelayName, so the paired switch must use identical names;
                    // each match is updated and the partner redrawn.
                    if (item.RelayName == ioItem.RelayName)
                    {
                        item.IsRelayUp = ioItem.IsRelayUp;
                        DoubleSwitch.InvalidateVisual();
                    }
                }
            }
        }

        /// <summary>
        /// 根据不同的信号机的输出驱车道岔的输入条件
        /// </summary>
        public void SetInputRelays()
        {
            // Nothing happens unless a command relay is up and DrivingSeconds is below zero; since
            // it is set to 6 here, further calls are ignored until something lowers it below zero.
            if ((DCJ.IsRelayUp || FCJ.IsRelayUp) && DrivingSeconds < 0)
            {
                DBJ.IsRelayUp = false;
                FBJ.IsRelayUp = false;

                DrivingSeconds = 6;

                // If both commands are up, both flags are set and OnDriveTime gives the normal
                // direction priority.
                bDrivingNormal_ = DCJ.IsRelayUp;
                bDrivintReverse_ = FCJ.IsRelayUp;
                SJ_IN.IsRelayUp = SJ_OUT.IsRelayUp;

                // The commands are copied to the partner, which is driven too; if the partner
                // points back here, the nested call stops because DrivingSeconds is already 6.
                if (DoubleSwitch != null)
                {
                    DoubleSwitch.DCJ.IsRelayUp = DCJ.IsRelayUp;
                    DoubleSwitch.FCJ.IsRelayUp = FCJ.IsRelayUp;
                    DoubleSwitch.SJ_OUT.IsRelayUp = SJ_OUT.IsRelayUp;
                    DoubleSwitch.SetInputRelays();
                }
            }
        }

        /// <summary>
        /// With neither flag set, no indication relay is raised and the switch stays in 四开; the
        /// flags and SJ_IN are cleared in every case.
        /// </summary>
        public void OnDriveTime()
        {
            if (bDrivingNormal_)
            {
                DBJ.IsRelayUp = true;
            }
            else if(bDrivintReverse_)
            {
                FBJ.IsRelayUp = true;
            }
            bDrivingNormal_ = bDrivintReverse_ = false;
            SJ_IN.IsRelayUp = false;
            InvalidateVisual();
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
                // Ticks each menu item whose header text equals an input relay's name according to
                // that relay's state, before the base handler runs.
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
            OnMouseRightButtonUp(e);
        }
        #region IOccupy
        string IOccupy.SectionName => SectionName;
        #endregion
    }

}
