using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Runtime.InteropServices;
using IBM.WMQ;
using IBM.WMQ.PCF;
using IBM.WMQMonitor;

namespace runmqdnm
{
  // Define a Guid for the class 

  [Guid("552B3311-F5DD-11D8-8EEC-000255194318")]

  //-------------------------------------------------------------
  // This class defines the interface of RUNMQDNM for non tran
  //-------------------------------------------------------------

  public class DotNetMonitorNonTran : DotNetMonitorBaseObject,IDotNetMonitor 
  {
    private const string sccsid    = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=basedotnet/runmqdnm/pc/winnt/DotNetMonitorNonTran.cs";
    /// <summary>
    /// Timeout value in milliseconds for distributed transactions; nothing in this class reads it.
    /// </summary>
    private const int AMQ_DTC_TIMEOUT = 30000;

    private DotNetMonitorApp    appInstance;
    private Type                classRef;
    private string              qmName;
    private string              queueName;
    private int                 timeout;
    private int                 loopTimeout;
    private int                 loopCount;
    private string              param;
    private int                 threadID;
    private int                 backoutThreshold;
    private string              backoutQueueName  = null;
    private string              deadQueueName     = null;
    private bool                triggered;
    /// <summary>
    /// By default gets are under syncpoint, so a failed handler's message is backed out and
    /// returned to the queue.
    /// </summary>
    private int                 gmoOptions        = MQC.MQGMO_SYNCPOINT;
    /// <summary>
    /// By default puts pass all context; ProcessQueue and ProcessBadMessage derive their open
    /// options from this value.
    /// </summary>
    private int                 pmoOptions        = MQC.MQPMO_PASS_ALL_CONTEXT;
    private MQQueue             inputQueue;

    // For retriable event
    private System.Threading.ManualResetEvent completeEvent;

    // AppInstance
    public DotNetMonitorApp AppInstance
    {   get    { return appInstance; }
        set    { appInstance = value; }
    }

    // ThreadID
    public int ThreadID
    {   get    { return threadID; }
        set    { threadID = value; }
    }

    // ClassRef
    public Type ClassRef
    {   get    { return classRef; }
        set    { classRef = value; }
    }

    // Param
    public string Param
    {   get    { return param; }
        set    { param = value; }
    }

    // CompleteEvent
    public System.Threading.ManualResetEvent CompleteEvent
    {   get    { return completeEvent; }
        set    { completeEvent = value; }
    }

    // QMgrName
    public string QMgrName
    {   get    { return qmName; }
        set    { qmName = value; }
    }

    // QueueName
    public string QueueName
    {   get    { return queueName; }
        set    { queueName = value; }
    }

    // Timeout
    public int Timeout
    {   get    { return timeout; }
        set    { timeout = value; }
    }

    // LoopTimeout
    public int LoopTimeout
    {   get    { return loopTimeout; }
        set    { loopTimeout = value; }
    }

    // LoopCount
    public int LoopCount
    {   get    { return loopCount; }
        set    { loopCount = value; }
    }

    // Triggered
    public bool Triggered
    {   get    { return triggered; }
        set    { triggered = value; }
    }

    // BackoutThreshold
    public int BackoutThreshold
    {   get    { return backoutThreshold; }
        set    { backoutThreshold = value; }
    }

    // BackoutQueueName
    public string BackoutQueueName
    {   get    { return backoutQueueName; }
        set    { backoutQueueName = value; }
    }

    // DeadQueueName
    public string DeadQueueName
    {   get    { return deadQueueName; }
        set    { deadQueueName = value; }
    }

    // GMOOptions
    public int GMOOptions
    {   get    { return gmoOptions; }
        set    { gmoOptions = value; }
    }

    // PMOOptions
    public int PMOOptions
    {   get    { return pmoOptions; }
        set    { pmoOptions = value; }
    }

