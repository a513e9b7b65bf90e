/*
 * Collects the process and assembly details once at construction and exposes them through version
 * getters and an environment trace line. Each trace point call is reduced to a short marker string
 * and passed to the base class's TraceText or TraceDetail. Object ids appear only on entry and
 * exit lines.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace IBM.WMQ
{
    /// <summary>
    /// The services of the managed MQ classes that a product can extend (001 and 017 subclass it to route
    /// the MQ classes' trace into their own): process details and the trace points, written to the
    /// common trace by default.
    /// </summary>
    public class ManagedCommonServices : CommonServices
    {
        protected int processId;
        protected int threadId;
        protected string processName;
        protected string productName;
        protected string vrmf;
        protected string cmvcLevelName;
        protected string buildDate;
        protected bool traceIsOn;
        protected bool ffstIsOn;
        protected bool logIsOn;

        public ManagedCommonServices()
        {
            Process p = Process.GetCurrentProcess();
            processId = p.Id;
            threadId = Thread.CurrentThread.ManagedThreadId;
            processName = p.ProcessName;
            productName = "amqmdnetstd";
            Version v = typeof(ManagedCommonServices).Assembly.GetName().Version;
            vrmf = v.Major + "." + v.Minor + "." + v.Build + "." + v.Revision;
            cmvcLevelName = "amqmdnetstd " + vrmf;
            // This is the assembly file's last write time in UTC, kept as a date only, or empty
            // when Location names no existing file.
            buildDate = System.IO.File.Exists(typeof(ManagedCommonServices).Assembly.Location)
                ? System.IO.File.GetLastWriteTimeUtc(typeof(ManagedCommonServices).Assembly.Location).ToString("yyyy-MM-dd") : "";
            // A snapshot of the base class's setting at construction; later changes to TraceIsOn
            // do not update this field.
            traceIsOn = TraceIsOn;
            ffstIsOn = true;
            logIsOn = true;
        }

        private Version AssemblyVersion { get { return typeof(ManagedCommonServices).Assembly.GetName().Version; } }

        public long GetMQVersion() { return AssemblyVersion.Major; }
        public long GetMQRelease() { return AssemblyVersion.Minor; }
        public long GetMQCSDApplied() { return AssemblyVersion.Build; }
        public string GetMQVRMF() { return vrmf; }

        public virtual void TraceEnvironment()
        {
            TraceText("pid=" + processId + " tid=" + threadId + " process=" + processName + " product=" + productName + " vrmf=" + vrmf);
        }

        public virtual void TraceEntry(string objectId, uint component, uint method, object[] parameters)
        {
            // The braces pair entry and exit lines for one object id; parameters and results are
            // not traced.
            TraceText(component, method, "{ " + objectId);
        }

        public virtual void TraceExit(string objectId, uint component, uint method, object result, int index, int returnCode)
        {
            TraceText(component, method, "} " + objectId + " rc=" + returnCode);
        }

        public virtual void TraceData(string objectId, uint component, uint method, ushort level, string caption, uint offset, int length, byte[] buf)
        {
            // The byte count is clamped to what lies past offset: offset 4 with length 100 on a
            // 10-byte buffer shows 6 bytes as hyphenated hex pairs. A null buffer leaves only the
            // caption and a space.
            TraceDetail(component, method, level, caption + " " + (buf == null ? "" : BitConverter.ToString(buf, (int)offset, Math.Min(length, buf.Length - (int)offset))));
        }

        public virtual void TraceUserData(string objectId, uint component, uint method, ushort level, string caption, uint offset, int length, byte[] buf)
        {
            TraceData(objectId, component, method, level, caption, offset, length, buf);
        }

        public virtual void TraceDetail(string objectId, uint component, uint method, ushort level, string text)
        {
            TraceDetail(component, method, level, text);
        }

        public virtual void TraceException(string objectId, uint component, uint method, Exception ex)
        {
            // The exception's full ToString, stack trace included, follows the marker.
            TraceText(component, method, "! " + ex);
        }
    }

    /// <summary>Names of trace points: component and method numbers as text.</summary>
    public class FUNCID
    {
        public static string GetFunctionName(uint component, uint method)
        {
            // Component 3 with method 12 gives "fn3.12".
            return "fn" + component + "." + method;
        }
    }

    /// <summary>The unmanaged client's MQI, which this library does not carry: callers test for it by type only.</summary>
    public abstract class MQFAP
    {
    }
}
