/*
 * Classifies MQ completion and reason codes by matching them against fixed lists: whether a
 * failure counts as impossible, whether it means the connection is broken, and whether it is a
 * context error. All three methods are static, keep no state between calls and only read the
 * arrays. Each one writes entry and exit trace when the trace component allows it.
 */
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ.Common
{
    internal class WmqReason
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqReason),
                                          "XmsCommon",
                                          "amqmxmsstd.NLS.CWSMQMessages");

        /// <summary>
        /// The list is unsorted and scanned one element at a time, so new codes can go anywhere.
        /// 2097 appears here and also in contextErrors, so that reason gives true from both
        /// IsImpossibleReason and IsContextError.
        /// </summary>
        private static int[] impossibleReasons =
        {
            2004,2018,2019,2020,
            2021,2022,2023,2026,
            6125,2036,2037,2038,
            2039,2093,2094,2043,
            2044,2062,2065,2067,
            2075,2076,2078,2090,
            2097,2099,2134,2135,
            2139,2141,2148,2149,
            2154,2155,2156,2158,
            2159,2173,2186,2191,
            2194,2219,2220,2235,
            2236,2237,2238,2239,
            2247,2248,2253,2260,
            2265,2277,2299,2300,
            2301,2307,2310,2312,
            2314,2319,2320,2321,
            2323,2327,2331,2333,
            2334,2335,2336,2337,
            2338,2339,2356,2358,
            2380,2383,2384,2385,
            2386,2389,2390,2392,
            2395,2396,2414,2415,
            2416,2420,2422,2424,
            2426,2002,2066,2257
        };

        private static int[] contextErrors =
        {
            2097,2098,6102,6121,6122
        };

        /// <summary>
        /// Determines if the MQ reason/comp code represents an Impossible Error
        /// according to the JMS Spec
        /// </summary>
        public static bool IsImpossibleReason(int compCode, int reason)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "IsImpossibleReason(int,int)", compCode, reason);

            for (int i = 0; i < impossibleReasons.Length; i++)
            {

                if (impossibleReasons[i] == reason)
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "IsImpossibleReason(int,int)");
                    return true;
                }
            }

            // This is reached only when the reason matched nothing above; any completion code
            // other than 0, 1 or 2 still makes the result true. For example, (0, 2004) is true
            // from the list, (5, 2009) is true here, and (2, 2009) is false.
            if ((compCode != 0)
                    && (compCode != 1)
                    && (compCode != 2))
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "IsImpossibleReason(int,int)", compCode, reason);
                return true;
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "IsImpossibleReason(int,int)");
            return false;
        }

        public static bool IsConnectionBroken(int reason)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "IsConnectionBroken(int)", reason);

            // Twelve fixed reason codes count as broken, and anything else, including 0 or a
            // negative value, returns false.
            if (2009 == reason
                || 2195 == reason
                || 2059 == reason
                || 2273 == reason
                || 2161 == reason
                || 2162 == reason
                || 2279 == reason
                || 2203 == reason
                || 2202 == reason
                || 2223 == reason
                || 2549 == reason
                || 2538 == reason)
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "IsConnectionBroken(int)");
                return true;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "IsConnectionBroken(int)");
            return false;
        }

        /// <summary>
        /// Determines the error is a known channel error, in which case the channel will have been
        /// stopped after the error
        /// </summary>
        public static bool IsContextError(int reason)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "IsContextError(int)");

            // The finally block writes the exit trace on both return paths, whereas
            // IsImpossibleReason traces before each of its three returns.
            try
            {

                for (int i = 0; i < contextErrors.Length; i++)
                {
                    if (contextErrors[i] == reason)
                    {
                        return true;
                    }
                }

                return false;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "IsContextError(int)");
            }
        }
    }

}
