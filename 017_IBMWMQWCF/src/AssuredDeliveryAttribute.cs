/*
 * Marks WCF operations as transactional and reports each operation's progress to
 * LocalTransactionNotifications, when applied to a service hosted over the IBM MQ bindings. As a
 * service behavior, it adds an AdditionalBindingParameters with Transacted set to true to the
 * binding parameters. It then gives every operation on qualifying endpoints a fresh instance of
 * itself as an operation behavior. Each of those operation-level instances wraps the dispatch
 * operation's invoker in yet another instance, and registers itself as an error handler that keeps
 * the channel listener. The wrapper reports invoke start and success, and the error handler
 * reports failure along with the listener.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace IBM.WMQ.WCF
{
    /// <summary>
    /// One class plays several roles at once. Instances made with the parameterless constructor
    /// serve as service, operation and error-handler behaviors. Instances made with the invoker
    /// constructor serve only as the delegating invoker.
    /// </summary>
    public class AssuredDeliveryAttribute : Attribute, IServiceBehavior, IOperationBehavior, IOperationInvoker, IErrorHandler
    {

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public AssuredDeliveryAttribute()
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("<init>AssuredDeliveryAttribute()");
            }
            // Exit tracing is gated on EntryEnabled as well, so entry and exit traces switch on
            // and off together; the same pattern is used in every method below.
            if (trace_.EntryEnabled)
            {
                trace_.Exit("<init>AssuredDeliveryAttribute()");
            }
        } // Constructor
        #endregion

        #region Parameterized Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="invoker">Invoker</param>
        public AssuredDeliveryAttribute(IOperationInvoker invoker)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("<init>AssuredDeliveryAttribute(IOperationInvoker)", new object[] { invoker });
            }
            // Every IOperationInvoker member delegates to this field. An instance built with the
            // parameterless constructor leaves it null, so such an instance must not be installed
            // as an invoker.
            invoker_ = invoker;
            if (trace_.EntryEnabled)
            {
                trace_.Exit("<init>AssuredDeliveryAttribute(IOperationInvoker)");
            }
        } // Constructor
        #endregion

        #region IServiceBehavior Operations
        /// <summary>
        /// AddBindingParameters.
        /// </summary>
        /// <param name="serviceDescription">The serviceDescription.</param>
        /// <param name="serviceHostBase">The serviceHostBase.</param>
        /// <param name="endpoints">The endpoints.</param>
        /// <param name="bindingParameters">The bindingParameters.</param>
        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("AddBindingParameters(ServiceDescription,ServiceHostBase,Collection<ServiceEndpoint>,BindingParameterCollection)", new object[] { serviceDescription, serviceHostBase, endpoints, bindingParameters });
            }

            // A new parameter object is added on each call. Nothing in this class reads it back,
            // so its effect depends on whichever binding component looks it up in the collection.
            AdditionalBindingParameters additionalBindingParameters = new AdditionalBindingParameters();
            additionalBindingParameters.Transacted = true;
            bindingParameters.Add(additionalBindingParameters);

            
            if (trace_.EntryEnabled)
            {
                trace_.Exit("AddBindingParameters(ServiceDescription,ServiceHostBase,Collection<ServiceEndpoint>,BindingParameterCollection)");
            }

        } // AddBindingParameters

        /// <summary>
        /// ApplyDispatchBehavior.
        /// </summary>
        /// <param name="serviceDescription">The serviceDescription.</param>
        /// <param name="host">The host.</param>
        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase host)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("ApplyDispatchBehavior(ServiceDescription,ServiceHostBase)", new object[] { serviceDescription, host });
            }

            // Only two binding kinds are affected: a CustomBinding whose elements include a
            // SoapJmsIbmTransportBindingElement, and a WmqBinding. Endpoints on any other binding
            // get no operation behaviors and therefore no transaction notifications.
            foreach (ServiceEndpoint endpoint in serviceDescription.Endpoints)
            {
                if (endpoint.Binding is CustomBinding)
                {
                    CustomBinding binding = (CustomBinding)endpoint.Binding;
                    if (trace_.DebugEnabled)
                    {
                        trace_.Debug("CustomBinding Element is being Used");
                    }
                    if (binding.Elements.Find<SoapJmsIbmTransportBindingElement>() != null)
                    {
                        foreach (OperationDescription opdes in endpoint.Contract.Operations)
                        {
                            if (trace_.DebugEnabled)
                            {
                                trace_.Debug("Adding OperationDescription:" + opdes.ToString());
                            }
                            // Each operation gets its own new instance rather than this
                            // service-level one, so the listener and error-handler registration
                            // below are kept per operation. This works because WCF applies service
                            // behaviors before operation behaviors, so the behaviors added here
                            // are still applied to the dispatcher.
                            opdes.Behaviors.Add(new AssuredDeliveryAttribute());
                        }
                    }
                }
                else if (endpoint.Binding is WmqBinding)
                {
                    if (trace_.DebugEnabled)
                    {
                        trace_.Debug("WmqBinding Element is being Used");
                    }
                    foreach (OperationDescription opdes in endpoint.Contract.Operations)
                    {
                        if (trace_.DebugEnabled)
                        {
                            trace_.Debug("Adding OperationDescription:" + opdes.ToString());
                        }
                        // Unlike the CustomBinding branch, a WmqBinding needs no check for a
                        // particular transport element before its operations are given the
                        // behavior.
                        opdes.Behaviors.Add(new AssuredDeliveryAttribute());
                    }
                }
            }
            

            if (trace_.EntryEnabled)
            {
                trace_.Exit("ApplyDispatchBehavior(ServiceDescription,ServiceHostBase)");
            }
        } // ApplyDispatchBehavior

        /// <summary>
        /// Validate.
        /// </summary>
        /// <param name="serviceDescription">The serviceDescription.</param>
        /// <param name="serviceHostBase">The serviceHostBase.</param>
        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("Validate(ServiceDescription,ServiceHostBase)", new object[] { serviceDescription, serviceHostBase });
            }
            if (trace_.EntryEnabled)
            {
                trace_.Exit("Validate(ServiceDescription,ServiceHostBase)");
            }
        } // Validate
        #endregion
        
        #region IOperationBehavior Operations
        /// <summary>
        /// AddBindingParameters.
        /// </summary>
        /// <param name="description">The description.</param>
        /// <param name="bindingParameters">The bindingParameters.</param>
        public void AddBindingParameters(OperationDescription description, BindingParameterCollection bindingParameters)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("AddBindingParameters(OperationDescription,BindingParameterCollection)", new object[] { description, bindingParameters });
            }
            if (trace_.EntryEnabled)
            {
                trace_.Exit("AddBindingParameters(OperationDescription,BindingParameterCollection)");
            }
        } // AddBindingParameters

        /// <summary>
        /// ApplyDispatchBehavior.
        /// </summary>
        /// <param name="description">The description.</param>
        /// <param name="op">The op.</param>
        public void ApplyDispatchBehavior(OperationDescription description, DispatchOperation op)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("ApplyDispatchBehavior(OperationDescription,DispatchOperation)", new object[] { description, op });
            }

            // Inject transaction soap behavior to server side
            IOperationInvoker invoker = op.Invoker;
            // The original invoker is wrapped in a second instance that holds only that invoker.
            // Its listener_ stays null and it is not registered as an error handler, so failure
            // reporting stays with this instance.
            op.Invoker = new AssuredDeliveryAttribute(invoker);

            // Copy a reference to the listener here so it's available on client functions within the class.
            // The server side uses a different channel listener to listen to messages, so need to use the channel listener
            // on the server side to get access to it.
            listener_ = op.Parent.ChannelDispatcher.Listener;
            // The Contains check stops this same instance from being registered twice on one
            // channel dispatcher. Each operation's own instance is still added separately, so a
            // dispatcher with several operations holds several handlers.
            if (!op.Parent.ChannelDispatcher.ErrorHandlers.Contains(this))
            {
                op.Parent.ChannelDispatcher.ErrorHandlers.Add(this);
            }

            if (trace_.EntryEnabled)
            {
                trace_.Exit("ApplyDispatchBehavior(OperationDescription,DispatchOperation)");
            }
        } // ApplyDispatchBehavior

        /// <summary>
        /// ApplyClientBehavior.
        /// </summary>
        /// <param name="description">The description.</param>
        /// <param name="op">The op.</param>
        public void ApplyClientBehavior(OperationDescription description, ClientOperation op)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("ApplyClientBehavior(OperationDescription,ClientOperation)", new object[] { description, op });
            }
            if (trace_.EntryEnabled)
            {
                trace_.Exit("ApplyClientBehavior(OperationDescription,ClientOperation)");
            }
        } // ApplyClientBehavior

        /// <summary>
        /// Validate.
        /// </summary>
        /// <param name="description">The description.</param>
        public void Validate(OperationDescription description)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("Validate(OperationDescription)", new object[] { description });
            }
            if (trace_.EntryEnabled)
            {
                trace_.Exit("Validate(OperationDescription)");
            }
        } // Validate
        #endregion

        #region Private members
        /// <summary>
        /// Access a copy of the OperationInvoker 
        /// </summary>
        private IOperationInvoker invoker_;

        /// <summary>
        /// A local copy of the channel listener.
        /// </summary>
        private IChannelListener listener_;

        #endregion

        #region IOperationInvoker Operations
        /// <summary>
        /// AllocateInputs.
        /// </summary>
        /// <returns>The result.</returns>
        public object[] AllocateInputs()
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("AllocateInputs()");
            }
            // Input allocation is left entirely to the wrapped invoker; only tracing is added.
            object[] result = invoker_.AllocateInputs();
            if (trace_.EntryEnabled)
            {
                trace_.Exit("AllocateInputs()", result);
            }
            return result;
        } // AllocateInputs

        /// <summary>
        /// Invoke.
        /// </summary>
        /// <param name="instance">Service instance</param>
        /// <param name="inputs">Service inputs</param>
        /// <param name="outputs">Service outputs</param>
        /// <returns>Service outputs</returns>
        public object Invoke(object instance,object[] inputs,out object[]   outputs)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("Invoke(object,object [ ],out object [ ])", new object[] { instance, inputs, "outputs : out" });
            }

            object ret = null;
            {
                // The order matters. OPERATION_INVOKE_START is reported before the real operation
                // runs, and OPERATION_OK only after it returns normally. If the operation throws,
                // the OK step is skipped, and failure is reported instead through ProvideFault on
                // the registered error-handler instance. The null third argument shows this
                // wrapper has no listener to pass.
                LocalTransactionNotifications.UpdateTransactionState(LocalTransactionNotifications.StateNotification.OPERATION_INVOKE_START, OperationContext.Current, null);

                // Invoke the original service operation.
                ret = invoker_.Invoke(instance, inputs, out outputs);

                LocalTransactionNotifications.UpdateTransactionState(LocalTransactionNotifications.StateNotification.OPERATION_OK, OperationContext.Current, null);
            }

            if (trace_.EntryEnabled)
            {
                trace_.Exit("Invoke(object,object [ ],out object [ ])", ret);
            }
            return ret;
        } // Invoke

        /// <summary>
        /// InvokeBegin.
        /// </summary>
        /// <param name="instance">Service instance</param>
        /// <param name="inputs">Service inputs</param>
        /// <param name="callback">Used for async calls</param>
        /// <param name="state">Used for cach and load asynchronous methods to that the state can flow betweeen those methods.</param>
        /// <returns>Asynchronous Result</returns>
        public IAsyncResult InvokeBegin(
            object instance,
            object[] inputs,
            AsyncCallback callback,
            object state
            )
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("InvokeBegin(object,object [ ],AsyncCallback,object)",
                    new object[] { instance, inputs, callback, state });
            }
            // For the asynchronous path, the start notification is sent here and the success
            // notification in InvokeEnd. Both use OperationContext.Current as it stands at the
            // moment of each call.
            LocalTransactionNotifications.UpdateTransactionState(LocalTransactionNotifications.StateNotification.OPERATION_INVOKE_START, OperationContext.Current, null);
            IAsyncResult result = invoker_.InvokeBegin(instance, inputs, callback, state);
            if (trace_.EntryEnabled)
            {
                trace_.Exit("InvokeBegin(object,object [ ],AsyncCallback,object)", result);
            }
            return result;
        } // InvokeBegin

        /// <summary>
        /// InvokeEnd.
        /// </summary>
        /// <param name="instance">Service instance</param>
        /// <param name="outputs">Service outputs</param>
        /// <param name="result">Asynchronous Result</param>
        /// <returns>Result of invoking the service</returns>
        public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("InvokeEnd(object,out object [ ],IAsyncResult)", new object[] { instance, "outputs : out", result });
            }

            object ret = invoker_.InvokeEnd(instance, out outputs, result);
            // OPERATION_OK is reported only after InvokeEnd on the wrapped invoker returns without
            // throwing. A failed async operation therefore reaches the failure path instead.
            LocalTransactionNotifications.UpdateTransactionState(LocalTransactionNotifications.StateNotification.OPERATION_OK, OperationContext.Current, null);
            if (trace_.EntryEnabled)
            {
                trace_.Exit("InvokeEnd(object,out object [ ],IAsyncResult)", ret);
            }
            return ret;
        } // InvokeEnd

        /// <summary>
        /// IsSynchronous.
        /// </summary>
        /// <returns>The result.</returns>
        public bool IsSynchronous
        {
            get
            {
                // Passing through the wrapped invoker's value lets WCF choose between Invoke and
                // the InvokeBegin/InvokeEnd pair exactly as it would for the original operation.
                return invoker_.IsSynchronous;
            }
        }
        #endregion

        #region IErrorHandler Operations

        /// <summary>
        /// Handle an error
        /// </summary>
        /// <param name="e">Exception</param>
        /// <returns>False always</returns>
        public bool HandleError(Exception e)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("HandleError(Exception)", new object[] { e });
            }

            if (trace_.EntryEnabled)
            {
                trace_.Exit("HandleError(Exception)", false);
            }
            // Returning false tells WCF the error was not handled here. Other error handlers, and
            // WCF's default handling, still see it.
            return false;
        }

        /// <summary>
        /// Handle a fault.
        /// </summary>
        /// <param name="error">The error.</param>
        /// <param name="version">Soap programming model versionning</param>
        /// <param name="fault">The fault.</param>
        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("ProvideFault(Exception,MessageVersion,ref Message)", new object[] { error, version, fault });
            }

            // This instance holds listener_, set in ApplyDispatchBehavior, so the failure
            // notification carries the channel listener that received the message. The fault
            // message itself is passed through unchanged.
            LocalTransactionNotifications.UpdateTransactionState(LocalTransactionNotifications.StateNotification.OPERATION_FAILED, OperationContext.Current, listener_);
            if (trace_.EntryEnabled)
            {
                trace_.Exit("ProvideFault(Exception,MessageVersion,ref Message)");
            }
        }
        #endregion
        #region Logging

        /// <summary>
        /// Used to log trace information
        /// </summary>
        private static readonly TraceHelper trace_ = new TraceHelper(typeof(AssuredDeliveryAttribute));
        /// <summary>
        /// Keeps track of an object.  Used for tracing to correlate where exceptions were thrown.
        /// </summary>
        protected static string objectId = string.Empty;
        #endregion
    } // class AssuredDeliveryAttribute
} // namespace IBM.WMQ.WCF
