using System;
using IBM.XMS.Core;

namespace IBM.XMS.Formats.MFP.SIB.TRM {
	/// <summary>
	/// Base of all first-contact messages. Each MakeInbound method reinterprets the same bytes as
	/// one concrete type, so the caller must pick the method that matches MessageType.
	/// </summary>
	public interface ITrmFirstContactMessage
	{
		#region Abstract Members

		/// <summary>
		/// Gets the <see cref="TrmFirstContactMessageType"/> of this message.
		/// </summary>
		TrmFirstContactMessageType MessageType {get; }

		/// <summary>
		/// Creates an instance of the message implementing the <see cref="ITrmClientBootstrapRequest" /> interface, 
		/// populating it with the attributes of the Byte[] representation of the TrmClientBootstrapRequest.
		/// </summary>
		/// <returns>An instance of the TrmClientBootstrapRequest.</returns>
		ITrmClientBootstrapRequest MakeInboundTrmClientBootstrapRequest();

		/// <summary>
		/// Creates an instance of the message implementing the <see cref="ITrmClientBootstrapReply" /> interface, 
		/// populating it with the attributes of the Byte[] representation of the TrmClientBootstrapReply.
		/// </summary>
		/// <returns>An instance of the TrmClientBootstrapReply.</returns>
		ITrmClientBootstrapReply MakeInboundTrmClientBootstrapReply();

		/// <summary>
		/// Creates an instance of the message implementing the <see cref="ITrmClientAttachRequest" /> interface, 
		/// populating it with the attributes of the Byte[] representation of the TrmClientAttachRequest.
		/// </summary>
		/// <returns>An instance of the TrmClientAttachRequest.</returns>
		ITrmClientAttachRequest MakeInboundTrmClientAttachRequest();

		/// <summary>
		/// Creates an instance of the message implementing the <see cref="ITrmClientAttachRequest2" /> interface, 
		/// populating it with the attributes of the Byte[] representation of the TrmClientAttachRequest.
		/// </summary>
		/// <returns>An instance of the TrmClientAttachRequest.</returns>
		ITrmClientAttachRequest2 MakeInboundTrmClientAttachRequest2();

		/// <summary>
		/// Creates an instance of the message implementing the <see cref="ITrmClientAttachReply" /> interface, 
		/// populating it with the attributes of the Byte[] representation of the TrmClientAttachReply.
		/// </summary>
		/// <returns>An instance of the TrmClientAttachReply</returns>
		ITrmClientAttachReply MakeInboundTrmClientAttachReply();

		/// <summary>
		/// Encode this message ready to send to the Message Engine.
		/// </summary>
		/// <returns>The encoded form of the message</returns>
		byte[] Encode(object connection);

		#endregion
	}

	/// <summary>
	/// The type of message which can be expected during a client connection
	/// to the bootstrap port of the bus.
	/// </summary>
	public enum TrmFirstContactMessageType
	{
		/// <summary>
		/// These values identify first-contact messages and must stay stable.
		/// </summary>
		ClientBootstrapRequest = 0,
		ClientBootstrapReply = 1,
		ClientAttachRequest = 2,
		ClientAttachRequest2 = 3,
		ClientAttachReply = 4,
		MEConnectRequest = 5,
		MEConnectReply = 6,
		MELinkRequest = 7,
		MELinkReply = 8
	}
}
