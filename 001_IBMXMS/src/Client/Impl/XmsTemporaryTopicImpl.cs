/*
 * Represents a temporary topic tied to the connection it was created on. The constructor has the
 * provider session create the backing temporary destination and attaches it to this object. Delete
 * later removes the topic from the connection and deletes the provider destination, guarded by the
 * connection's DeleteTempDestnLock. TopicName exposes the destination name. A private static
 * helper turns a provider version string into a provider library name.
 */
using System;

using IBM.XMS;
using IBM.XMS.Client;
using IBM.XMS.Client.Impl;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.Impl
{
  internal class XmsTemporaryTopicImpl : XmsDestinationImpl, TemporaryDestinationInternal
  {
    /// <summary>
    /// The owning connection; Delete treats it as an XmsConnectionImpl.
    /// </summary>
    private IConnection connection;
    /// <summary>
    /// Becomes true only at the end of a completed Delete, and nothing shown sets it back to false.
    /// </summary>
    private bool deleted;
    private static readonly TraceComponent tc = Tr.Register(typeof (XmsTemporaryTopicImpl), "XmsClientImpl", "amqmxmsstd.NLS.CWSMQMessages");

    protected internal XmsTemporaryTopicImpl(IConnection connection, ProviderSession providerSession)
            : base((string)null)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "XmsTemporaryTopicImpl(connection, providerSession)");
            try {       
        this.connection = connection;
        // The provider session receives this object along with the type argument. The result
        // becomes the destination behind this wrapper.
        ProviderDestination createTemporaryDestination = providerSession.CreateTemporaryDestination(2, this);
        this.SetProviderDestination(createTemporaryDestination);
        this.SetShortProperty("XMSC_ADMIN_OBJECT_TYPE", (short) 0);

            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "XmsTemporaryTopicImpl(connection, providerSession)");
            }

    }
    
      /// <summary>
      /// Same value as Name, the name of the provider-created destination.
      /// </summary>
      public string TopicName
      {
        get
        {
          return this.Name;
        }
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
        // Deleting a second time raises InvalidDestinationException through ThrowTempTopicDeleted.
        if (this.Deleted)
          this.ThrowTempTopicDeleted();
        XmsConnectionImpl xmsConnectionImpl = (XmsConnectionImpl) this.connection;
        // A closed connection makes Delete a silent no-op, and the topic stays marked as not
        // deleted.
        if (xmsConnectionImpl.State.Closed)
        {
          Tr.Debug(tc, "Delete call on this temp destination is ignored as connection is already closed", (object) this);
          return;
        }
        // While UseCount is above zero, deletion fails with XMSCC3025 and the destination name.
        if (this.UseCount > 0)
          throw XMSErrUtils.NewException(typeof (XMSException), "XMSCC3025", new object[2]
          {
            (object) "Destiantion Name",
            (object) this.Name
          }, (Exception) null, (object) null);
        // The lock is shared through the connection object. Deleted is re-read inside it, so
        // concurrent callers delete the provider destination only once.
        lock (xmsConnectionImpl.DeleteTempDestnLock)
        {
          if (!this.Deleted)
          {
            xmsConnectionImpl.RemoveTemporaryDestination(this);
            ProviderDestination providerDestination = this.GetProviderDestination();
            if (providerDestination != null)
              providerDestination.Delete();
            // Set after the provider Delete returns. If that delete throws, the topic is already
            // unregistered from the connection but is not marked deleted.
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
    

    /// <summary>
    /// Parses the major version and picks a library. A major of 6 or below, including the 0 left by
    /// unparseable input, selects MqV6Impl; anything higher selects IBM.XMS.Client.WMQ. For
    /// instance, "Version: 7.5" yields head "Version: 7", digits "7" and major 7. ".5" has its dot
    /// at index 0, so it falls to the whole-string parse, which fails and leaves 0.
    /// </summary>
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
    /// Builds the exception, traces it when debug is on, and throws it; it never returns normally.
    /// </summary>
    private void ThrowTempTopicDeleted()
    {
      Exception exception = XMSErrUtils.NewException(typeof (InvalidDestinationException), "TEMPTOPIC_DELETED_CWSMQ0184", new object[0], (Exception) null, (object) null, tc, (string) null);
      if (tc.DebugEnabled)
        Tr.Exception(tc, exception);
      throw exception;
    }
  }
}
