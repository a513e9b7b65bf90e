/*
 * Represents a queue that exists for a session's temporary use. The constructor copies the
 * destination and bus names from the given address and keeps the owning session. Delete hands the
 * consumer address back to that session for removal and then marks the object deleted, so later
 * calls to Delete or Dispose do nothing.
 */
using System.Collections;

using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP;


namespace IBM.XMS.Impl 
{
  internal class TemporaryQueue : Queue, ITemporaryQueue, ITemporaryDestinationInternal
  {
    private static readonly TraceComponent tc = Tr.Register(typeof(TemporaryQueue), "XmsExternal", "amqmxmsstd.NLS.CWSIAXMSMessages"); 
        
    /// <summary>
    /// Session that created the destination; Delete calls back into it, so it must be non-null by
    /// then.
    /// </summary>
    internal Session session_ = null;
    
    private bool deleted_ = false;

    public TemporaryQueue(ConnectionType connectionType, ISIDestinationAddress destAddr, Session session) : base(connectionType) 
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "TemporaryQueue");
      }
      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "TemporaryQueue " + destAddr);
      }
        
      DestName = destAddr.DestinationName;
      BusName = destAddr.BusName;
      session_ = session;
        
      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "TemporaryQueue");
      }
    }

    public void Delete() 
    {
      if (tc.EntryEnabled)
      {
          Tr.Entry(tc, "Delete");
      }
        
      if( !deleted_ )
      {
        // Deletion goes through the owning session; if this call throws, deleted_ stays false and
        // a later Delete tries again.
        session_.DeleteTemporaryDestination(ConsumerSIDestinationAddress);
        deleted_ = true;
      }
      
      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "Delete");
      }
    }

    public override DestinationType TypeId 
    {
      get
      {
        return DestinationType.Queue;
      }
    }


    protected override void Dispose(bool disposing) 
    {
      if (disposing)
      {
        Delete();
      }

      base.Dispose(disposing);
    }
  }
}
