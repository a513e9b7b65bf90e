namespace IBM.XMS.Util
{

  /// <summary>
  /// Registry access placeholder; cannot be instantiated.
  /// </summary>
  public sealed class Registry
  {
    #region PRIVATE STUFF

    #region CONSTRUCTORS
    /// <summary>
    /// The private constructor keeps the class from being instantiated.
    /// </summary>
    private Registry()
    {

    }
    #endregion

    #endregion

  }
}
