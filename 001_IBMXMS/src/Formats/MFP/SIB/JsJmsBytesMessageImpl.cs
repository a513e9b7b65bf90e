using IBM.XMS;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Formats.MFP.Schema;

using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.SIB
{
	/// <summary>
    /// This class extends JsJmsMessageImpl class.
    /// It deals with bytes messages.
	/// </summary>
	sealed class JsJmsBytesMessageImpl : JsJmsMessageImpl, IJsJmsBytesMessage
    {
        //---------------------------------------------------------------------
        //    Reqular constructors
        //---------------------------------------------------------------------
        /// <summary>
        /// This constructor initiates in imperceptibility of data.
        /// </summary>
        internal JsJmsBytesMessageImpl() : base()
        {
        }

        /// <summary>
        /// This constructor is for XMS use.
        /// </summary>
        /// <param name="flag">a flag but unused</param>
        internal JsJmsBytesMessageImpl(int flag) : base(flag)
        {
           // The format string and the body part must be set before ClearBody, because Payload
           // looks up this part.
           Format = "JMS:bytes";

           // Set the body part
           jmo_.PayloadPart.SetPart(1, JmsBytesBodyAccess.schema);

           // Indicate that this is a bytes message
           BodyType = JmsBodyType.Bytes;

           // Now clear the body part to get to the default values
           ClearBody();
        }

        /// <summary>
        /// This constructor reads payload from JMO.
        /// </summary>
        /// <param name="inJmo">arriving <code>JsMsgObject</code></param>
        internal JsJmsBytesMessageImpl(JsMsgObject inJmo) : base(inJmo)
        {
        }

        /// <summary>
        /// Guess length of payload.
        /// </summary>
        protected override int GuessPayloadLength 
        {
          get 
          {
            int retVal = 0;
            // Payload length is the byte count, and a missing body counts as 0.
            byte[] buf = (byte[])Payload.GetField(0);
            if (buf != null) 
            {
              retVal = buf.Length;
            }
            return retVal;
          }
        }

        //---------------------------------------------------------------------
        //    IJsJmsBytesMessage implementation
        //---------------------------------------------------------------------

        /// <summary>
        /// Gets part of payload.
        /// </summary>
        internal JsMsgPart Payload 
        {
          get 
          {
            return GetPayload(JmsBytesBodyAccess.schema);
          }
        }

        /// <summary>
        /// Delete mean message.
        /// </summary>
        public override void ClearBody()
        {
              Payload.SetChoiceField(1, 0);
        }

        /// <summary>
        /// Gets and sets bytes of message.
        /// </summary>
        public byte[] Bytes 
        {
          get 
          {
            return (byte[])Payload.GetField(0);
          }
          set 
          {
            Payload.SetField(0, value);
          }
        }
    }
}
