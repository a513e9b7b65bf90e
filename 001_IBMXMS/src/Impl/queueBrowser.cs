using System;
using System.Collections;

namespace IBM.XMS.Impl
{
    /// <summary>
    /// Implementation class for IQueueBrowser.
    /// <p>Provides a browser for a destination.</p>
    /// <p>Exceptions thrown at construction:
    /// <ul>
    /// <li>XMSException</li>
    /// <li>SecurityException</li>
    /// <li>InvalidDestinationException</li>
    /// <li>InvalidSelectorException</li>
    /// </ul></p>
    /// </summary>
    class QueueBrowser : PropertyContext, IQueueBrowser
    {

        /// <summary>
        /// Private trace class
        /// </summary>
        private static readonly Util.TraceComponent tc = Util.Tr.Register(typeof(QueueBrowser),
                                                                          "XmsExternal",
                                                                          "amqmxmsstd.NLS.CWSIAXMSMessages");

        // Instance variables

        private Hashtable properties_ = new Hashtable();

        // Reference to the parent session
        private Session session_;

        // Reference to the queue destination
        private Impl.Destination destination_;

        // Selector string
        private string selector_;

        /// <summary>Saved copy of JMS destination name for JMS exception
        /// messages</summary>
        private string jsDestName_;

        // Reference to the core connection
        private IBM.XMS.Core.ISICoreConnection coreConn_;

        /// <summary>
        /// State of browser: STARTED, DISCONNECTED, CLOSED
        /// </summary>
        private enum State
        {
            /// <summary>
            /// Started
            /// </summary>
            Started,
            /// <summary>
            /// Disconnected
            /// </summary>
            Disconnected,
            /// <summary>
            /// Closed
            /// </summary>
            Closed
        } // End enum

        /// <summary>
        /// Never set in the constructor, so it starts at Started, the enum's first value; only
        /// Dispose(true) moves it, to Closed. Disconnected is used only by EnumImpl's own state.
        /// </summary>
        private State state_;

        // First enumerator

        /// <summary>
        /// Have we created the first enumerator yet?
        /// </summary>
        private bool createdFirst_ = false;

        /// <summary>
        /// First enumerator if created
        /// </summary>
        private IEnumerator firstEnum_;

        /// <summary>
        /// List of enumerators created so far, for makeing close()
        /// close those enumerators.
        /// </summary>
        private ArrayList enums_; // set in constructor

        /// <summary>
        /// Selection criteria
        /// </summary>
        private IBM.XMS.Core.SelectionCriteriaFactory selectionCriteriaFactory_;

