/*
 * Empties every table in the public schema of SA30. It runs a psql DO block that loops over
 * pg_tables and truncates each table with CASCADE, through RunCmd, after PGPASSWORD is set and the
 * bin folder of postgresInstallPath is appended to PATH.
 */
using System;

namespace CustomAction
{
    class CleanDBTableDataCMD
    {
        public void CleanDBTableData(string postgresInstallPath, string postgresLoginPassword)
        {
            Environment.SetEnvironmentVariable("PGPASSWORD", postgresLoginPassword);

            //Run system command to empty the tables of the database
            Environment.SetEnvironmentVariable("PATH", Environment.GetEnvironmentVariable("PATH") + ";" + postgresInstallPath + @"\bin");

            string runCmd = @"psql.exe --host localhost --username postgres --no-password --dbname ""SA30"" --command ""DO $$DECLARE t text; BEGIN FOR t IN SELECT tablename FROM pg_tables WHERE schemaname = 'public' LOOP EXECUTE 'TRUNCATE TABLE public.' || quote_ident(t) || ' CASCADE'; END LOOP; END$$""";
            RunCmd ql = new RunCmd(runCmd, @"C:\dumpResult.txt", true, "Append", "DB Clean Table Data");
            ql.Result();
        }
    }
}
