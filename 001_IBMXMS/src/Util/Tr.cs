/*
 * Configures and writes diagnostic trace through System.Diagnostics.Trace. Settings come from a
 * config file section, environment variables and XMSTraceAdapter properties, or from the values
 * passed to LoadTraceFromMqClientIni. They are staged in static fields and then applied to one
 * XMSTraceListener, which is added to or removed from Trace.Listeners as tracing turns on, turns
 * off or moves to a new file. Most logging methods check a flag on the TraceComponent they are
 * given, then format a line in an advanced or a basic layout through TraceWrite, or through
 * TraceWriteNLS for message keys. Entry and Exit keep a per-thread depth that indents basic-format
 * lines, and Bytes renders buffers as hex dumps.
 */
using System;
using System.IO;
using System.Security;
using System.Text;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Collections;
using System.Runtime.CompilerServices;

namespace IBM.XMS.Util
{
	public class Tr
	{
		/// <summary>
		/// Appears as the component name in every advanced-format header.
		/// </summary>
		public const String XMS_FORMAL_NAME = "Message Service Client for .NET";

		/// <summary>
		/// Selects the TraceWrite layout: true gives the bracketed multi-field header and false
		/// gives the compact columnar line. It is set from traceFormat, or from traceLevel &gt;= 2.
		/// </summary>
		static volatile bool advanced_ = false;
		/// <summary>
		/// These settings hold the values resolved by the latest load, and each load passes them on
		/// to the listener.
		/// </summary>
		static volatile String traceSpec_ = null;
		static volatile String traceFullFilePath_ = null;
		static volatile StringBuilder traceFileName_ = null;
		/// <summary>
		/// At least 2 once a load has finished.
		/// </summary>
		static volatile int traceNumFiles_ = 0;
		/// <summary>
		/// Kept in kilobytes, and always between 1 and Int32.MaxValue because only
		/// UpdateVolatileSize writes it.
		/// </summary>
		static volatile int traceFileSizeK_ = 0;
		/// <summary>
		/// disabled_ and fullFilePath_ describe what is currently registered with Trace.Listeners,
		/// and each load compares the new state against them to decide whether to remove, rebuild
		/// or re-add the listener. Starting as disabled with no path makes the first enabled load
		/// register a listener.
		/// </summary>
		static bool disabled_ = true;
		static String fullFilePath_ = null;
		private static ReaderWriterLock loadCfgRWLock_ = new ReaderWriterLock();

		static TraceListener traceListener_ = null;
		/// <summary>
		/// A single delegate instance, so the handler subscribed to AppDomain.AssemblyLoad when
		/// tracing turns on is the same one unsubscribed when it turns off.
		/// </summary>
		static AssemblyLoadEventHandler assemblyLoadEventHandler_ = new AssemblyLoadEventHandler(TrAssemblyLoadEventHandler);
		/// <summary>
		/// Maps a managed thread id to that thread's current Entry/Exit nesting depth. Writes
		/// happen under its SyncRoot lock.
		/// </summary>
		static Hashtable depthTable = new Hashtable();

		/// <summary>
		/// Blank class-name columns used when a line has no TraceComponent: 20 wide for the
		/// advanced format, 40 wide for basic and NLS lines.
		/// </summary>
		static String blank20 = new String(' ',20);
		static String blank40 = new String(' ',40);
		/// <summary>
		/// Read once when the class initializes. StandardName is used even while daylight time is
		/// in effect.
		/// </summary>
		internal static String timeZone = TimeZoneInfo.Local.StandardName;

