/*
 * Turns failures in the WCF channel into localized exceptions of a requested type and tags each
 * one with error codes gathered from its cause chain. The three Create overloads pass the message
 * name and inserts to the XMS utility helper, using the NLS helper reached through the supplied
 * TraceHelper. They then call AddExceptionData, which records the trailing code of the message
 * name and the first XMS error code, MQ reason code and MQ completion code found in the inner
 * exceptions. The Throw and Validate methods pick a message name and exception type from the
 * operation kind, build the exception through Create, trace it, and throw it.
 */
using IBM.XMS;
using IBM.XMS.Util;
using System;
using System.ServiceModel;

namespace IBM.WMQ.WCF
{
  public class ExceptionHelper
  {
    /// <summary>
    /// Exception.Data keys. AddExceptionData writes these on the outer exception and removes the
    /// XMS and MQ keys from intermediate wrappers in the cause chain, so each code is reported
    /// once, at the top.
    /// </summary>
    private const string EXDATA_WCF_ERRORCODE = "IBM.XMS.WCF.ErrorCode";
    private const string EXDATA_XMS_ERRORCODE = "IBM.XMS.ErrorCode";
    private const string EXDATA_WMQ_REASONCODE = "IBM.WMQ.ReasonCode";
    private const string EXDATA_WMQ_COMPLETIONCODE = "IBM.WMQ.CompletionCode";
    
    private static readonly TraceHelper trace_ = new TraceHelper(typeof (ExceptionHelper));
    
    /// <summary>
    /// Every overload returns the exception instead of throwing it, so callers decide whether to
    /// throw. traceHelper must be non-null because its TcInstance supplies the NLS helper that
    /// resolves messageName into text.
    /// </summary>
    public static Exception Create(Type classType, string messageName, object[] messageParams, TraceHelper traceHelper, object caller, Exception caughtException, string probeId)
    {
      Exception exData = IBM.XMS.Util.ExceptionHelper.Create(classType, messageName, messageParams, traceHelper.TcInstance.NLSHelper, caller, caughtException, probeId);
      ExceptionHelper.AddExceptionData(exData, messageName);
      return exData;
    }

    public static Exception Create(Type classType, string messageName, object[] messageParams, TraceHelper traceHelper, object caller, Exception caughtException)
    {
      Exception exData = IBM.XMS.Util.ExceptionHelper.Create(classType, messageName, messageParams, traceHelper.TcInstance.NLSHelper, caller, caughtException, (string) null);
      ExceptionHelper.AddExceptionData(exData, messageName);
      return exData;
    }

    /// <summary>
    /// Use this overload when there is no caught exception. With no inner chain, AddExceptionData
    /// can only add the code taken from the message name.
    /// </summary>
    public static Exception Create(Type classType, string messageName, object[] messageParams, TraceHelper traceHelper, object caller)
    {
      Exception exData = IBM.XMS.Util.ExceptionHelper.Create(classType, messageName, messageParams, traceHelper.TcInstance.NLSHelper, caller);
      ExceptionHelper.AddExceptionData(exData, messageName);
      return exData;
    }

    /// <summary>
    /// A reported exception takes precedence over a timeout. When e is null and timeout is null,
    /// the method returns normally and the operation counts as successful. When e is null and
    /// timeout is set, a TimeoutException is thrown.
    /// </summary>
    internal static void CheckAsyncOpExceptionAndTimeout(OperationType op, Exception e, string timeout, string endpointURI)
    {
      if (e != null)
      {
        ExceptionHelper.ThrowCommsException(op, e, endpointURI);
      }
      else
      {
        if (timeout == null)
          return;
        ExceptionHelper.ThrowTimeoutException(op, timeout, endpointURI);
      }
    }

    /// <summary>
    /// Maps the operation to a timeout message; any operation outside the four listed falls back to
    /// the generic timeout message. The method never returns normally.
    /// </summary>
    internal static void ThrowTimeoutException(OperationType op, string timeout, string endpointURI)
    {
      string messageName;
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
      // The timeout text is passed first and the endpoint URI second, so every timeout message
      // gets both values in the same order.
      Exception exception = ExceptionHelper.Create(typeof (TimeoutException), messageName, new object[2]
      {
        (object) timeout,
        (object) endpointURI
      }, ExceptionHelper.trace_, (object) null);
      // Tracing of the thrown exception happens only when entry tracing is on. The throw happens
      // either way.
      if (ExceptionHelper.trace_.EntryEnabled)
        ExceptionHelper.trace_.throwBlock("ThrowTimeoutException(OperationType,String,String)", exception);
      throw exception;
    }

