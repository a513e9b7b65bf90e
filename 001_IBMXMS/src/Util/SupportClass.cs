/*
 * Static helpers that map cipher-suite names to cipher-spec names, turn signed byte arrays into
 * unsigned ones, emulate unsigned right shifts, draw random longs, write stack traces, and keep
 * calendar and date-format state. CalendarManager.manager and DateTimeFormatManager.manager are
 * process-wide Hashtables keyed by Calendar and DateTimeFormatInfo objects, with entries created
 * on first access and changed in place afterwards. GetDateTimeFormatInstance writes patterns into
 * DateTimeFormatManager for a culture's format object. FormatDateTime reads them back for whatever
 * object it is given, so the two calls must share the same instance for the patterns to apply.
 * Months in CalendarManager's methods are zero-based.
 */
using System;
using System.Collections;
using System.IO;
using System.Globalization;

#pragma warning disable
namespace IBM.XMS.Util
{
	/// <summary> 
	/// Contains conversion support elements such as classes, interfaces and static methods.
	/// </summary>
	public class SupportClass
	{
		/// <summary>
		/// Filled by GetCipherSpecValue on its first call and then shared by every later call for
		/// the life of the process.
		/// </summary>
		private static Hashtable CipherSuite_CipherSpec_Mapping = new Hashtable();
		// Maps a CipherSuite name to its CipherSpec name.
		public static String GetCipherSpecValue(String CipherSuiteValue)
		{
			// An empty table is the signal to populate it; nothing here removes entries, so after
			// the first fill the population step is skipped.
			if (CipherSuite_CipherSpec_Mapping.Count == 0)
			{
				CipherSuite_CipherSpec_Mapping.Add("SSL_ECDHE_ECDSA_WITH_AES_128_CBC_SHA256", "ECDHE_ECDSA_AES_128_CBC_SHA256");
				CipherSuite_CipherSpec_Mapping.Add("SSL_ECDHE_ECDSA_WITH_AES_256_CBC_SHA384", "ECDHE_ECDSA_AES_256_CBC_SHA384");
				CipherSuite_CipherSpec_Mapping.Add("SSL_ECDHE_ECDSA_WITH_AES_128_GCM_SHA256", "ECDHE_ECDSA_AES_128_GCM_SHA256");
				CipherSuite_CipherSpec_Mapping.Add("SSL_ECDHE_ECDSA_AES_128_GCM_SHA256", "ECDHE_ECDSA_WITH_AES_128_GCM_SHA256_P256");
				CipherSuite_CipherSpec_Mapping.Add("SSL_ECDHE_ECDSA_WITH_AES_256_GCM_SHA384", "ECDHE_ECDSA_AES_256_GCM_SHA384");
				CipherSuite_CipherSpec_Mapping.Add("SSL_ECDHE_ECDSA_WITH_3DES_EDE_CBC_SHA", "ECDHE_ECDSA_3DES_EDE_CBC_SHA256");
				CipherSuite_CipherSpec_Mapping.Add("SSL_ECDHE_ECDSA_WITH_RC4_128_SHA", "ECDHE_ECDSA_RC4_128_SHA256");
				CipherSuite_CipherSpec_Mapping.Add("SSL_ECDHE_ECDSA_WITH_NULL_SHA", "ECDHE_ECDSA_NULL_SHA256");
				CipherSuite_CipherSpec_Mapping.Add("SSL_ECDHE_RSA_WITH_3DES_EDE_CBC_SHA", "ECDHE_RSA_3DES_EDE_CBC_SHA256");
				CipherSuite_CipherSpec_Mapping.Add("SSL_ECDHE_RSA_WITH_AES_128_CBC_SHA256", "ECDHE_RSA_AES_128_CBC_SHA256");
				CipherSuite_CipherSpec_Mapping.Add("SSL_ECDHE_RSA_WITH_AES_128_GCM_SHA256", "ECDHE_RSA_AES_128_GCM_SHA256");
				CipherSuite_CipherSpec_Mapping.Add("SSL_ECDHE_RSA_WITH_AES_256_GCM_SHA384", "ECDHE_RSA_AES_256_GCM_SHA384");
				CipherSuite_CipherSpec_Mapping.Add("SSL_RSA_EXPORT1024_WITH_DES_CBC_SHA", "DES_SHA_EXPORT1024 ");
				CipherSuite_CipherSpec_Mapping.Add("SSL_RSA_FIPS_WITH_3DES_EDE_CBC_SHA", "FIPS_WITH_3DES_EDE_CBC_SHA ");
				CipherSuite_CipherSpec_Mapping.Add("SSL_RSA_FIPS_WITH_DES_CBC_SHA", "FIPS_WITH_DES_CBC_SHA ");
				CipherSuite_CipherSpec_Mapping.Add("SSL_RSA_WITH_NULL_MD5", "NULL_MD5 ");
				CipherSuite_CipherSpec_Mapping.Add("SSL_RSA_WITH_NULL_SHA", "NULL_SHA ");
				CipherSuite_CipherSpec_Mapping.Add("SSL_RSA_EXPORT_WITH_RC2_CBC_40_MD5", "RC2_MD5_EXPORT ");
				CipherSuite_CipherSpec_Mapping.Add("SSL_RSA_EXPORT1024_WITH_RC4_56_SHA", "RC4_56_SHA_EXPORT1024 ");
				CipherSuite_CipherSpec_Mapping.Add("SSL_RSA_EXPORT_WITH_RC4_40_MD5", "RC4_MD5_EXPORT");
				CipherSuite_CipherSpec_Mapping.Add("SSL_RSA_WITH_RC4_128_MD5", "RC4_MD5_US ");
				CipherSuite_CipherSpec_Mapping.Add("SSL_ECDHE_RSA_WITH_NULL_SHA", "ECDHE_RSA_NULL_SHA256");
				CipherSuite_CipherSpec_Mapping.Add("SSL_RSA_WITH_RC4_128_SHA", "TLS_RSA_WITH_RC4_128_SHA256");
				CipherSuite_CipherSpec_Mapping.Add("SSL_ECDHE_RSA_WITH_RC4_128_SHA", "ECDHE_RSA_RC4_128_SHA256");
				CipherSuite_CipherSpec_Mapping.Add("SSL_RSA_WITH_AES_128_CBC_SHA256", "TLS_RSA_WITH_AES_128_CBC_SHA256");
				CipherSuite_CipherSpec_Mapping.Add("SSL_RSA_WITH_AES_128_GCM_SHA256", "TLS_RSA_WITH_AES_128_GCM_SHA256");
				CipherSuite_CipherSpec_Mapping.Add("SSL_RSA_WITH_3DES_EDE_CBC_SHA", "TLS_RSA_WITH_3DES_EDE_CBC_SHA ");
				CipherSuite_CipherSpec_Mapping.Add("SSL_RSA_WITH_AES_128_CBC_SHA", "TLS_RSA_WITH_AES_128_CBC_SHA");
				CipherSuite_CipherSpec_Mapping.Add("SSL_RSA_WITH_AES_256_CBC_SHA", "TLS_RSA_WITH_AES_256_CBC_SHA ");
				CipherSuite_CipherSpec_Mapping.Add("SSL_RSA_WITH_DES_CBC_SHA", "TLS_RSA_WITH_DES_CBC_SHA ");
				CipherSuite_CipherSpec_Mapping.Add("SSL_ECDHE_RSA_WITH_AES_256_CBC_SHA384", "ECDHE_RSA_AES_256_CBC_SHA384");
				CipherSuite_CipherSpec_Mapping.Add("SSL_RSA_WITH_AES_256_CBC_SHA256", "TLS_RSA_WITH_AES_256_CBC_SHA256");
				CipherSuite_CipherSpec_Mapping.Add("SSL_RSA_WITH_AES_256_GCM_SHA384", "TLS_RSA_WITH_AES_256_GCM_SHA384");
				CipherSuite_CipherSpec_Mapping.Add("SSL_RSA_WITH_NULL_SHA256", "TLS_RSA_WITH_NULL_SHA256");
				CipherSuite_CipherSpec_Mapping.Add("SSL_ECDHE_RSA_CHACHA20_POLY1305", "TLS_ECDHE_RSA_WITH_CHACHA20_POLY1305_SHA256");
				CipherSuite_CipherSpec_Mapping.Add("SSL_ECDHE_ECDSA_CHACHA20_POLY1305", "TLS_ECDHE_ECDSA_WITH_CHACHA20_POLY1305_SHA256");
				CipherSuite_CipherSpec_Mapping.Add("SSL_ECDHE_ECDSA_AES128_CCM8", "TLS_ECDHE_ECDSA_WITH_AES_128_CCM_8");
			}
			// Lookup is an exact, case-sensitive key match, so a lower-case name finds nothing and
			// an unlisted name yields null. A null name makes ContainsKey throw
			// ArgumentNullException. The stored value is returned exactly as written, including
			// the trailing space that some entries carry.
			if (CipherSuite_CipherSpec_Mapping.ContainsKey(CipherSuiteValue) == true)
				return Convert.ToString(CipherSuite_CipherSpec_Mapping[CipherSuiteValue]);
			return null;
		}
		
