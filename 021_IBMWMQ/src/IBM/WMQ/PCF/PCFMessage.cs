/*
 * Builds, parses and serialises PCF administration messages as an MQCFH header followed by an
 * ordered list of typed parameters. The command constructor makes a single-message command that
 * AddParameter fills and Write serialises. The MQMessage constructor reads a header and every
 * parameter from the message's current position, keeping integer, string and string-list
 * parameters and skipping the rest. Parameters live in one list in insertion order, Write emits
 * them in that order, and the Get methods return the first entry with a matching id.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace IBM.WMQ.PCF
{
    /// <summary>
    /// A PCF command or response: an MQCFH header followed by integer (MQCFIN), string (MQCFST) and
    /// string-list (MQCFSL) parameters, read from and written to a message's body.
    /// </summary>
    public class PCFMessage
    {
        /// <summary>
        /// One parsed or added parameter: its id, and a value whose runtime type decides how Write
        /// encodes it.
        /// </summary>
        private sealed class Parameter
        {
            public int Id;
            public object Value;    // int, string or string[]
        }

        /// <summary>
        /// Kept in insertion order; duplicate ids are allowed, and lookups see only the first.
        /// </summary>
        private readonly List<Parameter> parameters = new List<Parameter>();

        public PCFMessage(int command)
        {
            // A new command starts with CompCode and Reason at 0, and Write sends those zeros.
            Type = MQC.MQCFT_COMMAND;
            Command = command;
            // Control is LAST and the sequence number 1, so the command is complete in this single
            // message.
            Control = MQC.MQCFC_LAST;
            MsgSeqNumber = 1;
        }

        /// <summary>Reads a PCF message from the message's body (at its cursor).</summary>
        public PCFMessage(MQMessage message)
        {
            Type = message.ReadInt();
            // Skips the header's structure length and version; Write later emits fixed values for
            // both instead of the ones read here.
            message.ReadInt();
            message.ReadInt();
            Command = message.ReadInt();
            MsgSeqNumber = message.ReadInt();
            Control = message.ReadInt();
            CompCode = message.ReadInt();
            Reason = message.ReadInt();
            // The loop reads exactly this many parameters, so a wrong count leaves the cursor out
            // of step with the data.
            int count = message.ReadInt();
            for (int i = 0; i < count; i++)
            {
                int type = message.ReadInt();
                // length is the whole parameter structure, including the 12 bytes of type, length
                // and id already read.
                int length = message.ReadInt();
                int id = message.ReadInt();
                object value;
                switch (type)
                {
                    case MQC.MQCFT_INTEGER:
                        value = message.ReadInt();
                        break;
                    case MQC.MQCFT_STRING:
                    {
                        // Skips the string's CCSID; Text always decodes the bytes as UTF-8.
                        message.ReadInt();
                        int sl = message.ReadInt();
                        value = Text(message.ReadBytes(sl));
                        // Skips the padding after the string. With fixed part F, a 5-byte string
                        // stored in 8 bytes has length F+8, so 3 bytes are skipped.
                        message.SkipBytes(length - MQC.MQCFST_STRUC_LENGTH_FIXED - sl);
                        break;
                    }
                    case MQC.MQCFT_STRING_LIST:
                    {
                        // Skips the CCSID, then reads the entry count and the common width of
                        // every entry.
                        message.ReadInt();
                        int n = message.ReadInt();
                        int sl = message.ReadInt();
                        string[] list = new string[n];
                        for (int k = 0; k < n; k++) list[k] = Text(message.ReadBytes(sl));
                        // With n=2 entries of width 3 (6 bytes padded to 8), 2 bytes are skipped.
                        message.SkipBytes(length - MQC.MQCFSL_STRUC_LENGTH_FIXED - n * sl);
                        value = list;
                        break;
                    }
                    default:
                        // Skips the unread remainder of an unknown type; continue bypasses the Add
                        // below, so such parameters vanish from the parsed message.
                        message.SkipBytes(length - 12);
                        continue;
                }
                parameters.Add(new Parameter { Id = id, Value = value });
            }
        }

        public int Type { get; private set; }
        public int Command { get; private set; }
        public int MsgSeqNumber { get; private set; }
        public int Control { get; private set; }
        public int CompCode { get; private set; }
        public int Reason { get; private set; }

        private static string Text(byte[] b)
        {
            // Drops trailing blanks and NULs left by fixed-width or padded fields.
            return Encoding.UTF8.GetString(b).TrimEnd(' ', '\0');
        }

        public void AddParameter(int parameter, int value) { parameters.Add(new Parameter { Id = parameter, Value = value }); }
        /// <summary>
        /// Null becomes "" so Write's string branch handles it; a null Value would otherwise fall
        /// into the string-list branch.
        /// </summary>
        public void AddParameter(int parameter, string value) { parameters.Add(new Parameter { Id = parameter, Value = value ?? "" }); }
        public void AddParameter(int parameter, string[] values) { parameters.Add(new Parameter { Id = parameter, Value = values }); }

        public int GetParameterCount() { return parameters.Count; }

        private object Value(int parameter)
        {
            // Linear search in which the first match wins.
            foreach (Parameter p in parameters) if (p.Id == parameter) return p.Value;
            return null;
        }

        /// <summary>
        /// A missing parameter yields Convert.ToInt32(null), which is 0, so absent and zero cannot
        /// be told apart here.
        /// </summary>
        public int GetIntParameterValue(int parameter) { return Convert.ToInt32(Value(parameter)); }
        /// <summary>
        /// Null when the id is missing or holds a value that is not a string.
        /// </summary>
        public string GetStringParameterValue(int parameter) { return Value(parameter) as string; }

        /// <summary>The strings of a string-list parameter (null when the message has no such parameter).</summary>
        public string[] GetStringListParameterValue(int parameter) { return Value(parameter) as string[]; }

        /// <summary>Writes the header and parameters to the message's body; the message becomes an admin request.</summary>
        public void Write(MQMessage message)
        {
            // Overwrites the message's format and type, so the caller need not set them.
            message.Format = MQC.MQFMT_ADMIN;
            message.MessageType = MQC.MQMT_REQUEST;
            message.WriteInt(Type);
            // Writes the header length and version 1 constants rather than any values read by the
            // parsing constructor.
            message.WriteInt(MQC.MQCFH_STRUC_LENGTH);
            message.WriteInt(MQC.MQCFH_VERSION_1);
            message.WriteInt(Command);
            message.WriteInt(MsgSeqNumber);
            message.WriteInt(Control);
            message.WriteInt(CompCode);
            message.WriteInt(Reason);
            message.WriteInt(parameters.Count);
            foreach (Parameter p in parameters)
            {
                // The branch is chosen by the stored value's runtime type: int, then string, and
                // anything else is treated as string[].
                if (p.Value is int)
                {
                    message.WriteInt(MQC.MQCFT_INTEGER);
                    message.WriteInt(MQC.MQCFIN_STRUC_LENGTH);
                    message.WriteInt(p.Id);
                    message.WriteInt((int)p.Value);
                }
                else if (p.Value is string)
                {
                    byte[] s = Encoding.UTF8.GetBytes((string)p.Value);
                    // Rounds up to a multiple of 4: 5 bytes give (5+3)/4*4 = 8, followed by 3 zero
                    // bytes.
                    int padded = (s.Length + 3) / 4 * 4;
                    message.WriteInt(MQC.MQCFT_STRING);
                    // The declared length counts the padding, which lets the reader skip it with
                    // the formula used in the parsing constructor.
                    message.WriteInt(MQC.MQCFST_STRUC_LENGTH_FIXED + padded);
                    message.WriteInt(p.Id);
                    message.WriteInt(1208);
                    // Writes the unpadded byte count, so a reader takes only the real string
                    // bytes.
                    message.WriteInt(s.Length);
                    message.Write(s);
                    message.Write(new byte[padded - s.Length]);
                }
                else
                {
                    string[] list = (string[])p.Value;
                    int sl = 0;
                    // Every entry shares the width of the longest UTF-8 encoding; an empty list
                    // gives width 0 and writes no entry bytes.
                    foreach (string x in list) sl = Math.Max(sl, Encoding.UTF8.GetByteCount(x));
                    int total = list.Length * sl;
                    // For ["AB","CDE"]: width 3, total 6, padded 8.
                    int padded = (total + 3) / 4 * 4;
                    message.WriteInt(MQC.MQCFT_STRING_LIST);
                    message.WriteInt(MQC.MQCFSL_STRUC_LENGTH_FIXED + padded);
                    message.WriteInt(p.Id);
                    message.WriteInt(1208);
                    message.WriteInt(list.Length);
                    message.WriteInt(sl);
                    foreach (string x in list)
                    {
                        // Pads each entry with blanks to the common width and writes exactly that
                        // many bytes, so "AB" becomes "AB ".
                        byte[] b = Encoding.UTF8.GetBytes(x.PadRight(sl));
                        message.Write(b, 0, sl);
                    }
                    message.Write(new byte[padded - total]);
                }
            }
        }
    }
}
