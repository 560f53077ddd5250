using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using NUnit.Framework;

namespace Tests
{
    /// <summary>
    /// Each test runs in its own scratch folder, which holds a "C:" folder (and a "c:" link to it) so
    /// that the code's C:\ paths land there under MONO_IOMAP=all. PATH is put back after each test,
    /// since the code overwrites it.
    /// </summary>
    public abstract class Scratch
    {
        protected string Dir;
        private string path;

        [SetUp]
        public void MakeScratch()
        {
            path = Environment.GetEnvironmentVariable("PATH");
            Dir = Path.Combine(Path.GetTempPath(), "ca-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Dir, "C:"));
            Sh("ln -s C: c:");
            Environment.CurrentDirectory = Dir;
            Environment.SetEnvironmentVariable("STUBS_LOG", Dir + "/stubs.log");
        }

        [TearDown]
        public void DropScratch()
        {
            Environment.SetEnvironmentVariable("PATH", path);
            Environment.CurrentDirectory = Path.GetTempPath();
            Sh("rm -rf " + Dir);
        }

        /// <summary>Runs a bash command line in the scratch folder and returns what it printed.</summary>
        protected string Sh(string command)
        {
            var info = new ProcessStartInfo("/bin/bash", "-c \"" + command.Replace("\"", "\\\"") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true, RedirectStandardError = true,
                WorkingDirectory = Dir
            };
            info.EnvironmentVariables["PATH"] = path;
            info.EnvironmentVariables["PGPASSWORD"] = "postgres";
            using (var process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return output.Trim();
            }
        }

        /// <summary>Runs SQL as postgres on localhost in the given database.</summary>
        protected string Sql(string database, string sql)
        {
            return Sh("psql -h localhost -U postgres -tA -d " + database + " -c '" + sql.Replace("'", "'\\''") + "'");
        }

        /// <summary>
        /// Plays the install utility's part, as example/ does: the parameters in the context, then
        /// OnBeforeInstall and Install (Mono's Install leaves OnBeforeInstall out).
        /// </summary>
        protected static void Install(System.Configuration.Install.Installer installer, IDictionary state, params string[] parameters)
        {
            installer.Context = new InstallContext();
            foreach (string parameter in parameters)
                installer.Context.Parameters[parameter.Split('=')[0]] = parameter.Substring(parameter.IndexOf('=') + 1);
            typeof(System.Configuration.Install.Installer).GetMethod("OnBeforeInstall", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(installer, new object[] { state });
            installer.Install(state);
        }

        /// <summary>The stand-ins' log (STUBS_LOG, set per test to the scratch folder).</summary>
        protected string StubsLog()
        {
            return File.Exists(Dir + "/stubs.log") ? File.ReadAllText(Dir + "/stubs.log") : "";
        }
    }
}
