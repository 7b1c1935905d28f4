namespace LineSimulation
{
    /// <summary>
    /// A device whose output relays drive its input relays.
    /// </summary>
    public interface IDriveable
    {
        /// <summary>
        /// Set when an output relay changes; SetInputRelays is then called.
        /// </summary>
        bool IsStatusChanged { get; set; }

        /// <summary>
        /// Seconds left of a drive; the flash timer counts them down and calls OnDriveTime at 0.
        /// </summary>
        int DrivingSeconds { get; set; }

        void SetInputRelays();

        void OnDriveTime();
    }
}
