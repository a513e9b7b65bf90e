using System;

namespace IBM.XMS.Formats.MFP.SIB {

    /// <summary>
    /// The TRM ClientAttachRequest2 message
    /// </summary>
    internal sealed class TrmClientAttachRequest2Impl
      : TrmFirstContactMessageImpl, TRM.ITrmClientAttachRequest2
    {

        //----------------------------------------------------------------------
        // Constructors
        //----------------------------------------------------------------------

        /// <summary>
        /// Default constructor
        /// </summary>
        internal TrmClientAttachRequest2Impl() {

            // this is a ClientAttachRequest2, so set the right Choice in the base Impl
            // class. We don't need to addref this, as the jmo isn't fully worked yet 
            // (i.e. the message isn't valid)
            SetMessageType(TRM.TrmFirstContactMessageType.ClientAttachRequest2);

        }

        /// <summary>
        /// This constructor is used by the MessageFactoryImpl class to create an 
        /// instance of this class to wrap a JsMsgObject created from an incoming
        /// message. It can not be used to wrap an empty Jmo for population.
        /// </summary>
        /// <param name="inJmo">The inbound JmsMsgObject</param>
        internal TrmClientAttachRequest2Impl(JsMsgObject inJmo) : base(inJmo)
        {
        }

        //----------------------------------------------------------------------
        // Attribute Getters and Setters
        //----------------------------------------------------------------------

        /// <summary>
        /// Gets and sets the RequiredBusname field in the message.
        /// </summary>
        public String RequiredBusName
        {
            // no custom code here
            get { return (String)jmo_.GetField(24); }
            // Field 24 holds the required bus name. It is a slot in the first contact schema, so
            // it must not be reused by another property of this message.
            set { jmo_.SetField(24, value); }
        }

        /// <summary>
        /// Gets and sets the CredentialType in the message.
        /// </summary>
        public String CredentialType
        {
            // CredentialType is slot 25, one before UserId, in the same order as the other first
            // contact requests. A different number here would read another field.
            get { return (String) jmo_.GetField(25); }
            set { jmo_.SetField(25, value); }
        }

        /// <summary>
        /// Gets and sets the UserId field in the message.
        /// </summary>
        public String UserId
        {
            // no custom code here
            get { return (String)jmo_.GetField(26); }
            // UserId is slot 26. The setter stores the string as given, with no check for null or
            // empty.
            set { jmo_.SetField(26, value); }
        }


        /// <summary>
        /// Gets and sets the password field in the message.
        /// </summary>
        public String Password
        {
            // no custom code here
            get { return (String)jmo_.GetField(27); }
            // The password is stored in slot 27 as a plain string and is written out as is when
            // the message is encoded.
            set { jmo_.SetField(27, value); }
        }



        /// <summary>
        /// Gets and sets the meUUID field in the message.
        /// </summary>
        public Util.SIBUuid8 MeUUID
        {
            // Get
            get
            {
                // The UUID is kept on the wire as a raw byte array in slot 28 and turned back into
                // a SIBUuid8 on every read.
                byte[] fieldByteValue = (byte[])jmo_.GetField(28);

                // If the byte array exists create a new Uuid8 using it (otherwise return null)
                if (fieldByteValue != null)
                {
                    // Each get builds a new SIBUuid8 object, so two reads are never the same
                    // instance.
                    return new Util.SIBUuid8(fieldByteValue);
                }
                else
                {
                    // An unset field comes back as null instead of an empty UUID, so callers must
                    // check for null.
                    return null;
                }
            }
            // Set
            set
            {
                // Set the value in the byte array
                jmo_.SetField(28, value.ToByteArray());
            }
        }



    }


}
