/*
 * Sends every trace call from the channel code to two sinks. The first is the XMS trace adapter,
 * reached through a per-class trace component registered at construction. The second is one shared
 * System.Diagnostics TraceSource, whose config-file attributes also configure the XMS adapter. The
 * static constructor captures the assembly version and level for the trace header, applies the
 * current configuration, and watches the application config file so that an edit reapplies it
 * without a restart. Entry and Exit keep a per-thread nesting count in a shared, locked table, and
 * that count decides which levels reach the TraceSource as Start and Stop events. Message and
 * exception events are written as XML trace records, with activity IDs carried across messages.
 */
using System;
using System.Collections; 
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Reflection;
namespace IBM.XMS.WCF
{
  public class TraceHelper
  {
    /// <summary>
    /// Only the presence of this variable is tested, in UpdateXmsTraceConfig. Any value switches on
    /// the default XMS specification when the config file gives none.
    /// </summary>
    private const String TRACE_ENABLE_ENVVAR = "WCF_TRACE_ON";
    /// <summary>
    /// Name of the shared TraceSource, so a source element in the system.diagnostics config section
    /// must carry this name. It is also written as the Source element of every XML trace record.
    /// </summary>
    private const String TRACE_SOURCE_NAME = "IBM.XMS.WCF";
    private const String TRACE_PRODUCT_NAME = "IBM MQ Custom Channel for Windows Communication Foundation";
    private const String TRACE_FILE_BASE_NAME = "wcf";
    private const String FFDC_FILE_BASE_NAME = "wcfffdc";
    private const String RES_ROOT = "IBM.XMS.WCF.NLS.WCFCHMessages";
    private const String GROUP = "WCFComms";
    /// <summary>
    /// Appended after the method signature to build the index string of exit, catch and finally
    /// traces; for example, "Open" with code point 3 gives "Open codePoint=3".
    /// </summary>
    private const String EXIT_INDEX = " codePoint=";
    private const String CATCH_ANY  = "  Catch Any Exception";
    private static string wcfAssemblyVersion_ = "Unknown";
    private static string cmvcAssemblyLevel_ = "Unknown";
    private static WcfXmsTraceSource wcfTraceSource_;
    /// <summary>
    /// Last write time of the config file as of the last applied configuration. OnConfigFileChanged
    /// reloads only when the file's time differs, so several watcher events for one save cause a
    /// single reload.
    /// </summary>
    private static DateTime configFileLastChange_;
    private static string configFileName_;			//config file name
    /// <summary>
    /// Kept in a static field so the watcher stays referenced for the life of the process and keeps
    /// raising events.
    /// </summary>
    private static FileSystemWatcher fsw_;
    private readonly IBM.XMS.Util.TraceComponent tc_;
    /// <summary>
    /// Maps each Thread object to its current Entry nesting count, stored as a boxed int. Every
    /// read and update happens under a lock on this table, because Hashtable allows only one writer
    /// at a time.
    /// </summary>
    static Hashtable traceDepths = new Hashtable();
    /// <summary>
    /// Start and Stop events reach the TraceSource only while the calling thread's depth is at or
    /// below this limit. Depth is at least 1 inside Entry, so with 0 no Entry writes a Start event.
    /// With 2, a call nested three deep would be skipped while its two callers are traced.
    /// </summary>
    private const int DEPTH_OF_ENTRIES_TO_TRACE = 0;
    /// <summary>
    /// Recomputed from the TraceSource switch on each configuration load. These flags let
    /// EntryEnabled and DebugEnabled report true when only the WCF source, not the XMS component,
    /// is tracing.
    /// </summary>
    private static bool wcfEntryTraceEnabled = false;
    private static bool wcfDebugTraceEnabled = false;
    internal const String DUMMY_PROBEID = "????????";
    /// <summary>
    /// Order matters here. The file base names and the header go to the XMS adapter before the
    /// first configuration is loaded into it, and the TraceSource must exist before
    /// UpdateXmsTraceConfig reads its attributes.
    /// </summary>
    static TraceHelper()
    {
      Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
      object[] attribVer = thisExe.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
      if ((attribVer != null) && (attribVer.Length > 0))
      {
        string version = ((AssemblyInformationalVersionAttribute)attribVer[0]).InformationalVersion;
        if (version != null)
        {
          version = version.Trim();
          if ((version.Length > 0) && (!version.Equals("0.0.0.0")))
          {
            wcfAssemblyVersion_ = version;
          }
        }
      }
      object[] attribDesc = thisExe.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
      if ((attribDesc != null) && (attribDesc.Length > 0))
      {
        string desc = ((AssemblyDescriptionAttribute)attribDesc[0]).Description;
        if (desc != null)
        {
          desc = desc.Trim();
          if (desc.Length > 0)
          {
            cmvcAssemblyLevel_ = desc;
          }
        }
      }
      // Initialize non-program specific data.
      IBM.XMS.Util.XMSTraceAdapter.TraceFileBaseName = TRACE_FILE_BASE_NAME;
      IBM.XMS.Util.XMSTraceAdapter.FFDCFileBaseName = FFDC_FILE_BASE_NAME;
      IBM.XMS.Util.XMSTraceAdapter.RegisterExternalTraceHeader(new WcfXmsTraceHeader());
      wcfTraceSource_ = new WcfXmsTraceSource(TRACE_SOURCE_NAME);
      try
      {
        UpdateXmsTraceConfig(wcfTraceSource_);
      }
      catch (Exception)
      {
        // a bad trace setting leaves tracing off, as a bad reload does
      }
      // If the config file path is absent or its folder cannot be watched, the exception is
      // swallowed and no watcher exists. Later config edits then take effect only in a new
      // process.
      try
      {
        configFileName_ = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
        FileInfo f = new FileInfo(configFileName_);
        // Recording the current write time first means a watcher event for an unchanged file does
        // not cause a reload.
        configFileLastChange_ = f.LastWriteTime;
        fsw_ = new FileSystemWatcher();
        fsw_.Path = Path.GetDirectoryName(configFileName_);
        fsw_.Filter = Path.GetFileName(configFileName_);
        // Watching file names as well as write times lets a delete, create or rename of the config
        // file also reach OnConfigFileChanged.
        fsw_.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName;
        fsw_.Changed += new FileSystemEventHandler(OnConfigFileChanged);
        fsw_.Created += new FileSystemEventHandler(OnConfigFileChanged);
        fsw_.Deleted += new FileSystemEventHandler(OnConfigFileChanged);
        fsw_.Renamed += new RenamedEventHandler(OnConfigFileRenamed);
        fsw_.EnableRaisingEvents = true;
      }
      catch (Exception)
      {
        // unable to set up config file watch.  Do nothing
      }
    }

