using System;

namespace CustomAction
{
    class InitialPostgresSA30
    {
        public void CreateSA30DB(string postgresDir, string postgresLoginPassword)
        {
            Environment.SetEnvironmentVariable("PGPASSWORD", postgresLoginPassword);

            // The caller passes POSTGRESQL_DIR without the version folder.
            Environment.SetEnvironmentVariable("PATH", Environment.GetEnvironmentVariable("PATH") + ";" + postgresDir + @"9.2\bin");

            string runCmd = @"createdb.exe --host localhost --username postgres --no-password ""SA30""";
            RunCmd ql = new RunCmd(runCmd, @"C:\dumpResult.txt", true, "Append", "DB Initial");
            ql.Result();
        }
    }
}
