using System;
using IBM.XMS.Client.WMQ.Messages;
using IBM.XMS.Match;

namespace IBM.XMS.Client.WMQ.MqV6Impl
{
    /// <summary>
    /// This class produces an IMatchSpaceKey from an XMS message.
    /// It is actually an adapter between XMS and the IMatchSpaceKey interface.
    /// </summary>
    internal sealed class WmqSelectorMsg : IMatchSpaceKey
    {
        private const int TYPE_UNKNOWN = 0;
        private const int TYPE_STRING = -5;
        private const int TYPE_BOOLEAN = -6;

        internal WmqMessage wmqMessage;

        internal WmqSelectorMsg(WmqMessage msg)
        {
            wmqMessage = msg;
        }  //-- WmqSelectorMsg


        /// <summary>
        /// Names starting with JMS are mapped to header fields first, and only unmatched names go
        /// to the property lookup; both spellings of the correlation ID name give the same field.
        /// </summary>
        public object GetIdentifierValue(Identifier id, bool ignoreType)
        {
            string identifier = id.Name;
            object value = null;

            /* Only try to find objects with the prefix JMS.
             * If the item in question is not JMS then it must be in the first level of the
             * properties collection.
             */

            if (identifier.StartsWith("JMS"))
            {
                if (identifier.Equals("JMSCorrelationID") || identifier.Equals("JMSCorrelationId"))
                    value = wmqMessage.JMSCorrelationID;
                else if (identifier.Equals("JMSType"))
                    value = wmqMessage.JMSType;
                else if (identifier.Equals("JMSTimestamp"))
                    value = wmqMessage.JMSTimestamp;
                else if (identifier.Equals("JMSReplyToAsString"))
                    value = wmqMessage.JMSReplyToAsString;
                else if (identifier.Equals("JMSRedelivered"))
                    value = wmqMessage.JMSRedelivered;
                else if (identifier.Equals("JMSPriority"))
                    value = wmqMessage.JMSPriority;
                else if (identifier.Equals("JMSMessageIDAsBytes"))
                    value = wmqMessage.JMSMessageIDAsBytes;
                else if (identifier.Equals("JMSMessageID"))
                    value = wmqMessage.JMSMessageID;
                else if (identifier.Equals("JMSExpiration"))
                    value = wmqMessage.JMSExpiration;
                else if (identifier.Equals("JMSDestinationAsString"))
                    value = wmqMessage.JMSDestinationAsString;
                else if (identifier.Equals("JMSDeliveryMode"))
                    // Compared as text, as the queue manager compares it on the V7 path.
                    value = wmqMessage.JMSDeliveryMode == DeliveryMode.Persistent ? "PERSISTENT" : "NON_PERSISTENT";
                else if (identifier.Equals("JMSCorrelationIDAsBytes"))
                    value = wmqMessage.JMSCorrelationIDAsBytes;
                else
                    // full call to the object property system with pseudo properties
                    value = wmqMessage.GetObjectProperty(identifier);
            }
            else
            {
                // full call to the object property system
                value = wmqMessage.GetObjectProperty(identifier);
            }

            /* Now check that the property returned is of the right type or of any type if we are to
             * ignore the specified type
             */
            if (value != null && !ignoreType)
            {
                value = TypeCheck(value, id.Type);
            }

            return value;
        }  //-- GetIdentifierValue

        /// <summary>
        /// Any type code other than the three named ones is treated as numeric and accepts any
        /// value type that implements IConvertible. Note that this also lets bool and char values
        /// pass.
        /// </summary>
        private object TypeCheck(object value, int type)
        {
            switch (type)
            {
                case TYPE_BOOLEAN:
                    if (!(value is bool))
                        return null;
                    break;
                case TYPE_STRING:
                    if (!(value is string))
                        return null;
                    break;
                case TYPE_UNKNOWN:
                    break;
                default:
                    if (!(value is ValueType) || !(value is IConvertible))
                        return null;
                    break;
            }
            return value;
        }

    } //-- WmqSelectorMsg
}
