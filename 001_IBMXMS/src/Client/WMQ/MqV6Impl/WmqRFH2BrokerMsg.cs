/*
 * Converts publish/subscribe broker fields between an MQMessage with an RFH2 header and the field
 * set kept by the base broker message class. On read, the header's name/value string is searched
 * for a pscr folder and then a psc folder. Each folder found, closing tag included, is walked by
 * ParsePubSubFolder, which maps element names to field names and stores them through Rfh2_update.
 * Values that Update throws on go to auxNVP. On write, fields other than the stream name become
 * XML-escaped elements inside one psc folder, followed by the saved pairs.
 */
using System;
using System.Collections;
using System.Text;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ.MqV6Impl
{
    sealed class WmqRFH2BrokerMsg:WmqBrokerMsg
    {
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqRFH2BrokerMsg), "WMQClient", "amqmxmsstd.NLS.CWSMQMessages");

		RFH2 rfh2 = null;
		/// <summary>
		/// Flat list alternating name and value for pairs whose Update threw; filled by Rfh2_update
		/// and written back after the regular fields.
		/// </summary>
		ArrayList auxNVP = new ArrayList();
        public WmqRFH2BrokerMsg() 
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WmqRFH2BrokerMsg Constructor");

            if (tc.EntryEnabled)
                Tr.Exit(tc, "WmqRFH2BrokerMsg Constructor");
		}

        internal override void Clear() 
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Clear");

            rfh2 = null;
            auxNVP = new ArrayList();
            base.Clear();
            if (tc.EntryEnabled)
                Tr.Exit(tc, "Clear");
        }

        internal override void InitialiseFromMessage(IBM.WMQ.MQMessage message) 
        {
				if (tc.EntryEnabled)
					Tr.Entry(tc, "InitializeFromMessage");
				
				try 
				{
					Clear();
					rfh2 = new RFH2(message);

					String value = null;
					Encoding = rfh2.Encoding;
					Ccsid = rfh2.Ccsid;
					Format = rfh2.Format;
					String nvps = rfh2.NameValueString;

					if (tc.DebugEnabled)
						Tr.Debug(tc, "nameValueString is " + nvps);

					/*
					* Determine if there is a PscrFolder within the name value string
					*/
					int findStart = nvps.IndexOf("<pscr>");
					int findEnd = nvps.IndexOf("</pscr>");
					if (tc.DebugEnabled)
						Tr.Debug(tc, "searched for pscr folder. Got index " + findStart + " and " + findEnd);
					// The check uses >= 0, so a folder starting at index 0 is parsed.
					if ((findStart >= 0) && (findEnd > 0)) 
					{
						// Adding 7, the length of </pscr>, keeps the closing tag that
						// ParsePubSubFolder stops on: start 0 and end 20 take 27 characters.
						value = nvps.Substring(findStart, findEnd - findStart + 7);
						if (value != null) 
						{
							if (tc.DebugEnabled)
								Tr.Debug(tc, "PscrFolder is " + value);
							ParsePubSubFolder(value);
						}
					}

					/*
					* Determine if there is a PscFolder within the name value string
					*/
					if (tc.DebugEnabled)
						Tr.Debug(tc, "Searching for psc folder");
					// <psc> cannot match inside <pscr>, since the character after psc differs, so
					// each folder is found separately; pscr values are stored first.
					findStart = nvps.IndexOf("<psc>");
					findEnd = nvps.IndexOf("</psc>");
					if (tc.DebugEnabled)
						Tr.Debug(tc, "searched for psc folder. Got index " + findStart + " and " + findEnd);
					if ((findStart >= 0) && (findEnd > 0)) 
					{
						if (tc.DebugEnabled)
							Tr.Debug(tc, "parsing Psc folder");
 
						// Adds 6, the length of </psc>, to keep that closing tag in the same way.
						value = nvps.Substring(findStart, findEnd - findStart + 6);
						if (value != null) 
						{
							if (tc.DebugEnabled)
								Tr.Debug(tc, "PscFolder is " + value);
							ParsePubSubFolder(value);
						}
					}
				}
				catch (Exception ex) 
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
						Tr.Exit(tc, "initializeFromMessage");
				}
		}

		/// <summary>
		/// Escapes &amp;, ', ", &gt; and &lt; as XML entities so a name or value can sit inside
		/// element text, e.g. a&lt;b&amp;c becomes a&amp;lt;b&amp;amp;c. An empty token adds
		/// nothing, giving an empty element.
		/// </summary>
		void AppendToken(StringBuilder sb, String token)
		{
			String escapedString = "";
			
			if (token.Equals(""))
			{
				sb.Append(token); 
				return;
			}
			
			for (int i = 0; i < token.Length; i++) {
				if (token[i] == '&')
					escapedString = escapedString + "&amp;";
				else if (token[i] == (char)0x27)
					escapedString = escapedString + "&apos;";
				else if (token[i] == '\"')
					escapedString = escapedString + "&quot;";
				else if (token[i] == (char)0x3E)
					escapedString = escapedString + "&gt;";
				else if (token[i] == (char)0x3C)
					escapedString = escapedString + "&lt;";
				else
					escapedString = escapedString + token[i];
			}
			sb.Append(escapedString);
		}

		/// <summary>
		/// Reverses AppendToken's escaping by matching up to four characters after each ampersand
		/// by prefix. lt; and gt; skip 3 more characters, amp skips 4, and apo and quo skip 5; with
		/// the loop's own step, each whole entity, e.g. &amp;apos; with 6 characters, is consumed.
		/// For an unknown sequence the ampersand is dropped and what follows is copied as plain
		/// text.
		/// </summary>
		String RemoveEscapes(String strValue) 
		{
			if (strValue == null) return null;

			/* 
			* return if there is no escape sequence.
			*/	
			if (strValue.Equals("") || strValue.IndexOf('&') < 0) 
			{
				return strValue;
			}

            StringBuilder sb = new StringBuilder(strValue.Length);
			for (int i= 0; i < strValue.Length; i++) {
				char ch = strValue[i];
				if (ch == '&') 
				{
					String toCheck = strValue.Substring(i + 1, Math.Min(4, strValue.Length - i - 1));
					if (toCheck.StartsWith("lt;")) 
					{
						sb.Append('<');
						i += 3;
					} 
					else if (toCheck.StartsWith("gt;")) 
					{
						sb.Append('>');
						i += 3;
					} 
					else if (toCheck.StartsWith("amp")) 
					{
						sb.Append("&");
						i += 4;
					} 
					else if (toCheck.StartsWith("apo")) 
					{
						sb.Append('\'');
						i += 5;
					} 
					else if (toCheck.StartsWith("quo")) 
					{
						sb.Append('"');
						i += 5;
					} 
					else 
					{
						if (tc.DebugEnabled)
							Tr.Debug(tc, "Error: invalid escape sequence found &" + toCheck);
					}
				} else {
					sb.Append(ch);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Walks one folder split on &lt; and &gt;. The loop expects an element name, its text and
		/// its closing name in turn: &lt;pscr&gt;&lt;Reason&gt;2&lt;/Reason&gt;&lt;/pscr&gt; gives
		/// pscr, Reason, 2, /Reason, /pscr. It stops at the folder's closing name; an element
		/// followed directly by its own closing name is taken as empty and skipped.
		/// </summary>
		void ParsePubSubFolder(String folder)
		{
			
			String folderName;
			String valueName;
			String tmp;
			String token = null;
			String compCode;
			
			WmqV6XMSUtil.Tokenizer st = new WmqV6XMSUtil.Tokenizer(folder, "<>");

			// The first token must name the folder, pscr or psc; anything else raises
			// IllegalStateException.
			folderName = st.NextToken();
			if (!folderName.Equals("pscr") && !folderName.Equals("psc"))
			{
				if (tc.DebugEnabled)
					Tr.Debug(tc, "Invalid psc or pscr folder");

				Exception ise = XMSErrUtils.NewException(typeof(IllegalStateException),
					             "CANNOT_CREATE_BROKERMSG_CWSMQ0129",
					             new object[] { "invalid psc pscr folder" },
					             null, null, tc, null);
				if (tc.DebugEnabled)  
				{
					Tr.Exception(tc, ise);
				}
				throw ise;
			}


			valueName = st.NextToken();
			while (!valueName.Equals("/" + folderName))
			{
				tmp = st.NextToken();
				if (!tmp.Equals("/" + valueName))
				{
					token = RemoveEscapes(tmp);
					// Completion text maps to 0, 1 or 2. ok also sets the reason to 0 and the
					// reason text to "0 ", and any other text raises IllegalStateException.
					if (valueName.StartsWith("Completion"))
					{
						if (token.Equals("ok"))
						{
							token = 0.ToString();
							compCode = 0.ToString();
							Rfh2_update(MQPS_REASON, compCode);
							Rfh2_update(MQPS_REASON_TEXT, compCode + " ");
						}
						else if (token.Equals("warning"))
						{
							token = 1.ToString();
						}
						else if (token.Equals("error"))
						{
							token = 2.ToString();
						}
						else 
						{
							Exception ise = XMSErrUtils.NewException(typeof(IllegalStateException),
							             "INVALID_VALUE_CWSMQ0123",
							             new object[] { valueName, token },
							             null, this, tc, null);
							if (tc.DebugEnabled)    
							{
								Tr.Debug(tc, "Invalid Completion Code in pscr folder");
								Tr.Exception(tc, ise);
							}
							throw ise;
						}

						if (tc.DebugEnabled)
							Tr.Debug(tc, "CompletionCode is " + token);
						Rfh2_update(MQPS_COMP_CODE, token);

						tmp = st.NextToken(); /* Remove unwanted </CompletionCode> value*/
					}
					else if (valueName.StartsWith("Response")) // important to check for response first
					{
						// For a Response holding a Reason element, the next token is the reason,
						// and tokens are then skipped through /Response. If the Response holds
						// anything else, nothing more is consumed here.
						if (token.StartsWith("Reason"))
						{
							token = st.NextToken();
							if (tc.DebugEnabled)
								Tr.Debug(tc, "Reason is " + token);

							if (token != null)
							{
								Rfh2_update(MQPS_REASON, token);
								Rfh2_update(MQPS_REASON_TEXT, token + " ");
							}

							tmp = st.NextToken(); /* consume unwnated </Reason>*/
							while (!tmp.Equals("/Response"))
							{
								tmp = st.NextToken(); 
							}
						}
					}
					else if (valueName.StartsWith("Reason"))
					{
						if (tc.DebugEnabled)
							Tr.Debug(tc, "Reason is " + token);

						if (token != null)
						{
							Rfh2_update(MQPS_REASON, token);
							Rfh2_update(MQPS_REASON_TEXT, token + " ");
						}
						tmp = st.NextToken(); /* Remove unwanted </Reason> value*/
					}
					else if (valueName.StartsWith("RegOpt"))
					{
						if (tc.DebugEnabled)
							Tr.Debug(tc, "RegOpt are " + token);

						if (token != null)
						{
							Rfh2_update(MQPS_REGISTRATION_OPTIONS, token);
						}

						tmp = st.NextToken(); /* Remove unwanted </RegOpt> value*/
					}

					else if (valueName.StartsWith("PubOpt"))
					{
						if (tc.DebugEnabled)
							Tr.Debug(tc, "PubOpt are " + token);

						if (token != null)
						{
							Rfh2_update(MQPS_PUBLICATION_OPTIONS, token);
						}

						tmp = st.NextToken(); /* Remove unwanted </PubOpt> value*/
					}
					else if (valueName.StartsWith("DelOpt"))
					{
						if (tc.DebugEnabled)
							Tr.Debug(tc, "DelOpt are " + token);

						if (token != null)
						{
							Rfh2_update(MQPS_DELETE_OPTIONS, token);
						}

						tmp = st.NextToken(); /* Remove unwanted </DelOpt> value*/
					}
					else 
					{

						if (tc.DebugEnabled)
							Tr.Debug(tc, "Name is " + valueName + ", Value is " + token);

						if (token != null)
						{
							// Other elements are stored under MQPS plus their name, the inverse of
							// the write side dropping the first four characters: QName is read
							// into MQPSQName.
							Rfh2_update("MQPS" + valueName, token);
						}
						tmp = st.NextToken(); /* Remove unwanted </field> value*/
					}
				}
				valueName = st.NextToken(); /* Read next field*/
			}
		}

		/// <summary>
		/// If Update throws for any reason, the pair is logged and appended to auxNVP as name then
		/// value, and the parse goes on.
		/// </summary>
		internal void Rfh2_update(String name, String val) 
		{
			try 
			{
				Update(name, val);
			}
			catch(Exception we) 
			{
				if (tc.DebugEnabled) 
				{
					Tr.Debug(tc, "Repeated Name/Value found, saving in auxilliary array Name " + name + "Value " + val);
					Tr.Exception(tc, we);
				}
 
				auxNVP.Add(name);
				auxNVP.Add(val);
			}           
		}

        internal override void WriteToMessage(IBM.WMQ.MQMessage message) 
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "writeToMessage");

            try 
			{
				// A header read by InitialiseFromMessage is reused, so properties not set below
				// keep the values read; a new RFH2 is made only when none was read.
				if (rfh2 == null)
				{
					rfh2 = new RFH2(); 
				}
				
                rfh2.Encoding = Encoding;
                rfh2.Ccsid = Ccsid;
                rfh2.Format = Format;

                StringBuilder nvpStr = new StringBuilder();
				nvpStr.Append("<psc>");
                String value = Get(MQPS_COMMAND);

                if (value != null) 
                {
                    nvpStr.Append("<Command>");
                    AppendToken(nvpStr, value);
                    nvpStr.Append("</Command>");
                }
                
				String name;
                IEnumerator iter = GetFields();
                while (iter.MoveNext())  
				{
					name = (String)iter.Current;
					// The stream name is never written, and the command was written above. RegOpt
					// and PubOpt get fixed element names, while other fields lose their first four
					// characters, e.g. MQPSQName becomes QName. A null value becomes an empty
					// element.
					if (!name.Equals(MQPS_COMMAND) && !name.Equals(MQPS_STREAM_NAME))
					{
							value = Get(name);

							if (value == null) 
							{
								value = "";
							}
						
							if (name.Equals(MQPS_REGISTRATION_OPTIONS)) 
							{
									name = "RegOpt";
							} 
							else if (name.Equals(MQPS_PUBLICATION_OPTIONS)) 
							{
									name = "PubOpt";
							}
							else {
									name = name.Substring(4);
							}

							if (name.Equals("QName")) 
							{
								value = value.Trim();
							}

							nvpStr.Append("<");
							AppendToken(nvpStr, name);
							nvpStr.Append(">");
							AppendToken(nvpStr, value);
							nvpStr.Append("</" + name + ">");

					}
				}
                
				// Saved pairs keep their names as stored, without the renaming above; pairs with a
				// null value are skipped.
				iter = auxNVP.GetEnumerator();
                while (iter.MoveNext()) 
                {

                    name = (String)iter.Current;
                    iter.MoveNext();
                    value = (String)iter.Current;

                    if (value != null) 
					{
						nvpStr.Append("<");
						AppendToken(nvpStr, name);
						nvpStr.Append(">");
						AppendToken(nvpStr, value);
						nvpStr.Append(" </" + name + ">");
                    }
                }

				nvpStr.Append("</psc>");

				String nameValueString = nvpStr.ToString();
				if (tc.DebugEnabled)
					Tr.Debug(tc, "RFH2 nameValueString is " + nameValueString);
				rfh2.NameValueString = nameValueString;
                rfh2.NameValueLength = nameValueString.Length;
                rfh2.Write(message);
            } 
			catch (Exception ex)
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
						Tr.Exit(tc, "RriteToMessage");
			}
        }

        /// <summary>
        /// Fixed eight-character format name for an RFH2 header; the setter ignores any value.
        /// </summary>
        internal override String HeaderFormat 
		{
            get 
			{
                return "MQHRF2  ";
            }
            set 
			{//do nothing
            }

        }
	}
}
