/*
 * Abstract base for the schema managers that CompHandshakeImpl drives: each one opens and closes
 * the link, answers handshake data and receives schemas on a connection. A static lookup picks the
 * concrete manager for a ConnectionType by reflection.
 */
using IBM.XMS.Core;
using IBM.XMS.Formats.JMF;

namespace IBM.XMS.Formats.MFP
{
  abstract class AbstractSchemaManager
  {
    internal abstract void OpenLink(ICommsConnection connection);
    internal abstract void CloseLink(ICommsConnection connection);
    internal abstract byte[] ReceiveHandshake(ICommsConnection connection, byte[] data);
    internal abstract void ReceiveSchemas(ICommsConnection connection, byte[] data);
    internal abstract void SendSchemas(ICommsConnection connection, JMFSchema[] schemas);
	
	/// <summary>
	/// The base answer is null, and CompHandshakeImpl.CompRequest returns it unchanged, so a
	/// manager that does not override this returns no schemata.
	/// </summary>
	internal virtual byte[] GetEncodedSchemataByEncodedIDs(byte[] encodedSchemaIDs)
    {
      return null;
    }

    internal static AbstractSchemaManager GetSchemaManager(ConnectionType connType)
    {
      System.Type managerType = null;
      if (connType == IBM.XMS.Core.ConnectionType.WPM)
        managerType = System.Type.GetType("IBM.XMS.Formats.MFP.SIB.SchemaManager");
      else if (connType == IBM.XMS.Core.ConnectionType.WMQI)
        managerType = System.Type.GetType("IBM.XMS.Formats.MFP.WMQI.SchemaManager");

      if (managerType == null) // none of the above
        throw new System.NotImplementedException("ConnectionType: " + connType.ToString());

      return (AbstractSchemaManager) managerType.GetProperty("Instance").GetGetMethod().Invoke(null, new object[0]);

    }

  }
}
