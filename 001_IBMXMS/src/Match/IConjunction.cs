namespace IBM.XMS.Match
{
  using System;
/// <summary>
/// An AND of simple tests plus a residual selector for any part that cannot be expressed as simple
/// tests.
/// </summary>
public interface IConjunction
{
    /// <summary>
    ///  Array of simple tests </summary>
    ISimpleTest[] SimpleTests
    {
        get;
    }
   
    /// <summary>
    ///  Residual selector </summary>
    ISelector Residual
    {
        get;			
    }
   
	/// <summary>
	/// And returns a bool, so the caller must check whether the test was accepted.
	/// </summary>
	bool And(ISimpleTest newTest);
	void And(ISelector newResid);
	bool Organize();
}
}
