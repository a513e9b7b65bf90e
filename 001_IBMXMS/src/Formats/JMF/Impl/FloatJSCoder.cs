/*
 * Stores a float field as its four-byte IEEE 754 bit pattern, using the int read and write helpers
 * of ArrayUtil.
 */
using IBM.XMS.Util;
using System;


namespace IBM.XMS.Formats.JMF.Impl
{
	sealed class FloatJSCoder : AbstractJSCoder {
		public override int GetEncodedLength(Object val, int indirect, JMFMessage message) {
			return 4;
		}

		public override Object Validate(Object val, int indirect) {
			if (val is Single)
				return val;
			else if (val == null)
				throw new JMFSchemaViolationException("float==null");
			else
				throw new JMFSchemaViolationException(val.GetType().FullName);
		}

		public override int Encode(byte[] frame, int offset, Object val, int indirect, JMFMessage message) {
			if (val == null)
				throw new NullReferenceException();

			// BitConverter reinterprets the single's bytes as an int on the same machine, so
			// WriteInt gets the raw bits; Decode reverses this, so a value such as 1.5f comes back
			// exactly.
			ArrayUtil.WriteInt(frame, offset, BitConverter.ToInt32(BitConverter.GetBytes(((IConvertible)val).ToSingle(null)), 0));
			return offset + 4;
		}

		public override Object Decode(byte[] frame, int offset, int indirect, JMFMessage message) {
			return BitConverter.ToSingle(BitConverter.GetBytes(ArrayUtil.ReadInt(frame, offset)), 0);
		}

		public override object Copy(Object val, int indirect) {
			return val;
		}
	}
}
