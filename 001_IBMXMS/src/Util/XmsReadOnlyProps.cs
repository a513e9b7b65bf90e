/*
 * Answers whether a property name is on a fixed read-only list. The constructor copies the list
 * into a hashtable, and each query searches that table's values.
 */
using System;
using System.Collections;

namespace IBM.XMS.Util
{

    /// <summary>
    /// This class captures property names that should be only readable and cannot
    /// be set.
    /// </summary>
    public class XmsReadOnlyProps
    {
        private string[] propertyNames = {
         	"JMS_IBM_ExceptionMessage",
            "JMS_IBM_System_MessageID",
            "XMSC_WPM_CONNECTION_PROTOCOL",
         	"XMSC_WPM_HOST_NAME",
            "XMSC_WPM_ME_NAME",
            "XMSC_WPM_PORT",
            "XMSC_JMS_MAJOR_VERSION",
            "XMSC_JMS_MINOR_VERSION",
            "XMSC_JMS_VERSION",
            "XMSC_MAJOR_VERSION",
            "XMSC_MINOR_VERSION",
            "XMSC_PROVIDER_NAME",
            "XMSC_VERSION",
			"XMSC_IS_SUBSCRIPTION_MULTICAST",
			"XMSC_IS_SUBSCRIPTION_RELIABLE_MULTICAST",
			"XMSC_NOLOCAL"
         };
        /// <summary>
        /// Static, but each constructor call replaces it with a fresh table, so all instances share
        /// the one built last.
        /// </summary>
        private static Hashtable readOnlyProps_;


        public XmsReadOnlyProps()
        {
            readOnlyProps_ = new Hashtable(); 

            for (int i = 0; i < propertyNames.Length; i++)
            {
                // The key is the array index and the value is the name; lookups go by value, not
                // by key.
                readOnlyProps_.Add(i, propertyNames.GetValue(i));
            }
        }

        //True if "propName" is readonly
        public bool isPropertyReadOnly(String propName)
        {
            // ContainsValue scans every entry and compares case-sensitively; a null name returns
            // false, since no listed value is null.
            return readOnlyProps_.ContainsValue(propName);
        }
    }
}
