/*
 * Extends IJsMessage with read-write WMQI header fields: a data tag byte array, a publishing end
 * id, and boolean flags such as QoP query, force and persistence.
 */
using System.Collections; // IDictionary
using IBM.XMS.Util;       // IValueCarrier

namespace IBM.XMS.Formats.MFP.WMQI
{
  public interface IWmqiMessage : IJsMessage
  {
    byte[] MessageDataTag
    {
      get; set;
    }

    bool QopQuery
    {
      get; set;
    }

    bool NonStop
    {
      get; set;
    }

    long PubendId
    {
      get; set;
    }

    bool Force
    {
      get; set;
    }

    bool CuriousOnly
    {
      get; set;
    }

    bool CuriousD
    {
      get; set;
    }

    bool PrefixedTopicFormat
    {
      get; set;
    }

    bool Persistent
    {
      get; set;
    }
  }
}
