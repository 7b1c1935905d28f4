/*
 * Simulates a plain track section whose occupancy is the single track relay GJ, which InitRelays
 * takes from the first input relay and which must be bound before anything reads it. SetOccupy
 * registers train ids and raises GJ only when none remain. OnRender draws every line red when
 * occupied or cyan when clear. SortBalise drops unlinked XBalises and writes diagnostics to the
 * debug output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Media;
using 线路绘图工具;
namespace LineSimulation
{
    /// <summary>
    /// 区段
    /// </summary>
    public class Section : 线路绘图工具.Section, ITrackSide, IOccupy, IBaliseTrack
    {
        private IOItem GJ;
        /// <summary>
        /// 该区段是否被占用
        /// </summary>
        public bool IsOccupied
        {
            get { return !GJ.IsRelayUp; }
        }

        /// <summary>
        /// 该区段上多有的XBalise
        /// </summary>
        internal List<XBalise> XBalises { get; }

        /// <summary>
        /// 该区段上多有的Balise
        /// </summary>
        public List<Balise> Balises { get; }
        #region IOccupy
        public string SectionName => name_;
        #endregion
        //经过该区段的所有列车的编号
        private HashSet<int> trains = new HashSet<int>();

        /// <summary>
        /// Static pens shared by all sections and also used by RailSwitch, so changing them
        /// recolours both.
        /// </summary>
        public static Pen DefaultPen { get; } = new Pen(Brushes.Cyan, 3);
        public static Pen OccupyPen { get; } = new Pen(Brushes.Red, 3);

        public Section()
        {
            XBalises = new List<XBalise>();
            Balises = new List<Balise>();
        }

        /// <summary>
        /// Several trains may overlap; GJ stays down until the last registered id is removed, and
        /// removing an unknown id while the set is empty raises it.
        /// </summary>
        public void SetOccupy(bool value, int trainId)
        {
            if (value)
            {
                trains.Add(trainId);
                GJ.IsRelayUp = false;
            }
            else
            {
                trains.Remove(trainId);
                if (trains.Count == 0)
                {
                    GJ.IsRelayUp = true;
                }
            }
            InvalidateVisual(); //重绘
        }

        public void InitRelays()
        {
            GJ = InputRelays[0];
            GJ.IsRelayUp = true;
        }

        protected override void OnRender(DrawingContext dc)
        {
            foreach (Graphic g in graphics_)
            {
                // Only Line graphics are drawn; anything else in graphics_ is skipped.
                var line = g as Line;

                //设置画笔的线条颜色
                if (line != null)
                {
                    line.OnRender(dc, IsOccupied ? OccupyPen : DefaultPen);
                }
            }

            //绘制名称
            dc.DrawText(formattedName_, namePoint_);
        }

        public void OnRelayStatusChange(IOItem ioItem)  
        {
        }

        /// <summary>
        /// 操作区段菜单项
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)  
        {
            base.OnMouseRightButtonUp(e);
        }

        #region 整理标签 

        /// <summary>
        /// Only diagnoses: warns when fewer than two balises exist, drops XBalises linked in
        /// neither direction, then prints each remaining one and a True line whenever ContainsSelf
        /// reports a match for its upward or downward list.
        /// </summary>
        internal void SortBalise()
        {
            //标签数量不足时输出错误区段
            if (Balises.Count < 2)
            {
                Debug.Write("Error section:" + Name + " ");
            }

            //去除没有和其他贯通的XBalise
            foreach (var xb in XBalises.ToArray())
            {
                // The enclosing loop runs over a ToArray copy, so removing from XBalises here does
                // not disturb the enumeration.
                if (xb.UpwardBalises.Count == 0 && xb.DownwardBalises.Count == 0)
                {
                    XBalises.Remove(xb);
                }
            }

            foreach (var xb in XBalises)
            {
                Debug.Print(xb.ToString());
                //正向包含自己
                if (xb.ContainsSelf(xb.UpwardBalises)) { Debug.Print("True"); }
                //反向包含自己
                if (xb.ContainsSelf(xb.DownwardBalises)) { Debug.Print("True"); }
            }
            Debug.WriteLine("");
        }
        #endregion
        
    }
}
