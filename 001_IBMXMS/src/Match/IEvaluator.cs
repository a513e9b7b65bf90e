namespace IBM.XMS.Match
{
/// <summary> Evaluates a selector against a given value that may be an
/// invariant value or a key for an entity in a data structure
/// </summary>
public interface IEvaluator
{
   /// <summary>
   /// When permissive is true, evaluation may be more lenient. The single-argument overload
   /// evaluates a selector that needs no message.
   /// </summary>
   object Eval(ISelector sel, IMatchSpaceKey msg, IEvalCache cache,
	 bool permissive);
   object Eval(ISelector sel);
}
}
