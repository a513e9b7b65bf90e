using System.Collections;
using IBM.XMS.Core;
using IBM.XMS.Util;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.MFP.Schema;

namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Process-wide singleton. Schema registration happens once, when the type is first used.
  /// </summary>
  internal sealed class SchemaManager : AbstractSchemaManager
  {
    private static readonly TraceComponent tc = Tr.Register(typeof(SchemaManager),
                                                            "XmsFormats",
                                                            "amqmxmsstd.NLS.CWSIFMessages");
    /// <summary>
    /// Created together with the static state, before Init runs from the static constructor.
    /// </summary>
    private static SchemaManager instance_ = new SchemaManager();

    /// <summary>
    /// Never read or written in this class.
    /// </summary>
    private static IDictionary destinations_ = new Hashtable();

    private SchemaManager()
    {
    }

    public static SchemaManager Instance
    {
      get
      {
        return instance_;
      }
    }

    static SchemaManager()
    {
      // Registering in the static constructor ensures the envelope schema is known before any
      // message uses it.
      Init();
    }

    /// <summary>
    /// A duplicate schema id is logged through FFDC and not rethrown, so a repeated Init does not
    /// fail the caller.
    /// </summary>
    internal static void Init()
    {
      try
      {
        JMFRegistryFactory.Instance.Register(WmqiEnvelopAccess.schema);
      }
      catch (JMFSchemaIdException jsie)
      {
        FFDCFilter.ProcessException(jsie, "IBM.XMS.Formats.MFP.SchemaManager.Init", "XMS_MFP_36");
      }
    }

    /// <summary>
    /// No schema exchange happens on link open or close. These overrides only trace.
    /// </summary>
    internal override void OpenLink(ICommsConnection connection)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "OpenLink()");
      // At present the client is not required to do any schema 
      // handshaking.  These methods are just stubs.
      if (tc.EntryEnabled) Tr.Exit(tc, "OpenLink()");
    }

    internal override void CloseLink(ICommsConnection connection)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "CloseLink()");
      if (tc.EntryEnabled) Tr.Exit(tc, "CloseLink()");
    }

    internal override byte[] ReceiveHandshake(ICommsConnection connection, byte[] data)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ReceiveHandshake()");
      // This method is part of the transport's flow contorl.  For TCP
      // this hook allows us to inject flow-controled content into the 
      // stream.  Although TCP does this, SCA does not.
      if (tc.EntryEnabled) Tr.Exit(tc, "ReceiveHandshake()");
      // An empty array, never null, so callers can read the length without a null check.
      return new byte[0];
    }


    /// <summary>
    /// Schemas sent by the peer are ignored.
    /// </summary>
    internal override void ReceiveSchemas(ICommsConnection connection, byte[] data)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ReceiveSchemas()");
      // Ignore for the moment
      if (tc.EntryEnabled) Tr.Exit(tc, "ReceiveSchemas()");
    }

    /// <summary>
    /// No schemas are sent to the peer.
    /// </summary>
    internal override void SendSchemas(ICommsConnection connection, JMFSchema[] schemas)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "SendSchemas()");
      // Ignore for now
      if (tc.EntryEnabled) Tr.Exit(tc, "SendSchemas()");
    }
  }
}
