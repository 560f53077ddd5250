/*
 * Runs the CustomActions database steps against a live PostgreSQL through psql and checks the
 * results in SA30 and in the scratch folder. Each step gets a fresh Session from NewSession and
 * reports back through flags it writes into that session, where "FALSE" means success. Backup and
 * restore are chained: the zip that BackupDBProcess writes is what RestoreDBProcess reads. All
 * tests share the one SA30 database, so each test begins by dropping or recreating it.
 */
using System.IO;
using System.Linq;
using CustomAction;
using Microsoft.Deployment.WindowsInstaller;
using NUnit.Framework;

namespace Tests
{
    /// <summary>
    /// The database actions against the PostgreSQL that .ci/run starts: SA30 on localhost, user
    /// postgres, password postgres. POSTGRESQL_DIR is a scratch folder whose 9.2\bin is appended to PATH.
    /// </summary>
    [NonParallelizable]
    public class DatabaseActionsTests : Scratch
    {
        /// <summary>
        /// {0} fills only Server_Version. Version stays 3.0.0, so the restore test can see it
        /// replaced.
        /// </summary>
        private const string Setting = "<setting><Informations><Version>3.0.0</Version><Server_Version>{0}</Server_Version></Informations></setting>";

        /// <summary>
        /// Every call gives a new Session with scratch paths. APPDIR ends in a slash here, but
        /// Backup overrides it without one.
        /// </summary>
        private Session NewSession()
        {
            var session = new Session();
            session["POSTGRESQL_DIR"] = Dir + "/pg/";
            session["AI_SQL_PASSWORD"] = "postgres";
            session["APPDIR"] = Dir + "/app/";
            return session;
        }

        private bool SA30Exists()
        {
            // psql -tA prints the bare count and Sh trims it, so an existing database gives
            // exactly "1".
            return Sql("postgres", "SELECT count(*) FROM pg_database WHERE datname = 'SA30'") == "1";
        }

        /// <summary>SA30 with one table of two rows, and an application folder with Setting.xml and an eMap image.</summary>
        private void MakeDatabaseAndApp()
        {
            // The database is dropped first so that a SA30 left behind by another test cannot make
            // CREATE fail.
            Sql("postgres", "DROP DATABASE IF EXISTS \"SA30\"");
            Sql("postgres", "CREATE DATABASE \"SA30\"");
            Sql("SA30", "CREATE TABLE device (name text); INSERT INTO device VALUES ('a'), ('b')");
            Directory.CreateDirectory(Dir + "/app/WebApp/images/eMap");
            File.WriteAllText(Dir + "/app/Setting.xml", string.Format(Setting, "3.0.0"));
            File.WriteAllText(Dir + "/app/WebApp/images/eMap/floor.png", "png");
        }

        /// <summary>
        /// Returns the IS_BACKUP_DB_PROCESS_FAIL flag, where "FALSE" means the backup worked and
        /// wrote Dir/backup1.zip.
        /// </summary>
        private string Backup(string password)
        {
            var session = NewSession();
            session["IS_USER_NEED_TO_BACKUP_DB"] = "TRUE";
            session["BACKUP_POSTGRES_LOGIN_PASSWORD"] = password;
            session["BACKUP_PATH_SET_BY_USER"] = Dir;
            session["BACKUP_FILE_NAME"] = "backup1";
            session["APPDIR"] = Dir + "/app";
            CustomActions.BackupDBProcess(session);
            return session["IS_BACKUP_DB_PROCESS_FAIL"];
        }

        [Test]
        public void Backup_then_restore_brings_rows_setting_and_images_back()
        {
            MakeDatabaseAndApp();
            Assert.AreEqual("FALSE", Backup("postgres"));
            // The zip keeps the dump as UserDBBackup.backup and Setting.xml at its root, and the
            // images under eMap/ rather than the full WebApp path.
            using (var zip = Ionic.Zip.ZipFile.Read(Dir + "/backup1.zip"))
                CollectionAssert.IsSupersetOf(zip.EntryFileNames.ToList(), new[] { "UserDBBackup.backup", "Setting.xml", "eMap/floor.png" });

            // The rows and the app folder are wiped, so anything found afterwards can only have
            // come from the zip.
            Sql("SA30", "DELETE FROM device");
            Directory.Delete(Dir + "/app", true);
            var session = NewSession();
            session["IS_USER_NEED_TO_RESTORE_DB"] = "TRUE";
            session["RESTORE_FILE_PATH_SET_BY_USER"] = Dir + "/backup1.zip";
            // 3.0.5 differs from the 3.0.0 in the backed-up Setting.xml, so the assertion below
            // shows that restore writes ProductVersion into Version.
            session["ProductVersion"] = "3.0.5";
            CustomActions.RestoreDBProcess(session);

            Assert.AreEqual("FALSE", session["IS_RESTORE_DB_PROCESS_FAIL"]);
            Assert.AreEqual("2", Sql("SA30", "SELECT count(*) FROM device"));
            StringAssert.Contains("<Version>3.0.5</Version>", File.ReadAllText(Dir + "/app/Setting.xml"));
            Assert.IsTrue(File.Exists(Dir + "/app/WebApp/images/eMap/floor.png"));
            // The folder extracted from the zip, named after it, is gone once the restore
            // finishes.
            Assert.IsFalse(Directory.Exists(Dir + "/backup1"));

            // Restoring over the old database empties its tables first and sets the server version.
            Sql("SA30", "INSERT INTO device VALUES ('c')");
            // Same session, so the same zip. With row 'c' added the table holds 3 rows. Getting 2
            // back, not 3 or more, shows the old rows were cleared before loading.
            CustomActions.RestoreOldDB(session);
            Assert.AreEqual("FALSE", session["IS_RESTORE_DB_PROCESS_FAIL"]);
            Assert.AreEqual("2", Sql("SA30", "SELECT count(*) FROM device"));
            StringAssert.Contains("<Server_Version>3.0.5</Server_Version>", File.ReadAllText(Dir + "/app/Setting.xml"));
        }

