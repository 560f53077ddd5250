/*
 * Loads a dump file from appDir into SA30 with pg_restore --no-owner, which skips the dump's
 * ownership statements, through RunCmd after PGPASSWORD and PATH are set.
 */
using System;

namespace CustomAction
{
    class RestoreDBWithoutSchemaCMD
    {
        public void RestoreDBWithoutSchema(string postgresInstallPath, string postgresLoginPassword, string appDir, string fileName)
        {
            Environment.SetEnvironmentVariable("PGPASSWORD", postgresLoginPassword);

            //Run system command to restore database
            Environment.SetEnvironmentVariable("PATH", Environment.GetEnvironmentVariable("PATH") + ";" + postgresInstallPath + @"\bin");

            // appDir and fileName are joined with no separator, so appDir must end in one.
            string runCmd = @"pg_restore.exe --host localhost --username postgres --no-password --no-owner --dbname ""SA30"" """ + appDir + fileName + @"""";
            RunCmd ql = new RunCmd(runCmd, @"C:\dumpResult.txt", true, "Append", "DB Restore without schema");
            ql.Result();
        }
    }
}
