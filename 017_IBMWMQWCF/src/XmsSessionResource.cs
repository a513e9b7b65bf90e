/*
 * Wraps one XMS session with a reference count and ties its lifetime to a shared
 * XmsConnectionResource. When built on a connection resource, the session holds one reference on
 * it and releases that reference when its own count drops to zero, so the connection outlives
 * every session built on it. A separate lock object is exposed for callers who need to serialize
 * use of the session.
 */
using System;
using System.ServiceModel;
using IBM.XMS;

namespace IBM.WMQ.WCF {
  public class XmsSessionResource {
    static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsSessionResource));

    XmsConnectionResource xmsConnectionResource_;
    ISession xmsSession_;
    int refCount_;
    object thisLock_ = new object();
    object sessionLock_ = new object(); 

    /// <summary>
    /// Builds and owns its own connection. The new connection resource starts at one reference and
    /// the session adds a second, so dropping the first here leaves the session as sole holder, and
    /// closing the session then closes the connection.
    /// </summary>
    internal XmsSessionResource(IConnectionFactory[] connFact, string endpointUri, bool transactional)
      : this(new XmsConnectionResource(connFact, endpointUri), transactional, true) {

      xmsConnectionResource_.RemoveReference(true);
      xmsConnectionResource_.Connection.Start();
    }

    /// <summary>
    /// Shares an existing connection resource, adding one reference that the session keeps until
    /// its own count reaches zero.
    /// </summary>
    internal XmsSessionResource(XmsConnectionResource connection, bool transactional)
      : this(connection, transactional, false) {
    }

    private XmsSessionResource(XmsConnectionResource connection, bool transactional, bool ownsConnection) {
      if(trace_.EntryEnabled) { trace_.Entry("<init>" + nameof(XmsSessionResource) + "(XmsConnectionResource,bool)", new object[] { connection, transactional }); }
      if(connection == null) {
        Exception ex = ExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "NULL_OBJECT_WCFCH0007", new object[] { "connection" }, trace_, this);
        if(trace_.EntryEnabled) { trace_.throwBlock("<init>" + nameof(XmsSessionResource) + "(XmsConnectionResource,bool)", ex, 1); }
        throw ex;
      }
      xmsConnectionResource_ = connection;
      xmsConnectionResource_.AddReference();
      try {
        xmsSession_ = xmsConnectionResource_.Connection.CreateSession(transactional, AcknowledgeMode.AutoAcknowledge);
        refCount_ = 1;
      } catch {
        if(ownsConnection) {
          xmsConnectionResource_.RemoveReference(false);
        }
        xmsConnectionResource_.RemoveReference(true);
        throw;
      }
      if(trace_.EntryEnabled) { trace_.Exit("<init>" + nameof(XmsSessionResource) + "(XmsConnectionResource,bool)"); }
    }

    /// <summary>
    /// Wraps a session supplied from outside with no connection resource, so releasing the last
    /// reference closes only the session.
    /// </summary>
    public XmsSessionResource(ISession session) {
      if(trace_.EntryEnabled) { trace_.Entry("<init>" + nameof(XmsSessionResource) + "(ISession)", new object[] { session }); }
      xmsSession_ = session;
      refCount_ = 1;
      if(trace_.EntryEnabled) { trace_.Exit("<init>" + nameof(XmsSessionResource) + "(ISession)"); }
    }

    internal XmsConnectionResource XmsConnectionResource {
      get {
        return xmsConnectionResource_;
      }
    }

    internal ISession Session {
      get {
        return xmsSession_;
      }
    }

    internal int ReferenceCount {
      get {
        return refCount_;
      }
    }

    /// <summary>
    /// This is separate from thisLock_, which guards only the count, so locking on it around
    /// session work does not block reference changes.
    /// </summary>
    internal object SessionLock {
      get {
        return sessionLock_;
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

    /// <summary>
    /// The finally releases the connection reference even when closing the session throws. Calls
    /// made once the count is already zero are ignored.
    /// </summary>
    internal void RemoveReference(bool throwExceptions) {
      if(trace_.EntryEnabled) { trace_.Entry(nameof(RemoveReference) + "(bool)", new object[] { throwExceptions }); }
      lock(thisLock_) {
        if(refCount_ > 0) {
          refCount_--;
          if(refCount_ == 0) {
            try {
              xmsSession_.Close();
            } catch {
              if(throwExceptions) {
                throw;
              }
            } finally {
              if(xmsConnectionResource_ != null) {
                xmsConnectionResource_.RemoveReference(throwExceptions);
              }
            }
          }
        }
      }
      if(trace_.EntryEnabled) { trace_.Exit(nameof(RemoveReference) + "(bool)"); }
    }
  }
}
