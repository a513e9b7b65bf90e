using System;
using IBM.WMQ;
using IBM.XMS.Client.WMQ.Common;
using IBM.XMS.Util;
using System.Collections;

namespace IBM.XMS.Client.WMQ;

/// <summary>
/// This enumerates through the messages on the queue without causing any
/// permanent changes to the underlying queues.
/// </summary>
internal class WmqQueueEnumeration : IEnumerator
{
    /// <summary>
    /// Null after Close; MoveNext and Reset check this and do nothing once it is cleared.
    /// </summary>
    WmqSyncBrowserShadow? browserShadow;
    /// <summary>
    /// True when MoveNext or Reset has already read a message ahead and Current must return it
    /// instead of reading again.
    /// </summary>
    private bool bufferFilled;
    private IBM.XMS.Provider.ProviderMessage? message;
    private static readonly TraceComponent tc = Tr.Register(
        typeof(WmqQueueEnumeration),
        "WMQClient",
        "amqmxmsstd.NLS.CWSMQMessages");

    /// <summary>
    /// Constructor to make one.
    /// </summary>
    /// <param name="xmsProps">
    /// the XMS properties</param>
    /// <param name="session">
    /// the session</param>
    /// <param name="queue">
    /// the queue</param>
    /// <param name="selector">
    /// the selector string</param>
    public WmqQueueEnumeration (XmsPropertyContext xmsProps,
        WmqSession session,
        WmqDestination queue,
        String selector)
    {
        if(tc.EntryEnabled)
            Tr.Entry(tc, "WmqQueueEnumeration(XmsPropertyContext, WmqSession, WmqDestination, String)");
        browserShadow = new WmqSyncBrowserShadow(xmsProps, session, queue, selector, null);
        browserShadow.Initialize();
        if (tc.EntryEnabled)
            Tr.Exit(tc, "WmqQueueEnumeration(XmsPropertyContext, WmqSession, WmqDestination, String)");
    }

    internal void Close()
    {
        if (tc.EntryEnabled)
            Tr.Entry(tc, "Close()");
        if (browserShadow != null)
        {
            browserShadow.Close();
            // Cleared so a second Close is harmless and later calls see the enumeration as
            // finished.
            browserShadow = null;
        }
        if (tc.EntryEnabled)
            Tr.Exit(tc, "Close()");
    }

    /// <summary>
    /// Common routine for trying to get the next message. Traps MQExceptions
    /// and converts them to something more useful.
    /// </summary>
    /// <returns> the next message or null. </returns>
    private IBM.XMS.Provider.ProviderMessage? RetrieveMessage()
    {
        if (tc.EntryEnabled)
            Tr.Entry(tc, "RetrieveMessage()");
        try
        {
            // The wait time of -1 is passed to Receive as it stands, so a call may block until a
            // message arrives.
            var result = browserShadow!.Receive(-1);
            if (tc.EntryEnabled)
                Tr.Exit(tc, "RetrieveMessage()");
            return result;
        }
        catch (XMSException mqe)
        {
            // Only a "no message available" reason is treated as the end of the queue; the method
            // then falls through and returns null. Any other XMS error is passed to the caller.
            var linkedException = mqe.LinkedException;
            if (linkedException is not MQException mQException
                || mQException.Reason != MQC.MQRC_NO_MSG_AVAILABLE)
            {
                throw;
            }
        }
        catch (Exception e)
        {
            if (tc.DebugEnabled)
                Tr.Exception(tc, e);
            // Any other exception becomes an IllegalStateException that names this class and
            // method.
            throw XMSErrUtils.NewException(
                typeof(IllegalStateException),
                "EXCEPTION_RECEIVED_CWSMQ0006",
                new object[] { "WmqQueueEnumeration", "RetrieveMessage()" },
                e,
                null);
        }
        finally
        {
            if (tc.EntryEnabled)
                Tr.Exit(tc, "RetrieveMessage()");
        }
        return null;
    }

    /// <summary>
    /// Gets the current ProviderMessage to which the enumerator points.
    /// </summary>
    /// <returns>
    /// an wrapped MQMessage.</returns>
    public object? Current
    {
        get
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Current.get()");
            object? current;
            // A buffered message is handed out once; without the flag being cleared, the next
            // MoveNext would keep returning the same message.
            if (bufferFilled)
            {
                current = message;
                bufferFilled = false;
            }
            else
            {
                // Called without a prior MoveNext, Current advances the cursor itself, so reading
                // Current twice in a row returns two different messages.
                current = RetrieveMessage();
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "Current.get()");
            return current;
        }
    }

    /// <summary>
    /// Determins whether the enumeration has more ProviderMessages to
    /// query. Since the actual get may block waiting for a message
    /// to arrive, the call may block until such a message arrives
    /// into the queue.
    /// </summary>
    /// <returns>
    /// true if there are more messages </returns>
    public bool MoveNext()
    {
        if (tc.EntryEnabled)
            Tr.Entry(tc, "MoveNext()");
        if (browserShadow == null)
        {
            if (tc.EntryEnabled)
                Tr.Exit(tc, "MoveNext()");
            return false;
        }
        bool result;

        // A message read ahead is not consumed by MoveNext, so calling MoveNext several times
        // without Current never skips messages.
        if (bufferFilled)
        {
            if (tc.DebugEnabled)
                Tr.Debug(tc, "hasMoreElements found previously cached message");
            result = true;
        }
        else
        {
            message = RetrieveMessage();
            if (message == null)
            {
                result = false;
            }
            else
            {
                bufferFilled = true;
                result = true;
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "hasMoreElements put message in cache");
            }
        }
        if (tc.EntryEnabled)
            Tr.Exit(tc, "MoveNext()");
        return result;
    }

    /// <summary>
    /// Resets the enumeration.
    /// </summary>
    public void Reset()
    {
        if(tc.EntryEnabled)
            Tr.Entry(tc, "Reset()");
        if (browserShadow == null)
        {
            if (tc.EntryEnabled)
                Tr.Exit(tc, "Reset()");
            return;
        }
        // BrowseFirst must be set only for this one read: it moves the cursor back to the start,
        // and leaving it set would return the first message on every later read.
        browserShadow.BrowseFirst = true;
        // The first message is read now and buffered, so the next Current returns it rather than
        // the second one.
        message = RetrieveMessage();
        browserShadow.BrowseFirst = false;
        if (message == null)
        {
            bufferFilled = false;
        }
        else
        {
            bufferFilled = true;
            if(tc.DebugEnabled)
                Tr.Debug(tc, "hasMoreElements put message in cache");
        }
        if (tc.EntryEnabled)
            Tr.Exit(tc, "Reset()");
    }
}
