/*
 * Encodes an int field as four bytes through ArrayUtil and decodes it back as a boxed Int32.
 */
using System;
using IBM.XMS.Util;


namespace IBM.XMS.Formats.JMF.Impl
{
	sealed class IntJSCoder : AbstractJSCoder {
		public override int GetEncodedLength(Object val, int indirect, JMFMessage message) {
			return 4;
		}

		public override Object Validate(Object val, int indirect) {
			// Only a boxed Int32 is accepted, so a short or long for this field fails validation
			// even though the IConvertible call in Encode could convert it.
			if (val is Int32)
				return val;
			else if (val == null)
				throw new JMFSchemaViolationException("int==null");
			else
				throw new JMFSchemaViolationException(val.GetType().FullName);
		}

		public override int Encode(byte[] frame, int offset, Object val, int indirect, JMFMessage message) {
			if (val == null)
				throw new NullReferenceException();

			ArrayUtil.WriteInt(frame, offset, ((IConvertible)val).ToInt32(null));
			return offset + 4;
		}

		public override Object Decode(byte[] frame, int offset, int indirect, JMFMessage message) {
			return ArrayUtil.ReadInt(frame, offset);
		}

		public override object Copy(Object val, int indirect) {
			return val;
		}
	}
}