        /// <summary>
        /// Constructor.
        /// Sets up state then creates first enumerator.
        ///
        /// Note thast publoc methods do not need to be synchronized as the
        /// app should not use this object concurrently.
        /// </summary>
        /// <param name="newSession">session</param>
        /// <param name="newDest">destination object</param>
        /// <param name="newSelector">Selector string</param>
        internal QueueBrowser(Session newSession,
                              Destination newDest,
                              string newSelector)
        {
            // Entry is traced before the try so the finally's Exit pairs with it even when a
            // parameter check throws.
            if (tc.EntryEnabled)
            {
                Util.Tr.Entry(tc, "ctor()");
            }

            try
            {
                // Parm checks

                if (newSession == null)
                {
                    if (tc.DebugEnabled)
                    {
                        Util.Tr.Debug(tc, "ctor(): newSession == null.");
                    }
                    // Thrown before any field is set, so a rejected call leaves nothing half-built
                    // and no enumerator registered.
                    throw new ArgumentNullException("newSession");
                }
                if (newDest == null)
                {
                    if (tc.DebugEnabled)
                    {
                        Util.Tr.Debug(tc, "ctor(): newDest == null.");
                    }
                    throw new ArgumentNullException("newDest");
                }

                // Save session instance
                session_ = newSession;

                // Save dest
                destination_ = newDest;

                // Save selector
                selector_ = newSelector;

                // Copied now so InvalidDestinationException messages raised later in
                // InstantiateBrowser can name the destination.
                jsDestName_ = destination_.DestName;

                // Create list for enumerators
                enums_ = new ArrayList();

                // Get core conn
                coreConn_ = newSession.CoreConnection;

                // NewException's result is not thrown here, so when the factory lookup fails the
                // constructor carries on with selectionCriteriaFactory_ unset and the first
                // InstantiateBrowser call fails instead.
                try
                {
                    // Get the selection criteria factory instance
                    selectionCriteriaFactory_ = Core.SelectionCriteriaFactory.Instance;
                }
                catch (Core.SIException e)
                {
                    Util.XMSErrUtils.NewException(typeof(XMSException),
                                                  "EXCEPTION_RECEIVED_CWSIA0085",
                                                  null,
                                                  e,
                                                  this,
                                                  tc,
                                                  "XMS_IMPL_69");

                }

                // Get core conn
                coreConn_ = session_.CoreConnection;

                // Building the first enumerator here makes a bad selector, missing destination or
                // missing authority surface from the constructor rather than from the first
                // GetEnumerator call.
                try
                {

                    // Create the first enumerator and test existence
                    firstEnum_ = InstantiateBrowser();
                    // Set only after InstantiateBrowser returns, so if it throws the flag stays
                    // false and no half-made browser is ever handed back.
                    createdFirst_ = true;
                }
                catch (XMSException jmsE)
                {
                    if (tc.DebugEnabled)
                    {
                        Util.Tr.Debug(tc,
                                      "ctor(): Caught JMSException: " + jmsE);
                    }
                    // Rethrown unchanged so the caller sees the InvalidSelectorException,
                    // SecurityException or InvalidDestinationException subtype built in
                    // InstantiateBrowser.
                    throw;
                } // End catch for JMSExceptions
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Util.Tr.Exit(tc, "ctor()");
                }
            }
        } // End ctor

        /// <summary>
        /// Get object property from 'Hashtable'.</summary>
        /// <param name="name">name of object</param>
        /// <returns>object property</returns>
        public override object GetObjectProperty(string name)
        {
            return properties_[name];
        }

        /// <summary>
        /// Set object property to 'Hashtable'.</summary>
        /// <param name="name">name of object</param>
        /// <param name="value">value of object</param>
        public override void SetObjectProperty(string name, object value)
        {
            properties_[name] = value;
        }

