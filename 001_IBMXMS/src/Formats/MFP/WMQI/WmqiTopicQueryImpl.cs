using System;
using System.Collections;

using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
    //---------------------------------------------------------------------
    // Class to encapsulate a wmqi message stream.
    //---------------------------------------------------------------------
    internal class WmqiTopicQueryImpl : WmqiControlMessageImpl, IWmqiTopicQuery
    {
        /// <summary>
        /// Topic query: a topic key in field 65 and a list of property keys in field 66.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqiTopicQueryImpl), "XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");

        //-------------------------------------------------------------------------
        // Field declarations.
        //-------------------------------------------------------------------------
        private JsMsgList propertyKeys;

        //-------------------------------------------------------------------------
        // Constructors
        //-------------------------------------------------------------------------
        internal WmqiTopicQueryImpl()
            : base()
        { } // default constructor

        internal WmqiTopicQueryImpl(int flag)
            : base(flag)
        {
            // Sub-choice 162 = 14. The reply uses 15.
            jmo_.SetChoiceField(162, 14);
            TopicKey = null;
            // Starts with an empty list, so field 66 is never left unset.
            PropertyKeys = MessageImpl.EmptyList_;
        }

        /// <summary>
        /// A construtor that copies a jms message into a jmo ready for sending.
        /// </summary>
        /// <param name="inJmo">jmo from the jms msg impl.</param>
        internal WmqiTopicQueryImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        { }

        //-------------------------------------------------------------------------
        // JsMessageImpl overrides.
        //-------------------------------------------------------------------------
        protected override int GuessPayloadLength
        {
            get
            {
                // Estimate of 50 for the key and a short list.
                return (50);
            }
        }

        //-------------------------------------------------------------------------
        // IWmqiTopicQuery implementation.
        //-------------------------------------------------------------------------
        public String TopicKey
        {
            get { return (String)jmo_.GetField(65); }
            set { jmo_.SetField(65, value); }
        }
        public IList PropertyKeys
        {
            get
            {
                // Wraps the decoded list once. Later edits go through the wrapper and are tracked
                // by IsChanged.
                if (propertyKeys == null)
                {
                    IList al = (IList)jmo_.GetField(66);
                    propertyKeys = new JsMsgList(al);
                }
                return propertyKeys;
            }
            set { jmo_.SetField(66, value); }
        }

        //---------------------------------------------------------------------
        // Store any additional modified table fields into the byte arrays.
        //---------------------------------------------------------------------
        protected internal override void UpdateDataFields()
        {
            // check if the fields are empty because there was no request to
            // create them from results of a call to GetTableField(). In which
            // case we don't want to unnecessarily update the message data fields.
            base.UpdateDataFields();

            // Re-stores the list only when the wrapper reports edits. An unchanged list keeps the
            // original field data.
            if (propertyKeys != null && propertyKeys.IsChanged)
            {
                PropertyKeys = (JsMsgList)propertyKeys;
            }
        }
    }
}