    /// <summary>
    /// Registers the given class with the XMS trace system under the WCFComms group, with the NLS
    /// resource assembly as the message source. Each using class keeps its own instance, while the
    /// TraceSource and the depth table are shared.
    /// </summary>
    public TraceHelper(Type className)
    {
      System.Reflection.Assembly resAssembly = NLS.ResourceHelper.Assembly;
      tc_ = IBM.XMS.Util.Tr.Register(className, GROUP, RES_ROOT, ref resAssembly);
    }
    public IBM.XMS.Util.TraceComponent TcInstance
    {
      get { return tc_; }
    }
    /// <summary>
    /// True when either the XMS component or the shared TraceSource admits entry and exit events;
    /// false only when both are off.
    /// </summary>
    public bool EntryEnabled 
    {
      get { return (tc_.EntryEnabled || WCFEntryEnabled); }
    }

    public bool DebugEnabled
    {
      get { return (tc_.DebugEnabled || WCFDebugEnabled); }
    }
    private bool WCFEntryEnabled
    {
      get { return wcfEntryTraceEnabled; }
    }

    private bool WCFDebugEnabled
    {
      get { return wcfDebugTraceEnabled; }
    }

    /// <summary>
    /// The XMS entry trace depends only on the component's flag, but the depth count below is
    /// updated on every call. Entry and Exit must therefore be paired on the same thread to keep
    /// the counts right.
    /// </summary>
    public void Entry(String methodSignature)
    {
      if (tc_.EntryEnabled)
      {
        IBM.XMS.Util.Tr.Entry(tc_, methodSignature);
      }
      lock (traceDepths)
      {
        // A thread with no entry yet gets depth 1. Otherwise the stored value is unboxed,
        // incremented and added back after removal, because Hashtable.Add throws on an existing
        // key.
        object o = traceDepths[Thread.CurrentThread];
        if (o != null)
        {
          o = ((int)o) + 1;
          traceDepths.Remove(Thread.CurrentThread);
        }
        else
        {
          o = 1;
        }
        traceDepths.Add(Thread.CurrentThread, o);
        if ((int)o <= DEPTH_OF_ENTRIES_TO_TRACE)
        {
          wcfTraceSource_.TraceEvent(TraceEventType.Start, 0, methodSignature);
	        wcfTraceSource_.Flush();
        }
      }
    }
    
