using System;

using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
    //---------------------------------------------------------------------
    // Class to encapsulate a wmqi message stream.
    //---------------------------------------------------------------------
    internal class WmqiSetClientIdRequestImpl : WmqiControlMessageImpl, IWmqiSetClientIdRequest
    {
        /// <summary>
        /// Set-client-id request that carries the id string in field 69.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqiSetClientIdRequestImpl), "XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");

        //-------------------------------------------------------------------------
        // Constructors
        //-------------------------------------------------------------------------
        internal WmqiSetClientIdRequestImpl()
            : base()
        { } // default constructor

        internal WmqiSetClientIdRequestImpl(int flag)
            : base(flag)
        {
            // Sub-choice 162 = 16, paired with the reply's 17.
            jmo_.SetChoiceField(162, 16);
            // Initialises field 69 so it is always written.
            Id = null;
        }

        /// <summary>
        /// A construtor that copies a jms message into a jmo ready for sending.
        /// </summary>
        /// <param name="inJmo">jmo from the jms msg impl.</param>
        internal WmqiSetClientIdRequestImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        { }

        //-------------------------------------------------------------------------
        // JsMessage implementation.
        //-------------------------------------------------------------------------
        protected override int GuessPayloadLength
        {
            get
            {
                // Estimate of 50 for a single id string.
                return (50);
            }
        }

        //-------------------------------------------------------------------------
        // IWmqiSetClientIdRequest get/set methods.
        //-------------------------------------------------------------------------
        public String Id
        {
            // The cast assumes field 69 holds a string or null.
            get { return (String)jmo_.GetField(69); }
            set { jmo_.SetField(69, value); }
        }
    }
}
