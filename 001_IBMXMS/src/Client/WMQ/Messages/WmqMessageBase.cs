using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

using IBM.XMS.Client.WMQ.Common;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ.Messages
{
    /// <summary>
    /// A WMQ message below its body: the JMS header fields and user properties, and their MQRFH2
    /// folders (mcd, jms, usr, mqext, psc, mqps) as the marshallers build and parse them.
    /// </summary>
    public abstract class WmqMessageBase : WmqMessageHeader
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqMessageBase), "XmsCommon", "amqmxmsstd.NLS.CWSMQMessages");

        /// <summary>True when the message came with no body (an empty jms_none message).</summary>
        internal bool isNullMessage = false;

        /// <summary>The topic a V6 publication is sent to (psc folder).</summary>
        internal string PubSubTopic { get; set; }

        /// <summary>The connection id a V6 publication carries (psc folder).</summary>
        internal string PubSubConnID { get; set; }

        #region Body text in a character set

        internal static byte[] StringToBytesForDesiredCcsid(string value, int characterSet)
        {
            return EncodingFor(characterSet).GetBytes(value);
        }

        internal static string BytesToStringForDesiredCcsid(byte[] input, int characterSet, int offset, int length)
        {
            return EncodingFor(characterSet).GetString(input, offset, length);
        }

        private static Encoding EncodingFor(int characterSet)
        {
            Encoding encoding = WmqCcsid.GetDotnetEncoding(characterSet);
            return encoding ?? Encoding.UTF8;
        }

        internal static XmlTextReader CreateXmlTextReader(string xml)
        {
            // Null values are written as xsi:nil='true' with no namespace declaration, so the
            // prefix is read as part of the attribute name.
            XmlTextReader reader = new XmlTextReader(new StringReader(xml));
            reader.Namespaces = false;
            return reader;
        }

        /// <summary>
        /// Reads the element the reader is on (a map or stream entry, or a folder element) and
        /// returns its value typed by its dt attribute; the reader is left on the element's end
        /// tag. The name is the name attribute in name style, else the element name.
        /// </summary>
        internal static object ProcessXmlTextReaderNode(XmlTextReader reader, out string elementName, bool nameStyle)
        {
            elementName = nameStyle ? reader.GetAttribute("name") : reader.Name;
            string dt = reader.GetAttribute("dt");
            bool nil = "true".Equals(reader.GetAttribute("xsi:nil"));
            string text = reader.IsEmptyElement ? "" : reader.ReadString();
            return nil ? null : TypedValue(dt, text);
        }

        private static object TypedValue(string dt, string text)
        {
            IFormatProvider inv = CultureInfo.InvariantCulture;
            switch (dt)
            {
                case null:
                case "string": return text;
                case "boolean": return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
                case "i1": return unchecked((byte)sbyte.Parse(text, inv));
                case "i2": return short.Parse(text, inv);
                case "i4": return int.Parse(text, inv);
                case "i8":
                case "int": return long.Parse(text, inv);
                case "r4": return float.Parse(text, inv);
                case "r8": return double.Parse(text, inv);
                case "char": return text.Length > 0 ? text[0] : '\0';
                case "bin.hex": return HexToBin.Convert(text, 0);
                default:
                    throw XMSErrUtils.NewException(typeof(MessageFormatException), "MALFORMED_FOLDER_CWSMQ0271", new object[] { dt, "ProcessXmlTextReaderNode" }, null, null, tc, null);
            }
        }

        /// <summary>The elements of one RFH2 folder (or map/stream body) as name and typed value, in order.</summary>
        private static ArrayList ReadFolder(string folder, string expectedName)
        {
            ArrayList entries = new ArrayList();
            XmlTextReader reader = CreateXmlTextReader(folder.Trim(' ', '\0'));
            try
            {
                reader.MoveToContent();
                if (reader.NodeType != XmlNodeType.Element || reader.Name != expectedName)
                {
                    WmqRFH2FolderParser.ThrowBadRFH2Exception();
                }
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Depth == 1)
                    {
                        string name;
                        object value = ProcessXmlTextReaderNode(reader, out name, false);
                        entries.Add(new DictionaryEntry(name, value));
                    }
                }
            }
            catch (XmlException)
            {
                WmqRFH2FolderParser.ThrowBadRFH2Exception();
            }
            finally
            {
                reader.Close();
            }
            return entries;
        }

        private static void AppendElement(StringBuilder sb, string name, string value)
        {
            sb.Append('<').Append(name).Append('>');
            WmqMarshalUtils.EscapeXMLChars(sb, value);
            sb.Append("</").Append(name).Append('>');
        }

        #endregion

        #region Folders built for sending

        /// <summary>
        /// The message class (Msd), or for an mcd:// JMSType its domain, set, type and format;
        /// any other JMSType goes in Type.
        /// </summary>
        internal string GetMcdFolder()
        {
            return GetMcdFolder(false);
        }

        private string GetMcdFolder(bool includeFormat)
        {
            StringBuilder sb = new StringBuilder("<mcd>");
            string type = JMSType;
            string format = null;
            if (type != null && type.StartsWith(MCD_URI_PREFIX))
            {
                AppendElement(sb, "Msd", jmsType_Domain);
                if (jmsType_Set != null) AppendElement(sb, "Set", jmsType_Set);
                if (jmsType_Type != null) AppendElement(sb, "Type", jmsType_Type);
                format = jmsType_Format;
            }
            else
            {
                AppendElement(sb, "Msd", messageClass_);
                if (type != null) AppendElement(sb, "Type", type);
            }
            if (format == null && includeFormat && messageClass_ == WmqMessage.CLASS_TEXT)
            {
                format = "MQSTR";
            }
            if (format != null) AppendElement(sb, "Fmt", format);
            return sb.Append("</mcd>").ToString();
        }

        /// <summary>
        /// The JMS header fields the MQMD does not carry. The destination and reply-to elements
        /// are kept by the caller and rebuilt only when they change.
        /// </summary>
        internal string GetJmsFolder(bool persistenceFromMD, ref string jmsDstn, ref string jmsDstnBuffer, ref string jmsReplyTo, ref string jmsReplyToBuffer)
        {
            StringBuilder sb = new StringBuilder("<jms>");
            string dst = JMSDestinationAsString;
            if (dst != null)
            {
                if (dst != jmsDstn)
                {
                    StringBuilder e = new StringBuilder();
                    AppendElement(e, "Dst", dst);
                    jmsDstnBuffer = e.ToString();
                    jmsDstn = dst;
                }
                sb.Append(jmsDstnBuffer);
            }
            string rto = JMSReplyToAsString;
            if (rto != null)
            {
                if (rto != jmsReplyTo)
                {
                    StringBuilder e = new StringBuilder();
                    AppendElement(e, "Rto", rto);
                    jmsReplyToBuffer = e.ToString();
                    jmsReplyTo = rto;
                }
                sb.Append(jmsReplyToBuffer);
            }
            if (JMSTimestamp != 0) AppendElement(sb, "Tms", JMSTimestamp.ToString(CultureInfo.InvariantCulture));
            if (JMSExpiration != 0) AppendElement(sb, "Exp", JMSExpiration.ToString(CultureInfo.InvariantCulture));
            // An ID: correlation id travels as bytes in the MQMD; any other text goes here.
            if (JMSCorrelationID != null && !CorrelIdIsNative) AppendElement(sb, "Cid", JMSCorrelationID);
            AppendElement(sb, "Pri", JMSPriority.ToString(CultureInfo.InvariantCulture));
            DeliveryMode mode = JMSDeliveryMode;
            if (!persistenceFromMD && mode != DeliveryMode.DELIVERY_MODE_NONE)
            {
                AppendElement(sb, "Dlv", ((int)mode).ToString(CultureInfo.InvariantCulture));
            }
            return sb.Append("</jms>").ToString();
        }

        /// <summary>The application's properties: every property whose name does not start with JMS.</summary>
        internal string GetUsrFolder()
        {
            StringBuilder sb = new StringBuilder("<usr>");
            foreach (DictionaryEntry p in properties_)
            {
                string name = (string)p.Key;
                if (!name.StartsWith("JMS"))
                {
                    WmqMarshalUtils.WriteTriplet(sb, name, p.Value);
                }
            }
            return sb.Append("</usr>").ToString();
        }

        /// <summary>The JMS_IBM_ properties that no MQMD field carries; null when the message has none.</summary>
        internal string GetMQExtFolder()
        {
            StringBuilder sb = null;
            foreach (string name in MQEXT_PROPERTIES)
            {
                if (properties_.ContainsKey(name))
                {
                    if (sb == null) sb = new StringBuilder("<mqext>");
                    WmqMarshalUtils.WriteTriplet(sb, name, properties_[name]);
                }
            }
            return sb == null ? null : sb.Append("</mqext>").ToString();
        }

        private static readonly string[] MQEXT_PROPERTIES = { "JMS_IBM_ConnectionID", "JMS_IBM_ArmCorrelator", "JMS_IBM_RMCorrelator" };

        /// <summary>A V6 publication's command and topic; an empty folder when no topic is set.</summary>
        internal string GetPscFolder()
        {
            StringBuilder sb = new StringBuilder("<psc>");
            if (PubSubTopic != null)
            {
                AppendElement(sb, "Command", "Publish");
                AppendElement(sb, "Topic", PubSubTopic);
            }
            return sb.Append("</psc>").ToString();
        }

        internal byte[] CreateFolderMcdAsBytes(bool includeFormat)
        {
            return Encoding.UTF8.GetBytes(GetMcdFolder(includeFormat));
        }

        internal byte[] CreateFolderJmsAsBytes(bool persistenceFromMD, ref string jmsDstn, ref string jmsDstnBuffer, ref string jmsReplyTo, ref string jmsReplyToBuffer)
        {
            return Encoding.UTF8.GetBytes(GetJmsFolder(persistenceFromMD, ref jmsDstn, ref jmsDstnBuffer, ref jmsReplyTo, ref jmsReplyToBuffer));
        }

        internal byte[] CreateFolderUsrAsBytes()
        {
            return Encoding.UTF8.GetBytes(GetUsrFolder());
        }

        internal byte[] CreateFolderMqextAsBytes()
        {
            return Encoding.UTF8.GetBytes(GetMQExtFolder());
        }

        internal byte[] CreateFolderPscAsBytes()
        {
            return Encoding.UTF8.GetBytes(GetPscFolder());
        }

        #endregion

        #region Folders parsed on receipt

        internal static WmqMessage ParseMcdFolder(string mcdFolder, string fallbackClass)
        {
            return ParseMcdFolder(mcdFolder, fallbackClass, null);
        }

        /// <summary>
        /// The message of the class the folder names (classType, when given, decides instead).
        /// A domain that is no JMS class makes a message of the fallback class (text or bytes),
        /// with JMSType the mcd:// URI of the domain, set, type and format.
        /// </summary>
        internal static WmqMessage ParseMcdFolder(string mcdFolder, string fallbackClass, string classType)
        {
            string msd = null, set = null, type = null, fmt = null;
            foreach (DictionaryEntry e in ReadFolder(mcdFolder, "mcd"))
            {
                string value = e.Value as string;
                switch ((string)e.Key)
                {
                    case "Msd": msd = value; break;
                    case "Set": set = value; break;
                    case "Type": type = value; break;
                    case "Fmt": fmt = value; break;
                }
            }
            WmqMessage msg = NewMessage(classType ?? msd);
            if (msg == null)
            {
                msg = NewMessage(fallbackClass == WmqMessage.CLASS_TEXT || fallbackClass == "XMS_MESSAGE_TYPE_TEXT" ? WmqMessage.CLASS_TEXT : WmqMessage.CLASS_BYTES);
                if (msd != null && msd.Length > 0)
                {
                    StringBuilder uri = new StringBuilder(MCD_URI_PREFIX).Append(msd);
                    if (set != null) uri.Append('/').Append(set);
                    if (set != null && type != null) uri.Append('/').Append(type);
                    if (fmt != null) uri.Append("?format=").Append(fmt);
                    msg.JMSType = uri.ToString();
                    return msg;
                }
            }
            if (type != null) msg.JMSType = type;
            return msg;
        }

        private static WmqMessage NewMessage(string messageClass)
        {
            if (messageClass == WmqMessage.CLASS_TEXT) return new WmqTextMessage();
            if (messageClass == WmqMessage.CLASS_BYTES) return new WmqBytesMessage();
            if (messageClass == WmqMessage.CLASS_MAP) return new WmqMapMessage();
            if (messageClass == WmqMessage.CLASS_STREAM) return new WmqStreamMessage();
            if (messageClass == WmqMessage.CLASS_OBJECT) return new WmqObjectMessage();
            if (messageClass == WmqMessage.CLASS_NONE) return new WmqNullMessage { isNullMessage = true };
            return null;
        }

        internal static WmqMessage ParseFolderMcdFromBytes(byte[] data, int offset, int length, string fallbackClass)
        {
            return ParseMcdFolder(Encoding.UTF8.GetString(data, offset, length), fallbackClass);
        }

        internal void ParseJmsFolder(string jmsFolder, bool persistenceFromMD)
        {
            foreach (DictionaryEntry e in ReadFolder(jmsFolder, "jms"))
            {
                string value = e.Value as string;
                if (value == null) continue;
                switch ((string)e.Key)
                {
                    case "Dst": JMSDestinationAsString = value; break;
                    case "Rto": JMSReplyToAsString = value; break;
                    case "Tms": JMSTimestamp = long.Parse(value, CultureInfo.InvariantCulture); break;
                    case "Exp": JMSExpiration = long.Parse(value, CultureInfo.InvariantCulture); break;
                    case "Cid": JMSCorrelationID = value; break;
                    case "Pri": JMSPriority = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "Dlv":
                        if (!persistenceFromMD) JMSDeliveryMode = (DeliveryMode)int.Parse(value, CultureInfo.InvariantCulture);
                        break;
                }
            }
        }

        internal void ParseUsrFolder(string usrFolder)
        {
            foreach (DictionaryEntry e in ReadFolder(usrFolder, "usr"))
            {
                properties_[e.Key] = e.Value;
            }
        }

        internal void ParseMQExtFolder(string mqextFolder)
        {
            foreach (DictionaryEntry e in ReadFolder(mqextFolder, "mqext"))
            {
                properties_[e.Key] = e.Value;
            }
        }

        /// <summary>A publication's topic: its destination when the jms folder named none.</summary>
        internal void ParseMQPsFolder(string mqpsFolder)
        {
            foreach (DictionaryEntry e in ReadFolder(mqpsFolder, "mqps"))
            {
                if ((string)e.Key == "Top" && JMSDestinationAsString == null)
                {
                    JMSDestinationAsString = "topic://" + e.Value;
                }
            }
        }

        internal void ParseFolderJmsFromBytes(byte[] data, int offset, int length, bool persistenceFromMD)
        {
            ParseJmsFolder(Encoding.UTF8.GetString(data, offset, length), persistenceFromMD);
        }

        internal void ParseFolderUsrFromBytes(byte[] data, int offset, int length)
        {
            ParseUsrFolder(Encoding.UTF8.GetString(data, offset, length));
        }

        internal void ParseFolderMqextFromBytes(byte[] data, int offset, int length)
        {
            ParseMQExtFolder(Encoding.UTF8.GetString(data, offset, length));
        }

        #endregion
    }
}
