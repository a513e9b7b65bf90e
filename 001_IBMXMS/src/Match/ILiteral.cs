namespace IBM.XMS.Match
{
/// <summary> Represents objects that encapsulate literal values of the selection
/// expression. Such values may  be Boolean, numeric, or string</summary>
public interface ILiteral : ISelector, System.ICloneable
{
    object Value
    {
        get;
    }
}
}