    // InputQueue
    public MQQueue InputQueue
    {   get    { return inputQueue; }
        set    { inputQueue = value; }
    }

    //------------------------------------------------------------------
    // This function processes messages until no message arrives
    // within the timeout, or an error ends the monitor.
    //------------------------------------------------------------------

    public void ProcessQueue()
    {
      bool   bRunning            = true;
      uint   retCode             = 0;
      MQQueueManager       qMgr  = null;
      MQQueue              queue = null;

      // Set the state to active
      AppInstance.SetThreadState(ThreadID, DotNetMonitorApp.state.ACTIVE);

      TrEntry(oxtRDMPROCESSQUEUENONTRAN);

      try
      {
        try 
        {
          // Input as queue default, plus inquire and fail-if-quiescing, so a quiescing queue
          // manager ends the get rather than hanging.
          int openOptions = MQC.MQOO_FAIL_IF_QUIESCING | MQC.MQOO_INQUIRE | MQC.MQOO_INPUT_AS_Q_DEF;

          // Connext to queue manager
          qMgr = new MQQueueManager(QMgrName);

          // ContextReferences are used for outgoing messages so we need 
          // all or identity context if they are passed.
          if ((PMOOptions & MQC.MQPMO_PASS_IDENTITY_CONTEXT) != 0 ||
              (PMOOptions & MQC.MQPMO_PASS_ALL_CONTEXT) != 0)
          {
            // Passing context on a put needs the input queue opened with save-all-context, or the
            // later ContextReference has nothing to pass.
            openOptions |= MQC.MQOO_SAVE_ALL_CONTEXT;
          }
          
          // Open queue
          queue = qMgr.AccessQueue(QueueName, openOptions);

          // Published before the loop so ProcessBadMessage can use it as the context reference.
          InputQueue = queue;

          // A loop count of zero tells ProcessMessage that this is the first get, where the
          // timeout is reduced and the state set to GETTING.
          loopCount = 0;
          while (bRunning)
          {
            // Keep track of what some variables are referencing
            InternalDotNetMonitorNonTran imInstance = new InternalDotNetMonitorNonTran();
            imInstance.Parent = this;

            // Process any messages on the queue! 
            try
            {
              imInstance.ProcessMessage(qMgr, queue);
            }
            catch (DotNetMonitorException dnme)
            {
              // Values filled in for the message inserts before display.
              dnme.intValue = BackoutThreshold;
              dnme.strValue1 = QMgrName;
              dnme.strValue2 = QueueName;
              dnme.DisplayMessage();
              // Just start processing the next message!
              if (dnme.exceptionType != DotNetMonitorBaseObject.rdmRC_BAD_MESSAGE_SUCCESS)
              {
                // Only a bad message that was successfully moved lets the loop continue; any other
                // monitor exception ends the thread.
                throw;
              }
            }
            catch (MQException mqe)
            {
              switch (mqe.ReasonCode)
              {
                case MQC.MQRC_NO_MSG_AVAILABLE:
                  // An empty queue within the wait interval is the normal end of the loop, not an
                  // error.
                  bRunning = false;
                  break;
                case MQC.MQRC_FORMAT_ERROR:
                  // With no backout threshold, a format error cannot be routed away, so it ends
                  // the monitor instead of repeating forever.
                  if (BackoutThreshold == 0)
                  {
                    throw;
                  }
                  // Just start processing the next message!
                  break;
                default:
                  throw;
              }
            }
            // The loop count is only incremented when another get will follow, so it still counts
            // completed passes on exit.
            if (bRunning)
            {
              AppInstance.SetThreadState(ThreadID, DotNetMonitorApp.state.LOOPING);
              loopCount += 1;
            }
          }
        }
        // Handle exceptions which may be thrown from ProcessMessage or the opening/declaring code
        catch (DotNetMonitorException dnme)
        {
          // applicationRC is a static shared by all threads; the last thread to fail sets the
          // value reported.
          applicationRC = 0x7047;
          retCode = dnme.exceptionType;
        }
        catch (MQException mqe)
        {
          switch (mqe.ReasonCode)
          {
            case MQC.MQRC_CONNECTION_BROKEN:
              applicationRC = 0x7028;
              // When the connection is gone, clearing the reference skips the close, which would
              // fail; the disconnect is still attempted.
              queue = null;
              break;
            case MQC.MQRC_Q_MGR_STOPPING:
              applicationRC = 0x7031;
              queue = null;
              break;
            // A quiescing queue manager keeps the queue reference so the queue is closed normally.
            case MQC.MQRC_Q_MGR_QUIESCING:
              applicationRC = 0x7031;
              break;
            // Get-inhibited leaves applicationRC unchanged, but the non-zero reason still marks
            // the thread ENDED.
            case MQC.MQRC_GET_INHIBITED:
              break;
            default:
              applicationRC = 0x7047;

              CommonServices.SetValidInserts();
              CommonServices.ArithInsert1 = (uint)mqe.ReasonCode;
              CommonServices.DisplayMessage((String)(QMgrName), rdmRC_UNEXPECTED_ERROR, 32u);

              // Display unexpected exception message to monitor on stdout
              CommonServices.DisplayMessage((String)(QMgrName), rdmRC_UNEXPECTED_ERROR, 0xF0000010u);
              break;
          }
          // Any MQ reason becomes the return code, so only a clean loop exit leaves the thread
          // INACTIVE.
          retCode = (uint)mqe.ReasonCode;
        }
        catch (Exception e)
        {
          // Handle unexpected C# exceptions
          applicationRC = 0x7047;
          retCode = rdmRC_UNEXPECTED_EXCEPTION;
          DotNetMonitorBaseObject.DisplayUnexpectedException(e);
          DotNetMonitorBaseObject.TrException(oxtRDMPROCESSQUEUENONTRAN, e);
        }
      }
      finally
      {
        // Close the queue and disconnect the queue manager (if still connected)
        try
        {
          if (queue != null)
          {
            queue.Close();
          }
          if (qMgr != null)
          {
            qMgr.Disconnect();
          }
        }
        catch (Exception e)
        {
          // A failure while closing overrides the earlier return code, so the thread ends in
          // ENDED.
          applicationRC = 0x7047;
          retCode = rdmRC_UNEXPECTED_EXCEPTION;
          DotNetMonitorBaseObject.TrException(oxtRDMPROCESSQUEUENONTRAN, e);
        }
        // Set the state and ready to end
        if (retCode == 0)
        {
          AppInstance.SetThreadState(ThreadID, DotNetMonitorApp.state.INACTIVE);
        }
        else
        {
          AppInstance.SetThreadState(ThreadID, DotNetMonitorApp.state.ENDED);
        }
        TrExit(oxtRDMPROCESSQUEUENONTRAN, retCode);
        // Signalled last, after the thread state is set, so a waiter sees the final state.
        CompleteEvent.Set();
      }
    }