		/// <summary>
		/// Applies trace settings passed in directly instead of reading them from config. A
		/// non-empty spec wins; otherwise traceLevel &gt; 0 enables everything, and 0 or less
		/// clears the spec. iFileSize is in megabytes, unlike the byte count read by
		/// ResolveTraceFileSize. itraceNumFiles has no default and is raised to 2 if it is lower. A
		/// non-numeric iFileSize makes long.Parse throw after the spec is stored and before
		/// anything else changes.
		/// </summary>
		public static void LoadTraceFromMqClientIni(String itraceSpec,String itracePath,int itraceNumFiles,String iFileSize,int traceLevel)
		{
			/* Acquire a reader lock so that any number of client threads */
			/* can configure tracing at the same time */
			loadCfgRWLock_.AcquireReaderLock(-1);
			try
			{
				if (!String.IsNullOrEmpty(itraceSpec))
				{
					traceSpec_ = itraceSpec;
				}
				else if(traceLevel > 0)
				{
					traceSpec_ = "*=all=enabled";
				}
				else
				{
					traceSpec_ = null;
				}

				long fileSize;
				if(iFileSize != null && iFileSize.Length>0)
				{
					fileSize = long.Parse(iFileSize.Trim()); // mb
					// Example: "5" becomes 5*1024*1024 = 5242880 bytes, stored as 5120 KB, while
					// "0" becomes the 102400-byte floor, stored as 100 KB.
					fileSize = Math.Max(102400L,fileSize*1024*1024); // at least 100kb
				}
				else
				{
					fileSize = 20L*1024*1024;
				}
				UpdateVolatileSize(fileSize);

				traceNumFiles_ = itraceNumFiles;
				// With fewer than two files, the count is forced to 2 and the current size is
				// halved with a 100 KB floor, so the default 20480 KB becomes 10240 KB. This reads
				// traceFileSizeK_, so it must run after the UpdateVolatileSize call above.
				if(traceNumFiles_<2)
				{
					traceNumFiles_=2;
					UpdateVolatileSize(Math.Max(102400L,((long)traceFileSizeK_*1024/2)));
				}
			
				if (traceLevel >= 2)
				{
					advanced_ = true;
				}
				else
				{
					advanced_ = false;
				}

				// A null path falls back to the working directory, and an empty one stays empty so
				// the bare file name is used. Otherwise a '/' is appended when no separator ends
				// the path.
				String loc0 = itracePath?.Trim();
				if (loc0 != null)
				{
					if (loc0.Length > 0 && (!loc0.EndsWith("/") && !loc0.EndsWith("\\")))
	                {
						loc0 = loc0 + "/";
					}
				}
				else
				{
					loc0 = Environment.CurrentDirectory + "/";
				}
				// The name is xms_trace_<pid>.log, so process 4321 gives xms_trace_4321.log. If
				// the process id can't be read, the id is left out and the name is xms_trace_.log.
				traceFileName_ = new StringBuilder("xms_trace_");
				try 
				{
					traceFileName_.Append(Process.GetCurrentProcess().Id);
				} 
				catch (Exception) 
				{
				}

				traceFileName_.Append(".log");
				string loc1 = traceFileName_.ToString();

				traceFullFilePath_ = loc0 + loc1;
			
				/* Process the trace specification */
				TraceComponent.ProcessTraceSpecification(traceSpec_);
				// TraceDisabled is read after ProcessTraceSpecification so it reflects the spec
				// just stored.
				bool disabledx = TraceComponent.TraceDisabled;
				bool fullFilePathChanged = !traceFullFilePath_.Equals(fullFilePath_);
				bool changingState = !(disabledx == disabled_);
				// Unregister when tracing is turning off, or when it stays on but the file path
				// has moved. Staying on with the same path, or staying off, leaves the
				// registration untouched.
				if((changingState && disabledx) ||
					(!changingState && !disabledx && fullFilePathChanged))
				{
					AppDomain.CurrentDomain.AssemblyLoad -= assemblyLoadEventHandler_;
					Trace.Listeners.Remove(traceListener_);
					disabled_ = true;
				}

				if (!disabledx)
				{
					// A new listener is built on first use or for a new path; otherwise the
					// existing listener's properties are updated in place.
					if (traceListener_ == null | fullFilePathChanged)
					{
						traceListener_ =
							new XMSTraceListener(
								traceSpec_,
								traceFileSizeK_,
								traceNumFiles_,
								advanced_,
								traceFullFilePath_);
						fullFilePath_ = traceFullFilePath_;
					}
					else
					{
						((XMSTraceListener)traceListener_).Specification = traceSpec_;
						((XMSTraceListener)traceListener_).MaxFileSize = traceFileSizeK_;
						((XMSTraceListener)traceListener_).MaxNumberOfFiles = traceNumFiles_;
						((XMSTraceListener)traceListener_).IsAdvancedFormat = advanced_;
						((XMSTraceListener)traceListener_).FullFilePath = traceFullFilePath_;
					}

					// Registration happens only on an off-to-on change or a path change, so a
					// reload with unchanged state does not add the listener a second time. Turning
					// back on at the same path re-adds the existing listener.
					if (changingState | fullFilePathChanged)
					{
						Trace.Listeners.Add(traceListener_);
						AppDomain.CurrentDomain.AssemblyLoad += assemblyLoadEventHandler_;
						disabled_ = false;
					}
				}
			}
			finally
			{
				loadCfgRWLock_.ReleaseReaderLock();
			}
		}


		/// <summary>
		/// Loads configuration before registering for change notifications, so the first load
		/// always happens before any reload. A bad configuration leaves tracing off rather than
		/// failing the class.
		/// </summary>
		static Tr()
		{
			try
			{
				LoadTraceConfig();
			}
			catch
			{
				// Tr should be able to handle these exceptions or degrade gracefully
			}
			ConfigMgr.RegisterOnChangeNotification(new ConfigFileChangeDelegate(OnConfigFileChange));
		}

		/// <summary>
		/// Invoked through the delegate registered in the static constructor. A failed reload is
		/// swallowed and leaves in place whatever fields the load had already changed.
		/// </summary>
		private static void OnConfigFileChange()
		{
			try
			{
				LoadTraceConfig();
			}
			catch
			{
				// Tr should be able to handle these exceptions or degrade gracefully
			}
		}

		/// <summary>
		/// The IBM.XMS/Trace config attribute takes precedence. The environment variable is read
		/// only when the config value is null.
		/// </summary>
		private static string ReadFromConfigFileOrEnv(string configAttr, string envVar)
		{
			string val = null;
			val = ConfigMgr.ReadString("IBM.XMS/Trace", configAttr);
			if (val == null)
			{
				val = Environment.GetEnvironmentVariable(envVar);
			}
			return val;
		}

