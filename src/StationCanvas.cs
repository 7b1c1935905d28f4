/*
 * Canvas that loads the station's elements from StationElements.xml as its children and builds the
 * SimTrainManager over them. It runs two kinds of timers. A DispatcherTimer ticks the trains. A
 * one-second System.Timers.Timer flashes warnings and counts down drive times on the dispatcher.
 * It also builds right-click relay menus for track-side devices, attaches IO items to devices and
 * groups switches into SwitchSection objects by name. Dragging with the left button scrolls the
 * main window's view of the canvas.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using 线路绘图工具;

namespace LineSimulation
{
    internal class StationCanvas:Canvas
    {
        private StationElements elements_;
       
        private SimTrainManager manager_;

        private Point lastPosition_ = new Point();
        private List<SwitchSection> switchSections_ = new List<SwitchSection>();

        /// <summary>
        /// Any failure while reading the elements or building the manager is shown in a message box
        /// and leaves manager_ null, which SetTrainTimer checks.
        /// </summary>
        public StationCanvas() : base()
        {
            try
            {
                OpenLineData();

                manager_ = new SimTrainManager(this, elements_.Elements); // Only use the UIElement(this) for invoking
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }

        /// <summary>
        /// The DispatcherTimer ticks on the UI thread, so train steps and the occupancy changes
        /// they make run there. Each call starts one more timer.
        /// </summary>
        internal void SetTrainTimer(double seconds)
        {
            if (manager_ != null)
            {
                DispatcherTimer timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(seconds);
                timer.Tick += (manager_.TrainTimer_Elapsed);
                timer.Start();
            }
        }

        /// <summary>
        /// Returns the first occupiable element with this section name and station ID, or null if
        /// there is none.
        /// </summary>
        internal IOccupy FindSectionByName(string deviceName, int stationID)
        {

            GraphicElement ele = elements_.Elements.Find(element =>
                element is IOccupy ?
                (element as IOccupy).SectionName == deviceName && element.StationID == stationID
                : false);

            return ele as IOccupy;
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the handler passes its
        /// work to the canvas dispatcher.
        /// </summary>
        internal void SetFlashTimer()
        {
            System.Timers.Timer flashTimer = new System.Timers.Timer(1000);
            flashTimer.Elapsed += FlashTimer_Elapsed;
            flashTimer.Start();
        }

        private void FlashTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (var item in Children)
                {
                    FlashingDeviceOnTimer(item);
                    DrivingDeviceOnTimer(item);
                }
            }));
        }

        /// <summary>
        /// DrivingSeconds is a countdown in which -1 means idle. Example: set to 2, the next ticks
        /// take it to 1 and then 0, and the third tick calls OnDriveTime once and sets -1.
        /// </summary>
        private static void DrivingDeviceOnTimer(object item)
        {
            if (item is IDriveable)
            {
                IDriveable dd = item as IDriveable;
               
                if (dd.DrivingSeconds > 0)
                {
                    dd.DrivingSeconds--;
                }
                else if (dd.DrivingSeconds == 0)
                {
                    dd.OnDriveTime();
                    dd.DrivingSeconds = -1;
                }
            }
        }

        /// <summary>
        /// Flashing devices swap FlashFlag each second and are invalidated so they redraw in the
        /// other state.
        /// </summary>
        private static void FlashingDeviceOnTimer(object item)
        {
            if (item is IFlashWarnning)
            {
                IFlashWarnning fw = item as IFlashWarnning;
                if (fw.IsFlashing)
                {
                    fw.FlashFlag = !fw.FlashFlag;
                    (item as UIElement).InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Every child is cast to GraphicElement here. Storing the element in the menu's Tag lets
        /// RelayMenu_Click find the device from the clicked item. Each input relay becomes a menu
        /// item that is checked while the relay is up.
        /// </summary>
        internal void InitDeviceRelays()
        {
            foreach (var item in Children)
            {
                (item as GraphicElement).RightButtonMenu.Items.Clear();
                (item as GraphicElement).RightButtonMenu.Tag = item; //save the sending element to tag.

                if (item is ITrackSide) //implementation of ITrackSide
                {
                    //inits relays
                    (item as ITrackSide).InitRelays();

                    // binding relays to the element's item
                    foreach (var r in (item as TrackSideDevice).InputRelays)
                    {
                        (item as GraphicElement).AddMenuItem(r.RelayName, RelayMenu_Click).IsChecked = r.IsRelayUp;
                    }
                }
            }
        }

        /// <summary>
        /// Matches the clicked item's header against relay names and toggles only the first match.
        /// It then brings the check mark, the drawing and the device logic in line with the new
        /// state.
        /// </summary>
        private void RelayMenu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (sender as MenuItem);
            TrackSideDevice device = ((item.Parent as ContextMenu).Tag as TrackSideDevice);
            foreach (var r in device.InputRelays)
            {
                if(r.RelayName == (item.Header as string))
                {
                    r.IsRelayUp = !r.IsRelayUp;
                    item.IsChecked = r.IsRelayUp;
                    device.InvalidateVisual();
                    (device as ITrackSide).OnRelayStatusChange(r);
                    return;
                
                }
            }
        }

        private void OpenLineData()
        {
            elements_ = StationElements.Open("StationElements.xml", this);
            elements_.CheckDoubleSwitch();
        }

        /// <summary>
        /// Devices that report a status change copy it into their input relays.
        /// </summary>
        internal void UpdateDevcieStatus()
        {
            foreach (var item in Children)
            {
                if (item is IDriveable)
                {
                    if ((item as IDriveable).IsStatusChanged)
                    {
                        (item as IDriveable).SetInputRelays();
                    }
                }
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            lastPosition_ = e.GetPosition(MainWindow.Instance); // use base UIElement for capturing the mouse.
        }

        /// <summary>
        /// Positions are taken relative to the main window, and the stored point is updated on
        /// every move, so each event scrolls by the distance since the last one. Example: pressing
        /// at (100, 100) and moving to (110, 95) scrolls by (10, -5).
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
               
                Point curPosition = e.GetPosition(MainWindow.Instance); //use base UIElement for capturing the mouse.
               
                Vector delta = curPosition - lastPosition_;

                MainWindow.Instance.ScrollStationCanvas(delta);

                lastPosition_ = curPosition;
                
            }
        }

        /// <summary>
        /// A track-side device matches on its shown name (FullName for IPreName devices) and ID,
        /// takes the item as input or output, and ends the search. A switch whose name differs can
        /// still match on SectionName and SectionID. It then always gets the item as an input,
        /// joins its switch section, and the search goes on, so every switch of that section gets
        /// the item and FromDevice ends up as the last one. Unmatched items are reported.
        /// </summary>
        internal void LoadDeviceIO(IOItem ioItem, bool isInput)
        {
            bool isFound = false;
            foreach (var item in Children)
            {
                if (item is TrackSideDevice)
                {
                    TrackSideDevice device = item as TrackSideDevice;
                    string deviceShowName = (device is IPreName) ? (device as IPreName).FullName : device.Name;
                    if (deviceShowName == ioItem.DeviceName && device.ID == ioItem.DeviceID)
                    {
                        if (isInput)
                        {
                            device.InputRelays.Add(ioItem);

                        }
                        else
                        {
                            device.OutputRelays.Add(ioItem);
                        }
                        ioItem.FromDevice = device;
                        isFound = true;
                        break;
                    }
                    else if (item is RailSwitch)
                    {
                        RailSwitch rs = item as RailSwitch;
                        if (rs.SectionName == ioItem.DeviceName && rs.SectionID == ioItem.DeviceID)
                        {
                            rs.InputRelays.Add(ioItem);
                            LoadSwitchSection(rs, ioItem);
                            ioItem.FromDevice = rs;
                            isFound = true;
                        }
                    }
                }
            }

            if (!isFound)
            {
                MessageBox.Show(string.Format("IO: DeviceName {0}, ID {1}, RelayName {2}", ioItem.DeviceName, ioItem.DeviceID, ioItem.RelayName));
            }
        }

        /// <summary>
        /// Switches are grouped by the IO device name, and a new group takes its StationID and ID
        /// from the first switch added to it.
        /// </summary>
        private void LoadSwitchSection(RailSwitch rs, IOItem ioItem)
        {
            foreach (var s in switchSections_)
            {
                if (s.Name == ioItem.DeviceName)
                {
                    if (!s.Switches.Contains(rs))
                    {
                        s.Switches.Add(rs);
                        rs.SSection = s;
                    }
                    return;
                }
            }

            SwitchSection newSection = new SwitchSection();
            newSection.Name = ioItem.DeviceName;
            newSection.StationID = rs.StationID;
            newSection.ID = rs.ID;
            newSection.Switches.Add(rs);
            rs.SSection = newSection;
            switchSections_.Add(newSection);
        }
    }
}