    /// <summary>
    /// Works like the other Entry overload, but the arguments go to the XMS trace. Within the depth
    /// limit they are also sent both as format arguments of the Start event and as a separate data
    /// event.
    /// </summary>
    public void Entry(String methodSignature, params Object[] objs)
    {
      if (tc_.EntryEnabled)
      {
        IBM.XMS.Util.Tr.Entry(tc_, methodSignature, objs);
      }
      lock (traceDepths)
      {
        object o = traceDepths[Thread.CurrentThread];
        if (o != null)
        {
          o = ((int)o) + 1;
          traceDepths.Remove(Thread.CurrentThread);
        }
        else
        {
          o = 1;
        }
        traceDepths.Add(Thread.CurrentThread, o);
        if ((int)o <= DEPTH_OF_ENTRIES_TO_TRACE)
        {
          // methodSignature is used as a format string here, so any braces in it are treated as
          // placeholders for objs.
          wcfTraceSource_.TraceEvent(TraceEventType.Start, 0, methodSignature, objs);
          wcfTraceSource_.TraceData(TraceEventType.Information, 0, objs);
  	      wcfTraceSource_.Flush();
        }
      }
    }

    /// <summary>
    /// Exit with a code point. The index string, for example "Send codePoint=2", goes to both
    /// sinks.
    /// </summary>
    public void Exit(String methodSignature, int codePoint)
    {
      String Index = methodSignature + EXIT_INDEX + Convert.ToString(codePoint);
      if (tc_.EntryEnabled)
      {
        IBM.XMS.Util.Tr.Exit(tc_, Index);
      }
      lock (traceDepths)
      {
        // A thread that never called Entry has no count and the table is left untouched. Otherwise
        // the Stop check uses the depth before decrementing, so it matches the level at which the
        // paired Entry was counted.
        object o = traceDepths[Thread.CurrentThread];
        if (o != null)
        {
          if ((int)o <= DEPTH_OF_ENTRIES_TO_TRACE)
          {
            wcfTraceSource_.TraceEvent(TraceEventType.Stop, 0, Index);
	          wcfTraceSource_.Flush();
          }
          o = ((int)o) - 1;
          traceDepths.Remove(Thread.CurrentThread);
          traceDepths.Add(Thread.CurrentThread, o);
        }
      }
    }
    
    /// <summary>
    /// Same as the code-point form, but the index ends with the bare "codePoint=" text.
    /// </summary>
    public void Exit(String methodSignature)
    {
      String Index = methodSignature + EXIT_INDEX;
      if (tc_.EntryEnabled)
      {
        IBM.XMS.Util.Tr.Exit(tc_, Index);
      }
      lock (traceDepths)
      {
        object o = traceDepths[Thread.CurrentThread];
        if (o != null)
        {
          if ((int)o <= DEPTH_OF_ENTRIES_TO_TRACE)
          {
            wcfTraceSource_.TraceEvent(TraceEventType.Stop, 0, Index);
	          wcfTraceSource_.Flush();
          }
          o = ((int)o) - 1;
          traceDepths.Remove(Thread.CurrentThread);
          traceDepths.Add(Thread.CurrentThread, o);
        }
      }
    }
    