		/// <summary>
		/// The config file or XMS_TRACE_SPECIFICATION comes first. When both are absent, the mere
		/// presence of XMS_TRACE_ON, with any value, enables everything. A non-blank
		/// XMSTraceAdapter.TraceSpecification overrides either one and is trimmed.
		/// </summary>
		private static string ResolveTraceSpec()
		{
			string spec = null;

			// From config file
			spec = ReadFromConfigFileOrEnv("traceSpecification", "XMS_TRACE_SPECIFICATION");
			// What about the old way
			if (spec == null)
			{
				if (System.Environment.GetEnvironmentVariable("XMS_TRACE_ON") != null)
				{
					spec = "*=all=enabled";
				}
			}
			// from code
			if (XMSTraceAdapter.TraceSpecification != null &&
				XMSTraceAdapter.TraceSpecification.Trim().Length > 0)
			{
				spec = XMSTraceAdapter.TraceSpecification.Trim();
			}
			return spec;
		}

		/// <summary>
		/// Uses the same precedence as the spec. The value here is a byte count, not megabytes:
		/// "2048" is raised to the 102400-byte floor, giving 100 KB, and no value gives 20 MB,
		/// stored as 20480 KB. long.Parse throws on non-numeric text.
		/// </summary>
		private static void ResolveTraceFileSize()
		{
			long fileSize;
			string fs = null;

			// From config file
			fs = ReadFromConfigFileOrEnv("traceFileSize", "XMS_TRACE_FILE_SIZE");
			// from code
			if (XMSTraceAdapter.TraceFileSize != null &&
				XMSTraceAdapter.TraceFileSize.Trim().Length > 0)
			{
				fs = XMSTraceAdapter.TraceFileSize.Trim();
			}
			if (fs != null && fs.Length>0)
			{
				fileSize = long.Parse(fs);
				fileSize = Math.Max(102400L,fileSize); // at least 100kb
			}
			else
			{
				fileSize = 20L*1024*1024;
			}
			UpdateVolatileSize(fileSize);
		}

		/// <summary>
		/// Defaults to 4 files when nothing is set. A value below 2 becomes 2 and halves the size
		/// already resolved, so LoadTraceConfig must call ResolveTraceFileSize first; otherwise the
		/// halving would act on the previous load's size.
		/// </summary>
		private static int ResolveTraceFileNumber()
		{
			int traceNumFiles;
			string nf = null;

			// From config file
			nf = ReadFromConfigFileOrEnv("traceFileNumber", "XMS_TRACE_FILE_NUMBER");
			// from code
			if (XMSTraceAdapter.TraceFileNumber != null &&
				XMSTraceAdapter.TraceFileNumber.Trim().Length > 0)
			{
				nf = XMSTraceAdapter.TraceFileNumber.Trim();
			}
			if (nf != null && nf.Length>0)
			{
				traceNumFiles = int.Parse(nf);
				if(traceNumFiles<2)
				{
					traceNumFiles=2;
					UpdateVolatileSize(Math.Max(102400L,((long)traceFileSizeK_*1024/2)));
				}
			}
			else
			{
				traceNumFiles = 4;
			}
			return traceNumFiles;
		}

		/// <summary>
		/// Returns the raw format text. LoadTraceConfig treats only a case-insensitive "ADVANCED"
		/// as the advanced layout.
		/// </summary>
		private static string ResolveTraceFormat()
		{
			String tf = null;

			// From config file
			tf = ReadFromConfigFileOrEnv("traceFormat", "XMS_TRACE_FORMAT");
			// from code
			if (XMSTraceAdapter.TraceFormat != null &&
				XMSTraceAdapter.TraceFormat.Trim().Length > 0)
			{
				tf = XMSTraceAdapter.TraceFormat.Trim();
			}
			return tf;
		}

		/// <summary>
		/// Follows the same directory rules as LoadTraceFromMqClientIni: null becomes the working
		/// directory plus '/', and a non-empty path gets '/' unless it already ends in '/' or '\'.
		/// </summary>
		private static string ResolveTraceFilePath()
		{
			String tracePath = null;

			// From config file
			
			tracePath = ReadFromConfigFileOrEnv("traceFilePath", "XMS_TRACE_FILE_PATH");
			// from code
			if (XMSTraceAdapter.TraceFilePath != null &&
				XMSTraceAdapter.TraceFilePath.Trim().Length > 0)
			{
				tracePath = XMSTraceAdapter.TraceFilePath.Trim();
			}
			if (tracePath != null)
			{
				if (tracePath.Length > 0 && (!tracePath.EndsWith("/") && !tracePath.EndsWith("\\")))
                {
					tracePath = tracePath + "/";
				}
			}
			else
			{
				tracePath = Environment.CurrentDirectory + "/";
			}
			return tracePath;
		}

