using System.Collections;
using System.Collections.Generic;

namespace IBM.XMS.Match
{
/// <summary>  Accumulate results of of MatchSpace searching</summary>
public interface ISearchResults
{
    void AddObjects(IList[] objects);
	/// <summary>
	/// Together, ProvideCacheable and AcceptCacheable let results keyed by the root value be stored
	/// and reused.
	/// </summary>
	object ProvideCacheable(object rootIdVal);
	bool AcceptCacheable(object cached);
    /// <summary>
    /// Clear the internal state of the target list.
    /// Does NOT clear the Cache of Sel/Value pairs.
    /// Reset once Per search operation.
    /// </summary>
    void Reset();
}
}
