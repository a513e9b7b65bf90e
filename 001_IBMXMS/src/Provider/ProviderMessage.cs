/*
 * Declares the header fields and housekeeping calls of a provider message, which also extends
 * XmsPropertyContext. Each JMS-style header field has both a getter and a setter, and three calls
 * remove one property, remove all properties, or clear the body.
 */
using System;

namespace IBM.XMS.Provider
{
        public interface ProviderMessage : XmsPropertyContext
        {
                #region Methods

                #region JMS Methods and Properties

                string JMSMessageID
                {
                        get;
                        set;
                }


                /// <summary>
                /// The correlation id is exposed both as bytes here and as a string below. Both
                /// views are settable, and this declaration does not fix how the two relate.
                /// </summary>
                byte[] JMSCorrelationIDAsBytes
                {
                        get;
                        set;
                }


                string JMSCorrelationID
                {
                        get;
                        set;
                }

                /// <summary>
                /// The reply-to and destination values are held as strings here rather than as
                /// ProviderDestination objects.
                /// </summary>
                string JMSReplyToAsString
                {
                        get;
                        set;
                }


                string JMSDestinationAsString
                {
                        get;
                        set;
                }

               
                string JMSType
                {
                        get;
                        set;
                }

                /// <summary>
                /// The timestamp and, below, the expiration are longs, and this declaration fixes
                /// no unit for either.
                /// </summary>
                long JMSTimestamp
                {
                        get;
                        set;
                }
               
                DeliveryMode JMSDeliveryMode
                {
                        get;
                        set;
                }


                bool JMSRedelivered
                {
                        get;
                        set;
                }

                long JMSExpiration
                {
                        get;
                        set;
                }

                int JMSPriority
                {
                        get;
                        set;
                }

              
                #endregion

                #region Convenience methods

                /// <summary>
                /// RemoveProperty drops one named property and ClearProperties drops all of them.
                /// ClearBody is a separate call that acts on the body.
                /// </summary>
                void RemoveProperty(String name);

                void ClearProperties();
                
                void ClearBody();

                #endregion

                #endregion
        }
}
