using System;
using System.Collections;


namespace IBM.XMS.Formats.MFP.SIB {

    /// <summary>
    /// The TRM Client Bootstrap Reply message
    /// </summary>
    internal sealed class TrmClientBootstrapReplyImpl
      : TrmFirstContactMessageImpl, TRM.ITrmClientBootstrapReply
    {

        //----------------------------------------------------------------------
        // Constructors
        //----------------------------------------------------------------------

        /// <summary>
        /// Default constructor
        /// </summary>
        internal TrmClientBootstrapReplyImpl()
        {

            // this is a ClientBootstrapReply, so set the right Choice in the base Impl
            // class. We don't need to addref this, as the jmo isn't fully worked yet 
            // (i.e. the message isn't valid)
            SetMessageType(TRM.TrmFirstContactMessageType.ClientBootstrapReply);


            // Create the failureReason list for this message.
            FailureReason = new ArrayList();

        }

        /// <summary>
        /// This constructor is used by the MessageFactoryImpl class to create an 
        /// instance of this class to wrap a JsMsgObject created from an incoming
        /// message. It can not be used to wrap an empty Jmo for population.
        /// </summary>
        /// <param name="inJmo">The inbound JmsMsgObject</param>
        internal TrmClientBootstrapReplyImpl(JsMsgObject inJmo) : base(inJmo)
        {
        }


        //----------------------------------------------------------------------
        // Attribute Getters and Setters
        //----------------------------------------------------------------------

        /// <summary>
        /// Gets and sets the ReturnCode for the message.
        /// </summary>
        public int ReturnCode
        {
            // No custom code so we can inherit from jmo
            get { return (int)jmo_.GetField(12); }
            // SetIntField stores an int. The getter casts the boxed field back to int, so it
            // throws if the field was never set.
            set { jmo_.SetIntField(12, value); }
        }



        /// <summary>
        /// Gets and Sets the failureReason array in the message.
        /// </summary>
        public IList FailureReason
        {

            // Copy the field value to a new ArrayList before returning it.
            get
            {
                // The field comes back as an IList. A null means there is no failure list, which
                // can happen on an inbound reply.
                IList fieldValue = (IList)jmo_.GetField(13);
                if (fieldValue != null) {
                    // A copy is returned, so changes the caller makes do not reach the message.
                    return new ArrayList(fieldValue);
                }
                // The getter returns null, not an empty list, when the field is absent. A reply
                // built by the default constructor instead starts with an empty list.
                return null; 
            }
            // A null value throws inside the ArrayList constructor, so this setter can never store
            // null.
            set
            {
                // Copy incoming list into a fresh ArrayList - need to copy because we cast to ArrayList
                // when we get the value. We could have been passed any type of list here.
                IList list = new ArrayList(value);
                // Stores the copied list in slot 13. Later changes to the caller's list do not
                // reach the message.
                jmo_.SetField(13, list);
            }

        }


        /// <summary>
        /// Gets and sets the ME name field in the message.
        /// </summary>
        public String MessageEngineName
        {
            // NO custom code here
            get { return (String)jmo_.GetField(17); }
            // The engine name is slot 17, the last slot in the bootstrap reply layout (12 to 17).
            set { jmo_.SetField(17, value); }
        }


        /// <summary>
        /// Gets and sets the endpoint data in the message.
        /// </summary>
        public byte[] EndPointData
        {
            // NO custom code here
            get { return (byte[]) jmo_.GetField(14); }
            // The endpoint bytes are stored and returned by reference with no copy. Changing the
            // array afterwards changes the message.
            set { jmo_.SetField(14, value); }
        }

        /// <summary>
        /// Gets and sets the BusName field in the message.
        /// </summary>
        public String BusName
        {
            // No custom code 
            get { return (String)jmo_.GetField(15); }
            // The bus name in the reply is slot 15. It is separate from the request's bus name in
            // slot 1.
            set { jmo_.SetField(15, value); }
        }
	 
        /// <summary>
        /// Gets and sets the Subnet field in the message if there is one
        /// </summary>
        public String SubnetName
        {
            // NO custom code here
            get { return (String)jmo_.GetField(16); }
            // Slot 16 may be unset, in which case the getter returns null.
            set { jmo_.SetField(16, value); }
        }
    }
}
