using System.Collections.Generic;

namespace EVTATOR
{
    /// <summary>
    /// A verified arena catalog. A newer catalog has a higher Revision; an older one is never
    /// applied over the current one.
    /// </summary>
    public sealed class ArenaCatalogSnapshot
    {
        public ArenaCatalogSnapshot(long revision, IReadOnlyList<ArenaCatalogEntry> arenas)
        {
            Revision = revision;
            Arenas = arenas;
        }

        public long Revision { get; }
        public IReadOnlyList<ArenaCatalogEntry> Arenas { get; }
    }
}