		/// <summary> 
		/// Converts a 'signed byte' array to an unsigned byte array, returning a new instance.
		/// </summary>
		/// <param name="sbyteArray">Byte array with the values to be converted
		/// </param>
		/// <returns>A new instance with the converted values.
		/// </returns>
		public static byte[] ToByteArray(sbyte[] sbyteArray)
		{
			// A null array throws here on Length. The cast below reinterprets each value's bits,
			// so -1 becomes 255 and -128 becomes 128, while 0 to 127 stay unchanged.
			byte[] byteArray = new byte[sbyteArray.Length];
			for (int index = 0; index < sbyteArray.Length; index++)
				byteArray[index] = (byte) sbyteArray[index];

			return byteArray;
		}
		
		/// <summary>
		/// Performs an unsigned bitwise right shift with the specified number
		/// </summary>
		/// <param name="number">Number to operate on</param>
		/// <param name="bits">Ammount of bits to shift</param>
		/// <returns>The resulting number from the shift operation</returns>
		public static int URShift(int number, int bits)
		{
			// Non-negative values need only the arithmetic shift. For negatives, the arithmetic
			// shift fills with sign bits, and adding 2 << ~bits, whose count is masked to 31 -
			// bits, adds 2^(32 - bits) to cancel them. Example: URShift(-8, 1) gives -4 plus 2^31,
			// which wraps to 0x7FFFFFFC, the same as shifting 0xFFFFFFF8 right by one with zero
			// fill; with bits 0 the added term wraps to 0 and the number comes back unchanged.
			if (number >= 0)
				return number >> bits;
			else
				return (number >> bits) + (2 << ~bits);
		}
		
