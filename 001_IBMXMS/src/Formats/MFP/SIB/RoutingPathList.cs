/*
 * Holds an ordered list of destination addresses in one of two forms. One form is a list of
 * IJsDestinationAddress objects. The other is four parallel columns as held in message fields:
 * names, ME id bytes, bus names, and a bit array of local-only flags. Reads work on whichever form
 * is present, building address objects or column views as needed. Set, Insert, Remove and
 * ClearList call CopyLists when the list is still in column form; CopyLists converts it once and
 * drops the columns, so from then on addrList_ alone holds the entries. Names, MEs, BusNames and
 * LocalOnlys give the column view back for encoding.
 */
using System;
using System.Collections;

using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.SIB
{
    /// <summary>
    /// A list class optimized for dealing with both IJsDestinationAddresses
    /// and jmf style representations of same.
    /// </summary>
    internal sealed class RoutingPathList
       : AbstractList
    {
        /// <summary>
        /// A null list becomes a new empty ArrayList, so this form always has a non-null addrList_
        /// and leaves the column fields unset.
        /// </summary>
        internal RoutingPathList(IList addrList)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "RoutingPathList", addrList);
            addrList_ = (addrList == null) ? (IList)(new ArrayList()) : addrList;
            if (tc.EntryEnabled)
                Tr.Exit(tc, "RoutingPathList");
        }

        /// <summary>
        /// The columns are kept by reference, not copied; the indexer and CopyLists read each of
        /// them at the same index as names, so each must have at least as many entries, and los
        /// must hold at least one bit per name.
        /// </summary>
        internal RoutingPathList(IList names,
                                 byte[] los,
                                 IList mes,
                                 IList buses)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "RoutingPathList", names, los, mes, buses);
            if (names != null)
            {
                jmfNames_ = names;
                jmfMEs_ = mes;
                jmfBuses_ = buses;
                jmfLocalOnlys_ = los;
            }
            else
            {
                // With no names, every column is the shared empty list and the flag array is
                // empty, so Count is 0 and mes, buses and los are not read.
                jmfNames_ = jmfMEs_ = jmfBuses_ = MessageImpl.EmptyList_;
                jmfLocalOnlys_ = new byte[0];
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "RoutingPathList");
        }

        /// <summary>
        /// In the address form this returns a read-only view over addrList_ rather than a copy, so
        /// it shows later changes made through this list; in column form it returns the stored
        /// names list itself.
        /// </summary>
        internal IList Names
        {
            get
            {
                return
                   (addrList_ != null) ? (IList)(new ReadOnlyList(addrList_, NAME_LIST))
                         : jmfNames_;
            }
        }

        /// <summary>
        /// Like Names, but each element is the ME id as a byte array, or null when the address has
        /// no ME.
        /// </summary>
        internal IList MEs
        {
            get
            {
                return
                   (addrList_ != null) ? (IList)(new ReadOnlyList(addrList_, ME_LIST))
                         : jmfMEs_;
            }
        }

        /// <summary>
        /// Like Names, but each element is the address's bus name.
        /// </summary>
        internal IList BusNames
        {
            get
            {
                return
                   (addrList_ != null) ? (IList)(new ReadOnlyList(addrList_, BUS_LIST))
                         : jmfBuses_;
            }
        }

        /// <summary>
        /// When retrieving from an IJsDestinationAddress-based representation,
        /// this property is computed on demand.
        /// </summary>
        internal byte[] LocalOnlys
        {
            get
            {
                // Builds a new flag array on each call, one bit per entry packed from the low bit
                // up; 9 entries need (9 + 7) / 8 = 2 bytes, with entry 8 in bit 0 of the second
                // byte.
                if (addrList_ != null)
                {
                    int len = addrList_.Count;
                    byte[] retval = new byte[(len + 7) / 8];
                    for (int i = 0; i < len; ++i)
                        setFlag(retval, i, ((IJsDestinationAddress)(addrList_[i])).IsLocalOnly);
                    return retval;
                }
                else
                    return jmfLocalOnlys_;
            }
        }

        // end properties

        // implementation of AbstractList abstract members.

        public override int Count
        {
            get
            {
                // In column form the count comes from the names column alone.
                return (addrList_ != null) ? addrList_.Count : jmfNames_.Count;
            }
        }

        override public Object this[int index]
        {
            get
            {
                if (addrList_ != null)
                    return addrList_[index];

                // In column form a new JsDestinationAddressImpl is built from the four columns at
                // this index on each read; a null ME entry gives a null ME instead of an SIBUuid8.
                String name = (String)jmfNames_[index];

                byte[] me = (byte[])jmfMEs_[index];
                String busName = (String)jmfBuses_[index];
                bool localSend = getFlag(jmfLocalOnlys_, index);
                return new JsDestinationAddressImpl(name,
                                                    localSend,
                                                    (me == null) ? null : new SIBUuid8(me),
                                                    busName);
            }

            set
            {
            }
        }

        /// <summary>
        /// Returns the element that was at index before the write; the write goes to addrList_, so
        /// a column-form list is converted first.
        /// </summary>
        public object Set(int index, Object val)
        {
            // given the write semantics, move to an addrList
            if (addrList_ == null)
                CopyLists();

            Object ret = addrList_[index];
            addrList_[index] = val;
            return ret;
        }

        override public void Insert(int index, Object val)
        {
            // given the write semantics, move to an addrList
            if (addrList_ == null)
                CopyLists();

            addrList_.Insert(index, val);
        }

        /// <summary>
        /// Returns the removed element, read from addrList_ after any conversion.
        /// </summary>
        public object Remove(int index)
        {
            if (addrList_ == null)
                CopyLists();

            Object ret = addrList_[index];
            addrList_.RemoveAt(index);
            return ret;
        }

        /// <summary>
        /// Turns each column entry into a JsDestinationAddressImpl the same way the indexer does.
        /// It must run only while addrList_ is null, because in the address form the columns it
        /// reads are null.
        /// </summary>
        private void CopyLists()
        {
            addrList_ = new ArrayList();

            for (int i = 0; i < jmfNames_.Count; i++)
            {
                String name = (string)jmfNames_[i];

                byte[] me = (byte[])jmfMEs_[i];
                String busName = (string)jmfBuses_[i];
                bool localSend = getFlag(jmfLocalOnlys_, i);
                addrList_.Add(new JsDestinationAddressImpl(name,
                                                           localSend,
                                                           (me == null) ? null : new SIBUuid8(me),
                                                           busName));
            }
            // Once these are null, every property and the indexer take the addrList_ branch.
            jmfNames_ = jmfMEs_ = jmfBuses_ = null;
            jmfLocalOnlys_ = null;
        }

        /// <summary>
        /// Bits are counted from the low end of each byte: index 10 reads byte 10 / 8 = 1 with mask
        /// 1 &lt;&lt; 2 = 0x04. The array needs at least index / 8 + 1 bytes.
        /// </summary>
        private static bool getFlag(byte[] bitflags, int index)
        {
            byte value_ = bitflags[index / 8];
            // first, create a mask according to index
            byte mask = (byte)(1 << (index % 8));
            // then apply it
            return (value_ & mask) != 0;
        }

        /// <summary>
        /// Uses the same bit layout as getFlag: it reads the byte, sets or clears the one bit, and
        /// writes the byte back, so the other seven bits keep their values.
        /// </summary>
        private static void setFlag(byte[] bitflags, int index, bool value_)
        {
            byte bitflag = bitflags[index / 8];
            // first, create a mask according to index
            byte mask = (byte)(1 << (index % 8));
            // then apply it
            bitflag = value_ ? (byte)(bitflag | mask) : (byte)(bitflag & ~mask);
            bitflags[index / 8] = bitflag;
        }

        //
        // begin implementation of AbstractList methods
        //

        /// <summary>
        /// Retrieve an element from the list.
        /// </summary>
        /// <param name="index">The index to retrieve.</param>
        /// <returns>The destination at the specified index.</returns>
        protected override object GetListValue(int index)
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetListValue()");

            if (tc.DebugEnabled)
                Tr.Debug(tc, "GetListValue(): index = " + index);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "GetListValue()");

            // Goes through the indexer, so in column form each call returns a newly built address
            // object.
            return this[index];
        }

        /// <summary>
        /// Set the list element.
        /// </summary>
        /// <param name="index">The index to set.</param>
        /// <param name="value">The value to set.</param>
        protected override void SetListValue(int index, object value)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetListValue()");

            if (tc.DebugEnabled)
                Tr.Debug(tc, "SetListValue(): index = " + index + " value = " + value);

            // Goes through Set, which converts a column-form list before writing.
            Set(index, value);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "SetListValue()");
        }

        /// <summary>
        /// Add an entry to the list.
        /// </summary>
        /// <param name="value">The entry to add to the list.</param>
        /// <returns>The index where the element was inserted.</returns>
        protected override int AddValueToList(object value)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "AddValueToList()");

            // The index is taken before the insert, so appending to a list of 3 entries inserts at
            // 3 and returns 3.
            int index = Count;
            Insert(Count, value);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "AddValueToList()");

            return index;
        }

        /// <summary>
        /// Removes an index from the list.
        /// </summary>
        /// <param name="index">The int index to remove.</param>
        protected override void RemoveValueFromList(int index)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "RemoveValueFromList()");

            if (tc.DebugEnabled)
                Tr.Debug(tc, "RemoveValueFromList(): index = " + index);

            Remove(index);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "RemoveValueFromList()");
        }

        /// <summary>
        /// Remove a specific entry from the lsit.
        /// </summary>
        /// <param name="value">The entry to remove.</param>
        protected override void RemoveValueFromList(object value)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "RemoveValueFromList()");

            if (tc.EntryEnabled)
                Tr.Debug(tc, "RemoveValueFromList(): Removing " + value);

            try
            {
                // Count is read again on each pass. Only the first element equal to value is
                // removed, and nothing changes if none matches.
                for (int i = 0; i < Count; i++)
                {
                    // Compares by Equals, since in the parallel form each this[i] is a new
                    // object.
                    if (Object.Equals(this[i], value))
                    {
                        // The index overload converts a column-form list before removing.
                        RemoveValueFromList(i);
                        return;
                    }
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "RemoveValueFromList(Object)");
            }
        }

        /// <summary>
        /// Clear the list.
        /// </summary>
        protected override void ClearList()
        {
            // Clearing happens on addrList_, so a column-form list is first converted in full and
            // then emptied.
            if (addrList_ == null)
                CopyLists();
            addrList_.Clear();
        }
        //
        // end implementation of AbstractList methods
        //

        public override bool IsReadOnly
        {
            get { return false; }
        }

        public override bool IsFixedSize
        {
            get { return false; }
        }

        // end IList methods
        internal class BusNameList
              : ArrayList
        {
            public override IEnumerator GetEnumerator(int index, int count)
            {
                return base.GetEnumerator(index, count);
            }

            public override IEnumerator GetEnumerator()
            {
                return base.GetEnumerator();
            }
        }

        /// <summary>
        /// Gives a live read-only view of one field across a list of IJsDestinationAddress objects;
        /// type_ picks the field, and every method that would change the list throws
        /// InvalidOperationException.
        /// </summary>
        private class ReadOnlyList
              : AbstractList
        {
            IList list_;
            int type_;

            // construction
            protected internal ReadOnlyList(IList list, int type)
            {
                list_ = list;
                type_ = type;
            }

            public override int Count
            {
                get { return list_.Count; }
            }

            public override bool IsFixedSize
            {
                get { return false; }
            }

            public override bool IsReadOnly
            {
                get { return true; }
            }

            protected override int AddValueToList(Object value)
            {
                throw new InvalidOperationException();
            }

            protected override void ClearList()
            {
                throw new InvalidOperationException();
            }

            protected override Object GetListValue(int index)
            {
                // Each read casts the wrapped element, so the list must hold only
                // IJsDestinationAddress objects; a type_ not matched below yields null for every
                // element.
                IJsDestinationAddress addr = (IJsDestinationAddress)(list_[index]);

                switch (type_)
                {
                    case NAME_LIST:
                        return addr.DestinationName;

                    case ME_LIST:
                        SIBUuid8 me = addr.ME;
                        return (me != null) ? me.ToByteArray() : null;

                    case BUS_LIST:
                        return addr.BusName;

                    default:
                        return null;
                }
            }

            protected override void SetListValue(int index, Object value)
            {
                throw new InvalidOperationException();
            }

            protected override void RemoveValueFromList(int index)
            {
                throw new InvalidOperationException();
            }

            protected override void RemoveValueFromList(Object value)
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Only one form is in use at a time: addrList_ is non-null in the address form, and the
        /// four column fields are read only while addrList_ is null.
        /// </summary>
        IList addrList_;
        IList jmfNames_;
        IList jmfMEs_;
        IList jmfBuses_;
        /// <summary>
        /// Local-only flags, one bit per entry, read with getFlag.
        /// </summary>
        byte[] jmfLocalOnlys_;

        /// <summary>
        /// These values pick which field a ReadOnlyList view returns.
        /// </summary>
        const int NAME_LIST = 1;
        const int ME_LIST = 2;
        const int BUS_LIST = 3;
        const int LOCALONLY_LIST = 4;

        private static readonly TraceComponent tc =
              Tr.Register(typeof(RoutingPathList),
                          "XmsFormats",
                          "amqmxmsstd.NLS.CWSIFMessages");

        static RoutingPathList()
        {
            if (tc.DebugEnabled)
                Tr.Debug(tc, "Source info: @(#)clients/dotnetclient/src/code/Formats/Mfp/Sib/Impl/RoutingPathList.cs, netClient, nn00 1.9");
        }

    }
}
