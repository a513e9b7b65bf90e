#nullable disable
//-----------------------------------------------
// WmqCcsid - Utility for Message Set translations
//
// Component: XmsCommon
//-----------------------------------------------
using System;
using System.Collections;
using System.Text;

using IBM.XMS;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ.Common
{
	/// <summary>
	/// Utility class that handles message set ("Code page") translations between
	/// MQ CCSIDs and .NET codepages.
	/// </summary>
	/// 
	internal sealed class WmqCcsid
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// 
		public WmqCcsid()
		{
		}

		/// <summary>
		/// Trace component
		/// </summary>
		private static readonly TraceComponent tc 
							= Tr.Register(typeof(WmqCcsid),
							"XmsCommon",
							"amqmxmsstd.NLS.CWSMQMessages");

		/// <summary>
		/// A table matching CCSIDs (as Integers) with Encoding code pages (as Integers)
		/// </summary>
		/// 
		private static Hashtable MQ_TO_CS = new Hashtable(40);

		/// <summary>
		/// A table matching Encoding code pages (as Integers) with CCSIDs (as Integers)
		/// </summary>
		/// 
		private static Hashtable CS_TO_MQ = new Hashtable(40);

		/// <summary>
		/// For "apparent" optimization: A pointer to last Encoding returned by
		/// GetDotnetEncoding(). UTs seem to call it multiple times in a row.
		/// Seems to give some performance improvement.
		/// </summary>
		/// 
		private static Encoding lastEncoding = null;

		/// <summary>
		/// For "apparent" optimization: A pointer to last CCSID processed by
		/// GetDotnetEncoding(). UTs seem to call it multiple times in a row.
		/// Seems to give some performance improvement.
		/// CCSIDs seem to always be cheap to compare so I'm storing this along
		/// with lastEncoding.
		/// </summary>
		/// 
		private static int lastCcsid = -1;

		/// <summary>
		/// Guards lastCcsid and lastEncoding so they are always read and written as a pair.
		/// </summary>
		/// 
		private static readonly object cacheLock = new object();

		/// <summary>
		/// Static initializer to build the translation tables
		/// </summary>
		///
		/// Code page 65001 is the Windows code page for UTF-8.
		static WmqCcsid()
		{
			///////////////////////////////////
			// MQ ===> Dotnet
			/////////////////////////////////
			MQ_TO_CS[(int)0] = 65001;
			MQ_TO_CS[(int)37] = 37;
			MQ_TO_CS[(int)273] = 20273;
			MQ_TO_CS[(int)277] = 20277;
			MQ_TO_CS[(int)278] = 20278;
			MQ_TO_CS[(int)280] = 20280;
			MQ_TO_CS[(int)284] = 20284;
			MQ_TO_CS[(int)285] = 20285;
			MQ_TO_CS[(int)290] = 20290;
			MQ_TO_CS[(int)297] = 20297;
			MQ_TO_CS[(int)420] = 20420;
			MQ_TO_CS[(int)423] = 20423;
			MQ_TO_CS[(int)424] = 20424;
			MQ_TO_CS[(int)437] = 437;
			MQ_TO_CS[(int)500] = 500;
			MQ_TO_CS[(int)813] = 28597;
			MQ_TO_CS[(int)819] = 28591;
			MQ_TO_CS[(int)838] = 20838;
			MQ_TO_CS[(int)850] = 850;
			MQ_TO_CS[(int)871] = 20871;
			MQ_TO_CS[(int)878] = 20866;
			MQ_TO_CS[(int)880] = 20880;
			MQ_TO_CS[(int)905] = 20905;
			MQ_TO_CS[(int)912] = 28592;
			MQ_TO_CS[(int)913] = 28593;
			MQ_TO_CS[(int)915] = 28595;
			MQ_TO_CS[(int)916] = 28598;
			MQ_TO_CS[(int)920] = 28599;
			MQ_TO_CS[(int)921] = 28603;
			MQ_TO_CS[(int)923] = 28605;
			MQ_TO_CS[(int)932] = 932;
			// Two CCSIDs may map to one code page, so the reverse table cannot hold every CCSID;
			// for example, 932 and 943 both give 932, but 932 maps back only to 932.
			MQ_TO_CS[(int)943] = 932;
			MQ_TO_CS[(int)950] = 950;
			MQ_TO_CS[(int)954] = 51932;
			MQ_TO_CS[(int)970] = 51949;
			MQ_TO_CS[(int)1025] = 21025;
			MQ_TO_CS[(int)1089] = 28596;
			MQ_TO_CS[(int)1200] = 1200;    // CCSID 1200 is UTF16
			MQ_TO_CS[(int)1201] = 1201;    // CCSID 1201 is UTF16BE
			// CCSID 1202 reads as code page 1200, while 1200 maps back to CCSID 1200, so 1202 is
			// never produced by GetMqCcsid.
			MQ_TO_CS[(int)1202] = 1200;    // CCSID 1202 is UTF16LE-BOM
			MQ_TO_CS[(int)1208] = 65001;
			MQ_TO_CS[(int)1232] = 65006;
			MQ_TO_CS[(int)1234] = 65005;
			MQ_TO_CS[(int)1250] = 1250;
			// Four CCSIDs (1381, 1383, 1386 and 5488) share code page 54936; the reverse table
			// sends 54936 back to 1383.
			MQ_TO_CS[(int)1381] = 54936;
			MQ_TO_CS[(int)1383] = 54936;
			MQ_TO_CS[(int)1386] = 54936;
			MQ_TO_CS[(int)2022] = 50220;
			MQ_TO_CS[(int)5050] = 51932;
			MQ_TO_CS[(int)5488] = 54936;
			MQ_TO_CS[(int)5601] = 949;
			MQ_TO_CS[(int)33722] = 51932;
			// CCSID 5348 maps to 1252, but 1252 has no reverse entry, so GetMqCcsid(1252) falls
			// through and returns 1252 unchanged.
			MQ_TO_CS[(int)5348] = 1252;

			///////////////////////////////////
			// Dotnet ===> MQ
			/////////////////////////////////
			CS_TO_MQ[0] = 1208;    // UTF-8
			// Both code page 0 and 65001 map to CCSID 1208.
			CS_TO_MQ[(int)65001] = 1208;    // UTF-8
			CS_TO_MQ[(int)28591] = 819;
			CS_TO_MQ[(int)28592] = 912;
			CS_TO_MQ[(int)28593] = 913;
			CS_TO_MQ[(int)28595] = 915;
			CS_TO_MQ[(int)28596] = 1089;
			CS_TO_MQ[(int)28597] = 813;
			CS_TO_MQ[(int)28598] = 916;
			CS_TO_MQ[(int)28599] = 920;
			CS_TO_MQ[(int)28603] = 921;
			CS_TO_MQ[(int)28605] = 923;
			CS_TO_MQ[(int)1200] = 1200;    // CCSID 1200 is UTF16
			CS_TO_MQ[(int)1201] = 1201;    // CCSID 1201 is UTF16BE
			CS_TO_MQ[(int)65006] = 1232;
			CS_TO_MQ[(int)65005] = 1234;
			CS_TO_MQ[(int)37] = 37;
			CS_TO_MQ[(int)500] = 500;
			CS_TO_MQ[(int)20273] = (int)273;
			CS_TO_MQ[(int)20277] = (int)277;
			CS_TO_MQ[(int)20278] = (int)278;
			CS_TO_MQ[(int)20280] = (int)280;
			CS_TO_MQ[(int)20284] = (int)284;
			CS_TO_MQ[(int)20285] = (int)285;
			CS_TO_MQ[(int)20290] = (int)290;
			CS_TO_MQ[(int)20297] = (int)297;
			CS_TO_MQ[(int)20420] = (int)420;
			CS_TO_MQ[(int)20423] = (int)423;
			CS_TO_MQ[(int)20424] = (int)424;
			CS_TO_MQ[(int)20838] = (int)838;
			CS_TO_MQ[(int)20871] = (int)871;
			CS_TO_MQ[(int)20880] = (int)880;
			CS_TO_MQ[(int)20905] = (int)905;
			CS_TO_MQ[(int)21025] = (int)1025;
			CS_TO_MQ[(int)51932] = (int)954;
			CS_TO_MQ[(int)932] = (int)932;
			CS_TO_MQ[(int)50220] = (int)2022;
			CS_TO_MQ[(int)54936] = (int)1383;
			// Code page 51936 has no forward entry; it is listed only so it can be turned into
			// CCSID 1383.
			CS_TO_MQ[(int)51936] = (int)1383;
			CS_TO_MQ[(int)950] = (int)950;
			CS_TO_MQ[(int)51949] = (int)970;
			CS_TO_MQ[(int)949] = (int)5601;
			CS_TO_MQ[(int)20866] = (int)878;
			CS_TO_MQ[(int)437] = 437;
			CS_TO_MQ[(int)850] = 850;
			CS_TO_MQ[(int)1250] = 1250;
		}

		/// <summary>
		/// Wrapper for GetMqCcsid()
		/// </summary>
		///
		/// Uses Encoding.CodePage instead of BodyPage
		/// <param name="dotnetEncoding">Encoding field of the Dotnet Encoding</param>
		/// <returns>int CCSID corresponding to the passed-in Encoding</returns>
		/// 
		internal static int GetMqCcsid(Encoding dotnetEncoding)
		{
			return GetMqCcsid(dotnetEncoding.CodePage);
		}

		/// <summary>
		/// Converts a Dotnet codepage into its equivalent MQ CCSID.
		/// If not found in the conversion table we will just blindly try with the same codepage value.
		/// </summary>
		/// 
		/// <param name="dotnetCodepage">.NET codepage value</param>
		/// <returns>int CCSID corresponding to the passed-in codepage</returns>
		/// 
		internal static int GetMqCcsid(int dotnetCodepage)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "GetMqCcsid()",
				new System.Object[] { dotnetCodepage });

			int mqCcsid;

			// Contains is checked first because the cast below would fail on the null that a
			// missing key returns.
			if (CS_TO_MQ.Contains(dotnetCodepage))
			{
				mqCcsid = (int)CS_TO_MQ[dotnetCodepage];
			}

			else
			{
				// Something outside Table => Assume CCSID is the same as MQ CCSID.
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "GetMqCcsid() : Assuming same as dotnetCodepage");
				}
				// Unknown code pages pass through unchanged, so the result may not be a CCSID the
				// queue manager knows.
				mqCcsid = dotnetCodepage;
			}

			if (tc.DebugEnabled) Tr.Debug(tc,
				"GetMqCcsid() : dotnetCodepage = " + dotnetCodepage +
				", mqCcsid = " + mqCcsid);
			if (tc.EntryEnabled) Tr.Exit(tc, "GetMqCcsid()", mqCcsid);
			return mqCcsid;
		}

		/// <summary>
		/// Converts an MQ CCSID into its equivalent .NET cCodepage. 
		/// </summary>
		/// 
		/// <param name="mqCcsid">MQ CCSID value</param>
		/// <returns>int codepage corresponding to the passed-in MQ CCSID</returns>
		/// 
		/// If CCSID not found in MQ_TO_CS it is assumed that the codepage is the same as the CCSID
		///
		internal static int GetDotnetCodepage(int mqCcsid)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "GetDotnetCodepage()",
				new System.Object[] { mqCcsid });

			int dotnetCodepage;

			if (MQ_TO_CS.Contains(mqCcsid))
			{
				dotnetCodepage = (int)MQ_TO_CS[mqCcsid];
			}

			else
			{
				// Unknown CCSIDs pass through as the code page; an invalid one only fails later,
				// in Encoding.GetEncoding.
				dotnetCodepage = mqCcsid;

				// Something outside Table => Assume codepage is the same as MQ CCSID.
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "GetDotnetCodepage() : Assuming same as mqCcsid");
				}
			}


			if (tc.DebugEnabled) Tr.Debug(tc,
				"GetDotnetCodepage() : mqCcsid = " + mqCcsid +
				", dotnetCodepage = " + dotnetCodepage);
			if (tc.EntryEnabled) Tr.Exit(tc, "GetDotnetCodepage()", dotnetCodepage);
			return dotnetCodepage;
		}

		/// <summary>
		/// Converts an MQ CCSID into its equivalent .NET Encoding. 
		/// </summary>
		/// 
		/// <param name="mqCcsid">MQ CCSID value</param>
		/// <returns>Encoding corresponding to the passed-in MQ CCSID</returns>
		/// 
		/// <remarks>
		/// Tries to find an Encoding corresponding to the MQ CCSID. 
		/// If the codepage is not supported an XMSException is thrown.
		/// </remarks>
		internal static Encoding GetDotnetEncoding(int mqCcsid)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "GetDotnetEncoding(int)", new System.Object[] { mqCcsid });
			try
			{
				// UTF-8 is such a common special case that we check for it directly
				if ((mqCcsid == 1208) || (mqCcsid == 65001))  // Code page 65001 is Windows UTF-8
				{
					return Encoding.UTF8;
				}

				// I think that optimizing by looking at the last Encoding object is reasonable
				// because some UT code like XMSSoak explicitly calls it repeatedly for each
				// string read...
				Encoding retVal;
				int cachedCcsid;
				lock (cacheLock)
				{
					retVal = lastEncoding;
					cachedCcsid = lastCcsid;
				}

				// No need to create a new Encoding object if we're using the same CCSID as before
				if (mqCcsid != cachedCcsid)
				{
					try
					{
						// Encoding.GetEncoding throws NotSupportedException for code pages the
						// runtime does not support, including legacy code pages whose provider is
						// not registered; that case is turned into an XMSException below.
						retVal = Encoding.GetEncoding(WmqCcsid.GetDotnetCodepage(mqCcsid));

						// A null result returns ASCII and is not cached, so a later call with the
						// same CCSID looks it up again.
						if (retVal == null)
						{
							if (tc.DebugEnabled)
							{
								Tr.Debug(tc, "GetDotnetEncoding(int):e is null");
							}
							return Encoding.ASCII;
						}

						if (tc.DebugEnabled)
						{
							Tr.Debug(tc, "GetDotnetEncoding(int):e is not null:" + retVal);
						}
					}
					catch (NotSupportedException e)
					{
						if (tc.DebugEnabled)
						{
							Tr.Exception(tc, e);
						}
						// The XMSException carries the original CCSID as its insert, not the
						// derived code page, with the runtime exception as its cause.
						throw (XMSException)XMSErrUtils.NewException(typeof(XMSException), "ENCODING_NOTFOUND_CWSMQ0148", new object[] { mqCcsid }, e, null);
					}
					catch (Exception e)
					{
						if (tc.DebugEnabled)
						{
							Tr.Exception(tc, e);
						}
						// Any other exception is rethrown unchanged, and the cache is left as it
						// was.
						throw;
					}

					// Keep "optimized" Encoding around in case the next
					// call has the same CCSID and can reuse it
					lock (cacheLock)
					{
						lastCcsid = mqCcsid;
						lastEncoding = retVal;
					}
				}

				return retVal;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "GetDotnetEncoding(int)");
			}
		}
	}
}