		/// <summary>
		/// Performs an unsigned bitwise right shift with the specified number
		/// </summary>
		/// <param name="number">Number to operate on</param>
		/// <param name="bits">Ammount of bits to shift</param>
		/// <returns>The resulting number from the shift operation</returns>
		public static int URShift(int number, long bits)
		{
			// The long count is cut to int, and the int overload's masking of the shift count then
			// applies.
			return URShift(number, (int) bits);
		}
		
		/// <summary>
		/// Performs an unsigned bitwise right shift with the specified number
		/// </summary>
		/// <param name="number">Number to operate on</param>
		/// <param name="bits">Ammount of bits to shift</param>
		/// <returns>The resulting number from the shift operation</returns>
		public static long URShift(long number, int bits)
		{
			// The scheme is the same as in the int version with 64-bit widths: ~bits is masked to
			// 63 - bits, so 2L << ~bits adds 2^(64 - bits). For example, URShift(-1L, 60) gives -1
			// + 16 = 15.
			if (number >= 0)
				return number >> bits;
			else
				return (number >> bits) + (2L << ~bits);
		}
		
		/// <summary>
		/// Performs an unsigned bitwise right shift with the specified number
		/// </summary>
		/// <param name="number">Number to operate on</param>
		/// <param name="bits">Ammount of bits to shift</param>
		/// <returns>The resulting number from the shift operation</returns>
		public static long URShift(long number, long bits)
		{
			// The count is cut to int before delegating, so only its low bits matter.
			return URShift(number, (int) bits);
		}
		
