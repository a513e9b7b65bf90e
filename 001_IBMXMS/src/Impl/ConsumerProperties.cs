using System;
using System.Text;
using System.Collections;
using System.Diagnostics;

using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Impl {
    /// <summary>Encapsulates the properties of a consumer.</summary>
    internal class ConsumerProperties : PropertyContext {
        private IDestination dest_;
        private String selector_;
        private String subName_;
        private String clientId_;
        private String durableSubscriptionHome_;
        /// <summary>
        /// Holds the flags read back through the Get*Property helpers: noLocal,
        /// supportsMultipleConsumers, XMSC_WPM_READ_AHEAD, reliability and
        /// unrecoverableReliability.
        /// </summary>
        private Hashtable properties_ = new Hashtable();
        private CoreDestinationType destType_ = CoreDestinationType.NotSpecified;

        // BEGIN   Methods called by the framework to encapsulate all of these properties when the message consumer is created/configured.

        /// <summary>Constructor</summary>
        /// <param name="dest"> The IBM.XMS.IDestination we are connected to</param>
        /// <param name="destType"> The CoreDestinationType we are sending to</param>
        /// <param name="sel"> Selector string</param>
        /// <param name="rel"> Reliability</param>
        /// <param name="readAhead"> Do we want readahead</param>
        /// <param name="noLocal"> Is this a noLocal message consumer</param>
        /// <param name="subName"> Durable subscriber's subscription name.</param>
        /// <param name="clientId"> Durable subscriber's locally unique clientid identifier across restarts..</param>
        /// <param name="supportMultiple"> Can more than one consumer use this subscription at once in a session</param>
        /// <param name="durSubHome"> If this subscriber is to be durable, which subscription home is it created on</param>
        /// <param name="recovExpress"> Recoverable or express</param>
        internal ConsumerProperties(IDestination dest,
                                    CoreDestinationType destType,
                                    String sel,
                                    Reliability rel,
                                    Boolean readAhead,
                                    Boolean recovExpress,
                                    Boolean noLocal,
                                    String subName,
                                    String clientId,
                                    Boolean supportMultiple,
                                    String durSubHome) {
            // The destination, selector, subscription name and client id go into fields with no
            // setters, so they are fixed for the life of the consumer.
            dest_ = dest;
            selector_ = sel;
            subName_ = subName;
            clientId_ = clientId;

            // Stored as booleans in the table because NoLocal and SupportsMultipleConsumers read
            // them back with GetBooleanProperty.
            properties_["noLocal"] = noLocal;
            properties_["supportsMultipleConsumers"] = supportMultiple;

            // Setting the values here for these member properties.
            DestinationType = destType;
            Reliability = rel;
            ReadAhead = readAhead;
            RecovExpress = recovExpress;
            DurableSubscriptionHome = durSubHome;
        }
        // END     Methods called by the framework to encapsulate all of these properties when the message consumer is created/configured.

        // BEGIN   Package access methods (other XMS classes)

        /// <summary>
        /// Direct access to return a property.  Do all necessary casting externally.
        /// </summary>
        /// <param name="name"> The name of the property to retrieve</param>
        public override Object GetObjectProperty(String name) {
            // Names not stored come back as null; callers do their own casting.
            return properties_[name];
        }

        /// <summary>
        /// Direct access to set a property.
        /// </summary>
        /// <param name="name"> The name of the property to set</param>
        /// <param name="value"> The value to set the property to</param>
        public override void SetObjectProperty(String name, Object value) {
            // No check on name or value, so this can overwrite the values behind the typed
            // properties, for example "reliability".
            properties_[name] = value;
        }

        /// <summary> Returns the clientId</summary>
        public String ClientId {
            get {
                return clientId_;
            }
        }

        /// <summary>Get the destination this consumer is using</summary>
        public IDestination Destination {
            get {
                return dest_;
            }
        }

        /// <summary>Get the destination type this consumer is using</summary>
        public CoreDestinationType DestinationType {
            get {
                return destType_;
            }
            set {
                destType_ = value;
            }
        }

        //
        // BEGIN Member Functions - Exposed by the Properties class to the XMS .NET layer
        //
        public Boolean NoLocal {
            get {
                return GetBooleanProperty("noLocal");
            }
        }

        public Boolean ReadAhead {
            get {
                // Stored as an int flag: 1 means read ahead is on, any other value means off.
                return (GetIntProperty("XMSC_WPM_READ_AHEAD") == 1);
            }
            set {
                SetIntProperty("XMSC_WPM_READ_AHEAD",
                               (value ? 1 : 0));
            }
        }



        /// <summary>
        /// Write-only: true stores unrecoverable reliability 0, false stores 5. It is read back
        /// only as a Reliability through UnrecoverableReliability.
        /// </summary>
        public Boolean RecovExpress {
            set {
                if (value == true) {
                    SetIntProperty("unrecoverableReliability", 0);
                } else {
                    SetIntProperty("unrecoverableReliability", 5);
                }
            }
        }

        public Core.Reliability Reliability {
            get {
                // Stored as an int but narrowed through Byte, because Reliability values are set
                // from a Byte.
                return (Reliability)((Byte)GetIntProperty("reliability"));
            }
            set {
                Reliability tempRel = value;

                // Rejects any number that is not a named Reliability member, such as a cast
                // integer, before it is stored.
                if (!Enum.IsDefined(typeof(Core.Reliability), tempRel)) {
                    throw XMSErrUtils.NewException(typeof(ArgumentException),
                                                   "INVALID_VALUE_CWSIA0003",
                                                   new Object[]{"Reliability",
                                                                tempRel},
                                                   null,
                                                   this);
                }
                SetIntProperty("reliability", (Byte)tempRel);
            }

        }

        /// <summary>
        /// Reads the value set by RecovExpress; before that has been set, the value comes from
        /// GetIntProperty for an absent key.
        /// </summary>
        public Core.Reliability UnrecoverableReliability {
            get {
                return (Reliability)((Byte)GetIntProperty("unrecoverableReliability"));
            }
        }

        public String Selector {
            get {
                return selector_;
            }
        }

        public String SubName {
            get {
                return subName_;
            }
        }

        public Boolean SupportsMultipleConsumers {
            get {
                return GetBooleanProperty("supportsMultipleConsumers");
            }
        }

        /// <summary> Returns the durable subscription's home.</summary>
        public String DurableSubscriptionHome {
            get {
                return durableSubscriptionHome_;
            }
            set {
                durableSubscriptionHome_ = value;
            }
        }

        // END Member Functions - Exposed by the Properties class to the XMS .NET layer

        /// <summary>
        /// Method returns a string of all property values and their associated string keys.
        /// </summary>
        public String Debug() {
            StringBuilder s = new StringBuilder();
            s.Append("ConsumerProperties");     s.Append("\n");
            s.Append("------------------");      s.Append("\n");
            s.Append("Destination: ");          s.Append(this.Destination);   s.Append("\n");
            s.Append("DestType: ");             s.Append(this.DestinationType);   s.Append("\n");
            s.Append("Selector: ");             s.Append(Selector);     s.Append("\n");
            s.Append("NoLocal: ");              s.Append(NoLocal);      s.Append("\n");
            s.Append("Reliablity: ");           s.Append(Reliability);  s.Append("\n");

            s.Append("ClientId: ");             s.Append(ClientId);     s.Append("\n");
            s.Append("SubName: ");              s.Append(SubName);      s.Append("\n");
            s.Append("DurableSubHome: ");       s.Append(DurableSubscriptionHome);s.Append("\n");

            s.Append("ReadAhead: ");            s.Append(ReadAhead);    s.Append("\n");
            // Prints the value in parentheses, for example " (5)" style wrapping around the enum
            // name.
            s.Append("UnrecoverableReliability: ");     s.Append(" (" + UnrecoverableReliability.ToString() + ")");
                                                        s.Append("\n");
            s.Append("Supports Multiple: ");    s.Append(SupportsMultipleConsumers); s.Append("\n");
            return s.ToString();
        }
    }  // End of class
}
