using System;
using IBM.XMS.Util;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Core;

namespace IBM.XMS.Impl
{
	/// <summary> This file contains the implementation of the interface <c>IBM.XMS.IStreamMessage</c>.
	///
	/// </summary>
	internal class StreamMessage : Message, IStreamMessage
	{
		/// <summary>
		/// All trace output from this class goes through this component, so entry and exit records
		/// depend on the flags it reports.
		/// </summary>
		private static readonly TraceComponent tc = Tr.Register(typeof(StreamMessage), "XmsExternal", "amqmxmsstd.NLS.CWSIAXMSMessages");

		/// <summary>
		/// The underlying stream that holds the typed fields; every read and write here is passed
		/// on to it, and StepBack on it undoes the last field read when a conversion fails.
		/// </summary>
		private IJsJmsStreamMessage streamMsg_;
		/// <summary>
		/// True while a byte array field has been handed out only in part by ReadBytes; while it is
		/// set, GetNextField refuses to move to another field.
		/// </summary>
		private bool partlyReadBytes_;
		/// <summary>
		/// The byte array field being handed out by ReadBytes across several calls.
		/// </summary>
		private byte[] bytesElement_;
		/// <summary>
		/// Position in bytesElement_ of the next byte ReadBytes will return.
		/// </summary>
		private int bytesElementOffset_;

