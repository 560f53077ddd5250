/*
 * Calls the static custom actions of CustomActions directly with sessions built by With, then
 * checks the properties they set. Validators write TRUE/FALSE or True/False flags. Other tests
 * give the actions real inputs in the scratch folder (a TCP port, config files, zips, jars), then
 * check the commands in StubsLog and the files left behind. Each test builds its own sessions, so
 * no property carries over between tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using CustomAction;
using InstallShield.Interop;
using Microsoft.Deployment.WindowsInstaller;
using NUnit.Framework;

namespace Tests
{
    /// <summary>
    /// The custom actions that check fields, read old settings and zips, encrypt, and drive Tomcat and
    /// the command line through the stand-ins of stubs/bin, whose log is the scratch folder's stubs.log.
    /// </summary>
    [NonParallelizable]
    public class CustomActionsTests : Scratch
    {
        /// <summary>
        /// Splits each NAME=value at the first '=', so "A=b=c" sets A to "b=c" and "A=" sets A to
        /// an empty string.
        /// </summary>
        private static Session With(params string[] properties)
        {
            var session = new Session();
            foreach (string property in properties)
                session[property.Split('=')[0]] = property.Substring(property.IndexOf('=') + 1);
            return session;
        }

        /// <summary>
        /// "abc" has allowed characters but is short, so RIGHT is TRUE and OVER_4 FALSE; "abcd!" is
        /// long enough but '!' is refused, which gives the reverse.
        /// </summary>
        [Test]
        public void CheckPasswrodCharacter_judges_length_and_characters()
        {
            var session = With("USERPASSWORD=abc");
            CustomActions.CheckPasswrodCharacter(session);
            Assert.AreEqual("TRUE", session["IS_PASSWORD_CHARACTER_RIGHT"]);
            Assert.AreEqual("FALSE", session["IS_PASSWORD_CHARACTER_OVER_4_CHARACTER"]);

            session = With("USERPASSWORD=abcd!");
            CustomActions.CheckPasswrodCharacter(session);
            Assert.AreEqual("FALSE", session["IS_PASSWORD_CHARACTER_RIGHT"]);
            Assert.AreEqual("TRUE", session["IS_PASSWORD_CHARACTER_OVER_4_CHARACTER"]);
        }

        /// <summary>
        /// Each case goes to both the HTTP and the VNC port checks, which must agree: 80 and 1024
        /// to 65535 pass, while 1023 (below the range), 123456 (above it), an empty value and a
        /// non-numeric value fail.
        /// </summary>
        [TestCase("8080", "TRUE")]
        [TestCase("80", "TRUE")]
        [TestCase("1023", "FALSE")]
        [TestCase("123456", "FALSE")]
        [TestCase("", "FALSE")]
        [TestCase("80a", "FALSE")]
        public void Port_fields_take_80_and_1024_to_65535(string port, string verdict)
        {
            var session = With("AI_TOMCAT_HTTP_PORT=" + port, "EDIT_GET_CUSTOMER_VNC_PORTNUMBER=" + port);
            CustomActions.CheckHTTPPortCharacter(session);
            CustomActions.CheckCAgentVNCPortNumber(session);
            Assert.AreEqual(verdict, session["IS_HTTP_PORT_CHARACTER_RIGHT"]);
            Assert.AreEqual(verdict, session["IS_CUSTOMER_VNC_PORT_NUMBER_RIGHT"]);
        }

        [Test]
        public void VNC_port_with_a_space_is_refused()
        {
            var session = With("EDIT_GET_CUSTOMER_VNC_PORTNUMBER=59 0");
            CustomActions.CheckCAgentVNCPortNumber(session);
            Assert.AreEqual("FALSE", session["IS_CUSTOMER_VNC_PORT_NUMBER_RIGHT"]);
        }

        [Test]
        public void CheckPort_finds_a_port_in_use()
        {
            // Port 0 lets the system pick a free port, and the connected client makes it busy for
            // the first check.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, port);
                var session = With("AI_TOMCAT_HTTP_PORT=" + port);
                CustomActions.CheckPort(session);
                Assert.AreEqual("FALSE", session["IS_PORT_FREE"]);
            }
            // After the listener stops, the same port must read as free.
            listener.Stop();

            var free = With("AI_TOMCAT_HTTP_PORT=" + port);
            CustomActions.CheckPort(free);
            Assert.AreEqual("TRUE", free["IS_PORT_FREE"]);
        }

        [Test]
        public void Text_fields_are_judged_and_trimmed()
        {
            // The backup name is trimmed first, so " backup1 " passes as "backup1"; its flag uses
            // True/False, unlike the TRUE/FALSE of the other checks.
            var session = With("AI_SQL_PASSWORD=postgres1", "GET_SERVER_IP=10.0.0.1", "BACKUP_FILE_NAME= backup1 ");
            CustomActions.CheckPostgreSQLPasswrodCharacter(session);
            CustomActions.CheckAgentIPAddressCharacter(session);
            CustomActions.trimBackUpFileName(session);
            CustomActions.CheckBackUpFileNameRole(session);
            Assert.AreEqual("TRUE", session["IS_SQL_PASSWORD_CHARACTER_RIGHT"]);
            Assert.AreEqual("TRUE", session["IS_IPADDRESS_CHARACTER_RIGHT"]);
            Assert.AreEqual("backup1", session["BACKUP_FILE_NAME"]);
            Assert.AreEqual("True", session["IS_BACKUPNAME_PASS"]);

            // A space fails the password and address checks, and a hyphen fails the backup name.
            session = With("AI_SQL_PASSWORD=pg pass", "GET_SERVER_IP=10.0. 0.1", "BACKUP_FILE_NAME=back-up");
            CustomActions.CheckPostgreSQLPasswrodCharacter(session);
            CustomActions.CheckAgentIPAddressCharacter(session);
            CustomActions.CheckBackUpFileNameRole(session);
            Assert.AreEqual("FALSE", session["IS_SQL_PASSWORD_CHARACTER_RIGHT"]);
            Assert.AreEqual("FALSE", session["IS_IPADDRESS_CHARACTER_RIGHT"]);
            Assert.AreEqual("False", session["IS_BACKUPNAME_PASS"]);
        }

        [Test]
        public void Server_address_comes_from_the_replace_config_or_the_old_version()
        {
            // The ServerIP element under BaseStettings must replace the address given in
            // GET_SERVER_IP.
            File.WriteAllText(Dir + "/Replaceconfig.xml",
                "<XMLConfigSettings><BaseStettings><ServerIP>10.0.0.7</ServerIP></BaseStettings></XMLConfigSettings>");
            var session = With("SETUPEXEDIR=" + Dir + "/", "GET_SERVER_IP=127.0.0.1");
            CustomActions.RestoreXmlDataFromReplaceConfig(session);
            Assert.AreEqual("10.0.0.7", session["GET_SERVER_IP"]);

            // No old version in the registry: nothing read, the address stays.
            CustomActions.ReadConfigFrom30(session);
            CustomActions.RestoreXmlDataFrom30(session);
            CustomActions.RestoreXmlDataFrom21(session);
            // With no old version found, AI_IP_BUFF stays unset and reads as an empty string, and
            // GET_SERVER_IP keeps the replace config's address.
            Assert.AreEqual("", session["AI_IP_BUFF"]);
            Assert.AreEqual("10.0.0.7", session["GET_SERVER_IP"]);

            // A value in AI_IP_BUFF is what RestoreXmlDataFrom30 copies into GET_SERVER_IP.
            session["AI_IP_BUFF"] = "10.0.0.8";
            CustomActions.RestoreXmlDataFrom30(session);
            Assert.AreEqual("10.0.0.8", session["GET_SERVER_IP"]);
        }

        /// <summary>
        /// Writes a zip holding Setting.xml with the given Server_Version and, when withBackup is
        /// set, a UserDBBackup.backup entry. The GUID in the "N" format (32 hex digits) gives each
        /// call its own file name.
        /// </summary>
        private string Zip(string name, string serverVersion, bool withBackup)
        {
            string path = Path.Combine(Dir, name + Guid.NewGuid().ToString("N") + ".zip");
            using (var zip = new Ionic.Zip.ZipFile())
            {
                zip.AddEntry("Setting.xml", "<setting><Informations><Server_Version>" + serverVersion + "</Server_Version></Informations></setting>");
                if (withBackup)
                    zip.AddEntry("UserDBBackup.backup", "dump");
                zip.Save(path);
            }
            return path;
        }

        [Test]
        public void CheckZipContent_takes_backups_of_server_3_0_only()
        {
            // A 3.0.x backup with both entries is legal, and CheckRestoreFileCorrect then accepts
            // it.
            var session = With("RESTORE_FILE_PATH_SET_BY_USER=" + Zip("b30", "3.0.2", true));
            CustomActions.CheckZipContent(session);
            Assert.AreEqual("True", session["IS_LEGALZIPFILE"]);
            CustomActions.CheckRestoreFileCorrect(session);
            Assert.AreEqual("TRUE", session["IS_RESTORE_FILE_RIGHT"]);
            // Only the zip itself remains: the folder extracted from it is gone after the checks.
            Assert.AreEqual(1, Directory.GetFileSystemEntries(Dir).Count(e => e.Contains("b30")));

            // A 2.1.0 backup is refused although it holds both entries.
            session["RESTORE_FILE_PATH_SET_BY_USER"] = Zip("b21", "2.1.0", true);
            CustomActions.CheckZipContent(session);
            Assert.AreEqual("False", session["IS_LEGALZIPFILE"]);

            // A file that is not a zip fails too.
            File.WriteAllText(Dir + "/notes.txt", "text");
            session["RESTORE_FILE_PATH_SET_BY_USER"] = Dir + "/notes.txt";
            CustomActions.CheckZipContent(session);
            Assert.AreEqual("False", session["IS_LEGALZIPFILE"]);
        }

        /// <summary>
        /// Reverses the encryption with AES in its default CBC mode with PKCS7 padding, using the
        /// same bytes as both key and IV; the assertions below pass only when the actions encrypt
        /// with those bytes.
        /// </summary>
        private static string Decrypt(string text)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = aes.IV = Encoding.UTF8.GetBytes("KEY_PLACEHOLDER_");
                byte[] cipher = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        [Test]
        public void Encrypted_passwords_decrypt_back_with_the_same_key()
        {
            // USERPASSWORD must be replaced by its ciphertext, and the SQL password's ciphertext
            // must appear in both SQL_ENCRYPT_PASSWORD and POSTGRE_PWD_IMM.
            var session = With("USERPASSWORD=admin1", "AI_SQL_PASSWORD=postgres");
            CustomActions.EncryptPostgrePWDForIMM(session);
            CustomActions.EncryptUSERPASSWORDProperty(session);
            Assert.AreNotEqual("admin1", session["USERPASSWORD"]);
            Assert.AreEqual("admin1", Decrypt(session["USERPASSWORD"]));
            Assert.AreEqual("postgres", Decrypt(session["SQL_ENCRYPT_PASSWORD"]));
            Assert.AreEqual("postgres", Decrypt(session["POSTGRE_PWD_IMM"]));
        }

        [Test]
        public void ServerAddTomcatJavaValue_sets_the_heap_through_the_service_wrapper()
        {
            CustomActions.ServerAddTomcatJavaValue(With("TOMCAT_DIR=" + Dir + "/tomcat/"));
            StringAssert.Contains("tomcat7 //US//Tomcat7 --JvmMs=128 --JvmMx=512", StubsLog());
            // RunCmd's log path C:\dumpResult.txt is found under the scratch folder, where the
            // title "Tomcat set value" must appear.
            StringAssert.Contains("Tomcat set value", File.ReadAllText(Dir + "/C:/dumpResult.txt"));
            // The action extends PATH for the child process, and the folders PATH had before must
            // still be in it.
            StringAssert.Contains(":/usr/bin", Environment.GetEnvironmentVariable("PATH"), "PATH keeps its folders");
        }

        [Test]
        public void setApache_puts_server_xml_in_place_and_restarts_Tomcat()
        {
            Directory.CreateDirectory(Dir + "/tomcat/bin");
            Directory.CreateDirectory(Dir + "/tomcat/conf");
            // tomcat7.exe under tomcat/bin links to the script in the stubs folder, so the
            // action's stop and start calls show in the stubs log.
            Sh("ln -s " + Path.GetDirectoryName(Environment.GetEnvironmentVariable("ComSpec")) + "/tomcat7.exe tomcat/bin/tomcat7.exe");
            File.WriteAllText(Dir + "/server.xml", "<Server port=\"8005\"/>");
            var session = With("APPDIR=" + Dir + "/", "TOMCAT_DIR=" + Dir + "/tomcat/");

            // Exactly one message box must be shown during the action.
            Assert.AreEqual(1, User.ClicksOK(() => CustomActions.setApache(session)).Count);
            Assert.AreEqual("<Server port=\"8005\"/>", File.ReadAllText(Dir + "/tomcat/conf/server.xml"));
            // The server.xml in APPDIR is moved, not copied.
            Assert.IsFalse(File.Exists(Dir + "/server.xml"));
            // The log must show this exact order: stop, start, startup mode set to auto, then the
            // RMSCtrlSrv service started.
            StringAssert.Contains("tomcat7 stop\ntomcat7 start\ntomcat7 //US//Tomcat7 --Startup=auto\nnet start RMSCtrlSrv", StubsLog());
        }

        [Test]
        public void setDBPasswd_replaces_persistence_xml_in_both_jars()
        {
            // Both copies of AdvJavabeans.jar, under lib and under WEB-INF/lib, get an old
            // persistence.xml and a second entry that must survive the update.
            string[] jars = { Dir + "/lib/AdvJavabeans.jar", Dir + "/WebApp/WEB-INF/lib/AdvJavabeans.jar" };
            foreach (string jar in jars)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(jar));
                using (var zip = new Ionic.Zip.ZipFile())
                {
                    zip.AddEntry("META-INF/persistence.xml", "old");
                    zip.AddEntry("a/Bean.class", "bean");
                    zip.Save(jar);
                }
            }
            File.WriteAllText(Dir + "/persistence.xml", "new");

            CustomActions.setDBPasswd(With("APPDIR=" + Dir + "/"));
            foreach (string jar in jars)
                using (var zip = Ionic.Zip.ZipFile.Read(jar))
                {
                    // Extracting to memory reads the replaced entry without writing to disk.
                    var xml = new MemoryStream();
                    zip["META-INF/persistence.xml"].Extract(xml);
                    Assert.AreEqual("new", Encoding.UTF8.GetString(xml.ToArray()));
                    Assert.IsNotNull(zip["a/Bean.class"]);
                }
            // The new persistence.xml in APPDIR is removed once both jars are updated.
            Assert.IsFalse(File.Exists(Dir + "/persistence.xml"));
        }

        [Test]
        public void MessageWriter_posts_info_and_error_into_the_session()
        {
            // OpenSession hands out a handle whose messages are appended to msi.log, one "Kind:
            // text" line each, in call order.
            int handle = Msi.OpenSession(Dir + "/msi.log");
            new MessageWriter().WriteInfo(handle, "copying files");
            new MessageWriter().WriteError(handle, "disk full");
            Assert.AreEqual(new[] { "Info: copying files", "Error: disk full" }, File.ReadAllLines(Dir + "/msi.log"));
        }
    }
}
