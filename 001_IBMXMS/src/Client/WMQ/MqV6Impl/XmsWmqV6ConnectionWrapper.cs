/*
 * Hands out a WMQ V6 connection typed as ProviderConnection. GetV6Connection builds the connection
 * from the credentials, property context and CCDT flag, traces its ID when debug is on, and
 * returns it. Any failure is traced and rethrown unchanged, and the exit trace is written on both
 * paths.
 */
using System;
using IBM.XMS.Client.WMQ.Factories;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ.MqV6Impl
{
    public class XmsWmqV6ConnectionWrapper
    {
        /// <summary>
        /// Registered against WmqConnectionFactory, so this class's trace appears under that type.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(
            typeof(WmqConnectionFactory), 
            "XmsClientImpl", 
            "amqmxmsstd.NLS.CWSIAXMSMessages");

        /// <summary>
        /// Convenience method that returns the V6 WmqConnection as a
        /// ProviderConnection, so that callers need no knowledge of the
        /// internal V6 connection type.
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="connectionProperties"></param>
        /// <param name="isCCDTSet"></param>
        /// <returns></returns>
        public static ProviderConnection GetV6Connection(
            string userName,
            string password,
            XmsPropertyContext connectionProperties,
            bool isCCDTSet)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(
                    tc,
                    "GetV6Connection(String,String, XmsPropertyContext)");
            }

            try
            {
                WmqV6Connection c = new(
                    userName,
                    password,
                    connectionProperties,
                    isCCDTSet);

                if (tc.DebugEnabled && c != null)
                    Tr.Debug(
                        tc,
                        "GetV6Connection() : " + c.ConnectionID);

                return c;
            }
            catch (XMSException xe)
            {
                // XMSException is caught before Exception because C# rejects a catch for a derived
                // type placed after its base, and both branches only trace and rethrow.
                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, xe);
                }

                // A bare throw keeps the original exception and stack trace.
                throw;
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, e);
                }

                throw;
            }
            finally
            {
                // Runs whether construction succeeds or the exception is rethrown, so entry and
                // exit traces stay paired.
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "GetV6Connection(String,String, XmsPropertyContext)");
                }
            }
        }
    }
}
