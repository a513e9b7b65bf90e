/*
 * Encodes and decodes a boolean field as one byte in a frame, 1 for true and 0 for false, and
 * checks that values given for such a field are booleans.
 */
using System;


namespace IBM.XMS.Formats.JMF.Impl
{
	sealed class BooleanJSCoder : AbstractJSCoder {
		public override int GetEncodedLength(Object val, int indirect, JMFMessage message) {
			return 1;
		}

		public override Object Validate(Object val, int indirect) {
			// Null is reported as "boolean==null", and any other type is reported by its full type
			// name.
			if (val is Boolean)
				return val;
			else if (val == null)
				throw new JMFSchemaViolationException("boolean==null");
			else
				throw new JMFSchemaViolationException(val.GetType().FullName);
		}

		public override int Encode(byte[] frame, int offset, Object value, int indirect, JMFMessage message) {
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}

			frame[offset] = (bool)value != false ? (byte)1 : (byte)0;
			return offset + 1;
		}

		public override Object Decode(byte[] frame, int offset, int indirect, JMFMessage message) {
			// Any nonzero byte, not just 1, decodes as true.
			return frame[offset] != 0;
		}

		public override object Copy(Object val, int indirect) {
			return val;
		}
	}
}
