/*
 * Declares the negotiation calls made on an ICommsConnection. Every call except CompClose also
 * takes a product version, and the calls return a success flag or a built byte payload.
 */
namespace IBM.XMS.Core
{
    // Used to send appropriate negotiation message
    public interface ICompHandshake
    {
        bool CompStartHandshake(ICommsConnection connection, int productVersion);
        void CompClose(ICommsConnection connection);
        bool CompData(ICommsConnection connection, int productVersion, byte[] data);

        byte[] CompHandshakeData(ICommsConnection connection, int productVersion, byte[] data);

        byte[] CompRequest(ICommsConnection conn, int productVersion, int packetId, byte[] data);
    }
}
