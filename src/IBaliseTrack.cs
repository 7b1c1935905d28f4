using System.Collections.Generic;

namespace LineSimulation
{
    /// <summary>
    /// Track that carries balises, in the order BaliseInfo.xml lists them.
    /// </summary>
    public interface IBaliseTrack
    {
        List<Balise> Balises { get; }
    }
}
