using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using AsyncSocket;
using 线路绘图工具;

namespace LineSimulation
{
    /// <summary>
    /// 联锁接口: output relays from the interlocking drive the devices, input relays go back.
    /// </summary>
    internal class CBI
    {
        private StationCanvas canvas_;
        private AsyncUdpServer cbiSock_;
        private List<IOItem> inputRelays_;
        private List<IOItem> outputRelays_;

        internal CBI(StationCanvas canvas)
        {
            canvas_ = canvas;
            inputRelays_ = LoadIO("CBI_Input.txt", true);
            outputRelays_ = LoadIO("CBI_Output.txt", false);

            AppSettingsReader reader = new AppSettingsReader();
            int port = (int)reader.GetValue("LocalPortCBI", typeof(int));
            cbiSock_ = new AsyncUdpServer("", port, canvas, OnRecvFromCBI, null);
        }

        /// <summary>
        /// One relay a line, "DeviceName,DeviceID,RelayName"; the file order is the order on
        /// the wire and, for each device, the order of its relays.
        /// </summary>
        private List<IOItem> LoadIO(string fileName, bool isInput)
        {
            List<IOItem> relays = new List<IOItem>();
            foreach (string line in File.ReadAllLines(fileName))
            {
                string[] parts = line.Split(',');
                IOItem item = new IOItem();
                item.DeviceName = parts[0];
                item.DeviceID = int.Parse(parts[1]);
                item.RelayName = parts[2];
                canvas_.LoadDeviceIO(item, isInput);
                relays.Add(item);
            }
            return relays;
        }

        /// <summary>
        /// The packet holds a byte for each output relay, non-zero for up; the answer a byte for
        /// each input relay, 1 for up.
        /// </summary>
        private void OnRecvFromCBI(BinaryReader pkg, int len, IPEndPoint clientEP)
        {
            if (len < outputRelays_.Count)
            {
                return;
            }

            foreach (IOItem relay in outputRelays_)
            {
                bool isUp = pkg.ReadByte() != 0;
                if (relay.IsRelayUp != isUp)
                {
                    relay.IsRelayUp = isUp;
                    if (relay.FromDevice is IDriveable)
                    {
                        (relay.FromDevice as IDriveable).IsStatusChanged = true;
                    }
                }
            }
            canvas_.UpdateDevcieStatus();

            BinaryWriter answer = cbiSock_.SendBuf;
            foreach (IOItem relay in inputRelays_)
            {
                answer.Write((byte)(relay.IsRelayUp ? 1 : 0));
            }
            cbiSock_.SendTo(clientEP);
        }
    }
}
