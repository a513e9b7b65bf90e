/*
 * Parses, defaults and validates a single endpoint of the form host:port:chain, or
 * [host]:port:chain when the host holds colons. Every constructor ends in SetFields. SetFields
 * trims each part and fills a blank host with localhost, a blank port with 7276 and a blank chain
 * with the basic bootstrap chain. It then checks all three and throws XMSException on the first
 * bad part. ToString writes the stored parts back in the same form, bracketing hosts that hold a
 * colon, so its output can be parsed again.
 */
using System;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
	// Summary:
    //		A class representing a WPM endpoint.
	//	Detailed Description:
    //		A WPM endpoint will either have the format "host:port:chain" for IPv4
	//		addresses or "[host]:port:chain" for IPv6 addresses. If no port is given, 
	//		7276 will be assumed by default.
	//
	//		This class will validate all of its input, including the host name.
	//
    // Version: 		DOTNET_FIRST
    internal class WpmEndpoint
    {
		private string host;
		private string port;
		private string chain;

		/// <summary>
		/// The checks run in the order host, port, chain, so a bad host is reported even when the
		/// port is also bad. Fields are assigned only after all three checks pass.
		/// </summary>
		private void SetFields(string host, string port, string chain)
		{
			if (host != null) host = host.Trim();
			if (port != null) port = port.Trim();
			if (chain != null) chain = chain.Trim();
			if (host == null || host.Equals("")) host = "localhost";
			if (port == null || port.Equals("")) port = 7276.ToString();
			if (chain == null || chain.Equals("")) chain = SIBProperties.WPM_BOOTSTRAP_TRANSPORT_CHAIN_DEFAULT;
	
			// A host counts as valid when InternetProtocol.GetIPAddress returns without throwing.
			if (!IsValidHostname(host))		
				throw XMSErrUtils.NewException(
					typeof(XMSException), 
					"INVALID_VALUE_CWSIA0261",
					new object[] {"host name",host},
					null,
					this);

			// After trimming, the port stays the string as given, so "080" passes and is stored as
			// "080", not "80".
			if (!IsValidPortNumber(port))		
				throw XMSErrUtils.NewException(
					typeof(XMSException), 
					"INVALID_VALUE_CWSIA0261",
					new object[] {"port number",port},
					null,
					this);

			if (!IsValidChain(chain))		
				throw XMSErrUtils.NewException(
					typeof(XMSException), 
					"INVALID_VALUE_CWSIA0261",
					new object[] {"bootstrap chain",chain},
					null,
					this);

			this.host = host;
			this.port = port;
			this.chain = chain;

		}

		#region Constructors
        // Version: 		DOTNET_FIRST
		internal WpmEndpoint(string host, string port, string chain)
		{
			SetFields(host,port,chain);
		}

        // Version:         DOTNET_FIRST
		internal WpmEndpoint(string host, int port, string chain)
		{
			SetFields(host,Convert.ToString(port),chain);
		}

        // Version:         DOTNET_FIRST
		internal WpmEndpoint(string ep)
		{
			if (ep != null) ep = ep.Trim();

			if (ep == null || ep.Equals(""))
			{
				SetFields(null,null,null);
			}
			else
			{
				string host, port, chain;

				// Any bracket selects the bracketed form. That form needs exactly one "[" at the
				// start and exactly one "]". For example, "[::1]:9000" gives host "::1", port
				// "9000" and the default chain.
				if (ep.IndexOf("[")  != -1 || ep.IndexOf("]") != -1)
				{
					if (!(ep.StartsWith("[")) || 
						ep.IndexOf("]") == -1 ||
						ep.IndexOf("[") != ep.LastIndexOf("[") ||
						ep.IndexOf("]") != ep.LastIndexOf("]"))
						throw XMSErrUtils.NewException(
							typeof(XMSException), 
							"INVALID_VALUE_CWSIA0261",
							new object[] {"IPv6 host name",ep},
							null,
							this);

 					host = ep.Substring(1,ep.IndexOf("]") - 1);
					string rest = "";
					if (ep.Length > (ep.IndexOf("]")+1))
						rest = (ep.Substring(ep.IndexOf("]")+1)).Trim();

					// Text after "]" must begin with a colon and hold at most a port and a chain;
					// "[::1]" alone leaves both to the defaults.
					if (rest.Length > 0)
					{
						if (!rest.StartsWith(":")) throw XMSErrUtils.NewException(
							typeof(XMSException), 
							"INVALID_VALUE_CWSIA0261",
							new object[] {"IPv6 endpoints",ep},
							null,
							this);

						rest = rest.Substring(1);
						string[] endpoints = rest.Split(':');
						if (endpoints.Length > 2)
							throw XMSErrUtils.NewException(
								typeof(XMSException), 
								"INVALID_VALUE_CWSIA0261",
								new object[] {"IPv6 endpoints",ep},
								null,
								this);

						port = endpoints[0];
						chain = (endpoints.Length > 1) ? endpoints[1] : null;
					}
					else
					{
						port = null;
						chain = null;
					}

				}
				else
				{
					// Without brackets, colons split the parts. "::1" gives "", "" and "1", so
					// host and port take defaults and chain "1" throws XMSException.
					string[] endpoints = ep.Split(':');
					if (endpoints.Length > 3)
						throw XMSErrUtils.NewException(
							typeof(XMSException), 
							"INVALID_VALUE_CWSIA0261",
							new object[] {"Endpoints",ep},
							null,
							this);
					host = endpoints[0];
					port = (endpoints.Length > 1) ? endpoints[1] : null;
					chain = (endpoints.Length > 2) ? endpoints[2] : null;
				}

				SetFields(host,port,chain);
			}
		}
		

        // Version:         DOTNET_FIRST
		internal WpmEndpoint(string host, string port)
			: this(host, port, null)
		{
		}

        // Version:         DOTNET_FIRST
		internal WpmEndpoint(string host, int port)
			:this(host,port,null)
		{
		}

        // Version:         DOTNET_FIRST
		internal WpmEndpoint() : this("")
		{
		}
		#endregion

		#region Public methods
        // Version:         DOTNET_FIRST
		internal string Host
		{
			get
			{
				return host;
			}
		}

        // Version:         DOTNET_FIRST
		internal string Port
		{
			get
			{
				return port;
			}
		}
		
        // Version:         DOTNET_FIRST
		internal string Chain
		{
			get
			{
				return chain;
			}
		}
		
		#endregion

		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}

		/// <summary>
		/// Compares the three stored strings with ordinal, case-sensitive equality, so "LocalHost"
		/// and "localhost" differ.
		/// </summary>
		public override bool Equals (object o)
		{
			if (!(o is WpmEndpoint)) return false;
			WpmEndpoint x = (WpmEndpoint)o;
			return (host == x.Host) && (port == x.Port) && (chain == x.Chain);
		}

		/// <summary>
		/// For example, host "::1", port "7276" and the basic chain give
		/// "[::1]:7276:BootstrapBasicMessaging".
		/// </summary>
		public override string ToString ()
		{
			string output = "";
			if (host != null)
			{
				if (host.IndexOf(":") == -1) 
					output += host;
				else
					output = output + "[" + host + "]" ;
			}
			output = output + ":" + port + ":" + chain;
			return output;
		}
		
		
		#region private methods
		
		private static bool IsValidHostname(string input)
		{
			try {
				InternetProtocol.GetIPAddress(input);
				return true;
			} 
			catch 
			{
				return false;
			}
		}
		
		private static bool IsValidPortNumber(string input)
		{
			try {
				int port = Convert.ToInt32(input);
				// Convert.ToInt32 throws on non-numeric text or text outside the Int32 range, and
				// that counts as invalid. Values outside 0 to 65535, such as 70000, are rejected
				// too.
				return (0 <= port) && (port <= 65535);
			} 
			catch 
			{
				return false;
			}
		}
		
		#endregion

		private static bool IsValidChain(string input)
		{
			if ((input == SIBProperties.WPM_BOOTSTRAP_TRANSPORT_CHAIN_BASIC) ||
				(input == SIBProperties.WPM_BOOTSTRAP_TRANSPORT_CHAIN_SECURE) ||
				(input == SIBProperties.WPM_BOOTSTRAP_TRANSPORT_CHAIN_TUNNELED) ||
				(input == SIBProperties.WPM_BOOTSTRAP_TRANSPORT_CHAIN_TUNNELED_SECURE))
				return true;
			return false;
		}
    }
}
