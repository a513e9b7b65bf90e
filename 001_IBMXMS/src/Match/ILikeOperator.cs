using System;
namespace IBM.XMS.Match
{
/// <summary> Represents a LIKE operator with a Escape char and escaped flag. If the 
/// operator does not have an ESCAPE clause escaped will be false</summary>
public interface ILikeOperator:IOperator, System.ICloneable
{
    /// <summary>
    /// Escape is meaningful only when Escaped is true.
    /// </summary>
    char Escape
    {
        get;
    }
   
    bool Escaped
    {
        get;
    }
    
    string Pattern
    {
        get;
    }
}
}
