/*
 * Adapts a provider message enumerator to IEnumerator for a queue browser, turning each provider
 * message into an XMS message as the enumeration advances. MoveNext calls HasMoreElements to
 * advance the provider enumerator. On success it calls NextElement to convert the current item,
 * and caches the result for Current. Both steps lock the browser's sessionSyncLock_. The State
 * object is the browser's own, so closing either the browser or this enumerator ends the
 * enumeration.
 */
using System;
using System.Collections;

using IBM.XMS;
using IBM.XMS.Util;

namespace IBM.XMS.Client.Impl
{
    internal class XmsEnumImpl : IEnumerator
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(XmsMessageImpl),
                   "XmsClientImpl",
                   "amqmxmsstd.NLS.CWSMQMessages");

        private object tempAuxObj_;

        private XmsQueueBrowserImpl enclosingInstance_;

        /// <summary>
        /// This is the same object as the browser's state_, not a copy, so Close here also closes
        /// the browser's state.
        /// </summary>
        private State state_;

        private IEnumerator providerEnum_;


        internal XmsEnumImpl(XmsQueueBrowserImpl myInstance, IEnumerator providerEnum)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "XmsEnumImpl_ctor(myInstance, providerEnum)");

            enclosingInstance_ = myInstance;
            providerEnum_ = providerEnum;
            state_ = enclosingInstance_.state_;

            if (tc.EntryEnabled) Tr.Exit(tc, "XmsEnumImpl_ctor(myInstance, providerEnum)");
        }

        //--------------------------------------------------
        // IEnumerator Implementation
        //--------------------------------------------------
        public virtual bool MoveNext()
        {
            bool moved;
            if (tc.EntryEnabled) Tr.Entry(tc, "MoveNext()");

            moved = HasMoreElements();
            // At the end the cached message is left untouched, so Current still returns the last
            // message returned.
            if (moved) tempAuxObj_ = NextElement();

            if (tc.DebugEnabled) Tr.Debug(tc, "MoveNext()", tempAuxObj_);
            if (tc.EntryEnabled) Tr.Exit(tc, "MoveNext()");
            return moved;
        }

        public virtual void Reset()
        {
           if (tc.EntryEnabled) Tr.Entry(tc, "Reset()"); 
           if (tc.EntryEnabled) Tr.Exit(tc, "Reset()"); 

            // Only the cached message is cleared. The provider enumerator is not rewound, so a
            // later MoveNext continues where it left off.
            tempAuxObj_ = null;
        }

        public virtual object Current
        {
            get
            {
                return tempAuxObj_;
            }
        }
        /// <summary>
        /// Converts the provider enumerator's current item without advancing it, so it must follow
        /// a successful providerEnum_.MoveNext. An XMSException during conversion is wrapped in
        /// MessageConversionFailed with key XMSCC0040, keeping the original as the inner exception.
        /// A null result throws InvalidOperationException.
        /// </summary>
        public virtual object NextElement()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "NextElement()");
            lock (enclosingInstance_.sessionSyncLock_)
            {
                IMessage message = null;
                // Unlike HasMoreElements, a closed state throws here rather than ending the
                // enumeration quietly.
                state_.CheckNotClosed("NextElement()");

                IBM.XMS.Provider.ProviderMessage providerMessage = (IBM.XMS.Provider.ProviderMessage)providerEnum_.Current;
                try
                {
                    try
                    {
                        message = XmsMessageImpl.InboundXmsInstance(providerMessage,
                                        enclosingInstance_.session_,
                                        enclosingInstance_.session_.ConnectionTypeName);
                    }
                    catch (XMSException e)
                    {
                        if (tc.DebugEnabled) Tr.Exception(tc, e);
                        MessageConversionFailed ex = (MessageConversionFailed)
                                        XMSErrUtils.NewException(typeof(MessageConversionFailed),
                                                    "XMSCC0040",
                                                    new Object[] {
                                                        providerMessage
                                                    },
                                                    e,
                                                    null
                                                    );
                        throw ex;
                    }
                    if (message == null)
                    {
                        if (tc.DebugEnabled) Tr.Debug(tc, "Current.get(): Invalid enumerator state.");
                        throw new InvalidOperationException();
                    }
                } //try
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "NextElement()");
                }
                return message;
            }
        }

        public virtual void Close()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Close()");
            // Closes the State shared with the browser, so later HasMoreElements calls return
            // false.
            state_.Close();
            if (tc.EntryEnabled) Tr.Exit(tc, "Close()");
        }

        private bool HasMoreElements()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "HasMoreElements()");
            try
            {
                lock (enclosingInstance_.sessionSyncLock_)
                {
                    // A closed browser reports the end of enumeration instead of throwing.
                    if (state_.GetState() == State.CLOSED)
                        return false;
                    else
                        return providerEnum_.MoveNext();
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "HasMoreElements()");
            }
        }
    } // class
}
