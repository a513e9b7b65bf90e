/*
 * Handles replying to one request that a reply channel has received. The constructor converts the
 * request's details into reply details, refuses requests with no reply destination, and opens the
 * parent's connection manager. A reply runs on this context's own AsyncIOHelper: it sends to the
 * reply details and commits the parent's local transaction context if there is one. If the send
 * fails, the channel is faulted and the transaction rolled back when the connection broke;
 * otherwise the transaction is marked for a forced commit. Close and Abort settle the transaction
 * context, then close the connection manager at most once.
 */
using System;
using System.Text;



namespace IBM.XMS.WCF
{
  using System;
  using System.ServiceModel;
  using System.ServiceModel.Channels;
  using IBM.XMS;



  internal class XmsRequestContext : RequestContext
  {
    /// <summary>
    /// The reply channel that produced the request. It supplies the encoder, buffer manager,
    /// connection manager and local transaction context, and it is faulted when a reply finds the
    /// connection broken.
    /// </summary>
    private XmsReplyChannel parent_;

    private BufferManager bufferManager_;
    private MessageEncoder encoder_;
    /// <summary>
    /// A helper owned by this context alone, created and opened in the constructor and used only
    /// for replies.
    /// </summary>
    private AsyncIOHelper asyncIOHelper_;

    private Message wcfRequestMsg_;
    /// <summary>
    /// Holds the reply details produced by ConvertToReply, not the request details as received;
    /// every reply is sent with these.
    /// </summary>
    private XmsMessageDetails wcfRequestMsgDetails_;
    private IConnectionManager xmsConnectionManager_;
    /// <summary>
    /// Set to true after the connection manager is opened and cleared before it is closed, so Close
    /// and Abort close it only once between them.
    /// </summary>
    private bool xmsConnectionManagerActive_;

    /// <summary>
    /// Copied from the parent and null when there is no local transaction. It is set back to null
    /// after Complete, so a second Close or Abort skips it.
    /// </summary>
    private LocalTransactionManager.TransactionContext localTxContext_;
    /// <summary>
    /// Set when a reply send fails without a broken connection; it makes Close and Abort commit the
    /// transaction instead of leaving it uncommitted or rolling it back.
    /// </summary>
    private bool forceCommit_;




    private static readonly TraceHelper trace_ =
                                              new TraceHelper (typeof (XmsRequestContext));




    internal XmsRequestContext (XmsReplyChannel replyChannel,
                                Message wcfRequestMsg,
                                XmsMessageDetails wcfRequestMsgDetails)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry ("<init>XmsRequestContext(XmsReplyChannel,Message" +
                      ",XmsMessageDetails)", new Object[]
                                           {replyChannel, wcfRequestMsg,
                                            wcfRequestMsgDetails});
      }

      // Missing arguments are reported under WCF008001.
      if (replyChannel == null || wcfRequestMsg == null ||
          wcfRequestMsgDetails == null)
      {
        FFDCHelper.WriteFFST ("XmsRequestContext.constructor",
                              "WCF008001", this,
                              new Object[]{replyChannel, wcfRequestMsg,
                                    wcfRequestMsgDetails});
      }

      this.parent_ = replyChannel;

      encoder_ = this.parent_.Encoder;
      localTxContext_ = this.parent_.LocalTxContext;
      bufferManager_ = this.parent_.BufferManager;
      xmsConnectionManager_ = this.parent_.ConnectionManager;
      asyncIOHelper_ = new AsyncIOHelper (0);
      asyncIOHelper_.Open ();
      wcfRequestMsg_ = wcfRequestMsg;
      forceCommit_ = false;

      if (encoder_ == null || bufferManager_ == null ||
                  xmsConnectionManager_ == null)
      {
        FFDCHelper.WriteFFST ("XmsRequestContext.constructor",
                              "WCF008004", this,
                              new Object[]{encoder_, bufferManager_,
                                    xmsConnectionManager_});
      }

      // If the converted details carry no destination, a CommunicationException naming the
      // parent's via URI is thrown. This happens before the connection manager is opened, so there
      // is nothing to close.
      wcfRequestMsgDetails_ = wcfRequestMsgDetails.ConvertToReply ();

      if (!wcfRequestMsgDetails_.DestinationSet)
      {
        Exception exc_ = ExceptionHelper.Create (typeof (CommunicationException),
                                                "NO_REPLY_DEST_WCFCH0303",
                                                new Object[]
                                                    {this.parent_.Via.OriginalString},
                                                trace_, this);

        if (trace_.EntryEnabled)
        {
          trace_.throwBlock ("<init>XmsRequestContext(XmsReplyChannel,Message" +
                             ",XmsMessageDetails)", exc_);
        }

        throw exc_;
      }