		/// <summary> Creates a new instance which represents a Stream Message. This is
		/// called by internal methods to create a message to send.
		///
		/// </summary>
		/// <param name="connType">
		/// </param>
		public StreamMessage(ConnectionType connType)
            : base(connType)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "StreamMessage()");
			}
			
			messageClass_ = "XMS_MESSAGE_TYPE_STREAM";
			
			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "StreaMessageImpl()");
			}
		}
		
		/// <summary> Creates a new instance which represents a Stream Message. This is
		/// called by internal methods to create a message that has been received.
		///
		/// </summary>
		/// <param name="newMsg">The underlying IStreamMessage object.
		/// </param>
		/// <param name="newSess">The session.
		/// </param>
        internal StreamMessage(IJsJmsStreamMessage newMsg,
                               Session newSess)
            : base(newMsg, newSess)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "StreamMessage()");
			}
			
			// The underlying message must be stored before Reset is called on it, and the Reset
			// places a received message at its first field so it can be read.
			streamMsg_ = newMsg;
			messageClass_ = "XMS_MESSAGE_TYPE_STREAM";
			streamMsg_.Reset();
			
			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "StreaMessageImpl()");
			}
		}
		
		/// <summary> Creates a new instance which represents a Stream Message. This is
		/// called by Message.IMessageToXMSMessage.
		///
		/// </summary>
		/// <param name="streamMessage">The IStreamMessage object to be cloned.
		/// </param>
		internal StreamMessage(IStreamMessage streamMessage)
            : base(streamMessage)
		{
			try
			{
				if (tc.EntryEnabled)
				{
					Tr.Entry(tc, "StreamMessage()");
				}
				
				messageClass_ = "XMS_MESSAGE_TYPE_STREAM";
				
				// The source is rewound so that every field is copied, not only the ones after its
				// current read position.
				streamMessage.Reset();
				try
				{
					// The loop only ends when ReadObject throws, which happens at the end of the
					// stream, so the exception caught below is the normal way out.
					for (; ; )
					{
						WriteObject(streamMessage.ReadObject());
					}
				}
				catch (XMSException e)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "ctor(): Caught exception copying stream : " + e.ToString());
					}
					// The copy ends when the end of the stream is reached.
					return ;
				}
			}
			finally
			{
				if (tc.EntryEnabled)
				{
					Tr.Exit(tc, "StreaMessageImpl()");
				}
			}
		}
		
		/// <summary> Reads a long from the Stream Message stream.
		///
		/// </summary>
		/// <returns>The long read.
		/// </returns>
		public long ReadLong()
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "ReadLong()");
			}
			
			try
			{
				// GetNextField moves past the field first; if the conversion below fails, StepBack
				// puts the position back so the caller can read the same field again as another
				// type.
				System.Object tempObj_ = GetNextField("ReadLong");
				try
				{
					// The field may hold a narrower type or a string, and ParseInt64 converts it;
					// a value it cannot convert throws and is handled by the catch blocks below.
					long value_Renamed = ParseInt64(tempObj_, "");
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "ReadLong(): Returns long : " + value_Renamed);
					}
					return value_Renamed;
				}
				catch (XMSException e)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "ReadLong(): " + e.ToString());
					}
					// Undoes the move made by GetNextField, so a failed read does not use up the
					// field.
					streamMsg_.StepBack();
					throw;
				}
				catch (System.Exception e)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "ReadLong(): " + e.ToString());
					}
					streamMsg_.StepBack();
					throw;
				}
			}
			finally
			{
				if (tc.EntryEnabled)
				{
					Tr.Exit(tc, "ReadLong()");
				}
			}
		}
		
		/// <summary> Read a portion of the byte array from the Stream Message.
		///
		/// Reads a byte array field from the Stream Message into the initialized array <c>value</c>.
		///
		/// The first time the <c>readBytes</c> method is called, it returns the first
		/// byte or several bytes of the field in an array of size <c>value.Length</c>.
		///
		/// Subsequently, it returns the next set of <c>value.Length</c>
		/// bytes of the field. Note that the method returns an
		/// integer value specifying the number of bytes read; this value
		/// will always be less than or equal to the length of the array.
		///
		/// Note also that the array will contain new data only for the
		/// number of bytes returned; the remainder of the array will have
		/// the same contents as before.
		///
		/// </summary>
		/// <param name="value">The buffer the bytes are read into.
		///
		/// </param>
		/// <returns>The total number of bytes read into the buffer or -1 if there is no more data
		/// in the field or the field is null.
		/// </returns>
		public int ReadBytes(byte[] value)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "ReadBytes()");
			}
			
			try
			{
				// Number of bytes copied into the caller's buffer on this call.
				int i_;
				
				// Check if the body is readable.
				CheckBodyReadable("ReadBytes");
				
				int nBytesLeft;
				// A new byte array field is only fetched when the last one has been fully handed
				// out; otherwise reading goes on from bytesElement_ at bytesElementOffset_.
				if (partlyReadBytes_ == false)
				{
					System.Object tempObj_ = GetNextField("ReadBytes");
					byte[] objField_ = tempObj_ as byte[];
					// A null field gives -1, the same result as reaching the end of a byte array
					// field.
					if (tempObj_ == null)
					{
						return -1;
					}
					else
					{
						if (objField_ != null)
						{
							bytesElement_ = objField_;
							bytesElementOffset_ = 0;
							// Return 0 for a message containing an empty array.
							if (bytesElement_.Length == 0)
							{
								// An empty array gives 0, not -1, and partlyReadBytes_ stays
								// false, so the next call moves on to the next field.
								return 0;
							}
						}
						else
						{
							// A field that is not a byte array is put back so it can still be read
							// with a method of the right type.
							streamMsg_.StepBack();
							throw NewBadConvertException(tempObj_, "", "byte[]", tc, "ReadBytes(): ");
						}
					}
				}
				
				// This check comes after the field has been fetched, so a null buffer still uses
				// up the field and leaves it stored in bytesElement_.
				if (value == null)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "ReadBytes() : Error: value == null");
					}
					throw new ArgumentNullException("value");
				}

				// Example: with a 10-byte field and a 4-byte buffer, the calls return 4, 4, 2 and
				// then -1.
				nBytesLeft = bytesElement_.Length - bytesElementOffset_;
				if (nBytesLeft > value.Length)
				{
					i_ = value.Length;
				}
				else
				{
					i_ = nBytesLeft;
				}
				
				// A copy that exactly fills the buffer keeps the field open even when no bytes
				// remain, so the next call is the one that returns -1 and frees the stream. A
				// field of 8 bytes read with a 4-byte buffer returns 4, 4 and then -1.
				if (i_ == value.Length)
				{
					partlyReadBytes_ = true;
				}
				else
				{
					partlyReadBytes_ = false;
				}

                // The field is used up; partlyReadBytes_ was already cleared above, so the next
                // read moves to the next field.
                if (i_ == 0)
                {
                    return - 1;
                }
				
				Array.Copy(bytesElement_, bytesElementOffset_, value, 0, i_);
				bytesElementOffset_ = bytesElementOffset_ + i_;
				return i_;
			}
			finally
			{
				if (tc.EntryEnabled)
				{
					Tr.Exit(tc, "ReadBytes()");
				}
			}
		}
		
		/// <summary> Writes a byte to the Stream Message stream.
		///
		/// </summary>
		/// <param name="value">The value to be written.
		///
		/// </param>
		public void WriteByte(byte value)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "WriteByte()");
			}
			
			if (tc.DebugEnabled)
			{
				Tr.Debug(tc, "WriteByte(): Params: value = " + value);
			}
			
			// Check if the body is writeable.
			CheckBodyWriteable("WriteByte");
			
			// For now, the native layer also has to know about the types.
			streamMsg_.WriteByte(value);
			
			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "WriteByte()");
			}
		}
		
		/// <summary> Writes a byte to the Stream Message stream.
		/// Although the <c>value</c> parameter is declared a short, it must
		/// actually be a signed byte (between -128 and 127 inclusive).
		///
		/// </summary>
		/// <param name="value">The value to be written.
		///
		/// </param>
		public void WriteSignedByte(short value)
		{
			// The cast keeps only the low 8 bits, so -1 is written as 255; a value outside -128 to
			// 127 is cut down in the same way.
			WriteByte((byte) value);
		}
		
		/// <summary> Reads a Unicode character from the Stream Message.
		///
		/// </summary>
		/// <returns>The Unicode character read.
		/// </returns>
		public char ReadChar()
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "ReadChar()");
			}
			
			try
			{
				System.Object tempObj_ = GetNextField("ReadChar");
				// A null field cannot become a char, so this throws; the position is not moved
				// back here, so the null field counts as read.
				if (tempObj_ == null)
				{
					throw XMSErrUtils.NewException(typeof(System.NullReferenceException), "NULL_CHAR_CWSIA0164", null, null, this, tc, null);
				}
				
				// Only a field stored as a char can be read here; any other type is put back and
				// raises a conversion error.
				if (tempObj_ is Char)
				{
					char value_Renamed = (char) tempObj_;
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "ReadChar(): Returns char : " + value_Renamed);
					}
					return value_Renamed;
				}
				else
				{
					streamMsg_.StepBack();
					throw NewBadConvertException(tempObj_, "", "Char", tc, "ReadChar(): ");
				}
			}
			finally
			{
				if (tc.EntryEnabled)
				{
					Tr.Exit(tc, "ReadChar()");
				}
			}
		}
		
		/// <summary> Resets the stream to the beginning so Stream Message's content can be
		/// re-read.
		///
		/// </summary>
		public void Reset()
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "Reset()");
			}

			// Now the body is read only.
			this.BodyReadOnly = true;

			// Reset the stream
			streamMsg_.Reset();
			partlyReadBytes_ = false;
			bytesElement_ = null;
			bytesElementOffset_ = 0;
			
			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "Reset()");
			}
		}
		
		/// <summary> Reads a float from the Stream Message stream.
		///
		/// </summary>
		/// <returns>The float read.
		/// </returns>
		public float ReadFloat()
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "ReadFloat()");
			}
			
			try
			{
				System.Object tempObj_ = GetNextField("ReadFloat");
				try
				{
					// ParseSingle does the type conversion; any exception puts the field back
					// before being rethrown.
					float value_Renamed = ParseSingle(tempObj_, "");
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "ReadFloat(): Returns float : " + value_Renamed);
					}
					return value_Renamed;
				}
				catch (XMSException e)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "ReadFloat(): " + e.ToString());
					}
					streamMsg_.StepBack();
					throw;
				}
				catch (System.Exception e)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "ReadFloat(): " + e.ToString());
					}
					streamMsg_.StepBack();
					throw;
				}
			}
			finally
			{
				if (tc.EntryEnabled)
				{
					Tr.Exit(tc, "ReadFloat()");
				}
			}
		}
		
		/// <summary> Writes a string to the Stream Message stream.
		///
		/// </summary>
		/// <param name="value">The value to be written.
		///
		/// </param>
		public void WriteString(System.String value)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "WriteString()");
			}
			
			if (tc.DebugEnabled)
			{
				Tr.Debug(tc, "WriteString(): Params: value = " + value);
			}
			
			// Check if the body is writeable.
			CheckBodyWriteable("WriteString");
			
			// For now, the native layer also has to know about the types.
			streamMsg_.WriteString(value);
			
			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "WriteString()");
			}
		}
		
		/// <summary> Reads a double from the Stream Message stream.
		///
		/// </summary>
		/// <returns>The double read.
		/// </returns>
		public double ReadDouble()
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "ReadDouble()");
			}
			
			try
			{
				System.Object tempObj_ = GetNextField("ReadDouble");
				try
				{
					// ParseDouble does the type conversion; any exception puts the field back
					// before being rethrown.
					double value_Renamed = ParseDouble(tempObj_, "");
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "ReadDouble(): Returns double : " + value_Renamed);
					}
					return value_Renamed;
				}
				catch (XMSException e)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "ReadDouble(): " + e.ToString());
					}
					streamMsg_.StepBack();
					throw;
				}
				catch (System.Exception e)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "ReadDouble(): " + e.ToString());
					}
					streamMsg_.StepBack();
					throw;
				}
			}
			finally
			{
				if (tc.EntryEnabled)
				{
					Tr.Exit(tc, "ReadDouble()");
				}
			}
		}
		
		/// <summary> Writes a int to the Stream Message stream.
		///
		/// </summary>
		/// <param name="value">The value to be written.
		///
		/// </param>
		public void WriteInt(int value)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "WriteInt()");
			}
			
			if (tc.DebugEnabled)
			{
				Tr.Debug(tc, "WriteInt(): Params: value = " + value);
			}
			
			// Check if the body is writeable.
			CheckBodyWriteable("WriteInt");
			
			// For now, the native layer also has to know about the types.
			streamMsg_.WriteInt(value);
			
			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "WriteInt()");
			}
		}
		
		/// <summary> Writes a short to the Stream Message stream.
		///
		/// </summary>
		/// <param name="value">The value to be written.
		///
		/// </param>
		public void WriteShort(short value)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "WriteShort()");
			}
			
			if (tc.DebugEnabled)
			{
				Tr.Debug(tc, "WriteShort(): Params: value = " + value);
			}
			
			// Check if the body is writeable.
			CheckBodyWriteable("WriteShort");
			
			// For now, the native layer also has to know about the types.
			streamMsg_.WriteShort(value);
			
			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "WriteShort()");
			}
		}
		
		/// <summary> Reads a short from the Stream Message stream.
		///
		/// </summary>
		/// <returns>The short read.
		/// </returns>
		public short ReadShort()
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "ReadShort()");
			}
			
			try
			{
				System.Object tempObj_ = GetNextField("ReadShort");
				try
				{
					// ParseInt16 does the type conversion; any exception puts the field back
					// before being rethrown.
					short value_Renamed = ParseInt16(tempObj_, "");
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "ReadShort(): Returns short : " + value_Renamed);
					}
					return value_Renamed;
				}
				catch (XMSException e)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "ReadShort(): " + e.ToString());
					}
					streamMsg_.StepBack();
					throw;
				}
				catch (System.Exception e)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "ReadShort(): " + e.ToString());
					}
					streamMsg_.StepBack();
					throw;
				}
			}
			finally
			{
				if (tc.EntryEnabled)
				{
					Tr.Exit(tc, "ReadShort()");
				}
			}
		}
		
		/// <summary> Reads a byte from the Stream Message stream.
		///
		/// </summary>
		/// <returns>The byte read.
		/// </returns>
		public byte ReadByte()
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "ReadByte()");
			}
			
			try
			{
				System.Object tempObj_ = GetNextField("ReadByte");
				try
				{
					// ParseByte does the type conversion; any exception puts the field back before
					// being rethrown.
					byte value_Renamed = ParseByte(tempObj_, "");
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "ReadByte(): Returns byte : " + value_Renamed);
					}
					return value_Renamed;
				}
				catch (XMSException e)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "ReadByte(): " + e.ToString());
					}
					streamMsg_.StepBack();
					throw;
				}
				catch (System.Exception e)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "ReadByte(): " + e.ToString());
					}
					streamMsg_.StepBack();
					throw;
				}
			}
			finally
			{
				if (tc.EntryEnabled)
				{
					Tr.Exit(tc, "ReadByte()");
				}
			}
		}
		
		/// <summary> Reads a signed byte from the Stream Message stream.
		///
		/// </summary>
		/// <returns>The byte read.
		/// </returns>
		public short ReadSignedByte()
		{
			// The byte is read as its signed value, so 255 comes back as -1.
			return (sbyte) ReadByte();
		}
		
		/// <summary> Reads a string from the Stream Message.
		///
		/// </summary>
		/// <returns>the string read.
		/// </returns>
		public System.String ReadString()
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "ReadString()");
			}
			
			// A null field comes back as a null string and is not an error.
			System.String ret = null;
			System.Object tempObj_ = GetNextField("ReadString");
			if (tempObj_ != null)
			{
				System.String strField_ = tempObj_ as System.String;
				if (strField_ == null)
				{
					System.Exception e;
					// A byte array is the one type that cannot be turned into a string; it is put
					// back and a conversion error is thrown, so the caller can still read it with
					// ReadBytes.
					if (tempObj_ is byte[])
					{
						// Case where encoding or character set are not consistants with message content. 
						streamMsg_.StepBack();
						e = NewBadConvertException(tempObj_, "", "String", tc, "ReadString(): ");
						if (tc.DebugEnabled)
						{
							Tr.Debug(tc, "ReadString(): " + e.ToString());
						}
						throw e;
					}
					else
					{
						// Every other stored type is returned as its ToString text, for example an
						// int 42 gives "42".
						ret = tempObj_.ToString();
					}
				}
				else
				{
					ret = strField_;
				}
			}
			
			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "ReadString()");
			}

			return ret;
		}
		
		/// <summary> Writes an object to the Stream Message stream.
		///
		/// This method works only for the primitive object types (Byte, Short, etc.),
		/// String objects and byte arrays.
		///
		/// </summary>
		/// <param name="value">The value to be written.
		///
		/// </param>
		public void  WriteObject(object value)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "WriteObject()");
			}
			
			if (tc.DebugEnabled)
			{
				Tr.Debug(tc, "WriteObject(): Params: value = " + value);
			}
			
			// Check if the body is writeable.
			CheckBodyWriteable("WriteObject");

			// null and these types are the only values accepted; any other type raises a
			// MessageFormatException naming that type.
			if (value == null || value is string || value is char || value is bool || value is byte ||
				value is short || value is int || value is long || value is float || value is double || value is byte[])
			{
				// Defend against the shared byte[].
				byte[] theBytes = value as byte[];
				// The array is copied so that changes the caller makes later do not change the
				// message body.
				if(theBytes != null)
				{
					byte[] theCopy = new byte[theBytes.Length];
					Array.Copy(theBytes, 0, theCopy, 0, theBytes.Length);
					value = theCopy;
				}

				// For now, the native layer also has to know about the types.
				streamMsg_.WriteObject(value);
			}
			else
			{
				throw XMSErrUtils.NewException(typeof(MessageFormatException), "BAD_OBJECT_CWSIA0189", new object []{ value.GetType().FullName}, null, this, tc, null);
			}
			
			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "WriteObject()");
			}
		}
		
		/// <summary> Reads a boolean from the Stream Message stream.
		///
		/// </summary>
		/// <returns>The boolean read.
		/// </returns>
		public bool ReadBoolean()
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "ReadBoolean()");
			}
			
			bool value_Renamed;
			
			// Get the next field.
			System.Object value = GetNextField("ReadBoolean");
			
			try
			{
				// Only a failure to convert the field puts it back with StepBack.
				value_Renamed = ParseBoolean(value, "");
				return value_Renamed;
			}
			catch (XMSException e)
			{
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "ReadBoolean(): " + e.ToString());
				}
				streamMsg_.StepBack();
				throw;
			}
			catch (System.Exception e)
			{
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "ReadBoolean(): " + e.ToString());
				}
				streamMsg_.StepBack();
				throw;
			}
			finally
			{
				if (tc.EntryEnabled)
				{
					Tr.Exit(tc, "ReadBoolean()");
				}
			}
		}
		
		/// <summary> Writes a boolean to the Stream Message stream.
		///
		/// </summary>
		/// <param name="value">The value to be written.
		///
		/// </param>
		public void WriteBoolean(bool value)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "WriteBoolean()");
			}
			
			if (tc.DebugEnabled)
			{
				Tr.Debug(tc, "WriteBoolean(): Params: value = " + value);
			}
			
			// Check if the body is writeable.
			CheckBodyWriteable("WriteBoolean");
			
			// For now, the native layer also has to know about the types.
			streamMsg_.WriteBoolean(value);
			
			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "WriteBoolean()");
			}
		}
		
		/// <summary> Writes a float to the Stream Message stream.
		///
		/// </summary>
		/// <param name="value">The value to be written.
		///
		/// </param>
		public void WriteFloat(float value)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "WriteFloat()");
			}
			
			if (tc.DebugEnabled)
			{
				Tr.Debug(tc, "WriteFloat(): Params: value = " + value);
			}
			
			// Check if the body is writeable.
			CheckBodyWriteable("WriteFloat");
			
			// For now, the native layer also has to know about the types.
			streamMsg_.WriteFloat(value);
			
			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "WriteFloat()");
			}
		}
		
		/// <summary> Reads an object from the Stream Message stream.
		///
		/// Byte arrays are returned as a copy of the stored array.
		///
		/// </summary>
		/// <returns>An object read from the Stream Message.
		/// </returns>
		public object ReadObject()
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "ReadObject()");
			}
			
			object objectValue;
			
			object valueRead = GetNextField("ReadObject");
			
			// Defend against the shared byte[].
			byte[] theBytes = valueRead as byte[];
			// A byte array is returned as a copy, so changes the caller makes to it do not reach
			// the stored field.
			if (theBytes != null)
			{
				int theLength = theBytes.Length;
				objectValue = new byte[theLength];
				Array.Copy(theBytes, 0, (byte[]) objectValue, 0, theLength);
			}
			else
			{
				objectValue = valueRead;
			}
			
			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "ReadObject()");
			}
			
			return objectValue;
		}
		
		/// <summary> Writes a portion of a byte array as a stream of bytes.
		///
		/// </summary>
		/// <param name="value">The buffer containing the data.
		///
		/// </param>
		/// <param name="offset">The index of the first byte to be read from the buffer.
		///
		/// </param>
		/// <param name="length">The number of bytes to be read from the buffer starting at
		/// offset and going towards the end of the buffer.
		/// </param>
		public void  WriteBytes(byte[] value, int offset, int length)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "WriteBytes()");
			}
			
			if (tc.DebugEnabled)
			{
				System.String temp;
				temp = System.String.Format("WriteBytes(): Params: value = {0}, offset = {1}, length = {2}", value, offset, length);
				Tr.Debug(tc, temp);
			}
			
            // Check if the body is writeable.
            CheckBodyWriteable("WriteBytes");

			// Only the bytes from offset to offset + length are copied, and Array.Copy throws if
			// that range falls outside value; the copy also keeps later changes by the caller out
			// of the message.
			byte[] valueToWrite = new byte[length];
			Array.Copy(value, offset, valueToWrite, 0, length);
			
			// For now, the native layer also has to know about the types.
			streamMsg_.WriteBytes(valueToWrite);
			
			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "WriteBytes()");
			}
		}
		
		/// <summary> Writes a byte array to the Stream Message stream.
		///
		/// </summary>
		/// <param name="value">The value to be written.
		///
		/// </param>
		public void  WriteBytes(byte[] value)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "WriteBytes()");
			}
			
			if (tc.DebugEnabled)
			{
				Tr.Debug(tc, "WriteBytes(): Params: value = " + value);
			}
			
            // Check if the body is writeable.
            CheckBodyWriteable("WriteBytes");

			// Defend against shared byte[]
			if (value != null)
			{
				byte[] valueCopy = new byte[value.Length];
				Array.Copy(value, 0, valueCopy, 0, value.Length);
				value = valueCopy;
			}
			
			// For now, the native layer also has to know about the types.
			streamMsg_.WriteBytes(value);
			
			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "WriteBytes()");
			}
		}
		
		/// <summary> Writes a double to the Stream Message stream.
		///
		/// </summary>
		/// <param name="value">The value to be written.
		///
		/// </param>
		public void WriteDouble(double value)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "WriteDouble()");
			}
			
			if (tc.DebugEnabled)
			{
				Tr.Debug(tc, "WriteDouble(): Params: value = " + value);
			}
			
			// Check if the body is writeable.
			CheckBodyWriteable("WriteDouble");
			
			// For now, the native layer also has to know about the types.
			streamMsg_.WriteDouble(value);
			
			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "WriteDouble()");
			}
		}
		
		/// <summary> Write a long to the Stream Message.
		///
		/// </summary>
		/// <param name="value">The long to be written
		///
		/// </param>
		public void WriteLong(long value)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "WriteLong()");
			}
			
			if (tc.DebugEnabled)
			{
				Tr.Debug(tc, "WriteLong(): Params: value = " + value);
			}
			
			// Check if the body is writeable.
			CheckBodyWriteable("WriteLong");
			
			// For now, the native layer also has to know about the types.
			streamMsg_.WriteLong(value);
			
			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "WriteLong()");
			}
		}
		
		/// <summary> Writes a char to the Stream Message stream.
		///
		/// </summary>
		/// <param name="value">The value to be written.
		///
		/// </param>
		public void WriteChar(char value)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "WriteChar()");
			}
			
			if (tc.DebugEnabled)
			{
				Tr.Debug(tc, "WriteChar(): Params: value = " + value);
			}
			
			// Check if the body is writeable.
			CheckBodyWriteable("WriteChar");
			
			// For now, the native layer also has to know about the types.
			streamMsg_.WriteChar(value);
			
			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "WriteChar()");
			}
		}
		
		/// <summary> Reads an int from the Stream Message stream.
		///
		/// </summary>
		/// <returns>The int read.
		/// </returns>
		public int ReadInt()
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "ReadInt()");
			}
			
			try
			{
				System.Object tempObj_ = GetNextField("ReadInt");
				try
				{
					int value_Renamed = ParseInt32(tempObj_, "");
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "ReadInt(): Returns int : " + value_Renamed);
					}
					return value_Renamed;
				}
				catch (XMSException e)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "ReadInt(): " + e.ToString());
					}
					streamMsg_.StepBack();
					throw;
				}
				catch (System.Exception e)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "ReadInt(): " + e.ToString());
					}
					streamMsg_.StepBack();
					throw;
				}
			}
			finally
			{
				if (tc.EntryEnabled)
				{
					Tr.Exit(tc, "ReadInt()");
				}
			}
		}
		
		/// <summary> Instantiates a new Stream Message.
		///
		/// </summary>
		/// <param name="connType"/>
		/// <returns>The newly created message.
		/// </returns>
		protected override IJsJmsMessage InstantiateMessage(ConnectionType connType)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "InstantiateMessage()");
			}
			
			IJsJmsStreamMessage emi = null;
			
			try
			{
				try
				{
					emi = GetJmsMessageFactory(connType).CreateJmsStreamMessage();
				}
				catch (MessageCreateFailedException jce)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "InstantiateNewMessage(): Error creating message : " + jce.ToString());
					}
					throw ;
				}
				
				// All read and write methods depend on streamMsg_, so it must be set here, when
				// the base constructor asks for a new message.
				streamMsg_ = emi;
				
				return emi;
			}
			finally
			{
				if (tc.EntryEnabled)
				{
					Tr.Exit(tc, "InstantiateMessage()");
				}
			}
		}
		
		public override bool Equals(System.Object obj)
		{
			return base.Equals(obj);
		}
		
		public override int GetHashCode()
		{
			// A message with no underlying stream has hash code 0.
			if (streamMsg_ == null)
			{
				return 0;
			}
			else
			{
				return streamMsg_.GetHashCode();
			}
		}
		
		/// <summary> Gets the next field from the Stream Message.
		///
		/// </summary>
		/// <returns>The field as an object
		/// </returns>
		public object GetNextField(string callingMethodName)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "GetNextField()");
			}
			
			// Check if the body is readable.
			CheckBodyReadable(callingMethodName);
			
			// Moving to another field while a byte array is only partly read would leave the rest
			// of it unread, so this is refused until ReadBytes has finished it.
			if (partlyReadBytes_)
			{
				throw XMSErrUtils.NewException(typeof(MessageFormatException), "INCOMPLETE_BYTE_ARRAY_CWSIA0163", null, null, this, tc, null);
			}
			
			System.Object getnextField = streamMsg_.ReadObject();

			// The end-of-stream marker must not go back to the higher layers.
			// Instead an exception needs to be thrown.
			if (getnextField == JsJmsStreamMessageFields.END_OF_STREAM)
			{
				throw XMSErrUtils.NewException(typeof(MessageEOFException), "END_STREAM_CWSIA0162", null, null, this, tc, null);
			}//end if
			
			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "GetNextField()");
			}
			
			return getnextField;
		}
	}
}
