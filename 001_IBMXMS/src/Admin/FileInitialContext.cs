/*
 * Reads a properties file named by the XMSC_IC_URL environment entry into a key/value table and
 * resolves admin-object names against it. The constructor strips any scheme prefix from the URL
 * and calls ProcessContext once, and that call fills the properties table. Lookup later only reads
 * that table. It passes the table to Reference.Lookup and dereferences the match as a file-context
 * instance. A missing URL, an unreadable file or a malformed line makes construction throw.
 */
using System;
using System.Collections;


using IBM.XMS;
using IBM.XMS.Util;
namespace IBM.XMS.Admin
{
    /// <summary>
    /// File based InitialContext implementation
    /// </summary>
    public class FileInitialContext : InitialContext
    {
        /// <summary>
        /// Holds the key/value pairs parsed from the file; it is filled during construction and
        /// only read afterwards by Lookup.
        /// </summary>
        private Hashtable properties = new Hashtable();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="env">environmental variables set by user</param>
        /// <exception cref="XMSException">General XMSException</exception>
        /// <exception cref="XMSSecurityException">Security failure</exception>
        public FileInitialContext(Hashtable env)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "FileInitialContext");

            try
            {
                // Stores the caller's environment table in the env field inherited from
                // InitialContext.
                this.env = env;

                string fileName = (string)env["XMSC_IC_URL"];
                if (fileName == null)
                {
                    throw ExceptionHelper.Create(typeof(ArgumentNullException),
                                                 "REQUIRED_PROP_VALUE_XMSAO0001",
                                                 new object[1] { "XMSC_IC_URL" },
                                                 tc.NLSHelper, this);
                }

                int offset = fileName.IndexOf("://");
                if (offset > 0)
                {
                    fileName = fileName.Substring(offset + 3);
                }

                ProcessContext(fileName);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "FileInitialContext");
            }

        }

        private void ProcessContext(string fileName)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ProcessContext", fileName);
            
            try
            {

                System.IO.FileStream fis = System.IO.File.OpenRead(fileName);
                if (fis == null)
                {
                    throw ExceptionHelper.Create(typeof(System.IO.FileNotFoundException),
                                                 "UNABLE_TO_OPEN_FILE_XMSAO0002",
                                                 new object[1] { fileName },
                                                 tc.NLSHelper, this);
                }

                // The whole file is read in one call into a buffer sized to its length, and then
                // decoded by the UTF helper.
                byte[] buf = new byte[fis.Length];
                int numRead = fis.Read(buf,0,buf.Length);
                // Splitting on both '\r' and '\n' means a CRLF ending produces an extra empty
                // entry. Those entries, and lines starting with '#', are skipped below, so i
                // counts split entries rather than file lines.
                String[] lines = IBM.XMS.Util.UTF.UTFToString(buf, 0, numRead).Split('\r', '\n');
                for (int i = 0; i < lines.Length; i++)
                {
                    if (lines[i].Length == 0 || lines[i].StartsWith("#")) continue;

                    int pos = lines[i].IndexOf('=');
                    // A line with no '=' (pos -1) or starting with '=' (pos 0) has no key. It is
                    // rejected with a FormatException naming the line text, its index and the
                    // file.
                    if (pos <= 0)
                    {
                        throw ExceptionHelper.Create(typeof(FormatException),
                                                 "BAD_FILE_FORMAT_XMSAO0003",
                                                 new object[] { lines[i], i, fileName },
                                                 tc.NLSHelper, this);
                    }

                    // Only the first '=' splits the line, and nothing is trimmed: "a = b=c" gives
                    // key "a " and value " b=c".
                    String key = lines[i].Substring(0, pos);
                    String value = lines[i].Substring(pos + 1);

                    // Hashtable.Add throws ArgumentException when the same key appears twice in
                    // the file.
                    properties.Add(key, value);
                }

                fis.Close();
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ProcessContext");
            }
        }

        /// <summary>
        /// Performs object lookup in file system
        /// </summary>
        /// <param name="name">JNDI-style object name starting with scheme and sub-context
        ///   name such as CF</param>
        /// <returns>the admin object if found or null if any error occurs</returns>
        /// <exception cref="XMSException">General XMSException</exception>
        /// <exception cref="XMSSecurityException">Security failure</exception>
        public override Object Lookup(string name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Lookup", name);

            Object ret = null;
            try
            {           
                // Resolution is left to Reference.Lookup over the parsed table. The instance type
                // is set to FileContext before Dereference is called. A null reference leaves ret
                // null, so the caller gets null.
                Reference r = Reference.Lookup(name, properties);
                if (r != null)
                {
                    r.InstanceType = Reference.AdminInstanceType.FileContext;
                    ret = r.Dereference();
                }

                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "Object " + (ret == null ? "not found" : "found"));
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Lookup");
            }

            return ret;
        }

        // Trace.
        private static readonly TraceComponent tc = Tr.Register(typeof(FileInitialContext), "XmsAdmin", "amqmxmsstd.NLS.XMSAOMessages");
    }
}
