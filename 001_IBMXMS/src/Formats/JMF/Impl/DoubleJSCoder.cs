/*
 * Stores a double field as its eight-byte IEEE 754 bit pattern, using the long read and write
 * helpers of ArrayUtil.
 */
using System;
using IBM.XMS.Util;


namespace IBM.XMS.Formats.JMF.Impl
{
	sealed class DoubleJSCoder : AbstractJSCoder {
		public override int GetEncodedLength(Object val, int indirect, JMFMessage message) {
			return 8;
		}

		public override Object Validate(Object val, int indirect) {
			if (val is Double)
				return val;
			else if (val == null)
				throw new JMFSchemaViolationException("double==null");
			else
				throw new JMFSchemaViolationException(val.GetType().FullName);
		}

		public override int Encode(byte[] frame, int offset, Object val, int indirect, JMFMessage message) {
			if (val == null)
				throw new ArgumentNullException();

			ArrayUtil.WriteLong(frame, offset, BitConverter.ToInt64(BitConverter.GetBytes(((IConvertible)val).ToDouble(null)), 0));
			return offset + 8;
		}

		public override Object Decode(byte[] frame, int offset, int indirect, JMFMessage message) {
			return BitConverter.ToDouble(BitConverter.GetBytes(ArrayUtil.ReadLong(frame, offset)), 0);
		}

		public override object Copy(Object val, int indirect) {
			return val;
		}
	}
}
