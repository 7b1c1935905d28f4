/*
 * Simulates trains running over the station topology and reports the balises they pass to the
 * controllers that registered them. The constructor loads the topology from StationTopoloty.xml,
 * opens a UDP server and attaches balises from BaliseInfo.xml to the track elements. Controller
 * packets register, unregister or set the speed of a train, and each register adds or replaces one
 * SimTrain in trains_. Each call to TrainTimer_Elapsed lets every train take one step: it reports
 * a balise, releases the node it left, or enters the next node. Occupancy is set and cleared on
 * the device objects as the train moves. Every outgoing packet is written into the one socket's
 * SendBuf.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using 线路绘图工具;
using AsyncSocket;

namespace LineSimulation
{
    internal class SimTrainManager
    {
        /// <summary>
        /// Nodes of the station topology read in the constructor; registration finds a train's
        /// starting node here by device name.
        /// </summary>
        private List<TopolotyNode> topoNodes_;
        private AsyncUdpServer sock_;
        /// <summary>
        /// Registered trains, at most one per train ID, because RegistTrain removes any earlier
        /// entry with the same ID before adding. Every timer tick advances each of them.
        /// </summary>
        private List<SimTrain> trains_ = new List<SimTrain>();

        /// <summary>
        /// Outgoing packet types, written as a UInt16 after a leading zero UInt16. The balise
        /// packet then adds the balise name as a BinaryWriter length-prefixed string.
        /// </summary>
        private enum SendPkgType : int
        {
            SIM2CTRL_REG_OK = 7,
            SIM2CTRL_REG_FAIL = 8,
            SIM2CTRL_BALISE = 9,           
        }

        /// <summary>
        /// Incoming packet types, read as the first UInt16 of each controller packet. A UInt16
        /// train ID follows.
        /// </summary>
        private enum RecvPkgType : int
        {
            CTRL2SIM_REG = 8,
            CTRL2SIM_UNREG = 9,
            CTRL2SIM_SPEED = 10,           
        }

        /// <summary>
        /// One simulated train. curNode_ is the node it is on, and lastNode_ is the node it came
        /// from and has not yet released. The two are equal once the previous node has been
        /// released.
        /// </summary>
        class SimTrain
        {
            private int trainID_;
            internal int TrainID { get => trainID_; } 
            private AsyncUdpServer sock_;
            private IPEndPoint trainEp_;
            internal IPEndPoint TrainEp { get => trainEp_; }

            private TopolotyNode curNode_;
            private bool bMoving_ = false;
            private bool bRight_ = true;
            /// <summary>
            /// Any value outside the current node's balise range, including -1, means no balise is
            /// left on this node. The next tick then releases the previous node or moves on.
            /// </summary>
            private int iBalise_ = 0; // counting from 0 to depend on index of the Balises
            private Window window_;
            private TopolotyNode lastNode_;

            /// <summary>
            /// The start node is marked occupied at once. Passing a null sender keeps OccupyCurrent
            /// from touching a timer.
            /// </summary>
            internal SimTrain(int trainID, IPEndPoint trainEp, TopolotyNode startNode, AsyncUdpServer sock, Window window)
            {
                trainID_ = trainID;
                trainEp_ = trainEp;
                sock_ = sock;
                curNode_ = startNode;
                lastNode_ = curNode_;
                window_ = window;

                OccupyCurrent(null, null);
            }

            /// <summary>
            /// Clears the previous node if it is still held, then the current one. Example: a train
            /// that entered B without yet releasing A clears A, then sets lastNode_ to B and clears
            /// B.
            /// </summary>
            internal void Unregist()
            {
                ReleaseLast();
                if (lastNode_ != curNode_)
                {
                    lastNode_ = curNode_;
                    ReleaseLast();
                }
            }

            /// <summary>
            /// Marks the current node occupied under this train's ID only if nothing holds it yet,
            /// so an existing occupancy stays as it is. When called as a timer tick it stops that
            /// timer, which makes the delayed occupy run once.
            /// </summary>
            private void OccupyCurrent(object sender, EventArgs e)
            {
                IOccupy sect = curNode_.NodeDevice as IOccupy;
                if (!sect.IsOccupied)
                {
                    sect.SetOccupy(true, trainID_);
                }
                if (sender != null)
                {
                    (sender as DispatcherTimer).Stop();
                }
            }

            /// <summary>
            /// Two switch nodes sharing a SectionID are one occupied section, so moving between
            /// them hands the train on to the current switch without clearing it.
            /// </summary>
            private void ReleaseLast()
            {
                // The hand-over applies only when the train has really moved between two switches.
                // In every other case the previous node's occupancy is simply cleared.
                if (lastNode_ != curNode_ && lastNode_.NodeDevice is RailSwitch preRs && curNode_.NodeDevice is RailSwitch curRs)
                {
                    if (preRs.SectionID == curRs.SectionID)
                    {
                        preRs.SetOccupy(false, trainID_);
                        curRs.SetOccupy(true, trainID_);
                        return;
                    } 
                }
                (lastNode_.NodeDevice as IOccupy).SetOccupy(false, trainID_);
            }

            /// <summary>
            /// Stopping on a node boundary releases the previous node after one second on the UI
            /// dispatcher, since occupancy is drawn by WPF elements; not if a tick has released
            /// it meanwhile.
            /// </summary>
            internal void SetSpeed(Int16 speed)
            {
                if (bMoving_ && speed == 0 && curNode_ != lastNode_)
                {
                    TopolotyNode stopNode = lastNode_;
                    _ = Task.Run(async () =>
                      {
                          await Task.Delay(1000);
                          window_.Dispatcher.Invoke(new Action(() =>
                          {
                              if (lastNode_ == stopNode)
                              {
                                  ReleaseLast();
                              }
                          }));
                      });
                }

                // The sign of the speed sets the direction: positive is right, negative is left.
                // The manager casts the received UInt16 to Int16, so 65535 arrives as -1 and moves
                // the train left.
                bMoving_ = speed != 0;
                bRight_ = speed > 0;
            }

            /// <summary>
            /// Each tick takes one step: report the next balise on this node, or, when none is
            /// left, release the previous node, and on the following tick enter the next node.
            /// Example: moving right into a section with two balises, tick 1 enters it and reports
            /// balise 0, tick 2 reports balise 1, tick 3 releases the previous node and tick 4
            /// enters the next node.
            /// </summary>
            internal void OnTimer()
            {
                if (bMoving_)
                {
                    Balise balise = GetBalise(iBalise_);
                    if (balise != null)
                    {
                        Debug.Print(balise.Name + " " + iBalise_.ToString());
                        SendBalise(balise.Name);
                        MoveToNextBalise();
                    }
                    else
                    {
                        if (lastNode_ == curNode_)
                        {
                            MoveToNextNode();
                        }
                        else
                        {
                            ReleaseLast();
                            lastNode_ = curNode_;
                        }
                    }
                }
            }

            /// <summary>
            /// Writes into the socket's shared send buffer and sends to the endpoint the train
            /// registered from.
            /// </summary>
            private void SendBalise(string name)
            {
                BinaryWriter pkg = sock_.SendBuf;
                pkg.Write((UInt16)0);
                pkg.Write((UInt16)SendPkgType.SIM2CTRL_BALISE);
                pkg.Write(name);
                sock_.SendTo(trainEp_);
            }

            /// <summary>
            /// Sets curNode_ and the starting balise index but leaves lastNode_ on the old node, so
            /// the old node stays occupied until a later tick releases it. With no next node
            /// nothing changes, and the train retries on every tick while its speed is non-zero.
            /// </summary>
            private void MoveToNextNode()
            {
                TopolotyNode nextNode = GetNextNode();
                if (nextNode != null)
                {
                    curNode_ = nextNode;
                   
                    if (nextNode.NodeDevice is Section)
                    {
                        // Sections are walked from index 0 when moving right and from the last
                        // balise when moving left.
                        iBalise_ = bRight_ ? 0 : (curNode_.NodeDevice as IBaliseTrack).Balises.Count - 1;
                    }
                    else
                    {
                        RailSwitch rs = curNode_.NodeDevice as RailSwitch;
                        if (IsIntoSection(rs))
                        {
                            if (IsSingleSwitch(rs)) //单动道岔入口始终是在中间
                            {
                                iBalise_ = 0;
                            }
                            else
                            {
                                iBalise_ = rs.IsLeft ? 1 : 0;
                                if (rs.Position == RailSwitch.SwitchPosition.LEFT) //如果入区段之前，就已经定位的话，进入区段还可以根据定位的情况在向前进入到某个区段
                                {
                                    // The train skips straight on to the node GetNextNode picks
                                    // from the switch, and the balise index set above is then read
                                    // against that node.
                                    curNode_ = GetNextNode();
                                }
                            }
                        }
                        else if (IsIntoNormal(rs)) // 其他道岔节点。
                        {
                            iBalise_ = 1;
                        }
                        else //车出区段，并且进入的是另一个区段。
                        {
                            // When leaving the switch section, three-balise switches and switches
                            // that are not IsLeft start at index 2; the others start at 3.
                            iBalise_ = (IsSingleSwitch(rs) || !rs.IsLeft) ? 2 : 3;
                        }
                    }
                    
                    Balise bb = GetBalise(iBalise_);

                    // bb == null 的情况，可能是正确设置的区段后边的道岔，因为道岔平时是定位的，就会把iBalise_ 向前多加一个
                    if (bb != null)
                    {
                        Debug.Print(bb.Name + " " + iBalise_.ToString());
                        SendBalise(bb.Name);
                        MoveToNextBalise();
                    }

                    // The new node is marked occupied only 100 ms later, through a one-shot
                    // DispatcherTimer that OccupyCurrent stops. The timer belongs to the thread
                    // running the tick, which is the dispatcher thread when
                    // StationCanvas.SetTrainTimer drives the ticks.
                    DispatcherTimer timer = new DispatcherTimer();
                    timer.Interval = TimeSpan.FromMilliseconds(100);
                    timer.Tick += OccupyCurrent;
                    timer.Start();
                }
            }

            /// <summary>
            /// Only three-balise switches qualify. The train enters normally when it came from the
            /// first neighbour on the switch's IsLeft side: LeftNodes if IsLeft, otherwise
            /// RightNodes.
            /// </summary>
            private bool IsIntoNormal(RailSwitch rs)
            {
                if (IsSingleSwitch(rs))
                {
                    List<TopolotyNode> ns = rs.IsLeft ? curNode_.LeftNodes : curNode_.RightNodes;
                    return ns[0] == lastNode_;
                }

                return false;
            }

            /// <summary>
            /// A switch with exactly three balises is treated as single. Any other count takes the
            /// other branches in MoveToNextNode and MoveToNextBalise.
            /// </summary>
            private bool IsSingleSwitch(RailSwitch rs)
            {
                return rs.Balises.Count == 3;
            }

            /// <summary>
            /// True when moving right into a switch that is not IsLeft, or moving left into one
            /// that is.
            /// </summary>
            private bool IsIntoSection(RailSwitch rs)
            {
                return bRight_ == !rs.IsLeft;
            }

            /// <summary>
            /// With one neighbour in the travel direction, that neighbour is returned. With two,
            /// the current node must be a switch, and its Position picks the branch: LEFT gives
            /// index 0, anything else gives 1. With none or more than two, the result is null.
            /// </summary>
            private TopolotyNode GetNextNode()
            {
                List<TopolotyNode> nodes = bRight_ ? curNode_.RightNodes : curNode_.LeftNodes;
                if (nodes.Count == 1)
                {
                    return nodes[0];
                }
                else if (nodes.Count == 2)
                {
                    RailSwitch rs = curNode_.NodeDevice as RailSwitch;
                    int iNode = rs.Position == RailSwitch.SwitchPosition.LEFT ? 0 : 1;
                    return nodes[iNode];
                }

                return null;
            }

            /// <summary>
            /// On a switch the index does not step by one: each case maps the balise just reported
            /// to the next one, or to -1 when the switch is done. Example: moving right into a
            /// three-balise switch that is not IsLeft starts at 0. Index 0 maps to 1 if Position is
            /// LEFT, otherwise to 2, and that index then maps to -1.
            /// </summary>
            private void MoveToNextBalise()
            {
                if (curNode_.NodeDevice is Section)
                {
                    iBalise_+= bRight_ ? 1: -1;
                }
                else
                {
                    RailSwitch rs = curNode_.NodeDevice as RailSwitch;
                    if (bRight_)
                    {
                        if (rs.IsLeft)
                        {
                            //双动
                            if (IsSingleSwitch(rs))
                            {
                                iBalise_ = iBalise_ == 0 ? -1 : 0;
                            }
                            else
                            {
                                iBalise_ = iBalise_ == 1 ? -1 : 1;
                            }
                        }
                        else
                        {
                            iBalise_ = iBalise_ != 0 ? - 1 : (rs.Position == RailSwitch.SwitchPosition.LEFT ? 1 : 2);
                            
                        }
                    }
                    else
                    {
                        if (rs.IsLeft)
                        {
                            if (IsSingleSwitch(rs))
                            {
                                // Moving left on an IsLeft three-balise switch, index 0 leads to
                                // the branch balise chosen by Position, and any other index ends
                                // the switch.
                                iBalise_ = iBalise_ != 0 ? -1 : rs.Position == RailSwitch.SwitchPosition.LEFT ? 1 : 2;
                            }
                            else
                            {
                                // On other IsLeft switches moving left, only index 1 continues: to
                                // 0 when LEFT, otherwise to 3.
                                iBalise_ = iBalise_ != 1 ? -1 : (rs.Position == RailSwitch.SwitchPosition.LEFT ? 0 : 3);
                            }
                        }
                        else
                        {
                            iBalise_ = iBalise_ == 0 ? -1 : 0;
                        }
                    }
                }
            }

            /// <summary>
            /// Returns null for any index outside the current node's list; this is how -1 and
            /// running past the end are detected.
            /// </summary>
            private Balise GetBalise(int i)
            {
                IBaliseTrack track = curNode_.NodeDevice as IBaliseTrack;
                if (i >= 0 && i < GetBaliseCount(curNode_))
                {
                    return track.Balises[i];
                }
                else
                {
                    return null;
                }

            }

            private int GetBaliseCount(TopolotyNode node)
            {
                return (node.NodeDevice as IBaliseTrack).Balises.Count;
            }
        }

        /// <summary>
        /// The topology is read and the UDP server created first. Balises are attached to the
        /// shared element objects afterwards.
        /// </summary>
        internal SimTrainManager(UIElement ui, List<GraphicElement> elements) // UIElement is used for invoke control, only
        {
            StationTopoloty topo = StationTopoloty.Open("StationTopoloty.xml", elements);
            topoNodes_ = topo.Nodes;
                
            CreateUdpServer(ui);
            LoadBalises(elements);
        }

        /// <summary>
        /// Adds each balise to every balise-carrying element whose name and ID match its parent.
        /// Sections match on Name and ID, switches on SectionName and SectionID, so all switches of
        /// one section receive the same balises. Balises are appended in file order, which is the
        /// index order trains walk. A balise that matched nothing is reported in a message box.
        /// </summary>
        private void LoadBalises(List<GraphicElement> elements)
        {
            using (StreamReader sr = new StreamReader("BaliseInfo.xml"))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<Balise>));
                List<Balise> bs = serializer.Deserialize(sr) as List<Balise>;
                foreach (var item in elements)
                {
                    if (item is IBaliseTrack)
                    {
                        string itemName = "";
                        int itemID = -1;
                        if (item is Section)
                        {
                            itemName = (item as Section).Name;
                            itemID = (item as Section).ID;
                        }
                        else if (item is RailSwitch)
                        {
                            itemName = (item as RailSwitch).SectionName;
                            itemID = (item as RailSwitch).SectionID;
                        }

                        foreach (var b in bs)
                        {
                            if (itemName == b.ParentName && itemID == b.ParentID)
                            {
                                (item as IBaliseTrack).Balises.Add(b);
                                b.isLoaded = true;
                            }
                        }
                    }
                }

                foreach (var b in bs)
                {
                    if (!b.isLoaded)
                    {
                        MessageBox.Show("Load balise failed: " + b.ToString());
                    }
                }
            }
        }

        internal void TrainTimer_Elapsed(object sender, EventArgs e)
        {
            foreach (SimTrain train in trains_)
            {
                train.OnTimer();
            }
        }

        private void CreateUdpServer(UIElement ui)
        {
            //读取列车仿真服务器的配置信息
            AppSettingsReader reader = new AppSettingsReader();
            int port = (Int32)reader.GetValue("LocalPortController", typeof(Int32));

            sock_ = new AsyncUdpServer("", port, ui, OnRecvController, null);
        }

        /// <summary>
        /// The remainder of the packet is read by the handler for its type. Other type values are
        /// ignored once the header has been read.
        /// </summary>
        private void OnRecvController(BinaryReader pkg, int len, System.Net.IPEndPoint clientEP)
        {
            RecvPkgType type = (RecvPkgType)pkg.ReadUInt16();
            int trainID = pkg.ReadUInt16();

            switch (type)
            {
                case RecvPkgType.CTRL2SIM_REG:
                    RegistTrain(pkg, trainID, clientEP);
                    break;
                case RecvPkgType.CTRL2SIM_UNREG:
                    UnRegistTrain(trainID);
                    break;
                case RecvPkgType.CTRL2SIM_SPEED:
                    SetTrainSpeed(pkg, trainID);
                    break;


            }
        }

        /// <summary>
        /// Values above 32767 become negative speeds after the Int16 cast. A speed for an
        /// unregistered ID is dropped.
        /// </summary>
        private void SetTrainSpeed(BinaryReader pkg, int trainID)
        {
            int speed = pkg.ReadUInt16();

 

            SimTrain train = trains_.Find(t => t.TrainID == trainID);
            if (train != null)
            {
                train.SetSpeed((Int16)speed);
            }
        }

        /// <summary>
        /// Releases the train's occupancy before removing it and turns its status text red. Unknown
        /// IDs do nothing.
        /// </summary>
        private void UnRegistTrain(int trainID)
        {
            SimTrain train = trains_.Find(t => t.TrainID == trainID);
            if (train != null)
            {
                train.Unregist();
                trains_.Remove(train);

                SetStatus(trainID, false);

            }
        }

        /// <summary>
        /// Train ID 1 maps to the first text block, and every other ID maps to the second.
        /// </summary>
        private void SetStatus(int trainID, bool isRegisted)
        {
            TextBlock tb = trainID == 1 ? MainWindow.Instance.Train_1_TB : MainWindow.Instance.Train_2_TB;
            tb.Foreground = isRegisted ? Brushes.Green : Brushes.Red;
        }

        /// <summary>
        /// The occupancy check runs before any earlier registration with the same ID is removed, so
        /// a section still held by that same train is refused too. A failure shows a message box
        /// and sends REG_FAIL; a success replaces the old entry and sends REG_OK.
        /// </summary>
        private void RegistTrain(BinaryReader pkg, int trainID, IPEndPoint trainEp)
        {
            string sectionName = pkg.ReadString();

            TopolotyNode rootNode = topoNodes_.Find(node => node.NodeDevice.Name == sectionName);
            if (rootNode == null)
            {
                MessageBox.Show(string.Format("Train {0} regist section {1} is not found", trainID, sectionName));
            }
            else if ((rootNode.NodeDevice as IOccupy).IsOccupied)
            {
                MessageBox.Show(string.Format("Train {0} regist section {1} is occupied", trainID, sectionName));
            }
            else
            {
                UnRegistTrain(trainID);//先反注册列车自己，因为反注册方法里面会判断是否存在同名的ID，如果有才会执行
                trains_.Add(new SimTrain(trainID, trainEp, rootNode, sock_, MainWindow.Instance));
                SendRegistResult(true, trainEp);

                SetStatus(trainID, true);
                return;
            }

            SendRegistResult(false, trainEp);
        }

        /// <summary>
        /// The reply is only a zero UInt16 and the result type, with no body.
        /// </summary>
        private void SendRegistResult(bool bSucceed, IPEndPoint trainEp)
        {
            BinaryWriter pkg = sock_.SendBuf;
            pkg.Write((UInt16)0);
            pkg.Write((UInt16)(bSucceed ? SendPkgType.SIM2CTRL_REG_OK : SendPkgType.SIM2CTRL_REG_FAIL));
            sock_.SendTo(trainEp);
        }
    }
}
