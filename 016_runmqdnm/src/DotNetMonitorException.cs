using System;

using IBM.WMQ;

namespace runmqdnm
{
    /// <summary>
    /// A .NET exception class for the DotNetMonitor. This class can be thrown (the exception
    /// type is then used to determine the error message to be displayed) or it can be displayed
    /// directly using the DisplayMessage() method.
    /// </summary>
    class DotNetMonitorException : Exception
    {
        internal uint   exceptionType;
        public   int    intValue;
        public   string strValue1;
        public   string strValue2;
        public   string strValue3;

        /// <summary>
        /// The type must be one of the rdmRC constants, because DisplayMessage switches on it.
        /// </summary>
        internal DotNetMonitorException(uint type)
        {
            exceptionType = type;
        }

        internal DotNetMonitorException(uint type, int valuehint) : this(type)
        {
            intValue = valuehint;
        }

        internal DotNetMonitorException(uint type, String valuehint) : this(type)
        {
            strValue1 = valuehint;
        }

        internal DotNetMonitorException(uint type, String valuehint1, String valuehint2) : this(type, valuehint1)
        {
            strValue2 = valuehint2;
        }

        /// <summary>
        /// Displays a message relevant to the current instance of the exception. The inserts are
        /// strValue1..3 and intValue; for a bad message these are the queue manager, the queue,
        /// the queue the message went to and the backout threshold.
        /// </summary>
        internal void DisplayMessage()
        {
            bool displayUsage = false;
            CommonServices.SetValidInserts();
            CommonServices.CommentInsert1 = strValue1;
            CommonServices.CommentInsert2 = strValue2;
            CommonServices.CommentInsert3 = strValue3;
            CommonServices.ArithInsert1 = (uint)intValue;

            switch (exceptionType)
            {
                case DotNetMonitorBaseObject.rdmRC_USAGE :
                    displayUsage = true;
                    break;

                case DotNetMonitorBaseObject.rdmRC_UNEXPECTED_CMD_LINE_OPT :
                case DotNetMonitorBaseObject.rdmRC_MISSING_CMD_LINE_OPT :
                case DotNetMonitorBaseObject.rdmRC_INVALID_CMD_LINE_OPT :
                    CommonServices.DisplayMessage(null, exceptionType, 32u);
                    displayUsage = true;
                    break;

                case DotNetMonitorBaseObject.rdmRC_BAD_MESSAGE_SUCCESS :
                case DotNetMonitorBaseObject.rdmRC_BAD_MESSAGE_FAILURE :
                    CommonServices.DisplayMessage(strValue1, exceptionType, 32u);
                    break;

                default :
                    CommonServices.DisplayMessage(null, exceptionType, 32u);
                    break;
            }
            if (displayUsage)
            {
                CommonServices.DisplayMessage(null, DotNetMonitorBaseObject.rdmRC_USAGE, 32u);
            }
        }
    }
}
