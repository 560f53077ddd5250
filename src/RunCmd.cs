/*
 * Runs a command line through the command interpreter with /c, collects its standard output and
 * error, stores the exit code in ExitCode and, when writeLog is set, writes a titled entry to a
 * log file. The parameterless Result uses the values given to the five-argument constructor, which
 * passes them to the five-argument Result; that one starts the process through the two-argument
 * overload.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace CustomAction
{
    /// <summary>
    /// Runs a command line through the command interpreter, waits for it and appends what it
    /// printed, under a title, to a log file.
    /// </summary>
    class RunCmd
    {
        private string command;
        private string logFile;
        private bool writeLog;
        private string logMode;
        private string title;

        public int ExitCode { get; private set; }

        public RunCmd() { }

        public RunCmd(string command, string logFile, bool writeLog, string logMode, string title)
        {
            this.command = command;
            this.logFile = logFile;
            this.writeLog = writeLog;
            this.logMode = logMode;
            this.title = title;
        }

        public string Result()
        {
            return Result(command, logFile, writeLog, logMode, title);
        }

        public string Result(string command, string logFile, bool writeLog, string logMode, string title)
        {
            // ComSpec names the command interpreter; PATH may have been overwritten by the caller.
            string output = Result(Environment.GetEnvironmentVariable("ComSpec") ?? "cmd.exe", "/c " + command);
            if (writeLog)
            {
                // Example: title "DB New" gives a line "==== DB New <time>", then the command line
                // and then the output, each ending in a newline.
                string text = string.Format("==== {0} {1}{2}{3}{2}{4}{2}", title, DateTime.Now, Environment.NewLine, command, output);
                // Any logMode other than "Append" overwrites the file.
                if (logMode == "Append")
                    File.AppendAllText(logFile, text);
                else
                    File.WriteAllText(logFile, text);
            }
            return output;
        }

        public string Result(string fileName, string arguments)
        {
            Process process = new Process();
            process.StartInfo.FileName = fileName;
            process.StartInfo.Arguments = arguments;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;
            process.Start();
            // Standard error is drained asynchronously while standard output is read to its end,
            // so a child that fills one pipe cannot stall the other; the result is the output text
            // followed by the error text.
            var error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd() + error.Result;
            process.WaitForExit();
            ExitCode = process.ExitCode;
            return output;
        }
    }
}
