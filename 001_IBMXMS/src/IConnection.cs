/*
 * Client connection with a settable client ID and exception listener, read-only metadata, Start,
 * Stop and Close, and CreateSession, which takes a transacted flag and an acknowledge mode.
 */
using System;  


namespace IBM.XMS
{
  public interface IConnection : IPropertyContext, IDisposable
  {
    string ClientID
    {
      get;
      set;
    }

    
    IConnectionMetaData MetaData
    {
      get;
    }

    
    ExceptionListener ExceptionListener
    {
      get;
      set;
    }

    // methods

    
    void Close ();

    
    void Start ();

    
    void Stop ();

    
    ISession CreateSession (bool       transacted,
                        AcknowledgeMode acknowledgeMode);

  }
}
