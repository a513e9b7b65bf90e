/*
 * Represents a topic that exists for a session's temporary use, built from a destination address
 * and an owning session; Delete asks the session to remove it once, guarded by deleted_, and
 * Dispose(true) calls Delete.
 */
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Core;

namespace IBM.XMS.Impl 
{
  internal class TemporaryTopic : Topic, ITemporaryTopic, ITemporaryDestinationInternal
  {
    private static readonly TraceComponent tc = Tr.Register(typeof(TemporaryTopic), "XmsExternal", "amqmxmsstd.NLS.CWSIAXMSMessages"); 
        
    private Session session_ = null;
    
    private bool deleted_ = false;

    public TemporaryTopic(ConnectionType connType, ISIDestinationAddress destAddr, Session session) : base(connType) 
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "TemporaryTopic");
      }
      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "TemporaryTopic " + destAddr);
      }
        
      DestName = destAddr.DestinationName;
      BusName = destAddr.BusName;
      // The destination name is stored as both DestName and DestDiscrim, so TopicSpace and
      // TopicName, which read those two fields in Topic, both return the address's destination
      // name.
      DestDiscrim = destAddr.DestinationName;
      session_ = session;
        
      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "TemporaryTopic");
      }
    }

    public void Delete() 
    {
      if (tc.EntryEnabled) 
      {
        Tr.Entry(tc, "Delete");
      }
      
      if (!deleted_) 
      {
        session_.DeleteTemporaryDestination(ConsumerSIDestinationAddress);
        deleted_ = true; 
      }
      
      if(tc.EntryEnabled) 
      {
         Tr.Exit(tc, "Delete");
      }
    }


    public override DestinationType TypeId 
    {
      get
      {
        return DestinationType.Topic;
      }
    }
    
    
    protected override void Dispose(bool disposing) 
    {
      if (disposing)
      {
        // Only the disposing path deletes, so a finalizer run never calls into the session.
        Delete();
      }

      base.Dispose(disposing);
    }
  }
}
