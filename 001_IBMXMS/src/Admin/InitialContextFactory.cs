/*
 * Chooses and builds the InitialContext for an environment table. A class name under
 * _XMSC_IC_CONTEXT_FACTORY takes precedence: that type is loaded by name, and its public
 * constructor taking a Hashtable is invoked with the same table. Otherwise the scheme of
 * XMSC_IC_URL decides the kind of context. Only the file-system kind is built, as a
 * FileInitialContext. LDAP and web-service schemes are recognised but rejected with
 * NotSupportedException.
 */
using System;
using System.Collections;

using IBM.XMS;
using IBM.XMS.Util;

namespace IBM.XMS.Admin
{
    /// <summary>
    ///  Derived class of init context factory adapter
    /// </summary>
    public class InitialContextFactory
    {
        /// <summary>
        /// initial context factory name 
        /// </summary>
        public const string INITIAL_CONTEXT_FACTORY = "_XMSC_IC_CONTEXT_FACTORY";


        /// <summary>
        /// Get an initial context
        /// </summary>
        /// <param name="env">env the environment information for initial context</param>
        /// <returns>the InitialContext retrieved</returns>
        /// <exception cref="XMSException">General XMSException</exception>
        /// <exception cref="XMSSecurityException">Security failure </exception>
        public static InitialContext GetInitialContext(Hashtable env)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetInitialContext");
            if (tc.DebugEnabled)
            {
                if (env != null) Tr.Debug(tc, "GetInitialContext", env["XMSC_IC_URL"]);
            }

            ContextFactoryType type = ContextFactoryType.Unspecified;
            InitialContext context = null;

            String uri = (String)env["XMSC_IC_URL"];
            String urlPrefix = null;
            
            String factoryName = (String)env[INITIAL_CONTEXT_FACTORY];
            if (factoryName != null)
            {
                //Loading up a custom Initial Context
                Type classType = Type.GetType(factoryName);
                // Type.GetType only finds types it can resolve by name, which for a type outside
                // this assembly and the core library means an assembly-qualified name. An
                // unresolved name throws TypeLoadException carrying that name.
                if (classType == null)
                    throw new TypeLoadException(factoryName);
                Type[] paramTypes = new Type[1];
                paramTypes[0] =  Type.GetType("System.Collections.Hashtable");
                object[] param = new object[1];                
                param[0] = env;
                // The named type must derive from InitialContext and expose a public constructor
                // taking exactly a Hashtable. The environment table is passed through unchanged.
                context = (InitialContext)classType.GetConstructor(paramTypes).Invoke(param);
                
            }
            else if (uri != null)
            {
                int offset = uri.IndexOf("://");
                if (offset > 0)
                {
                    urlPrefix = uri.Substring(0, offset + 3);
                }

                if (urlPrefix == null)
                {
                    //Default to a file URL type Admin context
                    type = ContextFactoryType.FileSystem;
                }
                System.Collections.CaseInsensitiveComparer objComparer = System.Collections.CaseInsensitiveComparer.Default;
                if (urlPrefix == null || objComparer.Compare(urlPrefix, "file://") == 0)
                    type = ContextFactoryType.FileSystem;
                else if (objComparer.Compare(urlPrefix, "LDAP://") == 0)
                    type = ContextFactoryType.LDAP;
                else if ((objComparer.Compare(urlPrefix, "http://") == 0) ||
                            (objComparer.Compare(urlPrefix, "cosnaming://") == 0) ||
                            (objComparer.Compare(urlPrefix, "wsvc://") == 0))
                    type = ContextFactoryType.Webservice;
                else
                {
                    throw ExceptionHelper.Create(typeof(XMSException),
                                                 "BAD_URL_PREFIX_XMSAO0040",
                                                 new object[1] { urlPrefix },
                                                 tc.NLSHelper, null);
                }


                if (type == ContextFactoryType.FileSystem)
                    context = new FileInitialContext(env);
                else
                    throw new NotSupportedException("Initial Context of type " + type.ToString() + " is not supported");

            }
            else
            {
                // Neither a factory class nor a URL was given, so there is nothing to build a
                // context from.
                throw ExceptionHelper.Create(typeof(ArgumentNullException),
                                                 "REQUIRED_PROP_VALUE_XMSAO0041",
                                                 new object[1] { "XMSC_IC_URL" },
                                                 tc.NLSHelper, null);
            }


            if (tc.EntryEnabled) Tr.Exit(tc, "GetInitialContext");

            return context;
        }

        // Trace.
        private static readonly TraceComponent tc = Tr.Register(typeof(FileInitialContext), "XmsAdmin", "amqmxmsstd.NLS.XMSAOMessages");
    }

}
