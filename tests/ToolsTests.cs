using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.CodeDom.Compiler;
using IBM.WMQ;
using Microsoft.CSharp;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A stand-in of its own for the tool tests, with the queues they use, and the user class the runmqdnm
    /// tests hand it, built into its own assembly as a user builds one.
    /// </summary>
    public sealed class ToolsFixture : IDisposable
    {
        /// <summary>The user class: adds each message to the file named by the user data; a message starting "fail" makes it throw.</summary>
        private const string UserClass = @"
using System.IO;
using IBM.WMQ;
using IBM.WMQMonitor;
public class RecordingTrigger : IMQObjectTrigger
{
    public void Execute(MQQueueManager qmgr, MQQueue queue, MQMessage message, string param)
    {
        string text = message.ReadString(message.MessageLength);
        if (text.StartsWith(""fail"")) throw new System.InvalidOperationException(""handler refused "" + text);
        File.AppendAllText(param, text + ""\n"");
    }
}";
        public readonly QueueManagerFixture Qm;
        /// <summary>
        /// A directory of its own per fixture keeps RecordingTrigger.dll from clashing with another
        /// run.
        /// </summary>
        public readonly string UserAssembly = Path.Combine(Path.GetTempPath(), "tools-" + Guid.NewGuid().ToString("N"), "RecordingTrigger.dll");
        private readonly string definitions = Path.Combine(Path.GetTempPath(), "tools-" + Guid.NewGuid().ToString("N") + ".definitions");

        public ToolsFixture()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(UserAssembly));
            // The user class compiles against the amqmdnetstd.dll in bin/, the only reference
            // given.
            var options = new CompilerParameters(new[] { Path.Combine(ProgramRunner.BinDir, "amqmdnetstd.dll") }, UserAssembly);
            CompilerResults built = new CSharpCodeProvider().CompileAssemblyFromSource(options, UserClass);
            // A compile error stops the fixture, so no tool test runs without the user assembly.
            if (built.Errors.HasErrors) throw new InvalidOperationException("user class: " + built.Errors[0]);
            // Each test uses its own queue, so leftover messages do not cross between tests.
            // TOOLS.BAD has backout threshold 1 and a backout queue. TOOLS.DEAD has threshold 1
            // and none, so its message goes to the dead-letter queue TOOLS.DLQ.
            File.WriteAllText(definitions,
                "qmgr QM1 deadq=TOOLS.DLQ cmdlevel=750 sharecnv=10\n" +
                "qlocal TOOLS.JOB\nqlocal TOOLS.END\nqlocal TOOLS.TRAN\nqlocal TOOLS.DLQ\nqlocal TOOLS.BACKOUT\n" +
                "qlocal TOOLS.BAD bothresh=1 boqname=TOOLS.BACKOUT\nqlocal TOOLS.DEAD bothresh=1\n");
            Qm = new QueueManagerFixture(definitions);
        }

        public void Dispose()
        {
            Qm.Dispose();
            File.Delete(definitions);
        }
    }

    /// <summary>
    /// The tools as a user runs them: rundotnetcred (019), runmqdnm (016) and endmqdnm (018) against the
    /// stand-in (found through MQSERVER), WmqDotnetXAMonitor (020).
    /// </summary>
    public class ToolsTests : IClassFixture<ToolsFixture>
    {
        private readonly QueueManagerFixture qm;
        private readonly string userAssembly;

        public ToolsTests(ToolsFixture fixture)
        {
            qm = fixture.Qm;
            userAssembly = fixture.UserAssembly;
        }

        // ------------------------------------------------------------ helpers

        private static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "tools-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Starts a bin/ program under mono with MQSERVER pointing at the stand-in (and a trace file when given).</summary>
        private Process Start(string exe, string args, StringBuilder output, string trace = null, string exePath = null)
        {
            // The exe path is quoted for paths with spaces.
            var psi = new ProcessStartInfo("mono", "\"" + (exePath ?? Path.Combine(ProgramRunner.BinDir, exe)) + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                WorkingDirectory = ProgramRunner.BinDir,
            };
            // MONO_IOMAP=all lets mono resolve file names regardless of case and path separator.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["MQSERVER"] = qm.MQSERVER;
            if (trace != null) psi.EnvironmentVariables["MQDOTNET_TRACE"] = trace;
            var p = Process.Start(psi);
            // stdout and stderr go into one builder under its lock, because the handlers run on
            // different threads.
            p.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            p.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            // stdin is closed at once, so a program that waits for a key sees end of input instead
            // of hanging.
            p.StandardInput.Close();
            return p;
        }

        private static int Finish(Process p, int timeoutMs = 60000)
        {
            if (!p.WaitForExit(timeoutMs))
            {
                p.Kill();
                throw new TimeoutException("program did not end");
            }
            // After a timed WaitForExit, the parameterless call waits for the redirected output
            // handlers to finish, so output is complete.
            p.WaitForExit();
            return p.ExitCode;
        }

        private (int ExitCode, string Output) Run(string exe, string args, string trace = null, string exePath = null)
        {
            var output = new StringBuilder();
            int rc = Finish(Start(exe, args, output, trace, exePath));
            return (rc, output.ToString());
        }

        private MQQueueManager Connect() => qm.Connect();

        private void Put(string queueName, params string[] texts)
        {
            MQQueueManager mgr = Connect();
            MQQueue q = mgr.AccessQueue(queueName, MQC.MQOO_OUTPUT);
            foreach (string text in texts)
            {
                var m = new MQMessage { Format = MQC.MQFMT_STRING };
                m.WriteString(text);
                q.Put(m);
            }
            q.Close();
            mgr.Disconnect();
        }

        /// <summary>Gets (removes) the first message of a queue, or null when there is none.</summary>
        private MQMessage Get(string queueName)
        {
            MQQueueManager mgr = Connect();
            try
            {
                MQQueue q = mgr.AccessQueue(queueName, MQC.MQOO_INPUT_AS_Q_DEF);
                var m = new MQMessage();
                // NO_WAIT makes an empty queue fail at once with MQRC_NO_MSG_AVAILABLE, which is
                // turned into null.
                q.Get(m, new MQGetMessageOptions { Options = MQC.MQGMO_NO_WAIT });
                q.Close();
                return m;
            }
            catch (MQException e) when (e.ReasonCode == MQC.MQRC_NO_MSG_AVAILABLE)
            {
                return null;
            }
            finally
            {
                mgr.Disconnect();
            }
        }

        /// <summary>
        /// The open input count is non-zero while a monitor holds the queue open for input. This is
        /// how a test knows runmqdnm is waiting.
        /// </summary>
        private int OpenInputCount(string queueName)
        {
            MQQueueManager mgr = Connect();
            MQQueue q = mgr.AccessQueue(queueName, MQC.MQOO_INQUIRE);
            int[] values = new int[1];
            q.Inquire(new[] { MQC.MQIA_OPEN_INPUT_COUNT }, values, null);
            q.Close();
            mgr.Disconnect();
            return values[0];
        }

        private string Monitor(string queue, string userData, string more = "")
        {
            // -t bounds the wait for a message, so the monitor ends when none comes. The user data
            // is quoted because it is a file path.
            return "-q " + queue + " -m QM1 -a \"" + userAssembly + "\" -u \"" + userData + "\" -t 2 -l 1 " + more;
        }

        // ------------------------------------------------------------ rundotnetcred (019)

        private static string Decrypt(string fileText, byte[] key)
        {
            // The file is "<DOTNET>2!cipher!iv": splitting "<DOTNET>2!abc!def" on '!' gives
            // "<DOTNET>2", "abc" and "def". Both fields are Base64.
            Assert.StartsWith("<DOTNET>2!", fileText);
            string[] parts = fileText.Split('!');
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = Convert.FromBase64String(parts[2]);
                byte[] cipher = Convert.FromBase64String(parts[1]);
                // Aes.Create defaults to CBC with PKCS7 padding, so the final block strips the
                // padding.
                byte[] plain = aes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length);
                return Encoding.UTF8.GetString(plain);
            }
        }

        [Theory]
        [InlineData(16, "AES-128")]
        [InlineData(32, "AES-256")]
        public void Rundotnetcred_KeyFile_WritesPasswordThatDecryptsWithKeyAndPrintedIV(int keyBytes, string announced)
        {
            string dir = NewDir();
            byte[] key = new byte[keyBytes];
            RandomNumberGenerator.Create().GetBytes(key);
            File.WriteAllText(Path.Combine(dir, "key.txt"), Convert.ToBase64String(key) + "\n");

            var (rc, output) = ProgramRunner.Run("rundotnetcred.exe", "-p s3cret-pw -sf key.txt", dir);

            Assert.Equal(0, rc);
            Assert.Contains(announced, output);
            string file = Assert.Single(Directory.GetFiles(dir, "ENCRYPT_*.txt"));
            string text = File.ReadAllText(file);
            // The IV printed on the output must be the same as the file's last field.
            string iv = Regex.Match(output, @"vector\(IV\) : (\S+)").Groups[1].Value;
            Assert.EndsWith("!" + iv, text);
            Assert.Equal("s3cret-pw", Decrypt(text, key));
        }

        [Fact]
        public void Rundotnetcred_WithoutKeyFile_UsesTheAllZeroDefaultKey()
        {
            string dir = NewDir();

            var (rc, output) = ProgramRunner.Run("rundotnetcred.exe", "-p s3cret-pw", dir);

            Assert.Equal(0, rc);
            Assert.Contains("default key", output);
            Assert.Equal("s3cret-pw", Decrypt(File.ReadAllText(Assert.Single(Directory.GetFiles(dir, "ENCRYPT_*.txt"))), new byte[32]));
        }

        [Theory]
        [InlineData("AAECAwQFBgcICQoLDA0ODxAREhMUFRYX", "Please use either a key of sizes")]   // 24 bytes (192 bits)
        [InlineData("not*base64*key!", "Use a Base64 encoded Key")]
        public void Rundotnetcred_KeyOfOtherLengthOrNotBase64_IsRefused(string keyText, string message)
        {
            string dir = NewDir();
            File.WriteAllText(Path.Combine(dir, "key.txt"), keyText);

            var (rc, output) = ProgramRunner.Run("rundotnetcred.exe", "-p s3cret-pw -sf key.txt", dir);

            Assert.Contains(message, output);
            // A refused key must leave no ENCRYPT_ file behind.
            Assert.Empty(Directory.GetFiles(dir, "ENCRYPT_*.txt"));
        }

        [Fact]
        public void Rundotnetcred_NoArguments_ShowsUsage()
        {
            var (rc, output) = ProgramRunner.Run("rundotnetcred.exe", "");

            Assert.Equal(0, rc);
            Assert.Contains("AMQ8516I: rundotnetcred encrypts a password", output);
            Assert.Contains("Usage: <program> -p", output);
        }

        // ------------------------------------------------------------ runmqdnm (016) and endmqdnm (018)

        [Fact]
        public void Runmqdnm_PassesEachMessageWithUserDataToTheUserClass_AndEndsWhenNoneComes()
        {
            string record = Path.Combine(NewDir(), "record.txt");
            Put("TOOLS.JOB", "first", "second");

            var (rc, output) = Run("runmqdnm.exe", Monitor("TOOLS.JOB", record));

            Assert.True(rc == 0, output);
            Assert.Equal("first\nsecond\n", File.ReadAllText(record));
            // Both messages were taken, so the queue is empty afterwards.
            Assert.Null(Get("TOOLS.JOB"));
        }

        [Fact]
        public void Runmqdnm_FailingHandler_BacksOut_ThenPastThresholdMovesToBackoutQueue()
        {
            string record = Path.Combine(NewDir(), "record.txt");
            Put("TOOLS.BAD", "fail-once");

            // The first run: the handler throws, the run ends with 71, and the message goes back
            // with backout count 1. The second run finds the count at threshold 1 and moves the
            // message without calling the handler.
            var first = Run("runmqdnm.exe", Monitor("TOOLS.BAD", record));
            var second = Run("runmqdnm.exe", Monitor("TOOLS.BAD", record));

            Assert.Equal(71, first.ExitCode);
            Assert.Contains("AMQ8378E: Unexpected exception: handler refused fail-once", first.Output);
            Assert.True(second.ExitCode == 0, second.Output);
            Assert.Contains("AMQ8382I", second.Output);
            Assert.Contains("'TOOLS.BACKOUT'", second.Output);
            Assert.Null(Get("TOOLS.BAD"));
            MQMessage moved = Get("TOOLS.BACKOUT");
            Assert.Equal(1, moved.BackoutCount);
            Assert.Equal("fail-once", moved.ReadString(moved.MessageLength));
        }

        [Fact]
        public void Runmqdnm_PastThresholdWithoutBackoutQueue_PutsMessageWithDeadLetterHeaderOnDLQ()
        {
            string record = Path.Combine(NewDir(), "record.txt");
            Put("TOOLS.DEAD", "fail-dead");

            Run("runmqdnm.exe", Monitor("TOOLS.DEAD", record));
            var second = Run("runmqdnm.exe", Monitor("TOOLS.DEAD", record));

            Assert.True(second.ExitCode == 0, second.Output);
            Assert.Contains("'TOOLS.DLQ'", second.Output);
            MQMessage dead = Get("TOOLS.DLQ");
            Assert.Equal(MQC.MQFMT_DEAD_LETTER_HEADER, dead.Format);
            // The dead-letter header starts with StrucId "DLH ", Version, Reason and then the
            // 48-character destination queue name.
            Assert.Equal("DLH ", dead.ReadString(4));
            dead.ReadInt4();                                   // version
            Assert.Equal(MQC.MQRC_BACKED_OUT, dead.ReadInt4());  // reason
            Assert.Equal("TOOLS.DEAD", dead.ReadString(48).Trim());
            // DataLength is what remains after the header fields read so far. The original message
            // text is at its end.
            Assert.EndsWith("fail-dead", dead.ReadString(dead.DataLength));
        }

        [Fact]
        public void Endmqdnm_StopsTheRunningMonitor_AndRunmqdnmEnablesGetAgainOnStart()
        {
            string record = Path.Combine(NewDir(), "record.txt");
            var monitorOutput = new StringBuilder();
            // No -t: the first get waits without limit.
            Process monitor = Start("runmqdnm.exe", "-q TOOLS.END -m QM1 -a \"" + userAssembly + "\" -u \"" + record + "\"", monitorOutput);
            // Polls up to 300 × 100 ms = 30 s until the monitor has the queue open, so endmqdnm
            // does not run before the monitor is waiting.
            for (int i = 0; i < 300 && OpenInputCount("TOOLS.END") == 0; i++) Thread.Sleep(100);

            var end = Run("endmqdnm.exe", "-q TOOLS.END -m QM1");

            Assert.True(end.ExitCode == 0, end.Output);
            Assert.True(monitor.WaitForExit(20000), "runmqdnm did not end");
            // Finish is called only after the bounded wait, and it supplies the exit code.
            Assert.True(Finish(monitor) == 0, monitorOutput.ToString());

            Put("TOOLS.END", "after-restart");
            var again = Run("runmqdnm.exe", Monitor("TOOLS.END", record));
            Assert.True(again.ExitCode == 0, again.Output);
            // Nothing was recorded by the stopped monitor, so the record holds only the message
            // taken after the restart.
            Assert.Equal("after-restart\n", File.ReadAllText(record));
        }

        [Fact]
        public void Runmqdnm_Transactional_EndsAtTheComPlusCallMonoLacks_LeavingTheMessage()
        {
            string record = Path.Combine(NewDir(), "record.txt");
            Put("TOOLS.TRAN", "tran");

            var (rc, output) = Run("runmqdnm.exe", Monitor("TOOLS.TRAN", record, "-s"));

            // On mono the -s path ends with NotImplementedException and exit 71 before the handler
            // runs. No record file is written and the message stays on the queue.
            Assert.Equal(71, rc);
            Assert.Contains("AMQ8378E", output);
            Assert.Contains("NotImplementedException", output);
            Assert.False(File.Exists(record));
            Assert.Equal("tran", Get("TOOLS.TRAN").ReadString(4));
        }

        [Theory]
        [InlineData("", 36, "AMQ8372E: The required option -q is missing.")]
        [InlineData("-q TOOLS.JOB -a x.dll -x", 36, "AMQ8371E: Unexpected option or argument 'x'.")]
        [InlineData("-q TOOLS.JOB -a x.dll -t soon", 36, "AMQ8373E: The argument 'soon' is not valid.")]
        [InlineData("-q TOOLS.JOB -a missing.dll", 36, "AMQ8379E: Assembly 'missing.dll' could not be loaded.")]
        [InlineData("-q NO.SUCH.QUEUE -m QM1 -a {asm}", 133, "AMQ8376E: Queue 'NO.SUCH.QUEUE' is not known on queue manager 'QM1'.")]
        [InlineData("-q TOOLS.JOB -m QMX -a {asm}", 72, "AMQ8374E: Queue manager 'QMX' is not known.")]
        public void Runmqdnm_WrongOptionsOrObjects_GiveMessageAndExitCode(string args, int exitCode, string message)
        {
            // {asm} becomes the quoted path of the compiled user assembly.
            var (rc, output) = Run("runmqdnm.exe", args.Replace("{asm}", "\"" + userAssembly + "\""));

            Assert.Equal(exitCode, rc);
            Assert.Contains(message, output);
            // Exit 36 prints usage, except when the assembly cannot be loaded.
            if (exitCode == 36 && !message.Contains("AMQ8379E"))
            {
                Assert.Contains("AMQ8370I: Usage: runmqdnm -q QueueName -a AssemblyName", output);
            }
        }

        [Theory]
        [InlineData("", 36, "AMQ8392E: The required option -q is missing.")]
        [InlineData("-q TOOLS.END -x", 36, "AMQ8391E: Unexpected option or argument 'x'.")]
        [InlineData("-q NO.SUCH.QUEUE -m QM1", 133, "AMQ8396E: Queue 'NO.SUCH.QUEUE' is not known on queue manager 'QM1'.")]
        [InlineData("-q TOOLS.END -m QMX", 72, "AMQ8394E: Queue manager 'QMX' is not known.")]
        public void Endmqdnm_WrongOptionsOrObjects_GiveMessageAndExitCode(string args, int exitCode, string message)
        {
            var (rc, output) = Run("endmqdnm.exe", args);

            Assert.Equal(exitCode, rc);
            Assert.Contains(message, output);
        }

        // ------------------------------------------------------------ WmqDotnetXAMonitor (020)

        [Fact]
        public void XAMonitor_RecoveryPass_FindsNothingInDoubt()
        {
            string trace = Path.Combine(NewDir(), "xa.trc");

            // The trace file receives the in-doubt count that the test reads.
            var (rc, output) = Run("WmqDotnetXAMonitor.exe", "-n 127.0.0.1(" + qm.Port + ") -c SYSTEM.DEF.SVRCONN -m QM1", trace);

            Assert.Equal(0, rc);
            Assert.Contains("AMQ8386I: WmqDotnetXAMonitor started.", output);
            Assert.Contains("AMQ8387I: WmqDotnetXAMonitor ended.", output);
            Assert.DoesNotContain("Exception", output);
            Assert.Contains("0 unit(s) in doubt on QM1", File.ReadAllText(trace));
        }

        [Fact]
        public void XAMonitor_AddressWithoutQueueManager_ShowsTheConnectionFailure()
        {
            // Port 1 has no queue manager, and the monitor still prints its ended message after
            // the failure.
            var (rc, output) = Run("WmqDotnetXAMonitor.exe", "-n 127.0.0.1(1) -c SYSTEM.DEF.SVRCONN");

            Assert.Contains("MQException", output);
            Assert.Contains("reason " + MQC.MQRC_Q_MGR_NOT_AVAILABLE, output);
            Assert.Contains("AMQ8387I", output);
        }

        [Theory]
        [InlineData("", "AMQ8384I: Usage: WmqDotnetXAMonitor")]
        [InlineData("-n 127.0.0.1(1414)", "AMQ8372E: The required option Channel Name is missing.")]
        [InlineData("-n 127.0.0.1(1414) -c CH -zz", "AMQ8371E: Unexpected option or argument '-zz'.")]
        [InlineData("hostA", "AMQ8373E: The argument 'hostA' is not valid.")]
        public void XAMonitor_MissingOrWrongArguments_GiveMessageAndUsage(string args, string message)
        {
            var (rc, output) = Run("WmqDotnetXAMonitor.exe", args);

            Assert.Contains(message, output);
            Assert.Contains("AMQ8384I: Usage:", output);
            Assert.DoesNotContain("Exception", output);
        }

        [Fact]
        public void XAMonitor_SecondCopy_IsRefusedWhileOneRuns()
        {
            // The first copy waits for a key at its end: under a terminal (script gives it one) it keeps running.
            var psi = new ProcessStartInfo("script", "-q -c \"mono '" + Path.Combine(ProgramRunner.BinDir, "WmqDotnetXAMonitor.exe") +
                                           "' -n '127.0.0.1(" + qm.Port + ")' -c SYSTEM.DEF.SVRCONN\" /dev/null")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            var firstOutput = new StringBuilder();
            using (Process first = Process.Start(psi))
            {
                first.OutputDataReceived += (s, e) => { lock (firstOutput) firstOutput.AppendLine(e.Data); };
                first.BeginOutputReadLine();
                try
                {
                    // Waits up to 30 s for the first copy's ended message. After that, the copy
                    // waits for a key and is still running.
                    for (int i = 0; i < 300 && !firstOutput.ToString().Contains("AMQ8387I"); i++) Thread.Sleep(100);

                    var (rc, output) = Run("WmqDotnetXAMonitor.exe", "-n 127.0.0.1(" + qm.Port + ") -c SYSTEM.DEF.SVRCONN");

                    Assert.Contains("AMQ8388I: Another copy of WmqDotnetXAMonitor is running", output);
                }
                finally
                {
                    first.Kill();
                    first.WaitForExit(10000);
                }
            }
        }

        /// <summary>A copy of the monitor with its own config file (the exe's config is read).</summary>
        private string MonitorWithConfig(string entries)
        {
            // The exe reads the .config beside it, so it is copied with its DLLs into a directory
            // of its own.
            string dir = NewDir();
            foreach (string f in new[] { "WmqDotnetXAMonitor.exe", "amqmdnetstd.dll", "QueueManager.Client.dll" })
            {
                File.Copy(Path.Combine(ProgramRunner.BinDir, f), Path.Combine(dir, f));
            }
            File.WriteAllText(Path.Combine(dir, "WmqDotnetXAMonitor.exe.config"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <configSections>\n    <sectionGroup name=\"IBM.WMQ\">\n" +
                "      <section name=\"dnetxa\" type=\"System.Configuration.NameValueSectionHandler\" />\n    </sectionGroup>\n  </configSections>\n" +
                "  <IBM.WMQ>\n    <dnetxa>\n" + entries + "    </dnetxa>\n  </IBM.WMQ>\n</configuration>\n");
            return Path.Combine(dir, "WmqDotnetXAMonitor.exe");
        }

        [Fact]
        public void XAMonitor_ConfigSection_IsUsedInsteadOfTheCommandLine()
        {
            string exe = MonitorWithConfig(
                "      <add key=\"ConnectionName\" value=\"127.0.0.1(" + qm.Port + ")\" />\n" +
                "      <add key=\"ChannelName\" value=\"SYSTEM.DEF.SVRCONN\" />\n" +
                "      <add key=\"QueueManagerName\" value=\"QM1\" />\n");
            string trace = Path.Combine(NewDir(), "xa.trc");

            // The command line names port 1 and channel IGNORED. Finding 0 units in doubt on QM1
            // shows the config values were used.
            var (rc, output) = Run(null, "-n 127.0.0.1(1) -c IGNORED", trace, exe);

            Assert.DoesNotContain("Exception", output);
            Assert.Contains("0 unit(s) in doubt on QM1", File.ReadAllText(trace));
        }

        [Fact]
        public void XAMonitor_ConfigSectionWithoutConnection_UsesTheCommandLine()
        {
            // With no connection entries in the section, connection and channel come from the
            // command line.
            string exe = MonitorWithConfig("      <add key=\"QueueManagerName\" value=\"QM1\" />\n");
            string trace = Path.Combine(NewDir(), "xa.trc");

            var (rc, output) = Run(null, "-n 127.0.0.1(" + qm.Port + ") -c SYSTEM.DEF.SVRCONN -m QM1", trace, exe);

            Assert.DoesNotContain("AMQ8384I: Usage:", output);
            Assert.Contains("0 unit(s) in doubt on QM1", File.ReadAllText(trace));
        }

        [Fact]
        public void XAMonitor_ConfigSectionWithUnknownKey_IsRefused()
        {
            // Key names are case-sensitive, so "channelname" is refused as an unexpected option.
            string exe = MonitorWithConfig("      <add key=\"channelname\" value=\"SYSTEM.DEF.SVRCONN\" />\n");

            var (rc, output) = Run(null, "", null, exe);

            Assert.Contains("AMQ8371E: Unexpected option or argument 'channelname'.", output);
        }
    }
}
