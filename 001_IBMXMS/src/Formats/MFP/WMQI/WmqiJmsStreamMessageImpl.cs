using System;
using System.Collections;
using IBM.XMS;

namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// This is the concrete implementation of the IJsJmsStreamMessage interface.
  /// </summary>
  internal sealed class WmqiJmsStreamMessageImpl : WmqiJmsMessageImpl, IJsJmsStreamMessage
  {
    private const long serialVersionUID = 1L;

    /// <summary>
    /// This accessor is used to translate between body list
    /// entries and the underlying data table value.
    /// </summary>
    private static AnySimpleType streamMessageValueAccessor;

    /// <summary>
    /// This is the index of the next message value to return
    /// to the client on a read operation.
    /// </summary>
    private int streamIndex_ = 0;

    /// <summary>
    /// This is the data table value for the message body.
    /// </summary>
    private JsMsgList bodyList_ = null;

    /// <summary>
    /// Construct a WmqiJmsStreamMessageImpl object.
    /// </summary>
    static WmqiJmsStreamMessageImpl()
    {
      // perform data conversion on all values read from/written to a JMS stream body
      streamMessageValueAccessor = new AnySimpleType(10);

      // Ten .NET types are registered with a pair of numeric codes each. This matches the count of
      // 10 passed when building the accessor and when building the body list. Each type should
      // appear only once.
      streamMessageValueAccessor.AddMapping(typeof(Boolean), 1, 0);
      streamMessageValueAccessor.AddMapping(typeof(Byte), 2, 1);
      streamMessageValueAccessor.AddMapping(typeof(Char), 4, 3);
      streamMessageValueAccessor.AddMapping(typeof(double), 8, 7);
      streamMessageValueAccessor.AddMapping(typeof(float), 7, 6);
      streamMessageValueAccessor.AddMapping(typeof(int), 5, 4);
      streamMessageValueAccessor.AddMapping(typeof(long), 6, 5);
      streamMessageValueAccessor.AddMapping(typeof(short), 3, 2);
      streamMessageValueAccessor.AddMapping(typeof(string), 9, 8);
      streamMessageValueAccessor.AddMapping(typeof(byte[]), 10, 9);
    }

    /// <summary>
    /// Internal constructor - used by WmqiJmsMessageFactoryImpl.
    /// </summary>
    internal WmqiJmsStreamMessageImpl() :
      base()
    {
    }

    /// <summary>
    /// Constructs a WmqiJmsStreamMessageImpl from scratch.
    /// </summary>
    internal WmqiJmsStreamMessageImpl(int flag) :
      base(flag)
    {
      // initialise a new JMS stream message
      Format = "JMS:stream";
      // ClearBody runs last, so a new stream message starts with an empty body list and a read
      // index of 0.
      BodyType = JmsBodyType.Stream;
      ClearBody();
    }

    /// <summary>
    /// Construct a WmqiJmsStreamMessageImpl wrapping the given schema.
    /// </summary>
    internal WmqiJmsStreamMessageImpl(WmqiMsgObject inJmo) :
      base(inJmo)
    {
    }
    
    // The JMS specification does not mandate a maximum size, so we
    // don't enforce it.

    /// <summary>
    /// Returns an estimate of the payload length.  Only used
    /// to pre-size the payload buffer.
    /// </summary>
    protected override int GuessPayloadLength
    {
      get
      {
        // This is a flat 40 per stream item; for example, 5 items give 200. It only pre-sizes the
        // buffer, so a wrong guess costs buffer growth, not correctness. Reading BodyList here may
        // build the list from field 28.
        return this.BodyList.Count * 40;
      }
    }

    internal IList BodyList
    {
      get 
      {
        // The list is built from field 28 on first use and then cached. ClearBody drops the cache,
        // so the next access rebuilds it from the emptied field.
        if (this.bodyList_ == null)
        {
          IList v = (IList) this.jmo_.GetField(28);
          this.bodyList_ =
            this.jmo_.CreateMsgListFromTable(v, streamMessageValueAccessor, 
                                             10);

        }
        return this.bodyList_;
      }
    }

    /// <summary>
    /// Reflect updated stream values into the underlying WMQI message schema.  The
    /// superclass method is used to store the updated headers, properties, and current
    /// payload values.
    /// </summary>
    protected internal override void UpdateDataFields()
    {
      // Base headers and properties are stored first. The body list is written back only if it was
      // built and then changed, so an untouched body is never rewritten.
      base.UpdateDataFields();
      if ((bodyList_ != null) && bodyList_.IsChanged)
      {
        jmo_.SetSimpleTypeListField(bodyList_, streamMessageValueAccessor,
                                    28);
      }
    }

    /// <summary>
    /// Read the next item from the stream into an object.
    /// </summary>
    /// <returns>An object representing the next stream item</returns>
    public object ReadObject()
    {
      object item;
      // Reading past the end returns the END_OF_STREAM marker instead of throwing. The index does
      // not move, so every later read returns the marker again until Reset or StepBack.
      if (streamIndex_ < BodyList.Count)
      {
        item = (Object) BodyList[streamIndex_++];
      }
      else
      {
        item = JsJmsStreamMessageFields.END_OF_STREAM;
      }
      return item;
    }

    /// <summary>
    /// Write a boolean value to the end of the stream.
    /// </summary>
    public void WriteBoolean(bool value)
    {
      BodyList.Add(value);
    }

    /// <summary>
    /// Write a byte value to the end of the stream.
    /// </summary>
    public void WriteByte(byte value)
    {
      BodyList.Add(value);
    }

    /// <summary>
    /// Write a short value to the end of the stream.
    /// </summary>
    public void WriteShort(short value)
    {
      BodyList.Add(value);
    }

    /// <summary>
    /// Write a character value to the end of the stream.
    /// </summary>
    public void WriteChar(char value)
    {
      BodyList.Add(value);
    }

    /// <summary>
    /// Write an integer value to the end of the stream.
    /// </summary>
    public void WriteInt(int value)
    {
      BodyList.Add(value);
    }

    /// <summary>
    /// Write a long value to the end of the stream.
    /// </summary>
    public void WriteLong(long value)
    {
      BodyList.Add(value);
    }

    /// <summary>
    /// Write a float value to the end of the stream.
    /// </summary>
    public void WriteFloat(float value)
    {
      BodyList.Add(value);
    }

    /// <summary>
    /// Write a double value to the end of the stream.
    /// </summary>
    public void WriteDouble(double value)
    {
      BodyList.Add(value);
    }

    /// <summary>
    /// Write a string value to the end of the stream.
    /// </summary>
    public void WriteString(String value)
    {
      BodyList.Add(value);
    }

    /// <summary>
    /// Write a byte array value to the end of the stream.
    /// </summary>
    public void WriteBytes(byte[] value)
    {
      BodyList.Add(value);
    }

    /// <summary>
    /// Write the given object to the end of the stream.
    /// </summary>
    public void WriteObject(Object value)
    {
      BodyList.Add(value);
    }

    /// <summary>
    /// Reset the stream object, allowing reading to start from
    /// the beginning of the stream.
    /// </summary>
    public void Reset()
    {
      this.streamIndex_ = 0;
    }

    /// <summary>
    /// Step back one value in the stream, allowing the previous
    /// value to be read over again.
    /// </summary>
    public void StepBack()
    {
      // This guard keeps the index at 0 or above; calling StepBack at the start of the stream does
      // nothing.
      if (this.streamIndex_ > 0)
      {
        this.streamIndex_--;
      }
    }

    /// <summary>
    /// Cleas the message body to allow a message to be reused.
    /// </summary>
    public override void ClearBody()
    {
      // The order matters. The field is emptied before the cache is dropped, so the next BodyList
      // access rebuilds from the empty list. Reset then rewinds reading to the first item.
      jmo_.SetField(28, MessageImpl.EmptyList_);
      this.bodyList_ = null;
      Reset();
    }
  }
}
