using System;
using System.Resources;
using System.Reflection;

namespace IBM.XMS.Util
{
    /// <summary>
    /// Helper class for dealing with the creation and processing of exceptions.
    /// </summary>
    public class ExceptionHelper
    {

        // Standard trace component definition.
        private static readonly TraceComponent tc = Tr.Register(typeof(ExceptionHelper),
                                                                "XmsUtil",
                                                                "amqmxmsstd.NLS.CWSIUMessages");

        /// <summary>
        /// Create XMSException.
        /// </summary>
        /// <param name="classType">Exception class to be created</param>
        /// <param name="messageName">Message name</param>
        /// <param name="messageParams">Message parameters</param>
        /// <param name="resourceBundle">Resource bundle file</param>
        /// <param name="caller">The object that called this</param>
        /// <param name="caughtException">Exception that we're wrapping</param>
        /// <param name="probeId">ProbeId of caller</param>
        /// <returns>XMSException</returns>
        public static Exception Create(Type classType, String messageName, Object[] messageParams, String resourceBundle, Object caller, Exception caughtException, String probeId)
        {
            // This overload only builds the NLS helper from the bundle name; all the work and
            // tracing happen in the overload that takes an NLSHelper.
            if (tc.EntryEnabled) Tr.Entry(tc, "Create");
            try
            {
                NLSHelper nlsHelper = new NLSHelper(resourceBundle);

                // The bundle-based overload always forwards the caught exception and probe id, so
                // FFDC runs here whenever a probe id is given.
                return Create(classType, messageName, messageParams, nlsHelper, caller, caughtException, probeId);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Create");
            }
        }

        /// <summary>
        /// Create XMSException.
        /// </summary>
        /// <param name="classType">Exception class to be created</param>
        /// <param name="messageName">Message name</param>
        /// <param name="messageParams">Message parameters</param>
        /// <param name="nlsHelper">NLS helper used to look up the message text</param>
        /// <returns>XMSException</returns>
        public static Exception Create(Type classType, String messageName, Object[] messageParams, NLSHelper nlsHelper)
        {
            return Create(classType, messageName, messageParams, nlsHelper, null, null, null);
        }

        /// <summary>
        /// Create XMSException.
        /// </summary>
        /// <param name="classType">Exception class to be created</param>
        /// <param name="messageName">Message name</param>
        /// <param name="messageParams">Message parameters</param>
        /// <param name="nlsHelper">NLS helper used to look up the message text</param>
        /// <param name="caller">The object that called this</param>
        /// <returns>XMSException</returns>
        public static Exception Create(Type classType, String messageName, Object[] messageParams, NLSHelper nlsHelper, Object caller)
        {
            // Passes null for both the caught exception and the probe id, so nothing is linked and
            // no FFDC file is written.
            return Create(classType, messageName, messageParams, nlsHelper, caller, null, null);
        }

        /// <summary>
        /// Create XMSException.
        /// </summary>
        /// <param name="classType">Exception class to be created</param>
        /// <param name="messageName">Message name</param>
        /// <param name="messageParams">Message parameters</param>
        /// <param name="nlsHelper">NLS helper used to look up the message text</param>
        /// <param name="caller">The object that called this</param>
        /// <param name="caughtException">Exception that we're wrapping</param>
        /// <param name="probeId">ProbeId of caller</param>
        /// <returns>XMSException</returns>
        public static Exception Create(Type classType, String messageName, Object[] messageParams, NLSHelper nlsHelper, Object caller, Exception caughtException, String probeId)
        {
            // The entry trace sits inside the try, so the exit trace in the finally runs on both
            // the return and the throw paths.
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Create");

                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "Create() : Exception classType = " + classType);
                    Tr.Debug(tc, "Create() : Exception messageName = " + messageName);
                    Tr.Debug(tc, "Create() : Exception messageParams = " + messageParams);
                    Tr.Debug(tc, "Create() : Exception caughtException = " + caughtException);
                    Tr.Debug(tc, "Create() : Exception caller = " + caller);
                    Tr.Debug(tc, "Create() : Exception probeId = " + probeId);
                }

