using System;
using System.Collections;

using IBM.XMS;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Formats.MFP.Schema;

using IBM.XMS.Util;
namespace IBM.XMS.Formats.MFP.SIB
{
	/// <summary>
    /// This class extends JsJmsMessageImpl class.
    /// It deals with map messages.
	/// </summary>
	class JsJmsMapMessageImpl : JsJmsMessageImpl, IJsJmsMapMessage
    {
        /// <summary>
        /// This field contains accessors to maping structures of message.
        /// </summary>
        private JsMsgMap bodyMap_;

        //---------------------------------------------------------------------
        //    Reqular constructors
        //---------------------------------------------------------------------

        /// <summary>
        /// This constructor initiates in imperceptibility of data.
        /// </summary>
        internal JsJmsMapMessageImpl() : base()
        {
        }

        /// <summary>
        /// This constructor is for XMS use.
        /// </summary>
        /// <param name="flag">a flag but unused</param>
        internal JsJmsMapMessageImpl(int flag) : base(flag)
        {
           Format = "JMS:map";

           // Set the body part
           jmo_.PayloadPart.SetPart(1, JmsMapBodyAccess.schema);

           // Indicate that this is a map message
           BodyType = JmsBodyType.Map;

           // Now clear the body part to get to the default values
           ClearBody();
        }

        /// <summary>
        /// This constructor reads payload from JMO.
        /// </summary>
        /// <param name="inJmo">arriving <code>JsMsgObject</code></param>
        internal JsJmsMapMessageImpl(JsMsgObject inJmo) : base(inJmo)
        {
        }

        /// <summary>
        /// Guess length of payload.
        /// </summary>
        protected override int GuessPayloadLength 
        {
          get 
          {
            // A rough guess of 60 bytes per map entry; for example 10 entries gives 600.
            return BodyMap.Count * 60;
          }
        }
        // Return the body as a dictionary to get to the message Map

        /// <summary>
        /// This property is data holder from reading and writing from Map of message/
        /// </summary>
        internal IDictionary BodyMap
        {
            get
            {
                if (bodyMap_ == null)
                {
                    // Keys and values are parallel lists in fields 0 and 1. The map is built once
                    // and cached until ClearBody.
                    IList keyList = (IList) Payload.GetField(0);
                    IList valueList = (IList)Payload.GetField(1);
                    bodyMap_ = new JsMsgMap(keyList, valueList);
                }

                return bodyMap_;
            }
        }

        /// <summary>
        /// This method is ceiling in updating fields.
        /// </summary>
        protected internal override void UpdateDataFields()
        {
            base.UpdateDataFields();

            // The lists are written back only when the map has been loaded and changed, so an
            // untouched body is kept as it was encoded.
            if (bodyMap_ != null && bodyMap_.IsChanged)
            {
                // Add the contents of the Map
                Payload.SetField(0, bodyMap_.Keys);
                Payload.SetField(1, bodyMap_.Values);
            }
        }

        //---------------------------------------------------------------------
        //    IJsJmsMapMessage implementation
        //---------------------------------------------------------------------
 
        /// <summary>
        /// Gets part of payload.
        /// </summary>
        internal JsMsgPart Payload 
        {
          get 
          {
            return GetPayload(JmsMapBodyAccess.schema);
          }
        }

        /// <summary>
        /// Delete mean message.
        /// </summary>
        public override void ClearBody()
        {
            // Cause the pointed to structure to be unrecognized
            Payload.SetChoiceField(2, 0);
            // The cached map is dropped so that the next access rebuilds it from the now-cleared
            // body rather than keeping the old entries.
            bodyMap_ = null;
        }

        /// <summary>
        /// Gets and sets names of maps (and fields).
        /// </summary>
        public System.Collections.IEnumerator MapNames
        {
            get
            {
                return BodyMap.Keys.GetEnumerator();
            }
        }

        /// <summary>
        /// Get object from map by specified name.
        /// </summary>
        /// <param name="name">name of object in map</param>
        /// <returns>value for given name</returns>
        public Object GetObject(String name)
        {
            return BodyMap[name];
        }

        /// <summary>
        /// Add object to message map with given name.
        /// </summary>
        /// <param name="name">key place in message map</param>
        /// <param name="value">value is being added to message map</param>
        public void SetBoolean(String name, bool value)
        {
            // Assigning to an existing name replaces its value. The change reaches the payload
            // only when UpdateDataFields runs.
            BodyMap[name] = value;
        }

        /// <summary>
        /// Add object to message map with given name.
        /// </summary>
        /// <param name="name">key place in message map</param>
        /// <param name="value">value is being added to message map</param>
        public void SetByte(String name, byte value)
        {
            BodyMap[name] = value;
        }

        /// <summary>
        /// Add object to message map with given name.
        /// </summary>
        /// <param name="name">key place in message map</param>
        /// <param name="value">value is being added to message map</param>
        public void SetShort(String name, short value)
        {
            BodyMap[name] = value;
        }

        /// <summary>
        /// Add object to message map with given name.
        /// </summary>
        /// <param name="name">key place in message map</param>
        /// <param name="value">value is being added to message map</param>
        public void SetChar(String name, char value)
        {
            BodyMap[name] = value;
        }

        /// <summary>
        /// Add object to message map with given name.
        /// </summary>
        /// <param name="name">key place in message map</param>
        /// <param name="value">value is being added to message map</param>
        public void SetInt(String name, int value)
        {
            BodyMap[name] = value;
        }

        /// <summary>
        /// Add object to message map with given name.
        /// </summary>
        /// <param name="name">key place in message map</param>
        /// <param name="value">value is being added to message map</param>
        public void SetLong(String name, long value)
        {
            BodyMap[name] = value;
        }

        /// <summary>
        /// Add object to message map with given name.
        /// </summary>
        /// <param name="name">key place in message map</param>
        /// <param name="value">value is being added to message map</param>
        public void SetFloat(String name, float value)
        {
            BodyMap[name] = value;
        }

        /// <summary>
        /// Add object to message map with given name.
        /// </summary>
        /// <param name="name">key place in message map</param>
        /// <param name="value">value is being added to message map</param>
        public void SetDouble(String name, double value)
        {
            BodyMap[name] = value;
        }

        /// <summary>
        /// Add object to message map with given name.
        /// </summary>
        /// <param name="name">key place in message map</param>
        /// <param name="value">value is being added to message map</param>
        public void SetString(String name, String value)
        {
            BodyMap[name] = value;
        }

        /// <summary>
        /// Add object to message map with given name.
        /// </summary>
        /// <param name="name">key place in message map</param>
        /// <param name="value">value is being added to message map</param>
        public void SetBytes(String name, byte[] value)
        {
            BodyMap[name] = value;
        }

        /// <summary>
        /// Add object to message map with given name.
        /// </summary>
        /// <param name="name">key place in message map</param>
        /// <param name="value">value is being added to message map</param>
        public void SetObject(String name, Object value)
        {
            BodyMap[name] = value;
        }

        /// <summary>
        /// The state of msessage, is the map with given name key?
        /// </summary>
        /// <param name="name">key in serched map</param>
        /// <returns>state of key in message map</returns>
        public bool ItemExists(String name)
        {
            return BodyMap.Contains(name);
        }
    }
}
