/*
 * Receives UDP packets from a 3D display client that report each train's head and tail section
 * names, and marks those sections occupied or released on the drawn line. The constructor collects
 * every graphic element that implements IOccupy and opens a UDP server on the port set in the
 * LocalPortD3 setting, with OnRecvFrom3D as its receive handler. Each packet is parsed, its head
 * section is occupied through OccupySection and the train's previous tail section is released
 * through ClearTailSection. Both methods share headSections_ and tailSections_, which hold the
 * last head and tail section for each train index from 0 to 3.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Windows;

using System.Net;
using System.IO;
using 线路绘图工具;

namespace LineSimulation
{
    /// <summary>
    /// 为 实时仿真系统提供占用信息（3D演示）
    /// </summary>
    class D3
    {
        /// <summary>
        /// Created in the constructor with OnRecvFrom3D passed as the handler for incoming packets.
        /// </summary>
        private AsyncSocket.AsyncUdpServer d3Sock_;
        /// <summary>
        /// All IOccupy elements from the constructor's list, searched by section name in
        /// GetSection.
        /// </summary>
        private List<IOccupy> sections_ = new List<IOccupy>();
        /// <summary>
        /// Last head section occupied for each train index, compared in OccupySection so an
        /// unchanged head is not occupied again.
        /// </summary>
        private IOccupy[] headSections_ = new IOccupy[4];
        /// <summary>
        /// Last tail section recorded for each train index; when a train reports a new tail, the
        /// old entry tells ClearTailSection which section it has left.
        /// </summary>
        private IOccupy[] tailSections_ = new IOccupy[4];

        internal D3(List<GraphicElement> elements, UIElement ui)
        {
            foreach (GraphicElement ele in elements)
            {
                if (ele is IOccupy)
                {
                    sections_.Add(ele as IOccupy);
                }
            }
            
            // AppSettingsReader.GetValue throws if the LocalPortD3 key is missing or cannot be
            // converted to int, so construction fails in that case.
            AppSettingsReader settingReader = new AppSettingsReader();
            int port = (int)settingReader.GetValue("LocalPortD3", typeof(int));
            d3Sock_ = new AsyncSocket.AsyncUdpServer("", port, ui, OnRecvFrom3D, null);
            
            
        }

        /// <summary>
        /// Packet layout is two UInt16 values, then the head and tail section names, each with a
        /// length prefix, then one byte holding the train index. A truncated packet raises
        /// EndOfStreamException and is dropped without changing any state.
        /// </summary>
        private void OnRecvFrom3D(BinaryReader pkg, int len, IPEndPoint clientEP)
        {
            //////////////////////////////////////////////////////////////////////////
            ///  msgBody的内容
            ///  车次号 c1 c2 c3 c4
            ///  当前区段名称 长度 +字符串
            ///  后部区段名称 长度 +字符串
            
            string headSecitonName;
            string tailSecitonName;
            int headTrainID;
            try
            {
                //车次号
                int trainNo = pkg.ReadUInt16();
                int trainID = pkg.ReadUInt16();

                //车头区段
                headSecitonName = ReadOldString(pkg);
                //车尾区段
                tailSecitonName = ReadOldString(pkg);

                // This byte, not the UInt16 values above, selects the slot in headSections_ and
                // tailSections_.
                headTrainID = pkg.ReadByte();
            }
            catch (EndOfStreamException)
            {
                return;
            }

            // A byte can be 0–255, so this check keeps only 0–3 for the four-slot arrays; an index
            // of 4 or higher is ignored.
            if (headTrainID < 0 || headTrainID >= headSections_.Length || headTrainID >= tailSections_.Length)
            {
                return;
            }

            // Either lookup returns null when no section has the name before the first '-'.
            IOccupy headSec = GetSection(headSecitonName);
            IOccupy tailSec = GetSection(tailSecitonName);


            // An unknown head name is ignored, and the train keeps its previously stored head.
            if (headSec != null)
            {
                OccupySection(headSec, headTrainID);
            }
            // An empty tail name leaves the tail state untouched. A non-empty name with no
            // matching section passes null, which still releases the old tail and stores null.
            if (tailSecitonName != "")
            {
                ClearTailSection(tailSec, headTrainID);
            }

        }

        /// <summary>
        /// Reads a UInt16 length and then that many characters, decoded with the reader's encoding,
        /// so the length counts characters. ReadChars returns fewer characters at the end of the
        /// stream, and this is turned into EndOfStreamException so the caller drops the packet.
        /// </summary>
        private string ReadOldString(BinaryReader pkg)
        {
            int len = pkg.ReadUInt16();
            char[] chars = pkg.ReadChars(len);
            if (chars.Length < len)
            {
                throw new EndOfStreamException();
            }
            return new string(chars);
        }

        /// <summary>
        /// Releases the train's previous tail section when the tail changes, unless another train's
        /// recorded tail is the same section.
        /// </summary>
        private void ClearTailSection(IOccupy tailSection, int trainID)
        {
            //如果尾部区段和上次的尾部区段相同，则不做操作
            if (tailSection == tailSections_[trainID])
            {
                return;
            }
            
            //区段为null，或者本次丢弃的不是该车次的区段
            bool othTrainUsing = false;
            // Example: trains 0 and 2 both recorded tail X. When train 0 reports a new tail, slot
            // 2 equals X, so X stays occupied.
            for (int i = 0; i < tailSections_.Length; i++)
            {
                if (i == trainID)
                {
                    continue;
                }
                //被其他车次继续占用
                if (tailSections_[i] == tailSections_[trainID] && tailSections_[i] != null)
                {
                    othTrainUsing = true;
                    break;
                }
            }
            //区段未被其他车次占用，则丢失
            if (!othTrainUsing && tailSections_[trainID] != null)
            {
                tailSections_[trainID].SetOccupy(false, trainID);
            }
            //保存本次尾部区段
            tailSections_[trainID] = tailSection;
        }

        /// <summary>
        /// Occupies the head only when it differs from the last head recorded for this train, so
        /// repeated packets do not call SetOccupy again. The previous head is not released here;
        /// release happens only through the tail path.
        /// </summary>
        private void OccupySection(IOccupy headSection, int trainID)
        {
            if (headSection == headSections_[trainID])
            {
                //区段未发生更改
                return;
            }
            else
            {
                //保存新车头区段
                headSections_[trainID] = headSection;
                //占用新车头区段
                headSection.SetOccupy(true, trainID);
            }
        }

        /// <summary>
        /// Example: "G12-3" splits to "G12". A name without '-' is used whole.
        /// </summary>
        private IOccupy GetSection(string baliseName)
        {
            string[] parts = baliseName.Split('-');
            string sectionName = parts[0];
            return sections_.Find(item => item.SectionName == sectionName);
        }
    }

}
