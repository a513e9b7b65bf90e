/*
 * Shares one started XMS connection among several users by reference count. The constructor tries
 * each connection factory in order until one yields a started connection, and turns a total
 * failure into a CommunicationException whose message depends on the factory count, the connection
 * mode and whether a queue manager name is set. AddReference and RemoveReference adjust the count
 * under a lock; the connection is closed when the count reaches zero, and no reference can be
 * taken after that.
 */
using System;
using IBM.XMS.WCF.NLS;

using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Net.Security;

namespace IBM.XMS.WCF
{
  class XmsConnectionResource
  {
    private static readonly TraceHelper trace_ =
                          new TraceHelper(typeof(XmsConnectionResource));

    /// <summary>
    /// Set once in the constructor; Connection keeps returning this object even after it has been
    /// closed.
    /// </summary>
    private IConnection xmsConnection_;

    /// <summary>
    /// Starts at 1 for the creator; once it reaches 0 it never rises again.
    /// </summary>
    private int refCount_;

    private object thisLock_ = new object();


    ///////////////////////////////////////////////////////////////////////
    // Methods
    ///////////////////////////////////////////////////////////////////////
    internal XmsConnectionResource(IConnectionFactory[] connFact,
                            string endpointUri)
    {
      if (trace_.EntryEnabled) { trace_.Entry("<init>XmsConnectionResource(IConnectionFactory [ ],string)", new object[] { connFact, endpointUri }); }
      xmsConnection_ = CreateConnection(connFact, endpointUri);
      refCount_ = 1;
      if (trace_.EntryEnabled) { trace_.Exit("<init>XmsConnectionResource(IConnectionFactory [ ],string)"); }

    }

    internal IConnection Connection
    {
      get
      {
        return xmsConnection_;
      }
    }

    /// <summary>
    /// Once the count has dropped to zero this throws an ObjectDisposedException built by
    /// ExceptionHelper, so a closed connection is not handed out again.
    /// </summary>
    internal void AddReference()
    {
      if (trace_.EntryEnabled) { trace_.Entry("AddReference()"); }
      lock (thisLock_)
      {
        if (refCount_ > 0)
        {
          refCount_++;
        }
        else
        {
          Exception e = ExceptionHelper.Create(typeof(ObjectDisposedException),
                            "CANNOT_USE_OBJ_WCFCH0003",
                             new object[] { refCount_ },
                             trace_, this);
          if (trace_.EntryEnabled) { trace_.throwBlock("AddReference()", e); }
          throw e;
        }
      }
      if (trace_.EntryEnabled) { trace_.Exit("AddReference()"); }
    }


    /// <summary>
    /// Each call undoes one reference; the call that brings the count to zero closes the connection
    /// and later calls do nothing. throwExcpetions decides whether a close failure reaches the
    /// caller.
    /// </summary>
    internal void RemoveReference(bool throwExcpetions)
    {
      if (trace_.EntryEnabled) { trace_.Entry("RemoveReference(bool)", new object[] { throwExcpetions }); }
      lock (thisLock_)
      {
        if (refCount_ > 0)
        {
          refCount_--;

          if (refCount_ == 0)
          {
            CloseConnection(xmsConnection_, throwExcpetions);
          }
        }
      }
      if (trace_.EntryEnabled) { trace_.Exit("RemoveReference(bool)"); }
    }


    ///////////////////////////////////////////////////////////////////////
    // Private Static Methods
    ///////////////////////////////////////////////////////////////////////
    private static IConnection CreateConnection(IConnectionFactory[] connFact,
                                        string endpointUri)
    {
      IConnection conn = null;
      Exception connectException = null;

      // Example: with factories A and B, if A's Start throws, that connection is closed quietly
      // and B is tried; if B starts, connectException was reset at the top of that pass, so A's
      // failure is not reported. With an empty array nothing is tried and null is returned.
      for (int i = 0; conn == null && i < connFact.Length; ++i)
      {
        connectException = null;

        try
        {
          conn = connFact[i].CreateConnection();
          conn.Start();
        }
        catch (Exception e)
        {
          connectException = e;
          // Start can fail after CreateConnection succeeded; that connection is closed without
          // letting a second failure replace the first.
          CloseConnection(conn, false);
          conn = null;
        }
      }

      // Non-null only when the last factory tried failed, which means every factory failed.
      if (connectException != null)
      {
        Exception e;

        bool queueManagerUnspecified = false;
        // The queue manager name and connection mode are read from the first factory only; the
        // message key depends on whether more than one factory was tried, on a connection mode of
        // 0, and on whether the name is null or empty.
        string queueManager = connFact[0].GetStringProperty(
                          "XMSC_WMQ_QUEUE_MANAGER");

        if (queueManager == null || queueManager.Length == 0)
        {
          queueManagerUnspecified = true;
        }

        if (connFact.Length > 1)
        {
          if (queueManagerUnspecified)
          {
            e = ExceptionHelper.Create(typeof(CommunicationException),
                                       "CONNECTION_ERROR_AUTO_WCFCH0325",
                                       new object[] { endpointUri },
                                       trace_, null, connectException);
          }
          else
          {
            e = ExceptionHelper.Create(typeof(CommunicationException),
                                       "CONNECTION_ERROR_AUTO_QM_WCFCH0324",
                                       new object[] { queueManager, endpointUri },
                                       trace_, null, connectException);
          }
        }
        else if (connFact[0].GetIntProperty("XMSC_WMQ_CONNECTION_MODE") ==
                 0)
        {
          if (queueManagerUnspecified)
          {
            e = ExceptionHelper.Create(typeof(CommunicationException),
                                        "CONNECTION_ERROR_SVR_WCFCH0327",
                                        new object[] { endpointUri },
                                        trace_, null, connectException);
          }
          else
          {
            e = ExceptionHelper.Create(typeof(CommunicationException),
                                        "CONNECTION_ERROR_SVR_QM_WCFCH0326",
                                        new object[] { queueManager, endpointUri },
                                        trace_, null, connectException);
          }
        }
        else
        {
          if (queueManagerUnspecified)
          {
            e = ExceptionHelper.Create(typeof(CommunicationException),
                                        "CONNECTION_ERROR_CLNT_QM_WCFCH0328",
                                        new object[] { endpointUri },
                                        trace_, null, connectException);
          }
          else
          {
            e = ExceptionHelper.Create(typeof(CommunicationException),
                                       "CONNECTION_ERROR_CLNT_WCFCH03029",
                                       new object[] { queueManager, endpointUri },
                                       trace_, null, connectException);
          }
        }
        if (trace_.EntryEnabled) { trace_.throwBlock("CreateConnection(IConnectionFactory [ ],string)", e); }
        // The last connection failure travels as the inner exception.
        throw e;
      }
      return conn;
    }


    /// <summary>
    /// A null connection is skipped; with throwExceptions a close failure is rethrown with its
    /// original stack, otherwise it is swallowed.
    /// </summary>
    private static void CloseConnection(IConnection conn, bool throwExceptions)
    {
      try
      {
        if (conn != null)
        {
          conn.Close();
        }
      }
      catch
      {
        if (throwExceptions)
        {
          throw;
        }
      }
    }

  }
}
