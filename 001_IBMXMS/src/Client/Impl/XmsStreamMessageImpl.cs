namespace IBM.XMS.Client.Impl
{
    using System;
    using System.Collections;
    using System.Text;

    using IBM.XMS.Client;
    using IBM.XMS.Util;
    using IBM.XMS.Provider;



    /// <summary>
    /// Stream message whose body is an ordered list of typed elements. Elements are written in
    /// order, and after Reset they are read back in the same order. An element that fails type
    /// conversion, or a bytes element that is only partly delivered, stays pending for the next
    /// read call.
    /// </summary>
    internal class XmsStreamMessageImpl : XmsMessageImpl, IStreamMessage
    {
        /// <summary>
        /// Maximum number of StreamData elements to write in a call to ToString
        /// </summary>
        private const int MAX_ELEMENTS_IN_TO_STRING = 32;

        /// <summary>
        /// Literal used to start the body of a StreamMessage's toString
        /// </summary>
        private const String STREAM_BODY_START = "<stream>";

        /// <summary>
        /// Literal used to end the body of a StreamMessage's toString
        /// </summary>
        private const String STREAM_BODY_END = "</stream>";

        /// <summary>
        /// A string used to indicate the item type of the stream message in toString
        /// </summary>
        private const String STREAM_ELT_NAME = "elt";

        /// <summary>
        /// Holds the body. Every read, write and Reset goes through this object, and ToString lists
        /// its StreamData.
        /// </summary>
        private ProviderStreamMessage providerStreamMessage_ = null;

        /// <summary>
        /// For ReadBytes(byte[] value), Part of chunk of bytes element 
        /// in StreamMessage body has already read or not
        /// </summary>
        private bool partReadBytesElement_ = false;

        /// <summary>
        /// The last field value that was read from the message.
        /// This field is only required when the destination buffer passed to an
        /// overload of the Get methods is not large enough to hold the last item
        /// that was read.
        /// For example, if a field with 10 bytes is pending, but the buffer that
        /// was passed to ReadBytes is only 8 bytes, then 2 bytes will be left-over.
        /// Retaining the last read object allows us to continue on the next call
        /// to one of the methods.
        /// This member will hold the appropriate data based on the type of the last
        /// read operation.
        /// This style of implementation was chosen, because it takes advantage of
        /// the normal behaviour when converting between the internal and external
        /// representation of the data.  Since all of the other methods just do their
        /// thing normally, there's no reason to re-implement this interesting corner
        /// case in each one.
        /// </summary>
        private object currentField_ = null;

        /// <summary>
        /// This flag is set to true when the last field that was read hasn't been
        /// completely consumed by the user.
        /// This can happen either when a primitive type conversion causes an
        /// exception, or when the user wants to get a chunk of bytes and the
        /// buffer that he passes to ReadBytes is smaller than the size of the
        /// byte field.
        /// In this mode, we don't pay the cost of reading from the IO stream.
        /// The next method that is called will skip this step and will use the
        /// cached data value that was read from the IO stream.
        /// </summary>
        private bool retrying_ = false;

        /// <summary>
        /// A read position in a buffer for a partially read Bytes.
        /// </summary>
        private int readPos_ = 0;

        /// <summary>
        /// Save a buffer for a partially read Bytes.
        /// </summary>
        private byte[] bytesRead = null;

        private static readonly TraceComponent tc = Tr.Register(typeof(XmsStreamMessageImpl), "XmsClientImpl", "amqmxmsstd.NLS.CWSMQMessages");

        /// <summary>
        /// New messages start through ClearBody and are typed as stream messages.
        /// </summary>
        public XmsStreamMessageImpl(XmsSessionImpl session)
            : base(session)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "XmsStreamMessageImpl_ctor(session)");
            // ClearBody runs before messageType_ is assigned, so it must not depend on
            // messageType_ being MESSAGETYPE_STREAM.
            this.ClearBody();
            messageType_ = XmsMessageImpl.MESSAGETYPE_STREAM;
            if (tc.EntryEnabled) Tr.Exit(tc, "XmsStreamMessageImpl_ctor(session)");
        }
        public XmsStreamMessageImpl(String connectionType)
            : base(connectionType)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "XmsStreamMessageImpl_ctor(connectionType)");
            // Same setup as the session constructor, used when only a connection type name is
            // available.
            this.ClearBody();
            messageType_ = XmsMessageImpl.MESSAGETYPE_STREAM;
            if (tc.EntryEnabled) Tr.Exit(tc, "XmsStreamMessageImpl_ctor(connectionType)");
        }

        internal XmsStreamMessageImpl(ProviderStreamMessage newMsg
                                      , XmsSessionImpl newSess
                                      , String connectionTypeName)
            : base(newMsg, newSess, connectionTypeName)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "XmsStreamMessageImpl_ctor(newMsg,newSess,connectionTypeName)");
            // A message built around an existing provider message is reset to its first element
            // and made read-only. This lets it be read at once, without the caller calling Reset.
            providerStreamMessage_ = newMsg;
            messageType_ = XmsMessageImpl.MESSAGETYPE_STREAM;

            try
            {
                providerStreamMessage_.Reset();
                retrying_ = false;
                SetBodyReadyOnly();
            }
            catch (XMSException xmsex)
            {
                if (tc.DebugEnabled) Tr.Exception(tc, xmsex);
                throw;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "XmsStreamMessageImpl_ctor(newMsg,newSess,connectionTypeName)");
            }
        }


        internal XmsStreamMessageImpl(XmsSessionImpl session
                                      , IStreamMessage streamMessage)
            : base(session, streamMessage)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "XmsStreamMessageImpl_ctor(session,streamMessage)");
            messageType_ = XmsMessageImpl.MESSAGETYPE_STREAM;

            try
            {
                // Copies every element of the source message in order, which advances the source's
                // read position to its end. The source body must be readable.
                while (true) // Loop breaks on EOF thrown from ReadObject
                {
                    WriteObject(streamMessage.ReadObject());
                }
            }
            catch (MessageEOFException)
            {
                // ReadObject threw EOF, just continue on our merry way
                return;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "XmsStreamMessageImpl_ctor(session,streamMessage)");
            }
        }

        public virtual Boolean ReadBoolean()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadBoolean()");
            Boolean ret = false;

            try
            {
                Object obj = GetNextField("ReadBoolean");
                // retrying_ is cleared only after ParseBoolean succeeds. If the conversion throws,
                // the same element is returned to the next read. The other typed read methods
                // follow the same order.
                ret = ParseBoolean(obj, "");
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadBoolean(): Return value = " + ret);
                retrying_ = false;
            }
            catch (XMSException xms)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadBoolean(): " + xms);
                throw;
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadBoolean(): " + e);
                throw;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadBoolean()");
            }
            
            return ret;
        }

        public virtual Byte ReadByte()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadByte()");

            try
            {
                Object obj = GetNextField("ReadByte");
                Byte ret = ParseByte(obj, "");
                retrying_ = false;
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadByte(): Return value = " + ret);
                return ret;
            }
            catch (XMSException xms)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadByte(): " + xms);
                throw;
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadByte(): " + e);
                throw;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadByte()");
            }
        }

        public short ReadSignedByte()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadSignedByte()");
            try
            {
                Object obj = GetNextField("ReadSignedByte");
                short ret = ParseSignedByte(obj, "");
                retrying_ = false;
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadSignedByte(): Return value = " + ret);
                return ret;
            }
            catch (XMSException xms)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadSignedByte(): " + xms);
                throw;
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadSignedByte(): " + e);
                throw;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadSignedByte()");
            }
        }

        public virtual int ReadBytes(byte[] value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadBytes()");

            // check for bad parm
            if (null == value)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadBytes(): Error: User buffer is null");

                // A null buffer is rejected before any field is fetched, so the pending element
                // and its read position are left unchanged.
                ArgumentNullException xe = (ArgumentNullException)XMSErrUtils.NewException(typeof(ArgumentNullException), "NULL_ARGUMENT_CWSMQ0320", new Object[] { "value", "ReadBytes(Byte[])"}, null, this, tc);
                throw xe;
            }

            try
            {
                int readCount = 0; // number of byte to be read into the user buffer this time.

                // readPos_ and bytesRead are reloaded only when no bytes element is partly
                // delivered. Otherwise reading continues at readPos_ in the cached array.
                if (false == partReadBytesElement_)
                {
                    readPos_ = 0; // Initial value is zero
                    Object value1 = GetNextField("ReadBytes");
                    bytesRead = ParseBytes(value1, "");
                    // When ParseBytes yields null, -1 is returned and retrying_ is left as
                    // GetNextField set it.
                    if (null == bytesRead) return -1;
                    // An empty element returns 0. It is consumed only when the caller's buffer is
                    // non-empty. With a zero-length buffer, retrying_ stays true as GetNextField
                    // set it, so the same empty element is offered again.
                    if (0 == bytesRead.Length)
                    {
                        if (0 != value.Length) retrying_ = false; // Not call GetNextField() next time

                        return 0;
                    }
                }

                // Worked example: a 10-byte element read with an 8-byte buffer. The first call
                // copies bytes 0 to 7 and returns 8. The second call skips GetNextField, copies
                // the remaining 2 bytes and returns 2. Only the third call fetches the next
                // element.
                int remainingBytes = bytesRead.Length - readPos_; // number of remaining bytes would be read by next time
                if (remainingBytes > value.Length)
                {
                    // Bytes element has been cut off by the length of the user buffer 
                    // Note: StreamMessage can read the user buffer which has any length
                    readCount = value.Length;
                }
                else
                {
                    readCount = remainingBytes;
                }

                // A full buffer may mean more bytes remain, so the element is kept pending and
                // GetNextField is skipped next time. A short copy means the element is finished.
                // If the element exactly fills the buffer (8 bytes into 8), the next call finds 0
                // remaining and returns -1, which clears the flags. A zero-length buffer always
                // takes the pending branch and returns -1 without consuming anything.
                if (readCount == value.Length)
                {
                    retrying_ = true; // Not call GetNextField() next time
                    partReadBytesElement_ = true;
                }
                else
                {
                    retrying_ = false; // Call GetNextField() next time
                    partReadBytesElement_ = false;
                }
                // if fully read... 
                if (readCount == 0) return -1;

                // Copying next bytes... ...or the rest of the bytes from bytesRead to the user buffer
                Buffer.BlockCopy(bytesRead, readPos_, value, 0, readCount);
                // readPos_ advances by the bytes just copied. Together with bytesRead, it is the
                // resume point for the next chunk of the same element.
                readPos_ = readPos_ + readCount;

                return readCount;
            }
            catch (XMSException xms)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadBytes(): " + xms);
                throw;
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadBytes(): " + e);
                throw;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadBytes()");
            }
        }

        public Int16 ReadShort()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadShort()");

            try
            {
                Object obj = GetNextField("ReadShort");
                Int16 ret = ParseInt16(obj, "");
                retrying_ = false;
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadShort(): Return value = " + ret);
                return ret;
            }
            catch (XMSException xms)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadShort(): " + xms);
                throw;
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadShort(): " + e);
                throw;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadShort()");
            }
        }

        public Char ReadChar()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadChar()");

            try
            {
                Object obj = GetNextField("ReadChar");
                // A null element cannot become a Char, so this throws NullReferenceException.
                // retrying_ is left true, so the null stays pending.
                if (null == obj)
                {
                    throw XMSErrUtils.NewException(typeof(System.NullReferenceException),
                                                   "NULL_CHAR_CWSMQ0147",
                                                   null,
                                                   null,
                                                   this,
                                                   tc);
                }
                Char ret = ParseChar(obj, "");
                retrying_ = false;
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadChar(): Return value = " + ret);
                return ret;
            }
            catch (XMSException xms)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadChar(): " + xms);
                throw;
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadChar(): " + e);
                throw;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadChar()");
            }
        }

        public Int32 ReadInt()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadInt()");

            try
            {
                Object obj = GetNextField("ReadInt");
                Int32 ret = ParseInt32(obj, "");
                retrying_ = false;
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadInt(): Return value = " + ret);
                return ret;
            }
            catch (XMSException xms)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadInt(): " + xms);
                throw;
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadInt(): " + e);
                throw;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadInt()");
            }
        }

        public Int64 ReadLong()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadLong()");

            try
            {
                Object obj = GetNextField("ReadLong");
                Int64 ret = ParseInt64(obj, "");
                retrying_ = false;
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadLong(): Return value = " + ret);
                return ret;
            }
            catch (XMSException xms)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadLong(): " + xms);
                throw;
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadLong(): " + e);
                throw;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadLong()");
            }
        }

        public float ReadFloat()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadFloat()");

            try
            {
                Object obj = GetNextField("ReadFloat");
                float ret = ParseSingle(obj, "");
                retrying_ = false;
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadFloat(): Return value = " + ret);
                return ret;
            }
            catch (XMSException xms)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadFloat(): " + xms);
                throw;
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadFloat(): " + e);
                throw;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadFloat()");
            }
        }

        public Double ReadDouble()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadDouble()");

            try
            {
                Object obj = GetNextField("ReadDouble");
                Double ret = ParseDouble(obj, "");
                retrying_ = false;
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadDouble(): Return value = " + ret);
                return ret;
            }
            catch (XMSException xms)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadDouble(): " + xms);
                throw;
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadDouble(): " + e);
                throw;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadDouble()");
            }
        }

        public String ReadString()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadString()");
            String ret = null;
            try
            {
                Object obj = GetNextField("ReadString");
                // A null element is returned as null and retrying_ is left unchanged.
                if (obj != null)
                {
                    String s = obj as String;
                    if (s != null)
                    {
                        ret = s;
                    }
                    else if (obj is Byte[])
                    {
                        Exception ex = NewBadConvertException(obj, "", "String", tc, "ReadString(): ");
                        if (tc.DebugEnabled) Tr.Debug(tc, "ReadString(): " + ex);
                        throw ex;
                    }
                    else 
                    {
                        ret = obj.ToString();
                    }
                    retrying_ = false;
                    if (tc.DebugEnabled) Tr.Debug(tc, "ReadString(): Return value = " + ret);
                    return ret;
                }
                else
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ReadString(): Return value is null");
                    return null;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadString()");
            }
        }

        public Object ReadObject()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadObject()");

            try
            {
                // No conversion is applied, so the element is always consumed once GetNextField
                // returns it.
                Object value = GetNextField("ReadObject");
                retrying_ = false;
                return value;
            }
            catch (XMSException xms)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadObject(): " + xms);
                throw;
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "ReadObject(): " + e);
                throw;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadObject()");
            }
        }

        /// <summary>
        /// Write a Boolean element to StreamMessage body.  The value written will
        ///        be stored as a Boolean element.
        /// </summary>
        public virtual void WriteBoolean(Boolean x)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteBoolean(bool x)");

            try
            {
                WriteObject(x);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteBoolean(bool x)");
            }
        }

        /// <summary>
        /// Write a Byte element to StreamMessage body.  The value written will
        ///        be stored as a Byte element.
        /// </summary>
        public virtual void WriteByte(Byte x)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteByte(byte x)");
            try
            {
                WriteObject(x);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteByte(byte x)");
            }
        }

        /// <summary>
        /// Write a Short element to StreamMessage body.  The value written will
        ///        be stored as a Short element.
        /// </summary>
        public virtual void WriteShort(Int16 x)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteShort(short x)");
            try
            {
                WriteObject(x);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteShort(short x)");
            }
        }

        /// <summary>
        /// Write a char element to StreamMessage body.  The value written will
        ///        be stored as a Character element.
        /// </summary>
        public virtual void WriteChar(Char x)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteChar(char x)");
            try
            {
                WriteObject(x);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteChar(char x)");
            }
        }

        /// <summary>
        /// Write an Int32 element to StreamMessage body.  The value written will
        ///        be stored as an Int32 element.
        /// </summary>
        public virtual void WriteInt(Int32 x)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteInt(int x)");
            try
            {
                WriteObject(x);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteInt(int x)");
            }
        }

        /// <summary>
        /// Write an Int64 element to StreamMessage body.  The value written will
        ///        be stored as an Int64 element.
        /// </summary>
        public virtual void WriteLong(Int64 x)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteLong(long x)");
            try
            {
                WriteObject(x);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteLong(long x)");
            }
        }

        /// <summary>
        /// Write a Float element to StreamMessage body.  The value written will
        ///        be stored as a Float element.
        /// </summary>
        public virtual void WriteFloat(float x)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteFloat(float x)");
            try
            {
                WriteObject(x);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteFloat(float x)");
            }
        }

        /// <summary>
        /// Write a Double element to StreamMessage body.  The value written will
        ///        be stored as a Double element.
        /// </summary>
        public virtual void WriteDouble(Double x)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteDouble(double x)");
            try
            {
                WriteObject(x);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteDouble(double x)");
            }
        }

        /// <summary>
        /// Write a String element to StreamMessage body.  The value written will
        ///        be stored as a String element.
        /// </summary>
        public virtual void WriteString(String x)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteString(String x)");
            try
            {
                WriteObject(x);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteString(String x)");
            }
        }

        /// <summary>
        /// Write an arbitrary length byte array to StreamMessage body.  The value written will
        ///        be stored as a Byte[] element.
        ///
        ///        Data is copied out of the source byte array, so changes to the data in the
        ///        source array after the call has been made are not actually written to the
        ///        StreamMessage body.
        /// </summary>
        public virtual void WriteBytes(byte[] x)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteBytes(byte[] x)");

            try
            {
                if (null == x)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "WriteBytes(byte[]): Params: value is null");
                    WriteObject(x);
                }
                else
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "WriteBytes(byte[]): Params: value is non-null, length = "
                                                   + x.Length);
                    // The bytes are copied before writing, so later changes to the caller's array
                    // do not alter the body. A null array is written as a null element.
                    Byte[] copy = new Byte[x.Length];
                    Buffer.BlockCopy(x, 0, copy, 0, x.Length);
                    WriteObject(copy);
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteBytes(byte[] x)");
            }
        }

        /// <summary>
        /// <para>Writes a portion of a byte array as a Byte[] to the stream message.</para>
        /// </summary>
        /// <param name="x">The byte array to be written</param>
        /// <param name="offset">The initial offset within the byte array</param>
        /// <param name="len">The number of bytes to be used</param>
        /// <exception cref="XMSException">
        /// <para>An XMSException will be thrown if the method fails due to an API internal failure, the client connection breaking, or because the message body is in read-only mode.</para>
        /// </exception>
        /// <overloads>
        /// <para>Write a portion of a byte array as a Byte[] element to StreamMessage body. The value written will
        ///        be stored as a Byte[] element.</para>
        /// </overloads>

        public virtual void WriteBytes(byte[] x, int offset, int len)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteBytes(byte[], int, int)");

            Byte[] copy = null;

            try
            {
                // A null array writes a null element and offset and len are ignored. Otherwise the
                // element holds exactly len bytes starting at offset.
                if (null == x)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "WriteBytes(byte[], int, int): Params: value is null");
                }
                else
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "WriteBytes(byte[], int, int): Params: value is non-null, length = "
                                                      + x.Length);
                    copy = new Byte[len];
                    // An offset or len outside the array makes BlockCopy throw before WriteObject
                    // runs, so nothing is written.
                    Buffer.BlockCopy(x, offset, copy, 0, len);
                }
                WriteObject(copy);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteBytes(byte[] x,offset,len)");
            }
        }

        /// <summary>
        /// <para>
        /// Write a signed byte value to StreamMessage body.  The value is
        /// stored as a Byte element.
        /// </para>
        /// </summary>
        public void WriteSignedByte(short value)
        {
            // Only the low 8 bits of the value are kept, and it is stored as a Byte element. In an
            // unchecked context, -1 is stored as 255 and 300 as 44.
            WriteByte((byte)value);
        }

        /// <summary>
        /// Write an object to StreamMessage body. 
        /// As of 1.1 methods are provided to write 
        /// primitive types.
        /// <para>
        /// Generic primitive or array of primitives can be passed in.
        /// </para>
        /// </summary>
        public virtual void WriteObject(Object value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteObject()");

            if (null == value)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "WriteObject(): Params: value is null");
            }
            else
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "WriteObject(): Params: value is non-null");
            }

            try
            {
                // Writability is checked before the type, so a read-only body rejects even a
                // supported value.
                CheckBodyWriteable("WriteObject");
                // Only these element types are accepted, plus null. Any other type, for example
                // SByte or an Int32 array, raises MessageFormatException and writes nothing.
                if (null == value
                    || value is String
                    || value is Char
                    || value is Boolean
                    || value is Byte
                    || value is Int16
                    || value is Int32
                    || value is Int64
                    || value is float
                    || value is Double
                    || value is Byte[])
                {
                    providerStreamMessage_.WriteObject(value);
                }
                else
                {
                    throw XMSErrUtils.NewException(typeof(MessageFormatException), "BAD_OBJECT_CWSMQ0141", 
                        new Object[] { value.GetType().FullName }, 
                        null, this, tc);
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteObject(value)");
            }
        }

        /// <summary>
        /// Puts the message body in read-only mode and repositions the stream 
        /// of bytes to the beginning.
        /// </summary>
        public virtual void Reset()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Reset()");

            try
            {
                // All chunk state is cleared together with the provider reset. Otherwise the first
                // read after Reset would continue a bytes element from before it.
                retrying_ = false;
                partReadBytesElement_ = false;
                readPos_ = 0;
                bytesRead = null;

                providerStreamMessage_.Reset();
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Reset()");
            }
        }

        /// <summary>
        /// <para>Creates an underlying provider stream message.</para>
        /// </summary>
        /// <param name="session">The session used to create the provider session</param>
        /// <returns>A new stream message</returns>

        protected override ProviderMessage CreateProviderMessage(XmsSessionImpl session)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CreateProviderMessage(session)");

            // A message created without a session gets a provider message with no provider
            // session.
            if (null != session)
            {
                // The result is also kept in providerStreamMessage_, which all body operations in
                // this class use.
                providerStreamMessage_ = providerMessageFactory_.CreateStreamMessage(session.ProviderSession);
            }
            else
            {
                providerStreamMessage_ = providerMessageFactory_.CreateStreamMessage(null);
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "CreateProviderMessage(session)");
            return providerStreamMessage_;
        }

        /// <summary>
        /// <para>Generate a suitable hash code.</para>
        /// </summary>
        /// <return> A suitable hash value.
        /// </return>

        public override int GetHashCode()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetHashCode()");

            // A message with no provider message hashes to 0. Otherwise the hash is the provider
            // message's hash.
            if (null == providerStreamMessage_)
            {
                return 0;
            }
            int hash = providerStreamMessage_.GetHashCode();

            if (tc.EntryEnabled) Tr.Exit(tc, "GetHashCode()");
            return hash;
        }

        /// <summary>
        /// <para>Get Next Field</para>
        /// </summary>
        /// <param name="callingMethodName">The calling method name</param>
        /// <returns>the next field</returns>
        /// <exception cref="XMSException">
        /// <para>An XMSException will be thrown if the method fails due to an API internal failure, the client connection breaking, or because the message body is in write-only mode.</para>
        /// </exception>
        /// <overloads>
        /// <para>Fetches the next field irrespective of the present ready state of the message body.
        /// In the case where we're retrying, this will return the existing field that we have cached.</para>
        /// </overloads>   

        public virtual object GetNextField(String callingMethodName)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetNextField(callingMethodName)");

            try
            {
                CheckBodyReadable(callingMethodName);

                // While retrying_ is true, the cached element is returned and the provider is not
                // read. This is how a failed conversion or a partly read bytes element is offered
                // again to the next call.
                if (retrying_)
                {
                    return currentField_;
                }

                currentField_ = null;
                // retrying_ is set before the read, and callers clear it only after their
                // conversion succeeds. A conversion that throws therefore leaves the element
                // pending. For example, ReadString on a byte array throws, and a following
                // ReadBytes returns that same array.
                retrying_ = true;
                currentField_ = providerStreamMessage_.ReadObject();
                // A null from the provider is treated as the end of the body and raises
                // MessageEOFException. retrying_ is not cleared on this path.
                if (currentField_ == null)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "GetNextField() : It seems like message end. Last read elementName is null");

                    throw XMSErrUtils.NewException(typeof(MessageEOFException),
                                                   "GetNextField()",
                                                   null,
                                                   null,
                                                   this,
                                                   tc);
                }
                return currentField_;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetNextField(callingMethodName)");
            }
        }

        /// <summary>
        /// <para>
        /// Returns a string representation of this message: the base message
        /// representation followed by up to the first 32 stream elements, one per line.
        /// </para>
        /// </summary>

        public override String ToString()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ToString()");

            String result = base.ToString();

            // The leading newline separates the element list from the base message text.
            StringBuilder sb = new StringBuilder("\n");

            try
            {
                ArrayList elements = providerStreamMessage_.StreamData;
                if (elements != null)
                {
                    int len = elements.Count;
                    // At most MAX_ELEMENTS_IN_TO_STRING (32) elements are listed, one per line.
                    // For 40 elements, the first 32 are printed followed by a "..." line.
                    int lenToUse = (len <= MAX_ELEMENTS_IN_TO_STRING) ? len : MAX_ELEMENTS_IN_TO_STRING;

                    for (int i = 0; i < lenToUse; i++)
                    {
                        Object o = elements[i];
                        // Null elements are printed as "<null>" so that each element still gets
                        // its own line.
                        if (o == null)
                        {
                            o = "<null>";
                        }
                        sb.Append(o);
                        sb.Append("\n");
                    }

                    if (len > MAX_ELEMENTS_IN_TO_STRING)
                    {
                        sb.Append("...\n");
                    }
                }
            }
            catch (XMSException)
            {
                // Ignore any exception that is thrown, resulting in
                // not appending any StreamMessage data
            }

            // If StreamData throws an XMSException, the base text is still returned, with only the
            // newline appended.
            result = result + sb.ToString();

            if (tc.EntryEnabled) Tr.Exit(tc, "ToString()");
            return result;
        }
    }
}
