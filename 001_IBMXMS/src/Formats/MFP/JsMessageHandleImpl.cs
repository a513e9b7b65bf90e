/*
 * Identifies a system message by a source UUID and a long value: the constructor stores both,
 * Equals and GetHashCode compare and hash on both, and ToString joins them with a separator.
 */
using System ;
using System.Text ;
using IBM.XMS.Core ;
using IBM.XMS.Util ;
using IBM.XMS.Formats.MFP ;

namespace IBM.XMS.Formats.MFP
{
  [Serializable()]
  internal sealed class JsMessageHandleImpl : JsMessageHandle
  {
    private static readonly TraceComponent tc =
      Tr.Register(typeof(JsMessageHandleImpl),
      "XmsFormats",
      "amqmxmsstd.NLS.CWSIFMessages") ;

    /// <summary>
    /// Left out of serialization, so a handle rebuilt by deserialization has a null uuid.
    /// </summary>
    [NonSerialized]
    private SIBUuid8 uuid ;
    private long lvalue ;

    private int hashcode ;

    static JsMessageHandleImpl()
    {
      if (tc.DebugEnabled)
        Tr.Debug(tc, "@(#)clients/dotnetclient/src/code/Formats/Mfp/Impl/JsMessageHandleImpl.cs, netClient, nn00 1.8") ;
    }

    internal JsMessageHandleImpl(SIBUuid8 uuid, long value)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "init", new Object[] { uuid, value }) ;

      this.uuid = uuid ;
      lvalue = value ;

      if (tc.EntryEnabled)
        Tr.Exit(tc, "init") ;
    }

    public SIBUuid8 SystemMessageSourceUuid
    {
      get { return uuid; }
    }

    public long SystemMessageValue
    {
      get { return lvalue; }
    }

    public override bool Equals(object obj)
    {
      if (this == obj)
        return true ;

      if (obj == null)
        return false ;

      if (obj.GetType() != this.GetType())
        return false ;

      // Unequal cached hashes reject quickly before the field checks.
      if (obj.GetHashCode() != this.GetHashCode())
        return false ;

      JsMessageHandleImpl other = (JsMessageHandleImpl)obj ;

      if (lvalue != other.lvalue)
        return false ;

      if (uuid == other.uuid)
        return true ;
      if (uuid != null && uuid.Equals(other.uuid))
        return true ;

      return false ;
    }

    public override int GetHashCode()
    {
      // Zero marks the hash as not computed yet, so a handle whose hash really is zero recomputes
      // it on each call.
      if (hashcode == 0)
      {
        long v = 0 ;
        if (uuid != null)
        {
          v = uuid.GetHashCode() ;
        }
        v += lvalue ;
        // Keeps the sum within int range before the cast; for example, a null uuid and lvalue
        // 2147483650 give 2147483650 % 2147483647 = 3.
        v = v % Int32.MaxValue;
        hashcode = (int)v ;
      }

      return hashcode ;
    }

    public override String ToString()
    {
      // Without a uuid there is no text form, and the method returns null.
      if (uuid != null)
      {
        StringBuilder sb = new StringBuilder((uuid == null ? "null" : uuid.ToString())) ;
        sb.Append(MfpConstants.MESSAGE_HANDLE_SEPARATOR) ;
        sb.Append(lvalue.ToString()) ;
        return sb.ToString() ;
      }
      else
      {
        return null ;
      }
    }


  }
}