    /// <summary>
    /// The return value is wrapped in a one-element array and sent to the XMS exit trace. Within
    /// the depth limit it is also logged as Stop format arguments and as a data event.
    /// </summary>
    public void Exit(String methodSignature, object returnValue, int codePoint)
    {
      String Index = methodSignature + EXIT_INDEX + Convert.ToString(codePoint);
      if (tc_.EntryEnabled)
      {
        Object[] obj = { returnValue };
        IBM.XMS.Util.Tr.Exit(tc_, Index, obj);
      }
      lock (traceDepths)
      {
        object o = traceDepths[Thread.CurrentThread];
        if (o != null)
        {
          if ((int)o <= DEPTH_OF_ENTRIES_TO_TRACE)
          {
            Object[] obj = { returnValue };
            wcfTraceSource_.TraceEvent(TraceEventType.Stop, 0, Index, obj);
            wcfTraceSource_.TraceData(TraceEventType.Information, 0, obj);
  	        wcfTraceSource_.Flush();
          }
          o = ((int)o) - 1;
          traceDepths.Remove(Thread.CurrentThread);
          traceDepths.Add(Thread.CurrentThread, o);
        }
      }
    }
    
    public void Exit(String methodSignature, object returnValue)
    {
      String Index = methodSignature + EXIT_INDEX;
      if (tc_.EntryEnabled)
      {
        Object[] obj = { returnValue };
        IBM.XMS.Util.Tr.Exit(tc_, Index, obj);
      }
      lock (traceDepths)
      {
        object o = traceDepths[Thread.CurrentThread];
        if (o != null)
        {
          if ((int)o <= DEPTH_OF_ENTRIES_TO_TRACE)
          {
            Object[] obj = { returnValue };
            wcfTraceSource_.TraceEvent(TraceEventType.Stop, 0, Index, obj);
            wcfTraceSource_.TraceData(TraceEventType.Information, 0, obj);
  	        wcfTraceSource_.Flush();
          }
          o = ((int)o) - 1;
          traceDepths.Remove(Thread.CurrentThread);
          traceDepths.Add(Thread.CurrentThread, o);
        }
      }
    }
    
    /// <summary>
    /// Records a catch that has no exception object. Unlike Entry and Exit, the Error event goes to
    /// the TraceSource on every call regardless of depth, carrying only the method signature. The
    /// XMS debug line adds the code point and the catch marker.
    /// </summary>
    public void catchBlock(String methodSignature, int codePoint)
    {
      String Index = methodSignature + EXIT_INDEX + Convert.ToString(codePoint) + CATCH_ANY;
      if (tc_.DebugEnabled)
      {
        IBM.XMS.Util.Tr.Debug(tc_, Index);
      }
      wcfTraceSource_.TraceEvent(TraceEventType.Error, 0, methodSignature);
      wcfTraceSource_.Flush();
    }
    
    /// <summary>
    /// The exception goes to the XMS debug trace and, through WcfException, into an XML record
    /// whose method name is the index string, for example "Receive codePoint=4".
    /// </summary>
    public void catchBlock(String methodSignature, Exception e, int codePoint)
    {
      String Index = methodSignature + EXIT_INDEX + Convert.ToString(codePoint);
      if (tc_.DebugEnabled)
      {
        Object[] obj = { e };
        IBM.XMS.Util.Tr.Debug(tc_, Index, obj);
      }
      WcfException(e, Index);
    }

    public void catchBlock(String methodSignature, Exception e)
    {
      String Index = methodSignature + EXIT_INDEX;
      if (tc_.DebugEnabled)
      {
        Object[] obj = { e };
        IBM.XMS.Util.Tr.Debug(tc_, Index, obj);
      }
      WcfException(e, Index);
    }
    
    /// <summary>
    /// Handled exactly as catchBlock with an exception, so only the code point or signature shows
    /// in the trace where the exception was thrown.
    /// </summary>
    public void throwBlock(String methodSignature, Exception e, int codePoint)
    {
      String Index = methodSignature + EXIT_INDEX + Convert.ToString(codePoint);
      if (tc_.DebugEnabled)
      {
        Object[] obj = { e };
        IBM.XMS.Util.Tr.Debug(tc_, Index, obj);
      }
      WcfException(e, Index);
    }

    public void throwBlock(String methodSignature, Exception e)
    {
      String Index = methodSignature + EXIT_INDEX;
      if (tc_.DebugEnabled)
      {
        Object[] obj = { e };
        IBM.XMS.Util.Tr.Debug(tc_, Index, obj);
      }
      WcfException(e, Index);
    }
    
