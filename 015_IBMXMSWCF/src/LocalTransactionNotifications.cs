/*
 * Links WCF operation processing to the local transaction manager. At operation start the
 * manager's current context is fetched through a GetProperty query on the channel listener or the
 * operation's channel, stored on the OperationContext as an extension, and released from the
 * manager. When the operation succeeds that stored context is committed; when it fails it is
 * rolled back, with the listener's current context used if none was stored.
 * ProcessListenerNotification answers that property query for a given manager.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using IBM.XMS.WCF.NLS;

namespace IBM.XMS.WCF
{
  public class LocalTransactionNotifications
  {
    private static readonly TraceHelper trace_ =
                          new TraceHelper(typeof(LocalTransactionNotifications));

    /// <summary>
    /// The three points in an operation's life that UpdateTransactionState acts on; any other value
    /// takes its error path and returns false.
    /// </summary>
    public enum StateNotification
    {
      OPERATION_INVOKE_START,
      OPERATION_OK,
      OPERATION_FAILED
    }

    /// <summary>
    /// Returns a wrapper around the manager's current context when asked for
    /// NotifyListener_GetCurrentContext and null for any other type.
    /// </summary>
    public static object ProcessListenerNotification(Type notification,
                           LocalTransactionManager manager)
    {
      object result = null;
      if (notification == typeof(NotifyListener_GetCurrentContext))
      {
        result = new NotifyListener_GetCurrentContext(manager.CurrentContext);
      }
      return result;
    }


    /// <summary>
    /// Queries the listener when one is given, otherwise the operation's channel; yields null when
    /// neither is available or the object exposes no such property.
    /// </summary>
    private static T SendListenerNotification<T>(OperationContext currentOpContext,
                                       IChannelListener listener) where T : class
    {
      T notifyListenerGet_GetGetConnectionState;

      notifyListenerGet_GetGetConnectionState = null;
      if (listener != null)
      {
        notifyListenerGet_GetGetConnectionState = listener.GetProperty<T>();
      }
      else if ((currentOpContext != null) &&
               (currentOpContext.Channel != null))
      {
        notifyListenerGet_GetGetConnectionState = currentOpContext.Channel.GetProperty<T>();
      }

      return notifyListenerGet_GetGetConnectionState;
    }

    /// <summary>
    /// Returns the result of the release, commit or rollback call, or false for an unknown
    /// notification.
    /// </summary>
    public static bool UpdateTransactionState(StateNotification type,
                                  OperationContext currentOpContext,
                                  IChannelListener listener)
    {
      bool success = false;

      if (type == StateNotification.OPERATION_INVOKE_START)
      {
        LocalTransactionManager.TransactionContext tranContext =
                   SendListenerNotification<NotifyListener_GetCurrentContext>(currentOpContext,
                        listener).CurrentContext;

        if (tranContext == null)
        {
          FFDCHelper.WriteFFST("LocalTransactionNotification.SendNotification", "WCF013001",
                             null, new object[] { type });
        }

        if (currentOpContext.Extensions.Find<TransactionContextOperationContextExtension>() != null)
        {
          if (trace_.DebugEnabled) { trace_.Debug("ERROR: ContextExtension already exists on OperationContext", null); }
        }
        // Stored so that later OPERATION_OK and OPERATION_FAILED calls given the same
        // OperationContext act on this context rather than whatever the manager holds by then.
        currentOpContext.Extensions.Add(new TransactionContextOperationContextExtension(
                                                       tranContext));
        // Releasing here lets another context be promoted while this operation runs; this context
        // itself stays Active until committed or rolled back.
        success = tranContext.ReleaseScopeFromManager();
      }
      else if (type == StateNotification.OPERATION_OK)
      {
        TransactionContextOperationContextExtension tranContextExtension =
                        currentOpContext.Extensions.Find<TransactionContextOperationContextExtension>();

        if (tranContextExtension == null)
        {
          FFDCHelper.WriteFFST("LocalTransactionNotification.SendNotification", "WCF013002",
                                   null, new object[] { type });
        }

        LocalTransactionManager.TransactionContext tranContext = tranContextExtension.CurrentContext;

        if (tranContext == null)
        {
          FFDCHelper.WriteFFST("LocalTransactionNotification.SendNotification", "WCF013003",
                             null, new object[] { type });
        }
        // With the context's auto-complete on, Commit also completes the work on the connection
        // and frees the context.
        success = tranContext.Commit();
      }
      else if (type == StateNotification.OPERATION_FAILED)
      {
        // When there is no OperationContext or it carries no stored extension, the listener's
        // current context is used instead.
        LocalTransactionManager.TransactionContext tranContext = null;
        if (currentOpContext != null)
        {
          TransactionContextOperationContextExtension tranContextExtension =
                      currentOpContext.Extensions.Find<TransactionContextOperationContextExtension>();

          if (tranContextExtension != null)
          {
            tranContext = tranContextExtension.CurrentContext;
            if (tranContext == null)
            {
              FFDCHelper.WriteFFST("LocalTransactionNotification.SendNotification", "WCF013004",
                             null, new object[] { type });
            }
          }
        }
        if (tranContext == null)
        {
          if (listener == null)
          {
            FFDCHelper.WriteFFST("LocalTransactionNotification.SendNotification", "WCF013005",
                               null, new object[] { type });
          }

          // Passing null for the operation context makes the query go to the listener only.
          tranContext = SendListenerNotification<NotifyListener_GetCurrentContext>(null,
                         listener).CurrentContext;
        }
        if (tranContext == null)
        {
          FFDCHelper.WriteFFST("LocalTransactionNotification.SendNotification", "WCF013006",
                             null, new object[] { type });
        }

        success = tranContext.Rollback();
      }
      else
      {
        FFDCHelper.WriteFFST("LocalTransactionNotification.SendNotification", "WCF013007",
                           null, new object[] { type });
      }

      return success;
    }

    /// <summary>
    /// Property type used to carry a context back through GetProperty&lt;T&gt;.
    /// </summary>
    class NotifyListener_GetCurrentContext
    {
      public NotifyListener_GetCurrentContext(LocalTransactionManager.TransactionContext context)
      {
        if (trace_.EntryEnabled) { trace_.Entry("<init>NotifyListener_GetCurrentContext(LocalTransactionManager.TransactionContext)", new object[] { context }); }
        context_ = context;
        if (trace_.EntryEnabled) { trace_.Exit("<init>NotifyListener_GetCurrentContext(LocalTransactionManager.TransactionContext)"); }
      }

      public LocalTransactionManager.TransactionContext CurrentContext
      {
        get { return this.context_; }
      }

      private LocalTransactionManager.TransactionContext context_;
    }

    /// <summary>
    /// Keeps the context for as long as the OperationContext holds this extension; Attach and
    /// Detach only trace.
    /// </summary>
    internal class TransactionContextOperationContextExtension : IExtension<OperationContext>
    {
      public TransactionContextOperationContextExtension(LocalTransactionManager.TransactionContext context)
      {
        if (trace_.EntryEnabled) { trace_.Entry("<init>TransactionContextOperationContextExtension(LocalTransactionManager.TransactionContext)", new object[] { context }); }
        this.context_ = context;
        if (trace_.EntryEnabled) { trace_.Exit("<init>TransactionContextOperationContextExtension(LocalTransactionManager.TransactionContext)"); }
      }

      public void Attach(OperationContext owner)
      {
        if (trace_.EntryEnabled) { trace_.Entry("Attach(OperationContext)", new object[] { owner }); }
        if (trace_.EntryEnabled) { trace_.Exit("Attach(OperationContext)"); }
      }

      public void Detach(OperationContext owner)
      {
        if (trace_.EntryEnabled) { trace_.Entry("Detach(OperationContext)", new object[] { owner }); }
        if (trace_.EntryEnabled) { trace_.Exit("Detach(OperationContext)"); }
      }

      public LocalTransactionManager.TransactionContext CurrentContext
      {
        get { return this.context_; }
      }

      private LocalTransactionManager.TransactionContext context_;
    }
  }
}
