/*
 * Builds exceptions with localized messages for the WCF channel code and supplies the resource
 * lookup behind them. Create formats a message key through a shared WcfNLSHelper and constructs
 * the requested exception type by reflection. When a probe id is given, it also records a problem
 * report through CommonServices. It then tags the exception's Data with the key's trailing
 * nine-character code and with any reason and completion code found in a wrapped MQ or Nmqi
 * exception. The Check and Throw helpers map an operation type to a message key and exception type
 * for timeouts and communication errors. WcfNLSHelper turns a key into text plus its explanation
 * and user action, reading from a ResourceManager made by WCFResourceHelper.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Security;
using System.Security.Permissions;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using IBM.WMQ;
using IBM.WMQ.Nmqi;
using System.Resources;
namespace IBM.WMQ.WCF
{
    /// <summary>
    /// Helper class to interact the QM and other compoenents and 
    /// retrieve NLS messgaes and reason codes and their explanations
    /// </summary>
    internal class WcfMQExceptionHelper
    {

        /// <summary>
        /// Constructing an instance replaces the shared static nlsHelper with one that reads the
        /// default message file from the executing assembly; the static Create methods then use
        /// that replacement.
        /// </summary>
        public WcfMQExceptionHelper()
        {
            nlsHelper = new WcfNLSHelper();

        }



        private static readonly TraceHelper trace_ = new TraceHelper(typeof(WcfMQExceptionHelper));


        /// <summary>
        /// This field must stay above nlsHelper, because static fields initialise in textual order
        /// and nlsHelper's initialiser reads it.
        /// </summary>
        public static Assembly nlsAssembly = IBM.XMS.WCF.NLS.ResourceHelper.Assembly;
        /// <summary>
        /// Shared by both Create overloads; it is built from the message assembly held in
        /// nlsAssembly.
        /// </summary>
        private static WcfNLSHelper nlsHelper = new WcfNLSHelper("IBM.XMS.WCF.NLS.WCFCHMessages", ref nlsAssembly);

        /// <summary>
        /// Creator for exceptions ( No Source )       
        /// </summary>
        internal static System.Exception Create(Type classType, string messageName, object[] messageParams, object caller = null, System.Exception caughtException = null, string probeId = null)
        {
            // Holds messageName formatted with messageParams. It falls back to the raw key when
            // formatting throws, so a missing or bad resource does not stop the exception from
            // being built.
            string parsedMessage = null;




            // A null key is the one input that makes this method throw an ArgumentNullException
            // itself instead of returning an exception.
            if (messageName == null)
            {
                if (trace_.DebugEnabled)
                    trace_.Debug("Throwing ArgumentNullException as MessageName is null");
                throw new System.ArgumentNullException("NULL value not accepted as NLS Message");
            }

            try
            {
                parsedMessage = nlsHelper.FormatResString(messageName, messageParams);
            }
            catch
            {
                parsedMessage = messageName;
            }

            Exception e = null;

            try
            {

                if (caughtException != null)
                {
                    // The chosen type needs a (string, Exception) constructor here and a (string)
                    // constructor in the other branch; otherwise CreateInstance throws and that
                    // error is rethrown below.
                    e = (Exception)Activator.CreateInstance(classType, parsedMessage, caughtException);
                }
                else
                {
                    e = (Exception)Activator.CreateInstance(classType, parsedMessage);

                }
            }
            catch (Exception c)
            {
                // Exception Inside a Exception  
                if (trace_.DebugEnabled) trace_.Debug("Exception while creating a ActivatorInstance:" + c);

                // The reflection error is rethrown to the caller rather than returned.
                throw;
            }

            // A probe id triggers a problem report. Insert 1 is the last nine characters of the
            // key. Insert 2 is the caller's type name, or "Static Method", with the caught
            // exception's stack trace appended when there is one. Insert 3 is the probe id. For
            // example, key INVALID_PROP_WCFCH0501 gives insert 1 WCFCH0501.
            if (probeId != null)
            {
                string edit = null;
                // Keys shorter than nine characters leave insert 1 null.
                if (messageName != null && messageName.Length >= 9)
                    edit = messageName.Substring(messageName.Length - 9);
                // SetValidInserts is called before the three inserts are assigned and before FFST
                // reports them.
                CommonServices.SetValidInserts();
                CommonServices.CommentInsert1 = edit;
                if (caughtException != null)
                {
                    if (caller != null)
                    {

                        CommonServices.CommentInsert2 = caller.GetType().Name + caughtException.StackTrace;
                    }
                    else
                    {

                        CommonServices.CommentInsert2 = "Static Method" + caughtException.StackTrace;
                    }
                }
                else
                {
                    if (caller != null)
                    {

                        CommonServices.CommentInsert2 = caller.GetType().Name;
                    }
                    else
                    {

                        CommonServices.CommentInsert2 = "Static Method";
                    }
                }
                CommonServices.CommentInsert3 = probeId;

                CommonServices.FFST("", "", 0, 0, 0, 0, 0);
            }

            if (trace_.DebugEnabled)
            {
                trace_.Debug("Exception:" + e);
                trace_.Debug("InnerException:" + e.InnerException);
            }

            // Runs on every path that returns an exception, tagging its Data with the codes.
            AddExceptionData(e, messageName);

            return e;
        }

        /// <summary>
        /// Creator for exceptions ( With Source )      
        /// </summary>
        internal static System.Exception Create(Type classType, string messageName, object[] messageParams, object caller, System.Exception caughtException, string probeId,
                                                string methodName, string lineNo)
        {
            // Follows the same flow as the overload above, with three differences. It does no
            // debug tracing. The no-inner case invokes the (string, Exception) constructor with a
            // null inner exception. The report goes through this class's FFST with the type,
            // method name and line number.
            string parsedMessage = null;

            if (messageName == null)
            {
                throw new System.ArgumentNullException("NULL value not accepted as NLS Message");
            }

            try
            {
                parsedMessage = nlsHelper.FormatResString(messageName, messageParams);
            }
            catch
            {
                parsedMessage = messageName;
            }


            Exception e = null;

            try
            {

                // Both branches need a (string, Exception) constructor. If GetConstructor finds
                // none, it returns null, Invoke then raises NullReferenceException, and that
                // exception is rethrown.
                if (caughtException != null)
                {
                    e = (Exception)Activator.CreateInstance(classType, parsedMessage, caughtException);

                }
                else
                { e = (Exception)classType.GetConstructor(new Type[] { typeof(string), typeof(Exception) }).Invoke(new object[] { parsedMessage, null }); }
            }
            catch (Exception)
            {
                throw;
            }

            if (probeId != null)
            {
                string edit = null;
                if (messageName != null && messageName.Length >= 9)
                    edit = messageName.Substring(messageName.Length - 9);
                CommonServices.SetValidInserts();
                CommonServices.CommentInsert1 = edit;
                if (caughtException != null)
                {
                    if (caller != null)
                    {

                        CommonServices.CommentInsert2 = caller.GetType().Name + caughtException.StackTrace;
                    }
                    else
                    {

                        CommonServices.CommentInsert2 = "Static Method" + caughtException.StackTrace;
                    }
                }
                else
                {
                    if (caller != null)
                    {

                        CommonServices.CommentInsert2 = caller.GetType().Name;
                    }
                    else
                    {

                        CommonServices.CommentInsert2 = "Static Method";
                    }
                }

                CommonServices.CommentInsert3 = probeId;
                // The class type's ToString and FullName are passed as the object id and sccs id.
                WcfMQExceptionHelper.FFST(classType.ToString(), classType.FullName, lineNo, methodName, probeId);
            }


            AddExceptionData(e, messageName);

            return e;
        }


        /// <summary>
        /// Problem Log Hooks. Invokes the CommonServices.FFST to capture the problem
        /// </summary>

        internal static void FFST(string objectid,
        string sccsid,
        string lineno,
        string method,
        string probeId)
        {
            // SEVERE
            CommonServices.FFST(objectid, sccsid, "%c%", 0x48, method, 1, 0x20009213, 0);
        }

        //  Async Exception check.
        internal static System.Exception CheckAsyncOpExceptionAndTimeout(OperationType op,
                                                                         System.Exception e,
                                                                                        string timeout,
                                                                                        string endpointURI,
                                                                                        object caller)
        {
            // Checks an async operation result in priority order. A supplied exception is wrapped
            // as a communication error and thrown. Otherwise, a non-null timeout string becomes a
            // TimeoutException and is thrown. The method returns, with null, only when both are
            // null.
            Exception returnException = null;

            //check for exception first
            if (e != null)
            {

                returnException = ThrowCommsException(op, e, endpointURI, caller);
                if (trace_.EntryEnabled) trace_.throwBlock("CheckAsyncOpExceptionAndTimeout(OperationType,Exception,String,String,object)", returnException);
                throw returnException;
            }
            //If not, check for timeout value
            else if (timeout != null)
            {
                returnException = ThrowTimeoutException(op, timeout, endpointURI, caller);
                if (trace_.EntryEnabled) trace_.throwBlock("CheckAsyncOpExceptionAndTimeout(OperationType,Exception,String,String,object)", returnException);
                throw returnException;
            }
            return returnException;
        }
        // create Timeout  Exception

        internal static System.Exception ThrowTimeoutException(OperationType op, string timeout, string endpointURI,
                                                        object caller)
        {
            // Each known operation picks its own key, and any other operation type uses the
            // generic timeout key. The inserts are the timeout text and the endpoint URI.
            string code;
            switch (op)
            {
                case OperationType.OPEN:
                    code = "OPEN_TIMEOUT_WCFCH0313";
                    break;

                case OperationType.CLOSE:
                    code = "CLOSE_TIMEOUT_WCFCH0312";
                    break;

                case OperationType.RECEIVE:
                    code = "RECEIVE_TIMEOUT_WCFCH0310";
                    break;

                case OperationType.SEND:
                    code = "SEND_TIMEOUT_WCFCH0311";
                    break;

                default:
                    code = "TIMEOUT_WCFCH0005";
                    break;
            }

            // No probe id is passed, so no problem report is recorded for timeouts.
            Exception e = WcfMQExceptionHelper.Create(typeof(TimeoutException),
                                                        code, new object[] { timeout, endpointURI },
                                                        caller, null, null);

            if (trace_.DebugEnabled) trace_.Debug("TimeOutException:" + e);

            return e;
        }

        internal static System.Exception ThrowCommsException(OperationType op, System.Exception innerException, string endpointURI,
                                                            object caller)
        {
            Type exceptionType;
            string code;

            // OPEN failures become EndpointNotFoundException. CLOSE, RECEIVE, SEND and any other
            // operation become CommunicationException, each with its own key.
            switch (op)
            {
                case OperationType.OPEN:
                    exceptionType = typeof(EndpointNotFoundException);
                    code = "OPEN_ERROR_WCFCH0309";
                    break;

                case OperationType.CLOSE:
                    exceptionType = typeof(CommunicationException);
                    code = "CLOSE_ERROR_WCFCH0308";
                    break;

                case OperationType.RECEIVE:
                    exceptionType = typeof(CommunicationException);
                    code = "RECEIVE_ERROR_WCFCH0306";
                    break;

                case OperationType.SEND:
                    exceptionType = typeof(CommunicationException);
                    code = "SEND_ERROR_WCFCH0307";
                    break;

                default:
                    exceptionType = typeof(System.ServiceModel.CommunicationException);
                    code = "COMMS_ERROR_WCFCH0008";
                    break;
            }

            // An aborted inner exception overrides the per-operation type, whatever the operation,
            // while the per-operation key is kept.
            if (innerException is System.ServiceModel.CommunicationObjectAbortedException)
                exceptionType = typeof(System.ServiceModel.CommunicationObjectAbortedException);

            // The original exception is kept as the inner exception, which lets AddExceptionData
            // find MQ reason codes below it.
            Exception e = WcfMQExceptionHelper.Create(exceptionType,
                                                        code, new object[] { endpointURI },
                                                        caller, innerException, null);

            if (trace_.DebugEnabled) trace_.Debug("CommsException:" + e);

            return e;
        }

        // Check for Timeout value

        internal static void ValidateTimeout(TimeSpan timeout)
        {
            Exception e = null;
            // Zero is valid and TimeSpan.MaxValue passes; only negative spans throw
            // ArgumentOutOfRangeException.
            if (timeout < TimeSpan.Zero)
            {
                e = WcfMQExceptionHelper.Create(typeof(System.ArgumentOutOfRangeException),
                                                "INVALID_TIMEOUT_WCFCH0004", new object[] { timeout },
                                                null, null, null);
                if (trace_.EntryEnabled) trace_.throwBlock("ValidateTimeout(TimeSpan)", e);
                throw e;
            }
        }


        //----------------------------------------
        // Exception Data Support
        //----------------------------------------

        const string EXDATA_WMQ_REASONCODE = "IBM.WMQ.ReasonCode";
        /// <summary>
        /// These are the Exception.Data keys used by AddExceptionData; the reason-code key is
        /// declared just above.
        /// </summary>
        const string EXDATA_WMQ_COMPLETIONCODE = "IBM.WMQ.CompletionCode";
        const string EXDATA_WCF_ERRORCODE = "IBM.WMQ.WCF.ErrorCode";

        /// <summary>
        /// Walks the inner-exception chain below e, not e itself, until a non-zero reason is found.
        /// For example, e wrapping an NmqiException with reason 0, which in turn wraps an
        /// MQException with reason 7, ends with reason 7 and that MQException's completion code.
        /// </summary>
        private static void AddExceptionData(System.Exception e, string messageName)
        {
            string code = null;
            // Zero means no reason was found; a completion code of zero is not stored either.
            int reason = 0;
            int compcode = 0;

            //pick up the code from the end of the resource string
            if (messageName != null && messageName.Length >= 9)
                code = messageName.Substring(messageName.Length - 9);

            //default to MQ exceptions
            Exception ee = (e == null) ? null : e.InnerException;
            while (ee != null && reason == 0)
            {
                if (ee is MQException)
                {
                    MQException ex = (MQException)ee;
                    if (reason == 0)
                    {
                        reason = ex.ReasonCode;
                        compcode = ex.CompletionCode;
                    }
                    // Moves on to the inner exception; the loop ends once a non-zero reason is
                    // found or the chain runs out.
                    ee = ex.InnerException;
                }
                else
                    if (ee is NmqiException)
                    {
                        NmqiException ex = (NmqiException)ee;
                        if (reason == 0)
                        {
                            // An Nmqi exception carrying reason 0 leaves reason unset, so the loop
                            // moves on to its inner exception.
                            reason = ex.Reason;
                            compcode = ex.CompCode;
                        }
                        ee = ex.InnerException;
                    }
                    else
                    {
                        //Clear up so that even if there is a non MQExcetpion wrapped inside
                        // there wont be any problem
                        ee.Data.Remove(EXDATA_WMQ_REASONCODE);
                        ee.Data.Remove(EXDATA_WMQ_COMPLETIONCODE);
                        ee = ee.InnerException;
                    }

            }
            //add the message code and the reason (when there is one) to Exception Data
            if (e != null)
            {
                // The error code is the last nine characters of the key; for example,
                // INVALID_CHANNEL_TYPE_WCFCH0402 gives WCFCH0402.
                if (code != null)
                    e.Data.Add(EXDATA_WCF_ERRORCODE, code);
                if (reason != 0)
                    e.Data.Add(EXDATA_WMQ_REASONCODE, reason);
                if (compcode != 0)
                    e.Data.Add(EXDATA_WMQ_COMPLETIONCODE, compcode);
            }

        }
    }

    //***************************************************
    // Helper class for getting NLS Messages for XMS .NET
    // 
    //***************************************************

    /// <summary>
    /// Class for getting NLS Messages for XMS .NET
    /// </summary> 
    public class WcfNLSHelper
    {
        /// <summary>
        /// Resource Manager to handle the Message Bundle.
        /// </summary>
        private ResourceManager resMgr_;
        /// <summary>
        /// Scratch values set during FormatResString; each call overwrites them.
        /// </summary>
        private string unformattedMsg;
        private string explanationMsg;
        private string useractionMsg;
        /// <summary>
        /// Base name used by the parameterless constructor.
        /// </summary>
        private const string RES_FILE = "IBM.XMS.WCF.NLS.WCFCHMessages";

        /// <summary>
        /// Instantiate a ResourceManager for the given resource.
        /// </summary>
        /// <param name="resourceSource"></param>
        public WcfNLSHelper(Type resourceSource)
        {
            // The resources are located from the given type's assembly and namespace.
            resMgr_ = new ResourceManager(resourceSource);
        }

        /// <summary>
        /// Instantiate a new WCFNLSHelper by locating the messages properties file
        /// with the given base name. It passes the call onto the Resource manager.
        /// </summary>
        /// <param name="baseName"></param>
        public WcfNLSHelper(string baseName)
        {

            // The resource file is looked up in the executing assembly through WCFResourceHelper.
            resMgr_ = WCFResourceHelper.GetResourceManager(baseName);
        }

        /// <summary>
        /// When no base name is given the default constructor creates
        /// a WCFNLSHelper for the default WCFCHMessages
        /// Properties file.
        /// </summary>
        public WcfNLSHelper()
        {
            resMgr_ = WCFResourceHelper.GetResourceManager(RES_FILE);
        }

        public WcfNLSHelper(string baseName, ref Assembly messageAssembly)
        {
            // The assembly passed by reference is only read here.
            resMgr_ = WCFResourceHelper.GetResourceManager(baseName, messageAssembly);
        }

        /// <summary>
        /// Retreives a string from the ResourceManager for the specified key.
        /// </summary>
        /// <param name="name">the key for which the string is required.</param>
        /// <returns>string from the ResourceManager for the specified key.</returns>
        private string GetString(string name)
        {
            // With a null culture, ResourceManager uses the current UI culture.
            System.Globalization.CultureInfo culture = null;  // Not needed as all messages English

            try
            {
                string message = resMgr_.GetString(name, culture);
                if (message != null)
                    return message;
            }
            catch (Exception)
            {
                // ignore.
            }
            // A missing key or any lookup error returns the key itself, so the result is null only
            // when the key is null.
            return name;
        }


        /// <summary>
        /// From the given format string (contained in the NLS file) and object arguments, 
        /// produces a formatted result. The given format string is the English standard text.
        /// </summary>
        /// <param name="name">The format string (key) for which the text is required.</param>        
        /// <param name="args">An aray of objects to be inserted in the message properties.</param>
        /// <returns>the formatted text.</returns>

        public string FormatResString(string name, params object[] args)
        {
            string formattedResult = null;
            try
            {
                // Because GetString falls back to the key, this value is non-null for any non-null
                // name.
                unformattedMsg = GetString(name);
                if (unformattedMsg != null)
                {
                    StringBuilder messageResult = new StringBuilder();
                    if (args != null)
                    {

                        // If any argument is a Hashtable, String.Format is skipped. Instead, the
                        // raw message is appended once per Hashtable, followed by its keys and
                        // values run together with no separators; for example, one Hashtable {a:1}
                        // gives the raw text followed by a1.
                        bool containsHashTable = false;
                        //For HashTable inserts in WCFCH messages.
                        foreach (object obj in args)
                        {
                            if (obj is Hashtable)
                            {
                                containsHashTable = true;
                                messageResult.Append(unformattedMsg);
                                foreach (object objKey in ((Hashtable)obj).Keys)
                                {
                                    if (objKey != null)
                                    {
                                        messageResult.Append(objKey.ToString());
                                        messageResult.Append(((Hashtable)obj)[objKey].ToString());
                                    }

                                }
                            }
                        }
                        if (containsHashTable == false)
                        {
                            // A placeholder index at or beyond args.Length throws FormatException,
                            // which is handled by the retry below.
                            messageResult.Append(String.Format(unformattedMsg, args));
                        }
                    }
                    else
                    {
                        messageResult.Append(unformattedMsg);
                    }

                    // The explanation and user action are looked up under the key plus a suffix.
                    // Because GetString falls back to the key, a missing entry appends the
                    // suffixed key text itself.
                    explanationMsg = GetString(name + ".explanation");
                    useractionMsg = GetString(name + ".useraction");
                    if (explanationMsg != null)
                    {

                        string explanationTemp = explanationMsg.Trim();
                        // A value starting with CMSG is treated as another key and resolved one
                        // level further.
                        if (explanationTemp.StartsWith("CMSG"))
                        {
                            explanationMsg = GetString(explanationTemp);
                        }

                        messageResult.Append(" " + explanationMsg);
                    }
                    if (useractionMsg != null)
                    {
                        string useractionTemp = useractionMsg.Trim();
                        if (useractionTemp.StartsWith("CMSG"))
                        {
                            useractionMsg = GetString(useractionTemp);
                        }

                        messageResult.Append(" " + useractionMsg);
                    }


                    formattedResult = messageResult.ToString();
                }
            }
            catch (System.FormatException fe)
            {
                // Each retry adds one more <unknown> argument. For example, a message with
                // placeholders {0} to {2} and one argument retries twice and succeeds with three.
                // Once args reaches ten entries, or if args is null, the FormatException is
                // rethrown.
                if (args != null && args.Length < 10)
                {
                    //We think the failure was because there were not enough arguments.
                    //so to create we are adding the unknown argument to args.
                    ArrayList newArgs = new ArrayList(args);
                    newArgs.Add("<unknown>");
                    formattedResult = this.FormatResString(name, newArgs.ToArray());
                }
                else
                {
                    throw fe;
                }
            }
            return formattedResult;
        }
    }

    //
    // to locate resource managers for message properties files
    //
    public class WCFResourceHelper
    {
        /// <summary>
        /// Get the resource manager 
        /// </summary>
        /// <param name="baseName">resource bundle base name</param>
        /// <returns>resource manager</returns>
        public static ResourceManager GetResourceManager(string baseName)
        {
            // Looks in the executing assembly, which is the one that contains this class.
            return WCFResourceHelper.GetResourceManager(baseName, Assembly.GetExecutingAssembly());
        }

        public static ResourceManager GetResourceManager(string baseName, Assembly assembly)
        {
            // A new ResourceManager is created on each call; nothing is cached here.
            return new ResourceManager(baseName, assembly);
        }//end GetResourceManager
    }//end WCFResourceHelper
}
