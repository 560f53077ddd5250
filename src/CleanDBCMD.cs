/*
 * Drops the local SA30 PostgreSQL database: sets PGPASSWORD, extends PATH with the install's bin
 * folder, then passes a dropdb command to RunCmd.
 */
using System;

namespace CustomAction
{
    class CleanDBCMD
    {
        public void CleanDB(string postgresInstallPath, string postgresLoginPassword)
        {
            Environment.SetEnvironmentVariable("PGPASSWORD", postgresLoginPassword);

            //Run system command to drop database
            Environment.SetEnvironmentVariable("PATH", Environment.GetEnvironmentVariable("PATH") + ";" + postgresInstallPath + @"\bin");

            // With --no-password, dropdb never prompts, so it relies on the PGPASSWORD set above.
            string runCmd = @"dropdb.exe --host localhost --username postgres --no-password  ""SA30""";
            RunCmd run = new RunCmd(runCmd, @"C:\dumpResult.txt", true, "Append", "DB Clean");
            run.Result();
        }
    }
}
