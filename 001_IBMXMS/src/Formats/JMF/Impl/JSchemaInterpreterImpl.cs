using System;

using IBM.XMS.Util;


namespace IBM.XMS.Formats.JMF.Impl
{
    /// <summary>
    /// JSchemaInterpreterImpl decodes and creates messages for a JSchema,
    /// checks encoded data for unknown schema IDs and caches the message
    /// maps of each schema.
    /// </summary>
    internal sealed class JSchemaInterpreterImpl : JSchemaInterpreter
    {
        /// <summary>
        /// A single lock shared by every schema guards the message-map caches kept in the
        /// interpreter cache.
        /// </summary>
        private static readonly Object syncLock_ = new Object();

        public JMFMessage Decode(JSchema schema, byte[] contents, int offset, int length)
        {
            // Decoding uses the caller's buffer at the given offset and length.
            return new JSMessageImpl(schema, contents, offset, length, true);
        }

        public long[] CheckSchemata(byte[] contents, int offset)
        {
            int missingSchemaCount = 0;
            long[] missingSchemaIDs = null;
            try
            {
                int schemaCount = ArrayUtil.ReadShort(contents, offset);
                // The layout is a 2-byte count followed by count 8-byte IDs. The bounds are
                // checked before any ID is read, and a negative count is rejected.
                if (schemaCount < 0 || offset + 2 + schemaCount * 8 > contents.Length)
                {
                    throw new JMFMessageCorruptionException("Bad schemata length: " + schemaCount + " at offset " + offset);
                }
                else
                {
                    offset += 2;
                }
                // Sized for the worst case where every ID is unknown, then trimmed to the count
                // actually found.
                missingSchemaIDs = new long[schemaCount];
                for (int i = 0; i < schemaCount; i++)
                {
                    long schemaID = ArrayUtil.ReadLong(contents, offset);
                    offset += 8;
                    if (JSRegistry.Instance.Retrieve(schemaID) == null)
                    {
                        missingSchemaIDs[missingSchemaCount++] = schemaID;
                    }
                }
            }
            catch (IndexOutOfRangeException e)
            {
                // We know that a schema is there if we get here, so throw up
                FFDCFilter.ProcessException(e, "IBM.XMS.Formats.JMF.Impl.JSchemaInterpreterImpl.CheckSchemata", "XMS_JMF_10", contents, new Object[] {offset});
                throw new JMFMessageCorruptionException("Attempt to read beyond end of data buffer", e);
            }

            if (missingSchemaCount > 0)
            {
                long[] rc = new long[missingSchemaCount];

                Array.Copy(missingSchemaIDs, 0, rc, 0, missingSchemaCount);
                return rc;
            }
            else
            {
                // When no IDs are missing the result is an empty array, never null.
                return new long[0];
            }
        } //End of checkSchemata

        public JMFMessage NewMessage(JSchema schema)
        {
            return new JSMessageImpl(schema);
        }

        /// <summary>
        /// No conversion is done; the same message instance is returned.
        /// </summary>
        public JMFMessage ReEncode(JMFMessage currMessage)
        {
            return currMessage;
        }

        public static MessageMap GetMessageMap(JSchema sfs, BigInteger code, bool isTupleBox)
        {
            MessageMap map = null;
            lock (syncLock_)
            {
                // A tuple-box map differs from the plain map for the same choices, so each kind
                // has its own table.
                MessageMapTable[] MessageMaps = (MessageMapTable[])sfs.GetInterpreterCache(JMFRegistryFactory.JMFEncodingVersion);
                if (MessageMaps == null)
                {
                    BigInteger count = ((JSType)sfs.JMFType).MultiChoiceCount;
                    MessageMaps = new MessageMapTable[] { new MessageMapTable(count), new MessageMapTable(count) };
                    sfs.SetInterpreterCache(JMFRegistryFactory.JMFEncodingVersion, MessageMaps);
                }
                // Tuple-box codes arrive offset by one from the multi-choice code, and this undoes
                // that offset to form the cache key.
                if (isTupleBox == true)
                {
                    code = code.Subtract(BigInteger.One);
                }
                MessageMapTable maps = MessageMaps[isTupleBox ? 1 : 0];
                map = maps.GetMap(code);
                if (map == null)
                {
                    // Lookup and insert happen under one lock, so concurrent callers share a
                    // single map for each code and kind.
                    maps.Set(map = new MessageMap(sfs, code, isTupleBox));
                }
            }
            return map;
        }

        public static MessageMap GetMessageMap(JSchema sfs, int[] choices, bool isTupleBox)
        {
            BigInteger code = null;
            lock (syncLock_)
            {
                code = MessageMap.GetMultiChoice(choices, sfs);
                if (isTupleBox == true)
                {
                    // Tuple boxes add one to the code, and the overload above subtracts it again
                    // before lookup.
                    code = code.Add(BigInteger.One);
                }
            }
            // Lock is closed around this so that re-entrant choices are stored
            // when this message map is constructed
            return GetMessageMap(sfs, code, isTupleBox);
        }
    }
}
