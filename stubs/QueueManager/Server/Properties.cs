// Stand-in for a queue manager (outside code that can't be had here): the values a selection string reads.
// XMS sends message properties in an MQRFH2 header at the front of the body (Format "MQHRF2  ", folders <mcd>,
// <jms>, <usr>); the JMS header fields come from the descriptor and those folders.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using QueueManager.Client;

namespace QueueManager
{
    /// <summary>
    /// For returns a lookup that parses the body's MQRFH2 folders on first use. It answers the six
    /// JMS header names from the descriptor or from the jms and mcd folders, and looks up any other
    /// name in the usr folder. ReadFolders walks chained headers, following each one's Format
    /// field. WithTopic inserts an mqps folder holding the topic string into the first header, only
    /// when that header is UTF-8, and updates the header's length field.
    /// </summary>
    static class Properties
    {
        const string RFH2_FORMAT = "MQHRF2  ";

        /// <summary>A lookup of property name to value (long, double, string, bool or null) for one message.</summary>
        public static Func<string, object> For(WireMessage md)
        {
            Dictionary<string, Dictionary<string, object>> folders = null;
            return name =>
            {
                if (folders == null) folders = ReadFolders(md);
                switch (name)
                {
                    case "JMSMessageID": return "ID:" + Hex(md.MsgId);
                    case "JMSCorrelationID":
                        object cid = Find(folders, "jms", "Cid");
                        if (cid != null) return cid.ToString();
                        return IsNone(md.CorrelId) ? null : "ID:" + Hex(md.CorrelId);
                    case "JMSPriority": return (long)md.Priority;
                    case "JMSDeliveryMode": return md.Persistence == 1 ? "PERSISTENT" : "NON_PERSISTENT";
                    case "JMSType": object t = Find(folders, "mcd", "Type"); return t == null ? null : t.ToString();
                    case "JMSTimestamp":
                        object tms = Find(folders, "jms", "Tms");
                        if (tms is long) return tms;
                        if (tms is string) { long l; if (long.TryParse((string)tms, out l)) return l; }
                        return PutMillis(md);
                }
                return Find(folders, "usr", name);
            };
        }

        static object Find(Dictionary<string, Dictionary<string, object>> folders, string folder, string name)
        {
            Dictionary<string, object> f;
            object v;
            if (folders.TryGetValue(folder, out f) && f.TryGetValue(name, out v)) return v;
            return null;
        }

        static bool IsNone(byte[] b)
        {
            if (b == null) return true;
            foreach (byte x in b) if (x != 0) return false;
            return true;
        }

        // Lowercase hex, as the callers write ids in their selectors (001 HexString, 017 RequestIdGenerator.Bin2Hex).
        static string Hex(byte[] b)
        {
            var sb = new StringBuilder();
            if (b != null) foreach (byte x in b) sb.Append(x.ToString("x2"));
            return sb.ToString();
        }