    /// <summary>
    /// Written as a Verbose event on every call, so it appears whenever the switch admits Verbose.
    /// </summary>
    public void finallyBlock(String methodSignature, int codePoint)
    {
      String Index = methodSignature + EXIT_INDEX + Convert.ToString(codePoint);
      if (tc_.DebugEnabled)
      {
        IBM.XMS.Util.Tr.Debug(tc_, Index);
      }
      wcfTraceSource_.TraceEvent(TraceEventType.Verbose, 0, methodSignature);
      wcfTraceSource_.Flush();
    }
    
    /// <summary>
    /// msg is the format string for objs in the TraceSource event. That event is sent on every call
    /// and filtered only by the switch, and the Flush after it pushes output to the listeners at
    /// once.
    /// </summary>
    public void Debug(String msg, params Object[] objs)
    {
      if (tc_.DebugEnabled)
      {
        IBM.XMS.Util.Tr.Debug(tc_, msg, objs);
      }
      wcfTraceSource_.TraceEvent(TraceEventType.Information, 0, msg, objs);
      wcfTraceSource_.Flush();
    }
    
    /// <summary>
    /// The message key itself, not resolved text, is the format string of the TraceSource Error
    /// event. The XMS error record is written only when the component's debug flag is set.
    /// </summary>
    public void Error(String msgKey, params Object[] objs)
    {
      if (tc_.DebugEnabled)
      {
        IBM.XMS.Util.Tr.Error(tc_, msgKey, objs);
      }
      wcfTraceSource_.TraceEvent(TraceEventType.Error, 0, msgKey, objs);
      wcfTraceSource_.Flush();
    }

    /// <summary>
    /// Writes the XML trace record, then the message object itself as a second data event. Unlike
    /// the receive and response paths, it leaves the activity ID unchanged.
    /// </summary>
    public static void WcfMessageSent(Message msg)
    {
      WcfTraceData(TraceEventType.Information, "http://msdn.microsoft.com/en-US/library/System.ServiceModel.Channels.MessageSent.aspx", "Sent a message over channel", "method", null, msg);
      wcfTraceSource_.TraceData(TraceEventType.Information, 0, msg);
    }
    
    /// <summary>
    /// Each received message starts a fresh activity. If the message carries a non-empty ActivityId
    /// header in the WCF diagnostics namespace, a transfer to that ID is traced and the ID becomes
    /// the current activity, so this side's records line up with the sender's.
    /// </summary>
    public static void WcfMessageReceived(Message msg)
    {
      if ((wcfTraceSource_.Switch.ShouldTrace(TraceEventType.Information)) ||
          (wcfTraceSource_.Switch.ShouldTrace(TraceEventType.Transfer)))
      {
        Trace.CorrelationManager.ActivityId = Guid.NewGuid();
        Guid guid;
        guid = new Guid();
        // FindHeader returns -1 when the header is absent, which leaves guid empty, and an empty
        // guid is never adopted.
        int i = msg.Headers.FindHeader("ActivityId", "http://schemas.microsoft.com/2004/09/ServiceModel/Diagnostics");
        if (i >= 0)
        {
  	      guid = msg.Headers.GetHeader<Guid>(i);
        }
        if (guid != new Guid())
        {
          wcfTraceSource_.TraceTransfer(10,"Starting to proces new message", guid);
          Trace.CorrelationManager.ActivityId = guid;
        }
        WcfTraceData(TraceEventType.Information, "http://msdn.microsoft.com/en-US/library/System.ServiceModel.Channels.MessageReceived.aspx", "Received a message over channel", "method", null, msg);
        wcfTraceSource_.TraceData(TraceEventType.Information, 0, msg);
      }
    }
    
    /// <summary>
    /// After logging the reply, a transfer to a new ID is traced and that ID becomes current. The
    /// next message handled on this thread is then recorded under its own activity.
    /// </summary>
    public static void WcfResponseSent(Message msg)
    {
      if ((wcfTraceSource_.Switch.ShouldTrace(TraceEventType.Information)) ||
          (wcfTraceSource_.Switch.ShouldTrace(TraceEventType.Transfer)))
      {
        WcfTraceData(TraceEventType.Information, "http://msdn.microsoft.com/en-US/library/System.ServiceModel.Channels.MessageSent.aspx", "Sent a response message over channel", "method", null, msg);
        wcfTraceSource_.TraceData(TraceEventType.Information, 0, msg);
        Guid guid = Guid.NewGuid();
        wcfTraceSource_.TraceTransfer(10,"Next message", guid);
        Trace.CorrelationManager.ActivityId = guid;
      }
    }
    
