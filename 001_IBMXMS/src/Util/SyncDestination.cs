namespace IBM.XMS.Util
{
  /// <summary>
  /// Helper class to help extract the MQ queue from Synchronised WAS Destinations.
  /// </summary>
  public sealed class SyncDestination
  {
    private static readonly TraceComponent tc = Tr.Register(typeof(SyncDestination), "XmsUtil", "amqmxmsstd.NLS.CWSIUMessages");

    private SyncDestination()
    {
    }

    /// <summary>
    /// Replaces dest in place with its synchronised destination. Null and other destinations are
    /// left as they are, and methodName only labels the trace.
    /// </summary>
    public static void ExtractMqDestination(ref IDestination dest, string methodName)
    {
      if (dest != null && (dest is ISyncDestination))
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, methodName + " : Extracting MQ Destination from ISyncDestination interface");
          
        dest = ((ISyncDestination)dest).SynchronisedDestination;
      }
    }
  }
}
