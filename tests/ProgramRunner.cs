/*
 * Launches a built program under Mono from the distribution's bin folder and feeds it a fixed
 * stdin. It returns the exit code together with stdout followed by stderr. If the program outlives
 * the timeout, it is killed and a TimeoutException naming the command is thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    /// <summary>Starts a program of the distribution from the root bin/ folder under Mono, as a user would.</summary>
    public static class ProgramRunner
    {
        /// <summary>
        /// Resolved once, two folders above the test assembly's base folder and then into bin. It
        /// is also the default working directory.
        /// </summary>
        public static readonly string BinDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin"));

        public static (int ExitCode, string Output) Run(string exe, string args, string workDir = null, string stdin = "", int timeoutMs = 60000, IDictionary<string, string> env = null)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(BinDir, exe) + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                WorkingDirectory = workDir ?? BinDir,
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Applied after MONO_IOMAP, so a caller's env can override it. A null env adds
            // nothing.
            foreach (var v in env ?? new Dictionary<string, string>()) psi.EnvironmentVariables[v.Key] = v.Value;
            using (var p = Process.Start(psi))
            {
                p.StandardInput.Write(stdin);
                // Stdin is written in full and closed before any output is read, so a program
                // reading the console sees end of input right after the given text.
                p.StandardInput.Close();
                // Stderr drains asynchronously while stdout is read to the end, so neither pipe
                // can fill up and block the child.
                var err = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                if (!p.WaitForExit(timeoutMs)) { p.Kill(); throw new TimeoutException(exe + " " + args); }
                return (p.ExitCode, output + err.Result);
            }
        }
    }
}
