/*
 * Stores a char field as two bytes through the short helpers of ArrayUtil, so its encoded length
 * is fixed at 2.
 */
using System;
using IBM.XMS.Util;


namespace IBM.XMS.Formats.JMF.Impl
{
	sealed class CharJSCoder : AbstractJSCoder {
		public override int GetEncodedLength(Object val, int indirect, JMFMessage message) {
			return 2;
		}

		public override Object Validate(Object val, int indirect) {
			if (val is char)
				return val;
			else if (val == null)
				throw new JMFSchemaViolationException("char==null");
			else
				throw new JMFSchemaViolationException(val.GetType().FullName);
		}

		public override int Encode(byte[] frame, int offset, Object val, int indirect, JMFMessage message) {
			if (val == null)
				throw new NullReferenceException();

			ArrayUtil.WriteShort(frame, offset, (short)(char)val);
			return offset + 2;
		}

		public override Object Decode(byte[] frame, int offset, int indirect, JMFMessage message) {
			return (char)ArrayUtil.ReadShort(frame, offset);
		}

		public override object Copy(Object val, int indirect) {
			return val;
		}
	}
}
