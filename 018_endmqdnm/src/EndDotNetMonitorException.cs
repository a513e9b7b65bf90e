using System;

using IBM.WMQ;

namespace endmqdnm
{
    /// <summary>
    /// A .NET exception class for the EndDotNetMonitor sample. This class can
    /// be thrown (the exception type is then used to determine 
    /// the error message to be displayed) or it can be displayed 
    /// directly using the DisplayMessage() method.
    /// </summary>
    class EndDotNetMonitorException : Exception
    {
        private const string sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=basedotnet/endmqdnm/pc/winnt/EndDotNetMonitorException.cs";
        
        internal uint   exceptionType;
        public   int    intValue;
        public   string strValue1;
        public   string strValue2;
        public   string strValue3;
        
        /// <summary>
        /// The type must be one of the edmRC constants, because DisplayMessage switches on it.
        /// </summary>
        internal EndDotNetMonitorException(uint type)
        {
            exceptionType = type;
        }
        
        internal EndDotNetMonitorException(uint type, int valuehint) : this(type)
        {
            intValue = valuehint;
        }
        
        internal EndDotNetMonitorException(uint type, String valuehint) : this(type)
        {
            strValue1 = valuehint;
        }
        
        internal EndDotNetMonitorException(uint type, String valuehint1, String valuehint2) : this(type, valuehint1)
        {
            strValue2 = valuehint2;
        }

        /// <summary>
        /// Displays a message relevant to the current instance of the exception.
        /// </summary>
        internal void DisplayMessage()
        {
            bool displayError = false;
            // Inserts are reset and loaded before the switch, so each message sees this
            // exception's strings.
            CommonServices.SetValidInserts();
            CommonServices.CommentInsert1 = strValue1;
            CommonServices.CommentInsert2 = strValue2;

            switch (exceptionType)
            {
                case EndDotNetMonitorBaseObject.edmRC_USAGE :
                    displayError = true;
                    break;

                case EndDotNetMonitorBaseObject.edmRC_UNEXPECTED_CMD_LINE_OPT :
                    CommonServices.DisplayMessage(null, exceptionType, 32u );
                    displayError = true;
                    break;

                case EndDotNetMonitorBaseObject.edmRC_MISSING_CMD_LINE_OPT :
                    CommonServices.DisplayMessage(null, exceptionType, 32u);
                    displayError = true;
                    break;

                case EndDotNetMonitorBaseObject.edmRC_INVALID_CMD_LINE_OPT :
                    CommonServices.DisplayMessage(null, exceptionType, 32u);
                    displayError = true;
                    break;
            }
            if (displayError)
            {
                CommonServices.DisplayMessage(null, EndDotNetMonitorBaseObject.edmRC_USAGE, 32u);                
            }
       }
    }
}