        static object PutMillis(WireMessage md)
        {
            DateTime dt;
            if (md.PutDate == null || md.PutTime == null ||
                !DateTime.TryParseExact(md.PutDate + md.PutTime.PadRight(8, '0').Substring(0, 8), "yyyyMMddHHmmssff",
                                        CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out dt))
                return null;
            return (long)(dt - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        static int ReadInt(byte[] b, int off, bool little)
        {
            if (little) return BitConverter.ToInt32(b, off);
            return (b[off] << 24) | (b[off + 1] << 16) | (b[off + 2] << 8) | b[off + 3];
        }

        /// <summary>Reads the folders of the MQRFH2 header(s) at the front of the body; empty when there are none.</summary>
        static Dictionary<string, Dictionary<string, object>> ReadFolders(WireMessage md)
        {
            var folders = new Dictionary<string, Dictionary<string, object>>();
            byte[] b = md.Body;
            string format = md.Format;
            int off = 0;
            while (format == RFH2_FORMAT && b != null && b.Length - off >= 36 && Encoding.ASCII.GetString(b, off, 4) == "RFH ")
            {
                bool little = ReadInt(b, off + 4, true) == 2;
                int strucLength = ReadInt(b, off + 8, little);
                if (strucLength < 36 || off + strucLength > b.Length) break;
                int ccsid = ReadInt(b, off + 32, little);
                // Only CCSID 1200 is read as UTF-16, and always as little-endian whatever the
                // header's encoding says; every other CCSID is read as UTF-8, though MQ also
                // accepts 13488 and 17584 as UTF-16 name/value CCSIDs.
                Encoding enc = ccsid == 1200 ? Encoding.Unicode : Encoding.UTF8;
                int p = off + 36;
                while (p + 4 <= off + strucLength)
                {
                    int len = ReadInt(b, p, little);
                    p += 4;
                    if (len < 0 || p + len > off + strucLength) break;
                    ParseFolder(enc.GetString(b, p, len).Trim(' ', '\0'), folders);
                    p += len;
                }
                format = Encoding.ASCII.GetString(b, off + 20, 8);
                off += strucLength;
            }
            return folders;
        }

        /// <summary>
        /// A publication as a subscriber gets it: with the topic string in an <mqps> folder added to the MQRFH2 the
        /// publisher sent (messages without a UTF-8 MQRFH2 go as they are).
        /// </summary>
        public static WireMessage WithTopic(WireMessage md, string topic)
        {
            byte[] b = md.Body;
            if (md.Format != RFH2_FORMAT || b == null || b.Length < 36 || Encoding.ASCII.GetString(b, 0, 4) != "RFH ") return md;
            bool little = ReadInt(b, 4, true) == 2;
            int strucLength = ReadInt(b, 8, little);
            if (strucLength < 36 || strucLength > b.Length || ReadInt(b, 32, little) != 1208) return md;
            byte[] xml = Encoding.UTF8.GetBytes("<mqps><Top>" + System.Security.SecurityElement.Escape(topic) + "</Top></mqps>");
            var folder = new byte[(xml.Length + 3) / 4 * 4];
            for (int i = 0; i < folder.Length; i++) folder[i] = i < xml.Length ? xml[i] : (byte)' ';
            var body = new byte[b.Length + 4 + folder.Length];
            Array.Copy(b, body, strucLength);
            WriteInt(body, strucLength, folder.Length, little);
            folder.CopyTo(body, strucLength + 4);
            Array.Copy(b, strucLength, body, strucLength + 4 + folder.Length, b.Length - strucLength);
            WriteInt(body, 8, strucLength + 4 + folder.Length, little);
            md.Body = body;
            return md;
        }

        static void WriteInt(byte[] b, int off, int value, bool little)
        {
            byte[] x = BitConverter.GetBytes(value);
            if (!little) Array.Reverse(x);
            x.CopyTo(b, off);
        }

        static void ParseFolder(string xml, Dictionary<string, Dictionary<string, object>> folders)
        {
            try
            {
                var names = new XmlNamespaceManager(new NameTable());
                names.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                var context = new XmlParserContext(null, names, null, XmlSpace.None);
                using (var r = XmlReader.Create(new StringReader(xml), new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment }, context))
                {
                    r.MoveToContent();
                    if (r.NodeType != XmlNodeType.Element) return;
                    string folderName = r.LocalName;
                    Dictionary<string, object> f;
                    if (!folders.TryGetValue(folderName, out f)) folders[folderName] = f = new Dictionary<string, object>();
                    if (r.IsEmptyElement) return;
                    int depth = r.Depth;
                    r.Read();
                    while (!r.EOF && r.Depth > depth)
                    {
                        if (r.NodeType != XmlNodeType.Element) { r.Read(); continue; }
                        string name = r.LocalName;
                        string dt = r.GetAttribute("dt");
                        bool nil = r.GetAttribute("nil", "http://www.w3.org/2001/XMLSchema-instance") == "true";
                        string text = "";
                        if (r.IsEmptyElement) r.Read();
                        else text = r.ReadElementContentAsString();
                        f[name] = nil ? null : Typed(dt, text);
                    }
                }
            }
            catch (XmlException) { }
        }

        static object Typed(string dt, string text)
        {
            try
            {
                switch (dt)
                {
                    case "boolean": return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
                    case "i1": case "i2": case "i4": case "i8": case "int":
                        return long.Parse(text, CultureInfo.InvariantCulture);
                    case "r4": case "r8":
                        return double.Parse(text, CultureInfo.InvariantCulture);
                }
            }
            catch (FormatException) { }
            return text;
        }
    }
}