    /*---------------------------------------------------------------------------------*/
    /* Public Class DotNetMonitorNonTran.InternalDotNetMonitorNonTran                 */
    /*                                                                                 */
    /* A wrapper for some methods and data used by DotNetMonitorNonTran                */
    /*---------------------------------------------------------------------------------*/
    [Guid("552B3312-F5DD-11D8-8EEC-000255194318")]

    public class InternalDotNetMonitorNonTran : DotNetMonitorBaseObject
    {
      private const string sccsid    = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=basedotnet/runmqdnm/pc/winnt/DotNetMonitorNonTran.cs";

      // parent
      private DotNetMonitorNonTran parent;

      // Parent
      public DotNetMonitorNonTran Parent
      {   get    { return parent; }
          set    { parent = value; }
      }

      /*-----------------------------------------------------------------*/
      /* Function: ProcessBadMessage (private)                           */
      /*                                                                 */
      /* Moves a bad message to the backout or dead queue                */
      /*-----------------------------------------------------------------*/
      private int ProcessBadMessage(MQQueueManager qm, MQMessage message, bool bUnderSyncpoint, bool tryBackoutQueue, int badReason)
      {
        int             openCommon      = (int)MQC.MQOO_OUTPUT;
        MQQueue         bOQueue         = null;
        MQQueue         dOQueue         = null;
        int             bMessageDestination = 0;

        TrEntry(oxtRDMPROCESSBADMESSAGENONTRAN);

        try
        {
          //--------------------------------------------------------------
          // Have a go at putting the bad message to our backout queue
          //--------------------------------------------------------------

          MQPutMessageOptions pMO = new MQPutMessageOptions();
          // The context reference and open options below depend on these options, so they must be
          // set first.
          pMO.Options = Parent.PMOOptions;

          if (bUnderSyncpoint)
          {
            // Put under the same unit of work as the get, so moving the message and removing it
            // from the input queue commit or back out together.
            pMO.Options |= MQC.MQPMO_SYNCPOINT;
          }

          // ContextReference is only used if the PMO_PASS_IDENTITY_CONTEXT or PMO_PASS_ALL_CONTEXT
          // options have been explicity set (ie via override options).
          pMO.ContextReference = Parent.InputQueue;
    
          // Identity context is checked first; when both options are set, only pass-identity is
          // added to the open options.
          if ((Parent.PMOOptions & MQC.MQPMO_PASS_IDENTITY_CONTEXT) != 0)
          {
            openCommon |= MQC.MQOO_PASS_IDENTITY_CONTEXT;
          }
          else if ((Parent.PMOOptions & MQC.MQPMO_PASS_ALL_CONTEXT) != 0)  
          {
            openCommon |= MQC.MQOO_PASS_ALL_CONTEXT;
          }
          else
          {
            // Without a pass-context option the context reference is cleared so the put does not
            // refer to the input queue.
            pMO.ContextReference = null;
          }
 
      
          //--------------------------------------------------------------
          // If we are trying the backout queue, check whether the
          // backout queue is the same as the dead queue and trace it
          //--------------------------------------------------------------
          if ((tryBackoutQueue == true) && (Parent.BackoutQueueName != null) && 
              (Parent.DeadQueueName != null) && 
              (Parent.BackoutQueueName.Equals(Parent.DeadQueueName)))
          {
            // Traced only; the put still goes to the backout queue and is not repeated on the dead
            // queue.
            DotNetMonitorBaseObject.TrText(oxtRDMPROCESSBADMESSAGENONTRAN, 
                                           "Specified backout queue is dead queue '" +
                                           Parent.BackoutQueueName + "'");
          }

          //--------------------------------------------------------------
          // if backout queue specified, try that first
          //--------------------------------------------------------------
          if ((tryBackoutQueue == true) && bMessageDestination == 0 && Parent.BackoutQueueName != null)
          {
            try
            {
              // Open backout queue
              bOQueue = qm.AccessQueue(Parent.BackoutQueueName, openCommon);
    
              // Add message to backout queue
              bOQueue.Put(message, pMO);
              bMessageDestination = 1;
            }
            catch (MQException mqe)
            {
              if (mqe.ReasonCode == MQC.MQRC_CONNECTION_BROKEN ||
                  mqe.ReasonCode == MQC.MQRC_Q_MGR_STOPPING)
              {
                // The connection is gone, so the close in the finally block is skipped for this
                // queue.
                bOQueue = null;
              }
              // Carry on and try putting on dead queue
              DotNetMonitorBaseObject.TrException(oxtRDMPROCESSBADMESSAGENONTRAN, mqe);
            }
            catch (Exception e)
            {
              // Carry on and try putting on dead queue
              DotNetMonitorBaseObject.TrException(oxtRDMPROCESSBADMESSAGENONTRAN, e);
            }
          }

          //--------------------------------------------------------------
          // if it hasn't got to the backout queue, try the dead queue
          //--------------------------------------------------------------
          if ((bMessageDestination == 0) && Parent.DeadQueueName != null)
          {
            try
            {
              // The body is read into a buffer sized by DataLength so it can follow the
              // dead-letter header written below.
              byte[]          message_data    = new byte[message.DataLength];
              MQMessage       dMessage        = new MQMessage();
          
              // Open dead queue
              dOQueue = qm.AccessQueue(Parent.DeadQueueName, openCommon);
              // Read the message body
              message.ReadFully(ref message_data);
              // Copy properties to dead message
              dMessage.CharacterSet = qm.CharacterSet;
              // The fields below are written in dead-letter header order: fixed width names (48),
              // put application name (28), date (8) and time (8).
              dMessage.Format = MQC.MQFMT_DEAD_LETTER_HEADER;
              
              // Write a DLQ Header for the message
              dMessage.WriteString ("DLH ");                     // StrucId
              dMessage.WriteInt4 ((int)MQC.MQDLH_VERSION_1);     // Version
              dMessage.WriteInt4 (badReason);                    // Reason
              // Names longer than 48 characters are not cut here, so they would widen the header.
              dMessage.WriteString (Parent.QueueName.PadRight(48, ' ')); //When getting a message from a queue, name of the queue
              dMessage.WriteString (Parent.QMgrName.PadRight(48, ' ')); // Name of the QMGR
              dMessage.WriteInt4 (message.Encoding);             // Encoding
              dMessage.WriteInt4 (message.CharacterSet);         // CodedCharacterSetId
              dMessage.WriteString (message.Format);             // Format
              //PutAppType
              dMessage.WriteInt4 (MQC.MQAT_WINDOWS_NT);
              // The location is padded to 28 characters, or only its last 28 characters are kept,
              // so the field is always 28 wide.
              if (Parent.AppInstance.RunmqdnmLocation.Length < 28)
              {
                dMessage.WriteString(
                  Parent.AppInstance.RunmqdnmLocation.PadRight(28, ' '));
              }
              else
              {
                dMessage.WriteString(Parent.AppInstance.RunmqdnmLocation.Substring(Parent.AppInstance.RunmqdnmLocation.Length - 28));
              }
              // PutDate & PutTime
              {
                // UTC timestamp: YYYYMMDD then HHMMSS plus tenths and hundredths, e.g.
                // 12:34:56.789 gives "12345678".
                DateTime timeNow = System.DateTime.UtcNow;
                dMessage.WriteString(timeNow.Year.ToString());
                dMessage.WriteString(timeNow.Month.ToString().PadLeft(2, '0'));
                dMessage.WriteString(timeNow.Day.ToString().PadLeft(2, '0'));
                dMessage.WriteString(timeNow.Hour.ToString().PadLeft(2, '0'));
                dMessage.WriteString(timeNow.Minute.ToString().PadLeft(2, '0'));
                dMessage.WriteString(timeNow.Second.ToString().PadLeft(2, '0'));
                // Handle tenths and hundreths
                int hundredths, tenths;
                // Millisecond 789 gives tenth 7 and hundredth 8; each is a single digit.
                tenths = (( timeNow.Millisecond % 1000 ) / 100 );
                hundredths = (( timeNow.Millisecond % 100 ) / 10);
                dMessage.WriteString(tenths.ToString().PadLeft(1, '0'));
                dMessage.WriteString(hundredths.ToString().PadLeft(1, '0'));
              }
              // Copy the message data
              dMessage.Write(message_data);
    
              // Add message to dead queue
              dOQueue.Put(dMessage, pMO);
              bMessageDestination = 2;
            }
            catch (MQException mqe)
            {
              if (mqe.ReasonCode == MQC.MQRC_CONNECTION_BROKEN ||
                  mqe.ReasonCode == MQC.MQRC_Q_MGR_STOPPING)
              {
                dOQueue = null;
              }
              DotNetMonitorBaseObject.TrException(oxtRDMPROCESSBADMESSAGENONTRAN, mqe);
            }
            catch (Exception e)
            {
              DotNetMonitorBaseObject.TrException(oxtRDMPROCESSBADMESSAGENONTRAN, e);
            }
          }
        }
        finally
        {
          // Closedown and clean up
          if (bOQueue != null)
          {
            bOQueue.Close();
          }
          if (dOQueue != null)
          {
            dOQueue.Close();
          }
          TrExit(oxtRDMPROCESSBADMESSAGENONTRAN);
        }
        // Returns where the message went; the queues have already been closed in the finally
        // block.
        return bMessageDestination;
      }

