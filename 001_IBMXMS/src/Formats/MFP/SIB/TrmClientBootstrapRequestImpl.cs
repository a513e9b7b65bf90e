using System;

namespace IBM.XMS.Formats.MFP.SIB {
    /// <summary>
    /// The TRM ClientBootstrapRequest message
    /// </summary>
    internal class TrmClientBootstrapRequestImpl
      : TrmFirstContactMessageImpl, TRM.ITrmClientBootstrapRequest
    {

        //----------------------------------------------------------------------
        // Constructors
        //----------------------------------------------------------------------

        /// <summary>
        /// Default constructor
        /// </summary>
        internal TrmClientBootstrapRequestImpl()
        {

            // this is a ClientBootstrapRequest, so set the right Choice in the base Impl
            // class. We don't need to addref this, as the jmo isn't fully worked yet 
            // (i.e. the message isn't valid)
            SetMessageType(TRM.TrmFirstContactMessageType.ClientBootstrapRequest);

        }

        /// <summary>
        /// This constructor is used by the MessageFactoryImpl class to create an 
        /// instance of this class to wrap a JsMsgObject created from an incoming
        /// message. It can not be used to wrap an empty Jmo for population.
        /// </summary>
        /// <param name="inJmo">The inbound JmsMsgObject</param>
        internal TrmClientBootstrapRequestImpl(JsMsgObject inJmo) : base(inJmo)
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
            get { return (String)jmo_.GetField(1); }
            // The bootstrap request uses slots 1 to 11. Slot 0 is the message type set by the base
            // class.
            set { jmo_.SetField(1, value); }
        }

        /// <summary>
        /// Gets and sets the UserId field in the message.
        /// </summary>
        public String UserId
        {
            // no custom code here
            get { return (String)jmo_.GetField(3); }
            // UserId is slot 3, after CredentialType in 2, even though the properties are declared
            // in the other order.
            set { jmo_.SetField(3, value); }
        }

        /// <summary>
        /// Gets and sets the CredentialType in the message.
        /// </summary>
        public String CredentialType
        {
            // CredentialType is slot 2, between the bus name (1) and the user id (3).
            get { return (String) jmo_.GetField(2); }
            set { jmo_.SetField(2, value); }
        }



        /// <summary>
        /// Gets and sets the password field in the message.
        /// </summary>
        public String Password
        {
            // no custom code here
            get { return (String)jmo_.GetField(4); }
            // The password is slot 4 and is stored as a plain string.
            set { jmo_.SetField(4, value); }
        }



        /// <summary>
        /// Gets and sets the target group name.
        /// </summary>
        public String TargetGroupName
        {
            // no custom code here
            get { return (String)jmo_.GetField(5); }
            // The target group name is slot 5. Slots 5 to 7 describe the target the client asks
            // for.
            set { jmo_.SetField(5, value); }
        }

        /// <summary>
        /// Gets and sets the target group type.
        /// </summary>
        public String TargetGroupType
        {
            // no custom code here
            get { return (String)jmo_.GetField(6); }
            // The group type is slot 6 and is kept as free text. No values are checked here.
            set { jmo_.SetField(6, value); }
        }

        /// <summary>
        /// Gets and sets the target significance.
        /// </summary>
        public String TargetSignificance
        {
            // no custom code here
            get { return (String)jmo_.GetField(7); }
            // The target significance is slot 7 and is stored as a string.
            set { jmo_.SetField(7, value); }
        }



        /// <summary>
        /// Gets and sets the connection proximity
        /// </summary>
        public String ConnectionProximity
        {
            // no custom code here
            get { return (String)jmo_.GetField(8); }
            // The connection proximity is slot 8 and is stored as a string.
            set { jmo_.SetField(8, value); }
        }

        /// <summary>
        /// Gets and sets the target transport chain
        /// </summary>
        public String TargetTransportChain
        {
            // no custom code here
            get { return (String)jmo_.GetField(9); }
            // The target transport chain is slot 9. It is distinct from the bootstrap chain in
            // slot 10.
            set { jmo_.SetField(9, value); }
        }

        /// <summary>
        /// Gets and sets the bootstrap transport chain
        /// </summary>
        public String  BootstrapTransportChain
        {
            // no custom code here
            get { return (String)jmo_.GetField(10); }
            // The bootstrap transport chain is slot 10.
            set { jmo_.SetField(10, value); }
        }

        /// <summary>
        /// Gets and sets the connection mode
        /// </summary>
        public String ConnectionMode
        {
            // no custom code here
            get { return (String)jmo_.GetField(11); }
            // The connection mode is slot 11, the last bootstrap request slot. The reply's return
            // code starts at 12.
            set { jmo_.SetField(11, value); }
        }
    }
}
