using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// Adapts the comms handshake callbacks to the schema manager for one connection type.
  /// </summary>
  sealed class CompHandshakeImpl : ICompHandshake
  {
    private static readonly TraceComponent tc =
      Tr.Register(typeof(CompHandshakeImpl), MFPTraceConstants.MSG_GROUP, MFPTraceConstants.MSG_BUNDLE);

    private AbstractSchemaManager schemaManager;

    /// <summary>
    /// Throws if the connection type has no schema manager, so construction fails early.
    /// </summary>
    public CompHandshakeImpl(ConnectionType connType)
    {
      schemaManager = AbstractSchemaManager.GetSchemaManager(connType);
    }

    /// <summary>
    /// Returns false instead of throwing so the caller can treat a bad schema packet as a failed
    /// handshake.
    /// </summary>
    public bool CompData(ICommsConnection connection, int productVersion, byte[] data)
    {
      try
      {
        schemaManager.ReceiveSchemas(connection, data);
        return true;
      }
      catch (System.Exception exception)
      {
        FFDCFilter.ProcessException(
          exception,
          "IBM.XMS.Formats.MFP.CompHandshakeImpl.CompData",
          "XMS_MFP_5",
          this);

        // We've not been able to handle the handshake successfully so
        // return false
        return false;
      }
    }

    /// <summary>
    /// Opening the link sends our schemas. A failure is reported as false.
    /// </summary>
    public bool CompStartHandshake(ICommsConnection connection, int productVersion)
    {
      try
      {
        schemaManager.OpenLink(connection);
        return true;
      }
      catch (System.Exception exception)
      {
        FFDCFilter.ProcessException(
          exception,
          "IBM.XMS.Formats.MFP.CompHandshakeImpl.CompStartHandshake",
          "XMS_MFP_7",
          this);

        // We've not been able to send our schema packet so return false
        return false;
      }
    }

    /// <summary>
    /// Exceptions here are not caught and reach the caller.
    /// </summary>
    public void CompClose(ICommsConnection connection)
    {
      schemaManager.CloseLink(connection);
    }
  
    /// <summary>
    /// Returns the reply to the handshake data. Null tells the comms layer to close the connection.
    /// </summary>
    public byte[] CompHandshakeData(ICommsConnection connection, int productVersion, byte[] data)
    {
      try
      {
        return schemaManager.ReceiveHandshake(connection, data);
      }
      catch(System.Exception exception)
      {
        FFDCFilter.ProcessException(
          exception,
          "IBM.XMS.Formats.MFP.CompHandshakeImpl.CompHandshakeData",
          "XMS_MFP_6",
          this);

        // There was a failure in handling the handshake data, so return null
        // to cause closure of the comms connection.
        return null;
      }
    }

	/// <summary>
	/// Answers a schema request. With the base manager this returns null.
	/// </summary>
	public byte[] CompRequest(ICommsConnection conn, int productVersion, int packetId, byte[] data)
	{
		return schemaManager.GetEncodedSchemataByEncodedIDs(data);
	}
  }
}