    /// <summary>
    /// Checks only the Information level, unlike WcfMessageReceived. A header ActivityId is adopted
    /// without a transfer event, so the response record joins that activity. Afterwards a new ID is
    /// set, again without a transfer.
    /// </summary>
    public static void WcfResponseReceived(Message msg)
    {
      if (wcfTraceSource_.Switch.ShouldTrace(TraceEventType.Information))
      {
        Guid guid;
        guid = new Guid();
        int i = msg.Headers.FindHeader("ActivityId", "http://schemas.microsoft.com/2004/09/ServiceModel/Diagnostics");
        if (i >= 0)
        {
          guid = msg.Headers.GetHeader<Guid>(i);
        }
        if (guid != new Guid())
        {
          Trace.CorrelationManager.ActivityId = guid;
        }
        WcfTraceData(TraceEventType.Information, "http://msdn.microsoft.com/en-US/library/System.ServiceModel.Channels.MessageReceived.aspx", "Received a response message over channel", "method", null, msg);
        wcfTraceSource_.TraceData(TraceEventType.Information, 0, msg);
        Guid newguid = Guid.NewGuid();
        Trace.CorrelationManager.ActivityId = newguid;
      }
    }

    public static void WcfException(Exception e, String method)
    {
      WcfTraceData(TraceEventType.Error, "http://msdn.microsoft.com/en-US/library/System.ServiceModel.Diagnostics.ThrowingException.aspx", "Throwing an exception", method, e, null);
    }
    
    /// <summary>
    /// Builds the record in memory and passes it as an XPathNavigator, so listeners that understand
    /// XML data can embed it as XML rather than as text. Nothing is built when the switch rejects
    /// the level.
    /// </summary>
    private static void WcfTraceData(TraceEventType traceType, String traceId, String text, String methodName, Exception ex, Message msg)
    {
      if (wcfTraceSource_.Switch.ShouldTrace(traceType))
      {
        MemoryStream ms = new MemoryStream();
        XmlDictionaryWriter xml = XmlDictionaryWriter.CreateTextWriter(ms);
        xml.WriteStartElement("TraceRecord");
        xml.WriteAttributeString("xmlns", "http://schemas.microsoft.com/2004/10/E2ETraceEvent/TraceRecord");
        xml.WriteElementString("TraceIdentifier", traceId);
        xml.WriteElementString("Description", text);
        xml.WriteElementString("AppDomain", AppDomain.CurrentDomain.FriendlyName);
        xml.WriteElementString("MethodName", methodName);
        xml.WriteElementString("Source", TRACE_SOURCE_NAME);
        if (ex != null)
        {
          WcfWriteException(xml, ex);
        }
        if (msg != null)
        {
          WcfWriteMessageRecord(xml, msg);
        }
        xml.WriteEndElement();
        // The writer must be flushed and the stream rewound before parsing. Otherwise
        // XPathDocument would see a partial document or start reading at the end of the stream.
        xml.Flush();
        ms.Position = 0;
        // XPathDocument loads the XML into its own in-memory store, so the writer and stream can
        // be closed after the data event.
        XPathDocument doc = new XPathDocument(ms);
        wcfTraceSource_.TraceData(traceType, 0, doc.CreateNavigator());
        xml.Close();
        ms.Close();
      }
    }
    
    /// <summary>
    /// Recurses through InnerException, nesting each inner exception's Exception element inside an
    /// InnerException element. A chain of three exceptions therefore yields three nested levels.
    /// </summary>
    private static void WcfWriteException(XmlWriter xml, Exception ex)
    {
      xml.WriteStartElement("Exception");
      xml.WriteElementString("ExceptionType", ex.GetType().ToString());
      xml.WriteElementString("Message", ex.Message);
      xml.WriteElementString("StackTrace", ex.StackTrace);
      xml.WriteElementString("ExceptionString", ex.ToString());
      if (ex.InnerException != null)
      {
        xml.WriteStartElement("InnerException");
        WcfWriteException(xml, ex.InnerException);
        xml.WriteEndElement();
      }
      xml.WriteEndElement();
    }
    