		/// <summary> Gets the next Long value comprised between Long.minValue and Long.maxValue.</summary>
		public static long NextLong(System.Random random)
		{
			// Random.Next returns 0 through int.MaxValue - 1, so the high word and the low word
			// each come from one separate draw.
			long result = random.Next();
			
			result = (result<<32); // Reserves the last 32bits of the long value.
			result += random.Next(); // Sets the reserved bits with the next random number.
			
			// Next(-1, 1) returns either -1 or 0, so the sign is flipped on roughly half of the
			// calls.
			if (random.Next(-1, 1) < 0)
				return -result;
			else
				return result;
		}
		
		/// <summary> 
		/// Gets the next long value comprised between specified minimum value and maximum
		/// value.
		/// </summary>
		/// <param name="random">The System.Random object.</param>
		/// <param name="min">Minimum value to return.</param>
		/// <param name="max">Maximum value to return.</param>
		/// <returns> The next long value comprised between the specified minimum value and
		/// the specified maximum value.
		/// </returns>
		public static long NextLong(System.Random random, long min, long max)
		{
			// Equal bounds return min at once without consuming any random draws.
			if (min > max)
			{
				throw new System.ArgumentOutOfRangeException(min.ToString(), min, "min > max)");
			}
			else if (min == max)
			{
				return min;
			}
			else
			{
				// aux is the width of the range and is used as the modulus for oversized draws.
				long aux = max-min;
				
				long result = random.Next();

				result = (result<<32); // Reserves the last 32bits of the long value.
				result += random.Next(); // Sets the reserved bits with the next random number

				// If got negative
				if (result < 0)
					result = -result;
            
				// if the domnain is bigger than
				// the limits.
				if (result > aux) 
					result %= aux;
            
				// With min 10 and max 20, aux is 10: a combined draw of 37 is cut to 7 by the
				// modulo and returns 17, while a draw of at most 10 skips the modulo and is only
				// offset by min.
				result += min;
            
				return result;
			}
		}

		/// <summary> Writes the exception stack trace to the received stream</summary>
		public static void WriteStackTrace(Exception throwable, TextWriter stream)
		{
			// Only the StackTrace text is written, not the exception type or message; Flush pushes
			// it out at once even when the writer buffers.
			stream.Write(throwable.StackTrace);
			stream.Flush();
		}

		#region Date and Time Formatting Methods

		/// <summary>
		/// Keeps one DateTime per Calendar object outside the Calendar itself. The field constants
		/// select which part Set and Get touch, and MONTH counts from 0 for January.
		/// </summary>
		public class CalendarManager
		{
			public const int YEAR = 0, MONTH = 1, DATE = 2, HOUR = 3, MINUTE = 4, SECOND = 5, MILLISECOND = 6;

			/// <summary>
			/// One shared table: every Calendar passed to a method becomes a key, and its entry
			/// remains until a Clear call removes it.
			/// </summary>
			public static CalendarHashTable manager = new CalendarHashTable();

			public class CalendarHashTable : Hashtable
			{
				/// <summary>
				/// dateTime is read and written by Get, the Set overloads and
				/// SetTimeInMilliseconds, while dateTimeFormat is filled only by the
				/// first-day-of-week methods.
				/// </summary>
				private class CalendarProperties
				{
					public DateTime dateTime;
					public DateTimeFormatInfo dateTimeFormat;
				}

				/// <summary>
				/// A missing entry is created holding DateTime.Now and the call recurses once, so
				/// the first read for an unknown calendar returns the current local time.
				/// </summary>
				public DateTime GetDateTime(Calendar calendar)
				{
					if (this[calendar] != null) 
						return ((CalendarProperties)this[calendar]).dateTime;
					else
					{
						CalendarProperties properties = new CalendarProperties();
						properties.dateTime = DateTime.Now;
						this.Add(calendar, properties);
						return GetDateTime(calendar);
					}
				}

				public void SetDateTime(Calendar calendar, DateTime date)
				{
					if (this[calendar] != null) 
						((CalendarProperties)this[calendar]).dateTime = date;
					else
					{
						CalendarProperties properties = new CalendarProperties();
						properties.dateTime = date;
						this.Add(calendar, properties);
					}
				}

