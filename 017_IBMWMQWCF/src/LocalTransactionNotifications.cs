/*
 * Tracks a local transaction across the lifetime of one WCF operation. At invoke start,
 * UpdateTransactionState asks the channel listener (or, without one, the operation's channel) for
 * a NotifyListener_GetCurrentContext property and takes its transaction context. It stores that
 * context on the OperationContext as a TransactionContextOperationContextExtension and releases
 * the scope from the manager. On success the stored context is committed. On failure the stored
 * context is rolled back, or the context is fetched from the listener again if none was stored.
 * ProcessListenerNotification builds the property object that this lookup expects, so
 * OPERATION_INVOKE_START must precede OPERATION_OK on the same OperationContext.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel;

namespace IBM.WMQ.WCF
{
    public class LocalTransactionNotifications
    {
        public LocalTransactionNotifications()
        {
        }

        /// <summary>
        /// Each value selects one branch of UpdateTransactionState; any other value, such as an
        /// integer cast to this enum, reaches the final else and throws INVALID_OBJECT_TYPE.
        /// </summary>
        public enum StateNotification { OPERATION_INVOKE_START, OPERATION_OK, OPERATION_FAILED };

        private static readonly TraceHelper trace_ = new TraceHelper(typeof(LocalTransactionNotifications));

        public const string sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=wcf/code/wcfNmqi/WMQWCFChannel/common/LocalTransactionNoticifations.cs";

        /// <summary>
        /// This is static, so it is shared by all instances and overwritten by every
        /// NotifyListener_GetCurrentContext constructor.
        /// </summary>
        protected static String objectId = String.Empty;


        /// <summary>
        /// Returns a NotifyListener_GetCurrentContext wrapping manager.CurrentContext only when the
        /// requested type is exactly that class, and null for any other type. manager is only
        /// dereferenced in the matching case, so a null manager is harmless for unrelated types.
        /// </summary>
        public static object ProcessListenerNotification(System.Type notification, LocalTransactionManager manager)
        {
            object objectParam = null;
            if (notification == typeof(LocalTransactionNotifications.NotifyListener_GetCurrentContext))
            {
                objectParam = new LocalTransactionNotifications.NotifyListener_GetCurrentContext(manager.CurrentContext);
            }
            return objectParam;
        }
        /// <summary>
        /// Prefers the listener and falls back to the operation's channel only when listener is
        /// null. It returns null when neither source is available or the source does not supply T.
        /// </summary>
        private static T SendListenerNotification<T>(OperationContext currentOpContext, IChannelListener listener) where T : class
        {
            T retval = default(T); // Initialize to null.

            if (listener != null)
            {
                retval = listener.GetProperty<T>();
            }
            else if ((currentOpContext != null) && (currentOpContext.Channel != null))
            {
                retval = currentOpContext.Channel.GetProperty<T>();
            }
            return retval;
        }
        /// <summary>
        /// The returned bool is whatever ReleaseScopeFromManager, Commit or Rollback returned for
        /// the chosen notification. Each missing piece throws NULL_OBJECT with its own probe id,
        /// WCF013001 to WCF013006, so the exact failure point can be told apart in trace.
        /// </summary>
        public static bool UpdateTransactionState(LocalTransactionNotifications.StateNotification type, OperationContext currentOpContext, IChannelListener listener)
        {
            bool commit = false;
            if (type == LocalTransactionNotifications.StateNotification.OPERATION_INVOKE_START)
            {
                LocalTransactionManager.TransactionContext context = LocalTransactionNotifications.SendListenerNotification<LocalTransactionNotifications.NotifyListener_GetCurrentContext>(currentOpContext, listener).CurrentContext;
                if (context == null)
                {
                    Exception except = WcfMQExceptionHelper.Create(null, "NULL_OBJECT_WCFCH0007", new object[] { type }, null, null,"WCF013001");
                    if (trace_.EntryEnabled)
                    {
                        trace_.throwBlock("UpdateTransactionState(StateNotification,OperationContext,IChannelListener)", except, 1);
                    }
                    throw except;
                }
                currentOpContext.Extensions.Find<TransactionContextOperationContextExtension>();
                // Storing the context on the OperationContext lets the later OK or FAILED
                // notification for the same operation find it without asking the listener again.
                // Here currentOpContext must be non-null.
                currentOpContext.Extensions.Add(new TransactionContextOperationContextExtension(context));
                // At start, commit holds the result of releasing the scope, not of a commit.
                commit = context.ReleaseScopeFromManager();
            }
            else if (type == LocalTransactionNotifications.StateNotification.OPERATION_OK)
            {
                // OK depends on the extension added at start; if start never ran for this
                // OperationContext, WCF013002 is thrown.
                TransactionContextOperationContextExtension extension = currentOpContext.Extensions.Find<TransactionContextOperationContextExtension>();
                if (extension == null)
                {
                    Exception except = WcfMQExceptionHelper.Create(null, "NULL_OBJECT_WCFCH0007", new object[] { type }, null, null, "WCF013002");
                    if (trace_.EntryEnabled)
                    {
                        trace_.throwBlock("UpdateTransactionState(StateNotification,OperationContext,IChannelListener)", except, 2);
                    }
                    throw except;
                }
                LocalTransactionManager.TransactionContext context2 = extension.CurrentContext;
                if (context2 == null)
                {
                    Exception except = WcfMQExceptionHelper.Create(null, "NULL_OBJECT_WCFCH0007", new object[] { type }, null, null,"WCF013003");
                    if (trace_.EntryEnabled)
                    {
                        trace_.throwBlock("UpdateTransactionState(StateNotification,OperationContext,IChannelListener)", except, 3);
                    }
                    throw except;
                }
                commit = context2.Commit();
            }
            else if (type == LocalTransactionNotifications.StateNotification.OPERATION_FAILED)
            {
                // The failure path accepts a null OperationContext or a missing extension, for
                // example a failure before start completed, and falls back to the listener. An
                // extension that is present but holds a null context still throws WCF013004.
                LocalTransactionManager.TransactionContext context3 = null;
                if (currentOpContext != null)
                {
                    TransactionContextOperationContextExtension extension = currentOpContext.Extensions.Find<TransactionContextOperationContextExtension>();
                    if (extension != null)
                    {
                        context3 = extension.CurrentContext;
                        if (context3 == null)
                        {
                            Exception except = WcfMQExceptionHelper.Create(null, "NULL_OBJECT_WCFCH0007", new object[] { type }, null, null,"WCF013004");
                            if (trace_.EntryEnabled)
                            {
                                trace_.throwBlock("UpdateTransactionState(StateNotification,OperationContext,IChannelListener)", except, 4);
                            }
                            throw except;
                        }
                    }
                }
                if (context3 == null)
                {
                    if (listener == null)
                    {
                        Exception except = WcfMQExceptionHelper.Create(null, "NULL_OBJECT_WCFCH0007", new object[] { type }, null, null,"WCF013005");
                        if (trace_.EntryEnabled)
                        {
                            trace_.throwBlock("UpdateTransactionState(StateNotification,OperationContext,IChannelListener)", except, 5);
                        }
                        throw except;
                    }
                    // The fallback passes a null OperationContext, so only the listener is
                    // consulted, never the channel.
                    context3 = LocalTransactionNotifications.SendListenerNotification<LocalTransactionNotifications.NotifyListener_GetCurrentContext>(null, listener).CurrentContext;
                }
                if (context3 == null)
                {
                    Exception except = WcfMQExceptionHelper.Create(null, "NULL_OBJECT_WCFCH0007", new object[] { type }, null, null,"WCF013006");
                    if (trace_.EntryEnabled)
                    {
                        trace_.throwBlock("UpdateTransactionState(StateNotification,OperationContext,IChannelListener)", except, 6);
                    }
                    throw except;
                }
                commit = context3.Rollback();
            }
            else
            {
                Exception except = WcfMQExceptionHelper.Create(null, "INVALID_OBJECT_TYPE_WCFCH0006", new object[] { type }, null, null, "WCF013007");
                if (trace_.EntryEnabled)
                {
                    trace_.throwBlock("UpdateTransactionState(StateNotification,OperationContext,IChannelListener)", except, 7);
                }
                throw except;
            }
            return commit;
        }
        /// <summary>
        /// Property object that carries a transaction context from the listener to
        /// UpdateTransactionState; it is created only by ProcessListenerNotification.
        /// </summary>
        private class NotifyListener_GetCurrentContext
        {
            public NotifyListener_GetCurrentContext(LocalTransactionManager.TransactionContext context)
            {
                if (trace_.EntryEnabled)
                {
                    trace_.Entry("<init>NotifyListener_GetCurrentContext(LocalTransactionManager.TransactionContext)", context);
                }
                objectId = this.GetType().ToString() + "#" + this.GetHashCode().ToString("X8");
                context_ = context;
                if (trace_.EntryEnabled)
                {
                    trace_.Exit("<init>NotifyListener_GetCurrentContext(LocalTransactionManager.TransactionContext)");
                }
            }

            public LocalTransactionManager.TransactionContext CurrentContext
            {
                get
                {
                    return this.context_;
                }
            }

            private LocalTransactionManager.TransactionContext context_;
        }
        /// <summary>
        /// Implementing IExtension lets this be added to OperationContext.Extensions. Attach and
        /// Detach only trace, so the extension just holds the context for later lookup.
        /// </summary>
        internal class TransactionContextOperationContextExtension : IExtension<OperationContext>
        {
            public TransactionContextOperationContextExtension(LocalTransactionManager.TransactionContext context)
            {
                if (trace_.EntryEnabled)
                {
                    trace_.Entry("<init>TransactionContextOperationContextExtension(LocalTransactionManager.TransactionContext)",context);
                }
                this.context_ = context;
                if (trace_.EntryEnabled)
                {
                    trace_.Exit("<init>TransactionContextOperationContextExtension(LocalTransactionManager.TransactionContext)");
                }
            }

            public void Attach(OperationContext owner)
            {
                if (trace_.EntryEnabled)
                {
                    trace_.Entry("Attach(OperationContext)",owner);
                }
                if (trace_.EntryEnabled)
                {
                    trace_.Exit("Attach(OperationContext)");
                }
            }

            public void Detach(OperationContext owner)
            {
                if (trace_.EntryEnabled)
                {
                    trace_.Entry("Detach(OperationContext)",owner);
                }
                if (trace_.EntryEnabled)
                {
                    trace_.Exit("Detach(OperationContext)");
                }
            }

            public LocalTransactionManager.TransactionContext CurrentContext
            {
                get
                {
                    return this.context_;
                }
            }

            private LocalTransactionManager.TransactionContext context_;
        }
    }
}