      /// <summary>
      /// Works out whether the get took part in a unit of work. Syncpoint wins over no-syncpoint,
      /// and syncpoint-if-persistent depends on the message persistence. A null message or null
      /// options gives false.
      /// </summary>
      private bool WasItUnderSyncpoint(MQMessage message, MQGetMessageOptions gmo)
      {
        bool            bUnderSyncpoint = false;

        if ((message != null) && (gmo != null))
        {
          if ((gmo.Options & MQC.MQGMO_SYNCPOINT) != 0)   
          {
            bUnderSyncpoint = true;
          }
          else if ((gmo.Options & MQC.MQGMO_NO_SYNCPOINT) != 0)
          {
            bUnderSyncpoint = false;
          }
          else if ((gmo.Options & MQC.MQGMO_SYNCPOINT_IF_PERSISTENT) != 0)
          {
            if (message.Persistence == MQC.MQPER_PERSISTENT)   
            {
              bUnderSyncpoint = true;
            }
            else
            {
              bUnderSyncpoint = false;
            }
          }
        }
        return bUnderSyncpoint;
      }

      //----------------------------------------------------------
      // Function:    ProcessMessage (public)
      //
      // This function processes one message from the queue.
      //----------------------------------------------------------
      public void ProcessMessage(MQQueueManager qm, MQQueue queue)
      {
        TrEntry(oxtRDMPROCESSMESSAGENONTRAN);
        MQMessage               qMessage            = null;
        MQGetMessageOptions     gMO                 = null;
        int                     bMessageDestination = 0;

        try
        {
          qMessage = new MQMessage();
          gMO = new MQGetMessageOptions();

          gMO.WaitInterval = Parent.Timeout;

          // A zero timeout means do not wait; any other value waits up to that interval.
          if (gMO.WaitInterval == 0)
          {
            gMO.Options = Parent.GMOOptions | MQC.MQGMO_NO_WAIT;
          }
          else
          {
            gMO.Options = Parent.GMOOptions | MQC.MQGMO_WAIT;
          }

          if (Parent.LoopCount == 0)
          {
            // On the first pass an unlimited or over-long timeout is reduced to the loop timeout;
            // this affects the next get, since gMO already holds the old value.
            if (Parent.Timeout == MQC.MQWI_UNLIMITED || Parent.Timeout > Parent.LoopTimeout)
            {
              Parent.Timeout = Parent.LoopTimeout;
            }
            Parent.AppInstance.SetThreadState(Parent.ThreadID, DotNetMonitorApp.state.GETTING);
          }

          //----------------------------------------------------------
          // This is the wait on the queue for a message to arrive 
          // (with a MQRC_NO_MSG_AVAILABLE escape clause). 
          //----------------------------------------------------------
          queue.Get(qMessage, gMO);
          Parent.AppInstance.SetThreadState(Parent.ThreadID, DotNetMonitorApp.state.PROCESSING);

          //----------------------------------------------------------
          // if BackoutThreshold is set and message backout count indicates exceeds threashold, handle it
          //----------------------------------------------------------
          if (Parent.BackoutThreshold != 0 
              && qMessage.BackoutCount >= Parent.BackoutThreshold)
          { 
            // If it has been under syncpoint, it may have been chasing itself round the loop
            // where the backout count increments even if it has been backed out
            bool bUnderSyncpoint = WasItUnderSyncpoint(qMessage, gMO);
           
            bMessageDestination = ProcessBadMessage(qm, 
                                                    qMessage, 
                                                    bUnderSyncpoint, 
                                                    true, 
                                                    MQC.MQRC_BACKED_OUT);
            if (bMessageDestination == 0)
            {
              // Neither queue accepted the message; the exception leads to a backout, so the
              // message returns to the input queue.
              throw new DotNetMonitorException(rdmRC_BAD_MESSAGE_FAILURE);
            }
          }
          else
          {
            //----------------------------------------------------------
            // invoke trigger class with the message
            //----------------------------------------------------------

            IMQObjectTrigger innerInstance = (IMQObjectTrigger)Parent.ClassRef.InvokeMember(
                                                          null,
                                                          BindingFlags.CreateInstance | 
                                                          BindingFlags.DeclaredOnly | 
                                                          BindingFlags.Instance | 
                                                          BindingFlags.Public | 
                                                          BindingFlags.NonPublic,
                                                          null,
                                                          null,
                                                          null);
          
            Parent.AppInstance.SetThreadState(Parent.ThreadID, DotNetMonitorApp.state.EXECUTING);
            innerInstance.Execute(qm, queue, qMessage, Parent.Param);
            Parent.AppInstance.SetThreadState(Parent.ThreadID, DotNetMonitorApp.state.PROCESSING);
          }

          //----------------------------------------------------------
          // All OK, commit everything
          //----------------------------------------------------------
          qm.Commit();
        }
        catch (MQException e)
        { 
          // Writing message to trace file if an exception occurs and 
          // the thread state is EXECUTING.
          if (Parent.AppInstance.GetThreadState(Parent.ThreadID) == DotNetMonitorApp.state.EXECUTING)
          {
            DotNetMonitorBaseObject.TrText(oxtRDMPROCESSMESSAGENONTRAN, 
                                           "Exception thrown whilst executing '" + e.Message + "'");
          }

          // Backout is skipped when the connection is broken or stopping, since the call would
          // fail and replace the original exception.
          if ((e.ReasonCode != MQC.MQRC_Q_MGR_STOPPING) &&
              (e.ReasonCode != MQC.MQRC_CONNECTION_BROKEN) &&
              (e.ReasonCode != MQC.MQRC_CONNECTION_QUIESCING))
          {
            qm.Backout();
          }
          throw;
        }
        catch (Exception e)
        {
          // Writing message to trace file if an exception occurs and 
          // the thread state is EXECUTING.
          if (Parent.AppInstance.GetThreadState(Parent.ThreadID) == DotNetMonitorApp.state.EXECUTING)
          {
            DotNetMonitorBaseObject.TrText(oxtRDMPROCESSMESSAGENONTRAN, 
                                           "Exception thrown whilst executing '" + e.Message + "'");
          }

          qm.Backout();
          throw;
        }
        finally
        {
          // Client object will be destroyed on exit - no need to explicitly 
          // destroy it 
          TrExit(oxtRDMPROCESSMESSAGENONTRAN);
          // Throw exceptions if and BAD MESSAGE was back up
          if (bMessageDestination > 0)
          {
            DotNetMonitorException e = new DotNetMonitorException(rdmRC_BAD_MESSAGE_SUCCESS);
            switch (bMessageDestination)
            {
              case 1:
                // strValue3 carries the name of the queue the message was moved to, for the
                // displayed message.
                e.strValue3 = Parent.BackoutQueueName;
                break;
              case 2:
                e.strValue3 = Parent.DeadQueueName;
                break;
            }
            throw e;
          }
        }
      }
    } // end of class InternalDotNetMonitorNonTran
  }
}
