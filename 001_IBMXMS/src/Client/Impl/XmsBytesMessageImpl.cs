using System; //Type Byte[]
using System.IO; //MemoryStream
using System.Text; //StringBuilder
using System.Collections; //Hashtable

using IBM.XMS.Util;

namespace IBM.XMS.Client.Impl
{
    /// <summary>
    /// Implementation of an XMS ByteMessage.
    /// </summary>
    internal class XmsBytesMessageImpl : XmsMessageImpl, IBytesMessage
    {
        //-----------------------------------------------------------------------
        // Local Variables.
        //-----------------------------------------------------------------------
        #region local variables

        private static readonly TraceComponent tc = Tr.Register(typeof(XmsBytesMessageImpl), "XmsClientImpl", "amqmxmsstd.NLS.CWSMQMessages");

        /// <summary>
        /// The provider ByteMessage.
        /// </summary>
        private IBM.XMS.Provider.ProviderBytesMessage providerBytesMessage_;

        /// <summary>
        /// Set to true once the underlying ProviderBytesMessage buffer
        /// has been set with the encoded value.
        /// </summary>
        private bool providerBytesBodySet_ = false;

        /// <summary>
        /// Remember the last encoding used for the message buffer.
        /// </summary>
        int lastEncoding_ = 0;

        //Arrays to hold offsets and sizes of integers that may need to be reversed.
        //They are only reversed before sending when the encoding set is different
        //from the default representation, which is why they need to be remembered.
        // Recorded integers are stored in an ArrayList (which is synchronized).
        // Each pair of elements in the list is a pair of integer arrays. 
        // The first array contains the integer offsets, 
        // the second contains the integer sizes.

        /// <summary>
        /// no of integer offsets stored in the array.
        /// </summary>
        private int integerCount = 0;

        private int[] intOffsets_ = new int[ARRAY_SIZE];   // Offsets to Integers already recorded.
        private int[] intSizes_ = new int[ARRAY_SIZE];    // Lengths of Integers already recorded.
        private System.Collections.ArrayList integers = null; // Holds recorded container arrays.


        // Arrays that hold values and offsets of floats that need to be reversed and/or 
        // converted

        /// <summary>
        /// Actual float objects (Doubles or Floats)
        /// </summary>
        private System.Collections.ArrayList floatValues_ = new System.Collections.ArrayList();

        /// <summary>
        /// Offsets to the float values
        /// </summary>
        private System.Collections.ArrayList floatOffsets_ = new System.Collections.ArrayList();


        /// <summary>
        /// The binary encodings for the various data types as supported by WMQ.
        /// </summary>

        // Constants defining the integer encoding 
        public const int ENC_INTEGER_MASK = 0x00F;

        // Constants defining the float encoding mask
        public const int ENC_FLOAT_MASK = 0xF00;

        // Constants defining the integer encoding values
        public const int ENC_INTEGER_UNDEFINED = 0;
        public const int ENC_INTEGER_NORMAL = 1;
        public const int ENC_INTEGER_REVERSED = 2;

        // Constants defining the float encoding values
        public const int ENC_FLOAT_UNDEFINED = 0;
        public const int ENC_FLOAT_IEEE_NORMAL = 0x100;
        public const int ENC_FLOAT_IEEE_REVERSED = 0x200;
        public const int ENC_FLOAT_S390 = 0x300;

        /// <summary>
        /// Integers start in reversed byte order and floats in reversed IEEE order. EncodeBody
        /// compares these fields with the encoding requested at send time and converts only where
        /// they differ.
        /// </summary>
        private int integerEncoding_ = ENC_INTEGER_REVERSED;
        private int floatEncoding_ = ENC_FLOAT_IEEE_REVERSED;

        private const int ARRAY_SIZE = 20; // Default Container size

        private byte[] tempBuf_ = new byte[8]; // Temporary buffer (respone for float etc coversions)

        private bool populatedByClient_ = true; // For incoming messages this will be false, as the message will be readonly.

        /// <summary>
        /// The body of the message kept after Body msg is Reset(), when data stream is 
        /// converted into view available on read.
        /// </summary>
        private byte[] dataBuffer_;

        /// <summary>
        /// Current position in the message data buffer.
        /// </summary>
        private int dataStart_;


        /// <summary>
        /// Provider data stream where bytes are written until the message is sent.
        /// At send this is transferred to 'dataBuffer_'where any necessary reversal is 
        /// done prior to sending down to provider .
        /// </summary>
        MemoryStream writeBytes_;

        /// <summary>
        /// The stream used to write to the writeBytes_ MemoryStream.
        /// </summary>
        DataWriter writer_;

        /// <summary>
        /// Read-Only stream created from the message data buffer when the message is updated and then set to read-only 
        /// </summary>
        MemoryStream readStream_;

        StreamMarkMgr markMgr_ = null;

        /// <summary>
        /// If we try to convert this message to a transmission buffer on transmission
        /// we will cache it for future access and toStrings, etc.
        /// </summary>
        string cachedBytesToString_ = null;
        UTF8Encoding utfEncoding_ = null;

        private bool requiresInit = false;

        #endregion

        //-----------------------------------------------------------------------
        // Constructors.
        //-----------------------------------------------------------------------
        #region constructors

        /// <summary>
        /// Constructor used when an application wants to create a new outgoing XmsBytesMessageImpl.
        /// </summary>
        protected internal XmsBytesMessageImpl(XmsSessionImpl session) : base(session)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "XmsBytesMessageImpl_ctor(session)", new Object[] { });