				/// <summary>
				/// A field is changed by adding the difference between the wanted and current
				/// values, so day 15 set on the 10th adds 5 days. Values beyond a field's natural
				/// range roll into the neighbouring fields, and an unknown field code leaves the
				/// date as it is. A missing entry is first created from DateTime.Now, and the call
				/// then recurses to apply the change.
				/// </summary>
				public void Set(Calendar calendar, int field, int fieldValue)
				{
					DateTime dateTime;
					if (this[calendar] != null) 
						dateTime = ((CalendarProperties)this[calendar]).dateTime;
					else
					{
						CalendarProperties properties = new CalendarProperties();
						properties.dateTime = DateTime.Now;
						this.Add(calendar, properties);
						Set(calendar, field, fieldValue);
						return;
					}
					switch (field)
					{
						case DATE:
							dateTime = dateTime.AddDays(fieldValue - dateTime.Day);
							break;
						case HOUR:
							dateTime = dateTime.AddHours(fieldValue - dateTime.Hour);
							break;
						case MILLISECOND:
							dateTime = dateTime.AddMilliseconds(fieldValue - dateTime.Millisecond);
							break;
						case MINUTE:
							dateTime = dateTime.AddMinutes(fieldValue - dateTime.Minute);
							break;
						case MONTH:
							// MONTH is zero-based: when the stored month is March (3) and
							// fieldValue is 0, AddMonths(0 - 2) moves to January. AddMonths clamps
							// the day, so 31 January set to month 1 becomes 28 or 29 February.
							dateTime = dateTime.AddMonths(fieldValue - (dateTime.Month - 1));
							break;
						case SECOND:
							dateTime = dateTime.AddSeconds(fieldValue - dateTime.Second);
							break;
						case YEAR:
							dateTime = dateTime.AddYears(fieldValue - dateTime.Year);
							break;
					}
					((CalendarProperties)this[calendar]).dateTime = dateTime;
				}

				/// <summary>
				/// An existing entry gets year, month and day in that order, so the final DATE step
				/// fixes the day after any clamp from the month change. A new entry converts the
				/// zero-based month with month + 1 for the DateTime constructor, which throws for
				/// out-of-range values.
				/// </summary>
				public void Set(Calendar calendar, int year, int month, int day)
				{
					if (this[calendar] != null)
					{
						Set(calendar, YEAR, year);
						Set(calendar, MONTH, month);
						Set(calendar, DATE, day);
					}
					else
					{
						CalendarProperties properties = new CalendarProperties();
						properties.dateTime = new DateTime(year, month + 1, day);
						this.Add(calendar, properties);
					}
				}

				/// <summary>
				/// The pattern is the same, with hour and minute added; an existing entry keeps its
				/// seconds and milliseconds, while a new entry starts at second 0.
				/// </summary>
				public void Set(Calendar calendar, int year, int month, int day, int hour, int minute)
				{
					if (this[calendar] != null)
					{
						Set(calendar, YEAR, year);
						Set(calendar, MONTH, month);
						Set(calendar, DATE, day);
						Set(calendar, HOUR, hour);
						Set(calendar, MINUTE, minute);
					}
					else
					{
						CalendarProperties properties = new CalendarProperties();
						properties.dateTime = new DateTime(year, month + 1, day, hour, minute, 0);
						this.Add(calendar, properties);
					}
				}

				/// <summary>
				/// The pattern is the same, with seconds added; an existing entry keeps its
				/// milliseconds, while a new entry starts at 0 milliseconds.
				/// </summary>
				public void Set(Calendar calendar, int year, int month, int day, int hour, int minute, int second)
				{
					if (this[calendar] != null)
					{
						Set(calendar, YEAR, year);
						Set(calendar, MONTH, month);
						Set(calendar, DATE, day);
						Set(calendar, HOUR, hour);
						Set(calendar, MINUTE, minute);
						Set(calendar, SECOND, second);
					}
					else
					{
						CalendarProperties properties = new CalendarProperties();
						properties.dateTime = new DateTime(year, month + 1, day, hour, minute, second);
						this.Add(calendar, properties);
					}
				}

