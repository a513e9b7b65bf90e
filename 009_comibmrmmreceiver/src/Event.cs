using System.Net;

namespace com_ibm_rmm_receiver
{
	public class Event
	{
		internal int type;
		internal int intField;

		internal int nparams;
		internal string[] event_params;

		internal byte[] topicTag;

		internal long streamId;

		internal IPEndPoint source;

		/// <summary>
		/// Gets the type of event that occurred on the receiver event source.
		/// </summary>
		/// <returns> The type of event associated with this event object.
		/// @since RMM 5.0 </returns>
		public int getType()
		{
			return type;
		}

		/// <summary>
		/// Returns intField unchanged; the shown code gives no meaning to the number.
		/// </summary>
		public int getIntField()
		{
			return intField;
		}

		/// <summary>
		/// Gets the event description that occurred on the receiver event
		/// source.
		/// </summary>
		/// <returns> A string describing the event associated with this event
		/// object.
		/// @since RMM 5.0 </returns>
		public string getDescription()
		{
			// Concatenates the first nparams entries of event_params with no separator. With
			// nparams zero the result is an empty string.
			string s = string.Empty;
			// nparams must not exceed event_params.Length, or the loop throws
			// IndexOutOfRangeException; null entries add nothing.
			for (int i = 0; i < nparams; i++)
			{
				s += event_params[i];
			}

			return s;
		}

		/// <summary>
		/// Gets the source address that this event and any associated messages
		/// were received from, if appropriate.
		/// </summary>
		/// <returns> The source address of the messages associated with this
		/// event object.
		/// @since RMM 5.0 </returns>
		public IPAddress getSourceAddress()
		{
			// Throws if source is null, as not every event need have a sender; the same holds for
			// getSourcePort().
			return source.Address;
		}

		/// <summary>
		/// Gets the source port that the event and any associated messages
		/// were received on.
		/// </summary>
		/// <returns> The source port of the messages associated with this event
		/// object.
		/// @since RMM 5.0 </returns>
		public int getSourcePort()
		{
			return source.Port;
		}

		/// <summary>
		/// For multiplexed streams, gets the topic tag that the event and any
		/// associated messages were received on.
		/// </summary>
		/// <returns> The topic tag of the messages associated with this event
		/// object.
		/// @since RMM 5.0 </returns>
		public byte[] getStreamTag()
		{
			// Returns the array itself rather than a copy, so changes made by callers show in this
			// event.
			return topicTag;
		}

		/// <summary>
		/// Gets the unique source identifier for multiplexed streams.
		/// </summary>
		/// <returns> The source concatenation tag of the messages associated with
		/// this event object.
		/// @since RMM 5.0 </returns>
		public long getStreamId()
		{
			return streamId;
		}
	}

}
