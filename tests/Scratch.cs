using System;
using System.Diagnostics;
using System.IO;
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
    }
}
