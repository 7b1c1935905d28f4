/*
 * Sends section occupancy to three TCC endpoints, one packet per station on each call to
 * SendTCCSections. The constructor reads each station's section names from a text file and finds
 * the occupiable elements on the canvas. It then opens one UDP socket per station from the app
 * settings. The byte order of sections in each packet follows the order of names in the station's
 * file.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Windows;
using AsyncSocket;

namespace LineSimulation
{
    internal class TCC
    {
        private ushort cycle_;
        private StationCanvas canvas_;

        private AsyncUdpServer[] tccSocks_ = new AsyncUdpServer[3];
        private IPEndPoint[] tccEps_ = new IPEndPoint[3];
        
        /// <summary>
        /// One list of occupiable sections per station, indexed by the same station number as the
        /// sockets and endpoints.
        /// </summary>
        List<IOccupy>[] sectionLists_ = new List<IOccupy>[] { new List<IOccupy>(), new List<IOccupy>(), new List<IOccupy>() };
        internal TCC(StationCanvas canvas)
        {
            canvas_ = canvas;

            try
            {
                OpenTCCSections("TCC_Station_0.txt", 0);
                // The file number and the station index differ here: TCC_Station_1.txt fills
                // station 2 and TCC_Station_2.txt fills station 1. The index is also the station
                // ID used to look the names up.
                OpenTCCSections("TCC_Station_1.txt", 2);
                OpenTCCSections("TCC_Station_2.txt", 1);

                AppSettingsReader ar = new AppSettingsReader();
                LoadTccSock(ar, 0);
                LoadTccSock(ar, 1);
                LoadTccSock(ar, 2);
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.Print(e.ToString());
                tccSocks_[0] = tccSocks_[1] = tccSocks_[2] = null;
            }
        }

        /// <summary>
        /// Each line is a section name. Unknown names are reported, and a repeated name is kept
        /// only once, at its first position.
        /// </summary>
        private void OpenTCCSections(string fileName, int stationID)
        {
            using (StreamReader sr = new StreamReader(fileName))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    IOccupy sect = canvas_.FindSectionByName(line, stationID);
                    if (sect != null)
                    {
                        if (!sectionLists_[stationID].Contains(sect))
                        {
                            sectionLists_[stationID].Add(sect);
                        }
                    }
                    else
                    {
                        MessageBox.Show("找不到区段：" + line + stationID.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// All stations share the LocalIP_TCC address, but each has its own local port and its own
        /// remote IP and port.
        /// </summary>
        private void LoadTccSock(AppSettingsReader ar, int stationID)
        {
            string remoteIP = (string)ar.GetValue("TCC_IP_" + stationID.ToString(), typeof(String));
            int remotePort = (Int32)ar.GetValue("TCC_PORT_" + stationID.ToString(), typeof(Int32));
            string localIP = ar.GetValue("LocalIP_TCC", typeof(String)) as string;
            int localPort = (Int32)ar.GetValue("LocalPort_TCC_" + stationID.ToString(), typeof(Int32));
            tccSocks_[stationID] = new AsyncUdpServer(localIP, localPort, null, null, null);
            tccEps_[stationID] = new IPEndPoint(IPAddress.Parse(remoteIP), remotePort);
        }

        /// <summary>
        /// Each packet holds byte 0x03, the type marker, a UInt16 length field of 102 and the
        /// UInt16 cycle counter. Then comes one byte per section, OC when occupied and CL when
        /// clear, then zero bytes until the stream position reaches 109, then the marker again. The
        /// counter rises once per packet, not once per round, and wraps after 65535.
        /// </summary>
        internal void SendTCCSections() // 全站的
        {
            if (tccSocks_[0] != null)
            {
                byte OC = 5;
                byte CL = 10;

                for (int station = 0; station < tccSocks_.Length; station++)
                {
                    BinaryWriter tccPkg = tccSocks_[station].SendBuf;
                    tccPkg.Write((byte)0x03);
                    tccPkg.Write(0x534C4A57u);//类型，"WJLS"
                    tccPkg.Write((ushort)102); // 包长

                    tccPkg.Write(cycle_++);
                    foreach (var sect in sectionLists_[station])
                    {
                        tccPkg.Write(sect.IsOccupied ? OC : CL);
                    }
                    while (tccPkg.BaseStream.Position < 109)
                    {
                        tccPkg.Write((byte)0x00);
                    }

                    tccPkg.Write(0x534C4A57u);//类型，"WJLS"
                    tccSocks_[station].SendTo(tccEps_[station]);
                }
            }
        }
    }
}
