/*
 * A topic that can be paired with a second destination, syncDest_, which it keeps in step for
 * properties. Reads prefer the paired destination when it has the requested property and otherwise
 * fall back to the topic's own store. Writes go to the paired destination first and then always to
 * the topic itself. With no pair set, both calls behave as in the base Topic.
 */
using System;

using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Core;

namespace IBM.XMS.Impl 
{
  internal class TopicMQRTTSyncImpl : Topic, ISyncDestination
  {
    private static readonly TraceComponent tc = Tr.Register(typeof(TopicMQRTTSyncImpl), "XmsExternal", "amqmxmsstd.NLS.CWSIAXMSMessages"); 
        
        
    /// <summary>
    /// Paired destination; null means no pairing, and it can be set or replaced at any time through
    /// SynchronisedDestination.
    /// </summary>
    private IDestination syncDest_; 
       
    public TopicMQRTTSyncImpl(ConnectionType connType) : base(connType)
    {
    }

    // --------------- ISyncDestination implementation ------------------------

    public IDestination SynchronisedDestination 
    { 
      get 
      {
        try 
        {
          if (tc.EntryEnabled)
          {
            Tr.Entry(tc, "SynchronisedDestination.get_()");
          }

          IDestination val = syncDest_;
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "SynchronisedDestination.get_(): value = " + val);
          }

          return val;
        }
        finally 
        {
          if (tc.EntryEnabled)
          {
            Tr.Exit(tc, "SynchronisedDestination.get_()");
          }
        }
      }

      set 
      {
        try 
        {
          if (tc.EntryEnabled)
          {
            Tr.Entry(tc, "SynchronisedDestination.set_()");
          }
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "SynchronisedDestination.set_(): value = " + value);
          }

          syncDest_ = value;
        }
        finally 
        {
          if (tc.EntryEnabled)
          {
            Tr.Exit(tc, "SynchronisedDestination.set_()");
          }
        }
      }
    }

    public override Object GetObjectProperty(String name)
    {
      try 
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "GetObjectProperty()");
        }
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "GetObjectProperty(): name = " + name);
        }

        Object retVal = null;
        // Example: with syncDest_ set and holding "transport", reading "transport" returns the
        // pair's value even though the same name was also written to this object; a name the pair
        // lacks is read from this object.
        if (syncDest_ != null)
        {
          // We check if the object property exists on the Sync Destination
          // since some properties like transport, connectionnameList
          // needs to be accessed from the Synchronized Destination.
          if (syncDest_.PropertyExists(name))
            retVal = syncDest_.GetObjectProperty(name);
          else
            retVal = base.GetObjectProperty(name);
        }
        else
          retVal = base.GetObjectProperty(name);

        return retVal;
      }
      finally 
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "GetObjectProperty()");
        }
      }
    }

    public override void SetObjectProperty(String name, Object value)
    {
      try 
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "SetObjectProperty()");
        }
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "SetObjectProperty(): name = " + name);
          Tr.Debug(tc, "SetObjectProperty(): value = " + (value != null ? value.ToString() : null));
        }

        // The pair is written first, so if its setter throws, the base store is not updated
        // either; on success both hold the same value.
        if (syncDest_ != null)
          syncDest_.SetObjectProperty(name, value);
        base.SetObjectProperty(name, value);
      }
      finally 
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "SetObjectProperty()");
        }
      }
    }
  }
}
