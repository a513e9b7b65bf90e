/*
 * Exception the DMF parser throws for unreadable schema sources and malformed schema text.
 */
using System;
 
namespace IBM.XMS.Formats.JMF.Tools
{
    public class JMFSchemaFormatException : JMFException
    {
        public JMFSchemaFormatException()
        {
        }

        public JMFSchemaFormatException(String message) : base(message)
        {
        }       
    }
}
