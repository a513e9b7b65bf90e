/*
 * Specialises ConnectionFactory to hand out topic connections. InstantiateConnection is the
 * override that wraps a core connection and its pass-through properties in a TopicConnection.
 * CreateTopicConnection calls the base CreateConnection with the given credentials and casts the
 * result to ITopicConnection. The parameterless interface method delegates to it with a null user
 * name and password.
 */
using System;
using System.Collections;

using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Core;

namespace IBM.XMS.Impl 
{
  internal class TopicConnectionFactory : ConnectionFactory, ITopicConnectionFactory
  {
    private static readonly TraceComponent tc = Tr.Register(typeof(TopicConnectionFactory), "XmsExternal", "amqmxmsstd.NLS.CWSIAXMSMessages"); 
        
    internal TopicConnectionFactory(ConnectionType connType) : base(connType) 
    {
      try 
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "ctor()");
        }
      }
      finally 
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ctor()");
        }
      }
    }

    public ITopicConnection CreateTopicConnection(String userName, String password) 
    {
      try 
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "ctor(String, String)");
        }

        // The cast needs CreateConnection to return an ITopicConnection, as InstantiateConnection
        // here produces; otherwise InvalidCastException is thrown.
        ITopicConnection topicConn = (ITopicConnection) CreateConnection(userName, password);
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "ctor(String, String): return TopicConnection : " + topicConn);
        }
        
        return topicConn; 
      }
      finally 
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ctor(String, String)");
        }
      }
    }

    // The implicit interface implementation requires that we declare this as an explicit interface
    // method implementation
    ITopicConnection ITopicConnectionFactory.CreateTopicConnection() 
    {
      try 
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "ctor()");
        }

        // Null for both values means no user name or password is supplied; how that is handled is
        // left to CreateConnection.
        ITopicConnection topicConn = CreateTopicConnection(null, null);
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "ctor(): return TopicConnection : " + topicConn);
        }
        
        return topicConn; 
      }
      finally 
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ctor()");
        }
      }
    }

    protected override Connection InstantiateConnection(ISICoreConnection coreConn, IDictionary passThruProps)
    {
      try 
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "InstantiateConnection()");
        }

        // Pass-through properties are handed to the new connection as given, without checks here.
        TopicConnection topicConn = new TopicConnection(coreConn, passThruProps);
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "InstantiateConnection(): return TopicConnection : " + topicConn);
        }
        
        return topicConn;
      }
      finally 
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "InstantiateConnection()");
        }
      }
    }
  }
}
