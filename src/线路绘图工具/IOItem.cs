namespace 线路绘图工具
{
    /// <summary>
    /// One relay of a device, as named in an IO list.
    /// </summary>
    public class IOItem
    {
        public string DeviceName { get; set; }
        public int DeviceID { get; set; }
        public string RelayName { get; set; }
        public bool IsRelayUp { get; set; }

        /// <summary>
        /// The device the relay is attached to.
        /// </summary>
        public TrackSideDevice FromDevice { get; set; }
    }
}
