/*
 * Drives the service executable through its install, run and uninstall commands under Mono. Each
 * test points MONO_REGISTRY_PATH at a fresh temporary folder, so settings written by one test
 * never reach another. Install writes values.xml under that folder, and the tests read it back or
 * edit it through ValuesFile and Value. Running with no command starts the service, which is
 * probed over HTTP on Port and ended with INT or TERM signals. Afterwards, leftover V275 programs
 * are looked up by process name.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace V275.Tests
{
    /// <summary>
    /// Runs V275Service.exe as a user does, each test with a registry of its own.
    /// </summary>
    public class ServiceTests
    {
        /// <summary>
        /// The tray tests install on 18276, so the system servers of the two test classes use
        /// different ports.
        /// </summary>
        const string Port = "18275";
        /// <summary>
        /// xunit builds a new instance of this class for each test, so each test gets its own empty
        /// registry, data folder and install folder.
        /// </summary>
        readonly string _registry = Helpers.TempDir();
        readonly string _data = Helpers.DataDir();
        readonly string _install = Helpers.TempDir();

        /// <summary>
        /// This is where Mono's file-backed registry keeps the service's LocalMachine key. A failed
        /// install must leave it absent, and uninstall removes its folder.
        /// </summary>
        string ValuesFile
        {
            get { return Path.Combine(_registry, "LocalMachine", "software", "omron", "v275service", "values.xml"); }
        }

        /// <summary>
        /// Returns null when no value has that name, so reading .Value on a setting that was never
        /// written throws NullReferenceException.
        /// </summary>
        XElement Value(string name)
        {
            return XDocument.Load(ValuesFile).Root.Elements("value").FirstOrDefault(v => (string)v.Attribute("name") == name);
        }

        /// <summary>
        /// The image, data and install switches always come first, and extras follow. The
        /// missing-folder test relies on a later switch of the same name replacing the earlier one.
        /// </summary>
        int Install(out string output, string image, params string[] more)
        {
            return Helpers.RunService(_registry, out output, new[] { "install", "-V275Image:" + image, "-DataDirectory:" + _data, "-InstallDirectory:" + _install }.Concat(more).ToArray());
        }

        [Fact]
        public void Install_StoresTheSettings()
        {
            string output;
            // The registry starts empty, so the port must be given here. Exit code 0 means the
            // install succeeded.
            Assert.Equal(0, Install(out output, Helpers.V275Image, "-SystemServerPort:" + Port));

            Assert.Equal(Helpers.V275Image, Value("V275Image").Value);
            Assert.Equal(Port, Value("SystemServerPort").Value);
            Assert.Equal(_data, Value("DataDirectory").Value);
            Assert.Equal(_install, Value("InstallDirectory").Value);
            // No switch sets LogFile or DebugPause, yet install writes them with an empty string
            // and 0.
            Assert.Equal("", Value("LogFile").Value);
            Assert.Equal("0", Value("DebugPause").Value);
        }

        [Theory]
        [InlineData("image", "Invalid application path")]
        [InlineData("data", "Invalid data directory specified")]
        [InlineData("install", "Invalid install directory specified")]
        public void Install_WithAMissingImageOrFolder_FailsAndWritesNothing(string missing, string message)
        {
            string output;
            // Only one argument is made invalid per case. The unused slots repeat the valid port
            // switch, so the argument list keeps the same shape.
            string image = missing == "image" ? "/no/such/V275" : Helpers.V275Image;
            string data = missing == "data" ? "-DataDirectory:/no/such/data" : "-SystemServerPort:" + Port;
            string install = missing == "install" ? "-InstallDirectory:/no/such/install" : "-SystemServerPort:" + Port;

            Assert.NotEqual(0, Install(out output, image, data, install));

            Assert.Contains(message, output);
            // A failing install must not leave a partly written registry behind.
            Assert.False(File.Exists(ValuesFile));
        }

        [Fact]
        public void Install_WithoutAPort_KeepsThePortInTheRegistry()
        {
            string output;
            Install(out output, Helpers.V275Image, "-SystemServerPort:" + Port);

            // The second install has no -SystemServerPort. It must still succeed and keep 18275
            // from the first install rather than reset the value.
            Assert.Equal(0, Install(out output, Helpers.V275Image));

            Assert.Equal(Port, Value("SystemServerPort").Value);
        }

        [Fact]
        public void Run_LaunchesTheProgram_AndCtrlC_ShutsItDown()
        {
            string output;
            Install(out output, Helpers.V275Image, "-SystemServerPort:" + Port);
            // Edits the installed settings directly: LogFile gets the install folder, DebugPause
            // gets 3, and a new ArgAppend value is added. Each change should then appear in the
            // launch line.
            XDocument values = XDocument.Load(ValuesFile);
            values.Root.Elements("value").First(v => (string)v.Attribute("name") == "LogFile").Value = _install;
            values.Root.Elements("value").First(v => (string)v.Attribute("name") == "DebugPause").Value = "3";
            values.Root.Add(new XElement("value", new XAttribute("name", "ArgAppend"), new XAttribute("type", "string"), "extra=1"));
            values.Save(ValuesFile);

            ServiceRun run = Helpers.StartService(_registry);
            // The captured output is the failure message, so a service that never answers shows
            // what it printed.
            Assert.True(Helpers.WaitFor(() => Helpers.Get(Port, "devices") != null), run.Output);
            Assert.False(run.Process.HasExited);
            // With these settings, root is the folder of the image and webPort is 18275. install
            // and log are both the install folder, because {2} is used twice. debugPause is 3, and
            // the ArgAppend text is added unquoted at the end.
            Assert.Contains(string.Format("\"root={0}\" \"process=system\" \"webPort={1}\" \"install={2}\" \"data={3}\" \"log={2}\" \"debugPause=3\" extra=1",
                Path.GetDirectoryName(Helpers.V275Image), Port, _install, _data), run.Output);

            // INT is the signal Ctrl+C sends. The service must ask the program to shut down in 10
            // seconds and exit with 0.
            Helpers.Signal(run.Process, "INT");

            Assert.True(run.Process.WaitForExit(20000));
            Assert.Equal(0, run.Process.ExitCode);
            Assert.Contains("PUT /api/printinspection/system/shutdown?timeUntilShutdown=10 200", run.Output);
            Assert.Empty(Process.GetProcessesByName("V275"));
        }

        [Fact]
        public void Run_WithNoProgramAtTheImage_EndsNotInstalled_AndKillsAV275ThatStays()
        {
            string output;
            // Install needs the image file to exist, so an empty file is written and then deleted
            // once the settings are stored. At run time the image is gone.
            string image = Path.Combine(Helpers.TempDir(), "V275");
            File.WriteAllText(image, "");
            Install(out output, image, "-SystemServerPort:" + Port);
            File.Delete(image);
            // A process named V275 that ignores the shutdown request.
            string stray = Path.Combine(Helpers.TempDir(), "V275");
            // A copy of sleep named V275 gives a process with that name that keeps running for 60
            // seconds unless something kills it.
            File.Copy("/bin/sleep", stray);
            Process.Start("chmod", "+x " + stray).WaitForExit();
            Process leftover = Process.Start(stray, "60");

            // 2 is the Topshelf stand-in's TopshelfExitCode.ServiceNotInstalled.
            Assert.Equal(2, Helpers.RunService(_registry, out output));

            // The leftover process must be gone within a second of the service exiting, and the
            // output must report the kill.
            Assert.True(leftover.WaitForExit(1000), output);
            Assert.Contains("Killed process", output);
        }

        [Fact]
        public void Uninstall_RemovesTheSettings()
        {
            string output;
            Install(out output, Helpers.V275Image, "-SystemServerPort:" + Port);

            Assert.Equal(0, Helpers.RunService(_registry, out output, "uninstall"));

            // The whole key folder goes, not only values.xml.
            Assert.False(Directory.Exists(Path.GetDirectoryName(ValuesFile)));
        }

        [Fact]
        public void SigTerm_CallsShutdown()
        {
            string output;
            Install(out output, Helpers.V275Image, "-SystemServerPort:" + Port);
            ServiceRun run = Helpers.StartService(_registry);
            Assert.True(Helpers.WaitFor(() => Helpers.Get(Port, "devices") != null), run.Output);

            // TERM is the other shutdown signal. Only the shutdown message is checked, with up to
            // 20 seconds for the exit.
            Helpers.Signal(run.Process, "TERM");

            Assert.True(run.Process.WaitForExit(20000));
            Assert.Contains("WinService Shutdown command received.", run.Output);
            // Kills any V275 still running, so later tests that check by process name start with
            // none.
            foreach (Process program in Process.GetProcessesByName("V275"))
            {
                program.Kill();
            }
        }
    }
}
