using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows;

namespace AsyncSocket
{
    public delegate void RecvHandler(BinaryReader pkg, int len, IPEndPoint clientEP);

    public delegate void ErrorHandler(Exception e);

    /// <summary>
    /// A UDP socket bound to a local address: received datagrams go to the receive handler, on
    /// the UI element's dispatcher when one is given; packets are written to SendBuf and sent
    /// with SendTo.
    /// </summary>
    public class AsyncUdpServer
    {
        private UdpClient client_;
        private UIElement ui_;
        private RecvHandler onRecv_;
        private ErrorHandler onError_;
        private MemoryStream sendStream_ = new MemoryStream();

        /// <summary>
        /// The packet being written; SendTo sends it and empties it.
        /// </summary>
        public BinaryWriter SendBuf { get; }

        /// <param name="localIP">an empty string binds to any address</param>
        /// <param name="onRecv">null: the socket only sends</param>
        /// <param name="onError">called with each error of receiving, which goes on</param>
        public AsyncUdpServer(string localIP, int localPort, UIElement ui, RecvHandler onRecv, ErrorHandler onError)
        {
            IPAddress address = localIP == "" ? IPAddress.Any : IPAddress.Parse(localIP);
            client_ = new UdpClient(new IPEndPoint(address, localPort));
            ui_ = ui;
            onRecv_ = onRecv;
            onError_ = onError;
            SendBuf = new BinaryWriter(sendStream_);

            if (onRecv_ != null)
            {
                Thread thread = new Thread(Receive);
                thread.IsBackground = true;
                thread.Start();
            }
        }

        public void SendTo(IPEndPoint remoteEP)
        {
            SendBuf.Flush();
            client_.Send(sendStream_.GetBuffer(), (int)sendStream_.Length, remoteEP);
            sendStream_.SetLength(0);
        }

        /// <summary>
        /// Receives until the program ends. On Windows a peer's closed port is reported as an
        /// error of the next receive, so errors are handed on and receiving goes on.
        /// </summary>
        private void Receive()
        {
            while (true)
            {
                try
                {
                    IPEndPoint clientEP = new IPEndPoint(IPAddress.Any, 0);
                    byte[] data = client_.Receive(ref clientEP);
                    BinaryReader pkg = new BinaryReader(new MemoryStream(data));
                    if (ui_ != null)
                    {
                        ui_.Dispatcher.Invoke(() => onRecv_(pkg, data.Length, clientEP));
                    }
                    else
                    {
                        onRecv_(pkg, data.Length, clientEP);
                    }
                }
                catch (Exception e)
                {
                    onError_?.Invoke(e);
                }
            }
        }
    }
}
