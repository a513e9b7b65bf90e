/*
 * Converts a broker command between an MQMessage carrying a version-1 RFH header and the field set
 * kept by the base broker message class. InitialiseFromMessage clears earlier state and reads the
 * header. It then copies the header's encoding, CCSID and format, splits its name/value string
 * with ParseNameValues and stores each pair through Update. Pairs that Update throws on are kept
 * in order in auxNVPs, so WriteToMessage can emit them again after the command and the other
 * fields. Both directions use the same quoting rule: a token with spaces or quotes is wrapped in
 * quotes, and quotes inside it are doubled.
 */
using System;
using System.Collections;
using System.Text;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ.MqV6Impl
{
    sealed  class WmqRFH1BrokerMsg:WmqBrokerMsg
    {
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqRFH1BrokerMsg), "WMQClient", "amqmxmsstd.NLS.CWSMQMessages");

        /// <summary>
        /// States of the ParseNameValues state machine. AFTER_ONE_QUOTE means a quote was seen
        /// inside a quoted token, and the next token decides whether that quote closed the token or
        /// was the first half of a doubled quote.
        /// </summary>
        const int PARSE_STATE_START = 0; // Start (or whitespace) state
        const int PARSE_STATE_UNQUOTED_TOKEN = 1;  // Unquoted token state
        const int PARSE_STATE_QUOTED_TOKEN = 2;  // Opening quote state
        const  int PARSE_STATE_AFTER_ONE_QUOTE = 3; // Second quote state
        const int PARSE_STATE_FINISHED = 4;  // Finished

        const int PARSE_TOKEN_NORMAL = 0;  // Normal token
        const int PARSE_TOKEN_SPACE = 1; // Space
        const int PARSE_TOKEN_QUOTE = 2; // Quote
        const int PARSE_TOKEN_END = 3; // End of string

        RFH rfh;
        /// <summary>
        /// Flat list alternating name, value, name, value for pairs that Update threw on; Clear
        /// replaces it with an empty list.
        /// </summary>
        ArrayList auxNVPs = new ArrayList();

        public WmqRFH1BrokerMsg():base() 
        {
				if (tc.EntryEnabled)
					Tr.Entry(tc, "WmqRFH1BrokerMsg Constructor");

				if (tc.EntryEnabled)
					Tr.Exit(tc, "WmqRFH1BrokerMsg Constructor");
		}

        /// <summary>
        /// Drops the header and the saved pairs before resetting the base fields, so a reused
        /// instance carries nothing over from an earlier message.
        /// </summary>
        internal override void Clear() 
        {
				if (tc.EntryEnabled)
					Tr.Entry(tc, "Clear");
				rfh = null;
				auxNVPs  = new ArrayList();
				base.Clear();
				if (tc.EntryEnabled)
					Tr.Exit(tc, "Clear");
        }

        internal override void InitialiseFromMessage(IBM.WMQ.MQMessage msg) 
        {
				if (tc.EntryEnabled)
					Tr.Entry(tc, "InitialiseFromMessage");
				try 
				{
					Clear();

					Object obj;
					IEnumerator iter;
					String nvps;
					String token="";
					String value="";

					rfh = new RFH(msg);
					Encoding = rfh.Encoding;
					Ccsid = rfh.Ccsid;
					Format = rfh.Format;

					nvps = rfh.NameValueString;
					// The parsed list alternates names and values, so each pass takes two entries.
					// For example, A "x y" parses to [A, x y] and gives one Update("A", "x y").
					iter = (ParseNameValues(nvps)).GetEnumerator();
					while (iter.MoveNext()) 
					{
						obj = iter.Current;
						token = (String)obj;
						iter.MoveNext();
						obj = iter.Current;
						value = (String)obj;
						// A pair that Update throws on is logged and kept in auxNVPs, and parsing
						// goes on with the next pair.
						try 
						{
							Update(token, value);
						}
						catch(Exception we) 
						{
							if (tc.DebugEnabled)  
							{
								Tr.Debug(tc, "Exception adding " + token + ", " + value);
								Tr.Exception(tc, we);
							}
							auxNVPs.Add(token);
							auxNVPs.Add(value);
						}
					}
				} 
				catch(Exception ex) 
				{
					// Any failure, including the IllegalStateException raised by the parser
					// helpers, is wrapped in a new IllegalStateException with the original as
					// inner exception.
					Exception ise = XMSErrUtils.NewException(typeof(IllegalStateException),
						             "CANNOT_CREATE_BROKERMSG_CWSMQ0129",
						             new object[] { ex },
						             ex, null, tc, null);

					if (tc.DebugEnabled)   
					{
						Tr.Exception(tc, ise);
					}
					throw ise;
				} 
				finally 
				{
					if (tc.EntryEnabled)
						Tr.Exit(tc, "InitialiseFromMessage");
				}
        }

        internal override void WriteToMessage(IBM.WMQ.MQMessage message) 
        {
				if (tc.EntryEnabled)
					Tr.Entry(tc, "WriteToMessage");

				try 
				{
					rfh = new RFH();
					rfh.Encoding = Encoding;
					rfh.Ccsid = Ccsid;
					rfh.Format = Format;
					StringBuilder nvpStr = new StringBuilder();
					// needSep puts exactly one space between tokens and none before the first:
					// fields A=1 and B=2 give "A 1 B 2".
					bool needSep = false;

					// The command pair is written first, with its name appended as is rather than
					// through AppendToken; the field loop below skips it so it appears once.
					String value = Get(MQPS_COMMAND);
					if (value != null) 
					{
						if (needSep) 
							nvpStr.Append(' ');
						nvpStr.Append(MQPS_COMMAND);
						nvpStr.Append(' ');
						AppendToken(nvpStr, value);
						needSep = true;
					}

					String name;
					IEnumerator iter = GetFields();
					while (iter.MoveNext())  
					{
						name = (String)iter.Current;
						if (!name.Equals(MQPS_COMMAND)) 
						{
							value = Get(name);
							if (needSep) 
								nvpStr.Append(' ');
							AppendToken(nvpStr, name);
							nvpStr.Append(' ');
							AppendToken(nvpStr, value);
							needSep = true;
						}
					}
					/*
					* Append all aux nvps - ie those that couldn't be added
					* to message because of collision
					*/
					iter = auxNVPs.GetEnumerator();
					// Saved pairs follow in the order they were read, after all regular fields.
					while (iter.MoveNext()) 
					{
						name = (String)iter.Current;
						iter.MoveNext();
						value = (String)iter.Current;
						if (needSep) 
							nvpStr.Append(' ');
						AppendToken(nvpStr, name);
						nvpStr.Append(' ');
						AppendToken(nvpStr, value);
						needSep = true;
					}

					String nameValueString = nvpStr.ToString();
					rfh.NameValueString = nameValueString;
					
					rfh.Write(message);
				} 
				catch(Exception ex) 
				{
					if (tc.DebugEnabled)  
					{
						Tr.Exception(tc, ex);
					}
					throw;
				} 
				finally 
				{
					if (tc.EntryEnabled)
						Tr.Exit(tc, "WriteToMessage");
				}
        }

        /// <summary>
        /// Writes one token in the form ParseNameValues reads back. An empty token becomes two
        /// quotes, and a token with no quote or space is written bare. One with spaces but no
        /// quotes is wrapped in quotes, and one with quotes is wrapped with each quote doubled,
        /// e.g. say "hi" becomes "say ""hi""".
        /// </summary>
        void AppendToken(StringBuilder sb, String token) 
        {
				if (tc.EntryEnabled)
					Tr.Entry(tc, "AppendToken");

				if ((token.Equals(""))) {
					sb.Append("\"\""); // You said it!
				} else if ((token.IndexOf("\"") == -1)) 
				{
					if ((token.IndexOf(" ") == -1)) 
					{
						sb.Append(token);
					} else 
					{
						sb.Append('"');
						sb.Append(token);
						sb.Append('"');
					}
				} else 
				{
					// With the quote kept as its own token, each quote can be replaced by a
					// doubled one while the text between quotes is copied unchanged.
					WmqV6XMSUtil.Tokenizer t = new WmqV6XMSUtil.Tokenizer(token, "\"", true);
					sb.Append('"');
					while (t.HasMoreTokens()) 
					{
						String tok = t.NextToken();
						if ((tok.Equals("\""))) 
						{
							sb.Append("\"\""); // My favourite oxymoron!
						} else 
						{
							sb.Append(tok);
						}
					}
					sb.Append("\"");
				}

				if (tc.EntryEnabled)
					Tr.Exit(tc, "AppendToken");
        }

        /// <summary>
        /// Splits an RFH name/value string into a flat token list by a state machine over tokens
        /// split on space, quote and NUL. Runs of spaces separate tokens; a quoted token may hold
        /// spaces, and a doubled quote inside it stands for one quote. Trace for a "b""c": a is
        /// added and the space returns to START. The quote opens QUOTED and b is kept. The next
        /// quote moves to AFTER_ONE_QUOTE, and the following quote adds a quote and goes back to
        /// QUOTED. Then c is kept, and the last quote and the end add b"c, giving [a, b"c].
        /// </summary>
        ArrayList ParseNameValues(String nvs) 
        {
				if (tc.EntryEnabled)
					Tr.Entry(tc, "ParseNameValues");

				int state = PARSE_STATE_START;
				ArrayList nvps = new ArrayList();
				String token = null;

				if (tc.DebugEnabled)
					Tr.Debug(tc, "parseNameValues>>" + nvs);

				try 
				{
					WmqV6XMSUtil.Tokenizer tok = new WmqV6XMSUtil.Tokenizer(nvs, " \"\0", true);

					// While not in the finished state
					while (state != PARSE_STATE_FINISHED) 
					{

						int tokType;
						string tkn = null;
						// Get the next token
						if (tok.HasMoreTokens()) 
						{
							tkn = tok.NextToken();
							tokType = PARSE_TOKEN_NORMAL;
							if (tkn.Equals(" "))
								tokType = PARSE_TOKEN_SPACE;
							else if (tkn.Equals("\""))
								tokType = PARSE_TOKEN_QUOTE;
							else if (tkn.Equals("\000") || tkn.Equals("\0"))
								tokType = PARSE_TOKEN_END;
						} else 
						{
							tokType = PARSE_TOKEN_END;
						}
							

						/* Switch on state */
						switch (state) 
						{
							case PARSE_STATE_START:
								switch (tokType) 
								{
									case PARSE_TOKEN_NORMAL:
										// An unquoted token is added at once; it must be followed
										// by a space or the end, so text such as a"b is rejected.
										nvps.Add(tkn);
										state = PARSE_STATE_UNQUOTED_TOKEN;
										break;
									case PARSE_TOKEN_SPACE:
										state = PARSE_STATE_START;
										break;
									case PARSE_TOKEN_QUOTE:
										state = PARSE_STATE_QUOTED_TOKEN;
										// Starts an empty buffer, so "" yields an empty-string
										// token, matching what AppendToken writes for an empty
										// value.
										token="";
										break;
									case PARSE_TOKEN_END:
										state = PARSE_STATE_FINISHED;
										break;
									default: // Should never happen
										BadTokType("PARSE_STATE_START");
										break;
								}
								break;

								// State: Unquoted token
							case PARSE_STATE_UNQUOTED_TOKEN:
								switch (tokType) 
								{
									case PARSE_TOKEN_NORMAL:
									case PARSE_TOKEN_QUOTE:
										/* Expecting space or end of string */
										InvalidNVPairs(tokType.ToString());
										break;
									case PARSE_TOKEN_SPACE:
										state = PARSE_STATE_START;
										break;
									case PARSE_TOKEN_END:
										state = PARSE_STATE_FINISHED;
										break;
									default: // Should never happen
										BadTokType("PARSE_STATE_UNQUOTED_TOKEN");
										break;
								}
								break;

								// State: Quoted token
							case PARSE_STATE_QUOTED_TOKEN:
								switch (tokType) 
								{
									case PARSE_TOKEN_NORMAL:  /* Continue as we are */
										token = token + tkn;
										state = PARSE_STATE_QUOTED_TOKEN;
										break;
									case PARSE_TOKEN_SPACE:  /* Space in a quoted token */
										token = token + " ";
										state = PARSE_STATE_QUOTED_TOKEN;
										break;
									case PARSE_TOKEN_QUOTE:  /* Jump out of quoting */
										state = PARSE_STATE_AFTER_ONE_QUOTE;
										break;
									case PARSE_TOKEN_END:  /* Unexpected end */
										InvalidNVPairs(tokType.ToString());
										break;
									default: // Should never happen
										BadTokType("PARSE_STATE_QUOTED_TOKEN");
										break;
								}
								break;
								// State: AfterOneQuote

							case PARSE_STATE_AFTER_ONE_QUOTE:
								switch (tokType) 
								{
									case PARSE_TOKEN_NORMAL: /* Expecting a space or an end */
										InvalidNVPairs(tokType.ToString());
										break;
									case PARSE_TOKEN_SPACE: /* End of a quoted token */
										nvps.Add(token);
										token = null;
										state = PARSE_STATE_START;
										break;
									case PARSE_TOKEN_QUOTE: /* Two consecutive quotes, continue */
										token = token + "\"";
										state = PARSE_STATE_QUOTED_TOKEN;
										break;
									case PARSE_TOKEN_END: /* End of quoted token */
										nvps.Add(token);
										token = null;
										state = PARSE_STATE_FINISHED;
										break;
									default: // Should never happen
										BadTokType("PARSE_STATE_AFTER_ONE_QUOTE");
										break;
								}
								break;

							default:

								BadState();
								break;
						}

					}
						return nvps;
				} 
				catch(Exception ex) 
				{
					if (tc.DebugEnabled)  
					{
						Tr.Exception(tc, ex);
					}
					throw;
				} 
				finally 
				{						
					if (tc.EntryEnabled)
						Tr.Exit(tc, "ParseNameValues");
				}
        }

        /// <summary>
        /// BadTokType, InvalidNVPairs and BadState each throw an IllegalStateException under the
        /// same message key, so the break after each call in the parser is not reached.
        /// </summary>
        void BadTokType(String tok) 
        {
				Exception  se = XMSErrUtils.NewException(typeof(IllegalStateException),
					"CANNOT_CREATE_BROKERMSG_CWSMQ0129",
					new object[] { "Bad Token", tok },
					null, null, tc, null);

				if (tc.DebugEnabled)   
				{
					Tr.Exception(tc, se);
				}
				throw se;

        }

        void InvalidNVPairs(String nvp) 
        {
				Exception  se = XMSErrUtils.NewException(typeof(IllegalStateException),
					"CANNOT_CREATE_BROKERMSG_CWSMQ0129",
					new object[] { "Bad NameValuePair", nvp },
					null, null, tc, null);

				if (tc.DebugEnabled)   
				{
					Tr.Exception(tc, se);
				}
				throw se;
        }

        void BadState() 
        {
				Exception  se = XMSErrUtils.NewException(typeof(IllegalStateException),
					"CANNOT_CREATE_BROKERMSG_CWSMQ0129",
					new object[] { "Bad State" },
					null, null, tc, null);

				if (tc.DebugEnabled)   
				{
					Tr.Exception(tc, se);
				}
				throw se;
        }

        /// <summary>
        /// Fixed eight-character format name for a version-1 RFH header; the setter ignores any
        /// value.
        /// </summary>
        internal override String HeaderFormat 
        {
				get 
				{
					return "MQHRF   ";
				}
				set{//do nothing
				}

        }

    }
}
