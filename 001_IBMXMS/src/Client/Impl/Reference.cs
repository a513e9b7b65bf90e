/*
 * Holds a class name plus a table of string properties describing an object to be built. The table
 * is filled either from '#'-separated strings or from flat JNDI-style keys, and the object is
 * produced by asking each registered factory in turn. The static constructor fixes the factory
 * list once; Dereference walks it in order and may link two results through ISyncDestination.
 */
using System;
using System.Collections;

using IBM.XMS.Util;

namespace IBM.XMS.Client.Impl
{
    public class Reference
    {
        private string className;
        private Hashtable properties = new Hashtable();
        private static Type[] registeredFactories;

        static Reference()
        {
            // The three factory types are used only if all are found; otherwise the list is empty
            // and Dereference returns null.
            Type WpmFactoryType = XMSClasses.GetType("IBM.XMS.Impl", "IBM.XMS.Impl.WpmFactoryFactoryImpl");
            Type WmqiFactoryType = XMSClasses.GetType("IBM.XMS.Impl", "IBM.XMS.Impl.WmqiFactoryFactoryImpl");
            Type WmqFactoryType = XMSClasses.GetType("IBM.XMS.Impl", "IBM.XMS.Client.WMQ.Factories.WmqFactoryFactory");
            if (WpmFactoryType != null && WmqiFactoryType != null && WmqFactoryType != null)
            {
                registeredFactories = new Type[] { WpmFactoryType, WmqiFactoryType, WmqFactoryType };
            }
            else
            {
                registeredFactories = new Type[] { };
            }
        }

        private Reference(string className)
        {
            this.className = className;
        }

        /// <summary>
        /// Each string is split on '#' into at most four parts, and only strings with exactly four
        /// parts count: the third part is the key and the fourth, which may itself contain '#', the
        /// value. Example: "a#b#QU#Q1#x" adds QU = "Q1#x", while "a#b#QU" is skipped. Add throws on
        /// a repeated key.
        /// </summary>
        internal Reference(string className, ArrayList javaRefProps)
        {
            this.className = className;

            foreach (string refProp in javaRefProps)
            {
                string[] refPropParts = refProp.Split(new char[] { '#' }, 4);
                if (refPropParts.Length == 4)
                {
                    properties.Add(refPropParts[2], refPropParts[3]);
                }
            }
        }

        internal Reference(string className, Hashtable properties)
        {
            this.className = className;
            // Keeps the caller's Hashtable itself, so later changes on either side are shared.
            this.properties = properties;
        }

        /// <summary>
        /// Returns null when name/ClassName is absent. Otherwise each key of the form
        /// name/RefAddr/N/Type adds a property whose key is the trimmed Type value and whose value
        /// is the trimmed name/RefAddr/N/Content, which may be null. Example: with name "q",
        /// q/RefAddr/0/Type = " QU " and q/RefAddr/0/Content = "Q1" give QU = "Q1".
        /// </summary>
        public static Reference Lookup(string name, Hashtable jndiProps)
        {
            string className = (string)jndiProps[name + "/ClassName"];
            if (className == null)
                return null;
            else
            {
                Reference reference = new Reference(className);
                string addrPrefix = name + "/RefAddr/";
                // Keys are cast to string as they are enumerated. A repeated Type value overwrites
                // the earlier one, so which wins follows Hashtable enumeration order.
                foreach (string key in jndiProps.Keys)
                {
                    if (key.StartsWith(addrPrefix))
                    {
                        string[] addressKeyParts = key.Substring(addrPrefix.Length).Split('/');
                        if (addressKeyParts.Length == 2 && addressKeyParts[1] == "Type")
                        {
                            // Convert.ToInt32 throws FormatException for a non-numeric segment.
                            // The number is reformatted before use, so a segment "01" reads its
                            // Content from .../1/Content.
                            int addressNumber = Convert.ToInt32(addressKeyParts[0]);
                            string addressEncoding = (string)jndiProps[addrPrefix + addressNumber.ToString() + "/Encoding"];
                            string addressContent = (string)jndiProps[addrPrefix + addressNumber.ToString() + "/Content"];
                            if (addressEncoding != null)
                                addressEncoding = addressEncoding.Trim();
                            if (addressContent != null)
                                addressContent = addressContent.Trim();
                            string addressType = (string)jndiProps[key];
                            if (addressType != null)
                            {
                                addressType = addressType.Trim();
                                reference.properties[addressType] = addressContent;
                            }
                        }
                    }
                }
                return reference;
            }
        }

        /// <summary>
        /// Calls the static GetObject(Reference) of each registered factory through reflection and
        /// keeps the first non-null result. At the second non-null result the loop ends: if either
        /// object implements ISyncDestination it receives the other as its SynchronisedDestination
        /// and is returned; otherwise the first result is kept. The IDestination cast throws
        /// InvalidCastException if the partner is not a destination.
        /// </summary>
        public object Dereference()
        {
            object returnObj = null;
            foreach (Type type in registeredFactories)
            {
                object tempObj = type.GetMethod("GetObject", new System.Type[] { typeof(IBM.XMS.Client.Impl.Reference) }).Invoke(null, new object[] { this });
                if (tempObj != null)
                {
                    if (returnObj != null)
                    {
                        if (returnObj is ISyncDestination)
                        {
                            ((ISyncDestination)returnObj).SynchronisedDestination = (IDestination)tempObj;
                            break;
                        }
                        else if (tempObj is ISyncDestination)
                        {
                            ((ISyncDestination)tempObj).SynchronisedDestination = (IDestination)returnObj;
                            returnObj = tempObj;
                            break;
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        returnObj = tempObj;
                    }
                }
            }
            return returnObj;
        }

        public string ClassName
        {
            get { return className; }
        }

        /// <summary>
        /// Returns the live table, so a caller's changes alter this reference.
        /// </summary>
        public Hashtable Properties
        {
            get { return properties; }
        }
    }
}
