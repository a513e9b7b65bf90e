namespace IBM.XMS.Match
{
/// <summary> Cache for storing subexpression evaluation results</summary>
public interface IEvalCache
{
    /// <summary>
    /// Ids are used as indices into the cache, so call PrepareCache with the size before saving or
    /// reading values.
    /// </summary>
    void PrepareCache(int size);
    object GetExprValue(int id);
    void SaveExprValue(int id, object value_Renamed);
}
}
