using System.IO;

namespace IBM.XMS.Match
{
/// <summary>  Holds objects and returns them according to a selector against some given
/// content
/// </summary>
public interface IMatchSpace
{
    /// <summary>
    /// A target is stored under its conjunction. Pass the same conjunction to RemoveTarget to
    /// remove it.
    /// </summary>
    void AddTarget(IConjunction conjunction, MatchTarget obj);
    bool CheckTopicSyntax(string topic);
    void CheckEventTopicSyntax(string topic);
    /// <summary>
    /// Callers should call Reset on the results between searches, since Reset clears the target
    /// list but keeps the cache.
    /// </summary>
    void Search(object rootValue, IMatchSpaceKey msg, IEvalCache cache, ISearchResults result);
    void RemoveTarget(IConjunction conjunction, MatchTarget target);
	void Statistics(StreamWriter wtr);
    void Clear();
}
}
