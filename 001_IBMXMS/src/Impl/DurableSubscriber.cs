using System;
using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
    /// <summary>
    /// Durable topic consumer: on creation it finds, creates or re-creates the stored subscription
    /// named from the client id and subscription name, so its settings match this consumer's
    /// properties.
    /// </summary>
    class DurableSubscriber: TopicSubscriber
    {
        #region Private members

        /// <summary>
        /// States of the create loop. NotTried connects to an existing subscription only, TryCreate
        /// creates it first, RequestAlter deletes and then creates it, and Complete ends the loop.
        /// </summary>
        private enum CreateControl  { NotTried = 1, Complete, RequestAlter, TryCreate};
        private static readonly TraceComponent tc = Tr.Register(typeof(DurableSubscriber),
                                                       "XmsExternal",
                                                       "amqmxmsstd.NLS.CWSIAXMSMessages");

        #endregion Private members

        #region Constructors

        public DurableSubscriber(ISICoreConnection coreConn, Session session, ConsumerProperties props)
            : base(coreConn, session, props)
            {}

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Returns a consumer session on the durable subscription, creating or re-creating the
        /// subscription as needed. Broker exceptions surface as XMS exceptions, so callers see only
        /// client exception types.
        /// </summary>
        override protected IConsumerSession CreateCoreConsumerSession(ISICoreConnection coreConn,
                                                 ConsumerProperties props)
            {
                if(tc.EntryEnabled) Tr.Entry(tc, "CreateCoreConsumer()");
                try
                {
                    IConsumerSession consumerSession = null;
                    string clientId = props.ClientId;
                    string subName = props.SubName;
                    string durableSubHome = props.DurableSubscriptionHome;
                    // The core subscription name combines client id and subscription name, so the
                    // same subscription name under another client id names another subscription.
                    string coreId = XMSUtils.GetCoreDurableSubName(clientId, subName);
                    Destination destination = (Destination)props.Destination;

                    // props is already dereferenced above, so only the destination check can stop
                    // this block.
                    if(tc.DebugEnabled && (destination != null && props != null))
                    {
                        Tr.Debug(tc, "CreateCoreConsumerSession(): subscriptionName = "+coreId);
                        Tr.Debug(tc, "CreateCoreConsumerSession(): destName = "+destination.Name);
                        Tr.Debug(tc, "CreateCoreConsumerSession(): discriminator = "+destination.DestDiscrim);
                        Tr.Debug(tc, "CreateCoreConsumerSession(): selector = "+props.Selector);
                        Tr.Debug(tc, "CreateCoreConsumerSession(): readAhead = "+props.ReadAhead.ToString());
                        Tr.Debug(tc, "CreateCoreConsumerSession(): supportsMultiple = "+props.SupportsMultipleConsumers.ToString());
                        Tr.Debug(tc, "CreateCoreConsumerSession(): noLocal = "+props.NoLocal.ToString());
                        Tr.Debug(tc, "CreateCoreConsumerSession(): durableSubHome = "+durableSubHome);
                    }
                    // The XOR is false when both flags are equal, so this warns on both ON and
                    // both OFF. It only traces and never changes the properties passed on.
                    if(!(props.SupportsMultipleConsumers ^ props.ReadAhead))
                    {
                        if(props.SupportsMultipleConsumers)
                        {
                            Tr.Debug(tc, "WARNING: shareDurableSubs and readAhead are both ON.");
                            Tr.Debug(tc, "  This could lead to all messages being streamed to a single consumer.");
                            Tr.Debug(tc, "  which is inefficient.");
                        }
                        else
                        {
                            Tr.Debug(tc, "WARNING: shareDurableSubs and readAhead are both OFF.");
                            Tr.Debug(tc, "  This prevents the readAhead optimisation from taking place");
                            Tr.Debug(tc, "  to pass messages pre-emptively to the single consumer.");
                            Tr.Debug(tc, "  Performance would be improved if readAhead was DEFAULT or ON");
                        }
                    }

                    // The first pass tries to attach to an existing subscription without creating
                    // one.
                    CreateControl createControl = CreateControl.NotTried;
                    bool alterAttempted = false;

                    // Read before the loop, so every attempt uses the same address and selection
                    // criteria that the stored subscription is compared against.
                    ISIDestinationAddress destAddr =
                            destination.ConsumerSIDestinationAddress;
                    ISelectionCriteria selectionCriteria = null;
                    try
                    {
                        selectionCriteria =
                            SelectionCriteriaFactory.CreateSelectionCriteria(destination.DestDiscrim, props.Selector, SelectorDomain.JMS);
                    }
                    catch(SIErrorException e)
                    {
                        // A selector the factory rejects fails here, before any subscription is
                        // touched.
                        throw XMSErrUtils.NewException(typeof(XMSException),
 				                       "EXCEPTION_RECEIVED_CWSIA0221",
                                                       new Object[] { e, "DurableSubscriber.CreateCoreConsumerSession" },
                                                       e, this, tc,
                                                       "XMS_IMPL_67");
                    }

                    // Create and attempt to start a ConsumerSession on the durable subscription.
                    // This is a loop because if we are unable to do this is the expected way we
                    // need multiple attempts including altering and re-creating the durable
                    // subscription.
                    // It is important that we exit this loop in a timely and orderly way so we
                    // must handle it very carefully.
                    do
                    {
                        try
                        {
                            // Deletion comes before the create, so a subscription with stale
                            // settings is replaced rather than reused. Messages held by the old
                            // subscription go with it.
                            if(createControl == CreateControl.RequestAlter)
                            {
                                if(tc.DebugEnabled) Tr.Debug(tc, "CreateCoreConsumer(): Attempting to delete subscription: "+coreId);
                                // The subscription is altered by deleting it and creating it again
                                // with the current filter, noLocal and sharable properties.
                                coreConn.DeleteDurableSubscription(coreId, durableSubHome);
                                alterAttempted = true;
                                // Set before the create runs, so a mismatch thrown by the create
                                // or attach below reaches the catch in TryCreate state, where it
                                // is raised because the alter was already tried.
                                createControl = CreateControl.TryCreate;
                            }
                            // Also reached after a not-found, in which case only the create and
                            // attach run, with no delete.
                            if(createControl == CreateControl.TryCreate)
                            {
                                coreConn.CreateDurableSubscription(coreId,
                                                                   durableSubHome,
                                                                   destAddr,
                                                                   selectionCriteria,
                                                                   props.SupportsMultipleConsumers,
                                                                   props.NoLocal,
                                                                   /* messageCount not supported */null);
                            }
                            // At this point the subscription should exist
                        
                            // Create a core consumer for this subscription
                            consumerSession =
                                coreConn.CreateConsumerSessionForDurableSubscription(coreId,
                                                                                     durableSubHome,
                                                                                     destAddr,
                                                                                     selectionCriteria,
                                                                                     props.SupportsMultipleConsumers,
                                                                                     props.NoLocal,
                                                                                     Reliability.None,
                                                                                     props.ReadAhead,
                                                                                     Reliability.None,
                                                                                     /* enableMDBuffering not supported */false,
                                                                                     /* messageCount not supported */null);

                            // If we got this far then the CreateDurableSubscription and the 
                            // CreateConsumerSessionForDurableSubscription succeded
                            createControl = CreateControl.Complete;
                        }
                        catch(SIDurableSubscriptionMismatchException e)
                        {
                            // A mismatch in NotTried or TryCreate before any alter asks for one
                            // delete and recreate. A mismatch while still in RequestAlter means the
                            // delete itself failed, and a mismatch after the alter means the
                            // re-created subscription still differs, so the error is raised
                            // instead of looping forever.
                            if(createControl != CreateControl.RequestAlter && !alterAttempted)
                            {
 				                // We got an exception when we attempted pass in all of our information,
					            // however we do not know which element was wrong so we request that
					            // the subscription is altered.
                                createControl = CreateControl.RequestAlter;
                                if(tc.DebugEnabled)
                                {
                                    Tr.Debug(tc, "CreateCoreConsumerSession(): Exception received from CreateDurableSubscription"+e);
                                    Tr.Debug(tc, "CreateCoreConsumerSession(): Now try to alter the subscription.");
                                }
                            }
                            else
                            {
                                if(tc.DebugEnabled)
                                    Tr.Debug(tc, "SHOULDN'T HAVE GOT HERE, PLEASE REPORT/INVESTIGATE");
                                // The argument marker "(#1)" tells this throw site apart from the
                                // general one below in the trace.
                                throw XMSErrUtils.NewException(typeof(InvalidDestinationException),
                 				                               "EXCEPTION_RECEIVED_CWSIA0221",
                                                               new Object[] { e, "DurableSubscriber.CreateCoreConsumerSession (#1)" },
                                                               e, this, tc,
                                                               "XMS_IMPL_68");
                            }
                        }
                        catch(SIConnectionUnavailableException e)
                        {
                            // This Exception is thrown if the Conn is closed during this operation.
                            throw XMSErrUtils.NewException(typeof(IllegalStateException),
                                                           "CONN_CLOSED_CWSIA0222",
                                                           null,
                                                           e, this, tc, null);
                        }
                        catch(SIDestinationLockedException e)
                        {
                            // A locked destination is treated as a state error, not retried.
                            throw XMSErrUtils.NewException(typeof(IllegalStateException),
                                                           "DEST_LOCKED_CWSIA0223",
                                                           null,
                                                           e, this, tc, null);
                        }
                        catch(SIDurableSubscriptionNotFoundException)
                        {
                            // Not found in NotTried or RequestAlter moves on to a create. Not
                            // found right after a create falls back to NotTried, so the next pass
                            // attaches again. Another client deleting between calls can keep this
                            // cycling.
                            if(createControl != CreateControl.TryCreate)
                            {
                                if(tc.DebugEnabled) Tr.Debug(tc, "CreateCoreConsumerSession(): The durable subscription could not be found - create it.");
                                createControl = CreateControl.TryCreate;
                            }
                            else
                            {
                                if(tc.DebugEnabled) Tr.Debug(tc, "The durable subscription was not found after create. Resetting to NOT_TRIED");
                                createControl = CreateControl.NotTried;
                            }
                        }
                        catch(SINotAuthorizedException e)
                        {
                            // Authorization failure is reported as a SecurityException with no
                            // retry.
                            throw XMSErrUtils.NewException(typeof(SecurityException),
 				                                           "NOT_AUTH_CWSIA0224",
                                                           null,
                                                           e, this, tc, null);
                        }
                        catch(SISelectorSyntaxException e)
                        {
                            // A bad selector here is raised as InvalidSelectorException. Selector
                            // errors raised before the loop use the generic XMSException path
                            // above.
                            throw XMSErrUtils.NewException(typeof(InvalidSelectorException),
				                                           "BAD_SELECT_CWSIA0225",
                                                           null,
                                                           e, this, tc, null);
                        }
                        catch(SIDurableSubscriptionAlreadyExistsException)
                        {
                            // This is an odd one. It can only be thrown by the second of the 2
                            // method calls we are tying this time. It gets thrown when multiple
                            // clients are attempting to connect to an existing durable subscription.
                            // It happens because both of them can't find the subscription and try
                            // to create it - but it only works for one of them.
                            // To avoid long timeouts while the unsuccessful clients wait for
                            // consumers to close I catch and return to the top of the loop. The
                            // change should all clients now immediately switch to connecting to
                            // the subscription.
                            if(tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "CreateCoreConsumerSession(): Subscription already exists - this may be a timing issue with multiple clients");
                                Tr.Debug(tc, "CreateCoreConsumerSession(): since the firs time we tried to connect to it, it didn't exist!");
                                Tr.Debug(tc, "resetting create_state to NOT_TRIED");
                            }
                            // Another client created the subscription first, so the next pass
                            // attaches to it instead of creating it again.
                            createControl = CreateControl.NotTried;
                        }
                        catch(SINotPossibleInCurrentConfigurationException e)
                        {
                            if(tc.DebugEnabled)
                                Tr.Debug(tc, "The topicSpace is non-permanent or does not exist.");
                            // A topic space that is non-permanent or missing cannot hold a durable
                            // subscription, so retrying cannot succeed.
                            throw XMSErrUtils.NewException(typeof(XMSException),
                 				                           "BAD_TOPICSPACE_CWSIA0226",
                                                           null,
                                                           e, this, tc, null);
                        }
                        catch(SIException e)
                        {
                            // This must stay after every specific SIException catch above, or
                            // those handlers become unreachable.
                            throw XMSErrUtils.NewException(typeof(XMSException),
 				           "EXCEPTION_RECEIVED_CWSIA0221",
                                           new Object[] { e, "DurableSubscriberImpl.CreateCoreConsumer (#9)" },
                                           e, this, tc,
                                           "XMS_IMPL_68");
                        }
                    }
                    while(createControl != CreateControl.Complete);

                    if(tc.DebugEnabled) Tr.Debug(tc, "CreateCoreConsumer(): "+consumerSession);
                    // The loop only exits in Complete state, so this is the session from the last
                    // successful attach.
                    return consumerSession;
                }
                finally
                {
                    if(tc.EntryEnabled) Tr.Exit(tc, "CreateCoreConsumer()");
                }
            } // CreateCoreConsumerSession

        #endregion Methods

    }
}