		/// <summary>
		/// Resolves each setting from config, environment and code, stores it in the static fields,
		/// then applies the result to the listener using the same remove/rebuild/re-add rules as
		/// LoadTraceFromMqClientIni. Parse failures propagate to the caller after some fields have
		/// already been updated; the static constructor and OnConfigFileChange swallow them.
		/// </summary>
		public static void LoadTraceConfig()
		{
			/* Acquire a reader lock so that any number of client threads */
			/* can configure tracing at the same time */
			loadCfgRWLock_.AcquireReaderLock(-1);
			try
			{
				traceSpec_ = ResolveTraceSpec();

				ResolveTraceFileSize();

				traceNumFiles_ = ResolveTraceFileNumber();

				String tf = ResolveTraceFormat();
				if (tf == null || tf.Length < 1)
				{
					advanced_ = false;
				}
				else if (tf.ToUpper().Equals("ADVANCED"))
				{
					advanced_ = true;
				}
				else
				{
					advanced_ = false;
				}

				String tracePath = ResolveTraceFilePath();

				// A non-blank TraceFileBaseName is prepended, so base "app_" with process 4321
				// gives app_xms_trace_4321.log.
				if (XMSTraceAdapter.TraceFileBaseName != null &&
					XMSTraceAdapter.TraceFileBaseName.Trim().Length > 0)
				{
					traceFileName_ = new StringBuilder(XMSTraceAdapter.TraceFileBaseName.Trim()+"xms_trace_");
				}
				else
				{
					traceFileName_ = new StringBuilder("xms_trace_");
				}



				try 
				{
					traceFileName_.Append(Process.GetCurrentProcess().Id);
				} 
				catch (Exception) 
				{
				}

				traceFileName_.Append(".log");
				traceFullFilePath_ = tracePath + traceFileName_.ToString();
			
				/* Process the trace specification */
				TraceComponent.ProcessTraceSpecification(traceSpec_);
				bool disabledx = TraceComponent.TraceDisabled;
				bool fullFilePathChanged = !traceFullFilePath_.Equals(fullFilePath_);
				bool changingState = !(disabledx == disabled_);
				// This is the same decision as in LoadTraceFromMqClientIni. For example, a reload
				// that moves the file while tracing stays on removes the old listener here and
				// registers a new one below.
				if((changingState && disabledx) ||
					(!changingState && !disabledx && fullFilePathChanged))
				{
					AppDomain.CurrentDomain.AssemblyLoad -= assemblyLoadEventHandler_;
					Trace.Listeners.Remove(traceListener_);
					disabled_ = true;
				}

				if (!disabledx)
				{
					if (traceListener_ == null | fullFilePathChanged)
					{
						traceListener_ =
							new XMSTraceListener(
								traceSpec_,
								traceFileSizeK_,
								traceNumFiles_,
								advanced_,
								traceFullFilePath_);
						fullFilePath_ = traceFullFilePath_;
					}
					else
					{
						((XMSTraceListener)traceListener_).Specification = traceSpec_;
						((XMSTraceListener)traceListener_).MaxFileSize = traceFileSizeK_;
						((XMSTraceListener)traceListener_).MaxNumberOfFiles = traceNumFiles_;
						((XMSTraceListener)traceListener_).IsAdvancedFormat = advanced_;
						((XMSTraceListener)traceListener_).FullFilePath = traceFullFilePath_;
					}

					if (changingState | fullFilePathChanged)
					{
						Trace.Listeners.Add(traceListener_);
						AppDomain.CurrentDomain.AssemblyLoad += assemblyLoadEventHandler_;
						disabled_ = false;
					}
				}
			}
			finally
			{
				loadCfgRWLock_.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Names without a dot get the calling assembly's simple name as a prefix, so "Session"
		/// called from assembly Foo becomes "Foo.Session". A dotted name is used unchanged.
		/// </summary>
		public static TraceComponent Register(String name,
			String group,
			String resourceBundleName)
		{
			Assembly myAssembly = Assembly.GetCallingAssembly();

			if(name.IndexOf('.') == -1)
			{
				name = myAssembly.GetName().Name+"."+name;
			}

			return new TraceComponent(name,group,resourceBundleName);
		}
		
		public static TraceComponent Register(Type aClass,
			String group,
			String resourceBundleName, ref System.Reflection.Assembly messageAssembly )
		{
			return new TraceComponent(aClass.FullName, group,resourceBundleName, ref messageAssembly);
		}


		public static TraceComponent Register(Type aClass,
			String group,
			String resourceBundleName)
		{
			return new TraceComponent(aClass.FullName, group,resourceBundleName);
		}

		public static TraceComponent Register(String name,
			String group)
		{
			return new TraceComponent(name, group, (String) null);
		}

		public static void RegisterDumpable(TraceComponent tc, Object d)
		{
		}

		/// <summary>
		/// Writes one informational block per assembly with no TraceComponent, so the class column
		/// is blank. Each optional attribute is written only when present, and only its first
		/// instance is used.
		/// </summary>
		private static void TraceAssembly(Assembly a)
		{
			TraceWrite(null, null, "ASSEMBLY LOADED: "+a.FullName, "I");
			TraceWrite(null, null, "\tLoaded from "+(a.GlobalAssemblyCache? "Global Assembly Cache.":"File System."), "I");
			TraceWrite(null, null, "\t .NET Runtime Version: "+a.ImageRuntimeVersion, "I");
			object [] attributes = a.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
			if(attributes!=null && attributes.Length>0 && attributes[0] is AssemblyInformationalVersionAttribute)
			{
				TraceWrite(null, null, "\t Informational Version: "+((AssemblyInformationalVersionAttribute)attributes[0]).InformationalVersion, "I");
			}
			TraceWrite(null, null, "\t Codebase: "+a.Location, "I");
			attributes = a.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
			if(attributes!=null && attributes.Length>0 && attributes[0] is AssemblyDescriptionAttribute)
			{
				TraceWrite(null, null, "\t Assembly Description: "+((AssemblyDescriptionAttribute)attributes[0]).Description, "I");
			}
			attributes = a.GetCustomAttributes(typeof(AssemblyFlagsAttribute), false);
			if(attributes!=null && attributes.Length>0 && attributes[0] is AssemblyFlagsAttribute)
			{
				TraceWrite(null, null, "\t Assembly Flags: "+((AssemblyFlagsAttribute)attributes[0]).AssemblyFlags.ToString(), "I");
			}
		}

		/// <summary>
		/// Subscribed only while tracing is on, so each assembly loaded during that time is logged
		/// as it loads.
		/// </summary>
		private static void TrAssemblyLoadEventHandler(Object sender, AssemblyLoadEventArgs args)
		{
			TraceAssembly(args.LoadedAssembly);
		}
  
		/// <summary>
		/// Logs every assembly already loaded in the current AppDomain.
		/// </summary>
		private static void DumpLoadedAssemblies()
		{
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach( Assembly a in assemblies)
			{
				TraceAssembly(a);
			}
		}

		/// <summary>
		/// Builds one trace line and hands it to Trace.WriteLine, which passes it to every
		/// registered listener. advanced_ is read once per call, so a concurrent reload changes the
		/// layout only between lines. Any exception other than ThreadAbortException propagates to
		/// the caller.
		/// </summary>
		private static void TraceWrite(TraceComponent tc,
			String methodName,
			String msg,
			String traceType,
			params object[] objs)
		{
			try
			{
				DateTime dateTime = System.DateTime.Now;

				if (advanced_)
				{
  
					String className = null;
					if(tc==null) 
					{
						className =blank20;
					}
					else
					{
						className = tc.ClassName;
					}

					// Advanced lines zero-pad the thread id to eight digits, so thread 12 gives
					// 00000012.
					String tid = CurrentThreadId().ToString("d08");

					StringBuilder tm = new StringBuilder();
					tm.Append("[");
					tm.Append(dateTime.ToString("dd/MM/yyyy HH:mm:ss:ffffff"));
					tm.Append(" ");
					tm.Append(timeZone);
					tm.Append("] ");
					tm.Append(tid);
					tm.Append(" " + traceType + " UOW= source=");
					tm.Append(className);
					if (methodName != null)
					{
						tm.Append(" method=");
						tm.Append(methodName);
           				tm.Append(" [:]");
					}
					// The header ends at this newline. The message and each argument in brackets
					// go on the next line, and a null argument appears as empty brackets.
					tm.Append(" org=IBM prod=WebSphere component="+XMS_FORMAL_NAME+" thread=[1 : 0]");
					tm.Append("\n");
					tm.Append(msg.TrimStart());
					if (objs != null)
					{
						for (int i = 0; i < objs.Length; ++i)
						{
							tm.Append(" [" + objs[i] + "]");
						}
					}

					Trace.WriteLine(tm.ToString());

				}
				else
				{
					String className = null;
					if(tc==null) 
					{
						className = blank40;
					}
					else
					{
						className = tc.FixedWidthClassName;
					}
					// The basic layout is time, pid.thread, fixed-width class, depth indentation,
					// type and method, for example "10:15:02.123456  4321.0007  <class>  --  >
					// Connect entry".
					String threadId = CurrentThreadIdAsString();
					String pid = Process.GetCurrentProcess().Id.ToString();

					StringBuilder tm = new StringBuilder();
					if(threadId!=null) {threadId = threadId.Trim();}
					tm.Append(dateTime.ToString("HH:mm:ss.ffffff"));
					tm.Append("  "); //spacer is two spaces
					tm.Append(pid);
					tm.Append(".");
					tm.Append(threadId);
					tm.Append("  "); //spacer is two spaces
					tm.Append(className);
					tm.Append("  "); //spacer is two spaces
					tm.Append(CreateIndentationString(GetDepthCounter(CurrentThreadId())));
					tm.Append("  "); //spacer is two spaces
					tm.Append(traceType);
					tm.Append(methodName == null ? " " : "  " + methodName);
					tm.Append(" ");
					tm.Append(msg.TrimStart());
					if (objs == null || objs.Length == 0)
					{
						Trace.WriteLine(tm.ToString());
					}
					else
					{
						// Null and empty-string arguments are overwritten in the objs array
						// itself, so a caller that passed an explicit array sees the replacements.
						for (int i=0; i < objs.Length; i++)
						{
							if (objs[i] == null)
							{
								objs[i] = "<null>";
							}
							else if (objs[i] is String && ((String)objs[i]).Equals(""))
							{
								objs[i] = "<empty-string>";
							}
						}

						// One or two arguments whose first has no newline go on the same line as "
						// [o] a, [o] b". If the second contains a newline, it is written after a
						// CRLF with its line endings normalized instead. More arguments, or a
						// multi-line first one, are each appended as " [x]".
						if (objs.Length <= 2 && objs[0] != null && objs[0].ToString().IndexOf("\n") == -1)
						{
							if (objs.Length == 2 && objs[1] != null)
							{
								if (objs[1].ToString().IndexOf("\n") == -1)
								{
									Trace.WriteLine(tm.ToString() + " [o] " + objs[0] + ", [o] " + objs[1]);
								}
								else
								{
									Trace.WriteLine(tm.ToString() + " [o] " + objs[0] + ls + ConvertWithWindowsNewLines(objs[1].ToString()));
								}
							}
							else
							{
								Trace.WriteLine(tm.ToString() + " [o] " + objs[0]);
							}
						}
						else
						{
							for (int i=0; i < objs.Length; i++)
							{
								if (objs[i] != null)
								{
									if (objs[i].ToString().IndexOf("\n") == -1)
									{
										tm.Append(" [" + objs[i] + "]");
									}
									else
									{
										tm.Append(" [" + ConvertWithWindowsNewLines(objs[i].ToString()) + "]");
									}
								}
							}
							Trace.WriteLine(tm.ToString());
						}
					}
				}
			}  
			catch (ThreadAbortException) 
			{
			}
		}

		/// <summary>
		/// Formats msgKey through the component's NLSHelper and writes it in its own layout: full
		/// date, thread id, padded class name and type, separated by four spaces, with no process
		/// id or indentation. When there is no helper or formatting yields null, the key is written
		/// as a plain message through TraceWrite, with objs as arguments.
		/// </summary>
		private static void TraceWriteNLS(TraceComponent tc,
			String msgKey,
			String traceType,
			params object[] objs)
		{
			NLSHelper helper = tc.NLSHelper;
			String formattedMsg = null;  
			if (helper != null) 
			{
				formattedMsg = helper.FormatResString(msgKey, objs);
			}
			if (formattedMsg != null) 
			{
				DateTime dateTime = System.DateTime.Now;
				String className = null;
				if(tc==null) 
				{
					className = blank40;
				}
				else
				{
					className = tc.ClassNameWithPadding;
				}
   
				String threadId = CurrentThreadIdAsString();
        
				StringBuilder tm = new StringBuilder();

				if(threadId!=null) {threadId = threadId.Trim();}
				tm.Append(dateTime.ToString("dd/MM/yyyy HH:mm:ss.ffffff"));
				tm.Append("    ");
				tm.Append(threadId);
				tm.Append("    ");      
				tm.Append(className);
				tm.Append("    ");
				tm.Append(traceType);
				tm.Append("    ");
				tm.Append(formattedMsg);

				Trace.WriteLine(tm.ToString());
			} 
			else 
			{
				TraceWrite(tc, null, msgKey, traceType, objs);
			}
		}


		/// <summary>
		/// Each gated method writes only when its flag on tc is set, and a one-letter type marks
		/// the line: A audit, d debug, D dump, e event, &gt; entry, &lt; exit, X exception. Error,
		/// ErrorMessage, Info and Fatal write without checking a flag, while Warning checks
		/// WarningEnabled.
		/// </summary>
		public static void Audit(TraceComponent tc,
			String msgKey,
			params Object[] objs)
		{
			if (tc.AuditEnabled) 
			{
				TraceWrite(tc, null, msgKey, "A", objs);
			}
		}

		/// <summary>
		/// The same as tc.DebugEnabled.
		/// </summary>
		public static bool IsDebugEnabled(TraceComponent tc)
		{
			return tc.DebugEnabled;
		}

		/// <summary>
		/// The same as tc.EntryEnabled.
		/// </summary>
		public static bool IsEntryEnabled(TraceComponent tc)
		{
			return tc.EntryEnabled;
		}

		public static void Debug(TraceComponent tc,
			String msg,
			params Object[] objs)
		{
			if (tc.DebugEnabled) 
			{
				TraceWrite(tc, null, msg, "d", objs);
			}
		}

		public static void Dump(TraceComponent tc,
			String msg,
			params Object[] objs)
		{
			if (tc.DumpEnabled) 
			{
				TraceWrite(tc, null, msg, "D", objs);
			}
		}

		public static void Error(TraceComponent tc,
			String msgKey,
			params Object[] objs)
		{
			TraceWriteNLS(tc, msgKey, "E", objs);
		}

    public static void ErrorMessage(TraceComponent tc, string message, params object[] objs)
    {
	    	TraceWriteNLS(tc, message, "E", objs);
    }

		public static void Event(TraceComponent tc,
			String msg,
			params Object[] objs)
		{
			if (tc.EventEnabled) 
			{
				TraceWrite(tc, null, msg, "e", objs);
			}
		}

		/// <summary>
		/// Depth rises before the entry line is written, and in Exit it falls after the exit line,
		/// so an entry and its exit share the same indentation.
		/// </summary>
		public static void Entry(TraceComponent tc,
			String methodName,
			params Object[] objs)
		{
			if(tc.EntryEnabled)
			{
				ModifyDepthCounter(CurrentThreadId(), 1);
				TraceWrite(tc, methodName, "entry", ">", objs);
			}
		}

		public static void Exit(TraceComponent tc,
			String methodName,
			params Object[] objs)
		{
			if(tc.EntryEnabled)
			{
				TraceWrite(tc, methodName, "exit", "<", objs);
				ModifyDepthCounter(CurrentThreadId(), -1);
			}
		}

		public static void Fatal(TraceComponent tc,
			String msgKey,
			params Object[] objs)
		{
			TraceWriteNLS(tc, msgKey, "F", objs);
			Console.Error.WriteLine("Tr.Fatal: Not implemented");
		}

		public static void Info(TraceComponent tc,
			String msgKey,
			params Object[] objs)
		{
			TraceWriteNLS(tc, msgKey, "I", objs);
		}

		public static void Warning(TraceComponent tc,
			String msgKey,
			params Object[] objs)
		{
			if (tc.WarningEnabled) 
			{
				TraceWriteNLS(tc, msgKey, "W", objs);
			}
		}

		/// <summary>
		/// CRLF, used as the line break inside dumps and multi-line arguments.
		/// </summary>
		const String ls = "\r\n";

		private static String pad(String s, int l)
		{
			return pad(s, l, null);
		}

		/// <summary>
		/// Left-pads s with p (default "0") to length l, or keeps only its last l characters when
		/// it is not shorter: pad("a",2) is "0a" and pad("12345",3) is "345".
		/// </summary>
		private static String pad(String s, int l, String p)
		{
			if(p==null)
			{
				p = "0";
			}
			if(s.Length<l)
			{
				StringBuilder r = new StringBuilder();
				for(int i=0;i<l-s.Length;++i)
				{
					r.Append(p);
				}
				r.Append(s);
				return r.ToString();
			}
			else 
			{
				return s.Substring(s.Length-l);
			}
		}

		/// <summary>
		/// Summary line written in place of a run of identical dump rows.
		/// </summary>
		private static String dup(int i)
		{
			return (new StringBuilder("                          "+i+" duplicate line(s) suppressed"+ls)).ToString();
		}


		/// <summary>
		/// Overloads without count pass data.Length as count. Rows are bounded by data.Length, so
		/// only the bytes from start to the end are shown.
		/// </summary>
		public static void Bytes(TraceComponent tc,
			byte[] data)
		{
			Bytes(tc, data, 0, data==null?0:data.Length, "");
		}

		public static void Bytes(TraceComponent tc,
			byte[] data,
			int start)
		{
			Bytes(tc, data, start, data==null?0:data.Length, "");
		}

		public static void Bytes(TraceComponent tc,
			byte[] data,
			int start,
			int count)
		{
			Bytes(tc, data, start, count, "");
		}

		public static void bytes(TraceComponent tc,
			byte[] data,
			int start,
			int count)
		{
			Bytes(tc, data, start, count, "");
		}

		/// <summary>
		/// Builds a hex dump of the bytes in [start, start+count) and writes it as one 'd' line; no
		/// enabled flag is checked here. Rows always begin at multiples of 16 from offset 0. Bytes
		/// outside the range are blank within their row, and rows with no byte in range are skipped
		/// entirely. A run of rows identical to the last printed row is replaced by one dup line.
		/// </summary>
		public static void Bytes(TraceComponent tc,
			byte[] data,
			int start,
			int count,
			string comment)
		{
			StringBuilder buff = new StringBuilder(count * 3);

			if(comment==null)
			{
				comment = "<data>";
			}

			buff.Append(comment + ls);

			if(data!=null)
			{
				int dataLength = data.Length;

				buff.Append(ls);
				buff.Append("Length = 0x");
				buff.Append(System.Convert.ToString(dataLength, 16));
				buff.Append(" (");
				buff.Append(dataLength);
				buff.Append(") bytes start=");
				buff.Append(start);
				buff.Append(" count=");
				buff.Append(count);
				buff.Append(ls);
				buff.Append(ls);
				buff.Append("        offset        : 0 1 2 3  4 5 6 7  8 9 A B  C D E F");
				buff.Append(ls);

				int displayIndex;
				bool allSpaces;
				int dupCount = 0;
				int end = start + count;

				String[] hexbits = new String[16];
				String[] prevhexbits = new String[16];

				for (int i=0; i<16; ++i)
				{
					hexbits[i] = null;
				}

				char [] board = null;

				for (int i=0; i < dataLength; i+=16) 
				{
					allSpaces = true;
					for (int j=0; j<16; ++j) 
					{
						displayIndex = i+j;
						if (displayIndex >= start && displayIndex < end && displayIndex < dataLength) 
						{
							hexbits[j] = pad(System.Convert.ToString((int)data[displayIndex], 16), 2);
							allSpaces = false;
						} 
						else 
						{
							hexbits[j] = "  ";
						}
					}
					// A skipped row ends any pending run of duplicates, and the run is reported
					// first.
					if (allSpaces == true) 
					{
						if (dupCount > 0)
						{
							buff.Append(dup(dupCount));
						}
						dupCount = 0;
						hexbits[0] = null;
						continue;
					}
					// prevhexbits starts all null, so the first printed row never matches. After
					// that, a row equal to the last printed one is only counted.
					if (hexbits[0].Equals(prevhexbits[0]) 
						&& hexbits[1].Equals(prevhexbits[1]) 
						&& hexbits[2].Equals(prevhexbits[2]) 
						&& hexbits[3].Equals(prevhexbits[3]) 
						&& hexbits[4].Equals(prevhexbits[4]) 
						&& hexbits[5].Equals(prevhexbits[5]) 
						&& hexbits[6].Equals(prevhexbits[6]) 
						&& hexbits[7].Equals(prevhexbits[7]) 
						&& hexbits[8].Equals(prevhexbits[8]) 
						&& hexbits[9].Equals(prevhexbits[9]) 
						&& hexbits[10].Equals(prevhexbits[10]) 
						&& hexbits[11].Equals(prevhexbits[11]) 
						&& hexbits[12].Equals(prevhexbits[12]) 
						&& hexbits[13].Equals(prevhexbits[13]) 
						&& hexbits[14].Equals(prevhexbits[14]) 
						&& hexbits[15].Equals(prevhexbits[15])) 
					{
						dupCount++;
					} 
					else 
					{
						if (dupCount > 0)
						{
							buff.Append(dup(dupCount));
						}
						// The row prefix is the hex offset padded with zeros and the decimal
						// offset padded with spaces, so row 32 gives "0x00000020 (      32) : "
						// followed by four groups of four bytes.
						buff.Append("0x");
						buff.Append(pad(System.Convert.ToString(i, 16), 8));
						buff.Append(" (");
						buff.Append(pad(((Int32)i).ToString(), 8, " "));
						buff.Append(") : ");
						buff.Append(hexbits[0]);
						buff.Append(hexbits[1]);
						buff.Append(hexbits[2]);
						buff.Append(hexbits[3]);
						buff.Append(" ");
						buff.Append(hexbits[4]);
						buff.Append(hexbits[5]);
						buff.Append(hexbits[6]);
						buff.Append(hexbits[7]);
						buff.Append(" ");
						buff.Append(hexbits[8]);
						buff.Append(hexbits[9]);
						buff.Append(hexbits[10]);
						buff.Append(hexbits[11]);
						buff.Append(" ");
						buff.Append(hexbits[12]);
						buff.Append(hexbits[13]);
						buff.Append(hexbits[14]);
						buff.Append(hexbits[15]);
						buff.Append(" : ");

						// Decodes up to 16 bytes from i as ASCII, so non-ASCII bytes decode as
						// '?'. Because i is a multiple of 16, j%16 below indexes this array at
						// byte j. Bytes 0, 10, 13 and 32 print as '.', bytes before start print as
						// a space, and bytes past the range print nothing.
						board = System.Text.Encoding.ASCII.GetChars(data, i, ((i+16) <= dataLength? 16 : (dataLength - i)));
						for (int j=i; j<(i+16); ++j) 
						{
							if (j<dataLength && (j - start)<count)
							{
								if (j>=start && j < dataLength)
								{
									switch (data[j])
									{
									case 0:
									case 10:
    								case 13:
									case 32:
										buff.Append(".");
										break;
									default:
                        buff.Append(board[j%16]);
										break;
									}
								}
								else
								{
									buff.Append(" ");
								}
							}
						}
						buff.Append(ls);
						for (int j=0; j<16; ++j)
						{
							prevhexbits[j] = hexbits[j];
						}
						dupCount = 0;
					}
				}
				// Flushes a run of duplicates that lasts to the end of the data.
				if (dupCount > 0)
				{
					buff.Append(dup(dupCount));
				}
			}
			else
			{
				buff.Append("data is null");
			}
			TraceWrite(tc, null, buff.ToString(), "d");
		}

		public static void Exception(TraceComponent tc,
			System.Exception ex)
		{
			if (tc.EventEnabled) 
			{
				TraceWrite(tc, null, ex.ToString(), "X");
			}
		}

    /// <summary>
    /// Existing CRLF pairs are collapsed first so they are not doubled, so "a\r\nb\nc" becomes
    /// "a\r\nb\r\nc". A lone CR is left as is.
    /// </summary>
    public static string ConvertWithWindowsNewLines(string input)
    {
      input = input.Replace(ls, "\n");
      return input.Replace("\n", ls);
    }

		/// <summary>
		/// Converts a byte count to whole kilobytes, clamped to 1..Int32.MaxValue: 102400 gives
		/// 100, and 500 gives 1 rather than 0.
		/// </summary>
		private static void UpdateVolatileSize(long size) 
		{
			size = size / 1024;
			long min = 1;
    
			size = (size > Int32.MaxValue ? Int32.MaxValue : size);
			traceFileSizeK_ = (int)Math.Max(min, size);
		}
  
		private static int CurrentThreadId()
		{
			return Thread.CurrentThread.ManagedThreadId;
		}

		/// <summary>
		/// Pads ids shorter than four digits with zeros, so 7 gives "0007", while 12345 stays as
		/// is.
		/// </summary>
		private static String CurrentThreadIdAsString()
		{
			String id = CurrentThreadId().ToString();
			String id4 = CurrentThreadId().ToString("d04");
			if(id.Length>=4)
			{
				return id;
			}
			else
			{
				return id4;
			}
		}

		/// <summary>
		/// Writes one character per level, with '+' at every fifth level, so depth 7 gives
		/// "----+--".
		/// </summary>
		private static String CreateIndentationString(int depth)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < depth; ++i)
			{
				if (((i+1) % 5) == 0)
				{
					sb.Append("+");
				}
				else
				{
					sb.Append("-");
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// A thread seen for the first time is stored as 1 whatever modifyBy is. After that,
		/// modifyBy is added to the stored depth.
		/// </summary>
		private static void ModifyDepthCounter(int threadId, int modifyBy)
		{
			lock (depthTable.SyncRoot)
			{
				if(depthTable.ContainsKey(threadId))
				{
					depthTable[threadId] = (int)depthTable[threadId] + modifyBy;
				}
				else
				{
					depthTable[threadId] = 1;
				}
			}
		}
    
		/// <summary>
		/// Threads that have never entered report a depth of 0.
		/// </summary>
		private static int GetDepthCounter(int threadId)
		{
			if(depthTable.ContainsKey(threadId))
			{
				return (int)depthTable[threadId];
			}
			else
			{
				return 0;
			}
		}
	}
}
