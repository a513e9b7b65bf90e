/*
 * Holds one handle factory, built once by reflection from a configured type name in the static
 * constructor. The Instance getter returns it, or throws the exception stored when construction
 * failed.
 */
using System;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP
{
  public abstract class JsMessageHandleFactory
  {
    private static readonly TraceComponent tc =
      Tr.Register(typeof(JsMessageHandleFactory), MFPTraceConstants.MSG_GROUP, MFPTraceConstants.MSG_BUNDLE);

    private static JsMessageHandleFactory instance;

    private static System.Exception createException = null;

    public static JsMessageHandleFactory Instance
    {
      get 
      {
        // When creation failed, instance stays null and the saved exception is thrown on every
        // read of Instance.
        if(instance == null)
          throw createException;
        else
          return instance; 
      }
    }
    
    private static void CreateFactoryInstance()
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CreateFactoryInstance");
        
      try
      {
        instance = (JsMessageHandleFactory) Activator.CreateInstance(Type.GetType(MfpConstants.JS_JMS_MESSAGE_HANDLE_FACTORY_CLASS));
      }
      catch (System.Exception e)
      {
        FFDCFilter.ProcessException(e, 
          "IBM.XMS.Formats.MFP.JsMessageHandleFactory.CreateFactoryInstance",
          "XMS_MFP_37");
        Tr.Error(tc, "UNABLE_TO_CREATE_HANDLEFACTORY_CWSIF0031", e);
        if(tc.DebugEnabled)
            Tr.Exception(tc, e);
        // Rethrown so the static constructor can keep it in createException.
        throw;
      }
      if (tc.EntryEnabled)
        Tr.Exit(tc, "CreateFactoryInstance");
    }
    
    public abstract JsMessageHandle CreateJsMessageHandle(SIBUuid8 uuid, long value);    
    
    static JsMessageHandleFactory()
    {      
      if (tc.DebugEnabled)
        Tr.Debug(tc, "@(#) 1.7 clients/dotnetclient/src/code/Formats/Mfp/Api/JsMessageHandleFactory.cs, netClient, nn00");

      // Catching here keeps the failure out of type initialisation, so it surfaces later through
      // Instance instead.
      try
      {
        CreateFactoryInstance();
      }
      catch (Exception e)
      {
        createException = e;
      }
    }    
  }
}