            try
            {
                // Create dataBuffer to write bytes, ensure object is in a writeable state, etc.
                this.ClearBody();

                this.messageType_ = MESSAGETYPE_BYTES;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "XmsBytesMessageImpl_ctor(session)", new Object[] { });
            }
        }

        /// <summary>
        /// Constructor used when an application wants to create a new outgoing XmsBytesMessageImpl.
        /// </summary>
        public XmsBytesMessageImpl(string connectionType) : base(connectionType)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "XmsBytesMessageImpl_ctor(connectionType)",
                    new Object[] { });

            try
            {
                // Create dataBuffer to write bytes, ensure object is in a writeable state, etc.
                this.ClearBody();

                this.messageType_ = MESSAGETYPE_BYTES;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "XmsBytesMessageImpl_ctor(connectionType)", 
                        new Object[] { });
            }
        }

        /// <summary>
        ///  Constructor used when an provider code wants to wrap an incoming message as an XmsBytesMessageImpl.
        /// </summary>
        internal XmsBytesMessageImpl(IBM.XMS.Provider.ProviderBytesMessage providerBytesMessage,
                 XmsSessionImpl xmsSession, string connectionTypeName)
            : base(providerBytesMessage, xmsSession, 
                connectionTypeName)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "XmsBytesMessageImpl_ctor(providerBytesMessage, xmsSession," +
                    "connectionTypeName)", new Object[] { });
            try
            {
                // Mark the message class that we need to initialise, and defer this
                // until absolutely necessary ie it is asked for data rather than 
                // having the metadata set.
                requiresInit = true;

                this.providerBytesMessage_ = providerBytesMessage;

                // Incoming messages are ALWAYS read only
                this.SetBodyReadyOnly();

                this.messageType_ = MESSAGETYPE_BYTES;

            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "XmsBytesMessageImpl_ctor" +
                    "(providerBytesMessage, xmsSession,connectionTypeName)",
                    new Object[] { });
            }
        }

        /// <summary>
        /// Constructor used when an application wants to copy a bytes message
        /// </summary>
        internal XmsBytesMessageImpl(XmsSessionImpl session, IBytesMessage bytesMessage)
            : base(session, bytesMessage)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "XmsBytesMessageImpl_ctor(session, " +
                "bytesMessage)", new Object[] { });
            try
            {
                // Create dataBuffer to write bytes, ensure object is in a writeable state, etc.
                this.ClearBody();

                // Reset puts the source into read mode from its start, so the whole source body is
                // copied and the source is left readable.
                bytesMessage.Reset();
                // Allocate a buffer in the max. size
                int bufSize = 32768;
                int readBuf = 0;
                long msgLen = bytesMessage.BodyLength;
                if (msgLen > bufSize)
                {
                    readBuf = bufSize;
                }
                else
                {
                    // For a body of 32768 bytes or fewer the buffer is the exact body size. An
                    // empty body gives a zero-length buffer, and the loop then ends at once.
                    readBuf = (int)msgLen;
                }
                byte[] buf = new byte[readBuf];
                int numRead = 0;
                // ReadBytes returns -1 at the end of the data and 0 for a zero-length buffer, so
                // either result ends the loop.
                while ((numRead = bytesMessage.ReadBytes(buf)) > 0)
                {
                    WriteBytes(buf, 0, numRead);
                }
                this.messageType_ = MESSAGETYPE_BYTES;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "XmsBytesMessageImpl_ctor(session, " +
                    "bytesMessage)", new Object[] { });
            }
        }

        #endregion


        //-----------------------------------------------------------------------
        // Properties.
        //-----------------------------------------------------------------------
        #region properties


        /// <summary>
        /// Property to provide access to the underlying provider message
        /// </summary>
        internal override IBM.XMS.Provider.ProviderMessage ProviderMessage
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ProviderMessage.get()",
                    new Object[] { });

                // A read-only body was either received or already encoded by Reset, so the
                // provider bytes are returned as they are.
                if (!this.IsBodyReadOnly)
                {
                    //Determine encoding to use for String and Numbers, if not set in properties...
                    int encoding = integerEncoding_ | floatEncoding_;

                    // Check if encoding property is set..
                    if (PropertyExists("JMS_IBM_Encoding"))
                    {
                        // A JMS_IBM_Encoding property replaces the default combination completely.
                        // Its integer and float parts are both taken from this one value.
                        encoding = GetIntProperty("JMS_IBM_Encoding");
                    }

                    //Now check if message needs to be encoded
                    if (!providerBytesBodySet_ || encoding != lastEncoding_)
                    {
                        //First encode the body
                        byte[] encodedBody = EncodeBody(encoding);

                        //Then set the provider message body
                        providerBytesMessage_.Bytes = encodedBody;

                        //Set the last encoding used to encode the message
                        lastEncoding_ = encoding;

                        //Set flag so the body is not encoded and set again unless the 
                        //body is changed or clearBody() is called
                        providerBytesBodySet_ = true;
                    }
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "ProviderMessage.get()", 
                    new Object[] { });

                return this.providerBytesMessage_;
            }
        }

        #endregion

        //-----------------------------------------------------------------------
        // Methods
        //-----------------------------------------------------------------------
        #region methods





        /// <summary>
        /// Called to create the inner provider Message
        /// </summary>
        protected override IBM.XMS.Provider.ProviderMessage CreateProviderMessage(XmsSessionImpl session)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateProviderMessage(XmsSessionImpl)", new Object[] { });

            if (session != null)
            {
                providerBytesMessage_
                    = providerMessageFactory_.CreateBytesMessage(session.ProviderSession);

            }
            else
            {
                providerBytesMessage_
                    = providerMessageFactory_.CreateBytesMessage(null);
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "CreateProviderMessage(XmsSessionImpl)", new Object[] { });

            return providerBytesMessage_;
        }


        //Utility methods


        /// <summary>
        /// Return a byte-array, possibly reversing integers and/or convert doubles and floats, according
        /// to settings.
        /// </summary>
        private byte[] EncodeBody(int encoding)
        {
            // These hold the two halves of the requested encoding. For example, 0x111 splits into
            // integer value 1 (normal) and float value 0x100 (IEEE normal).
            int convertIntEncodeValue = 0;
            int convertFloatEncodeValue = 0;

            if (tc.EntryEnabled)
                Tr.Entry(tc, "EncodeBody(encoding)", new Object[] { });
            try
            {
                // Every call works on a fresh snapshot of the written bytes. Reversing in place
                // therefore never alters writeBytes_, so encoding again with a different value
                // starts from the bytes as written.
                dataBuffer_ = writeBytes_.ToArray();           // Get bytes from buffer

                // Only client-written bodies have recorded offsets. A received body is returned as
                // an unchanged copy.
                if (populatedByClient_)
                {
                    convertIntEncodeValue = encoding & ENC_INTEGER_MASK;
                    convertFloatEncodeValue = encoding & ENC_FLOAT_MASK;

                    // If the encoding flags are different then

                    if ((this.integerEncoding_ <= ENC_INTEGER_NORMAL && convertIntEncodeValue == ENC_INTEGER_REVERSED) ||
                        (this.integerEncoding_ == ENC_INTEGER_REVERSED && convertIntEncodeValue <= ENC_INTEGER_NORMAL))
                    {
                        //Reverse all the recorded integer containers 
                        if (integers != null)
                        {
                            // The list holds pairs: an offsets array at even index i and the
                            // matching sizes array at i + 1. Each pair is always a full container
                            // of ARRAY_SIZE entries, so every slot is reversed.
                            for (int i = 0; i < integers.Count; i += 2)
                            {
                                int[] recOffsets = (int[])integers[i];
                                int[] recSizes = (int[])integers[i + 1];
                                for (int j = 0; j < ARRAY_SIZE; j++)
                                    ArrayUtil.Reverse(dataBuffer_, recOffsets[j], recSizes[j]);
                            } // for
                        }
                        // Reverse the integers within the current container...
                        for (int i = 0; i < integerCount; i++)
                        {
                            ArrayUtil.Reverse(dataBuffer_, intOffsets_[i], intSizes_[i]);
                        }
                    } // Need to reverse integers?


                    // Floats are rewritten from the recorded value rather than by swapping bytes.
                    // This lets the target format differ in layout as well as in byte order.
                    if (this.floatEncoding_ != convertFloatEncodeValue
                        && floatOffsets_ != null && floatValues_ != null)
                    {
                        //Convert all the recorded floats...
                        for (int i = 0; i < floatOffsets_.Count; i++)
                        {
                            object value = floatValues_[i];
                            int offset = Convert.ToInt32(floatOffsets_[i]);

                            if (value is Single)
                            {
                                // Floating point
                                Single fltVal = Convert.ToSingle(value);
                                byte[] b = new byte[4];
                                // We can convert floats and doubles to IEEE format (normal & reverse) only.
                                if (convertFloatEncodeValue == ENC_FLOAT_IEEE_NORMAL
                                    || convertFloatEncodeValue == ENC_FLOAT_IEEE_REVERSED)
                                {
                                    b = BitConverter.GetBytes(fltVal);
                                }
                                else
                                {
                                    //Bad encoding found
                                    throw XMSErrUtils.NewException(typeof(XMSException), "BAD_ENCODING_CWSMQ0134", new Object[] { convertFloatEncodeValue }, null, this, tc);
                                } // }else
                                // BitConverter output is reversed here only for the normal form.
                                // The reversed form is used as BitConverter returns it.
                                if (convertFloatEncodeValue == ENC_FLOAT_IEEE_NORMAL)
                                {
                                    ArrayUtil.Reverse(b, 0, b.Length);
                                }

                                Buffer.BlockCopy(b, 0, dataBuffer_, offset, 4);

                            } // if float instance
                            else if (value is Double)
                            {
                                // Double precision float.
                                Double dblVal = Convert.ToDouble(value);
                                byte[] b = new byte[8];
                                switch (convertFloatEncodeValue)
                                {
                                    case ENC_FLOAT_IEEE_NORMAL:
                                    case ENC_FLOAT_IEEE_REVERSED:
                                        b = BitConverter.GetBytes(dblVal);
                                        break;

                                    // Doubles in S390 format raise a plain Exception instead of
                                    // the XMS bad-encoding error raised for other values.
                                    case ENC_FLOAT_S390:
                                        throw new Exception("FUNCTION NOT SUPPORTED");

                                    default:
                                        throw XMSErrUtils.NewException(typeof(XMSException), "BAD_ENCODING_CWSMQ0134", new Object[] { convertFloatEncodeValue }, null, this, tc);
                                }
                                if (convertFloatEncodeValue == ENC_FLOAT_IEEE_NORMAL)
                                {
                                    ArrayUtil.Reverse(b, 0, b.Length);
                                }
                                Buffer.BlockCopy(b, 0, dataBuffer_, offset, 8);
                            } // else instanceof Double
                        } //for(i=0;i< floatOffsets_.size(); i++)
                    } // Need to Convert floats?
                }
                else // incoming messages, just return a copy.
                {
                    // Takes a copy of the dataBuffer_ and returns it.
                    byte[] send = new byte[dataBuffer_.Length];
                    // A copy is returned so that the caller holds an array separate from
                    // dataBuffer_, which the read side keeps using.
                    Buffer.BlockCopy(dataBuffer_, 0, send, 0, dataBuffer_.Length);
                    return send;
                }
            }
            catch (System.IO.IOException e)
            {
                throw XMSErrUtils.NewException(typeof(XMSException), "DATA_STREAM_PROBLEM_CWSMQ0135", null, e, this, tc, "XmsProbeIds.BytesMessage_ExportBody_1");
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "EncodeBody(encoding)", new Object[] { });
            }
            return dataBuffer_;
        }

        #endregion


        //---------------------------------------------------------------------
        // Implementation of XMS BytesMessageImpl methods.
        //---------------------------------------------------------------------
        #region XMS BytesMessageImpl methods

        /// <summary>
        /// Returns the length of the body of the message.
        /// </summary>
        public long BodyLength
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "BodyLength.get()", new Object[] { });

                if (requiresInit)
                {
                    LazyInit();
                }

                CheckBodyReadable("BodyLength.get_");

                long length;
                if (IsBodyReadOnly)
                {
                    // After Reset the length counts only the bytes from dataStart_ onward. With no
                    // buffer the length is 0.
                    if (dataBuffer_ == null)
                        length = 0;
                    else // Need to take into account that the dataBuffer_ may have been reset.
                        length = dataBuffer_.Length - dataStart_;
                }
                else
                {
                    if (writeBytes_ == null)
                        length = 0;
                    else
                        length = writeBytes_.Length;
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "BodyLength.get()", new Object[] { });

                return length;
            }
        }

        /// <summary>
        /// Lazy init for incoming messages.
        /// </summary>
        private void LazyInit()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "LazyInit()", new Object[] { });

            // The flag is cleared first so that LazyInit runs at most once, even when the property
            // lookup below throws.
            requiresInit = false;

            try
            {
                this.dataBuffer_ = providerBytesMessage_.Bytes;

                // Check if the message is empty - we can't have a read stream
                // on 0 bytes
                if (dataBuffer_ == null)
                {
                    dataBuffer_ = new byte[0];
                }

                // An empty body leaves readStream_ null. Every typed read then fails in
                // CheckNonNullReadStream with an end-of-message error instead of reading from an
                // empty stream.
                if (dataBuffer_.Length != 0)
                    readStream_ = new MemoryStream(dataBuffer_);

                markMgr_ = new StreamMarkMgr(readStream_);

                // Set the encoding on the incoming message
                if (PropertyExists("JMS_IBM_Encoding"))
                {
                    // A received body is decoded in the sender's encoding. For example, 0x222
                    // gives reversed integers (2) and reversed IEEE floats (0x200).
                    int encoding = GetIntProperty("JMS_IBM_Encoding");

                    this.integerEncoding_ = (encoding & ENC_INTEGER_MASK);
                    this.floatEncoding_ = (encoding & ENC_FLOAT_MASK);
                }
            }
            catch (XMSException e)
            {
                if (tc.EntryEnabled)
                    Tr.Exception(tc, e);
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "LazyInit()", new Object[] { });
        }

        /// <summary>
        /// Clear out the message body.  Clearing a message's body does not clear
        /// its header fields or its properties.
        /// </summary>
        public override void ClearBody()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ClearBody()", new Object[] { });

            try
            {
                // Clear the base ClearBody
                base.ClearBody();

                // Dropping the read-side state here means a cleared message is writeable again,
                // starting from an empty stream.
                dataBuffer_ = null;
                dataStart_ = 0;
                readStream_ = null;
                writeBytes_ = new MemoryStream();
                writer_ = new DataWriter(writeBytes_);
                // Clear the bit that indicates the helper methods populated the message
                //  rather than the provider.
                populatedByClient_ = true;

                //Remove any old encoding properties
                if (providerBytesMessage_ != null)
                {
                    // Encoding and character-set properties from the previous body are removed, so
                    // the new body uses the default encodings unless they are set again.
                    providerBytesMessage_.RemoveProperty("JMS_IBM_Encoding");
                    providerBytesMessage_.RemoveProperty("JMS_IBM_Character_Set");
                }

                // Reset integer to default encoding
                this.integerEncoding_ = integerEncoding_ = ENC_INTEGER_REVERSED;

                // Reset float to default encoding 
                this.floatEncoding_ = floatEncoding_ = ENC_FLOAT_IEEE_REVERSED;


                // Reset offset/header container arrays to default  value
                intOffsets_.Initialize();
                intSizes_.Initialize();
                integerCount = 0;
                integers = null;

                // Clear Float arrays.
                if (floatValues_ != null)
                {
                    floatValues_.Clear();
                    floatOffsets_.Clear();
                }

                this.cachedBytesToString_ = null;

                // Reset flag indicating the underlying provider message is in 
                // sync with this message
                providerBytesBodySet_ = false;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "ClearBody()", new Object[] { });
            }
        }

        /// <summary>
        /// Check whether the read stream has been created.
        /// </summary>
        private void CheckNonNullReadStream()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CheckNonNullReadStream()", new Object[] { });

            try
            {
                // A null stream means the body is empty, or it was written but not yet Reset. Both
                // cases are reported as end of message.
                if (readStream_ == null)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "CheckNonNullReadStream()" +
                            " : readStream_ is null, throwing MessageEOFException",
                            new Object[] { });

                    throw XMSErrUtils.NewException(typeof(MessageEOFException),
                        "END_BYTESMESSAGE_CWSMQ0136", null, null, this, tc);


                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "CheckNonNullReadStream()", new Object[] { });
            }
        }

        /// <summary>
        /// Read a boolean value from the byte message stream.
        /// </summary>
        public bool ReadBoolean()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadBoolean()", new Object[] { });

            try
            {
                if (requiresInit)
                {
                    LazyInit();
                }

                CheckBodyReadable("ReadBoolean");
                CheckNonNullReadStream();

                int value = readStream_.ReadByte();
                // ReadByte returns -1 at the end of the stream, which is reported as an error
                // instead of a value.
                if (value < 0)
                {
                    XMSException ex = (XMSException)NLSHelper.CreateException("XMSCC0065", null);

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "Throwing exception : " + ex, new Object[] { });

                    throw ex;
                }

                // Any non-zero byte reads as true, not only the 1 that WriteBoolean writes.
                return !(value == 0);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadBoolean()", new Object[] { });
            }
        }

        /// <summary>
        /// Read a byte value from the byte message stream.
        /// </summary>
        public byte ReadByte()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadByte()", new Object[] { });

            try
            {
                if (requiresInit)
                {
                    LazyInit();
                }

                CheckBodyReadable("ReadByte");
                CheckNonNullReadStream();

                int value = readStream_.ReadByte();
                if (value < 0)
                {
                    XMSException ex = (XMSException)NLSHelper.CreateException("XMSCC0065", null);

                    if (tc.DebugEnabled)
                        Tr.Exception(tc, ex);

                    throw ex;
                }

                return (byte)value;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadByte()", new Object[] { });
            }
        }

        /// <summary>
        /// Read a byte array from the byte message stream.
        /// </summary>
        public int ReadBytes(byte[] value, int length)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadBytes(value,length)", new Object[] { });

            try
            {
                if (requiresInit)
                {
                    LazyInit();
                }

                CheckBodyReadable("ReadBytes(Byte[], Int32)");
                CheckNonNullReadStream();

                // A negative length is rejected before any use of the buffer.
                if (length < 0)
                {
                    throw new IndexOutOfRangeException("ReadBytes(Byte[], " + "Int32) : length");
                }

                if (value == null)
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ReadBytes(Byte[], Int32): value is null.",
                        new Object[] { });

                    // A null buffer skips length bytes instead of reading them. It returns 0 and
                    // fails if fewer than length bytes remain.
                    if ((readStream_.Position + length) <= readStream_.Length)
                    {
                        readStream_.Seek(length, SeekOrigin.Current);
                        return 0; //Indicates we have skipped bytes
                    }
                    else
                        throw new IndexOutOfRangeException("ReadBytes(Byte[], " + "Int32) : length");

                }
                else if (length > value.Length)
                {
                    throw new IndexOutOfRangeException("ReadBytes(Byte[], " +
                        "Int32) : length");
                }

                //Java returns -1 if end of stream.. equiv in .net is 0
                int nBytesRead = readStream_.Read(value, 0, length);
                // Stream.Read returns 0 at the end of the data. This is mapped to -1 unless the
                // requested length was 0, in which case 0 is returned.
                return nBytesRead == 0 && length > 0 ? -1 : nBytesRead;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadBytes(value,length)", new Object[] { });
            }
        }

        /// <summary>
        /// Read a byte array from the byte message stream.
        /// </summary>
        public int ReadBytes(byte[] value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadBytes(value)", new Object[] { });

            try
            {
                // A null array throws here on value.Length, before the skip path of the
                // two-argument overload can be reached.
                return ReadBytes(value, value.Length);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadBytes(value)", new Object[] { });
            }
        }

        /// <summary>
        /// Read a signed byte value from the byte message stream.
        /// </summary>
        public short ReadSignedByte()
        {
            if (tc.DebugEnabled) Tr.Debug(tc, "ReadSignedByte()", new Object[] { });
            // The byte is reinterpreted as signed before it is widened. For example, 0xFF reads as
            // -1, not 255.
            return (sbyte)ReadByte();
        }

        /// <summary>
        /// Read a char value from the byte message stream.
        /// </summary>
        public char ReadChar()
        {
            char value = '\0';

            if (tc.EntryEnabled) Tr.Entry(tc, "ReadChar()", new Object[] { });

            try
            {
                if (requiresInit)
                {
                    LazyInit();
                }

                CheckBodyReadable("ReadChar");
                CheckNonNullReadStream();

                // The mark lets a failed read move the stream back, so a short read consumes no
                // bytes and can be retried.
                using (StreamMark mark = markMgr_.StreamMark)
                {
                    byte[] data = new byte[2];
                    data[0] = (byte)readStream_.ReadByte();
                    int lastByte = readStream_.ReadByte();
                    data[1] = (byte)lastByte;

                    // Only the second byte is tested. If the first read hit the end, the second
                    // also returns -1, so one test covers both.
                    if (lastByte < 0)
                    {
                        mark.Reset();

                        XMSException ex = (XMSException)NLSHelper.CreateException("XMSCC0065", null);

                        if (tc.DebugEnabled)
                            Tr.Exception(tc, ex);

                        throw ex;
                    }
                    // Reversed order is taken to be the order BitConverter reads. Any other
                    // integer encoding is byte-swapped first.
                    if (integerEncoding_ == ENC_INTEGER_REVERSED)
                    {
                        value = BitConverter.ToChar(data, 0);
                    }
                    else
                    {
                        Array.Reverse(data);
                        value = BitConverter.ToChar(data, 0);
                    }

                    return value;

                } //using
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadChar()", new Object[] { value });
            }
        }

        /// <summary>
        /// Read a double value from the byte message stream.
        /// </summary>
        public double ReadDouble()
        {
            double value = 0.0;

            if (tc.EntryEnabled) Tr.Entry(tc, "ReadDouble()", new Object[] { });

            try
            {
                if (requiresInit)
                {
                    LazyInit();
                }

                CheckBodyReadable("ReadDouble");
                CheckNonNullReadStream();

                using (StreamMark mark = markMgr_.StreamMark)
                {
                    byte[] data = new byte[8];
                    // Fewer than 8 bytes left means end of data. The position is restored before
                    // the error is raised.
                    if (readStream_.Read(data, 0, 8) < 8)
                    {
                        mark.Reset();

                        XMSException ex = (XMSException)NLSHelper.CreateException("XMSCC0065", null);

                        if (tc.DebugEnabled)
                            Tr.Exception(tc, ex);

                        throw ex;
                    }

                    // Decoding follows the float part of the sender's encoding. S390 and undefined
                    // encodings are reported as unsupported, with the value shown in hex.
                    switch (this.floatEncoding_)
                    {
                        case ENC_FLOAT_IEEE_REVERSED:
                            value = BitConverter.ToDouble(data, 0);
                            break;

                        case ENC_FLOAT_IEEE_NORMAL:
                            Array.Reverse(data);
                            value = BitConverter.ToDouble(data, 0);
                            break;

                        case ENC_FLOAT_S390:
                            {
                                Hashtable inserts = new Hashtable();
                                inserts.Add("JMS_IBM_Encoding", floatEncoding_.ToString("X2"));

                                XMSException ex = (XMSException)NLSHelper.CreateException("XMSCC0063", inserts);

                                if (tc.DebugEnabled)
                                    Tr.Exception(tc, ex);

                                throw ex;
                            }

                        default:
                            {
                                Hashtable inserts = new Hashtable();
                                inserts.Add("JMS_IBM_Encoding", floatEncoding_.ToString("X2"));

                                XMSException ex = (XMSException)NLSHelper.CreateException("XMSCC0063", inserts);

                                if (tc.DebugEnabled)
                                    Tr.Exception(tc, ex);

                                throw ex;
                            }
                    } //Case
                }
            }
            catch (IOException e)
            {
                throw XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSMQ0142", new Object[] { e, "ReadDouble" }, e, this, tc);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadDouble()", new Object[] { value });
            }

            return value;
        }

        /// <summary>
        /// Read a float value from the byte message stream.
        /// </summary>
        public float ReadFloat()
        {
            float value = 0.0f;

            if (tc.EntryEnabled) Tr.Entry(tc, "ReadFloat()", new Object[] { });

            try
            {
                if (requiresInit)
                {
                    LazyInit();
                }

                CheckBodyReadable("ReadFloat");
                CheckNonNullReadStream();

                using (StreamMark mark = markMgr_.StreamMark)
                {
                    byte[] data = new byte[4];
                    if (readStream_.Read(data, 0, 4) < 4)
                    {
                        mark.Reset();

                        XMSException ex =
                            (XMSException)NLSHelper.CreateException(
                                "XMSCC0065", null);

                        if (tc.DebugEnabled)
                            Tr.Exception(tc, ex);

                        throw ex;
                    }

                    switch (this.floatEncoding_)
                    {
                        case ENC_FLOAT_IEEE_REVERSED:
                            return BitConverter.ToSingle(data, 0);

                        case ENC_FLOAT_IEEE_NORMAL:
                            Array.Reverse(data, 0, 4);
                            return BitConverter.ToSingle(data, 0);

                        case ENC_FLOAT_S390:
                            {
                                Hashtable inserts = new Hashtable();
                                inserts.Add("JMS_IBM_Encoding",
                                    floatEncoding_.ToString("X2"));

                                XMSException ex =
                                    (XMSException)NLSHelper.CreateException(
                                        "XMSCC0063", inserts);

                                if (tc.DebugEnabled)
                                    Tr.Exception(tc, ex);

                                throw ex;
                            }


                        default:
                            {
                                Hashtable inserts = new Hashtable();
                                inserts.Add("JMS_IBM_Encoding",
                                    floatEncoding_.ToString("X2"));

                                XMSException ex =
                                    (XMSException)NLSHelper.CreateException(
                                        "XMSCC0063", inserts);

                                if (tc.DebugEnabled)
                                    Tr.Exception(tc, ex);

                                throw ex;
                            }


                    } //Case
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadFloat()", new Object[] { value });
            }
        }

        /// <summary>
        /// Read a signed 32-bit integer from the byte message stream.
        /// </summary>
        public int ReadInt()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadInt()", new Object[] { });

            int value = 0;

            try
            {
                if (requiresInit)
                {
                    LazyInit();
                }

                CheckBodyReadable("ReadInt");
                CheckNonNullReadStream();

                using (StreamMark mark = markMgr_.StreamMark)
                {
                    byte[] data = new byte[4];
                    // Integers report a short read as MessageEOFException. Booleans, bytes, chars,
                    // shorts, floats and doubles use the XMSCC0065 error instead.
                    if (readStream_.Read(data, 0, 4) < 4)
                    {
                        mark.Reset();

                        throw XMSErrUtils.NewException(typeof(MessageEOFException),
                            "END_BYTESMESSAGE_CWSMQ0136", null, null, this, tc);
                    }

                    if (integerEncoding_ == ENC_INTEGER_REVERSED)
                    {
                        value = BitConverter.ToInt32(data, 0);
                    }
                    else
                    {
                        Array.Reverse(data);
                        value = BitConverter.ToInt32(data, 0);
                    }

                    return value;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadInt()", new Object[] { value });
            }
        }

        /// <summary>
        /// Read a signed 64-bit integer from the byte message stream.
        /// </summary>
        public long ReadLong()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadLong()", new Object[] { });

            long value = 0;

            try
            {
                if (requiresInit)
                {
                    LazyInit();
                }

                CheckBodyReadable("ReadLong");
                CheckNonNullReadStream();

                using (StreamMark mark = markMgr_.StreamMark)
                {
                    byte[] data = new byte[8];

                    if (readStream_.Read(data, 0, 8) < 8)
                    {
                        mark.Reset();

                        throw XMSErrUtils.NewException(
                            typeof(MessageEOFException),
                            "END_BYTESMESSAGE_CWSMQ0136",
                            null, null, this, tc);
                    }

                    if (integerEncoding_ == ENC_INTEGER_REVERSED)
                    {
                        value = BitConverter.ToInt64(data, 0);
                    }
                    else
                    {
                        Array.Reverse(data);
                        value = BitConverter.ToInt64(data, 0);
                    }

                    return value;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadLong()", new Object[] { value });
            }
        }

        /// <summary>
        /// Read a signed short from the byte message stream.
        /// </summary>
        public short ReadShort()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadShort()", new Object[] { });

            short value = 0;

            try
            {
                if (requiresInit)
                {
                    LazyInit();
                }

                CheckBodyReadable("ReadShort");
                CheckNonNullReadStream();

                using (StreamMark mark = markMgr_.StreamMark)
                {
                    byte[] data = new byte[2];
                    data[0] = (byte)readStream_.ReadByte();
                    int lastByte = readStream_.ReadByte();
                    data[1] = (byte)lastByte;

                    if (lastByte < 0)
                    {
                        mark.Reset();

                        XMSException ex = (XMSException)NLSHelper.CreateException("XMSCC0065", null);

                        if (tc.DebugEnabled)
                            Tr.Exception(tc, ex);

                        throw ex;
                    }

                    if (integerEncoding_ == ENC_INTEGER_REVERSED)
                    {
                        value = BitConverter.ToInt16(data, 0);
                    }
                    else
                    {
                        Array.Reverse(data);
                        value = BitConverter.ToInt16(data, 0);
                    }

                    return value;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadShort()", new Object[] { value });
            }
        }

        /// <summary>
        /// Read an unsigned short from the byte message stream.
        /// </summary>
        public int ReadUnsignedShort()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadUnsignedShort()", new Object[] { });

            if (tc.EntryEnabled) Tr.Exit(tc, "ReadUnsignedShort()", new Object[] { });

            // The short is reinterpreted as unsigned before it is widened. For example, -1 becomes
            // 65535.
            return (int)(UInt16)ReadShort();
        }

        /// <summary>
        /// Read a string of UTF-8 bytes from the byte message stream.
        /// </summary>
        public string ReadUTF()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadUTF()", new Object[] { });

            string strUTF = "";

            try
            {
                // The caller's integer encoding is saved here because the length prefix is always
                // read big-endian (normal), whatever encoding the body uses.
                if (requiresInit)
                {
                    LazyInit();
                }

                int encoding = this.integerEncoding_;

                CheckBodyReadable("ReadUTF");
                CheckNonNullReadStream();

                // Set the MD encoding to NORMAL. So that big-endian encoding is followed
                // for reading the length of the String
                this.integerEncoding_ = ENC_INTEGER_NORMAL;

                using (StreamMark mark = markMgr_.StreamMark)
                {
                    // Get the size
                    int length = ReadUnsignedShort();
                    // The original encoding is restored straight after the length is read, so
                    // later integer reads use the body's encoding again.
                    this.integerEncoding_ = encoding;

                    // Get the bytes
                    long maxLen = readStream_.Length - readStream_.Position;

                    // Exactly the prefixed length is read, however many bytes remain. A shorter
                    // remainder gives a short read below.
                    if (maxLen != length)
                    {
                        maxLen = length;
                    }

                    byte[] data = new byte[maxLen];
                    // A short read moves the stream back to before the length prefix, so a failed
                    // ReadUTF consumes nothing.
                    if (ReadBytes(data) != maxLen)
                    {
                        mark.Reset();

                        throw XMSErrUtils.NewException(typeof(MessageEOFException),
                            "END_BYTESMESSAGE_CWSMQ0136", null, null, this, tc);
                    }

                    if (utfEncoding_ == null)
                        utfEncoding_ = new UTF8Encoding(false, true);

                    return utfEncoding_.GetString(data, 0, data.Length);
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadUTF()", new Object[] { strUTF });
            }
        }

        /// <summary>
        /// Store offset and length characteristics of an integer so that it can be
        /// reversed at send time if required.
        /// Offsets and sizes are stored in arrays, which are held in
        /// an array list. When each 'container' of arrays of values is full, it is
        /// added to a list of containers, and a new empty container is created.
        /// </summary>
        private void RecordInteger(int size, long offset)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "RecordInteger(size,offset)", new Object[] { });

            try
            {
                // A container is moved to the list only when the next value arrives. For example,
                // the 21st integer moves the first 20 entries into the list and starts a new
                // container at slot 0.
                if (integerCount == ARRAY_SIZE)
                {
                    //Add full container to list.
                    if (integers == null)
                        integers = ArrayList.Synchronized(new ArrayList());
                    integers.Add(intOffsets_);
                    integers.Add(intSizes_);

                    //Recreate a new empty container
                    intOffsets_ = new int[ARRAY_SIZE];
                    intSizes_ = new int[ARRAY_SIZE];

                    integerCount = 0;
                } // if

                // Add current values to container
                intOffsets_[integerCount] = Convert.ToInt32(offset);
                intSizes_[integerCount++] = size;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "RecordInteger(size,offset)", new Object[] { });
            }
        }


        /// <summary>
        /// Similar logic as record integer to minimise encoding cost on each write.
        /// </summary>
        private void RecordFloat(Object value, long offset)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "RecordFloat(value,offset)", new Object[] { });

            try
            {
                if (floatValues_ == null)
                {
                    // The lists are rebuilt here if they are null. The field initialisers normally
                    // create them, so this path applies only if they were set to null.
                    floatValues_ = new ArrayList(ARRAY_SIZE);
                    floatOffsets_ = new ArrayList(ARRAY_SIZE);
                }

                // Add passed values to container
                floatValues_.Add(value);
                // Values and offsets are appended together, so index i in one list always matches
                // index i in the other.
                floatOffsets_.Add(offset);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "RecordFloat(value,offset)", new Object[] { });
            }
        }

        /// <summary>
        /// Put the message body in read-only mode and repositions the stream to the
        /// beginning.
        /// </summary>
        public void Reset()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Reset()", new Object[] { });

            try
            {
                if (!IsBodyReadOnly)
                {
                    // The buffer is captured before EncodeBody so that the read view uses these
                    // bytes. EncodeBody then replaces dataBuffer_ with its own snapshot, which it
                    // converts in place.
                    this.dataBuffer_ = writeBytes_.ToArray();

                    //  This will set the message as readonly and encode it, which
                    // in turn will set the message length..... The lastencoding_ field
                    // is set here.
                    lastEncoding_ = integerEncoding_ | floatEncoding_;

                    // Set the encoded body of the message buffer
                    providerBytesMessage_.Bytes = EncodeBody(lastEncoding_);

                    // Close the modifiable message body
                    writer_.Close();
                    writer_ = null;

                    // Sets the IsReadOnly Field
                    this.SetBodyReadyOnly();
                }

                // Ensure data buffer is not null
                if (dataBuffer_ == null)
                {
                    dataBuffer_ = new byte[0];
                }


                // Recreate read-only streams
                readStream_ = new MemoryStream(dataBuffer_);

                // Seek to beginning of stream
                readStream_.Seek(this.dataStart_, SeekOrigin.Begin);

                // A new mark manager is needed because any earlier one is bound to the stream that
                // was just replaced.
                markMgr_ = new StreamMarkMgr(readStream_);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Reset()",
                    new Object[] { });
            }

            return;
        }


        /// <summary>
        /// Trace string representation of the message
        /// </summary>
        public override String ToString()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ToString()",
                   new Object[] { });

            try
            {
                // The hex dump is cached. Every write and ClearBody sets the cache back to null,
                // so the dump is rebuilt only after a change.
                if (cachedBytesToString_ == null)
                {
                    StringBuilder sb = new StringBuilder();
                    bool bytesReady = false;

                    if (requiresInit)
                    {
                        LazyInit();
                    }

                    if (!IsBodyReadOnly && readStream_ != null)
                    {
                        dataBuffer_ = readStream_.ToArray();
                        bytesReady = true;
                    }
                    else if (readStream_ == null)
                    {
                        dataBuffer_ = null;
                    }

                    if (dataBuffer_ != null)
                    {
                        // Print out the first 400 bytes of data.
                        int start = dataStart_;
                        // At most 10 rows of 40 bytes are dumped, which is 400 bytes. A row that
                        // reaches the end of the buffer is shortened and ends the loop.
                        for (int i = 0; i < 10; ++i)
                        {
                            if (dataBuffer_.Length <= start + 40)
                            {
                                BinToHex.Convert(dataBuffer_,
                                                 start,
                                                 dataBuffer_.Length - start,
                                                 sb);
                                start = dataBuffer_.Length;
                                sb.Append("\n");
                                break;
                            }

                            BinToHex.Convert(dataBuffer_,
                                             start,
                                             40,
                                             sb);

                            sb.Append("\n");
                            start += 40;
                        }

                        // The trailing "..." is added only when more bytes remain than were
                        // dumped.
                        if (start != dataBuffer_.Length)
                            sb.Append("...\n");
                    }

                    cachedBytesToString_ = sb.ToString();

                    if (bytesReady)
                    {
                        dataBuffer_.Initialize();
                    }
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ToString()", new Object[] { });
            }

            return base.ToString() + "\n" + cachedBytesToString_;
        }

        /// <summary>
        /// Write a boolean value to the byte message stream.
        /// </summary>
        public void WriteBoolean(bool value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteBoolean(value)", new Object[] { });

            try
            {
                CheckBodyWriteable("WriteBoolean");

                // We will always write "0" or "1" to represent true or false.
                WriteByte((byte)(value == true ? 1 : 0));
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteBoolean(value)", new Object[] { });
            }
        }

        /// <summary>
        /// Write a byte value to the byte message stream.
        /// </summary>
        public void WriteByte(byte value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteByte(value)", new Object[] { });

            try
            {
                CheckBodyWriteable("WriteByte");

                // Single bytes are never recorded, as they never need reversing.
                writer_.Write(value);

                this.cachedBytesToString_ = null;

                // Reset flag indicating the underlying provider message is in 
                // sync with this message
                providerBytesBodySet_ = false;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteByte(value)", new Object[] { });
            }
        }

        /// <summary>
        /// Write a portion of a byte array to the byte message stream.
        /// </summary>
        public void WriteBytes(byte[] value, int offset, int length)
        {
            if (tc.EntryEnabled) Tr.Entry(tc,
                 "WriteBytes(value,offset,length)", new Object[] { });

            try
            {
                if (value == null)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ReadBytes(): Error: User buffer is null", new Object[] { });
                    throw (ArgumentNullException)XMSErrUtils.NewException(typeof(ArgumentNullException),
                            "NULL_ARGUMENT_CWSMQ0320", new Object[] { "value", "ReadBytes(Byte[])" }, null, this, tc);
                }

                CheckBodyWriteable("WriteBytes_(byte[], int, int)");

                // Bytes are never recorded, as they never need reversing.
                writer_.Write(value, offset, length);
                this.cachedBytesToString_ = null;

                // Reset flag indicating the underlying provider message is in 
                // sync with this message
                providerBytesBodySet_ = false;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteBytes(value,offset,length)",
                    new Object[] { });
            }
        }

        /// <summary>
        /// Write a byte array to the byte message stream.
        /// </summary>
        public void WriteBytes(byte[] value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc,
                "WriteBytes(value)", new Object[] { });

            try
            {
                WriteBytes(value, 0, value.Length);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc,
                    "WriteBytes(value)", new Object[] { });
            }
        }

        /// <summary>
        /// Write a signed byte value to the byte message stream.
        /// </summary>
        public void WriteSignedByte(short value)
        {
            // Only the low 8 bits are kept. For example, -1 is written as 0xFF, and ReadSignedByte
            // reads it back as -1.
            WriteByte((byte)value);
            return;
        }

        /// <summary>
        /// Write a char value to the byte message stream.
        /// </summary>
        public void WriteChar(char value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteChar(value)", new Object[] { });

            try
            {
                CheckBodyWriteable("WriteChar");

                writer_.Write(value);
                // The recorded offset is the position just before the 2 bytes that were written,
                // so EncodeBody can swap exactly those bytes.
                RecordInteger(2, writer_.BaseStream.Position - 2);

                this.cachedBytesToString_ = null;

                // Reset flag indicating the underlying provider message is in 
                // sync with this message
                providerBytesBodySet_ = false;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteChar(value)", new Object[] { });
            }
        }

        /// <summary>
        /// Write a double value to the byte message stream.
        /// </summary>
        public void WriteDouble(double value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteDouble(value)", new Object[] { });

            try
            {
                CheckBodyWriteable("WriteDouble");

                // Record the position of the value in case it needs converting
                writer_.Write(value);
                // The double value itself is recorded along with its offset, so EncodeBody can
                // rebuild all 8 bytes in the target float format.
                RecordFloat(value, writer_.BaseStream.Position - 8);
                this.cachedBytesToString_ = null;

                // Reset flag indicating the underlying provider message is in 
                // sync with this message
                providerBytesBodySet_ = false;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteDouble(value)", new Object[] { });
            }
        }


        /// <summary>
        /// Write a float value to the byte message stream.
        /// </summary>
        public void WriteFloat(float value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteFloat(value)", new Object[] { });

            try
            {
                CheckBodyWriteable("WriteFloat");

                // Record the position of the value in case it needs converting
                writer_.Write(value);
                // The float value itself is recorded along with its offset, so EncodeBody can
                // rebuild all 4 bytes in the target float format.
                RecordFloat(value, writer_.BaseStream.Position - 4);
                this.cachedBytesToString_ = null;

                // Reset flag indicating the underlying provider message is in 
                // sync with this message
                providerBytesBodySet_ = false;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteFloat(value)", new Object[] { });
            }
        }
        

        /// <summary>
        /// Write an int value to the byte message stream.
        /// </summary>
        public void WriteInt(int value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteInt(value)", new Object[] { });

            try
            {
                CheckBodyWriteable("WriteInt");

                // Record the position of the value in case it needs reversing
                writer_.Write(value);
                // The offset points at the start of the 4 bytes just written.
                RecordInteger(4, writer_.BaseStream.Position - 4);

                this.cachedBytesToString_ = null;

                // Reset flag indicating the underlying provider message is in 
                // sync with this message
                providerBytesBodySet_ = false;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteInt(value)", new Object[] { });
            }
        }

        /// <summary>
        /// Write a long value to the byte message stream.
        /// </summary>
        public void WriteLong(long value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteLong(value)", new Object[] { });

            try
            {
                CheckBodyWriteable("WriteLong");

                writer_.Write(value);
                // The offset points at the start of the 8 bytes just written.
                RecordInteger(8, writer_.BaseStream.Position - 8);

                this.cachedBytesToString_ = null;

                // Reset flag indicating the underlying provider message is in 
                // sync with this message
                providerBytesBodySet_ = false;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteLong(value)", new Object[] { });
            }
        }

        /// <summary>
        /// Write an object to the byte message stream.
        /// </summary>
        public void WriteObject(Object value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteObject(value)", new Object[] { });

            try
            {
                if (value == null)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ReadBytes(): Error: User buffer is null", new Object[] { });
                    throw (ArgumentNullException)XMSErrUtils.NewException(typeof(ArgumentNullException),
                                  "NULL_ARGUMENT_CWSMQ0320",
                                  new Object[] { "value", "ReadBytes(Byte[])" },
                                  null,
                                  this,
                                  tc);
                }
                else
                {
                    CheckBodyWriteable("WriteObject");
                    this.cachedBytesToString_ = null;

                    // Reset flag indicating the underlying provider message is in 
                    // sync with this message
                    providerBytesBodySet_ = false;

                    // The runtime type selects the matching typed write. A string goes to
                    // WriteUTF, and any type not listed here raises MessageFormatException.
                    if (value is byte[])
                    {
                        byte[] data = (byte[])value;
                        WriteBytes(data);

                        return;
                    }
                    else if (value is String)
                    {
                        String str = (String)value;
                        WriteUTF(str);
                        return;
                    }
                    else if (value is int)
                    {
                        WriteInt((int)value);
                        return;
                    }
                    else if (value is byte)
                    {
                        WriteByte((byte)value);
                        return;
                    }
                    else if (value is long)
                    {
                        WriteLong((long)value);
                        return;
                    }
                    else if (value is short)
                    {
                        WriteShort((short)value);
                        return;
                    }
                    else if (value is float)
                    {
                        WriteFloat((float)value);
                        return;
                    }
                    else if (value is double)
                    {
                        WriteDouble((double)value);
                        return;
                    }
                    else if (value is char)
                    {
                        WriteChar((char)value);
                        return;
                    }
                    else if (value is bool)
                    {
                        WriteBoolean((bool)value);
                        return;
                    }
                    else
                    {
                        Hashtable inserts = new Hashtable();
                        inserts.Add("XMSC_INSERT_OBJECT", (value.GetType()));

                        MessageFormatException ex = (MessageFormatException)XMSErrUtils.NewException(typeof(MessageFormatException), "BAD_OBJECT_CWSMQ0141", new Object[] { inserts }, null, null);

                        if (tc.DebugEnabled)
                            Tr.Exception(tc, ex);

                        throw ex;
                    }
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteObject(value)", new Object[] { });
            }
        }

        /// <summary>
        /// Write a short value to the byte message stream.
        /// </summary>
        public void WriteShort(short value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteShort(value)", new Object[] { });

            try
            {
                CheckBodyWriteable("WriteShort");

                writer_.Write(value);
                // Shorts are recorded as 2-byte integers, the same way as chars.
                RecordInteger(2, writer_.BaseStream.Position - 2);

                this.cachedBytesToString_ = null;

                // Reset flag indicating the underlying provider message is in 
                // sync with this message
                providerBytesBodySet_ = false;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteShort(value)", new Object[] { });
            }
        }

        /// <summary>
        /// Write a string of UTF-8 bytes to the byte message stream.
        /// </summary>
        public void WriteUTF(string value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteUTF(value)", new Object[] { });

            try
            {
                CheckBodyWriteable("WriteUTF");

                //UTF is always BigEndian so no need to
                // record it to ensure it is reversed
                writer_.Write(value);

                this.cachedBytesToString_ = null;

                // Reset flag indicating the underlying provider message is in 
                // sync with this message
                providerBytesBodySet_ = false;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteUTF(value)", new Object[] { });
            }
        }





        #endregion

    }
}
