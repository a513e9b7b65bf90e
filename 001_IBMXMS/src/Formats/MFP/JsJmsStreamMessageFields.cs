namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// Holds the sentinel that a stream message's Next returns when no data is left.
  /// </summary>
  public struct JsJmsStreamMessageFields
  {
    /// <summary>
    /// An end of stream object returned when JsJmsStreamMessage's
    /// Next method has no data left to return.
    /// This is not serialisable.
    /// </summary>
    public static readonly object END_OF_STREAM = new object();
  }
}
