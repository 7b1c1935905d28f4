namespace LineSimulation
{
    /// <summary>
    /// A device that blinks while in a fault; the flash timer toggles FlashFlag.
    /// </summary>
    public interface IFlashWarnning
    {
        bool IsFlashing { get; }

        bool FlashFlag { get; set; }
    }
}
