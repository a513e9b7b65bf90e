using System;
using System.Collections;
using System.Reflection;

namespace IBM.XMS
{
	/// <summary>
	/// This class is used to lookup Administered objects, such as ConnectionFactory and Destination
	/// objects, which may have been placed in a name space, such as an LDAP server. 
	/// 
	/// <p>Note that this class is implemented using the classes: IBM.XMS.Admin.InitialContext, and 
	/// IBM.XMS.Admin.InitialContextFactory. If you specify the initial context URL on creation, then 
	/// the InitialContextFactory will determine the correct IBM.XMS.Admin.InitialContext to use. If
	/// you do not specify a URL on creation, then you can use the
	/// InitialContext.AddToEnvironment() to add to the environment so that a URL can be specified
	/// at a later stage.
	/// Using the Admin version allows for the dynamic loading of an implementation of the Admin.InitialContext
	/// class.</p>
	/// <p>Here's a code sample for how to use this class:<br>
	/// <b>Hashtable environment = new Hashtable();<br>
	/// environment.Add(XMSC.WMQ_HOST, "hostname");<br>
	/// environment.Add(XMSC.WMQ_PORT, 1414);<br>
	/// environment.Add(XMSC.WMQ_CHANNEL, "CHANNELNAME");<br>
	/// environment.Add(XMSC.WMQ_QMANAGER, "QUEUEMANAGERNAME");<br>
	/// InitialContext ctx = new InitialContext(environment);<br>
	/// ctx.Close();</b></p>
	/// <p>Here's a code sample for how to use this class, but with the URL specified as an environment
	/// parameter so that a the LDAP server is used:<br>
	/// <b>Hashtable environment = new Hashtable();<br>
	/// environment.Add(XMSC.WMQ_HOST, "hostname");<br>
	/// environment.Add(XMSC.WMQ_PORT, 1414);<br>
	/// environment.Add(XMSC.WMQ_CHANNEL, "CHANNELNAME");<br>
	/// environment.Add(XMSC.WMQ_QMANAGER, "QUEUEMANAGERNAME");<br>
	/// environment.Add(XMSC.XMSC_IC_URL, "LDAP://ldaphost:389/");<br>
	/// InitialContext ctx = new InitialContext(environment);<br>
	/// ctx.Close();</b></p>
	/// </summary>
	public class InitialContext: IContext
	{
	  /// <summary>
	  /// These are recognised URL prefixes for the directory location given under XMSC_IC_URL.
	  /// </summary>
	  public const String FILE_URL_PREFIX = "file://";
	  public const String LDAP_URL_PREFIX = "LDAP://";
	  public const String HTTP_URL_PREFIX = "http://";
	  public const String COSNAMING_URL_PREFIX = "cosnaming://";
	  public const String WEBSERVICES_URL_PREFIX = "wsvc://";

	  /// <summary>
	  /// These name the admin assembly and factory type that pick the directory implementation from
	  /// the URL.
	  /// </summary>
	  private const String INITIAL_CONTEXT_ASSEMBLY = "IBM.XMS.Admin";
	  private const String INITIAL_CONTEXT_FACTORY_CLASSNAME = "IBM.XMS.Admin.InitialContextFactory";

	  /// <summary>
	  /// This stays null until an environment containing XMSC_IC_URL has been supplied. Until then,
	  /// Lookup throws.
	  /// </summary>
	  private IContext context = null;
	  protected Hashtable env = new Hashtable();

	  protected InitialContext()
	  {
	  }

	  /// <summary>
	  /// A null map leaves the empty default environment in place and creates no context.
	  /// </summary>
	  public InitialContext(Hashtable env)
	  {
		if (env != null){
		  this.env = env;
		  GetInitialContext();
		}
	  }

	  /// <summary>
	  /// Only changing XMSC_IC_URL rebuilds the context. Any other property is stored and takes
	  /// effect on the next rebuild. The method returns the previous value, which is null if the
	  /// property was not set.
	  /// </summary>
	  public Object AddToEnvironment(String propName, Object propVal)
	  {
		Object prevVal = env[propName];
		env[propName] = propVal;
		
    		if (propName == "XMSC_IC_URL")
        		GetInitialContext();

		return prevVal;
	  }

	  /// <summary>
	  /// Removing XMSC_IC_URL leaves the current context in use.
	  /// </summary>
	  public Object RemoveFromEnvironment(String propName)
	  {
		Object prevVal = env[propName];
		env.Remove(propName);
		return prevVal;
	  }

	  public Hashtable Environment
	  {
		get {return env;}
	  }

	  /// <summary>
	  /// Lookups are delegated to the directory chosen by the URL. Without a context, this throws
	  /// IllegalStateException, reporting the current XMSC_IC_URL value.
	  /// </summary>
	  public virtual Object Lookup(String name)
	  {
		if (context != null){
		  return context.Lookup(name);
		}
		else
            throw XMSFactoryFactory.CreateXMSAPIException(typeof(IllegalStateException),
									  "NO_INITIAL_CONTEXT_URL_XMSAP0002",
									  new Object[]{"XMSC_IC_URL",env["XMSC_IC_URL"]},
									  this, null, null);
	  } 

	  /// <summary>
	  /// This closes any underlying context and then empties the environment, so a new URL must be
	  /// added before the next rebuild.
	  /// </summary>
	  public virtual void Close()
	  {
		if (context != null)
		  context.Close();

		env.Clear();
	  }

	  /// <summary>
	  /// The factory is called only when a URL key is present. Otherwise the existing context field
	  /// is returned unchanged.
	  /// </summary>
	  private IContext GetInitialContext()
	  {
		try
        {
		  if (env != null && env.ContainsKey("XMSC_IC_URL"))
          {
			  context = Admin.InitialContextFactory.GetInitialContext(env);
		  }
		}
	    catch (TargetInvocationException tie)
      {
		  // The reflection wrapper is unwrapped, so the real creation failure becomes the linked
		  // cause alongside the URL.
		  throw XMSFactoryFactory.CreateXMSAPIException(typeof(XMSException),
						  "UNABLE_TO_CREATE_INITIALCONTEXT_XMSAP0001",
						  new Object[]{env["XMSC_IC_URL"]}, this, tie.InnerException, null);
	    }
		return context;
	  }
    }
}
