/*
 * Lets callers browse a queue without removing messages. Each enumeration it hands out wraps its
 * own browser shadow, opened with browse options, so each keeps an independent cursor over the
 * queue. The constructor builds one enumeration up front through the Enumeration getter, which
 * records it in the list and parks it. The first caller of Enumeration receives that parked one,
 * and later callers get fresh ones. Close walks the list and closes every enumeration created so
 * far.
 */
using System;
using System.Collections;
using IBM.WMQ;
using IBM.XMS.Client.WMQ.Common;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ;

/// <summary>
/// Serves as an XMS implementation of MQQueueBrowser by using the underlying MQ layer.
/// </summary>
internal class WmqQueueBrowser : WmqPropertyContext, ProviderQueueBrowser
{
    private readonly WmqDestination queue;
    private readonly String selector;
    /// <summary>
    /// Holds the enumeration built by the constructor until the first read of Enumeration takes it;
    /// it is null afterwards.
    /// </summary>
    private IEnumerator? initialEnumeration;
    /// <summary>
    /// Every enumeration ever created, including the initial one, so Close can reach them all;
    /// entries are never removed.
    /// </summary>
    private readonly ArrayList enumerations = new();
    private readonly WmqSession session;
    private static readonly TraceComponent tc = Tr.Register(
        typeof(WmqQueueBrowser),
        "WMQClient",
        "amqmxmsstd.NLS.CWSMQMessages");

    /// <summary>
    /// Creates a browser for the queue and prepares its first enumeration.
    /// </summary>
    /// <param name="session">the session</param>
    /// <param name="queue">the queue</param>
    /// <param name="selector">the selector string</param>
    /// <param name="xmsProps">the XMS properties</param>
    public WmqQueueBrowser(WmqSession session, ProviderDestination queue, String selector, XmsPropertyContext xmsProps)
        : base(xmsProps)
    {
        if (tc.EntryEnabled)
            Tr.Entry(tc, "WmqQueueBrowser()");
        this.queue = (WmqDestination)queue;
        this.session = session;
        this.selector = selector;
        // Runs while initialEnumeration is still null, so the getter takes its creating branch and
        // adds the result to the list before it is stored here.
        initialEnumeration = Enumeration;
        if (tc.EntryEnabled)
            Tr.Exit(tc, "WmqQueueBrowser()");
    }

    /// <summary>
    /// Closes the enumeration
    /// </summary>
    public void Close()
    {
        if (tc.EntryEnabled)
            Tr.Entry(tc, "Close()");
        try
        {
            for (var i = 0; i < enumerations.Count; i++)
            {
                var enumeration = (WmqQueueEnumeration)enumerations[i]!;
                if (enumeration != null)
                {
                    try
                    {
                        enumeration.Close();
                    } 
                    catch (XMSException e)
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Exception(tc, e);
                        }
                        // A close failure is rethrown as IllegalStateException naming the queue,
                        // and this ends the loop at that entry.
                        throw (XMSException)XMSErrUtils.NewException(
                            typeof(IllegalStateException),
                            "XMSWMQ2000",
                            new object[] { queue.Name },
                            e,
                            null);
                    }
                }
            }
        }
        finally
        {
            if (tc.EntryEnabled)
                Tr.Exit(tc, "Close()");
        }
    }

    /// <summary>
    /// Gets an enumeration to iterate through messages in the queue.
    /// </summary>
    /// <returns> the enumeration. </returns>
    public IEnumerator Enumeration
    {
        get
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Enumeration");
            IEnumerator? enumeration;
            // Example: construction creates enumeration A; the first read returns A, the second
            // creates and returns B, and the third creates and returns C.
            if (initialEnumeration != null)
            {
                enumeration = initialEnumeration;
                initialEnumeration = null;
            }
            else
            {
                enumeration = new WmqQueueEnumeration(this, session, queue, selector);
                enumerations.Add(enumeration);
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "Enumeration");
            return enumeration;
        }
    }
}
