/*
 * Models one MQ message as three parts: a descriptor, a growable byte buffer with a single cursor
 * shared by every read and write, and a name-to-value property table. Writes extend the buffer at
 * the cursor and reads consume from it. Integer byte order comes from Encoding and text from
 * CharacterSet, both taken at the moment of each call, so changing either partway through changes
 * how later bytes are read or written. On a put, Put serializes the properties into an MQRFH2
 * header placed before a copy of the body and hands both to a caller-supplied delegate. On a get,
 * MQQueue stores the received bytes with SetBody and may call PropertiesFromBody to strip that
 * header back into the table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security;
using System.Text;
using IBM.WMQ.Nmqi;

namespace IBM.WMQ
{
    /// <summary>
    /// A message of the classic objects: its descriptor fields, its body as a buffer read and written at a
    /// cursor (integers in the byte order of Encoding, strings in CharacterSet) and its properties.
    /// Properties travel in an MQRFH2 usr folder ahead of the body; a get that asks for properties in the
    /// handle takes them back out of it.
    /// </summary>
    internal struct WireOutcome { public int CompCode; public int Reason; }

    /// <summary>
    /// Body state is three values that must stay consistent. data is the backing array, whose
    /// capacity may exceed the body; length is how many of its bytes are body; cursor is the next
    /// read or write position, which Seek and Take keep within 0..length.
    /// </summary>
    public class MQMessage
    {
        internal MQMessageDescriptor md = new MQMessageDescriptor();
        private byte[] data = new byte[0];
        private int length;
        private int cursor;
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        /// <summary>
        /// Starting at CCSID 1208 makes WriteString and ReadString use UTF-8 until CharacterSet is
        /// changed.
        /// </summary>
        public MQMessage()
        {
            md.CodedCharacterSetId = 1208;
        }

        // ---- descriptor fields ------------------------------------------------------------------

        /// <summary>The message descriptor itself.</summary>
        public MQMessageDescriptor MQMD { get { return md; } set { md = value ?? new MQMessageDescriptor(); } }

        public int Version { get { return md.Version; } set { md.Version = value; } }
        public int Report { get { return md.Report; } set { md.Report = value; } }
        public int MessageType { get { return md.MsgType; } set { md.MsgType = value; } }
        public int Expiry { get { return md.Expiry; } set { md.Expiry = value; } }
        public int Feedback { get { return md.Feedback; } set { md.Feedback = value; } }
        public int Encoding { get { return md.Encoding; } set { md.Encoding = value; } }
        public int CharacterSet { get { return md.CodedCharacterSetId; } set { md.CodedCharacterSetId = value; } }
        /// <summary>
        /// Format is read untrimmed, so it keeps any trailing blanks of the 8-byte field, and a
        /// comparison must use the padded text. Setting it pads or cuts the name to
        /// MQ_FORMAT_LENGTH with spaces.
        /// </summary>
        public string Format { get { return Latin(md.Format, false); } set { md.Format = Field(value, MQC.MQ_FORMAT_LENGTH, ' '); } }
        public int Priority { get { return md.Priority; } set { md.Priority = value; } }
        public int Persistence { get { return md.Persistence; } set { md.Persistence = value; } }
        /// <summary>
        /// Id setters store a fresh array of the exact field length. A shorter value is
        /// zero-filled, a longer one is cut, and null gives all zeros.
        /// </summary>
        public byte[] MessageId { get { return md.MsgId; } set { md.MsgId = Id(value, MQC.MQ_MSG_ID_LENGTH); } }
        public byte[] CorrelationId { get { return md.CorrelId; } set { md.CorrelId = Id(value, MQC.MQ_CORREL_ID_LENGTH); } }
        public int BackoutCount { get { return md.BackoutCount; } set { md.BackoutCount = value; } }
        public string ReplyToQueueName { get { return Latin(md.ReplyToQueue, true); } set { md.ReplyToQueue = Field(value, MQC.MQ_Q_NAME_LENGTH, ' '); } }
        public string ReplyToQueueManagerName { get { return Latin(md.ReplyToQueueMgr, true); } set { md.ReplyToQueueMgr = Field(value, MQC.MQ_Q_MGR_NAME_LENGTH, ' '); } }
        public string UserId { get { return Latin(md.UserID, true); } set { md.UserID = Field(value, MQC.MQ_USER_ID_LENGTH, ' '); } }
        /// <summary>
        /// Unlike the other text fields, the accounting token is padded with NUL bytes rather than
        /// spaces.
        /// </summary>
        public string AccountingToken { get { return Latin(md.AccountingToken, true); } set { md.AccountingToken = Field(value, MQC.MQ_ACCOUNTING_TOKEN_LENGTH, '\0'); } }
        public string ApplicationIdData { get { return Latin(md.ApplIdentityData, true); } set { md.ApplIdentityData = Field(value, MQC.MQ_APPL_IDENTITY_DATA_LENGTH, ' '); } }
        public int PutApplicationType { get { return md.PutApplType; } set { md.PutApplType = value; } }
        public string PutApplicationName { get { return Latin(md.PutApplName, true); } set { md.PutApplName = Field(value, MQC.MQ_PUT_APPL_NAME_LENGTH, ' '); } }
        public string ApplicationOriginData { get { return Latin(md.ApplOriginData, true); } set { md.ApplOriginData = Field(value, MQC.MQ_APPL_ORIGIN_DATA_LENGTH, ' '); } }
        public byte[] GroupId { get { return md.GroupID; } set { md.GroupID = Id(value, MQC.MQ_GROUP_ID_LENGTH); } }
        public int MessageSequenceNumber { get { return md.MsgSequenceNumber; } set { md.MsgSequenceNumber = value; } }
        public int Offset { get { return md.Offset; } set { md.Offset = value; } }
        public int MessageFlags { get { return md.MsgFlags; } set { md.MsgFlags = value; } }
        public int OriginalLength { get { return md.OriginalLength; } set { md.OriginalLength = value; } }

        /// <summary>The put date and time (GMT) of the descriptor; setting it writes both fields.</summary>
        public DateTime PutDateTime
        {
            get
            {
                // Parses the 8-character date and the first 6 time characters as one UTC
                // timestamp, then adds the next two characters as hundredths: a PutTime of
                // 13450712 gives 13:45:07.120. A time shorter than six characters counts as
                // midnight, and an unparsable value gives DateTime.MinValue.
                string date = Latin(md.PutDate, true), time = Latin(md.PutTime, true);
                DateTime dt;
                if (DateTime.TryParseExact(date + (time.Length >= 6 ? time.Substring(0, 6) : "000000"), "yyyyMMddHHmmss",
                                           CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out dt))
                {
                    int hundredths;
                    if (time.Length >= 8 && int.TryParse(time.Substring(6, 2), out hundredths)) dt = dt.AddMilliseconds(hundredths * 10);
                    return dt;
                }
                return DateTime.MinValue;
            }
            set
            {
                // Local times are converted to UTC; Unspecified ones are taken as already UTC.
                // Milliseconds are cut to hundredths, so 987 ms is stored as 98.
                DateTime u = value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : value;
                md.PutDate = Field(u.ToString("yyyyMMdd", CultureInfo.InvariantCulture), MQC.MQ_PUT_DATE_LENGTH, ' ');
                md.PutTime = Field(u.ToString("HHmmss", CultureInfo.InvariantCulture) + (u.Millisecond / 10).ToString("D2"), MQC.MQ_PUT_TIME_LENGTH, ' ');
            }
        }

        /// <summary>
        /// Maps each byte to the char with the same number, so bytes round-trip with Field for
        /// values up to 255. trim drops trailing blanks and NULs. A null array reads as an empty
        /// string when trimming but as null otherwise.
        /// </summary>
        private static string Latin(byte[] b, bool trim)
        {
            if (b == null) return trim ? "" : null;
            StringBuilder s = new StringBuilder(b.Length);
            foreach (byte x in b) s.Append((char)x);
            return trim ? s.ToString().TrimEnd(' ', '\0') : s.ToString();
        }

        /// <summary>
        /// Builds a fixed-length field. Characters beyond len are dropped, missing ones become pad,
        /// and each character keeps only its low eight bits: Field("ABC", 5, ' ') gives "ABC  ".
        /// </summary>
        private static byte[] Field(string s, int len, char pad)
        {
            byte[] b = new byte[len];
            for (int i = 0; i < len; i++) b[i] = (byte)(s != null && i < s.Length ? s[i] : pad);
            return b;
        }

        private static byte[] Id(byte[] v, int len)
        {
            byte[] b = new byte[len];
            if (v != null) Buffer.BlockCopy(v, 0, b, 0, Math.Min(v.Length, len));
            return b;
        }

        // ---- body -----------------------------------------------------------------------------

        public int MessageLength { get { return length; } }
        /// <summary>
        /// Bytes left to read from the cursor; MessageLength and TotalMessageLength both report the
        /// whole body length.
        /// </summary>
        public int DataLength { get { return length - cursor; } }
        public int DataOffset { get { return cursor; } set { Seek(value); } }
        public int TotalMessageLength { get { return length; } }

        public void Seek(int offset)
        {
            // The end position (offset equal to length) is allowed, so a reader can sit after the
            // last byte. Anything outside 0..length throws EndOfStreamException and leaves the
            // cursor unchanged.
            if (offset < 0 || offset > length) throw new EndOfStreamException();
            cursor = offset;
        }

        public void SkipBytes(int count)
        {
            // A negative count moves the cursor back; the bounds of Seek apply.
            Seek(cursor + count);
        }

        /// <summary>Empties the body (the descriptor is kept).</summary>
        public void ClearMessage()
        {
            // The property table is also left as it is, so properties set earlier still travel on
            // the next put.
            data = new byte[0];
            length = 0;
            cursor = 0;
        }

        /// <summary>The body as it stands.</summary>
        internal byte[] GetBuffer()
        {
            // Returns a copy cut to length, not the backing array, so spare capacity is never
            // sent.
            byte[] b = new byte[length];
            Buffer.BlockCopy(data, 0, b, 0, length);
            return b;
        }

        /// <summary>Replaces the body with one received; the cursor goes to its start.</summary>
        internal void SetBody(byte[] body)
        {
            // The array is adopted as the backing store without copying. Later writes that fit
            // inside it change the caller's array; a write that runs past its end moves the body
            // to a new array.
            data = body;
            length = body.Length;
            cursor = 0;
        }

        private void Ensure(int count)
        {
            // Grows only when a write at the cursor would pass the capacity, to the larger of the
            // needed size and twice the capacity plus 16. From empty, a 4-byte write allocates 16
            // bytes; with those 16 full, the next 4-byte write allocates 48. Only the first length
            // bytes are copied over.
            if (cursor + count > data.Length)
            {
                byte[] n = new byte[Math.Max(cursor + count, data.Length * 2 + 16)];
                Buffer.BlockCopy(data, 0, n, 0, length);
                data = n;
            }
        }

        private void Put(byte[] b, int offset, int count)
        {
            // A write inside the body overwrites bytes in place; length grows only when the write
            // ends past it.
            Ensure(count);
            Buffer.BlockCopy(b, offset, data, cursor, count);
            cursor += count;
            if (cursor > length) length = cursor;
        }

        private byte[] Take(int count)
        {
            // Checks before copying, so a short read throws EndOfStreamException without moving
            // the cursor.
            if (count < 0 || cursor + count > length) throw new EndOfStreamException();
            byte[] b = new byte[count];
            Buffer.BlockCopy(data, cursor, b, 0, count);
            cursor += count;
            return b;
        }

        // Integers follow Encoding: reversed (little-endian) or normal (big-endian).
        private bool Reversed { get { return (md.Encoding & MQC.MQENC_INTEGER_MASK) != MQC.MQENC_INTEGER_NORMAL; } }

        private void PutNumber(long v, int size)
        {
            byte[] b = new byte[size];
            // Byte i of the value (bits 8i to 8i+7) goes to position i when Reversed, else to
            // position size-1-i. WriteInt(0x01020304) gives 04 03 02 01 with a reversed encoding
            // and 01 02 03 04 with a normal one. Any integer encoding other than normal counts as
            // reversed, and only the low size bytes are kept.
            for (int i = 0; i < size; i++) b[Reversed ? i : size - 1 - i] = (byte)(v >> (8 * i));
            Put(b, 0, size);
        }

        private long TakeNumber(int size)
        {
            byte[] b = Take(size);
            long v = 0;
            // Assembles the bytes unsigned into a long; the narrowing casts in ReadInt and
            // ReadShort restore the sign. Bytes FF FE read in normal order by ReadShort give
            // 0xFFFE, which the cast turns into -2.
            for (int i = 0; i < size; i++) v |= (long)b[Reversed ? i : size - 1 - i] << (8 * i);
            return v;
        }

        /// <summary>The text encoding of CharacterSet (the queue manager's, 1208, when none is named).</summary>
        private System.Text.Encoding TextEncoding
        {
            get
            {
                // A new Encoding object is made on each read, from the CCSID as it stands at that
                // moment. CCSID 0 reads as UTF-8, 1200 as UTF-16 with byte order following the
                // integer encoding, and 819 as Latin-1 (code page 28591). An unknown CCSID falls
                // back to UTF-8 only in the default branch; an error from GetEncoding for 437 or
                // 850 propagates.
                switch (md.CodedCharacterSetId)
                {
                    case 0:
                    case 1208: return new UTF8Encoding(false);
                    case 1200: return Reversed ? (System.Text.Encoding)new UnicodeEncoding(false, false) : new UnicodeEncoding(true, false);
                    case 819: return System.Text.Encoding.GetEncoding(28591);
                    case 437:
                    case 850: return System.Text.Encoding.GetEncoding(md.CodedCharacterSetId);
                    default:
                        try { return System.Text.Encoding.GetEncoding(md.CodedCharacterSetId); }
                        catch (Exception) { return new UTF8Encoding(false); }
                }
            }
        }

        public void Write(byte[] b) { Put(b, 0, b.Length); }
        public void Write(byte[] b, int offset, int count) { Put(b, offset, count); }
        /// <summary>
        /// WriteInt and WriteInt4 perform the same 4-byte write. WriteShort keeps the low two bytes
        /// of the sign-extended value.
        /// </summary>
        public void WriteInt(int v) { PutNumber(v, 4); }
        public void WriteInt4(int v) { PutNumber(v, 4); }
        public void WriteShort(short v) { PutNumber(v, 2); }
        public void WriteLong(long v) { PutNumber(v, 8); }

        public void WriteString(string s)
        {
            // Writes the encoded bytes with no length prefix or terminator, and null writes
            // nothing. A reader must get the byte or character count from elsewhere.
            byte[] b = TextEncoding.GetBytes(s ?? "");
            Put(b, 0, b.Length);
        }

        /// <summary>Each character as one byte (its low eight bits).</summary>
        public void WriteBytes(string s)
        {
            // Characters above 255 lose their high bits; BodyForPut uses this to write the 'RFH '
            // marker.
            byte[] b = new byte[s.Length];
            for (int i = 0; i < s.Length; i++) b[i] = (byte)s[i];
            Put(b, 0, b.Length);
        }

        /// <summary>Each character as two bytes, in the byte order of Encoding.</summary>
        public void WriteChars(string s)
        {
            // Uses the integer byte order of Encoding, not CharacterSet, so the bytes are UTF-16
            // code units whatever the CCSID.
            foreach (char c in s) PutNumber(c, 2);
        }

        public int ReadInt() { return (int)TakeNumber(4); }
        public int ReadInt4() { return (int)TakeNumber(4); }
        public short ReadShort() { return (short)TakeNumber(2); }
        public long ReadLong() { return TakeNumber(8); }
        public byte ReadByte() { return Take(1)[0]; }
        public byte[] ReadBytes(int count) { return Take(count); }

        /// <summary>Fills the array from the cursor.</summary>
        public void ReadFully(ref byte[] b)
        {
            // Reads exactly b.Length bytes; if fewer remain it throws before touching b.
            ReadFully(ref b, 0, b.Length);
        }

        public void ReadFully(ref byte[] b, int offset, int count)
        {
            // b must have room for offset+count bytes; the cursor has already advanced when that
            // copy runs.
            byte[] t = Take(count);
            Buffer.BlockCopy(t, 0, b, offset, count);
        }

        /// <summary>The next length characters of text.</summary>
        public string ReadString(int count)
        {
            System.Text.Encoding enc = TextEncoding;
            if (enc is UTF8Encoding)
            {
                // Characters, not bytes: decode from the cursor until count characters are had.
                // A count in bytes (as MessageLength is) reaches past the last character: the text to the end.
                string all = enc.GetString(data, cursor, length - cursor);
                // Worked case: with "héllo" (6 UTF-8 bytes) remaining, ReadString(2) returns "hé"
                // and advances the cursor by 3, the UTF-8 size of those two characters.
                string s = all.Substring(0, Math.Min(count, all.Length));
                cursor += enc.GetByteCount(s);
                return s;
            }
            // Other encodings take bytes-per-character times count, measured on the single
            // character 'a': 1 for single-byte code pages, 2 for UTF-16. Under CCSID 1200,
            // ReadString(3) consumes 6 bytes, and throws EndOfStreamException if fewer remain.
            int size = enc.GetByteCount(new string('a', 1)) * count;
            return enc.GetString(Take(size));
        }

        /// <summary>Everything from the cursor to the end as text.</summary>
        public string ReadString()
        {
            // Consumes all remaining bytes; at the end of the body it returns an empty string.
            return TextEncoding.GetString(Take(length - cursor));
        }

        // ---- properties -------------------------------------------------------------------------

        public void SetObjectProperty(string name, object value) { properties[name] = value; }
        /// <summary>
        /// Each setter stores or replaces the value under name; names compare case-sensitively.
        /// Values stay in memory as typed .NET objects until BodyForPut serializes them.
        /// </summary>
        public void SetStringProperty(string name, string value) { properties[name] = value; }
        public void SetIntProperty(string name, int value) { properties[name] = value; }
        public void SetShortProperty(string name, short value) { properties[name] = value; }
        public void SetLongProperty(string name, long value) { properties[name] = value; }
        public void SetByteProperty(string name, sbyte value) { properties[name] = value; }
        public void SetBooleanProperty(string name, bool value) { properties[name] = value; }
        public void SetFloatProperty(string name, float value) { properties[name] = value; }
        public void SetDoubleProperty(string name, double value) { properties[name] = value; }
        public void SetBytesProperty(string name, sbyte[] value) { properties[name] = value; }

        private object Property(string name)
        {
            object v;
            // A name that was never set throws MQException with MQRC_PROPERTY_NOT_AVAILABLE; a
            // name set to null returns null.
            if (!properties.TryGetValue(name, out v)) throw new MQException(MQC.MQCC_FAILED, MQC.MQRC_PROPERTY_NOT_AVAILABLE);
            return v;
        }

        public object GetObjectProperty(string name) { return Property(name); }
        /// <summary>
        /// null stays null; other values are formatted with the invariant culture, so a double 1.5
        /// reads as "1.5".
        /// </summary>
        public string GetStringProperty(string name) { object v = Property(name); return v == null ? null : Convert.ToString(v, CultureInfo.InvariantCulture); }
        /// <summary>
        /// Typed getters convert whatever is stored using Convert with the invariant culture, so a
        /// property stored as the string "42" reads back as 42. A null value becomes the type's
        /// zero, and an unconvertible one throws Convert's exception.
        /// </summary>
        public int GetIntProperty(string name) { return Convert.ToInt32(Property(name), CultureInfo.InvariantCulture); }
        public short GetShortProperty(string name) { return Convert.ToInt16(Property(name), CultureInfo.InvariantCulture); }
        public long GetLongProperty(string name) { return Convert.ToInt64(Property(name), CultureInfo.InvariantCulture); }
        public bool GetBooleanProperty(string name) { return Convert.ToBoolean(Property(name), CultureInfo.InvariantCulture); }
        public double GetDoubleProperty(string name) { return Convert.ToDouble(Property(name), CultureInfo.InvariantCulture); }
        public float GetFloatProperty(string name) { return Convert.ToSingle(Property(name), CultureInfo.InvariantCulture); }

        /// <summary>The names of the properties matching a name or a prefix ending in '%'.</summary>
        public IEnumerator GetPropertyNames(string filter)
        {
            List<string> names = new List<string>();
            foreach (string n in properties.Keys)
            {
                // Null or "%" returns every name. Otherwise a name matches when it equals the
                // filter or, for a filter ending in '%', when it starts with the text before that
                // '%': "app.%" matches "app.id" but not "apps". A '%' anywhere else is literal.
                if (filter == null || filter == "%" || n == filter || (filter.EndsWith("%") && n.StartsWith(filter.Substring(0, filter.Length - 1))))
                    names.Add(n);
            }
            return names.GetEnumerator();
        }

        /// <summary>
        /// Removing a name that is not present does nothing.
        /// </summary>
        public void DeleteProperty(string name) { properties.Remove(name); }

        // ---- properties <-> MQRFH2 usr folder ---------------------------------------------------

        private const int Rfh2FixedLength = 36;

        /// <summary>Puts the message through an MQI put; the descriptor comes back filled as the put left it.</summary>
        internal void Put(Func<MQMessageDescriptor, byte[], WireOutcome> put, out int compCode, out int reason)
        {
            // The put works on a clone, so BodyForPut can switch the clone's format, encoding and
            // CCSID to describe the MQRFH2 without touching the message's own descriptor. A failed
            // put leaves md unchanged.
            MQMessageDescriptor target = (MQMessageDescriptor)md.Clone();
            byte[] body = BodyForPut(target);
            WireOutcome r = put(target, body);
            compCode = r.CompCode;
            reason = r.Reason;
            // On success or warning, the descriptor becomes the one the put returned, with the
            // message id and other fields the put filled in. Format, encoding and CCSID are set
            // back to the message's own values, because the body held here still has no header in
            // front of it.
            if (compCode != MQC.MQCC_FAILED)
            {
                byte[] format = md.Format;
                int encoding = md.Encoding, ccsid = md.CodedCharacterSetId;
                md = target;
                md.Format = format;
                md.Encoding = encoding;
                md.CodedCharacterSetId = ccsid;
            }
        }

        /// <summary>The body to send: with an MQRFH2 carrying the properties ahead of it when there are any.</summary>
        private byte[] BodyForPut(MQMessageDescriptor target)
        {
            byte[] body = GetBuffer();
            // With no properties, the body goes as it is and target keeps the message's own
            // format.
            if (properties.Count == 0) return body;
            StringBuilder xml = new StringBuilder("<usr>");
            foreach (KeyValuePair<string, object> p in properties)
            {
                string dt, text;
                object v = p.Value;
                // Each value becomes an element named after the property, with a dt attribute for
                // its type. Byte arrays are written as uppercase hex with no separators (bytes 0A
                // FF give "0AFF"), booleans as 1 or 0, integers as i1 to i8, and floats with the
                // round-trip "R" format. Null becomes xsi:nil, and any other type is written as
                // untyped text. Names are written unchanged, so they must be valid XML names for
                // ParseUsr to read them back.
                if (v is sbyte[]) { byte[] raw = (byte[])(Array)v; dt = "bin.hex"; text = BitConverter.ToString(raw).Replace("-", ""); }
                else if (v is bool) { dt = "boolean"; text = (bool)v ? "1" : "0"; }
                else if (v is sbyte) { dt = "i1"; text = Convert.ToString(v, CultureInfo.InvariantCulture); }
                else if (v is short) { dt = "i2"; text = Convert.ToString(v, CultureInfo.InvariantCulture); }
                else if (v is int) { dt = "i4"; text = Convert.ToString(v, CultureInfo.InvariantCulture); }
                else if (v is long) { dt = "i8"; text = Convert.ToString(v, CultureInfo.InvariantCulture); }
                else if (v is float) { dt = "r4"; text = ((float)v).ToString("R", CultureInfo.InvariantCulture); }
                else if (v is double) { dt = "r8"; text = ((double)v).ToString("R", CultureInfo.InvariantCulture); }
                else if (v == null) { dt = null; text = null; }
                else { dt = null; text = Convert.ToString(v, CultureInfo.InvariantCulture); }
                xml.Append('<').Append(p.Key);
                if (dt != null) xml.Append(" dt='").Append(dt).Append('\'');
                if (text == null) xml.Append(" xsi:nil='true'/>");
                else xml.Append('>').Append(SecurityElement.Escape(text)).Append("</").Append(p.Key).Append('>');
            }
            xml.Append("</usr>");
            byte[] folder = System.Text.Encoding.UTF8.GetBytes(xml.ToString());
            // The folder is padded with spaces to a multiple of 4 bytes: 45 bytes become 48, and
            // the structure length written below is then 36 + 4 + 48 = 88.
            int folderLength = (folder.Length + 3) / 4 * 4;
            // A scratch MQMessage is the writer, so the header's integers follow the message's
            // Encoding. After the marker come version, structure length, encoding, CCSID, format,
            // flags and the name/value CCSID, which fill the 36 fixed bytes; then the folder
            // length and the folder itself.
            MQMessage header = new MQMessage();
            header.Encoding = md.Encoding;
            header.WriteBytes("RFH ");
            header.WriteInt(MQC.MQRFH_VERSION_2);
            header.WriteInt(Rfh2FixedLength + 4 + folderLength);
            // Encoding, CCSID and format copied from md describe the body that follows the header;
            // PropertiesFromBody restores them from here.
            header.WriteInt(md.Encoding);
            header.WriteInt(md.CodedCharacterSetId);
            header.Write(md.Format ?? Field(MQC.MQFMT_NONE, 8, ' '));
            header.WriteInt(0);
            // 1208 is the CCSID of the folder text, which is encoded as UTF-8 above.
            header.WriteInt(1208);
            header.WriteInt(folderLength);
            header.Write(folder);
            for (int i = folder.Length; i < folderLength; i++) header.Write(new byte[] { (byte)' ' });
            header.Write(body);
            // The descriptor sent now describes the header: MQRFH2 format, CCSID 1208 and the
            // message's integer encoding.
            target.Format = Field(MQC.MQFMT_RF_HEADER_2, 8, ' ');
            target.Encoding = md.Encoding;
            target.CodedCharacterSetId = 1208;
            return header.GetBuffer();
        }

        /// <summary>Takes the properties out of a received MQRFH2 usr folder; the body is what follows the header.</summary>
        internal void PropertiesFromBody()
        {
            // The table is cleared first, so after every early return below the message has no
            // properties, not even ones it held before the get.
            properties.Clear();
            // Requires Format to equal the padded format name exactly and the body to hold at
            // least the 36 fixed bytes; otherwise the body is left as received.
            if (Format != MQC.MQFMT_RF_HEADER_2 || length < Rfh2FixedLength) return;
            Seek(0);
            // A wrong marker moves the cursor back to the start and keeps the body whole.
            if (Latin(ReadBytes(4), false) != "RFH ") { Seek(0); return; }
            // Header integers are read in the byte order of the descriptor's current Encoding,
            // which at this point describes the header. The version, flags and name/value CCSID
            // are read only to skip them.
            ReadInt();
            int strucLength = ReadInt();
            int encoding = ReadInt();
            int ccsid = ReadInt();
            byte[] format = ReadBytes(8);
            ReadInt();
            ReadInt();
            var folders = new System.Collections.Generic.List<string>();
            // Folders are read as length-prefixed UTF-8 strings until the cursor reaches the
            // structure length; Trim removes the space padding that BodyForPut adds.
            while (cursor < strucLength)
            {
                int folderLength = ReadInt();
                folders.Add(System.Text.Encoding.UTF8.GetString(ReadBytes(folderLength)).Trim());
            }
            // A header with folders that are not property folders (the broker's <psc>, <pscr>) stays in the data.
            if (folders.Exists(x => !(x.StartsWith("<usr>") || x.StartsWith("<mcd>") || x.StartsWith("<jms>") || x.StartsWith("<mq")))) { Seek(0); return; }
            // Only the usr folder becomes properties. The mcd, jms and mq folders are accepted,
            // but their content is dropped along with the header.
            foreach (string xml in folders)
                if (xml.StartsWith("<usr>")) ParseUsr(xml);
            // The body becomes the bytes after the header. The descriptor takes the encoding,
            // CCSID and format that the header recorded, so later reads see the body as it was
            // before the put.
            byte[] rest = ReadBytes(length - strucLength);
            SetBody(rest);
            md.Encoding = encoding;
            md.CodedCharacterSetId = ccsid;
            md.Format = format;
        }

        private void ParseUsr(string xml)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // The xsi prefix is not declared in the folder text, and XmlDocument rejects an
            // undeclared prefix, so the attribute is renamed to a plain nil before loading.
            doc.LoadXml(xml.Replace(" xsi:nil=", " nil="));
            foreach (System.Xml.XmlNode n in doc.DocumentElement.ChildNodes)
            {
                // Text, comment and whitespace nodes between elements are skipped.
                if (!(n is System.Xml.XmlElement)) continue;
                System.Xml.XmlElement e = (System.Xml.XmlElement)n;
                string t = e.InnerText;
                object v;
                // Values are rebuilt from the dt attribute. A missing or unknown dt gives the
                // element text as a string, and a malformed number throws from Parse out of the
                // get.
                if (e.GetAttribute("nil") == "true") v = null;
                else switch (e.GetAttribute("dt"))
                {
                    // Both "1" and "true" read as true; any other text reads as false.
                    case "boolean": v = t == "1" || t == "true"; break;
                    case "i1": v = sbyte.Parse(t, CultureInfo.InvariantCulture); break;
                    case "i2": v = short.Parse(t, CultureInfo.InvariantCulture); break;
                    case "i4": v = int.Parse(t, CultureInfo.InvariantCulture); break;
                    case "i8": v = long.Parse(t, CultureInfo.InvariantCulture); break;
                    case "r4": v = float.Parse(t, CultureInfo.InvariantCulture); break;
                    case "r8": v = double.Parse(t, CultureInfo.InvariantCulture); break;
                    case "bin.hex":
                        // Each pair of hex digits gives one byte, and an odd trailing digit is
                        // ignored: "0AF" gives the single byte 0A.
                        byte[] raw = new byte[t.Length / 2];
                        for (int i = 0; i < raw.Length; i++) raw[i] = Convert.ToByte(t.Substring(2 * i, 2), 16);
                        v = (sbyte[])(Array)raw;
                        break;
                    default: v = t; break;
                }
                // A repeated element name overwrites the earlier value.
                properties[e.Name] = v;
            }
        }
    }
}
