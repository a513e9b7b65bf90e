/*
 * Filters messages for a consumer by a selector string. SetSelector first looks for a selector
 * that compares JMSCorrelationID or JMSMessageID with a quoted ID: value of 48 hex digits. When
 * one matches, it writes the bytes into the MQ message's ID field and sets match bits in the
 * get-message options. When the whole value decodes, it builds no tree, so the get itself does the
 * selection. Any other selector is parsed once into selectorTree. IsSelected then evaluates that
 * tree against each received message through the WmqSelectorMsg adapter.
 */
using System;
using IBM.WMQ;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Match;
using IBM.XMS.Client.WMQ.Messages;
using IBM.XMS.Client.WMQ.Common;

namespace IBM.XMS.Client.WMQ.MqV6Impl
{
    /// <summary>
    /// The "Selector" is used by programs that receive messages to choose which 
    /// messages they will receive. 
    /// </summary>
    internal sealed class WmqSelector
    {
        /// <summary>
        /// Shared trace component; each Entry, Exit and Debug call below is gated on its enabled
        /// flags, so trace strings are built only when that level is on.
        /// </summary>
        private static readonly TraceComponent tc =
          (TraceComponent)Tr.Register(typeof(WmqSelector),
                                       "WMQClient",
                                       "amqmxmsstd.NLS.CWSMQMessages");

        /// <summary>
        /// Property names recognised only at the very start of the trimmed selector as ID
        /// comparisons; the prefix test is case-sensitive.
        /// </summary>
        private static string JMSCORRELATIONID     = "JMSCorrelationID";
        private static string JMSMESSAGEID         = "JMSMessageID";
        /// <summary>
        /// Byte length of a message or correlation ID; the selector must spell it as twice this
        /// many hex digits, 48, followed by a closing quote.
        /// </summary>
        private static int    ID_LENGTH            = 24;

        private const int PERMITTED_TYPES          = 45;
        /// <summary>
        /// ISelector.Type value that marks a tree the parser could not accept; SetSelector rejects
        /// such a tree.
        /// </summary>
        private const int SELECTOR_INVALID         = 2;
        /// <summary>
        /// Bits OR-ed into MQGetMessageOptions.MatchOptions so the get matches on the message ID
        /// (1) or correlation ID (2) written into the descriptor.
        /// </summary>
        private const int MATCH_MSG_ID             = 1;
        private const int MATCH_CORREL_ID          = 2;

        private MatchParser matchParser;
        /// <summary>
        /// Parsed selector. While it is null, IsSelected selects every message and the Selector
        /// getter returns the raw text.
        /// </summary>
        private ISelector selectorTree;
        private IMatchSpace matchSpace;
        internal string selector;
        /// <summary>
        /// Copy of the selector text, taken when it was handled as an ID comparison; it is only
        /// written, here.
        /// </summary>
        private string specialSelector;
        private WmqMsg msg;
        /// <summary>
        /// Shared Matching singleton that supplies the parser, identifiers, match space and
        /// evaluation caches.
        /// </summary>
        private Matching matching = Matching.Instance;

        //******************************************************************************
        // Constructor
        //******************************************************************************

        /// <summary>
        /// Constructs a new WmqSelector.
        /// </summary>
        public WmqSelector()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ctor()");

            // Builds an identifier named XMS with the permitted type mask and creates the match
            // space from it, once per selector object.
            Identifier selectorProperties = matching.CreateIdentifier("XMS");
            selectorProperties.Type=PERMITTED_TYPES;
            matchSpace = matching.CreateMatchSpace(selectorProperties, true);
            if (tc.EntryEnabled)
                Tr.Exit(tc, "ctor()");
        }

        //******************************************************************************
        // Methods
        //******************************************************************************

        //------------------------------------------------------------------------------
        // Method: WmqSelector.Selector_getter
        //------------------------------------------------------------------------------
        /// <summary>
        /// Returns a string which represents the selector for messages that this message 
        /// consumer is interested in.
        /// </summary>
        /// <returns> selector
        /// Message selector
        /// </returns>
        //------------------------------------------------------------------------------
        public string Selector
        {
            get
            {
                // Once a tree exists, the getter returns the parser's rendering of it rather than
                // the text that was set; with no tree it falls back to the raw text.
                if (selectorTree == null)
                {
                    return selector;
                }
                else
                {
                    return selectorTree.ToString();
                }
            }

            // Stores only the raw text, without parsing or clearing selectorTree, so a new
            // selector takes effect only through SetSelector.
            set
            {
                selector = value;
            }
        }

        //------------------------------------------------------------------------------
        // Property: WmqSelector.SelectorMsg getter/setter
        //------------------------------------------------------------------------------
        /// <summary>
        /// Any messages that are constructed from an MQ message or an MQ message header
        /// will use this property to create an IMatchSpaceKey.
        /// </summary>
        //------------------------------------------------------------------------------
        internal WmqMsg SelectorMsg
        {
            get
            {
                return msg;
            }
            set
            {
                msg = value;
            }
        }


