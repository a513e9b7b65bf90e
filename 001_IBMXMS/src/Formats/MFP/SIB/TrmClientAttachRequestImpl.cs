using System;

namespace IBM.XMS.Formats.MFP.SIB {
    /// <summary>
    /// The TRM ClientAttachRequest message
    /// </summary>
    internal class TrmClientAttachRequestImpl
      : TrmFirstContactMessageImpl, TRM.ITrmClientAttachRequest
    {

        //----------------------------------------------------------------------
        // Constructors
        //----------------------------------------------------------------------

        /// <summary>
        /// Default constructor
        /// </summary>
        internal TrmClientAttachRequestImpl()
        {

            // this is a ClientAttach, so set the right Choice in the base Impl
            // class. We don't need to addref this, as the jmo isn't fully worked yet 
            // (i.e. the message isn't valid)
            SetMessageType(TRM.TrmFirstContactMessageType.ClientAttachRequest);

        }

        /// <summary>
        /// This constructor is used by the MessageFactoryImpl class to create an 
        /// instance of this class to wrap a JsMsgObject created from an incoming
        /// message. It can not be used to wrap an empty Jmo for population.
        /// </summary>
        /// <param name="inJmo">The inbound JmsMsgObject</param>
        internal TrmClientAttachRequestImpl(JsMsgObject inJmo) : base(inJmo)
        {
        }

        //----------------------------------------------------------------------
        // Attribute Getters and Setters
        //----------------------------------------------------------------------

        /// <summary>
        /// Gets and sets the BusName field in the message.
        /// </summary>
        public String BusName
        {
            // no custom code here
            get { return (String)jmo_.GetField(18); }
            // In the attach request the bus name sits in slot 18, which is a different slot from
            // the attach request 2 layout. The numbers are tied to the message type.
            set { jmo_.SetField(18, value); }
        }



        /// <summary>
        /// Gets and sets the UserId field in the message.
        /// </summary>
        public String UserId
        {
            // no custom code here
            get { return (String)jmo_.GetField(20); }
            // UserId is slot 20, after CredentialType in 19, even though the properties are
            // declared in the other order.
            set { jmo_.SetField(20, value); }
        }

        /// <summary>
        /// Gets and sets the CredentialType in the message.
        /// </summary>
        public String CredentialType
        {
            // CredentialType is slot 19, between the bus name (18) and the user id (20).
            get { return (String) jmo_.GetField(19); }
            set { jmo_.SetField(19, value); }
        }



        /// <summary>
        /// Gets and sets the password field in the message.
        /// </summary>
        public String Password
        {
            // no custom code here
            get { return (String)jmo_.GetField(21); }
            // The password is slot 21 and is stored as a plain string.
            set { jmo_.SetField(21, value); }
        }

        /// <summary>
        /// Gets and sets the MeName field in the message.
        /// </summary>
        public String MeName
        {
            get { return (String)jmo_.GetField(22); }
            // MeName is slot 22. Only this message carries it, not the attach request 2.
            set { jmo_.SetField(22, value); }
        }

        /// <summary>
        /// Gets and sets the SubnetName field in the message.
        /// </summary>
        public String SubnetName
        {
            get { return (String) jmo_.GetField(23); }
            // SubnetName is slot 23, the last slot the attach request uses. Slot 24 starts the
            // attach request 2 layout.
            set { jmo_.SetField(23, value); }
        }
    }
}
