using System;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP.Schema;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
    /// <summary>
    /// WMQI JMS Bytes Message
    /// </summary>
    internal sealed class WmqiJmsBytesMessageImpl : WmqiJmsMessageImpl,
                                                    IJsJmsBytesMessage
    {
        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        internal WmqiJmsBytesMessageImpl()
        {
        }

        /// <summary>
        /// Constructor.
        /// Takes standard flags as input. 
        /// </summary>
        /// <param name="flag"> One of the valid standard message flags </param>
        internal WmqiJmsBytesMessageImpl(int flag) : base(flag)
        {
            // The format string and body type are set before the body is cleared, so a new message
            // starts as a bytes message with a null body.
            Format = "JMS:bytes";
            BodyType = JmsBodyType.Bytes;
            ClearBody();
        }

        /// <summary>
        /// Constructor _only_ to be used by internal methods that are wrapping an
        /// inbound message.
        /// </summary>
        /// <param name="inJmo"> The inbound message object </param>
        internal WmqiJmsBytesMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
        {
        }
        #endregion Constructors

        #region Overrides
        protected override Int32 GuessPayloadLength
        {
            get
            {
                // A null body gives a guess of 0; otherwise the guess is the body length in bytes.
                int rc = 0;
                Byte[] bytes = Bytes;

                if (bytes != null)
                {
                    rc = bytes.Length;
                }

                return rc;
            }
        }
        #endregion Overrides

        #region IJsJmsBytesMessage implementation
        public override void ClearBody()
        {
            // Clearing stores null in field 26, not an empty array, so Bytes reads back null until
            // set.
            jmo_.SetField(26, null);
        }

        public Byte[] Bytes
        {
            get
            {
                return (Byte[])jmo_.GetField(26);
            }
            set
            {
                jmo_.SetField(26,
                              value);
            }
        }
        #endregion IJsJmsBytesMessage implementation
    }
}