				/// <summary>
				/// MONTH reads back Month - 1 to match the zero-based months of Set, and an unknown
				/// field code returns 0. A missing entry is first created with DateTime.Now, and
				/// the read then recurses.
				/// </summary>
				public int Get(Calendar calendar, int field)
				{
					if (this[calendar] != null)
					{
						switch (field)
						{
							case DATE:
								return ((CalendarProperties)this[calendar]).dateTime.Day;
							case HOUR:
								return ((CalendarProperties)this[calendar]).dateTime.Hour;
							case MILLISECOND:
								return ((CalendarProperties)this[calendar]).dateTime.Millisecond;
							case MINUTE:
								return ((CalendarProperties)this[calendar]).dateTime.Minute;
							case MONTH:
								return ((CalendarProperties)this[calendar]).dateTime.Month - 1;
							case SECOND:
								return ((CalendarProperties)this[calendar]).dateTime.Second;
							case YEAR:
								return ((CalendarProperties)this[calendar]).dateTime.Year;
							default: 
								return 0;
						}
					}
					else
					{
						CalendarProperties properties = new CalendarProperties();
						properties.dateTime = DateTime.Now;
						this.Add(calendar, properties);
						return Get(calendar, field);
					}
				}

				/// <summary>
				/// The value is converted at 10,000 ticks per millisecond and counted from
				/// DateTime's zero point, 1 January 0001, not from 1970; for example, 86,400,000
				/// gives 2 January 0001. A negative or oversized value makes the DateTime
				/// constructor throw.
				/// </summary>
				public void SetTimeInMilliseconds(Calendar calendar, long milliseconds)
				{
					if (this[calendar] != null) 
						((CalendarProperties)this[calendar]).dateTime = new DateTime(milliseconds * 10000);
					else
					{
						CalendarProperties properties = new CalendarProperties();
						properties.dateTime = new DateTime(milliseconds * 10000);
						this.Add(calendar, properties);
					}
				}

				/// <summary>
				/// On first use this attaches DateTimeFormatInfo.CurrentInfo and recurses once to
				/// read its FirstDayOfWeek; an existing entry keeps its dateTime.
				/// </summary>
				public DayOfWeek GetFirstDayOfWeek(Calendar calendar)
				{
					if (this[calendar] != null && ((CalendarProperties)this[calendar]).dateTimeFormat != null )
						return ((CalendarProperties)this[calendar]).dateTimeFormat.FirstDayOfWeek;
					else
					{
						CalendarProperties properties = this[calendar] != null ? (CalendarProperties)this[calendar] : new CalendarProperties();
						properties.dateTimeFormat = DateTimeFormatInfo.CurrentInfo;
						// On a new entry dateTime is left at its default value.
						this[calendar] = properties;
						return GetFirstDayOfWeek(calendar);
					}
				}

				/// <summary>
				/// The new day is written into the format object referenced by the entry, which
				/// after the fallback path is the object that DateTimeFormatInfo.CurrentInfo
				/// returned.
				/// </summary>
				public void SetFirstDayOfWeek(Calendar calendar, DayOfWeek firstDayOfWeek)
				{
					if (this[calendar] != null && ((CalendarProperties)this[calendar]).dateTimeFormat != null )
						((CalendarProperties)this[calendar]).dateTimeFormat.FirstDayOfWeek = firstDayOfWeek;
					else
					{
						CalendarProperties properties = this[calendar] != null ? (CalendarProperties)this[calendar] : new CalendarProperties();
						properties.dateTimeFormat = DateTimeFormatInfo.CurrentInfo;
						this[calendar] = properties;
						SetFirstDayOfWeek(calendar, firstDayOfWeek);
					}
				}

				/// <summary>
				/// Removing the whole entry means that the next Get or Set starts again from
				/// DateTime.Now.
				/// </summary>
				public void Clear(Calendar calendar)
				{
					if (this[calendar] != null)
						this.Remove(calendar);
				}

				/// <summary>
				/// When an entry exists, the whole entry is removed whatever field is given;
				/// without one, Set creates an entry from DateTime.Now and sets that field to 0.
				/// </summary>
				public void Clear(Calendar calendar, int field)
				{
					if (this[calendar] != null)
						this.Remove(calendar);
					else
						Set(calendar, field, 0);
				}
			}
		}

		/// <summary>
		/// Keeps a date pattern and a time pattern per DateTimeFormatInfo object; FormatDateTime
		/// combines the two.
		/// </summary>
		public class DateTimeFormatManager
		{
			public static DateTimeFormatHashTable manager = new DateTimeFormatHashTable();

