using System;
using System.Net;
using IBM.XMS;
using IBM.WMQ;

namespace IBM.XMS.Util
{
  public sealed class InternetProtocol
  {
    private InternetProtocol() { }

    /// <summary>
    /// Returns an IP address based on a specified string. This could be
    /// either an IP address in dotted-quad notation or a hostname that
    /// can resolve to such an address.<BR />
    /// </summary>
    /// <param name="address">the address string.</param>
    public static IPAddress GetIPAddress(string address)
    {
      IPAddress addr=null;
      try
      {
        try
        {
          // If this goes off without a hitch, the supplied address is an
          // IP address.
          addr = IPAddress.Parse(address);
        }
        catch(Exception)
        {
          IPHostEntry entry = null;
          try
          {
            // Reached only when parsing fails, so literal addresses never cause a DNS lookup.
            entry = Dns.GetHostEntry(address);
          }
          catch(Exception)
          {
            throw;  // Couldnt resolve a host with the supplied hostname.
          }
          // If we find a suitable address, return the very first one.
          if (entry != null && entry.AddressList.Length != 0)
          { 
            // The first resolved address is taken. It may be IPv4 or IPv6, depending on the
            // resolver's order.
            addr = entry.AddressList[0];;
          }
          else
          {
            // A name that resolves to no addresses is reported as a bare exception.
            throw new Exception();
          }
        }
      }
      catch(Exception)
      {
        // Failures propagate unchanged to the caller.
        throw;
      }

      return addr;
    }
  }
}
