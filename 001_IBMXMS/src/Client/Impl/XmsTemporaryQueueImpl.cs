/*
 * Represents a temporary queue owned by one connection. Construction asks the provider session for
 * a temporary destination and attaches it to this object. Delete refuses when the queue is already
 * deleted or still in use, and does nothing once the connection is closed. Otherwise, under the
 * connection's DeleteTempDestnLock, it unregisters the queue from the connection, deletes the
 * provider destination and marks the queue deleted. A static helper maps a provider version string
 * to a provider library name.
 */
using System;

using IBM.XMS;
using IBM.XMS.Client;
using IBM.XMS.Client.Impl;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.Impl
{
  internal class XmsTemporaryQueueImpl : XmsDestinationImpl, TemporaryDestinationInternal
  {
    /// <summary>
    /// The owning connection. Delete casts it to XmsConnectionImpl, so it must be that type when
    /// Delete is called.
    /// </summary>
    private IConnection connection;
    /// <summary>
    /// Set only by Delete, after the provider destination has been deleted.
    /// </summary>
    private bool deleted;
    private static readonly TraceComponent tc = Tr.Register(typeof (XmsTemporaryQueueImpl), "XmsClientImpl", "amqmxmsstd.NLS.CWSMQMessages");

    protected internal XmsTemporaryQueueImpl(IConnection connection, ProviderSession providerSession) : base((string) null)
    {
        if (tc.EntryEnabled)
            Tr.Entry(tc, "XmsTemporaryQueueImpl_ctor(connection, providerSession)");
        try 
	{	        
        this.connection = connection;
        // The provider session is given this object when it creates the destination. The result is
        // attached through SetProviderDestination before the admin-type property is set.
        ProviderDestination createTemporaryDestination = providerSession.CreateTemporaryDestination(1, this);
        this.SetProviderDestination(createTemporaryDestination);
        this.SetShortProperty("XMSC_ADMIN_OBJECT_TYPE", (short) 0);
	}
        finally
        {
            if (tc.EntryEnabled)
                Tr.Exit(tc, "XmsTemporaryQueueImpl(connection, providerSession)");
        }
    }

    /// <summary>
    /// Builds the queue without a connection or provider destination; the connection type argument
    /// is not used.
    /// </summary>
    protected internal XmsTemporaryQueueImpl(string ConnectionType) : base((string) null)
    {
    }

    protected internal virtual IConnection Connection
    {
      get
      {
        return this.connection;
      }
    }

    public virtual bool Deleted
    {
      get
      {
        return this.deleted;
      }
    }

    public virtual void Delete()
    {
        if (tc.EntryEnabled)
            Tr.Entry(tc, "Delete()");
        try
        {	
        // A second Delete on an already deleted queue throws through ThrowQueueClosed instead of
        // returning quietly.
        if (this.Deleted)
          this.ThrowQueueClosed();
        XmsConnectionImpl xmsConnectionImpl = (XmsConnectionImpl) this.connection;
        // Once the connection is closed, the call returns without error and leaves deleted
        // unchanged.
        if (xmsConnectionImpl.State.Closed)
        {
          Tr.Debug(tc, "Delete call on this temp destination is ignored as connection is already closed", (object) this);
          return;
        }
        // A queue whose UseCount is above zero cannot be deleted; the error names the destination.
        if (this.UseCount > 0)
          throw XMSErrUtils.NewException(typeof (XMSException), "XMSCC3002", new object[2]
          {
            (object) "Destination Name",
            (object) this.Name
          }, (Exception) null, (object) null);
        lock (xmsConnectionImpl.DeleteTempDestnLock)
        {
          // Checked again under the lock, so two threads that both passed the earlier check delete
          // the queue only once.
          if (!this.Deleted)
          {
            xmsConnectionImpl.RemoveTemporaryDestination(this);
            ProviderDestination providerDestination = this.GetProviderDestination();
            if (providerDestination != null)
              providerDestination.Delete();
            this.deleted = true;
          }
        }
	}
        finally
        {
            if (tc.EntryEnabled)
                Tr.Exit(tc, "Delete()");
         }

      }

    private static string GetProviderLib(string providerVersion)
    {
        if (tc.EntryEnabled)
            Tr.Entry(tc, "GetProviderVersion()");
       if (tc.DebugEnabled)
            Tr.Debug(tc, "GetProviderVersion()", providerVersion);
      
	int providerMajorVersion = 0;
        string provLib = null;
        if (providerVersion != null && providerVersion.Length > 0)
        {
            if (providerVersion.IndexOf('.') > 0)
            {
                try
                {
                    // Only the digits just before the first '.' are parsed, so a label such as
                    // "Version: " ahead of them is skipped.
                    string head = providerVersion.Substring(0, providerVersion.IndexOf('.'));
                    int start = head.Length;
                    while (start > 0 && Char.IsDigit(head[start - 1]))
                        start--;
                    providerMajorVersion = Convert.ToInt32(head.Substring(start));
                    if (tc.DumpEnabled)
                        Tr.Debug(tc, "GetProviderVersion()", providerMajorVersion);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                try
                {
                    providerMajorVersion = Convert.ToInt32(providerVersion);
                    if (tc.DumpEnabled)
                        Tr.Debug(tc, "GetProviderVersion()", providerMajorVersion);
                }
                catch (Exception)
                {
                }
            }

            if (providerMajorVersion <= 6)
            {
                provLib = "IBM.XMS.Client.WMQ.MqV6Impl";
            }
            else
            {
                provLib = "IBM.XMS.Client.WMQ";
            }


        }


        if (tc.EntryEnabled)
            Tr.Exit(tc, "GetProviderVersion()");
        return provLib;
    }

    /// <summary>
    /// Always throws, so callers can treat the call as ending their method.
    /// </summary>
    private void ThrowQueueClosed()
    {
      Exception exception = XMSErrUtils.NewException(typeof (IllegalStateException), "QUEUE_CLOSED_CWSMQ0183", (object[]) null, (Exception) null, (object) this, tc, (string) null);
      if (tc.DebugEnabled)
        Tr.Exception(tc, exception);
      throw exception;
    }
  }
}
