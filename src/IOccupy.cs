namespace LineSimulation
{
    /// <summary>
    /// Track that trains occupy: a section, or a switch in its switch section.
    /// </summary>
    public interface IOccupy
    {
        string SectionName { get; }

        bool IsOccupied { get; }

        void SetOccupy(bool value, int trainId);
    }
}
