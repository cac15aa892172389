using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The service tests kill every process named V275 and the tray tests share one installed service,
// so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace V275.Tests
{
    /// <summary>
    /// Finds the built programs and runs them as a user does, under Mono.
    /// </summary>
    static class Helpers
    {
        static readonly string TestDir = Path.GetDirectoryName(typeof(Helpers).Assembly.Location);
        public static readonly string Root = FindRoot(TestDir);
        public static readonly string Configuration = Path.GetFileName(Path.GetDirectoryName(TestDir));
        public static readonly string ServiceExe = Path.Combine(Root, "src", "V275Service", "bin", Configuration, "net48", "V275Service.exe");
        public static readonly string V275Image = Path.Combine(Root, "stubs", "V275", "bin", Configuration, "net10.0", "V275");

        static string FindRoot(string dir)
        {
            return File.Exists(Path.Combine(dir, "V275.slnx")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "v275tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// A data folder holding the V275 stand-in's sample devices.json.
        /// </summary>
        public static string DataDir()
        {
            string dir = TempDir();
            File.Copy(Path.Combine(Root, "stubs", "V275", "devices.json"), Path.Combine(dir, "devices.json"));
            return dir;
        }

        /// <summary>
        /// Starts the service program; a null registry keeps this process's own.
        /// </summary>
        public static ServiceRun StartService(string registry, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + ServiceExe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            if (registry != null)
            {
                info.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            }
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return new ServiceRun(Process.Start(info));
        }

        public static int RunService(string registry, out string output, params string[] args)
        {
            ServiceRun run = StartService(registry, args);
            Assert.True(run.Process.WaitForExit(60000));
            output = run.Output;
            return run.Process.ExitCode;
        }

        /// <summary>
        /// The system server's answer to a GET, or null while it doesn't answer.
        /// </summary>
        public static string Get(string port, string path)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    return client.GetStringAsync("http://127.0.0.1:" + port + "/api/printinspection/" + path).Result;
                }
            }
            catch
            {
                return null;
            }
        }

        public static void Signal(Process process, string signal)
        {
            Process.Start("kill", "-" + signal + " " + process.Id).WaitForExit();
        }

        /// <summary>
        /// Waits for the condition, pumping window messages so that Invoke from other threads runs.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 10)
        {
            Stopwatch stopWatch = Stopwatch.StartNew();
            while (!condition())
            {
                if (stopWatch.Elapsed.TotalSeconds > seconds)
                    return false;
                Application.DoEvents();
                Thread.Sleep(50);
            }
            return true;
        }
    }

    class ServiceRun
    {
        readonly StringBuilder _output = new StringBuilder();

        public ServiceRun(Process process)
        {
            Process = process;
            process.OutputDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        public Process Process { get; private set; }

        public string Output
        {
            get { lock (_output) return _output.ToString(); }
        }
    }
}
