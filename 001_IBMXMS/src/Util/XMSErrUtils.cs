using System;

namespace IBM.XMS.Util 
{
    /// <summary>
    /// <p>Utility class for JMS exception handling and trace. Implements the
    /// standard JMS error processing mechanism using the internal exception.</p>
    /// </summary>
    public sealed class  XMSErrUtils
    {
        // Construct TraceComponent for this class:
        private static readonly TraceComponent tc = Tr.Register(typeof(IBM.XMS.Util.XMSErrUtils),
                                                "WMQClient", ResourceBundles.RES_MQ_CLIENT);

        /// <summary>
        /// Taken from the class trace component when the class is first used, so this is null if
        /// that component has no message bundle.
        /// </summary>
        private static NLSHelper nlsHelper = tc.NLSHelper;


    public XMSErrUtils()
    {
    }

    /// <summary>
    /// <p>The NLS helper used to build exception messages.</p>
    /// </summary>
    public static NLSHelper NLS
    {
        get
        {
            return nlsHelper;
        }
    }

    /// <summary>
    /// <p>Method to create an exception with no message parameters.</p>
    /// </summary>
    public static Exception NewException(Type classType, string messageName)
    {
        return XMSErrUtils.NewException(classType, messageName, null, null, null, null, null);
    }

    /// <summary>
    /// <p>Method to create an exception with no caught exception.</p>
    /// </summary>
    public static Exception NewException(Type classType, string messageName, object[] messageParams)
    {
        return XMSErrUtils.NewException(classType, messageName, messageParams, null, null, null, null);
    }

    /// <summary>
    /// <p>Method to create an exception that links the caught exception.</p>
    /// </summary>
    public static Exception NewException(Type classType, string messageName, object[] messageParams, Exception caughtException)
    {
        return XMSErrUtils.NewException(classType, messageName, messageParams, caughtException, null, null, null);
    }

    /// <summary>
    /// <p>Method to create an exception, traced to the caller's trace component.</p>
    /// </summary>
    public static Exception NewException(Type classType, string messageName, object[] messageParams, Exception caughtException, object caller, TraceComponent theirTc)
    {
        return XMSErrUtils.NewException(classType, messageName, messageParams, caughtException, caller, theirTc, null);
    }

    /// <summary>
    /// <p>Method to create an exception.</p>
    /// </summary>
    /// <param name="classType">XMSException class type</param>
    /// <param name="messageName">Message Name</param>
    /// <param name="messageParams">Message parameters</param>
    /// <param name="caughtException">Caught exception</param>
    /// <param name="caller">Caller object</param>
    /// <returns> returns the created exception</returns> 
    public static Exception NewException(
        /*XMSException*/ Type classType,
        string messageName,
        object[] messageParams,
        Exception caughtException,
        object caller)
    {
        return XMSErrUtils.NewException(classType, messageName, messageParams, caughtException, caller, null, null);
    }

    /// <summary>
    /// <p>Method to create an exception.</p>
    /// </summary>
    /// <param name="classType">XMSException class type</param>
    /// <param name="messageName">Message Name</param>
    /// <param name="messageParams">Message parameters</param>
    /// <param name="caughtException">Caught exception</param>
    /// <param name="caller">Caller object</param>
    /// <param name="theirTc">Caller's trace component, may be null</param>
    /// <param name="probeId">Probe id, may be null</param>
    /// <returns> returns the created exception</returns> 
    public static Exception NewException(
        /*XMSException*/ Type classType,
        string messageName,
        object[] messageParams,
        Exception caughtException,
        object caller,
        TraceComponent theirTc,
        string probeId)
    {

        try
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "NewException() ");
            // Messages are always resolved against this class's bundle, the MQ client bundle,
            // whatever classType or caller is passed.
            Exception ee = ExceptionHelper.Create(classType, messageName, messageParams, nlsHelper, caller, caughtException, probeId);
            // The creation is traced to the caller's component, so it shows up under the caller's
            // trace settings, not this class's.
            if (theirTc != null && theirTc.DebugEnabled)
                Tr.Debug(theirTc, "NewException() : exception created : " + ee);
            return ee;
        }
        finally { if (tc.EntryEnabled) Tr.Exit(tc, "NewException() "); }
    }
}
}
