/*
 * Builds an ordered list of destination addresses from "name" or "name:bus" strings plus an
 * optional final destination, then exposes views of that list. Create is the only member that
 * parses strings. The constructor keeps the list object it is given, so later changes to that list
 * show through every view. The first entry serves as the producer address, the forward routing
 * path drops that first entry, and CorePath and Array drop the last entry. The list views return
 * fresh copies, so callers can't change the stored list through them.
 */
using System;
using IBM.XMS.Core;

namespace IBM.XMS.Impl
{
    internal class StringArrayWrapper
    {

        /// <summary>
        /// Only the first occurrence splits a name, so "Q1:B:X" gives destination "Q1" and bus
        /// "B:X".
        /// </summary>
        public const String BUS_SEPARATOR = ":";

        public StringArrayWrapper(System.Collections.IList siDests)
        {
            fullMsgPath_ = siDests;
        }
            

        public static StringArrayWrapper Create(String[] data, String bigDestName)
        {
            int length = 0;
            if (data != null)
            {
                length = data.Length;
            }

            // A capacity of length + 1 leaves room for the bigDestName entry after the data
            // entries.
            System.Collections.IList result = new System.Collections.ArrayList(length + 1);

            // With null or empty data and a bigDestName the list holds bigDestName alone; with
            // neither the list is empty.
            if (length > 0 || bigDestName != null)
            {
                for (int i = 0; i < length; i++)
                {
                    String destName = data[i];
                    String busName = null;

                    // An entry without the separator keeps its whole text as the destination and
                    // passes a null bus name to the factory.
                    if (destName.IndexOf(BUS_SEPARATOR) != -1)
                    {
                        busName = destName.Substring(destName.IndexOf(BUS_SEPARATOR) + 1);
                        destName = destName.Substring(0, destName.IndexOf(BUS_SEPARATOR));
                    }
                    
                    try
                    {
                        ISIDestinationAddress sida = SIDestinationAddressFactory.Instance.CreateSIDestinationAddress(destName, busName);
                        result.Add(sida);
                    }
                    catch (System.Exception exception)
                    {
                        // When an address cannot be created the exception is wrapped and thrown,
                        // so no path is built without that entry.
                        XMSException newException = new XMSException(exception.Message);
                        newException.LinkedException = exception;
                        throw newException;
                    }
                }


                // bigDestName always goes last with a null bus. CorePath and Array drop the last
                // entry, so they leave it out when it was given.
                if (bigDestName != null)
                {
                    try
                    {
                        ISIDestinationAddress sida = SIDestinationAddressFactory.Instance.CreateSIDestinationAddress(bigDestName, null);
                        result.Add(sida);
                    }
                    catch (System.Exception exception)
                    {
                        XMSException newException = new XMSException(exception.Message);
                        newException.LinkedException = exception;
                        throw newException;
                    }
                }
            }
            return new StringArrayWrapper(result);
        }

		
        public System.Collections.IList MsgForwardRoutingPath 
        {
            get
            {
                // Copy the list, so we can remove the first item from it.
                System.Collections.ArrayList resultList = new System.Collections.ArrayList(fullMsgPath_);
				// RemoveAt(0) needs at least one entry. ArrayList throws
				// ArgumentOutOfRangeException on an empty path, which is what Create yields when
				// data is empty and bigDestName is null.
				resultList.RemoveAt(0);
				return resultList;
            }
        }

        public String[] Array 
        {
            get
            {
                // Return the core path as an array of destination names;
                // see StringArrayWrapper.Create to see how the core path is built
                String[] result = null;
                // A length of Count - 1 skips the last entry. For example, data {"Q1","Q2"} with
                // bigDestName "Q3" gives {"Q1","Q2"}.
                result = new String[fullMsgPath_.Count - 1];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = ((ISIDestinationAddress)fullMsgPath_[i]).DestinationName;
                }
                return result;
            }
        }


        public override bool Equals(object that)
        {
            if (that == null)
            {
                return false;
            }

            if (this == that)
            {
                return true;
            }

            if (that is StringArrayWrapper)
            {
                StringArrayWrapper other = (StringArrayWrapper) that;

                if (other.fullMsgPath_ == fullMsgPath_)
                {
                    return true;
                }

                if (other.fullMsgPath_.Count != fullMsgPath_.Count)
                {
                    return false;
                }

                // Entries are compared in order with their own Equals, so the same addresses in a
                // different order are unequal.
                for (int i = 0; i < fullMsgPath_.Count; i++)
                {
                    if (!other.fullMsgPath_[i].Equals(fullMsgPath_[i]))
                    {
                        return false;
                    }
                }
            }
            else
            {
                return false; 
            }

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }


        public System.Collections.IList CorePath 
        {
            get
            {
                System.Collections.ArrayList result;
                result = new System.Collections.ArrayList(fullMsgPath_);
                //remove dest queue
                result.RemoveAt(fullMsgPath_.Count - 1);
                return result;
            }
        }

        public ISIDestinationAddress ProducerSIDestAddress 
        {
            get
            {
                // Returns the stored entry itself rather than a copy; on an empty path the indexer
                // throws.
                return (ISIDestinationAddress)fullMsgPath_[0];
            }
        }

        public override String ToString()
        {
            System.String output = "";
            System.Collections.IList corePath = CorePath;
            int i = 0;
            foreach (ISIDestinationAddress daddr in corePath)
            {
                // Entries are joined with "<#>". A bus name is appended after ":" only when it is
                // neither null nor empty, which matches the "name:bus" form that Create parses.
                if (i++ != 0)
                    output += "<#>";
                output += daddr.DestinationName;
                if (daddr.BusName != null && daddr.BusName != "")
                    output = output + ":" + daddr.BusName;
            }
            return output;
        }

        private System.Collections.IList fullMsgPath_;
    }
}
