/*
 * Encodes a long field as eight bytes through ArrayUtil and decodes it back as a boxed Int64.
 */
using System;
using IBM.XMS.Util;


namespace IBM.XMS.Formats.JMF.Impl
{
	sealed class LongJSCoder : AbstractJSCoder {
		public override int GetEncodedLength(Object val, int indirect, JMFMessage message) {
			return 8;
		}

		public override Object Validate(Object val, int indirect) {
			if (val is Int64)
				return val;
			else if (val == null)
				throw new JMFSchemaViolationException("long==null");
			else
				throw new JMFSchemaViolationException(val.GetType().FullName);
		}

		public override int Encode(byte[] frame, int offset, Object val, int indirect, JMFMessage message) {
			if (val == null)
				throw new NullReferenceException();

			// Encode does no type check of its own and relies on IConvertible, while Validate
			// admits only boxed Int64 values.
			ArrayUtil.WriteLong(frame, offset, ((IConvertible)val).ToInt64(null));
			return offset + 8;
		}

		public override Object Decode(byte[] frame, int offset, int indirect, JMFMessage message) {
			return ArrayUtil.ReadLong(frame, offset);
		}

		public override object Copy(Object val, int indirect) {
			return val;
		}
	}
}
