using 线路绘图工具;

namespace LineSimulation
{
    /// <summary>
    /// A field device that keeps relays.
    /// </summary>
    public interface ITrackSide
    {
        /// <summary>
        /// Takes the device's relays from its IO lists and sets their first state.
        /// </summary>
        void InitRelays();

        void OnRelayStatusChange(IOItem ioItem);
    }
}
