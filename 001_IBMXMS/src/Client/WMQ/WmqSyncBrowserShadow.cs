using System;
using IBM.WMQ;
using IBM.WMQ.Nmqi;
using IBM.XMS.Client.WMQ.Common;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ;

/// <summary>
/// Serves as a shadow of the incapsulated MQQueue for queue browsing in synchronous manner.
/// This wrapper also deals with the WMQ exceptions and translates them into
/// meaningful JMS exceptions.
/// </summary>
internal class WmqSyncBrowserShadow : WmqSyncConsumerShadow
{
    // attributes of the Queue Browser
    private bool bBrowseFirst;
    private static readonly TraceComponent tc = Tr.Register(
        typeof(WmqSyncBrowserShadow),
        "XmsFactories",
        "amqmxmsstd.NLS.CWSIAXMSMessages");
    public bool BrowseFirst
    {
        get { return bBrowseFirst; }
        set { bBrowseFirst = value; }
    }

    /// <summary>
    /// Constructor for a new MQ Queue Browser shadow.
    /// </summary>
    /// <param name="xmsProps">XMS properties</param>
    /// <param name="session">WmqSession.</param>
    /// <param name="queue">the queue.</param>
    /// <param name="selector">the selector.</param>
    /// <param name="subscriptionName">A name used to specify a durable subscription</param>
    public WmqSyncBrowserShadow(XmsPropertyContext xmsProps,
        WmqSession session,
        WmqDestination queue,
        String selector,
        String subscriptionName)
        : base(xmsProps, session, queue, selector, false, subscriptionName)
    {
        if (tc.EntryEnabled)
            Tr.Entry(tc, "WmqSyncBrowserShadow(XmsPropertyContext,WmqSession, WmqDestination, String, String)");
        if (tc.EntryEnabled)
            Tr.Exit(tc, "WmqSyncBrowserShadow(XmsPropertyContext,WmqSession, WmqDestination, String, String)");
    }

    /// <inheritdoc />
    internal override MQGetMessageOptions ComputeGMO(int waitTime)
    {
        if (tc.EntryEnabled)
            Tr.Entry(tc, "ComputeGMO(int)", waitTime);

        var gmo = env.NewMQGMO();

        var options = 0;
        // Only a value of exactly 1 turns on fail-if-quiescing; any other value leaves it off.
        var nb = destination.GetIntProperty("failIfQuiesce");
        if ( nb == 1)
        {
            options |= MQC.MQGMO_FAIL_IF_QUIESCING;
        }
        // The flag picks the cursor position: first restarts from the head of the queue, next
        // continues after the last message browsed.
        if (bBrowseFirst)
        {
            options |= MQC.MQGMO_BROWSE_FIRST;
        }
        else
        {
            options |= MQC.MQGMO_BROWSE_NEXT;
        }

        //Add in the application set or default value for convert option.
        options |= MQC.MQGMO_NO_SYNCPOINT | gmoConvertOption;
        gmo.Options = options;

        if (tc.EntryEnabled)
            Tr.Exit(tc, "ComputeGMO(int)", waitTime);
        return gmo;
    }

    /// <inheritdoc />
    internal override int ComputeQueueOpenOptions()
    {
        if (tc.EntryEnabled)
            Tr.Entry(tc, " ComputeQueueOpenOptions()");
        // Clearing input-as-queue-default and save-all-context and adding browse opens the queue
        // to read messages without removing them. Both flags are cleared after the base result, so
        // whatever the base sets for them is dropped.
        var openOptions =
            ((base.ComputeQueueOpenOptions() & ~(MQC.MQOO_SAVE_ALL_CONTEXT))
            & ~(MQC.MQOO_INPUT_AS_Q_DEF)) | MQC.MQOO_BROWSE;
        if (tc.EntryEnabled)
            Tr.Exit(tc, " ComputeQueueOpenOptions()");
        return openOptions;
    }

    /// <inheritdoc />
    internal override SpiOpenOptions ComputeSpiOpenOptions(int queueOpenOptions)
    {
        if (tc.EntryEnabled)
            Tr.Entry(tc, "ComputeSpiOpenOptions(int)");
        var spiOpenOptions = base.ComputeSpiOpenOptions(queueOpenOptions);
        var lpiOpts = spiOpenOptions.LpiOpts;
        // Bits 1 and 2 of the low-level open options are cleared from whatever the base computed,
        // so the browse handle never carries those settings.
        lpiOpts &= ~1;
        lpiOpts &= ~2;
        spiOpenOptions.LpiOpts = lpiOpts;

        if (tc.EntryEnabled)
            Tr.Exit(tc, "ComputeSpiOpenOptions(int)");
        return spiOpenOptions;
    }
}
