using System;

namespace IBM.XMS.Formats.JMF.Impl
{
	/**
	 * Utilities for use by DMF class. Tables of protocol value mappings.
	 *
	 * Mapping tables for use in translation to and from the external dependency management formats
	 * of Publish/subscribe.  Protocol requires that the values used are identical (even between
	 * releases).
	 *
	 * Usage notes (apply to JThings doc too):
	 * - Not threadsafe
	 */
	internal class DMFUtils
	{
		public DMFUtils()
		{
		}

		// The dmfPriorities table maps name value priority in connection data to
		// the Publish/subscribe protocol value.
		private static readonly int[] dmfPriorities =
		[
			0,
			0,
			-110,
			-101,
			-100
		];

		// The dmfPriorityCode table maps name value priority in connection data to
		// the Publish/subscribe protocol char-value.
		private static readonly char[] dmfPriorityCode =
		{
			'\u0000',
			'\u0000',
			' ',
			'a',
			'h'
		};

		/**
		 * Choose equivalent DMF type code for a jms type code.
		 */
		public static DMFTypeCodeType DMFTypeCode(TypeCodeType typeCode)
		{
			// BYTE and BYTE8 both map to the same DMF byte code, so the mapping cannot be reversed
			// for those two.
			switch (typeCode)
			{
				case TypeCodeType.BINARY:
					return DMFTypeCodeType.BYTEARRAY;

				case TypeCodeType.BOOLEAN:
					return DMFTypeCodeType.BOOLEAN;

				case TypeCodeType.BYTE:
					return DMFTypeCodeType.BYTE;

				case TypeCodeType.BYTE8:
					return DMFTypeCodeType.BYTE;

				case TypeCodeType.CHAR:
					return DMFTypeCodeType.CHAR;

				case TypeCodeType.DOUBLE:
					return DMFTypeCodeType.DOUBLE;

				case TypeCodeType.FLOAT:
					return DMFTypeCodeType.FLOAT;

				case TypeCodeType.INT:
					return DMFTypeCodeType.INT;

				case TypeCodeType.LONG:
					return DMFTypeCodeType.LONG;

				case TypeCodeType.SHORT:
					return DMFTypeCodeType.SHORT;

				case TypeCodeType.STRING:
					return DMFTypeCodeType.STRING;

				case TypeCodeType.OBJECT:
					return DMFTypeCodeType.OBJECT;

				default:
					// This should never happen
					throw new NotSupportedException("Typecode " + typeCode.ToString());
			}
		}


		/**
		 * Map MQJMS message priority value to Publish/subscribe priority.
		 */
		public static int DMFPriority(int priority)
		{
			// Priorities 0 and 1 both map to 0.
			return dmfPriorities[priority];
		}

		/**
		 * Map MQJMS message priority value to Publish/subscribe priority char-value.
		 */
		public static char DMFPriorityCode(int priority)
		{
			return dmfPriorityCode[priority];
		}
	}
}
