namespace IBM.XMS.Match
{
/// <summary> Represents an operator as described in the JMS Selector Spec (3.8.1.6)</summary>
public interface IOperator : ISelector, System.ICloneable
{
    int Op
    {
        get;
    }
    ISelector[] Operands
    {
        get; 
    }
    void AssignType();
    /// <summary>
    /// Replaces the operand at index i within Operands.
    /// </summary>
    void SetOperand(int i, ISelector operand);
}
}
