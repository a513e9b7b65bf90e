/*
 * Communications link with byte-array handshake exchanges, a call to send and one to request
 * schemas, and read-only link identity, connection info and metadata.
 */
using System;

namespace IBM.XMS.Core
{
  public interface ICommsConnection
  {
    byte[] TrmHandshakeExchange(byte[] data);
              
    byte[] MfpHandshakeExchange(byte[] data);
  
    void SendMFPSchema(byte[] data);
  
    byte[] RequestMFPSchemata(byte[] data);
  
    Object UniqueLinkObject
    {
      get;
    }
  
    String ConnectionInfo
    {
      get;
    }
  
    Object MetaData
    {
      get;
    }
  }
}