        /// <summary>
        /// Overriden Equals method
        /// NOTE: sees NO difference between null selector string and emptry
        /// string selector string!
        /// </summary>
        ///<param name="obj">Other QueueBrowser object</param>
        ///<returns>true if equal</returns>
        public override bool Equals(object obj)
        {
            if (tc.EntryEnabled)
            {
                Util.Tr.Entry(tc, "Equals()");
            }

            try
            {
                // Reference equality short-circuits before the destination and selector
                // comparison.
                if (this == obj)
                {
                    return true;
                }
                QueueBrowser temp = obj as QueueBrowser;
                if (temp == null)
                {
                    return false;
                }

                // Compare destination
                if (!destination_.Equals(temp.destination_))
                {
                    return false;
                }

                // Compare selector
                bool rc = false;
                // Two null selectors are equal; a null and a non-null selector are not, because
                // the else branch needs selector_ to be non-null.
                if (selector_ == null && temp.selector_ == null)
                {
                    rc = true;
                }
                else if (selector_ != null && selector_.Equals(temp.selector_))
                {
                    rc = true;
                }

                if (tc.DebugEnabled)
                {
                    Util.Tr.Debug(tc, "Equals(): Returning: " + rc);
                }
                return rc;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Util.Tr.Exit(tc, "Equals()");
                }
            }

        } // End of Equals

        /// <summary>
        /// Overriden GetHashCode method
        /// </summary>
        ///<returns>Hash code for this object.</returns>
        public override int GetHashCode()
        {
            // Sums the destination hash with 11 times the selector hash; a null part adds 0.
            // Browsers that Equals calls equal have the same destination and selector, so they
            // hash alike.
            int rc = 0;
            if (destination_ != null)
            {
                rc += destination_.GetHashCode();
            }
            if (this.selector_ != null)
            {
                rc += 11 * selector_.GetHashCode();
            }
            return rc;

        } // End of GetHashCode

        /// <summary>
        /// Normal workings of dotnet dispose pattern.
        /// </summary>
        /// <param name="disposing">if true, deterministic
        /// call from close() method.  If false, non determinictic
        /// call from garbage collector</param>
        protected virtual void Dispose(bool disposing)
        {
            if (tc.EntryEnabled)
            {
                Util.Tr.Entry(tc, "Dispose(bool)");
            }
            if (tc.DebugEnabled)
            {
                Util.Tr.Debug(tc, "Dispose(bool): Param = " +
                              disposing.ToString());
            }

            // Only a deterministic call closes enumerators and detaches from the session; a false
            // argument touches no managed objects.
            if (disposing)
            {
                // Close and remove each currently existing enumerator
                lock (enums_)
                {
                    // Close all enumerators
                    foreach (EnumImpl e in enums_.ToArray(typeof(EnumImpl)))
                    {
                        // Iterates over a snapshot from ToArray rather than over enums_ itself, so
                        // the list can change without breaking the loop.
                        e.Close();
                    } // End close all enumerators

                    // Remove self from session array
                    session_.RemoveBrowser(this);

                    // Now that all is done set state to closed so that if any
                    // threads are still in a method, that method will know this
                    // object has been closed.
                    state_ = State.Closed;
                } // End sync for closing enumerators
            }

            // Closing again re-closes every enumerator and calls RemoveBrowser once more; nothing
            // here stops a second Dispose.
            if (tc.EntryEnabled)
            {
                Util.Tr.Exit(tc, "Dispose(bool)");
            }
        } // End Dispose(bool) method


        /// <summary>
        /// Method to create a core browser (IBrowserSession) and wrap it
        /// in an enumerator object, which is returned.
        /// </summary>
        ///<returns>IEnumerator</returns>
        private IEnumerator InstantiateBrowser()
        {
            // Every call opens a new core browse session with the same selector and destination,
            // so each enumerator browses from the start of the queue independently.
            if (tc.EntryEnabled)
            {
                Util.Tr.Entry(tc, "InstantiateBrowser()");
            }

            try
            {
                IEnumerator rc = null;
                try
                {
                    // Build selector Structure
                    Core.ISelectionCriteria selectionCriteria = null;
                    try
                    {
                        // A null selector_ is passed through as-is; the JMS selector domain
                        // decides how the factory reads it.
                        selectionCriteria =
                          selectionCriteriaFactory_.CreateSelectionCriteria(null,
                                                                            selector_,
                                                                            Core.SelectorDomain.JMS);
                    }
                    catch (Core.SIErrorException sie)
                    {
                        // The built exception is thrown, so a selector-build failure stops before
                        // any browse session is made.
                        throw Util.XMSErrUtils.NewException(typeof(XMSException),
                                                      "EXCEPTION_RECEIVED_CWSIA0144",
                                                      null,
                                                      sie,
                                                      this,
                                                      tc,
                                                      "XMS_IMPL_70");
                    }

                    // Create core browser instance
                    Core.IBrowserSession coreBrowswerSession =
                      coreConn_.CreateBrowserSession(destination_.ConsumerSIDestinationAddress,
                                                     Core.CoreDestinationType.Queue,
                                                     selectionCriteria,
                                                     null);

                    if (tc.DebugEnabled)
                    {
                        Util.Tr.Debug(tc,
                                      "InstantiateBrowser(): Core IBrowserSession create: " +
                                      coreBrowswerSession);
                    }

                    // A null core session is treated as a failure so that GetEnumerator never
                    // hands out an enumerator with nothing behind it.
                    if (coreBrowswerSession != null)
                    {

                        // Create an instance of 'EnumImpl'
                        rc = new EnumImpl(coreBrowswerSession);

                        // Save instance for close in close() method
                        enums_.Add(rc);

                    }
                    else
                    {
                        // Thrown inside the outer try, so it also reaches the final catch
                        // (Exception) below.
                        throw Util.XMSErrUtils.NewException(typeof(XMSException),
                                                            "FAILED_TO_CREATE_BSESSION_CWSIA0143",
                                                            null,
                                                            null,
                                                            this);
                    }
                }
                catch (Core.SISelectorSyntaxException sse)
                {
                    // Catch order matters: each specific core exception must sit before the
                    // SIException catch, or it would be reported as a generic XMSException.
                    throw Util.XMSErrUtils.NewException(typeof(InvalidSelectorException),
                                                        "INVALID_SELECTOR_CWSIA0147",
                                                        null,
                                                        sse,
                                                        this,
                                                        tc,
                                                        null);
                }
                catch (Core.SINotAuthorizedException naE)
                {
                    // Traces an extra exit on this path; the finally below traces Exit again.
                    if (tc.EntryEnabled)
                    {
                        Util.Tr.Exit(tc, "instantiateBrowser");
                    }
                    throw Util.XMSErrUtils.NewException(typeof(SecurityException),
                                                        "BROWSER_AUTH_ERROR_CWSIA0149",
                                                        null,
                                                        naE,
                                                        this);
                }
                catch (Core.SINotPossibleInCurrentConfigurationException infE)
                {
                    throw Util.XMSErrUtils.NewException(
                      typeof(InvalidDestinationException),
                      "BROWSE_FAILED_CWSIA0145",
                      new object[] { jsDestName_ },
                      infE,
                      this,
                      tc,
                      null);
                }
                catch (Core.SITemporaryDestinationNotFoundException infE)
                {
                    string msgKey = "BROWSE_FAILED_CWSIA0145";
                    throw Util.XMSErrUtils.NewException(
                      typeof(InvalidDestinationException),
                      msgKey,
                      new object[] { jsDestName_ },
                      infE,
                      this,
                      tc,
                      null);
                }
                catch (Core.SIException coreException)
                {
                    throw Util.XMSErrUtils.NewException(
                      typeof(XMSException),
                      "EXCEPTION_RECEIVED_CWSIA0144",
                      new object[] { coreException, "CreateBrowserSession" },
                      coreException,
                      this,
                      tc,
                      "XMS_IMPL_71");
                }
                catch (Exception e)
                {
                    // Anything not caught above, including the XMSException thrown for a null core
                    // session, is wrapped again as XMSException.
                    throw Util.XMSErrUtils.NewException(
                      typeof(XMSException),
                      "EXCEPTION_RECEIVED_CWSIA0144",
                      new object[] { e, "CreateBrowserSession" },
                      e,
                      this,
                      tc,
                      "XMS_IMPL_72");
                }
                if (tc.DebugEnabled)
                {
                    Util.Tr.Debug(tc, "InstantiateBrowser(): Returning: " + rc);
                }
                return rc;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Util.Tr.Exit(tc, "InstantiateBrowser()");
                }
            }
        } // End of InstantiateBrowser

        /// <summary>
        /// The IQueueBrowser GetEnumerator method.
        /// </summary>
        ///<returns>IEnumerator</returns>
        public IEnumerator GetEnumerator()
        {
            // Unlike Dispose, this throws on a closed browser; checking state_ under the lock on
            // enums_ keeps that check in step with Dispose.
            if (tc.EntryEnabled)
            {
                Util.Tr.Entry(tc, "GetEnumerator()");
            }

            try
            {
                IEnumerator rc = null;
                lock (enums_)
                {
                    // Check if closed
                    if (state_ == State.Closed)
                    {
                        throw Util.XMSErrUtils.NewException(
                          typeof(XMSException),
                          "BROWSER_CLOSED_CWSIA0142",
                          null,
                          null,
                          this,
                          tc,
                          null);
                    }

                    // The enumerator built by the constructor is handed out once, on the first
                    // call, and each later call builds a new one.
                    if (createdFirst_)
                    {

                        // May have created first enumerator in ctor().
                        if (firstEnum_ != null)
                        {
                            if (tc.DebugEnabled)
                            {
                                Util.Tr.Debug(tc,
                                              "GetEnumerator(): Using enumerator created in ctor.");
                            }
                            // Cleared after handing it out so the same enumerator object is never
                            // returned twice.
                            rc = firstEnum_;
                            firstEnum_ = null;
                        }
                        else
                        {
                            if (tc.DebugEnabled)
                            {
                                Util.Tr.Debug(tc,
                                              "GetEnumerator(): Creating new enumerator.");
                            }
                            rc = InstantiateBrowser();
                        }
                    }
                    else
                    {
                        // Reached only if createdFirst_ is false. On this path the new enumerator
                        // is stored in firstEnum_ while rc stays null, so this call returns null.
                        if (tc.DebugEnabled)
                        {
                            Util.Tr.Debug(tc,
                                          "GetEnumerator(): Creating first enumerator (to check existance.");
                        }
                        firstEnum_ = InstantiateBrowser();
                        createdFirst_ = true;
                    }

                } // End sync block
                if (tc.DebugEnabled)
                {
                    Util.Tr.Debug(tc, "GetEnumerator(): Returning: " + rc);
                }
                return rc;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Util.Tr.Exit(tc, "GetEnumerator()");
                }
            }

        } // End of GetEnumerator

        /// <summary>
        /// The IQueueBrowser MessageSelector property
        /// </summary>
        public string MessageSelector
        { // Record 1.0
            // Returns exactly the selector given at construction, including null.
            get
            {
                if (tc.EntryEnabled)
                {
                    Util.Tr.Entry(tc, "MessageSelector.get()");
                }
                if (tc.DebugEnabled)
                {
                    Util.Tr.Debug(tc, "MessageSelector.get(): Returning: " + selector_);
                }
                if (tc.EntryEnabled)
                {
                    Util.Tr.Exit(tc, "MessageSelector.get()");
                }
                return selector_;
            }
        }  // End of MessageSelector

        /// <summary>
        /// The IQueueBrowser Queue property
        /// </summary>
        public IDestination Queue
        { // Record 1.1
            get
            {
                if (tc.EntryEnabled)
                {
                    Util.Tr.Entry(tc, "Queue.get()");
                }
                // The cast throws InvalidCastException if the destination is not an IQueue.
                IQueue returnDest = (IQueue)destination_;
                if (tc.DebugEnabled)
                {
                    Util.Tr.Debug(tc, "Queue.get(): Returning: " + returnDest);
                }
                if (tc.EntryEnabled)
                {
                    Util.Tr.Exit(tc, "Queue.get()");
                }
                return returnDest;
            }
        }// End of Queue

        /// <summary>
        /// The IQueueBrowser Close method.
        /// </summary>
        public void Close()
        { // Record 1.2
            // Close and Dispose do the same thing; both end in Dispose(true).
            if (tc.EntryEnabled)
            {
                Util.Tr.Entry(tc, "Close()");
            }

            // Close/dispose
            Dispose();

            if (tc.EntryEnabled)
            {
                Util.Tr.Exit(tc, "Close()");
            }

        }// End of Close

        /// <summary>
        /// Dispose method for this and (indirectly)
        /// for IMessageEnumerator items.
        /// </summary>
        public void Dispose()
        {
            // Always a deterministic dispose; there is no finalizer here that would pass false.
            Dispose(true);
        } // End of Dispose



        /// <summary>
        /// Non public class to wrap an enumerator on the browse.
        /// Uses the core browser session's Next method to get a message.
        /// Handles closed and disconnected situations.
        /// Cannot be closed via the IEnumerator interface, must be closed
        /// via the QueueBrowser.Close method to ensure that the link from the
        /// queue to this enumerator is tidied up.  Hence full Dispose method
        /// not implemented in this class.
        /// </summary>
        private class EnumImpl : IEnumerator
        {

            // Instance variables
            //   -- all access are synchronized on bs_

            /// <summary>Link to core browser class</summary>
            private IBM.XMS.Core.IBrowserSession bs_;

            /// <summary>Enumerator state: STARTED, DISCONNECTED, CLOSED
            /// </summary>
            private State state_;

            /// <summary>Next message in the browse sequence</summary>
            /// <remarks>
            /// Non null only in STARTED state.
            /// Used to detect exhaused enumerator.
            /// </remarks>
            private Core.ISIBusMessage nextMsg_ = null;

            /// <summary>
            /// EnumImpl constructor
            /// </summary>
            ///<param name="browserSession">Core browser instance</param>
            public EnumImpl(IBM.XMS.Core.IBrowserSession browserSession)
            {
                // Starts in Started, the enum's first value, with no message fetched yet.
                if (tc.EntryEnabled)
                {
                    Util.Tr.Entry(tc, "ctor()");
                }

                //Save parms
                bs_ = browserSession;

                if (tc.EntryEnabled)
                {
                    Util.Tr.Exit(tc, "ctor()");
                }
            } // End EnumImpl ctor

            /// <summary>
            /// The IEnumerator Reset method
            /// </summary>
            public void Reset()
            {
                if (tc.EntryEnabled)
                {
                    Util.Tr.Entry(tc, "Reset()");
                }
                try
                {
                    lock (bs_)
                    {
                        // A Disconnected enumerator, which means it ran out or Next failed, cannot
                        // be Reset here; only a live one can restart its browse.
                        if (state_ != State.Closed && state_ != State.Disconnected)
                        {
                            // Call core browser reset
                            bs_.Reset();

                            // Discard next msg from browse sequnce
                            nextMsg_ = null;
                        }
                        else
                        {
                            throw Util.XMSErrUtils.NewException
                              (typeof(InvalidOperationException),
                              "BROWSER_CLOSED_CWSIA0142",
                              null,
                              null,
                              this,
                              tc,
                              null);
                        }
                    }// End sync
                }
                finally
                {
                    if (tc.EntryEnabled)
                    {
                        Util.Tr.Exit(tc, "Reset()");
                    }
                }
            } // End of Reset

            /// <summary>
            /// The IEnumerator Current property
            /// </summary>
            public object Current
            {
                get
                {
                    if (tc.EntryEnabled)
                    {
                        Util.Tr.Entry(tc, "Current.get()");
                    }

                    try
                    {
                        IMessage rc = null;

                        lock (bs_)
                        {
                            // Closed is checked before nextMsg_, so a closed enumerator reports
                            // that it is closed rather than that it has no current message.
                            if (state_ == State.Closed)
                            {
                                throw Util.XMSErrUtils.NewException(
                                  typeof(InvalidOperationException),
                                 "BROWSER_CLOSED_CWSIA0142",
                                 null,
                                 null,
                                 this,
                                 tc,
                                 null);
                            }

                            // Current is valid only once after a MoveNext that returned true; it
                            // clears nextMsg_, so a second read or a read before MoveNext throws.
                            if (nextMsg_ == null)
                            {
                                if (tc.DebugEnabled)
                                {
                                    Util.Tr.Debug(tc,
                                                  "Current.get(): Invalid enumerator state.");
                                }
                                throw new InvalidOperationException();
                            }

                            // convert the next next message and return it
                            try
                            {
                                // The conversion runs under the lock, so it cannot overlap a
                                // MoveNext on the same core session.
                                rc = Impl.XMSUtils.InboundMessagePath(nextMsg_, null);
                            }
                            catch (XMSException jmsE)
                            {
                                if (tc.DebugEnabled)
                                {
                                    Util.Tr.Debug(tc,
                                                  "Current.get(): Message conversion failed: " +
                                                  jmsE);
                                }
                                // On a failed conversion the message is dropped, so the next
                                // MoveNext moves past it instead of retrying it.
                                nextMsg_ = null; //JMS 1.1 spec, pg 179
                                throw;
                            }
                        } // End sync

                        // Make sure next iteration calls 'next' method
                        nextMsg_ = null;

                        return rc;
                    }
                    finally
                    {
                        if (tc.EntryEnabled)
                        {
                            Util.Tr.Exit(tc, "Current.get()");
                        }
                    }
                }
            } // End of Current property

            /// <summary>
            /// The IEnumerator MoveNext method
            /// </summary>
            ///<returns>true message available otherwise false.</returns>
            public bool MoveNext()
            {
                if (tc.EntryEnabled)
                {
                    Util.Tr.Entry(tc, "MoveNext()");
                }

                bool rc = false;
                lock (bs_)
                {
                    if (tc.DebugEnabled)
                    {
                        Util.Tr.Debug(tc, "MoveNext(): state_ = " + state_);
                    }
                    // A closed or disconnected enumerator returns false without touching the core
                    // session.
                    if (state_ != State.Closed && state_ != State.Disconnected)
                    {
                        // Cleared first so a Next() that throws leaves nextMsg_ null, and the
                        // check below then treats it as end of browse.
                        nextMsg_ = null; // To force setting of nextMsg_ = non null (otherwise
                        // next may be called later on).
                        try
                        {
                            // Note JMS 1.1 spec pg 179 says that the nextMsg
                            // will not be set on exception
                            nextMsg_ = bs_.Next();

                            if (tc.DebugEnabled)
                            {
                                Util.Tr.Debug(tc,
                                              "MoveNext(): Received message: " + nextMsg_);
                            }
                        }
                        catch (Core.SIException cSie_)
                        {
                            // Core errors are logged and swallowed; the caller only sees MoveNext
                            // return false.
                            if (tc.DebugEnabled)
                            {
                                Util.Tr.Debug(tc,
                                              "MoveNext(): Caught exception from bs.Next(): " +
                                              cSie_);
                            }
                        }
                        if (nextMsg_ == null)
                        {
                            if (tc.DebugEnabled)
                            {
                                Util.Tr.Debug(tc,
                                              "MoveNext(): No more messages available.");
                            }
                            // Once exhausted or failed, the enumerator stays Disconnected and
                            // every later MoveNext returns false without calling Next again.
                            state_ = State.Disconnected;
                            rc = false;
                        }
                        else
                        {
                            rc = true;
                        }
                    }
                }
                if (tc.DebugEnabled)
                {
                    Util.Tr.Debug(tc, "MoveNext(): Returning: " + rc);
                }

                if (tc.EntryEnabled)
                {
                    Util.Tr.Exit(tc, "MoveNext()");
                }

                return rc;

            } // End of MoveNext

            /// <summary>
            /// The IEnumerator Close method
            /// </summary>
            public void Close()
            {
                if (tc.EntryEnabled)
                {
                    Util.Tr.Entry(tc, "Close()");
                }

                lock (bs_)
                {
                    try
                    {
                        // A failure to close the core session is only logged, so the state still
                        // moves to Closed.
                        bs_.Close();
                    }
                    catch (Core.SIException cSie_)
                    {
                        if (tc.DebugEnabled)
                        {
                            Util.Tr.Debug(tc,
                                          "Close(): Caught exception from Core Browser close: " +
                                          cSie_);
                        }
                    }
                    state_ = State.Closed;
                }

                if (tc.EntryEnabled)
                {
                    Util.Tr.Exit(tc, "Close()");
                }
            } // End EnumImpl Close
        } // End class EnumImpl
    } // End class QueueBrowser
}
