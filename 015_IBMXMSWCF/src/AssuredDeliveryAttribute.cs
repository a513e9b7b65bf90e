using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Collections.ObjectModel;

namespace IBM.XMS.WCF
{
  /// <summary>
  /// This class is a custom Behavior for WCF message adequetly progressed is delivered
  ///  to the JMS application during Assured Delivery transactions.
  /// </summary>
  public class AssuredDeliveryAttribute :
    System.Attribute,
    IServiceBehavior,
    IOperationBehavior,
    IOperationInvoker,
    IErrorHandler
  {
    public AssuredDeliveryAttribute()
    {
      if (trace_.EntryEnabled)
        trace_.Entry("<init>AssuredDeliveryAttribute()");
      if (trace_.EntryEnabled)
        trace_.Exit("<init>AssuredDeliveryAttribute()");
    }

    /// <summary>
    /// This method Adds the parameters.
    /// </summary>
    /// <param name="serviceDescription">serviceDescription.</param>
    /// <param name="serviceHostBase">serviceHostBase.</param>
    /// <param name="endpoints">endpoints.</param>
    /// <param name="bindingParameters">bindingParameters.</param>
    /// <exception cref="System.ArgumentNullException when any of the parameters are null."></exception>
    public void AddBindingParameters(
        ServiceDescription serviceDescription,
        ServiceHostBase serviceHostBase,
        Collection<ServiceEndpoint> endpoints,
        BindingParameterCollection bindingParameters)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("AddBindingParameters(ServiceDescription,ServiceHostBase,Collection<ServiceEndpoint>,BindingParameterCollection)",
            new object[4]{
              serviceDescription,
              serviceHostBase,
              endpoints,
              bindingParameters });

      // Every binding of the service receives Transacted = true here, whatever transport the
      // endpoint uses.
      AdditionalBindingParameters addBindingParams = new AdditionalBindingParameters();
      addBindingParams.Transacted = true;
      bindingParameters.Add(addBindingParams);

      if (trace_.EntryEnabled)
        trace_.Exit("AddBindingParameters(ServiceDescription,ServiceHostBase,Collection<ServiceEndpoint>,BindingParameterCollection)");
    }

    /// <summary>
    /// This method gets the dispatching behaviour for the service on the 
    /// consumer side.
    /// </summary>
    /// <param name="serviceDescription">serviceDescription.</param>
    /// <param name="host">host.</param>
    /// <exception cref="System.ArgumentNullException when any of the parameters are null."></exception>
    public void ApplyDispatchBehavior(
        ServiceDescription serviceDescription,
        ServiceHostBase host)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("ApplyDispatchBehavior(ServiceDescription,ServiceHostBase)",
            new object[2] { serviceDescription, host });

