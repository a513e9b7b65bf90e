/*
 * Declares read-only provider details: major and minor version numbers, a version string, the
 * provider name, the connection type name, and the JMSX property names.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace IBM.XMS.Provider
{
        public interface ProviderMetaData
        {
                #region Properties

                int ProviderMajorVersion
                {
                        get;
                }

                int ProviderMinorVersion
                {
                        get;
                }

                string ProviderVersion
                {
                        get;
                }

                string ProviderName
                {
                        get;
                }

                /// <summary>
                /// This property returns a non-generic IEnumerator, so each name arrives typed as
                /// object and callers must cast it.
                /// </summary>
                IEnumerator JMSXPropertyNames
                {
                        get;
                }
                
                String ConnectionTypeName 
                {
                        get;
                }

                #endregion
        }
}
