/*
 * Creates bytes, map, stream and text messages, each shaped by the ConnectionType passed in.
 */
using IBM.XMS.Core;

namespace IBM.XMS.Impl
{
	internal interface IMessageFactory
	{
		IBytesMessage CreateBytesMessage(ConnectionType connType);

		IMapMessage CreateMapMessage(ConnectionType connType);
		
		IStreamMessage CreateStreamMessage(ConnectionType connType);

		ITextMessage CreateTextMessage(ConnectionType connType);

	}
}
