using System;

using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
    //---------------------------------------------------------------------
    // Class to encapsulate a wmqi message stream.
    //---------------------------------------------------------------------
    internal class WmqiSetPublisherIdRequestImpl : WmqiControlMessageImpl, IWmqiSetPublisherIdRequest
    {
        /// <summary>
        /// Set-publisher-id request that carries the id string in field 71.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqiSetPublisherIdRequestImpl), "XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");

        //-------------------------------------------------------------------------
        // Constructors
        //-------------------------------------------------------------------------
        internal WmqiSetPublisherIdRequestImpl()
            : base()
        { } // default constructor

        internal WmqiSetPublisherIdRequestImpl(int flag)
            : base(flag)
        {
            // Sub-choice 162 = 18, paired with the reply's 19.
            jmo_.SetChoiceField(162, 18);
            // Writes the id slot so a new request always has field 71 present.
            Id = null;
        }

        /// <summary>
        /// A construtor that copies a jms message into a jmo ready for sending.
        /// </summary>
        /// <param name="inJmo">jmo from the jms msg impl.</param>
        internal WmqiSetPublisherIdRequestImpl(WmqiMsgObject inJmo)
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
        // IWmqiSetPublisherIdRequest get/set methods.
        //-------------------------------------------------------------------------
        public String Id
        {
            // The cast assumes field 71 holds a string or null.
            get { return (String)jmo_.GetField(71); }
            set { jmo_.SetField(71, value); }
        }
    }
}
