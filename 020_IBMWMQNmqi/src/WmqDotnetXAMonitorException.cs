using System;
using static IBM.WMQ.CommonServices;

namespace IBM.WMQ.Nmqi
{
    /// <summary>
    /// Carries a message id and its inserts from the point of failure up to Main, where
    /// DisplayMessage prints them.
    /// </summary>
    internal class WmqDotnetXAMonitorException : Exception
    {
        private const string sccsid =
            "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=basedotnet/xamonitor/WmqDotnetXAMonitorException.cs";
        
        internal uint exceptionType;
        public int intValue;
        public string insert1;
        public string insert2;
        public string insert3;

        internal WmqDotnetXAMonitorException(uint type)
        {
            exceptionType = type;
        }

        // OverLoaded Constructors for handling int and string or both
        internal WmqDotnetXAMonitorException(uint type, Int32 valuehint) : this(type)
        {
            intValue = valuehint;
        }

        internal WmqDotnetXAMonitorException(uint type, String valuehint) : this(type)
        {
            insert1 = valuehint;
        }

        /// <summary>
        /// Sets insert1 through the single-string constructor, then insert2.
        /// </summary>
        internal WmqDotnetXAMonitorException(uint type, String valuehint1, String valuehint2) : this(type, valuehint1)
        {
            insert2 = valuehint2;
        }

        // Handle display of message with variables stored - uses the CommonService Classes from common to display the message
        // as sent from mqlocal
        public void DisplayMessage()
        {
            bool doTryHelp = false;
            // Runs before the switch so the inserts are set up before any case reads them.
            SetValidInserts();
            switch (exceptionType)
            {
                // Bare usage errors print nothing here; only the usage text is shown after the
                // switch.
                case MQDotnetXAMonitorTools.xadmRC_USAGE:

                    // Bad Parameter -> Display bad param and then try -c and exit.
                    doTryHelp = true;
                    break;
                case MQDotnetXAMonitorTools.xadmRC_MISSING_CMD_LINE_OPT:

                    // A required option wasn't present - Such as QMGR name. 
                    CommentInsert1 = insert1;
                    CommonServices.DisplayMessage(null, exceptionType, MQDotnetXAMonitorTools.xadmDisplay_DEFAULT);
                    doTryHelp = true;
                    break;

                // Start up/copyright message
                case MQDotnetXAMonitorTools.xadmMsg_MONITOR_STARTED:

                    DisplayCopyright();
                    CommonServices.DisplayMessage(null, exceptionType, MQDotnetXAMonitorTools.xadmDisplay_BLANK);
                    break;

                case MQDotnetXAMonitorTools.xadmMsg_MONITOR_ENDED:

                    DisplayCopyright();
                    CommonServices.DisplayMessage(null, exceptionType, MQDotnetXAMonitorTools.xadmDisplay_BLANK);
                    break;
                case MQDotnetXAMonitorTools.xadmRC_MONITOR_ALREADY_RUNNING:
                    // insert1 must hold the other process's id in decimal. If
                    // CheckIfAlreadyRunning found no other id, insert1 is empty and
                    // the parse below leaves the insert as zero.
                    uint otherProcessId;
                    UInt32.TryParse(insert1, out otherProcessId);
                    ArithInsert1 = otherProcessId;
                    CommonServices.DisplayMessage(null, exceptionType, MQDotnetXAMonitorTools.xadmDisplay_DEFAULT);
                    break;
                case MQDotnetXAMonitorTools.xadmRC_UNEXPECTED_CMD_LINE_OPT:

                    CommentInsert1 = insert1;
                    CommonServices.DisplayMessage(null, exceptionType, MQDotnetXAMonitorTools.xadmDisplay_DEFAULT);
                    doTryHelp = true;
                    break;
                
                case MQDotnetXAMonitorTools.xadmRC_INVALID_CMD_LINE_OPT:

                    CommentInsert1 = insert1;
                    CommentInsert2 = insert2;
                    CommonServices.DisplayMessage(null, exceptionType, MQDotnetXAMonitorTools.xadmDisplay_DEFAULT);
                    doTryHelp = true;
                    break;
            }

            // Usage and option errors finish with the usage message, shown once after the specific
            // message.
            if (doTryHelp)
                //Display Try Help message.
                CommonServices.DisplayMessage(null, MQDotnetXAMonitorTools.xadmRC_USAGE, MQDotnetXAMonitorTools.xadmDisplay_DEFAULT);
        }
    }
}
