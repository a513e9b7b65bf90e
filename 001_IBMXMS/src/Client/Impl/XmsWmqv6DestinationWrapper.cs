/*
 * Creates a destination by calling, through reflection, a static method of
 * IBM.XMS.Admin.Objects.WmqXmsFactory in this same assembly. The caller argument names the method,
 * which must be public and static and take two strings. That method receives libName and name, and
 * its result is cast to IDestination.
 */
using System;

using IBM.XMS;
using IBM.XMS.Client;
using IBM.XMS.Client.Impl;
using IBM.XMS.Provider;
using IBM.XMS.Util;
using System.Reflection;

namespace IBM.XMS.Client.Impl
{
  /// This class provides an interface by which 
  /// a destination can be created using v6 provider library
  /// classes.
  /// 
  public class XmsWmqv6DestinationWrapper
  {
    private static readonly TraceComponent tc = Tr.Register(typeof(XmsWmqv6DestinationWrapper), "XmsClientImpl", "amqmxmsstd.NLS.CWSMQMessages");
    public XmsWmqv6DestinationWrapper()
    {

    }
            


    public static IDestination GetXmsWmqV6Destination(string libName, string name, string caller)
    {
        IDestination retDest = null;
        if (tc.EntryEnabled)
            Tr.Entry(tc, "GetXmsWmqV6Destination(String,String)");
        Type[] paramTypes = new Type[2];
        paramTypes[0] = typeof(System.String);
        paramTypes[1] = typeof(System.String);
        try
        {
            // The admin objects are built into this assembly (amqmxmsstd).
            Assembly assembly = typeof(XmsWmqv6DestinationWrapper).Assembly;

            
            string clsName = "IBM.XMS.Admin.Objects.WmqXmsFactory";

            // Passing true makes a missing factory type throw TypeLoadException instead of
            // returning null.
            Type type = assembly.GetType(clsName, true);

            
            System.Reflection.MethodInfo method = type.GetMethod(caller, paramTypes);
            
            object[] args = new object[2];
            args[0] = libName;
            args[1] = name;
            // A null target works only because the method is static. An exception thrown inside it
            // reaches the caller wrapped in a TargetInvocationException.
            retDest = (IDestination)method.Invoke(null, args);
        }
        catch (Exception e)
        {
            if (tc.DebugEnabled)
                Tr.Exception(tc, e);
            // Every failure is traced when debug is on and then rethrown with its stack trace
            // intact.
            throw;
        }
        finally
        {
            if (tc.EntryEnabled)
                Tr.Exit(tc, "GetXmsWmqV6Destination(String,String)");
        }

        return retDest;
    }



  }
}