    /// <summary>
    /// An OPEN failure becomes an EndpointNotFoundException; every other operation becomes a
    /// CommunicationException. In all cases innerException is kept as the cause, which lets
    /// AddExceptionData mine it for codes.
    /// </summary>
    internal static void ThrowCommsException(OperationType op, Exception innerException, string endpointURI)
    {
      Type classType;
      string messageName;
      switch (op)
      {
        case OperationType.OPEN:
          classType = typeof (EndpointNotFoundException);
          messageName = "OPEN_ERROR_WCFCH0309";
          break;
        case OperationType.CLOSE:
          classType = typeof (System.ServiceModel.CommunicationException);
          messageName = "CLOSE_ERROR_WCFCH0308";
          break;
        case OperationType.RECEIVE:
          classType = typeof (System.ServiceModel.CommunicationException);
          messageName = "RECEIVE_ERROR_WCFCH0306";
          break;
        case OperationType.SEND:
          classType = typeof (System.ServiceModel.CommunicationException);
          messageName = "SEND_ERROR_WCFCH0307";
          break;
        default:
          classType = typeof (System.ServiceModel.CommunicationException);
          messageName = "COMMS_ERROR_WCFCH0008";
          break;
      }
      // An aborted inner exception keeps its own type, so callers can still tell an abort apart
      // from other failures. The message name chosen above stays unchanged.
      if (innerException is CommunicationObjectAbortedException)
        classType = typeof (CommunicationObjectAbortedException);
      Exception exception = ExceptionHelper.Create(classType, messageName, new object[1]
      {
        (object) endpointURI
      }, ExceptionHelper.trace_, (object) null, innerException, (string) null);
      if (ExceptionHelper.trace_.EntryEnabled)
        ExceptionHelper.trace_.throwBlock("ThrowCommsException(OperationType,Exception,String)", exception);
      throw exception;
    }

    /// <summary>
    /// Zero is accepted; only a negative span throws. For example, TimeSpan.FromSeconds(-1) raises
    /// ArgumentOutOfRangeException with the span as the message insert.
    /// </summary>
    internal static void ValidateTimeout(TimeSpan timeout)
    {
      if (timeout < TimeSpan.Zero)
      {
        Exception exception = ExceptionHelper.Create(typeof (ArgumentOutOfRangeException), "INVALID_TIMEOUT_WCFCH0004", new object[1]
        {
          (object) timeout
        }, ExceptionHelper.trace_, (object) null);
        if (ExceptionHelper.trace_.EntryEnabled)
          ExceptionHelper.trace_.throwBlock("ValidateTimeout(TimeSpan)", exception);
        throw exception;
      }
    }

    /// <summary>
    /// Walks the inner-exception chain of e until both an XMS error code and an MQ reason code are
    /// found or the chain ends. The first XMSException and the first MQException met supply the
    /// values, and later ones are ignored.
    /// </summary>
    private static void AddExceptionData(Exception e, string messageName)
    {
      string wcfErrorCode = (string) null;
      string xmsErrorCode = (string) null;
      string reasonCode = (string) null;
      string completionCode = (string) null;
      // The WCF code is the last nine characters of the message name. For example,
      // "OPEN_TIMEOUT_WCFCH0313" yields "WCFCH0313". Names shorter than nine characters add no WCF
      // code.
      if (messageName != null && messageName.Length >= 9)
        wcfErrorCode = messageName.Substring(messageName.Length - 9);
      Exception exception = e == null ? (Exception) null : e.InnerException;
      // The loop tests only reasonCode, because completionCode is always set together with it.
      while (exception != null && (reasonCode == null || xmsErrorCode == null))
      {
        if (exception is XMSException)
        {
          XMSException xmsException = (XMSException) exception;
          if (xmsErrorCode == null)
            xmsErrorCode = xmsException.ErrorCode;
          // For an XMS exception the linked exception is followed in preference to InnerException,
          // so the MQ cause it wraps is reached next.
          exception = xmsException.LinkedException;
          if (exception == null)
            exception = xmsException.InnerException;
        }
        else if (exception is MQException)
        {
          MQException mqException = (MQException) exception;
          if (reasonCode == null)
          {
            reasonCode = mqException.ReasonCode.ToString();
            completionCode = mqException.CompletionCode.ToString();
          }
          exception = mqException.InnerException;
        }
        else
        {
          // Keys a previous AddExceptionData call left on an intermediate wrapper are removed.
          // Otherwise the same codes would appear at several depths of the chain.
          exception.Data.Remove((object) ExceptionHelper.EXDATA_XMS_ERRORCODE);
          exception.Data.Remove((object) ExceptionHelper.EXDATA_WMQ_REASONCODE);
          exception.Data.Remove((object) ExceptionHelper.EXDATA_WMQ_COMPLETIONCODE);
          exception = exception.InnerException;
        }
      }
      // When e is null, the walk above did nothing because it started from a null inner exception,
      // and there is nothing to tag.
      if (e == null)
        return;
      // Data.Add throws if the key is already present, so e must not already carry these keys.
      if (wcfErrorCode != null)
        e.Data.Add((object) ExceptionHelper.EXDATA_WCF_ERRORCODE, (object) wcfErrorCode);
      if (xmsErrorCode != null)
        e.Data.Add((object) ExceptionHelper.EXDATA_XMS_ERRORCODE, (object) xmsErrorCode);
      if (reasonCode != null)
        e.Data.Add((object) ExceptionHelper.EXDATA_WMQ_REASONCODE, (object) reasonCode);
      if (completionCode == null)
        return;
      e.Data.Add((object) ExceptionHelper.EXDATA_WMQ_COMPLETIONCODE, (object) completionCode);
    }
  }
}
