/*
 * Dumps the SA30 database into backupPath\folderName\fileName in pg_dump's custom format. All of
 * it happens in the constructor, which sets PGPASSWORD, adds Postgres's bin folder to PATH and
 * runs the command through RunCmd.
 */
using System;
using System.IO;

namespace CustomAction
{
    class BackupDBCMD
    {
        public BackupDBCMD(string postgresInstallPath, string postgresLoginPassword, string backupPath, string folderName, string fileName)
        {
            Environment.SetEnvironmentVariable("PGPASSWORD", postgresLoginPassword);

            //Run system command to dump database
            Environment.SetEnvironmentVariable("PATH", Environment.GetEnvironmentVariable("PATH") + ";" + postgresInstallPath + @"\bin");

            // Creating a folder that already exists does nothing, so repeat backups reuse it.
            Directory.CreateDirectory(backupPath + "\\" + folderName);
            string runCmd = @"pg_dump.exe --host localhost --username postgres --no-password --format custom --file """ + backupPath + "\\" + folderName + "\\" + fileName + @""" ""SA30""";
            RunCmd ql = new RunCmd(runCmd, @"C:\dumpResult.txt", true, "Append", "DB Backup");
            ql.Result();
        }
    }
}
