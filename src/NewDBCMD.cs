/*
 * Creates the SA30 database with createdb, run through RunCmd after PGPASSWORD is set and
 * Postgres's bin folder is appended to PATH; the exit code is not read here, so what createdb
 * printed ends up only in the log.
 */
using System;

namespace CustomAction
{
    class NewDBCMD
    {
        public void NewDB(string postgresInstallPath, string postgresLoginPassword)
        {
            Environment.SetEnvironmentVariable("PGPASSWORD", postgresLoginPassword);

            //Run system command to create database
            Environment.SetEnvironmentVariable("PATH", Environment.GetEnvironmentVariable("PATH") + ";" + postgresInstallPath + @"\bin");

            string runCmd = @"createdb.exe --host localhost --username postgres --no-password ""SA30""";
            RunCmd ql = new RunCmd(runCmd, @"C:\dumpResult.txt", true, "Append", "DB New");
            ql.Result();
        }
    }
}
