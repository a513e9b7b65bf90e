using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
namespace IBM.WMQ.WCF
{
    /// <summary>
    /// The WCF Binding for WMQ defines this exception for unrecoverable exceptions.  This exception 
    /// also has a field to store relevent exceptions that caused this exception if any.
    /// The exception details could be found by examining the LinkedException property.
    /// </summary>
    public class WCFException : ApplicationException
    {
        /// <summary>
        /// Kept apart from InnerException so that LinkedException can be read directly.
        /// </summary>
        Exception _linkedEx;
        String _message;
        String _wcfErrorCode;

        /// <summary>
        /// Default constructor of the exception
        /// </summary>
        public WCFException() { }
        /// <summary>
        /// Works same as to the default exception constructor. Facilitates to store the message as well.
        /// </summary>
        /// <param name="message">Exception Message.</param>
        public WCFException(String message)
            : base(message) {
                // Message returns _message, so the parameterless constructor leaves Message null.
                _message = message;
            }
        
        /// <summary>
        /// Works same as to the default exception constructor. Facilitates to store the message, WMQ Error 
        /// Code and the exception that caused this exception as well.
        /// </summary>
        /// <param name="message">Exception Message.</param>
        /// <param name="mqex">Linked MQException.</param>
        public WCFException(String message, MQException mqex)
            : base(message, mqex) {
                _message = message;
                _linkedEx = mqex;
            }

        /// <summary>
        /// Works same as to the default exception constructor. Facilitates to store the message, WCF Error 
        /// Code and the exception that caused this exception as well.
        /// </summary>
        /// <param name="message">Exception Message.</param>
        /// <param name="mqex">Linked MQException.</param>
        /// <param name="wcfErrorCode">Error code from WCF.</param>
        public WCFException(String message, Exception mqex, String wcfErrorCode) 
            : base(message, mqex)
        {
            // The cause may be any exception here, not only an MQException.
            _wcfErrorCode = wcfErrorCode;
            _message = message;
            _linkedEx = mqex;
        }

        /// <summary>
        /// Provides the details about the exception
        /// </summary>
        public override string Message
        {
            get
            {
                return _message;
            }
        }
        /// <summary>
        /// Get the linked exception that caused the WMQWCFException to be raised.
        /// </summary>
        public Exception LinkedException
        {
            get
            {
                return _linkedEx;
            }
        }

        /// <summary>
        /// Get the WCF Error code
        /// </summary>
        public String WCFErrorCode
        {
            get
            {
                return _wcfErrorCode;
            }
        }

        /// <summary>
        /// Gets the Exception details as string
        /// </summary>
        /// <returns>String object that contains the exceptio details.</returns>
        public override String ToString()
        {
            // The linked exception is appended after the base text, which may already include it
            // as the inner exception.
            System.Text.StringBuilder sb = new System.Text.StringBuilder(base.ToString());
            if (_linkedEx != null)
            {
                sb.Append("Linked Exception ==>");
                sb.Append(_linkedEx.ToString());
            }
            return sb.ToString();
        }

    }
}
