/*
 * Stores MessageMap instances keyed by their multichoice number. When the capacity fits in 32 bits
 * and is at most 8192, it uses an array indexed directly by that number; otherwise it uses a
 * Hashtable keyed by the BigInteger. Set stores a map under its own multichoice and replaces any
 * earlier map with the same number.
 */
namespace IBM.XMS.Formats.JMF.Impl
{
    using IBM.XMS.Util;
    using System;
    using System.Collections;

    sealed class MessageMapTable
    {
        const int LIMIT = 8192;
        MessageMap[] array;
        Hashtable hashTable;

        public MessageMapTable(BigInteger capacity)
        {
            int max = Int32.MaxValue;
            if (capacity.BitLength < 32)
            {
                max = capacity.ToInt();
            }
            if (max <= LIMIT)
            {
                // To save space, we allocate the total size and index by numeric value
                array = new MessageMap[max];
            }
            else
            {
                hashTable = new Hashtable();
            }
        }

        public MessageMap GetMap(BigInteger index)
        {
            // Both modes return null for a number in range that has never been set.
            if (array != null)
            {
                return array[index.ToInt()];
            }
            else
            {
                return (MessageMap)hashTable[index];
            }
        }

        public void Set(MessageMap value)
        {
            if (array != null)
            {
                array[value.multiChoice.ToInt()] = value;
            }
            else
            {
                hashTable[value.multiChoice] = value;
            }
        }
    }
}
