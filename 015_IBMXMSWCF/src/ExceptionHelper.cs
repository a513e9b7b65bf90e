using System;
using System.Diagnostics;
using System.ServiceModel.Channels;
using IBM.XMS.WCF.NLS;
using IBM.XMS.Util;
using IBM.WMQ;
using System.ServiceModel;

namespace IBM.XMS.WCF
{
	public class ExceptionHelper
	{
		private static readonly TraceHelper trace_ =
			new TraceHelper(typeof(ExceptionHelper));

		private const string EXDATA_WCF_ERRORCODE = "IBM.XMS.WCF.ErrorCode";
		private const string EXDATA_XMS_ERRORCODE = "IBM.XMS.ErrorCode";
		private const string EXDATA_WMQ_REASONCODE = "IBM.WMQ.ReasonCode";
		private const string EXDATA_WMQ_COMPLETIONCODE = "IBM.WMQ.CompletionCode";
		/// <summary>
		/// Create exceptions relating to this XMSWCF implementation.
		/// </summary>
		/// <param name="classType">The instance type where the exception occurred</param>
		/// <param name="messageName">Resource bundle key of the exception message</param>
		/// <param name="messageParams">parameters for the message</param>
		/// <param name="caughtException">Inner exception</param>
		/// <param name="probeId">string ID to identify the probe</param>
		/// <param name="traceHelper">The Trace object from where this is called.</param>
		/// <param name="caller">The caller for the exception</param>
		public static System.Exception Create(Type classType, String messageName, object[] messageParams, TraceHelper traceHelper, Object caller, System.Exception caughtException, String probeId)
		{
			// Every overload adds the error-code data after building the exception, so callers can
			// read the WCF, XMS and MQ codes from Exception.Data.
			System.Exception e = IBM.XMS.Util.ExceptionHelper.Create(classType, messageName, messageParams, traceHelper.TcInstance.NLSHelper, caller, caughtException, probeId);
			AddExceptionData(e, messageName);
			return e;
		}

		/// <summary>
		/// Create exceptions relating to this XMSWCF implementation.
		/// </summary>
		/// <param name="classType">The instance type where the exception occurred</param>
		/// <param name="messageName">Resource bundle key of the exception message</param>
		/// <param name="messageParams">parameters for the message</param>
		/// <param name="caughtException">Inner exception</param>
		/// <param name="traceHelper">The Trace object from where this is called.</param>
		/// <param name="caller">The caller for the exception</param>
		public static System.Exception Create(Type classType, String messageName, object[] messageParams, TraceHelper traceHelper, Object caller, System.Exception caughtException)
		{
			System.Exception e = IBM.XMS.Util.ExceptionHelper.Create(classType, messageName, messageParams, traceHelper.TcInstance.NLSHelper, caller, caughtException, null);
			AddExceptionData(e, messageName);
			return e;
		}

		public static System.Exception Create(Type classType, String messageName, object[] messageParams, TraceHelper traceHelper, Object caller)
		{
			System.Exception e = IBM.XMS.Util.ExceptionHelper.Create(classType, messageName, messageParams, traceHelper.TcInstance.NLSHelper, caller);
			AddExceptionData(e, messageName);
			return e;
		}



		/// <summary>
		/// An exception takes precedence over a timeout; when both are null the call returns
		/// without throwing.
		/// </summary>
		internal static void CheckAsyncOpExceptionAndTimeout(OperationType op, Exception e, String timeout, String endpointURI)
		{
			if (e != null)
			{
				// something happened, throw exception
				ThrowCommsException(op, e, endpointURI);
			}
			// check for time out, should never happen if communication exception happens above
			else if (timeout != null)
			{
				// Throw exception, and that will abort the channel 
				ThrowTimeoutException(op, timeout, endpointURI);
			}
		}

		internal static void ThrowTimeoutException(OperationType op, String timeout, String endpointURI)
		{
			String messageName;
			switch (op)
			{
				case OperationType.OPEN:
					messageName = "OPEN_TIMEOUT_WCFCH0313";
					break;
				case OperationType.CLOSE:
					messageName = "CLOSE_TIMEOUT_WCFCH0312";
					break;
				case OperationType.RECEIVE:
					messageName = "RECEIVE_TIMEOUT_WCFCH0310";
					break;
				case OperationType.SEND:
					messageName = "SEND_TIMEOUT_WCFCH0311";
					break;
				default:
					messageName = "TIMEOUT_WCFCH0005";
					break;
			}

			System.Exception e = ExceptionHelper.Create(typeof(TimeoutException), messageName, new Object[]{timeout, endpointURI}, trace_, null);

			if(trace_.EntryEnabled)
			{
				trace_.throwBlock("ThrowTimeoutException(OperationType,String,String)", (Exception)e);
			}
			throw e;
		}