        /// <summary>
        /// Applies sel and returns true when it was taken as an ID comparison, false otherwise. A
        /// null sel returns false and leaves all state as it was. For ID comparisons, message and
        /// gmo are changed in place, and any failure leaves as InvalidSelectorException.
        /// </summary>
        internal bool SetSelector(string sel, WmqMsg message, MQGetMessageOptions gmo)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetSelector()");

            bool specialCase = false;
            if (sel == null)
            {
                return specialCase;
            }

            Selector = sel;
            try
            {
                // ID detection is skipped when there is no message to write the ID into, or when
                // the selector is empty; both go straight to normal parsing.
                if (message != null && sel.Length > 0)
                {
                    string sTrimmed  = sel.Trim();
                    // Any exception in this block is swallowed, such as indexing the first
                    // character when nothing follows the property name. A malformed ID clause then
                    // leaves specialCase false and goes on to ordinary parsing.
                    try
                    {
                        byte[] aMsgID  = null;
                        byte[] aCorrID = null;
                        byte[] byteId  = null;
                        int idLength = 0;
                        bool hasId = false;
                        // For a correlation ID, the buffer is kept in aMsgID, which is later
                        // written to CorrelationId, and the get is told to match on the
                        // correlation ID.
                        if (sTrimmed.StartsWith(JMSCORRELATIONID))
                        {
                            sTrimmed = sTrimmed.Substring(JMSCORRELATIONID.Length).Trim();
                            idLength = ID_LENGTH;
                            hasId = true;
                            byteId  = new byte[idLength];
                            aMsgID  = byteId;
                            if (gmo != null)
                            {
                                gmo.MatchOptions |= MATCH_CORREL_ID;
                            }
                        }
                        // Tested on the remainder, so this matches when the selector begins with
                        // JMSMessageID, or when it continues with it after a JMSCorrelationID
                        // prefix. The buffer goes to aCorrID and later to MessageId.
                        if (sTrimmed.StartsWith(JMSMESSAGEID))
                        {
                            sTrimmed = sTrimmed.Substring(JMSMESSAGEID.Length).Trim();
                            idLength = ID_LENGTH;
                            hasId = true;
                            byteId  = new byte[idLength];
                            aCorrID = byteId;
                            if (gmo != null)
                            {
                                gmo.MatchOptions |= MATCH_MSG_ID;
                            }
                        }
                        // What follows must be '=', then a quote, ID:, exactly 48 hex digits and a
                        // closing quote. Anything else leaves specialCase false.
                        if (hasId && sTrimmed.ToCharArray()[0] == '=')
                        {
                            sTrimmed = sTrimmed.Substring(1).Trim();
                            if (sTrimmed.StartsWith("'ID:"))
                            {
                                bool isValidId = false;
                                // Substring(4) drops the opening quote and ID:, and lowercasing
                                // lets the decoder below accept both A-F and a-f.
                                sTrimmed = sTrimmed.Substring(4).ToLower();
                                // The length must be 49: 48 hex digits for 24 bytes plus the
                                // closing quote at index 48. Any text after the quote fails this
                                // test.
                                if (sTrimmed.Length == (idLength * 2)+1 && sTrimmed.ToCharArray()[idLength * 2] == '\'')
                                {
                                    isValidId = true;
                                    for (int i = 0; i < ID_LENGTH; i++)
                                    {
                                        // Each pair of characters becomes one byte: the high digit
                                        // times 16 plus the low digit. For example, 0a gives
                                        // 0*16+10 = 10 and ff gives 15*16+15 = 255. A bad
                                        // character clears isValidId, but the loop still runs to
                                        // the end.
                                        int hiDigit = 0;
                                        char hexChar = sTrimmed.ToCharArray()[i * 2];
                                        if (hexChar >= '0' && hexChar <= '9')
                                            hiDigit += hexChar - '0';
                                        else if (hexChar >= 'a' && hexChar <= 'f')
                                            hiDigit += hexChar - 'a' + 10;
                                        else
                                            isValidId = false;
                                        hiDigit *= 16;

                                        char lowHexChar = sTrimmed.ToCharArray()[i * 2 + 1];
                                        if (lowHexChar >= '0' && lowHexChar <= '9')
                                            hiDigit += lowHexChar - '0';
                                        else if (lowHexChar >= 'a' && lowHexChar <= 'f')
                                            hiDigit += lowHexChar - 'a' + 10;
                                        else
                                            isValidId = false;
                                        byteId[i] = (byte) hiDigit;
                                    }
                                }
                                if (isValidId)
                                    specialCase = true;
                            }
                        }
                        // The buffer is written to the message whenever a prefix matched, whether
                        // or not the hex decoded; if both prefixes matched, only MessageId is set.
                        if (aCorrID != null)
                        {
                            message.mqMessage.MessageId = aCorrID;
                        }
                        else if (aMsgID != null)
                        {
                            message.mqMessage.CorrelationId = aMsgID;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // In the special case nothing is parsed, and selectorTree is neither built nor
                // replaced here.
                if (specialCase)
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "SetSelector() : Selector is a special case.");

                    // We don't generate a selector for remote queries where 
                    // selection is based on the message ID or CorrelID.
                    specialSelector = selector;
                }
                else
                {
                    // Prime the match parser with the selector string.
                    matchParser = matching.PrimeMatchParser(null, sel, true);
                    // Reading Selector from the primed parser is where parse errors surface; they
                    // are rethrown as InvalidSelectorException with the cause attached.
                    try
                    {
                        selectorTree = matchParser.Selector;
                    }
                    catch (Exception e)
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "SetSelector() : Selector is invalid. Throw caught exception.");
                            Tr.Exception(tc, e);
                        }

                        throw XMSErrUtils.NewException(typeof(InvalidSelectorException),
                                                       "INVALID_SELECTOR_CWSMQ0102",
                                                       null, // insertions
                                                       e,         // Throwable
                                                       this);   // source                       
                    }

