/*
 * Shares one started XMS connection among several users by reference counting. The constructor
 * tries each connection factory in turn until one yields a connection that starts, and the creator
 * holds the first reference. AddReference and RemoveReference adjust the count under a lock, and
 * the drop to zero closes the connection. Once the count reaches zero the resource cannot be
 * revived: AddReference throws ObjectDisposedException and further removes do nothing.
 */
using System;
using System.ServiceModel;
using IBM.XMS;

namespace IBM.WMQ.WCF {
  class XmsConnectionResource {
    static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsConnectionResource));

    IConnection xmsConnection_;
    /// <summary>
    /// Number of current holders; it starts at 1 and can only rise again while still above zero.
    /// </summary>
    int refCount_;
    object thisLock_ = new object();
    internal XmsConnectionResource(IConnectionFactory[] connFact, string endpointUri) {
      if(trace_.EntryEnabled) { trace_.Entry("<init>" + nameof(XmsConnectionResource) + "(IConnectionFactory [ ],string)", new object[] { connFact, endpointUri }); }
      xmsConnection_ = CreateConnection(connFact, endpointUri);
      refCount_ = 1;
      if(trace_.EntryEnabled) { trace_.Exit("<init>" + nameof(XmsConnectionResource) + "(IConnectionFactory [ ],string)"); }
    }

    internal IConnection Connection {
      get {
        return xmsConnection_;
      }
    }

    internal void AddReference() {
      if(trace_.EntryEnabled) { trace_.Entry(nameof(AddReference) + "()"); }
      lock(thisLock_) {
        if(refCount_ > 0) {
          refCount_++;
        } else {
          Exception ex = ExceptionHelper.Create(typeof(System.ObjectDisposedException), "CANNOT_USE_OBJ_WCFCH0003", new object[] { refCount_ }, trace_, this);
          if(trace_.EntryEnabled) { trace_.throwBlock(nameof(AddReference) + "()", ex); }
          throw ex;
        }
      }
      if(trace_.EntryEnabled) { trace_.Exit(nameof(AddReference) + "()"); }
    }

    internal void RemoveReference(bool throwExcpetions) {
      if(trace_.EntryEnabled) { trace_.Entry(nameof(RemoveReference) + "(bool)", new object[] { throwExcpetions }); }
      lock(thisLock_) {
        // Calls at zero are ignored, so a double release cannot drive the count negative or close
        // the connection twice.
        if(refCount_ > 0) {
          refCount_--;
          if(refCount_ == 0) {
            // The reference counts as released either way; throwExcpetions only decides whether a
            // failing close reaches the caller.
            CloseConnection(xmsConnection_, throwExcpetions);
          }
        }
      }
      if(trace_.EntryEnabled) { trace_.Exit(nameof(RemoveReference) + "(bool)"); }
    }

    /// <summary>
    /// Factories are tried in array order, and the loop stops at the first connection that both
    /// creates and starts. ex is reset on each attempt, so it survives the loop only when the final
    /// attempt failed. For example, with three factories where the first fails and the second
    /// succeeds, ex is null and the second connection is returned. An empty array skips the loop
    /// and returns null without throwing.
    /// </summary>
    static IConnection CreateConnection(IConnectionFactory[] connFact, string endpointUri) {
      IConnection conn = null;
      Exception ex = null;
      for(int i = 0; conn == null && (i < connFact.Length); i++) {
        ex = null;
        try {
          conn = connFact[i].CreateConnection();
          conn.Start();
        } catch(Exception exp) {
          ex = exp;
          // A connection that was created but failed to start is closed quietly before the next
          // factory is tried; conn is still null here if CreateConnection itself threw.
          CloseConnection(conn, false);
          conn = null;
        }
      }
      if(ex != null) {
        Exception commEx;
        bool autoclient = false;
        // Only the first factory is inspected to choose the error text; a missing or empty queue
        // manager name picks the variants that take no queue manager argument.
        string qm = ((IPropertyContext)connFact[0]).GetStringProperty("XMSC_WMQ_QUEUE_MANAGER");
        if((qm == null) || (qm.Length == 0)) {
          autoclient = true;
        }
        // More than one factory selects one message pair. With a single factory, the connection
        // mode chooses between the bindings pair and the other pair. The last failure becomes the
        // inner exception.
        if(connFact.Length > 1) {
          if(autoclient) {
            commEx = ExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "CONNECTION_ERROR_AUTO_WCFCH0325", new object[] { endpointUri }, trace_, null, ex);
          } else {
            commEx = ExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "CONNECTION_ERROR_AUTO_QM_WCFCH0324", new object[] { qm, endpointUri }, trace_, null, ex);
          }
        } else {
          if(((IPropertyContext)connFact[0]).GetIntProperty("XMSC_WMQ_CONNECTION_MODE") == XMSC.WMQ_CM_BINDINGS) {
            if(autoclient) {
              commEx = ExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "CONNECTION_ERROR_SVR_WCFCH0327", new object[] { endpointUri }, trace_, null, ex);
            } else {
              commEx = ExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "CONNECTION_ERROR_SVR_QM_WCFCH0326", new object[] { qm, endpointUri }, trace_, null, ex);
            }
          } else {
            if(autoclient) {
              commEx = ExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "CONNECTION_ERROR_CLNT_QM_WCFCH0328", new object[] { endpointUri }, trace_, null, ex);
            } else {
              commEx = ExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "CONNECTION_ERROR_CLNT_WCFCH03029", new object[] { qm, endpointUri }, trace_, null, ex);
            }
          }
        }
        if(trace_.EntryEnabled) { trace_.throwBlock(nameof(CreateConnection) + "(IConnectionFactory [ ],string)", commEx); }
        throw commEx;
      }
      return conn;
    }

    /// <summary>
    /// A null connection is ignored, and a failure from Close is rethrown only when throwExceptions
    /// is set; otherwise it is swallowed.
    /// </summary>
    static void CloseConnection(IConnection conn, bool throwExceptions) {
      try {
        if(conn != null) {
          conn.Close();
        }
      } catch {
        if(throwExceptions) {
          throw;
        }
      }
    }
  }
}
