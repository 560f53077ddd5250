/*
 * Restores a custom-format dump into SA30 with pg_restore --clean --if-exists, which drops
 * existing objects before recreating them, and keeps whether the command failed for IsResultError.
 */
using System;

namespace CustomAction
{
    class RestoreDBCMD
    {
        private bool isResultError;

        public RestoreDBCMD(string postgresInstallPath, string postgresLoginPassword, string path, string fileName)
        {
            Environment.SetEnvironmentVariable("PGPASSWORD", postgresLoginPassword);

            //Run system command to restore database
            Environment.SetEnvironmentVariable("PATH", Environment.GetEnvironmentVariable("PATH") + ";" + postgresInstallPath + @"\bin");

            // A zip path stands for the folder it was extracted to.
            string folder = path.Replace(".zip", "").TrimEnd('\\');
            // Example: path "D:\b\x.zip" and fileName F give the file "D:\b\x\F"; every ".zip" in
            // the path is removed, not only a trailing one.
            string runCmd = @"pg_restore.exe --host localhost --username postgres --no-password --clean --if-exists --dbname ""SA30"" """ + folder + "\\" + fileName + @"""";
            RunCmd ql = new RunCmd(runCmd, @"C:\dumpResult.txt", true, "Append", "DB Restore");
            ql.Result();
            // This is the exit code of cmd /c, which passes on that of pg_restore; any nonzero
            // value counts as an error.
            isResultError = ql.ExitCode != 0;
        }

        public bool IsResultError()
        {
            return isResultError;
        }
    }
}