                // The requested type must derive from Exception, because the result is cast to
                // Exception. Any other type is recorded through FFDC and rejected with a plain
                // Exception.
                if (!typeof(Exception).IsAssignableFrom(classType))
                {
                    //  The specified class is not assignable from an XMSException - its not a fatal error
                    //  but might indicate a incorrect Unexpected message being used to acccess the wrong resource bundle
                    Exception ex = new Exception(tc.NLSHelper.FormatResString("UNABLE_TO_CREATE_FACTORY_CWSIU0010", classType.FullName));
                    FFDCFilter.ProcessException(ex, "IBM.XMS.Util.ExceptionHelper.Create", "XMS_UTIL_1");

                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "Create() : Throwing exception for unexpected exception class ", ex);
                    }

                    throw ex;
                }

                String messageText = null;

                if (nlsHelper != null)
                {
                    messageText = nlsHelper.FormatResString(messageName, messageParams);
                }
                else
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "Create() : No NLS helper provided, cannot lookup message text, using message key");
                    }
                    // With no NLS helper the message key itself becomes the message text, so the
                    // caller still gets a non-empty, searchable message.
                    messageText = messageName;
                }

                String errorCode = null;
                // Error code rule: a name shorter than nine characters gives no error code. A name
                // starting with "XMS" uses the whole name. Any other name uses its last nine
                // characters, so "UNABLE_TO_CREATE_FACTORY_CWSIU0010" gives "CWSIU0010".
                if (messageName.Length >= 9)
                {
                    if (!messageName.StartsWith("XMS"))
                    {
                        errorCode = messageName.Substring(messageName.Length - 9);
                    }
                    else
                    {
                        errorCode = messageName;
                    }
                }

                bool isXMSException = typeof(XMSException).IsAssignableFrom(classType);

                Exception e = null;

                try
                {
                    // The constructor is picked by shape. XMSException types need a (string,
                    // string) constructor. Other types need (string, Exception) when there is a
                    // cause, or (string) when there is none. A missing constructor lands in the
                    // catch below.
                    if (isXMSException)
                    {
                        e = (Exception)Activator.CreateInstance(classType, new Object[2] { messageText, errorCode });
                    }
                    else if (caughtException != null)
                    {
                        e = (Exception)Activator.CreateInstance(classType, new Object[2] { messageText, caughtException });
                    }
                    else
                    {
                        e = (Exception)Activator.CreateInstance(classType, new Object[1] { messageText });
                    }
                }
                catch (Exception createEx)
                {
                    //  The specified class could not be created - its not a fatal error
                    //  but might indicate a incorrect Unexpected message being used to acccess the wrong resource bundle
                    Exception ex = new Exception(tc.NLSHelper.FormatResString("UNABLE_TO_CREATE_FACTORY_CWSIU0010", classType.FullName), createEx);
                    FFDCFilter.ProcessException(ex, "IBM.XMS.Util.ExceptionHelper.Create", "XMS_UTIL_2");

                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "Create() : Caught exception while trying to create requested exception.");
                        Tr.Debug(tc, "Create() : createEx = " + createEx);

                        Tr.Debug(tc, "Create() : throwing exception", ex);
                    }

                    throw ex;
                }

                //  Exception created successfully, now setup link
                if (isXMSException && caughtException != null)
                {
                    ((XMSException)e).LinkedException = caughtException;
                }

                // With a probe id, FFDC records the original cause when there is one, otherwise
                // the new exception. Without a probe id, no file is written.
                if (probeId != null)
                {
                    Exception exceptionForFFDC;

                    if (caughtException != null)
                    {
                        exceptionForFFDC = caughtException;
                    }
                    else
                    {
                        exceptionForFFDC = e;
                    }

                    //  Use null objectIdentity if caller not provided
                    if (caller != null)
                    {
                        // Only this path dumps the caller object, through the four-argument
                        // ProcessException.
                        FFDCFilter.ProcessException(exceptionForFFDC, "IBM.XMS.Util.ExceptionHelper.Create", probeId, caller);
                    }
                    else
                    {
                        FFDCFilter.ProcessException(exceptionForFFDC, "IBM.XMS.Util.ExceptionHelper.Create", probeId);
                    }
                }

                return e;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Create");
            }
        }
    }

}
