using System;
using System.Collections;

using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
    //---------------------------------------------------------------------
    // Class to encapsulate a wmqi message stream.
    //---------------------------------------------------------------------
    internal class WmqiTopicQueryReplyImpl : WmqiControlMessageImpl, IWmqiTopicQueryReply
    {
        /// <summary>
        /// Topic query reply: a topic key in field 67 and property values stored as a two-column
        /// table in field 68.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqiTopicQueryReplyImpl), "XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");
        //-------------------------------------------------------------------------
        // Field declarations.
        //-------------------------------------------------------------------------
        private JsMsgMap propertyValues;

        //-------------------------------------------------------------------------
        // Constructors
        //-------------------------------------------------------------------------
        internal WmqiTopicQueryReplyImpl()
            : base()
        { } // default constructor

        internal WmqiTopicQueryReplyImpl(int flag)
            : base(flag)
        {
            // Sub-choice 162 = 15, paired with the query's 14.
            jmo_.SetChoiceField(162, 15);
            TopicKey = null;
            // Passing null hands the map setter a null map.
            PropertyValues = null;
        }

        /// <summary>
        /// A construtor that copies a jms message into a jmo ready for sending.
        /// </summary>
        /// <param name="inJmo">jmo from the jms msg impl.</param>
        internal WmqiTopicQueryReplyImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        { }

        //-------------------------------------------------------------------------
        // JsMessage implementation.
        //-------------------------------------------------------------------------
        protected override int GuessPayloadLength
        {
            get
            {
                // Estimate of 50 for the key and a short map.
                return (50);
            }
        }

        //-------------------------------------------------------------------------
        // IWmqiTopicQueryReply implementation.
        //-------------------------------------------------------------------------
        public String TopicKey
        {
            get { return (String)jmo_.GetField(67); }
            set { jmo_.SetField(67, value); }
        }
        public IDictionary PropertyValues
        {
            get
            {
                // Builds the map once from field 68, taking columns 0 and 1 as key and value.
                // Edits are made to this cached map.
                if (propertyValues == null)
                {
                    IList ps = (IList)jmo_.GetField(68);

                    propertyValues = jmo_.CreateMsgMapFromTable(ps, 0, 1);
                }
                return propertyValues;
            }
            // Writes the map back as columns 0 and 1, which mirrors the getter.
            set { jmo_.SetMapField((JsMsgMap)value, 68, 0, 1); }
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

            // Only a changed map is written back into field 68.
            if (propertyValues != null && propertyValues.IsChanged)
            {
                PropertyValues = (JsMsgMap)propertyValues;
            }
        }
    }
}
