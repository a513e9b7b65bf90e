using System;

using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
    //---------------------------------------------------------------------
    // Class to encapsulate a wmqi message stream.
    //---------------------------------------------------------------------
    internal class WmqiDeactivateRequestImpl : WmqiControlMessageImpl, IWmqiDeactivateRequest
    {
        /// <summary>
        /// Deactivate request that carries a single string id in field 73.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqiDeactivateRequestImpl), "XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");

        //-------------------------------------------------------------------------
        // Constructors
        //-------------------------------------------------------------------------
        internal WmqiDeactivateRequestImpl()
            : base()
        { } // default constructor

        internal WmqiDeactivateRequestImpl(int flag)
            : base(flag)
        {
            // Sub-choice 162 = 20. The matching reply uses 21.
            jmo_.SetChoiceField(162, 20);
            // Initialises field 73 so a freshly built request always has the id slot written.
            Id = null;
        }

        /// <summary>
        /// A construtor that copies a jms message into a jmo ready for sending.
        /// </summary>
        /// <param name="inJmo">jmo from the jms msg impl.</param>
        internal WmqiDeactivateRequestImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        { }

        //-------------------------------------------------------------------------
        // JsMessage implementation.
        //-------------------------------------------------------------------------
        protected override int GuessPayloadLength
        {
            get
            {
                // Estimate of 50 covers the id string, the same as other single-id requests.
                return (50);
            }
        }

        //-------------------------------------------------------------------------
        // IWmqiDeactivateRequest get/set methods.
        //-------------------------------------------------------------------------
        public String Id
        {
            // The cast assumes field 73 holds a string or null.
            get { return (String)jmo_.GetField(73); }
            set { jmo_.SetField(73, value); }
        }
    }
}