        [Test]
        public void Backup_with_a_wrong_password_fails_and_leaves_no_folder()
        {
            MakeDatabaseAndApp();
            // A rejected login sets the flag to "TRUE" and leaves neither the working folder nor
            // the zip.
            Assert.AreEqual("TRUE", Backup("wrong"));
            Assert.IsFalse(Directory.Exists(Dir + "/backup1"));
            Assert.IsFalse(File.Exists(Dir + "/backup1.zip"));
        }

        [Test]
        public void Restore_and_check_of_a_zip_without_the_backup_fail()
        {
            // The zip holds Setting.xml but no UserDBBackup.backup.
            using (var zip = new Ionic.Zip.ZipFile())
            {
                zip.AddEntry("Setting.xml", string.Format(Setting, "3.0.0"));
                zip.Save(Dir + "/other.zip");
            }
            var session = NewSession();
            session["IS_USER_NEED_TO_RESTORE_DB"] = "TRUE";
            session["RESTORE_FILE_PATH_SET_BY_USER"] = Dir + "/other.zip";
            CustomActions.RestoreDBProcess(session);
            Assert.AreEqual("TRUE", session["IS_RESTORE_DB_PROCESS_FAIL"]);

            // This flag runs the other way round: "FALSE" means the file is not a usable backup.
            CustomActions.CheckRestoreFileCorrect(session);
            Assert.AreEqual("FALSE", session["IS_RESTORE_FILE_RIGHT"]);
        }

        [Test]
        public void New_clean_table_data_and_clean_leave_SA30_as_named()
        {
            Sql("postgres", "DROP DATABASE IF EXISTS \"SA30\"");
            // SA30 was dropped just above, so this shows NewPostgresDatabase creating it from
            // nothing.
            CustomActions.NewPostgresDatabase(NewSession());
            Assert.IsTrue(SA30Exists());

            Sql("SA30", "CREATE TABLE device (name text); INSERT INTO device VALUES ('a')");
            CustomActions.CleanDBTableData(NewSession());
            Assert.AreEqual("0", Sql("SA30", "SELECT count(*) FROM device"));

            CustomActions.CleanPostgresDatabase(NewSession());
            Assert.IsFalse(SA30Exists());

            // InitialSA30DB brings SA30 back after CleanPostgresDatabase dropped it.
            CustomActions.InitialSA30DB(NewSession());
            Assert.IsTrue(SA30Exists());
        }

        [Test]
        public void RestoreDBWithoutSchema_and_RestoreNewDB_bring_SA30_back_from_InitialDB()
        {
            MakeDatabaseAndApp();
            // The relative path works because Sh runs in Dir. The dump holds the two rows, and
            // InitialDB.sql adds a third.
            Sh("pg_dump -h localhost -U postgres --format custom --file app/InitialDB.backup SA30");
            File.WriteAllText(Dir + "/app/InitialDB.sql", "INSERT INTO device VALUES ('c');");
            // SA30 is recreated empty, without the device table.
            Sql("postgres", "DROP DATABASE \"SA30\"");
            Sql("postgres", "CREATE DATABASE \"SA30\"");

            CustomActions.RestoreDBWithoutSchema(NewSession());
            // 2 rows means the dump's data was loaded and InitialDB.sql was not run.
            Assert.AreEqual("2", Sql("SA30", "SELECT count(*) FROM device"));
            Sql("SA30", "DELETE FROM device");

            CustomActions.RestoreNewDB(NewSession());
            // 3 rows is the dump's two plus the 'c' row from InitialDB.sql.
            Assert.AreEqual("3", Sql("SA30", "SELECT count(*) FROM device"));
        }
    }
}
