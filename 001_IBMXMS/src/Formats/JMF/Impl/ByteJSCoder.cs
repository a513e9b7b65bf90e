/*
 * Writes and reads a single byte of a frame for a byte field, and each write returns the next free
 * offset.
 */
using System;


namespace IBM.XMS.Formats.JMF.Impl
{
	sealed class ByteJSCoder : AbstractJSCoder {
		public override int GetEncodedLength(Object val, int indirect, JMFMessage message) {
			return 1;
		}

		public override Object Validate(Object val, int indirect) {
			// Any value type passes, not only Byte, so Encode has to narrow it; a boxed Int32 of 7
			// is written as byte 7 through IConvertible.ToByte.
			if (val == null)
				throw new JMFSchemaViolationException("byte==null");
			else if (val is Byte || val.GetType().IsValueType)
				return val;
			else
				throw new JMFSchemaViolationException(val.GetType().FullName);
		}

		public override int Encode(byte[] frame, int offset, Object value, int indirect, JMFMessage message) {
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}

			frame[offset] = ((IConvertible)value).ToByte(null);
			return offset + 1;
		}

		public override Object Decode(byte[] frame, int offset, int indirect, JMFMessage message) {
			return frame[offset];
		}

		public override object Copy(Object val, int indirect) {
			return val;
		}
	}
}