      // Only endpoints whose custom binding holds the IBM SOAP/JMS transport element get the
      // per-operation behavior; other endpoints on the same service are left untouched.
      foreach (ServiceEndpoint endpoint in serviceDescription.Endpoints)
      {
        if ((endpoint.Binding is CustomBinding) && (((CustomBinding)endpoint.Binding).Elements.Find<SoapJmsIbmTransportBindingElement>() != null))
        {
          // A fresh attribute per operation means each one later wraps its own operation's invoker
          // and keeps its own listener.
          foreach (OperationDescription operation in endpoint.Contract.Operations)
            operation.Behaviors.Add(new AssuredDeliveryAttribute());
        }
      }
      if (trace_.EntryEnabled)
        trace_.Exit("ApplyDispatchBehavior(ServiceDescription,ServiceHostBase)");
    }

    public void Validate(
        ServiceDescription serviceDescription,
        ServiceHostBase serviceHostBase)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("Validate(ServiceDescription,ServiceHostBase)",
            new object[2] { serviceDescription, serviceHostBase });
      if (trace_.EntryEnabled)
        trace_.Exit("Validate(ServiceDescription,ServiceHostBase)");
    }

    private static readonly TraceHelper trace_ =
      new TraceHelper(typeof(AssuredDeliveryAttribute));
    #region IOperationBehavior Members
    /// <summary>
    /// This method adds the parameters to binding
    /// </summary>
    /// <param name="description">description.</param>
    /// <param name="bindingParameters">bindingParameters.</param>
    public void AddBindingParameters(
        OperationDescription description,
        BindingParameterCollection bindingParameters)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("AddBindingParameters(OperationDescription,BindingParameterCollection)",
            new object[2] { description, bindingParameters });
      if (trace_.EntryEnabled)
        trace_.Exit("AddBindingParameters(OperationDescription,BindingParameterCollection)");
    }

    /// <summary>
    /// This method allows access to the dispatcher for the service.
    /// </summary>
    /// <param name="description">description.</param>
    /// <param name="op">op.</param>
    /// <exception cref="System.ArgumentNullException when any of the parameters are null."></exception>
    public void ApplyDispatchBehavior(
        OperationDescription description,
        DispatchOperation op)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("ApplyDispatchBehavior(OperationDescription,DispatchOperation)",
            new object[2] { description, op });

      // The existing invoker is wrapped, not replaced, so the real service call still runs inside
      // the transaction notifications.
      IOperationInvoker iop = op.Invoker;
      op.Invoker = new AssuredDeliveryAttribute(iop);
      // Stored on this instance, not on the wrapper created above, because ProvideFault runs on
      // the instance registered as error handler and needs the listener to report the failure.
      listener_ = op.Parent.ChannelDispatcher.Listener;
      if (trace_.DebugEnabled)
        trace_.Debug("listener = " + (listener_ == null ? "null" : "not-null"), new object[1] { listener_ });
      // Several operations share one channel dispatcher, so without this check the same handler
      // could be registered more than once and report each failure repeatedly.
      if (!op.Parent.ChannelDispatcher.ErrorHandlers.Contains(this))
        op.Parent.ChannelDispatcher.ErrorHandlers.Add(this);
      if (trace_.EntryEnabled)
        trace_.Exit("ApplyDispatchBehavior(OperationDescription,DispatchOperation)");
    }

    /// <summary>
    /// This method allows access to the client in WCF.
    /// </summary>
    /// <param name="description">description.</param>
    /// <param name="op">op.</param>
    public void ApplyClientBehavior(
        OperationDescription description,
        ClientOperation op)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("ApplyClientBehavior(OperationDescription,ClientOperation)",
            new object[2] { description, op });
      if (trace_.EntryEnabled)
        trace_.Exit("ApplyClientBehavior(OperationDescription,ClientOperation)");
    }

    public void Validate(OperationDescription description)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("Validate(OperationDescription)",
            new object[1] { description });
      if (trace_.EntryEnabled)
        trace_.Exit("Validate(OperationDescription)");
    }
    #endregion

    #region IOperationInvoker Members
    private IOperationInvoker invoker_;
    private IChannelListener listener_;

    public AssuredDeliveryAttribute(IOperationInvoker invoker)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("<init>AssuredDeliveryAttribute(IOperationInvoker)",
            new object[1] { invoker });
      invoker_ = invoker;
      if (trace_.EntryEnabled)
        trace_.Exit("<init>AssuredDeliveryAttribute(IOperationInvoker)");
    }

    /// <summary>
    /// This method allocated the inputs to the service.
    /// </summary>
    public object[] AllocateInputs()
    {
      if (trace_.EntryEnabled)
        trace_.Entry("AllocateInputs()");
      object[] result = invoker_.AllocateInputs();
      if (trace_.EntryEnabled)
        trace_.Exit("AllocateInputs()", result);
      return result;
    }

    /// <summary>
    /// This method is used to proccess the inputs to the service.
    /// </summary>
    /// <param name="instance">instance.</param>
    /// <param name="inputs">inputs.</param>
    /// <param name="outputs">outputs.</param>
    public object Invoke(object instance, object[] inputs, out object[] outputs)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("Invoke(object,object [ ],out object [ ])",
            new object[3] { instance, inputs, "outputs : out" });
      
      object result = null;

      // Start must be reported before the call so the local transaction is marked as in progress
      // for this operation context.
      LocalTransactionNotifications.UpdateTransactionState(LocalTransactionNotifications.StateNotification.OPERATION_INVOKE_START, OperationContext.Current, null);

      // If the inner call throws, OPERATION_OK is never reported; the failure reaches the
      // transaction state through ProvideFault instead.
      result = invoker_.Invoke(instance, inputs, out outputs);

      LocalTransactionNotifications.UpdateTransactionState(LocalTransactionNotifications.StateNotification.OPERATION_OK, OperationContext.Current, null);
      
      if (trace_.EntryEnabled)
        trace_.Exit("Invoke(object,object [ ],out object [ ])", result);
      
      return result;
    }

    /// <summary>
    /// This method is used to Asynchronously proccess the inputs to the service.
    /// </summary>
    /// <param name="instance">instance.</param>
    /// <param name="inputs">inputs.</param>
    /// <param name="callback">callback.</param>
    /// <param name="state">state.</param>
    /// <exception cref="System.ArgumentNullException when any of the parameters are null."></exception>
    public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("InvokeBegin(object,object [ ],AsyncCallback,object)",
            new object[4] { instance, inputs, callback, state });
      
      // The async path reports only the start here; success is reported in InvokeEnd once the
      // inner operation has finished.
      LocalTransactionNotifications.UpdateTransactionState(LocalTransactionNotifications.StateNotification.OPERATION_INVOKE_START, OperationContext.Current, null);

      IAsyncResult result = invoker_.InvokeBegin(instance, inputs,
          callback, state);

      if (trace_.EntryEnabled)
        trace_.Exit("InvokeBegin(object,object [ ],AsyncCallback,object)", result);
      return result;
    }

    /// <summary>
    /// This method is used to end the process of Asynchronous processing of 
    /// input to the service.
    /// </summary>
    /// <param name="instance">instance.</param>
    /// <param name="outputs">outputs.</param>
    /// <param name="result">result.</param>
    /// <exception cref="System.ArgumentNullException when any of the parameters are null."></exception>
    public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("InvokeEnd(object,out object [ ],IAsyncResult)",
            new object[3] { instance, "outputs : out", result });

      object obj = invoker_.InvokeEnd(instance, out outputs, result);

      // Reported only after InvokeEnd returns without throwing; a failing end path goes through
      // ProvideFault.
      LocalTransactionNotifications.UpdateTransactionState(LocalTransactionNotifications.StateNotification.OPERATION_OK, OperationContext.Current, null);
      if (trace_.EntryEnabled)
        trace_.Exit("InvokeEnd(object,out object [ ],IAsyncResult)", obj);
      return obj;
    }

    public bool IsSynchronous
    {
      get { return invoker_.IsSynchronous; }
    }
    #endregion

    #region IErrorHandler Members
    /// <summary>
    /// This method handles the exception in the service.
    /// </summary>
    /// <param name="e"></param>
    public bool HandleError(System.Exception e)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("HandleError(Exception)", new object[1] { e });
      if (trace_.EntryEnabled)
        trace_.Exit("HandleError(Exception)", false);
      return false;
    }

    /// <summary>
    /// This method provides a fault in case the service cannot progress.
    /// </summary>
    /// <param name="error"></param>
    /// <param name="version"></param>
    /// <param name="fault"></param>
    /// <exception cref="System.ArgumentNullException when any of the parameters are null."></exception>
    public void ProvideFault(
        System.Exception error,
        MessageVersion version,
        ref Message fault)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("ProvideFault(Exception,MessageVersion,ref Message)",
            new object[3] { error, version, fault });

      // Every fault the dispatcher builds marks the current operation as failed, passing the
      // listener captured in ApplyDispatchBehavior, which may be null if that method never ran on
      // this instance.
      LocalTransactionNotifications.UpdateTransactionState(LocalTransactionNotifications.StateNotification.OPERATION_FAILED, OperationContext.Current, listener_);

      if (trace_.EntryEnabled)
        trace_.Exit("ProvideFault(Exception,MessageVersion,ref Message)");
    }
    #endregion
  }
}