    /// <summary>
    /// Writes every header of the message, in order, inside ExtendedData and then MessageHeaders.
    /// The message body is not written.
    /// </summary>
    private static void WcfWriteMessageRecord(XmlWriter xml, Message msg)
    {
      xml.WriteStartElement("ExtendedData");
      xml.WriteAttributeString("xmlns", "http://schemas.microsoft.com/2006/08/ServiceModel/MessageTraceRecord");
      xml.WriteStartElement("MessageHeaders");
      for (int i = 0; i < msg.Headers.Count; i++)
      {
        msg.Headers.WriteHeader(i, xml);
      }
      xml.WriteEndElement();
      xml.WriteEndElement();
    }

    /// <summary>
    /// Runs on a watcher thread for change, create and delete events, and for renames through
    /// OnConfigFileRenamed. It reloads only when the file's write time differs from the stored one.
    /// Trace.Refresh then rereads the config so the TraceSource's switch and attributes change
    /// before they are copied into XMS. A failure is swallowed, and because the stored time was
    /// already updated, the same file is not retried until it changes again.
    /// </summary>
    private static void OnConfigFileChanged(Object source, FileSystemEventArgs e)
    {
      FileInfo f = new FileInfo(configFileName_);
      if (!(configFileLastChange_.Equals(f.LastWriteTime)))
      {
        configFileLastChange_ = f.LastWriteTime;
        try
        {
          // Ensures that the traced application picks up the modified external trace.
          Trace.Refresh();
          UpdateXmsTraceConfig(wcfTraceSource_);
        }
        catch (Exception)
        {
          // unable to re-initialize.  Do nothing
        }
      }
    }

    private static void OnConfigFileRenamed(Object source, RenamedEventArgs e)
    {
        OnConfigFileChanged(source, e);
    }

    /// <summary>
    /// Copies the TraceSource's config attributes into the XMS adapter, applies them with
    /// LoadTraceSpecifications, and then recomputes the two WCF flags from the source's switch. If
    /// WCF_TRACE_ON is set and there is no xmsTraceSpecification attribute, the spec becomes
    /// "*=all=enabled". Otherwise the attribute value is used, and it may be null.
    /// </summary>
    private static void UpdateXmsTraceConfig(WcfXmsTraceSource ts)
    {
      // take precedence first from config file
      if (ts != null)
      {
        // if environment tracing is enabled, but no config for xms tracing found, 
        // then use defaults.
        if ((Environment.GetEnvironmentVariable(TRACE_ENABLE_ENVVAR) != null) &&
            (ts.XmsTraceSpecification == null))
        {
          IBM.XMS.Util.XMSTraceAdapter.TraceSpecification = "*=all=enabled";
        }
        else
        {
          IBM.XMS.Util.XMSTraceAdapter.TraceSpecification = ts.XmsTraceSpecification;
        }
        IBM.XMS.Util.XMSTraceAdapter.TraceFormat = ts.XmsTraceFormat;
        IBM.XMS.Util.XMSTraceAdapter.TraceFileSize = ts.XmsTraceFileSize;
        IBM.XMS.Util.XMSTraceAdapter.TraceFilePath = ts.XmsTraceFilePath;
        IBM.XMS.Util.XMSTraceAdapter.TraceFileNumber = ts.XmsTraceFileNumber;
        IBM.XMS.Util.XMSTraceAdapter.FFDCDirectory = ts.FfdcDirectory;
        IBM.XMS.Util.XMSTraceAdapter.LoadTraceSpecifications();
      }
      // These flags feed EntryEnabled and DebugEnabled. For example, a switch set to Error alone
      // makes wcfDebugTraceEnabled true but leaves wcfEntryTraceEnabled false.
      wcfEntryTraceEnabled = ts.Switch.ShouldTrace(TraceEventType.Start) ||
                             ts.Switch.ShouldTrace(TraceEventType.Stop) ||
                             ts.Switch.ShouldTrace(TraceEventType.Suspend) ||
                             ts.Switch.ShouldTrace(TraceEventType.Resume);
      wcfDebugTraceEnabled = ts.Switch.ShouldTrace(TraceEventType.Information) ||
                             ts.Switch.ShouldTrace(TraceEventType.Verbose) ||
                             ts.Switch.ShouldTrace(TraceEventType.Error)  ||
                             ts.Switch.ShouldTrace(TraceEventType.Critical) ||
                             ts.Switch.ShouldTrace(TraceEventType.Warning);
    }
    
