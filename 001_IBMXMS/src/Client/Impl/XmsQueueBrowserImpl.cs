using System;
using System.Collections;


using IBM.XMS.Client;
using IBM.XMS.Client.Impl;

using IBM.XMS.Util;

using IBM.XMS.Provider;



namespace IBM.XMS.Client.Impl
{
    /// <summary>
    /// Browses a queue through the provider's browser without consuming messages. It tracks each
    /// enumeration it hands out so that Close can close them all.
    /// </summary>
    class XmsQueueBrowserImpl : XmsPropertyContextImpl, IQueueBrowser
    {
        internal XmsSessionImpl session_ = null;

        private static readonly TraceComponent tc = Tr.Register(typeof(XmsQueueBrowserImpl),
            "XmsClientImpl", "amqmxmsstd.NLS.CWSMQMessages");

        private IDestination queue_;
        private String selector_;
        private ArrayList enums_ = ArrayList.Synchronized(new ArrayList(10));
        private ProviderQueueBrowser providerQueueBrowser_;
        internal State state_;
        internal Object sessionSyncLock_;


        internal XmsQueueBrowserImpl(XmsSessionImpl session, IDestination queue, String selector)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ctor(session,queue, selector)");

            try
            {
                // State 1 is the initial open state. CheckNotClosed and Close on state_ govern how
                // the browser's life ends.
                state_ = new State(1);
                queue_ = queue;
                selector_ = selector;
                session_ = session;
                sessionSyncLock_ = session.SessionSyncLock;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "ctor(session,queue, selector)");
            }
        }

        /// <summary>
        ///  Returns the message selector.
        /// </summary>
        /// <returns></returns>
        public virtual String MessageSelector
        {
            get
            {
                return selector_;
            }
        }

        /// <summary>
        ///  Returns the queue to browse.
        /// </summary>
        /// <returns></returns>
        public virtual IDestination Queue
        {
            get
            {
                return queue_;
            }
        }

        /// <summary>
        /// Creates a new enumeration over the provider's browser and records it
        /// so that it is closed together with this browser.
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetEnumerator()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Enumeration.get()");
            try
            {
                // Enumerations are created under the session sync lock, so they cannot race with
                // Close. Once the browser is closed, CheckNotClosed throws XMSCC0055.
                lock (sessionSyncLock_)
                {
                    state_.CheckNotClosed("XMSCC0055");
                    // ProviderBrowser must be set before the first enumeration, otherwise
                    // providerQueueBrowser_ is null here.
                    IEnumerator providerEnumeration = providerQueueBrowser_.Enumeration;
                    IEnumerator enumeration = new XmsEnumImpl(this, providerEnumeration);
                    enums_.Add(enumeration);
                    return enumeration;
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Enumeration.get()");
            }
        }
        /// <summary>
        /// Get method for provider that creates this impl
        /// </summary>
        /// <value>The Provider XMSQueueBrowser object</value>
        public virtual ProviderQueueBrowser ProviderBrowser
        {
            get
            {
                return providerQueueBrowser_;
            }
            set
            {
                providerQueueBrowser_ = value;
            }
        }

        /// <summary>
        /// Closes the queue browser.
        /// Exclusion with the provider's created enumeration, and queue's closed status
        /// </summary>
        public virtual void Close()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Close()");

            try
            {
                lock (sessionSyncLock_)
                {
                    // State.Close() returning true makes a repeated Close return early, so the use
                    // count is decremented and the provider browser closed only once.
                    if (state_.Close())
                        return;

                    ((XmsDestinationImpl)queue_).DecrementUseCount();

                    // Every outstanding enumeration is closed before the provider browser, and
                    // then the list is cleared.
                    for (int i = 0; i < enums_.Count; i++)
                    {
                        ((XmsEnumImpl)enums_[i]).Close();
                    }
                    enums_.Clear();
                    session_.RemoveBrowser(this);
                    providerQueueBrowser_.Close();
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Close()");
            }
        }


        /// <summary>
        /// Overridden equals method to check if the BrowseImpl objects are the same
        /// </summary>
        /// <param name="obj"> the Browser object to be compared with the invoking object</param>
        /// <returns></returns>
        public override bool Equals(Object obj)
        {
            // Two browsers are equal when they have the same queue and the same selector, with two
            // null selectors counting as equal. queue_ must not be null on the left-hand side.
            if (this == obj)
                return true;

            if (!(obj is XmsQueueBrowserImpl))
                return false;

            XmsQueueBrowserImpl oqb = (XmsQueueBrowserImpl)obj;

            if (!queue_.Equals(oqb.queue_))
                return false;


            if (selector_ == null && oqb.selector_ == null)
                return true;

            if (selector_ != null && selector_.Equals(oqb.selector_))
                return true;

            return false;
        }

        /// <summary>
        /// Returns the hashcode of the BrowseImpl object
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            int hashCode = 0;
            if (queue_ != null)
                hashCode += queue_.GetHashCode();
            if (selector_ != null)
                hashCode += 11 * selector_.GetHashCode();

            return hashCode;
        }
        public void Dispose()
        {
        }


    }

}
