using System.Net;

namespace com_ibm_rmm_receiver
{
	/// <summary>
	/// Carries one received message. The data is the slice of msg_buf from msg_off for msg_len
	/// bytes, not the whole array.
	/// </summary>
	public class Message
	{
		internal int msg_off;
		internal int msg_len;
		internal byte[] msg_buf;
		internal string topic_name;
		internal IPEndPoint source;

		/// <summary>
		/// Gets the offset of the message data within the associated
		/// message buffer.
		/// </summary>
		/// <returns> The offset of this message.
		/// @since RMM 5.0 </returns>
		public int getOffset()
		{
			return msg_off;
		}

		/// <summary>
		/// Gets the length of the message data contained within the
		/// associated message buffer.
		/// </summary>
		/// <returns> The length of the message data in this message.
		/// @since RMM 5.0 </returns>
		public int getLength()
		{
			return msg_len;
		}

		/// <summary>
		/// Gets a reference to the buffer which holds the data associated
		/// with the receiver receive event.
		/// </summary>
		/// <returns> A reference to the byte array which contains the message
		/// buffer.
		/// @since RMM 5.0 </returns>
		public byte[] getData()
		{
			// Returns the shared array itself, so callers should read only from getOffset() for
			// getLength() bytes; changes made through it show in this message.
			return msg_buf;
		}

		/// <summary>
		/// Gets the source address of the message received.
		/// </summary>
		/// <returns> The source address of this message.
		/// @since RMM 5.0 </returns>
		public IPAddress getSourceAddress()
		{
			// Throws if source was never set, since there is no null check; the same holds for
			// getSourcePort().
			return source.Address;
		}

		/// <summary>
		/// Gets the source port of the message received.
		/// </summary>
		/// <returns> The source port of this message.
		/// @since RMM 5.0 </returns>
		public int getSourcePort()
		{
			return source.Port;
		}

		/// <summary>
		/// Gets the name of the topic/stream which the receiver received the
		/// message on.
		/// </summary>
		/// <returns> A string describing the topic this message was recevied on.
		/// @since RMM 5.0 </returns>
		public string getTopicName()
		{
			return topic_name;
		}
	}

}