    /// <summary>
    /// Registered with the XMS adapter in the static constructor. It writes the product name
    /// together with the version and level read from the assembly attributes.
    /// </summary>
    class WcfXmsTraceHeader : IBM.XMS.Util.IExternalTraceHeader
    {
      public void PrintHeader(StreamWriter sw)
      {
        sw.WriteLine("************* Start Display XMS WCF Environment *************");
        sw.WriteLine("  Product Name  :- IBM MQ Custom Channel for Windows Communication Foundation");
        sw.WriteLine("  WCF Version   :- " + TraceHelper.wcfAssemblyVersion_);
        sw.WriteLine("  Level         :- " + TraceHelper.cmvcAssemblyLevel_);
        sw.WriteLine("*************  End Display XMS WCF Environment  *************\n");
      }
    }

    /* Families of trace entitites for WCF Trace Sources:
     * xmsTraceSpecification    - provides input to xms trace spec context
     * xmsTraceFilePath         
     * xmsTraceFileSize             
     * xmsTraceFileNumber
     * xmsTraceFormat
     * ffdcDirectory
     * 
     * Instantiated only once for the xms.wcf namespace
     * Trace source context is used to get and set trace attributes
     *
     * <xmsTraceSpecification 
     *     value="com.ibm.mq.*=all=enabled"/>
     * <xmsTraceFilePath 
     *     value=""/>
     * <xmsTraceFileSize 
     *     value="10" />
     * <xmsTraceFileNumber 
     *     value="5" />
     * <xmsTraceFormat 
     *     value="BASIC" />
     * <ffdcDirectory 
     *     value="" />
     */
    class WcfXmsTraceSource : TraceSource
    {
      private const string KEY_TRACE_SPEC = "xmsTraceSpecification";
      private const string KEY_TRACE_PATH = "xmsTraceFilePath";
      private const string KEY_TRACE_SIZE = "xmsTraceFileSize";
      private const string KEY_TRACE_NUM = "xmsTraceFileNumber";
      private const string KEY_TRACE_FORMAT = "xmsTraceFormat";
      private const string KEY_FFDC_PATH = "ffdcDirectory";
      public WcfXmsTraceSource(string name) : base(name) 
      {
      }
      /// <summary>
      /// TraceSource.Attributes is filled from the config element only for names listed here.
      /// Adding a setting therefore needs both a key here and a property below.
      /// </summary>
      protected override string[] GetSupportedAttributes()
      {
        string[] supportedAttributes = {
          KEY_TRACE_SPEC,
          KEY_TRACE_PATH,
          KEY_TRACE_SIZE,
          KEY_TRACE_NUM,
          KEY_TRACE_FORMAT,
          KEY_FFDC_PATH
        };
        return supportedAttributes;
      }
      public string XmsTraceSpecification
      {
        get { return GetAttributeValue(KEY_TRACE_SPEC);}
      }
      public string XmsTraceFilePath
      {
        get { return GetAttributeValue(KEY_TRACE_PATH); }
      }
      public string XmsTraceFileSize
      {
        get { return GetAttributeValue(KEY_TRACE_SIZE); }
      }
      public string XmsTraceFileNumber
      {
        get { return GetAttributeValue(KEY_TRACE_NUM); }
      }
      public string XmsTraceFormat
      {
        get { return GetAttributeValue(KEY_TRACE_FORMAT); }
      }
      public string FfdcDirectory
      {
        get { return GetAttributeValue(KEY_FFDC_PATH); }
      }
      /// <summary>
      /// Matches names case-insensitively by lowercasing both sides. If several keys match, the
      /// last one found wins, and null means the attribute is absent.
      /// </summary>
      private string GetAttributeValue(string name)
      {
        string value = null;
        foreach (DictionaryEntry de in this.Attributes)
        {
          if (de.Key.ToString().ToLower() == name.ToLower())
          {
            value = de.Value.ToString();
          }
        }
        return value;
      }
    }    
  }
}
