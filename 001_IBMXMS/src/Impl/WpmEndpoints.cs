using System;
using System.Text;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
	// Summary:
    //		A class for working with WPM endpoint strings.
    // Version:         DOTNET_FIRST
    internal class WpmEndpoints
    {
		#region Factory methods
		private static WpmEndpoint defaultEndpoint;

		static WpmEndpoints()
		{
			defaultEndpoint = new WpmEndpoint("127.0.0.1", null, null);
		}
		#endregion

		#region Public methods

        // Version:         DOTNET_FIRST
		internal static string Canonicalize(string input)
		{
			if (input != null) input = input.Trim();
			if (input == null || input.Equals(""))  return DefaultEndpointAsString;
			StringBuilder sb = new StringBuilder();

			string[] endpoints = input.Split(',');
			WpmEndpoint ep;
			// Any invalid entry throws and aborts the whole list. An empty entry, as in "a,,b",
			// becomes localhost:7276:BootstrapBasicMessaging.
			for (int i = 0; i < endpoints.Length; i++)
			{
				ep = new WpmEndpoint(endpoints[i]);
				if (i > 0) sb.Append(",");
				sb.Append(ep.ToString());
			}
			return sb.ToString();
		}

        // Version:         DOTNET_FIRST
		internal static WpmEndpoint FirstEndpoint(string input)
		{
			input = Canonicalize(input);
			return new WpmEndpoint(input.Split(',')[0]);
		}

		#endregion

        // Version:         DOTNET_FIRST
		internal static WpmEndpoint DefaultEndpoint
		{
			get
			{
				return defaultEndpoint;
			}
		}

        // Version:         DOTNET_FIRST
		internal static string DefaultEndpointAsString
		{
			get
			{
				return defaultEndpoint.ToString();
			}
		}

    }
}
