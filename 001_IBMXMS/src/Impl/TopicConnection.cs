/*
 * Specialises Connection so that the sessions it makes are TopicSession objects.
 * InstantiateSession is the override that builds a TopicSession from the transaction flag, the
 * acknowledge mode and the core connection, and passes this connection as well. CreateTopicSession
 * calls the base CreateSession and casts the result, so it returns the typed session interface.
 * The constructor only passes the core connection and pass-through properties to the base.
 */
using System;
using System.Collections;

using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Core;

namespace IBM.XMS.Impl 
{
  internal class TopicConnection : Connection, ITopicConnection
  {
    private static readonly TraceComponent tc = Tr.Register(typeof(TopicConnection), "XmsExternal", "amqmxmsstd.NLS.CWSIAXMSMessages");

    internal TopicConnection(
      ISICoreConnection coreConnection, 
      IDictionary passThruProps)
      :base (coreConnection, passThruProps) 
    {
      try 
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "ctor(IDictionary)");
        }
      }
      finally 
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ctor(IDictionary)");
        }
      }
    }
    
    public ITopicSession CreateTopicSession(Boolean transacted, AcknowledgeMode acknowledgeMode) 
    {
      try 
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "CreateTopicSession()");
        }

        // The parameter string is built only when debug tracing is on, so the formatting costs
        // nothing otherwise.
        if (tc.DebugEnabled)
        {
          string str = 
            String.Format("Params: transacted = {0}, acknowledgeMode = {1}",
            transacted, acknowledgeMode);
          Tr.Debug(tc, "CreateTopicSession(): " + str);
        }
        
        // The cast needs CreateSession to return a TopicSession, as InstantiateSession here
        // produces; any other type would throw InvalidCastException.
        TopicSession retVal = (TopicSession)CreateSession(transacted, acknowledgeMode);
        
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "CreateTopicSession: returns TopicSession : " + retVal);
        }
        
        return retVal; 
      }
      finally 
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "CreateTopicSession()");
        }
      }
    }

    protected override Session InstantiateSession(
      Boolean transacted, 
      AcknowledgeMode ackMode, 
      ISICoreConnection coreConnection)
    {
      try 
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "InstantiateSession()");
        }

        if (tc.DebugEnabled)
        {
          string str = String.Format(
            "Params: transacted = {0}\nackMode = {1}\ncoreConnection = {2}",
            transacted, ackMode, coreConnection);
          Tr.Debug(tc, "InstantiateSession(): " + str);
        }
        
        // This connection is passed in, so the session is built with its owning connection as well
        // as the core connection.
        TopicSession retSess = new TopicSession(transacted, ackMode, coreConnection, this);

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "InstantiateSession(): return Session : " + retSess);
        }
        
        return retSess;
      }
      finally 
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "InstantiateSession()");
        }
      }
    }
  }
}
