/*
 * Encodes a short field as two bytes through ArrayUtil and decodes it back as a boxed short; every
 * write advances the offset by two.
 */
using System;
using IBM.XMS.Util;


namespace IBM.XMS.Formats.JMF.Impl
{
  sealed class ShortJSCoder : AbstractJSCoder
  {
    public override int GetEncodedLength(Object val, int indirect, JMFMessage message)
    {
      return 2;
    }

    public override Object Validate(Object val, int indirect)
    {
      // Only a boxed short passes; an int such as 5 is rejected here even though Encode's ToInt16
      // could narrow it.
      if (val is short)
        return val;
      else if (val == null)
        throw new JMFSchemaViolationException("short==null");
      else
        throw new JMFSchemaViolationException(val.GetType().FullName);
    }

    public override int Encode(byte[] frame, int offset, Object value, int indirect, JMFMessage message)
    {
      // Null is rejected before the IConvertible cast.
      if (value == null)
      {
        throw new ArgumentNullException("value");
      }

      ArrayUtil.WriteShort(frame, offset, ((IConvertible)value).ToInt16(null));
      return offset + 2;
    }

    public override Object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
    {
      return ArrayUtil.ReadShort(frame, offset);
    }

    public override object Copy(Object val, int indirect)
    {
      return val;
    }
  }
}
