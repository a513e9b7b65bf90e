using System;
using System.Threading;
using IBM.WMQ;
using IBM.WMQMonitor;

namespace runmqdnm
{
    /// <summary>
    /// Interface summary description for IDotNetMonitor.
    /// </summary>
    interface IDotNetMonitor
    {
        /// Reference to root object
        DotNetMonitorApp AppInstance { get; set; }

        /// Object use to signal to root thread that worker
        /// thread has completed
        ManualResetEvent CompleteEvent { get; set; }

        /// Class reference to user exit dll
        System.Type ClassRef { get; set; }

        /* Mq queue manager name */
        string QMgrName { get; set; }

        /* Queue name monitored */
        string QueueName { get; set; }

        /* Timeout interval in ms */
        int Timeout { get; set; }

        /* Timeout interval in executing loop */
        int LoopTimeout { get; set; }

        /* User data string - passed back to user exit */
        string Param { get; set; }

        /* ID of monitoring thread object instance */
        int ThreadID { get; set; }

        /* Backout threshold */
        int BackoutThreshold { get; set; }

        /* Backout queue name */
        string BackoutQueueName { get; set; }

        /* Dead Letter queue name */
        string DeadQueueName { get; set; }

        /* Triggered queue */
        bool Triggered { get; set; }

        /*
         * Method called at thread execution
         */
        void ProcessQueue();

        /*
         * Get/Put message options
         */
        int GMOOptions { get; set; }
        /// <summary>
        /// Either pass-context flag makes the input queue open with save-all-context, and the same
        /// flag decides which context the backout and dead-letter puts pass on.
        /// </summary>
        int PMOOptions { get; set; }

    }
}
