/*
 * Turns a resource key and arguments into message text: the resource string is formatted with the
 * arguments, then the strings under the key's ".explanation" and ".useraction" suffixes follow on
 * their own lines. GetString falls back to the key itself and traces the miss, so a missing
 * resource yields readable text. Hashtable arguments replace positional formatting, and a format
 * needing more arguments than given is retried with placeholder text. The last texts are kept in
 * instance fields that each call overwrites.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Resources;
using System.Reflection;

using IBM.XMS.NLS;

namespace IBM.XMS.Util
{
  /// <summary>
  /// Helper class to deal with NLS strings and exceptions.
  /// </summary>
  public class NLSHelper
  {
    /// <summary>
    /// Created on the first failed lookup rather than at construction.
    /// </summary>
    TraceComponent tc;
    private ResourceManager resMgr_;
    private string unformattedMsg;
    private string explanationMsg;
    private string useractionMsg;
    private static ResourceManager localResMgr_ = ResourceHelper.GetResourceManager("amqmxmsstd.NLS.CWSIUMessages");
    public NLSHelper(Type resourceSource)
    {
      this.resMgr_ = new ResourceManager(resourceSource);
    }

    public NLSHelper(string baseName)
    {
      this.resMgr_ = ResourceHelper.GetResourceManager(baseName);
    }

    public NLSHelper(string baseName, ref Assembly messageAssembly)
    {
      this.resMgr_ = ResourceHelper.GetResourceManager(baseName, messageAssembly);
    }

    private string GetString(ResourceManager resMgr, string name)
    {
      Exception e = null;
      CultureInfo ci = null;
      try
      {
        // A null culture makes the ResourceManager use the current UI culture.
        string unformattedMsg = resMgr.GetString(name, ci);
        if (unformattedMsg != null)
          return unformattedMsg;
      }
      catch (Exception ex) { e = ex; };

      if(tc == null) tc=new TraceComponent("NLSHelper", "XmsUtil", null);

      if (e != null) Tr.Exception(tc, e);

      Tr.Event(tc, "Could not produce a message with the key " + name);
      return name;
    }

    public string FormatResString(string name, params object[] args)
    {
      string msg = null;
      try
      {
        unformattedMsg = GetString(resMgr_, name);
        if (unformattedMsg != null)
        {
          System.Text.StringBuilder tempMsg = new System.Text.StringBuilder();
          if (args != null)
          {
            bool hasHashTable = false;
            foreach (object arg in args)
            {
              // When any argument is a Hashtable, the message is appended unformatted, followed by
              // each non-null key immediately followed by its value, and other arguments are
              // ignored; two Hashtables put the message text in twice.
              if (arg is Hashtable)
              {
                hasHashTable = true;
                tempMsg.Append(unformattedMsg);
                foreach (object key in ((Hashtable)arg).Keys)
                {
                  if (key != null)
                  {
                    tempMsg.Append(key.ToString());
                    tempMsg.Append(((Hashtable)arg)[key]);
                  }
                }
              }
            }

            if (hasHashTable == false)
              tempMsg.Append(String.Format(unformattedMsg, args));
          }
          else
          {
            tempMsg.Append(unformattedMsg);
          }

          // Looking at the explanation key of the Message passed.
          // If it is not found the key name itself is returned.
          //
          explanationMsg = GetString(resMgr_, name+".explanation");

          // Looking at the useraction key of the Message passed.
          // If it is not found the key name itself is returned.
          useractionMsg = GetString(resMgr_, name+".useraction");

          // if the explanation message is not null then append to the recon msg.
          //
          if (explanationMsg != null)
          {
            string checkExplanation = explanationMsg.Trim();

            // The looked-up text is itself a key here, so it is replaced by the shared bundle's
            // string, or by the trimmed key if that lookup also fails.
            if (checkExplanation.StartsWith("CMSG"))
              explanationMsg = GetString(NLSHelper.localResMgr_, checkExplanation);

            tempMsg.Append(Environment.NewLine + explanationMsg);
          }

          // if the useraction message is not null then, retrieve it and append it.
          //
          if (useractionMsg != null)
          {
            string checkUseraction = useractionMsg.Trim();

            if (checkUseraction.StartsWith("CMSG"))
              useractionMsg = GetString(NLSHelper.localResMgr_, checkUseraction);

            tempMsg.Append(Environment.NewLine + useractionMsg);
          }

          msg = tempMsg.ToString();
        }
      }
      catch (FormatException)
      {
        // A format string asking for more arguments than given throws; each retry adds one
        // "<unknown>", so "{0} {1}" with one argument is rebuilt with "<unknown>" for {1}. The
        // Length check stops retrying once ten arguments are reached and rethrows.
        if (args != null && args.Length < 10)
        {
          ArrayList al = new ArrayList(args);
          al.Add("<unknown>");
          msg = FormatResString(name, al.ToArray());
        }
        else
          throw;
      }

      return msg;
    }

    public static Exception CreateException(string message, Hashtable inserts)
    {
      // Builds an XMSException through ExceptionHelper, passing the inserts as the single argument
      // and a helper bound to the CWSMQMessages resource set.
      return ExceptionHelper.Create(typeof(XMSException), message, new object[] { inserts },
        new NLSHelper("amqmxmsstd.NLS.CWSMQMessages"), null);
    }
  }
}
