/*
 * Checks a PostgreSQL password by running pg_dump on one database with that password in
 * PGPASSWORD. A non-empty dump.sql in the temp folder is taken as success. The three methods
 * differ only in which database they dump, SA31 or SA30, and all write to the same temp file.
 */
using System;
using System.IO;

namespace CustomAction
{
    class CheckPostgreDBPwd
    {
        /// <summary>
        /// All three methods read this path to judge the result.
        /// </summary>
        String dumpFileToPath = Path.Combine(Path.GetTempPath(), "dump.sql");
        String dumpCommand = string.Format("pg_dump -U postgres SA31 > {0}", Path.Combine(Path.GetTempPath(), "dump.sql"));
        public CheckPostgreDBPwd() { }
        public Boolean checkPostgrePwd(String postgresInstallPath, String postgresLoginPassword)
        {
            Boolean isCorrect = false;
            RunCmd objRunCmd = new RunCmd();
            // pg_dump reads PGPASSWORD, so it does not prompt; the variable applies to this
            // process and to the processes it starts.
            Environment.SetEnvironmentVariable("PGPASSWORD", postgresLoginPassword);
            Environment.SetEnvironmentVariable("PATH", Environment.GetEnvironmentVariable("PATH") + ";" + postgresInstallPath + @"\bin");
            objRunCmd.Result(dumpCommand,"C:\\dumpResult.txt",true,"Append","Test");
            // FileInfo.Length throws FileNotFoundException when no dump file exists, so that case
            // surfaces as an exception rather than as false.
            FileInfo myFile = new FileInfo(dumpFileToPath);
            if (myFile.Length != 0)
            {
                isCorrect = true;
            }
            return isCorrect;
        }
        /// <summary>
        /// Runs the same check against the SA30 database.
        /// </summary>
        public Boolean checkPostgrePwd_SA30(String postgresInstallPath, String postgresLoginPassword)
        {
            String dumpCommand = string.Format("pg_dump -U postgres SA30 > {0}", Path.Combine(Path.GetTempPath(), "dump.sql"));
            Boolean isCorrect = false;
            RunCmd objRunCmd = new RunCmd();
            Environment.SetEnvironmentVariable("PGPASSWORD", postgresLoginPassword);
            Environment.SetEnvironmentVariable("PATH", Environment.GetEnvironmentVariable("PATH") + ";" + postgresInstallPath + @"\bin");
            objRunCmd.Result(dumpCommand, "C:\\dumpResult.txt", true, "Append", "Test");
            FileInfo myFile = new FileInfo(dumpFileToPath);
            if (myFile.Length != 0)
            {
                isCorrect = true;
            }
            return isCorrect;
        }
        /// <summary>
        /// Runs the same check as checkPostgrePwd against SA31, using its own local command string.
        /// </summary>
        public Boolean checkPostgrePwd_SA3X(String postgresInstallPath, String postgresLoginPassword)
        {
            String dumpCommand = string.Format("pg_dump -U postgres SA31 > {0}", Path.Combine(Path.GetTempPath(), "dump.sql"));
            Boolean isCorrect = false;
            RunCmd objRunCmd = new RunCmd();
            Environment.SetEnvironmentVariable("PGPASSWORD", postgresLoginPassword);
            Environment.SetEnvironmentVariable("PATH", Environment.GetEnvironmentVariable("PATH") + ";" + postgresInstallPath + @"\bin");
            objRunCmd.Result(dumpCommand, "C:\\dumpResult.txt", true, "Append", "Test");
            FileInfo myFile = new FileInfo(dumpFileToPath);
            if (myFile.Length != 0)
            {
                isCorrect = true;
            }
            return isCorrect;
        }
    }
}
