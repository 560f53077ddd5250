/*
 * Stand-in for InstallShield's MSI interop (InstallShield.Interop.Msi), which needs a running
 * Windows Installer session. OpenSession plays the engine's part: it hands out a handle whose
 * messages are appended to the given log file, one "Kind: text" line each.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace InstallShield.Interop
{
    public static class Msi
    {
        private static readonly Dictionary<int, string> sessionLogs = new Dictionary<int, string>();

        public enum InstallMessage
        {
            Error,
            Info
        }

        public static int OpenSession(string logFile)
        {
            lock (sessionLogs)
            {
                int handle = sessionLogs.Count + 1;
                sessionLogs.Add(handle, logFile);
                return handle;
            }
        }

        public static InstallHandle CustomActionHandle(int msiHandle)
        {
            lock (sessionLogs)
            {
                if (!sessionLogs.TryGetValue(msiHandle, out string logFile))
                {
                    throw new ArgumentException("Invalid install handle " + msiHandle);
                }
                return new InstallHandle(logFile);
            }
        }

        public class InstallHandle : IDisposable
        {
            private readonly string logFile;

            internal InstallHandle(string logFile)
            {
                this.logFile = logFile;
            }

            public void ProcessMessage(InstallMessage kind, Record record)
            {
                File.AppendAllText(logFile, kind + ": " + record.GetString(0) + Environment.NewLine);
            }

            public void Dispose()
            {
            }
        }

        public class Record : IDisposable
        {
            private readonly string[] fields;

            /// <summary>
            /// Field 0 is the format template, so a record of n fields holds n + 1 strings.
            /// </summary>
            public Record(int fieldCount)
            {
                fields = new string[fieldCount + 1];
            }

            public void SetString(int field, string value)
            {
                fields[field] = value;
            }

            internal string GetString(int field)
            {
                return fields[field];
            }

            public void Dispose()
            {
            }
        }
    }
}
