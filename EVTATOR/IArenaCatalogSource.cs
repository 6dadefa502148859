using System;
using System.Collections;

namespace EVTATOR
{
    /// <summary>
    /// Where the signed arena catalog comes from. Fetch runs as a coroutine and calls completed
    /// once, with the verified catalog and its signed JSON, or with two nulls on failure.
    /// </summary>
    public interface IArenaCatalogSource
    {
        IEnumerator Fetch(Action<ArenaCatalogSnapshot, string> completed);
    }
}