      // Every context that is constructed successfully opens the connection manager, and that
      // context's Close or Abort closes it again.
      xmsConnectionManager_.Open ();
      xmsConnectionManagerActive_ = true;


      if (trace_.EntryEnabled)
      {
        trace_.Exit ("<init>XmsRequestContext(XmsReplyChannel,Message" +
                     ",XmsMessageDetails)");
      }
    }



    public override Message RequestMessage
    {
      get
      {
        return this.wcfRequestMsg_;
      }
    }



    /// <summary>
    /// The transaction is settled first: it is committed if a forced commit is pending and rolled
    /// back otherwise. Then pending replies are aborted and the connection manager is closed with
    /// false.
    /// </summary>
    public override void Abort ()
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry ("Abort()");
      }

      if (localTxContext_ != null)
      {
        if (forceCommit_)
        {
          localTxContext_.Commit ();
        }
        else
        {
          localTxContext_.Rollback ();
        }

        localTxContext_.Complete ();
        localTxContext_ = null;
      }

      Exception abortExc_ = ExceptionHelper.Create (typeof (CommunicationObjectAbortedException),
                                                   "CHANNEL_ABORTED_WCFCH0330",
                                                   new Object[]{this.parent_.Via.OriginalString},
                                                   trace_, null);

      this.asyncIOHelper_.Abort (abortExc_);

      if (xmsConnectionManagerActive_)
      {
        xmsConnectionManagerActive_ = false;
        xmsConnectionManager_.Close (false);
      }

      if (trace_.EntryEnabled)
      {
        trace_.Exit ("Abort()");
      }
    }



    /// <summary>
    /// Closing without a timeout waits indefinitely by passing TimeSpan.MaxValue.
    /// </summary>
    public override void Close ()
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry ("Close()");
      }

      this.Close (TimeSpan.MaxValue);

      if (trace_.EntryEnabled)
      {
        trace_.Exit ("Close()");
      }
    }



    /// <summary>
    /// Waits for the helper to close before touching the transaction, so a reply still in progress
    /// commits first. Without a forced commit the context is completed with neither Commit nor
    /// Rollback. Any failure is rethrown as a communication exception tagged CLOSE.
    /// </summary>
    public override void Close (TimeSpan timeout)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry ("Close(TimeSpan)", new Object[]{timeout});
      }

      try
      {
        this.asyncIOHelper_.Close (timeout);

        if (localTxContext_ != null)
        {
          if (forceCommit_)
          {
            localTxContext_.Commit ();
          }

          localTxContext_.Complete ();
          localTxContext_ = null;
        }

        if (xmsConnectionManagerActive_)
        {
          xmsConnectionManagerActive_ = false;
          xmsConnectionManager_.Close (true);
        }
      }
      catch (Exception exc_)
      {
        if (trace_.EntryEnabled)
        {
          trace_.catchBlock ("Close(TimeSpan)", exc_);
        }

        ExceptionHelper.ThrowCommsException (OperationType.CLOSE, exc_,
                                            this.parent_.Via.OriginalString);
      }

      if (trace_.EntryEnabled)
      {
        trace_.Exit ("Close(TimeSpan)");
      }
    }



    /// <summary>
    /// A reply without a timeout waits indefinitely by passing TimeSpan.MaxValue.
    /// </summary>
    public override void Reply (Message message)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry ("Reply(Message)", new Object[]{message});
      }

      this.Reply (message, TimeSpan.MaxValue);

      if (trace_.EntryEnabled)
      {
        trace_.Exit ("Reply(Message)");
      }
    }



    /// <summary>
    /// Blocks until the queued reply operation ends; errors and timeouts are thrown from EndReply.
    /// </summary>
    public override void Reply (Message message, TimeSpan timeout)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry ("Reply(Message,TimeSpan)", new Object[]{message, timeout});
      }

      IAsyncResult result_;
      result_ = this.BeginReply (message, timeout, null, null);
      this.EndReply (result_);

      if (trace_.EntryEnabled)
      {
        trace_.Exit ("Reply(Message,TimeSpan)");
      }
    }



    public override IAsyncResult BeginReply (Message message,
                                      AsyncCallback callback, Object state)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry ("BeginReply(Message,AsyncCallback,object)",
                      new Object[]{message, callback, state});
      }

      IAsyncResult result_;

      result_ = this.BeginReply (message, TimeSpan.MaxValue, callback, state);

      if (trace_.EntryEnabled)
      {
        trace_.Exit ("BeginReply(Message,AsyncCallback,object)", result_);
      }

      return result_;
    }



    public override IAsyncResult BeginReply (Message message,
                                      TimeSpan timeout,
                                      AsyncCallback callback, Object state)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry ("BeginReply(Message,TimeSpan,AsyncCallback,object)",
                      new Object[]{message, timeout, callback, state});
      }

      ExceptionHelper.ValidateTimeout (timeout);

      AsyncIOOperation aioOperation_;
      aioOperation_ = new AsyncIOOperation (
       delegate (AsyncTimedResult ar, Object param)
         {
           if (trace_.EntryEnabled)
           {
             trace_.Entry ("AsyncIOOperation" +
                       "[BeginReply(Message,TimeSpan,AsyncCallback,object)]" +
                       "(AsyncTimedResult,object)",
                       new Object[]{ar, param});
           }

           // A null parameter is allowed through to Send; any other non-Message value is reported
           // under WCF008002.
           if (param != null && !(param is Message))
           {
             FFDCHelper.WriteFFST ("XmsRequestContext.BeginReply",
                                   "WCF008002", this,
                                   new Object[]{param});
           }

           Message replyMsg_ = (Message) param;
           bool xmsConnectionBroken_ = false;

           try
           {
             // The transaction is committed only after Send returns without error.
             xmsConnectionManager_.Send (replyMsg_, wcfRequestMsgDetails_,
                                        out xmsConnectionBroken_);

             if (localTxContext_ != null)
             {
               localTxContext_.Commit ();
             }

             ar.SetCompletedAsSuccess (null, false);
           }
           catch (Exception exc_)
           {
             if (trace_.EntryEnabled)
             {
               trace_.catchBlock ("AsyncIOOperation" +
                               "[BeginReply(Message,TimeSpan,AsyncCallback," +
                               "object)](AsyncTimedResult,object)", exc_);
             }

             // A broken connection faults the parent channel and rolls back the transaction. Any
             // other failure sets forceCommit_, so Close or Abort commits later. In both cases the
             // exception is stored as the failure.
             if (xmsConnectionBroken_)
             {
               /*
                * Trigger fault state
                */
               parent_.TriggerFaultState ();

               if (localTxContext_ != null)
               {
                 localTxContext_.Rollback ();
               }
             }
             else
             {
               if (localTxContext_ != null)
               {
                 forceCommit_ = true;
               }
             }

             ar.SetCompletedAsFailure (exc_, false);
           }

           if (trace_.EntryEnabled)
           {
             trace_.Exit ("AsyncIOOperation[BeginReply(Message,TimeSpan," +
                          "AsyncCallback,object)](AsyncTimedResult,object)");
           }
         }
                                               );

      IAsyncResult result_;

      // The reply message becomes the operation parameter, and EndReply gets it back to close it
      // on failure.
      result_ = asyncIOHelper_.BeginAsync (aioOperation_, message,
                                         AsyncIOHelper.RunMode.Concurrent,
                                         timeout, callback, state);

      if (trace_.EntryEnabled)
      {
        trace_.Exit ("BeginReply(Message,TimeSpan,AsyncCallback,object)",
                     result_);
      }

      return result_;
    }



    public override void EndReply (IAsyncResult result)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry ("EndReply(IAsyncResult)", new Object[]{result});
      }

      Exception exception_;
      string timeoutStr_;
      Object param_;

      asyncIOHelper_.EndAsync (result, out exception_, out timeoutStr_,
                              out param_);

      if (param_ != null && !(param_ is Message))
      {
        FFDCHelper.WriteFFST ("XmsRequestContext.BeginReply",
                              "WCF008003", this,
                              new Object[]{param_});
      }

      try
      {
        // The destination text is used only in error messages and is empty when there is no
        // destination.
        string toStr = (wcfRequestMsgDetails_.Destination == null ? "" :
                       wcfRequestMsgDetails_.Destination.ToString ());
        ExceptionHelper.CheckAsyncOpExceptionAndTimeout (OperationType.SEND,
                                                        exception_,
                                                        timeoutStr_, toStr);
      }
      catch
      {
        /*
         * Optimization - we probably did not process msg, so clear up its
         * contents so that the FlowControl routine shouldn't
         * allocate buffers.
         */
        if (param_ != null)
        {
          ((Message) param_).Close ();
        }
        // Rethrows the original exception after closing the reply message, if there is one.
        throw;
      }

      if (trace_.EntryEnabled)
      {
        trace_.Exit ("EndReply(IAsyncResult)");
      }
    }
  }
}