			public class DateTimeFormatHashTable : Hashtable
			{
				private class DateTimeFormatProperties
				{
					/// <summary>
					/// These defaults fill the pattern that is not being set when an entry is
					/// created, and the getters return the same strings when no entry exists.
					/// </summary>
					public String DateFormatPattern = "d-MMM-yy";
					public String TimeFormatPattern = "h:mm:ss tt";
				}

				/// <summary>
				/// Setting one pattern on a new entry leaves the other pattern at its default.
				/// </summary>
				public void SetDateFormatPattern(DateTimeFormatInfo format, String newPattern)
				{
					if (this[format] != null)
						((DateTimeFormatProperties)this[format]).DateFormatPattern = newPattern;
					else
					{
						DateTimeFormatProperties properties = new DateTimeFormatProperties();
						properties.DateFormatPattern = newPattern;
						this.Add(format, properties);
					}
				}

				public String GetDateFormatPattern(DateTimeFormatInfo format)
				{
					if (this[format] == null)
						return "d-MMM-yy";
					else
						return ((DateTimeFormatProperties)this[format]).DateFormatPattern;
				}

				public void SetTimeFormatPattern(DateTimeFormatInfo format, String newPattern)
				{
					if (this[format] != null)
						((DateTimeFormatProperties)this[format]).TimeFormatPattern = newPattern;
					else
					{
						DateTimeFormatProperties properties = new DateTimeFormatProperties();
						properties.TimeFormatPattern = newPattern;
						this.Add(format, properties);
					}
				}

				public String GetTimeFormatPattern(DateTimeFormatInfo format)
				{
					if (this[format] == null)
						return "h:mm:ss tt";
					else
						return ((DateTimeFormatProperties)this[format]).TimeFormatPattern;
				}
			}
		}

		/// <summary>
		/// The two patterns are joined with a single space, and the same format object supplies the
		/// culture names; with the defaults the pattern is "d-MMM-yy h:mm:ss tt".
		/// </summary>
		public static String FormatDateTime(DateTimeFormatInfo format, DateTime date)
		{
			String timeFormatPattern = DateTimeFormatManager.manager.GetTimeFormatPattern(format);
			String dateFormatPattern = DateTimeFormatManager.manager.GetDateFormatPattern(format);
			return date.ToString(dateFormatPattern + " " + timeFormatPattern, format);
		}

		/// <summary>
		/// Style codes 0 to 3 and -1 pick fixed patterns, and any other code keeps the pattern
		/// already stored for this format object. The patterns are stored against
		/// culture.DateTimeFormat itself, so later FormatDateTime calls with that object use them.
		/// Code -1 stores an empty pattern, which FormatDateTime still joins with a space.
		/// </summary>
		public static DateTimeFormatInfo GetDateTimeFormatInstance(int dateStyle, int timeStyle, CultureInfo culture)
		{
			DateTimeFormatInfo format = culture.DateTimeFormat;
			switch (timeStyle)
			{
				case -1:
					DateTimeFormatManager.manager.SetTimeFormatPattern(format, "");
					break;
				case 0:
					DateTimeFormatManager.manager.SetTimeFormatPattern(format, "h:mm:ss 'o clock' tt zzz");
					break;
				case 1:
					DateTimeFormatManager.manager.SetTimeFormatPattern(format, "h:mm:ss tt zzz");
					break;
				case 2:
					DateTimeFormatManager.manager.SetTimeFormatPattern(format, "h:mm:ss tt");
					break;
				case 3:
					DateTimeFormatManager.manager.SetTimeFormatPattern(format, "h:mm tt");
					break;
			}
			switch (dateStyle)
			{
				case -1:
					DateTimeFormatManager.manager.SetDateFormatPattern(format, "");
					break;
				case 0:
					DateTimeFormatManager.manager.SetDateFormatPattern(format, "dddd, MMMM dd%, yyy");
					break;
				case 1:
					DateTimeFormatManager.manager.SetDateFormatPattern(format, "MMMM dd%, yyy");
					break;
				case 2:
					DateTimeFormatManager.manager.SetDateFormatPattern(format, "d-MMM-yy");
					break;
				case 3:
					DateTimeFormatManager.manager.SetDateFormatPattern(format, "M/dd/yy");
					break;
			}
			return format;
		}

		#endregion
	}
}
