/*
 * Converts between WCF Message objects and MQ message payloads. Three ConvertToWCFMessage
 * overloads, one each for XML, bytes and string messages, reject a null or empty payload, stage it
 * on a WmqMsgEncoder and read back a WCF Message. When the message version has no addressing, they
 * fill Action and To from the caller. EncodeWCFMessage goes the other way, writing a Message into
 * a buffer from a BufferManager and closing it. ValidateWmqReplyMessage rejects report messages
 * that arrive as replies.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.IO;
using IBM.WMQ;
using XMSC = IBM.XMS;

namespace IBM.WMQ.WCF
{
	#region MsgEncoder
	// Converts between WCF messages and WMQ messages.
	internal class WmqMessageEncoder
	{
		private static readonly TraceHelper trace_ = new TraceHelper(typeof(WmqMessageEncoder));

		protected static string objectId = string.Empty;

		public const string sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=wcf/code/wcfNmqi/WMQWCFChannel/wmq/WmqMessageEncoder.cs";

		// Create a WCF Message from an XML MQ Message. Uses provided MessageEncoder.
		internal static Message ConvertToWCFMessage(
				WmqXmlMessage mqMsg,
				WmqMsgEncoder encoder,
				BufferManager bufferManager,
				string action,
				string endPointUrl)
		{
			// A null message fails before the try, so it is not wrapped like later failures.
			// encoder and bufferManager appear only as insert values.
			if (mqMsg == null)
			{
				Exception ex = WcfMQExceptionHelper.Create(
									typeof(ArgumentNullException),
									"NULL_OBJECT_WCFCH0007",
									new object[] { mqMsg, encoder, bufferManager },
									null,
									null,
									"WCF002001",
									"ConverToWCFMessage",
									"%C%");
				if (WmqMessageEncoder.trace_.EntryEnabled)
					WmqMessageEncoder.trace_.throwBlock("ConvertToWCFMessage(WmqXmlMessage,WmqMsgEncoder,BufferManager,String,String)", ex, 1);
				throw ex;
			}
			Message wcfMsg = null;
			try
			{
				if (mqMsg.Data != null)
				{
					// The message and action are staged on the encoder first. ReadMessage is then
					// called with no stream and Int32.MaxValue as its size argument.
					encoder.SetWmqMessage(mqMsg, action);
					wcfMsg = encoder.ReadMessage(null,Int32.MaxValue);
				}
				else
				{
					// This throw sits inside the try, so the catch below wraps it as the inner
					// exception of a BAD_WMQ_MESSAGE CommunicationException.
					Exception ex = WcfMQExceptionHelper.Create(
										typeof(System.ServiceModel.CommunicationException),
										"COMMS_ERROR_WMQ_WCFCH0302",
										new object[] { mqMsg.MessageId },
										null,
										null,
										null);
					if (WmqMessageEncoder.trace_.EntryEnabled)
						WmqMessageEncoder.trace_.throwBlock("ConvertToWCFMessage(WmqXmlMessage,WmqMsgEncoder,BufferManager,String,String)", ex, 2);
					throw ex;
				}

				// When the encoder's message version has no addressing, Action and To come from
				// the parameters. A null or empty action or URL is skipped, and a malformed URL
				// makes the Uri constructor throw, which the catch wraps.
				if ((wcfMsg != null) && (encoder.MessageVersion.Addressing == AddressingVersion.None))
				{
					if((action != null) && (action.Length > 0))
						wcfMsg.Headers.Action = action;

					if((endPointUrl != null) && (endPointUrl.Length > 0))
						wcfMsg.Headers.To = new Uri(endPointUrl);
				}
			}
			catch (Exception ex)
			{
				// Every exception raised in the try is reported as a bad MQ message, with the
				// message id as its insert.
				Exception xEx = WcfMQExceptionHelper.Create(
									typeof(System.ServiceModel.CommunicationException),
									"BAD_WMQ_MESSAGE_WCFCH0314",
									new object[] { mqMsg.MessageId },
									null,
									ex,
									null);
				if (WmqMessageEncoder.trace_.EntryEnabled)
					WmqMessageEncoder.trace_.throwBlock("ConvertToWCFMessage(WmqXmlMessage,WmqMsgEncoder,BufferManager,String,String)", xEx, 3);
				throw xEx;
			}
			return wcfMsg;
		}

		// Create a WCF Message from an BYTES MQ Message. Uses provided MessageEncoder.
		internal static Message ConvertToWCFMessage(
				WmqBytesMessage mqMsg,
				WmqMsgEncoder encoder,
				BufferManager bufferManager,
				string action,
				string endPointUrl)
		{
			// Same checks and flow as the XML overload, with the same three-stage error reporting.
			if (mqMsg == null)
			{
				Exception ex = WcfMQExceptionHelper.Create(
									typeof(ArgumentNullException),
									"NULL_OBJECT_WCFCH0007",
									new object[] { mqMsg, encoder, bufferManager },
									null,
									null,
									"WCF002001",
									"ConvertToWCFMessage",
									"%C%");
				if (WmqMessageEncoder.trace_.EntryEnabled)
					WmqMessageEncoder.trace_.throwBlock("ConvertToWCFMessage(WmqBytesMessage,WmqMsgEncoder,BufferManager,String,String)", ex, 1);
				throw ex;
			}
			Message wcfMsg = null;
			try
			{
				if (mqMsg.Data != null)
				{
					encoder.SetWmqMessage(mqMsg, action);
					wcfMsg = encoder.ReadMessage(null, Int32.MaxValue);
				}
				else
				{
					Exception ex = WcfMQExceptionHelper.Create(
										typeof(System.ServiceModel.CommunicationException),
										"COMMS_ERROR_WMQ_WCFCH0302",
										new object[] { mqMsg.MessageId },
										null,
										null,
										null);
					if (WmqMessageEncoder.trace_.EntryEnabled)
						WmqMessageEncoder.trace_.throwBlock("ConvertToWCFMessage(WmqBytesMessage,WmqMsgEncoder,BufferManager,String,String)", ex, 2);
					throw ex;
				}

				if ((wcfMsg != null) && (encoder.MessageVersion.Addressing == AddressingVersion.None))
				{
					if ((action != null) && (action.Length > 0))
						wcfMsg.Headers.Action = action;

					if ((endPointUrl != null) && (endPointUrl.Length > 0))
						wcfMsg.Headers.To = new Uri(endPointUrl);
				}
			}
			catch (Exception ex)
			{
				Exception xEx = WcfMQExceptionHelper.Create(
									typeof(System.ServiceModel.CommunicationException),
									"BAD_WMQ_MESSAGE_WCFCH0314",
									new object[] { mqMsg.MessageId },
									null,
									ex,
									null);
				if (WmqMessageEncoder.trace_.EntryEnabled)
					WmqMessageEncoder.trace_.throwBlock("ConvertToWCFMessage(WmqBytesMessage,WmqMsgEncoder,BufferManager,String,String)", xEx, 3);
				throw xEx;
			}
			return wcfMsg;
		}

		// Create a WCF Message from a STRING MQ Message. Uses provided MessageEncoder.
		internal static Message ConvertToWCFMessage(
				WmqStringMessage mqMsg,
				WmqMsgEncoder encoder,
				BufferManager bufferManager,
				string action,
				string endPointUrl)
		{
			if (mqMsg == null)
			{
				Exception ex = WcfMQExceptionHelper.Create(
									typeof(ArgumentNullException),
									"NULL_OBJECT_WCFCH0007",
									new object[] { mqMsg, encoder, bufferManager },
									null,
									null,
									"WCF002001",
									"ConvertToWCFMessage",
									"%C%");
				if (WmqMessageEncoder.trace_.EntryEnabled)
					WmqMessageEncoder.trace_.throwBlock("ConvertToWCFMessage(WmqStringMessage,WmqMsgEncoder,BufferManager,String,String)", ex, 1);
				throw ex;
			}
			Message wcfMsg = null;
			try
			{
				// Here the test is on length, so empty string data is refused like missing data. A
				// null Data throws inside the try and is wrapped by the catch.
				if (mqMsg.Data.Length > 0)
				{
					encoder.SetWmqMessage(mqMsg, action);
					wcfMsg = encoder.ReadMessage(null, Int32.MaxValue);
				}
				else
				{
					Exception ex = WcfMQExceptionHelper.Create(
										typeof(System.ServiceModel.CommunicationException),
										"COMMS_ERROR_WMQ_WCFCH0302",
										new object[] { mqMsg.MessageId },
										null,
										null,
										null);
					if (WmqMessageEncoder.trace_.EntryEnabled)
						WmqMessageEncoder.trace_.throwBlock("ConvertToWCFMessage(WmqStringMessage,WmqMsgEncoder,BufferManager,String,String)", ex, 2);
					throw ex;
				}

				if ((wcfMsg != null) && (encoder.MessageVersion.Addressing == AddressingVersion.None))
				{
					if ((action != null) && (action.Length > 0))
						wcfMsg.Headers.Action = action;

					if ((endPointUrl != null) && (endPointUrl.Length > 0))
						wcfMsg.Headers.To = new Uri(endPointUrl);
				}
			}
			catch (Exception ex)
			{
				Exception xEx = WcfMQExceptionHelper.Create(
									typeof(System.ServiceModel.CommunicationException),
									"BAD_WMQ_MESSAGE_WCFCH0314",
									new object[] { mqMsg.MessageId },
									null,
									ex,
									null);
				if (WmqMessageEncoder.trace_.EntryEnabled)
					WmqMessageEncoder.trace_.throwBlock("ConvertToWCFMessage(WmqStringMessage,WmqMsgEncoder,BufferManager,String,String)", xEx, 3);
				throw xEx;
			}
			return wcfMsg;
		}

		// Encodes a WCF message. Uses provided MessageEncoder.
		internal static ArraySegment<byte> EncodeWCFMessage(
				Message message,
				EndpointAddress remoteAddress,
				MessageEncoder encoder,
				BufferManager bufferManager)
		{
			// Writes message into a buffer taken from bufferManager, and the returned segment
			// refers to that buffer. message is closed in every case, so callers must not use it
			// afterwards.
			try
			{
				// With addressing, a non-null remoteAddress applies its To and address headers to
				// the message. Without addressing, the Action header is cleared before encoding.
				if (message.Version.Addressing != AddressingVersion.None)
				{
					//		ADDRESSING ENABLED
					if (remoteAddress != null)
					{
						remoteAddress.ApplyTo(message);
					}
				}
				else
				{
					// 	ADDRESSING DISABLED
					message.Headers.Action = null;
				}
				// Int32.MaxValue is passed as the maximum message size.
				return encoder.WriteMessage(message, Int32.MaxValue, bufferManager);
			}
			finally
			{
				// Closing in finally releases the message even when encoding throws.
				message.Close();
			}
		}

		// Throws a CommunicationException if the reply message is a report 
		internal static void ValidateWmqReplyMessage(MQMessage msg, string endpointURI)
		{
			// A null reply passes. Only a message whose MessageType is MQMT_REPORT is rejected,
			// with endpointURI as the insert.
			if (msg != null)
			{  // if it is a report message
				if (msg.MessageType == MQC.MQMT_REPORT)
				{
					Exception ex = WcfMQExceptionHelper.Create(
										typeof(System.ServiceModel.CommunicationException),
										"REPORT_MSG_RETURNED_WCFCH0317",
										new object[] { endpointURI },
										null,
										null,
										null);
					if (WmqMessageEncoder.trace_.EntryEnabled)
						WmqMessageEncoder.trace_.throwBlock("ValidateWmqReplyMessage(IBM.WMQ.MQMessage,String)", ex);
					throw ex;
				}
			}
		}
	}
	#endregion
}