		internal static void ThrowCommsException(OperationType op, Exception innerException, String endpointURI)
		{
			Type baseExceptionType;
			String messageName;
			switch (op)
			{
				// A failure to open is raised as EndpointNotFoundException; every other operation
				// uses CommunicationException.
				case OperationType.OPEN:
					baseExceptionType = typeof(EndpointNotFoundException);
					messageName = "OPEN_ERROR_WCFCH0309";
					break;
				case OperationType.CLOSE:
					baseExceptionType = typeof(CommunicationException);
					messageName = "CLOSE_ERROR_WCFCH0308";
					break;
				case OperationType.RECEIVE:
					baseExceptionType = typeof(CommunicationException);
					messageName = "RECEIVE_ERROR_WCFCH0306";
					break;
				case OperationType.SEND:
					baseExceptionType = typeof(CommunicationException);
					messageName = "SEND_ERROR_WCFCH0307";
					break;
				default:
					baseExceptionType = typeof(CommunicationException);
					messageName = "COMMS_ERROR_WCFCH0008";
					break;
			}

			// An aborted inner exception keeps its own type on the wrapper, so callers can still
			// tell an abort from other failures.
			if (innerException is CommunicationObjectAbortedException)
			{
				baseExceptionType = typeof(CommunicationObjectAbortedException);
			}

			System.Exception e = ExceptionHelper.Create(baseExceptionType, messageName, new Object[]{endpointURI}, trace_, null, innerException);
			
			if(trace_.EntryEnabled)
			{
				trace_.throwBlock("ThrowCommsException(OperationType,Exception,String)", (Exception)e);
			}

			throw e;
		}

		/// <summary>
		/// Ensure that the timeout value is valid.
		/// Valid values are:
		///		1. TimeSpan.Zero
		///		2. Any positivie value
		/// An ArgumentOutOfRangeException is thrown if the value is invalid
		/// </summary>
		/// <param name="timeout">timeout to check</param>
		internal static void ValidateTimeout(TimeSpan timeout)
		{
			// Zero is accepted; only negative spans are rejected.
			if (timeout < TimeSpan.Zero)
			{
				System.Exception e = ExceptionHelper.Create(typeof(ArgumentOutOfRangeException), "INVALID_TIMEOUT_WCFCH0004", new Object[]{timeout}, trace_, null);
				
				if(trace_.EntryEnabled)
				{
					trace_.throwBlock("ValidateTimeout(TimeSpan)", (Exception)e);
				}

				throw e;
			}
		}

		private static void AddExceptionData(System.Exception e, String messageName)
		{
			string wcferrorCode = null, xmserrorCode = null;
			string mqreasonCode = null, mqcompletionCode = null;

			if (messageName != null && messageName.Length >= 9)
			{
				// The last nine characters of the message key become the WCF error code, e.g.
				// "OPEN_TIMEOUT_WCFCH0313" gives "WCFCH0313"; keys shorter than nine characters
				// get no code.
				wcferrorCode = messageName.Substring(messageName.Length-9);
			}

			//if the exception has an mq or xms exception as its inner exception, grab the error code/reasoncodes
			Exception exceptionToAppend = (e == null)? null : e.InnerException;
			// The walk stops once both an XMS error code and an MQ reason code are found, or the
			// chain ends; only the first (outermost) of each is kept.
			while ((exceptionToAppend != null) && ((mqreasonCode == null) || (xmserrorCode == null)))
			{				
				if (exceptionToAppend is XMSException)
				{
					XMSException temp = ((XMSException)exceptionToAppend);
					if (xmserrorCode == null)
						xmserrorCode = temp.ErrorCode;
					// An XMS exception's linked exception is followed in preference to its inner
					// exception, so a linked MQ exception is reached first.
					exceptionToAppend = (temp.LinkedException == null)? temp.InnerException : temp.LinkedException;
				}
				else if (exceptionToAppend is MQException)
				{
					MQException mqe = (MQException)exceptionToAppend;
					if (mqreasonCode == null)
					{
						mqreasonCode = mqe.ReasonCode.ToString();
						mqcompletionCode = mqe.CompletionCode.ToString();
					}
					exceptionToAppend = mqe.InnerException;
				}
				else
				{
					//There is no MQ or XMS exception, keep going up the chain. 
					// Remove any existing miscompletes
					exceptionToAppend.Data.Remove(EXDATA_XMS_ERRORCODE);
					exceptionToAppend.Data.Remove(EXDATA_WMQ_REASONCODE);
					exceptionToAppend.Data.Remove(EXDATA_WMQ_COMPLETIONCODE);
					exceptionToAppend = exceptionToAppend.InnerException;
				}
			}
			if (e != null)
			{
				// Data.Add throws if the key is already present, so these rely on the new
				// exception carrying none of these keys yet.
				if (wcferrorCode != null) e.Data.Add(EXDATA_WCF_ERRORCODE, wcferrorCode);
				if (xmserrorCode != null) e.Data.Add(EXDATA_XMS_ERRORCODE, xmserrorCode);
				if (mqreasonCode != null) e.Data.Add(EXDATA_WMQ_REASONCODE, mqreasonCode);
				if (mqcompletionCode != null) e.Data.Add(EXDATA_WMQ_COMPLETIONCODE, mqcompletionCode);
			}
		}

	}
}