                    // A parse that returns without throwing can still yield a tree flagged
                    // invalid, and that tree is rejected too.
                    if (selectorTree.Type == SELECTOR_INVALID)
                    {
                        Tr.Debug(tc, "SetSelector() : Selector is invalid. Throw an exception.");

                        Exception ie =
                          XMSErrUtils.NewException(typeof(InvalidSelectorException),
                                                  "INVALID_SELECTOR_CWSMQ0102",
                                                  null,  //insertions
                                                  null,  //throwable
                                                  this); // source

                        Tr.Exception(tc, ie);
                        throw ie;
                    }
                }
                return specialCase;
            }
            catch (Exception e)
            {
                // This catch also takes the InvalidSelectorExceptions thrown above and wraps each
                // in a new one, so what leaves the method is an InvalidSelectorException carrying
                // the original as its cause.
                Tr.Debug(tc, "SetSelector() : Problem setting the Selector. Throw caught exception.");

                Exception ie =
                  XMSErrUtils.NewException(typeof(InvalidSelectorException),
                                          "INVALID_SELECTOR_CWSMQ0102",
                                          null,  //insertions
                                          e,     //throwable
                                          this); // source

                Tr.Exception(tc, e);
                throw ie;
            }
            finally
            {
                // The exit trace runs for the return and for every throw inside the try; the early
                // return for a null selector does not reach it.
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "SetSelector()");
            }
        }

        //------------------------------------------------------------------------------
        // Method: WmqSelector.IsSelected
        //------------------------------------------------------------------------------
        /// <summary>
        /// Evaluate whether a given message matches our selectors.
        /// </summary>
        /// <param name="msgJMS"> msgJMS
        /// Message to evaluate
        /// </param>
        /// <returns> True if the selector matches this message, false otherwise.
        /// </returns>
        //------------------------------------------------------------------------------
        internal bool IsSelected(WmqMessage msgJMS)
        {
            // Evaluates the stored tree against msgJMS and returns the boolean result.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "IsSelected()");
            object result;
            bool isSelected = false;
            // With no tree, for a special case or when no selector was set, every message counts
            // as selected.
            if (selectorTree == null)
            {
                /* If there is no selectorTree, then there is no selection to do */
                result = true;
                isSelected = true;
            }
            else
            {
                try
                {
                    // Each call wraps the message in a WmqSelectorMsg adapter that supplies
                    // identifier values, and uses a fresh evaluation cache, so nothing cached
                    // carries over between messages.
                    result = Matching.Evaluator.Eval(selectorTree,
                                                     new WmqSelectorMsg(msgJMS),
                                                     matching.CreateEvalCache(),
                                                     false);

                    // A BooleanValue wrapper or a plain bool gives the answer directly; a null
                    // result counts as not selected.
                    if (result is BooleanValue)
                    {
                        isSelected = ((BooleanValue)result).AsBooleanValue();
                    }
                    else if (result == null)
                    {
                        isSelected = false;
                    }
                    else if (result is bool)
                    {
                        isSelected = (bool)result;
                    }
                    else
                    {
                        // Any other result type is an error. This throw is caught just below and
                        // wrapped again, so the caller receives IllegalStateException.
                        throw XMSErrUtils.NewException(typeof(XMSException),
                                                       "INVALID_SELECTOR_CWSMQ0240",
                                                       new Object[] { // insertions
                                                       Selector
                                                       },
                                                       null,     //source exception
                                                       this,     //source object
                                                       tc,       //trace component
                                                       null);    //FFST probeID      
                    }
                }
                catch (Exception e)
                {
                    Tr.Debug(tc, "IsSelected() : Evaluation using a matchspace evaluator threw an exception. Throw caught exception.");

                    // Every evaluation failure, including the type error above, reaches the caller
                    // as IllegalStateException with the original exception as its cause.
                    Exception ie =
                      XMSErrUtils.NewException(typeof(IllegalStateException),
                                               "INBOUND_MSG_ERROR_CWSMQ0117",
                                               new Object[] { "WmqSelector.IsSelected" }, // insertions
                                               e,       //throwable
                                               this);   // source

                    Tr.Exception(tc, e);

                    throw ie;
                }
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "IsSelected()");
            return isSelected;
        }
    }
}
