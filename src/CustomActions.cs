/*
 * Windows Installer custom actions that check user input held in session properties (port numbers,
 * passwords, backup names, server addresses), carry a server address over from an earlier agent
 * install, and back up, restore, rebuild and vacuum a local PostgreSQL database together with a
 * Setting.xml file and an eMap image folder. Session properties are the only state the actions
 * share: each action reads its inputs from them and writes its verdicts back as flags such as
 * IS_..._RIGHT or IS_..._FAIL. The checks return Success even when they fail, so installer
 * conditions must read those flags. Some actions depend on run order: ReadConfigFrom30 fills
 * AI_IP_BUFF for RestoreXmlDataFrom30, and EncryptUSERPASSWORDProperty overwrites USERPASSWORD, so
 * password checks must come before it. Database work goes through helper command classes and the
 * ZIP helpers. The private helpers at the end cover registry reads, ZIP packing and unpacking, and
 * recursive folder deletion.
 */
using Ionic.Zip;
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using System.Diagnostics;
using System.Security.Cryptography;

namespace CustomAction
{
    /// <summary>
    /// Holds only static methods and no fields, so each action gets its inputs from the Session
    /// passed in and from the disk, the registry or child processes.
    /// </summary>
    public class CustomActions
    {

        #region For SUSIAccessAgenent
        /// <summary>
        /// Check VNC Port Number.
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult CheckCAgentVNCPortNumber(Session session)
        {
            session.Log("Check CAgent VNC Port Number");
            string customerPortNumber = session["EDIT_GET_CUSTOMER_VNC_PORTNUMBER"];

            bool isPortNumberRight = true;
            Regex objIntegerPattern = new Regex("^[0-9]*$");
            Regex whiteSpacePattern = new Regex(@"\s");


            // Allowing 1 to 5 characters keeps any all-digit value below 100000, so Int64.Parse
            // below can't overflow. An empty value or one that is too long is rejected at once.
            if (customerPortNumber.Length < 6 && customerPortNumber.Length > 0)
            {

                // Order matters here: the digit test comes first and short-circuits, so
                // Int64.Parse runs only on all-digit strings. Values from 1024 to 65535 skip this
                // block and stay valid; for example, "5900" passes.
                if (!objIntegerPattern.IsMatch(customerPortNumber) || customerPortNumber == "" || Int64.Parse(customerPortNumber) < 1024 ||

                    Int64.Parse(customerPortNumber) > 65535)
                {
                    // Within the out-of-range case, 80 is the one exception allowed: "80" stays
                    // valid, while "1023", "70000" or "abc" set the flag false.
                    if (!whiteSpacePattern.IsMatch(customerPortNumber))
                    {
                        if (!objIntegerPattern.IsMatch(customerPortNumber) || Int64.Parse(customerPortNumber) != 80)
                        {
                            isPortNumberRight = false;
                        }
                    }
                    else
                    {
                        // Any whitespace, as in " 80", fails whatever digits surround it.
                        isPortNumberRight = false;
                    }

                }
            }
            else
            {
                isPortNumberRight = false;
            }
            // Stored in upper case as "TRUE" or "FALSE"; the action returns Success either way.
            session["IS_CUSTOMER_VNC_PORT_NUMBER_RIGHT"] = isPortNumberRight.ToString().ToUpper();
            return ActionResult.Success;
        }

        /// <summary>
        /// Check HTTP Port Character
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult CheckHTTPPortCharacter(Session session)
        {
            session.Log("Check HTTP Port Character");
            string httpPortNumber = session["AI_TOMCAT_HTTP_PORT"];

            bool isPortNumberRight = true;
            Regex objIntegerPattern = new Regex("^[0-9]*$");

            // Same rule as the VNC check but without the whitespace branch: 1 to 5 characters, all
            // digits, and either 1024–65535 or exactly 80. "8080" and "80" pass; "443" and "8 0"
            // fail.
            if (httpPortNumber.Length < 6 && httpPortNumber.Length > 0)
            {

                if (!objIntegerPattern.IsMatch(httpPortNumber) || httpPortNumber == "" || Int64.Parse(httpPortNumber) < 1024 ||

                    Int64.Parse(httpPortNumber) > 65535)
                {
                    if (!objIntegerPattern.IsMatch(httpPortNumber) || Int64.Parse(httpPortNumber) != 80)
                    {
                        isPortNumberRight = false;
                    }

                }
            }
            else
            {
                isPortNumberRight = false;
            }
            session["IS_HTTP_PORT_CHARACTER_RIGHT"] = isPortNumberRight.ToString().ToUpper();
            return ActionResult.Success;
        }

        /// <summary>
        /// Check Port
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult CheckPort(Session session)
        {
            session.Log("Check Port");
            string StrPort = session["AI_TOMCAT_HTTP_PORT"];
            // Convert.ToInt32 returns 0 for null and throws on non-numeric text, so the value must
            // already be digits when this runs.
            int Port = Convert.ToInt32(StrPort);
            bool IsPortFree = true;
            // Uses the same accepted range as the character check. Outside that range,
            // IS_PORT_FREE is not written and keeps whatever value it already had.
            if ((Port<=65535 && Port>1023) || Port ==80)
            {
                IPGlobalProperties ip = IPGlobalProperties.GetIPGlobalProperties();
                // Only the local ports of the TCP connections returned here are compared. The
                // first match marks the port as taken and ends the loop.
                TcpConnectionInformation[] t = ip.GetActiveTcpConnections();
                foreach (TcpConnectionInformation c in t)
                {
                    if (c.LocalEndPoint.Port == Port)
                    {
                        IsPortFree = false;
                        break;
                    }
                }
                session["IS_PORT_FREE"] = IsPortFree.ToString().ToUpper();
            }
            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult ReadConfigFrom30(Session session)
        {
            session.Log("ReadConfigFrom30");
            // Cleared first, so that when no file or address is found RestoreXmlDataFrom30 sees an
            // empty buffer and leaves GET_SERVER_IP alone.
            session["AI_IP_BUFF"] = "";
            string RegPath = GetRegValue(@"Software\Advantech\SUSIAccess 3.0 Agent", @"Path");
            // The registry Path value is joined to the file name with no separator, so it must end
            // with a backslash. When the key or value is missing, GetRegValue's "NotExit" becomes
            // the prefix.
            bool flag = File.Exists(string.Format(@"{0}{1}", RegPath, "agent_config.xml"));
            if (flag)
            {
                string filePath = string.Format(@"{0}{1}", RegPath, "agent_config.xml");
                XmlDocument xml = new XmlDocument();
                xml.Load(filePath);
                // The XPath finds BaseStettings elements at any depth under XMLConfigSettings.
                // Each one needs a ServerIP child; otherwise SelectSingleNode returns null and
                // InnerText throws.
                XmlNodeList ServerIP = xml.SelectNodes("//XMLConfigSettings//BaseStettings");
                foreach (XmlNode n in ServerIP)
                {
                    string IP = n.SelectSingleNode("ServerIP").InnerText;
                    // When there are several nodes, the last non-empty ServerIP wins.
                    if (IP != "") session["AI_IP_BUFF"] = IP;
                }
            }

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult RestoreXmlDataFrom30(Session session)
        {
            session.Log("RestoreXmlDataFrom21");
            string buff = session["AI_IP_BUFF"];
            // An empty buffer leaves GET_SERVER_IP unchanged, so a value set by the user or by
            // another restore action survives.
            if (buff != "") session["GET_SERVER_IP"] = buff;
            return ActionResult.Success;
        }

        /// <summary>
        /// RestoreXmlDataFrom21
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult RestoreXmlDataFrom21(Session session)
        {
            session.Log("RestoreXmlDataFrom21");
            string strVersion = GetRegValue(@"Software\Advantech\SUSIAccess Agent", "Version");
            // GetRegValue returns "NotExit" for a missing key or value, and this case-insensitive
            // compare skips the whole restore in that case.
            if(strVersion.ToLower() != "notexit")
            { 
                // The version needs at least two dot-separated parts, or Version[1] throws. Only
                // the exact parts "2" and "1" match: "2.1.3" passes, while "2.10" and "3.1" do
                // not.
                string[] Version = strVersion.Split('.');

                if (Version[0] == "2" && Version[1] == "1")
                {
                    string path = GetRegValue(@"Software\Advantech\SUSIAccess Agent", @"Path");
                    // The config file sits in the Service subfolder of the registered install
                    // path, which again must end with a backslash.
                    string filePath = string.Format(@"{0}{1}", path, "Service\\agentconfig.xml");
                    XmlDocument xml = new XmlDocument();
                    xml.Load(filePath);
                    XmlNodeList allRemoteIPNode = xml.SelectNodes("//XMLConfigSettings//Hosts");
                    foreach (XmlNode remoteIpNode in allRemoteIPNode)
                    {
                        // Each Hosts element needs a Host child with a remoteip attribute, or this
                        // line throws. The last non-empty address found wins.
                        string remoteIpValue = remoteIpNode.SelectSingleNode("Host").Attributes["remoteip"].Value;
                        if (remoteIpValue != "") session["GET_SERVER_IP"] = remoteIpValue;
                    }
                }
            }
            return ActionResult.Success;
        }

        /// <summary>
        /// RestoreXmlDataFromReplaceConfig
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult RestoreXmlDataFromReplaceConfig(Session session)
        {
            session.Log("RestoreXmlDataFromReplaceConfig");
            string SetupExeDir = session["SETUPEXEDIR"];
            // SETUPEXEDIR is joined to the file name directly, so it must end with a separator. A
            // Replaceconfig.xml beside the setup executable overwrites GET_SERVER_IP, so whichever
            // restore action runs last decides the final value.
            bool flag = File.Exists(string.Format(@"{0}{1}", SetupExeDir, "Replaceconfig.xml"));
            if (flag)
            {
                string FilePath = string.Format(@"{0}{1}", SetupExeDir, "Replaceconfig.xml");
                XmlDocument xml = new XmlDocument();
                xml.Load(FilePath);
                XmlNodeList ServerIP = xml.SelectNodes("//XMLConfigSettings//BaseStettings");
                foreach (XmlNode n in ServerIP)
                {
                    string IP = n.SelectSingleNode("ServerIP").InnerText;
                    if (IP != "") session["GET_SERVER_IP"] = IP;
                }
            }
            return ActionResult.Success;
        }
        #endregion

        #region For Management Console
        /// <summary>
        /// trimBackUpFileName()
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult trimBackUpFileName(Session session)
        {
            session.Log("trimBackUpFileName");
            string BackupFileName = session["BACKUP_FILE_NAME"];
            // Without trimming, leading or trailing spaces would count as invalid characters when
            // IsNumandEG checks the name.
            session["BACKUP_FILE_NAME"] = BackupFileName.Trim();
            return ActionResult.Success;
        }


        /// <summary>
        /// CheckBackUpFileNameRole()
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult CheckBackUpFileNameRole(Session session)
        {
            session.Log("checkBackUpFileNameRole");
            string BackupFileName = session["BACKUP_FILE_NAME"];
            // bool.ToString gives "True" or "False" in mixed case, unlike the upper-case flags set
            // elsewhere. An empty name passes, because IsNumandEG only rejects characters outside
            // A–Z, a–z and 0–9.
            session["IS_BACKUPNAME_PASS"] = IsNumandEG(BackupFileName).ToString();
            return ActionResult.Success;
        }

        /// <summary>
        /// CheckZipContent()
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult CheckZipContent(Session session)
        {
            session.Log("CheckZipContent");
            bool isLegalZipFile = false;
            string RestoreFilePathSetByUser = session["RESTORE_FILE_PATH_SET_BY_USER"];
            string extension = Path.GetExtension(RestoreFilePathSetByUser);

            //check .zip File
            string unzipTempFilename = "UserDBBackup.backup";
            string settingFile = "Setting.xml";
            // The extension compare is case-sensitive: "backup.zip" is opened and inspected, while
            // "backup.ZIP" is reported as not legal without being opened.
            if (extension == ".zip")
            {
                UnZipFiles zip = new UnZipFiles();
                if (zip.UnZipFileToTemp(RestoreFilePathSetByUser, String.Empty, unzipTempFilename, settingFile))
                {
                    // Looks for the extracted files in the temp path plus the archive name without
                    // its extension. For example, "D:\bk\Jan.zip" is looked for in %TEMP%\Jan,
                    // with Setting.xml directly inside.
                    string tempFile = string.Format("{0}{1}", Path.GetTempPath(), Path.GetFileNameWithoutExtension(RestoreFilePathSetByUser));
                    string settingFilePath = string.Format(@"{0}\{1}", tempFile, settingFile);
                    if (File.Exists(settingFilePath))
                    {
                        //read settingfilePath content 
                        XmlDocument xDoc = new XmlDocument();
                        xDoc.Load(settingFilePath);

                        // Server_Version must exist; otherwise element is null and InnerText
                        // throws.
                        XmlNode element = xDoc.SelectSingleNode("setting/Informations/Server_Version");
                        string zipVersion = element.InnerText;
                        string[] versionTemp = zipVersion.Split('.');
                        // Only major version 3 with minor version 0 is legal: "3.0.2" passes,
                        // while "3.1.0" and "2.1" fail. A version with no dot makes versionTemp[1]
                        // throw, and a non-numeric part makes int.Parse throw.
                        if (int.Parse(versionTemp[0]) == 3 && int.Parse(versionTemp[1]) == 0)
                        {
                            isLegalZipFile = true;
                        }
                    }
                    //clean userDB and setting.xml in tempfile              
                    DirectoryInfo di = new DirectoryInfo(tempFile);
                    // Runs whether or not the version matched, but only after extraction
                    // succeeded. If the folder is missing, this throws DirectoryNotFoundException.
                    di.Delete(true);
                }
            }
            // Mixed-case "True"/"False", like the backup-name flag.
            session["IS_LEGALZIPFILE"] = isLegalZipFile.ToString();
            return ActionResult.Success;
        }


        /// <summary>
        /// CheckPasswrodCharacter()
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult CheckPasswrodCharacter(Session session)
        {
            session.Log("Check Passwrod Character");
            string newPassword = session["USERPASSWORD"];
            bool isPasswordRight = true;
            bool isPasswordOver4 = true;

            // Both flags start as TRUE and can only be turned FALSE below, so the two results are
            // independent and reflect this run alone.
            session["IS_PASSWORD_CHARACTER_RIGHT"] = isPasswordRight.ToString().ToUpper();
            session["IS_PASSWORD_CHARACTER_OVER_4_CHARACTER"] = isPasswordOver4.ToString().ToUpper();

            // A password of exactly four characters passes. "ab1" fails the length flag but still
            // passes the character flag.
            if (newPassword.Length < 4)
            {
                isPasswordOver4 = false;
                session["IS_PASSWORD_CHARACTER_OVER_4_CHARACTER"] = isPasswordOver4.ToString().ToUpper();
            }

            // Requires at least one ASCII letter or digit and nothing else. "abcd!" keeps the
            // length flag TRUE but sets the character flag FALSE; an empty password fails both.
            Regex objAlphaNumericPattern = new Regex("^[A-Za-z0-9]+$");

            if (!objAlphaNumericPattern.IsMatch(newPassword))
            {
                isPasswordRight = false;
                session["IS_PASSWORD_CHARACTER_RIGHT"] = isPasswordRight.ToString().ToUpper();
            }
            return ActionResult.Success;
        }

        /// <summary>
        /// CheckRestoreFileCorrect()
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult CheckRestoreFileCorrect(Session session)
        {
            session.Log("CheckRestoreFileCorrect");
            string RestoreFilePathSetByUser = session["RESTORE_FILE_PATH_SET_BY_USER"];
            //check .zip File
            string unzipTempFilename = "UserDBBackup.backup";
            string settingFile = "Setting.xml";
            UnZipFiles zip = new UnZipFiles();
            // Only UnZipFile's verdict is recorded here; the extracted contents are not read.
            if (zip.UnZipFile(RestoreFilePathSetByUser, String.Empty, unzipTempFilename, settingFile))
            {
                session["IS_RESTORE_FILE_RIGHT"] = "TRUE";
            }
            else
            { session["IS_RESTORE_FILE_RIGHT"] = "FALSE"; }

            // Takes the extraction folder to be the archive path with ".zip" removed; for example,
            // "D:\bk\Jan.zip" becomes "D:\bk\Jan". Replace strips every ".zip" in the path. The
            // Delete runs even when extraction failed, and it throws if the folder does not exist.
            RestoreFilePathSetByUser = RestoreFilePathSetByUser.Replace(".zip", "");
            Directory.Delete(RestoreFilePathSetByUser, true);

            return ActionResult.Success;
        }

        /// <summary>
        /// CheckPostgreSQLPasswrodCharacter
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult CheckPostgreSQLPasswrodCharacter(Session session)
        {
            session.Log("Check Passwrod Character");
            string sqlPassword = session["AI_SQL_PASSWORD"];
            bool isPasswordRight = true;


            session["IS_SQL_PASSWORD_CHARACTER_RIGHT"] = isPasswordRight.ToString().ToUpper();

            // Same letters-and-digits rule as the user password, but with no length check. An
            // empty password fails, because the pattern needs at least one character.
            Regex objAlphaNumericPattern = new Regex("^[A-Za-z0-9]+$");

            if (!objAlphaNumericPattern.IsMatch(sqlPassword))
            {
                isPasswordRight = false;

                session["IS_SQL_PASSWORD_CHARACTER_RIGHT"] = isPasswordRight.ToString().ToUpper();
            }
            return ActionResult.Success;
        }


        /// <summary>
        /// EncryptUSERPASSWORDProperty
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult EncryptUSERPASSWORDProperty(Session session)
        {
            session.Log("Encrypt USERPASSWORD Property");
            // The plain values are read before anything is overwritten. USERPASSWORD is replaced
            // by its encrypted form, so any check of its characters must run before this action,
            // and running the action twice would encrypt the encrypted text again.
            string myStringPassword = session["USERPASSWORD"];
            string mySqlPassword = session["AI_SQL_PASSWORD"];
            string FixedKey = "KEY_PLACEHOLDER_";
            session["USERPASSWORD"] = EncryptPassword.Encrypt(myStringPassword, FixedKey, FixedKey);
            // The SQL result goes to a separate property, so AI_SQL_PASSWORD stays plain for the
            // database actions that pass it to the command helpers.
            session["SQL_ENCRYPT_PASSWORD"] = EncryptPassword.Encrypt(mySqlPassword, FixedKey, FixedKey);

            return ActionResult.Success;
        }

        /// <summary>
        /// EncryptPostgrePWDForIMM
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult EncryptPostgrePWDForIMM(Session session)
        {
            session.Log("EncryptPostgrePWDForIMM");
            
            session.Log("Back up user database");
            string mySqlPassword = session["AI_SQL_PASSWORD"];
            string FixedKey = "KEY_PLACEHOLDER_";
            // Same encryption as SQL_ENCRYPT_PASSWORD, but the result is stored in
            // POSTGRE_PWD_IMM, and AI_SQL_PASSWORD is left as it was.
            session["POSTGRE_PWD_IMM"] = EncryptPassword.Encrypt(mySqlPassword, FixedKey, FixedKey);

            return ActionResult.Success;
        }

        /// <summary>
        /// ServerAddTomcatJavaValue
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult ServerAddTomcatJavaValue(Session session)
        {
            session.Log("Server Add Tomcat Java Value");
            string strTomcatDir = session["TOMCAT_DIR"];

            // Changes PATH for this process only, appending TOMCAT_DIR\bin so that the bare
            // Tomcat7.exe in the command can be found. Each call appends the folder again.
            Environment.SetEnvironmentVariable("PATH", Environment.GetEnvironmentVariable("PATH") + ";" + strTomcatDir + "\\bin");
            // The procrun //US// form updates the Tomcat7 service settings, here setting the
            // initial JVM heap to 128 MB and the maximum to 512 MB.
            string command = "Tomcat7.exe //US//Tomcat7 --JvmMs=128 --JvmMx=512";
            RunCmd run = new RunCmd(command, @"C:\dumpResult.txt", true, "Append", "Tomcat set value");
            run.Result();

            return ActionResult.Success;
        }

        /// <summary>
        /// CheckAgentIPAddressCharacter
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult CheckAgentIPAddressCharacter(Session session)
        {
            session.Log("Check Agent IP Address Character");
            string AgentIPAddress = session["GET_SERVER_IP"];
            
            session["IS_IPADDRESS_CHARACTER_RIGHT"] = "TRUE";

            Regex whiteSpacePattern = new Regex(@"\s");
            if (whiteSpacePattern.IsMatch(AgentIPAddress))
            {
                session["IS_IPADDRESS_CHARACTER_RIGHT"] = "FALSE";
            }
            return ActionResult.Success;
        }

        /// <summary>
        /// BackupDBProcess
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult BackupDBProcess(Session session)
        {
            session.Log("Back up user database");
            string IsUserNeedToBackupDB = session["IS_USER_NEED_TO_BACKUP_DB"];
            string BackupPostgresPassword = session["BACKUP_POSTGRES_LOGIN_PASSWORD"];
            string AppDir = session["APPDIR"];
            string backupPathSetByUser = session["BACKUP_PATH_SET_BY_USER"];
            string backupFileName = session["BACKUP_FILE_NAME"];
            string postgresqlDir = session["POSTGRESQL_DIR"];

            string postgreVer = "9.2";

            // POSTGRESQL_DIR must end with a separator: "C:\PostgreSQL\" becomes
            // "C:\PostgreSQL\9.2\". Each database action builds this same 9.2 suffix.
            postgresqlDir = postgresqlDir + postgreVer + "\\";

            // Staging layout: BACKUP_PATH_SET_BY_USER\<name>\ receives UserDBBackup.backup,
            // Setting.xml and an eMap folder. That folder is then zipped to
            // BACKUP_PATH_SET_BY_USER\<name>.zip.
            string dbBackupFolderName = backupFileName;
            string tempBackupFileName = "UserDBBackup.backup";

            //image
            string source_image_loc = @"WebApp\images\eMap";
            string des_image_loc = backupFileName + "\\eMap";

            //zip 
            string zipFileName = backupFileName + ".zip";
            string settingFile = "Setting.xml";

            try
            {
                // Runs only when the value is exactly "TRUE". Otherwise nothing happens, and
                // IS_BACKUP_DB_PROCESS_FAIL is not written at all.
                if (IsUserNeedToBackupDB == "TRUE")
                {
                    // The dump is judged only by the file it leaves behind; the object is not used
                    // again.
                    BackupDBCMD BackDb = new BackupDBCMD(postgresqlDir, BackupPostgresPassword, backupPathSetByUser, dbBackupFolderName, tempBackupFileName);
                    FileInfo fi = new FileInfo(backupPathSetByUser + "\\" + dbBackupFolderName + "\\" + tempBackupFileName);
                    // The && stops fi.Length from running on a missing file, where it would throw.
                    // An empty dump file counts as a failure.
                    if (File.Exists(backupPathSetByUser + "\\" + dbBackupFolderName + "\\" + tempBackupFileName) && fi.Length != 0)
                    {
                        string FileName = settingFile;
                        string SourcePath = AppDir;
                        string DestPath = backupPathSetByUser + "\\" + dbBackupFolderName;
                        string SourceFile = System.IO.Path.Combine(SourcePath, FileName);
                        string DestFile = System.IO.Path.Combine(DestPath, FileName);

                        // Set to FALSE before the copies start; any later exception sets it back
                        // to TRUE in the catch.
                        session["IS_BACKUP_DB_PROCESS_FAIL"] = "FALSE";

                        if (!Directory.Exists(DestPath))

                        {
                            Directory.CreateDirectory(DestPath);

                        }
                        // Overwrites any Setting.xml already in the staging folder.
                        System.IO.File.Copy(SourceFile, DestFile, true);
                        // /* end copy setting file */


                        /*start: copy image*/
                        SourcePath = AppDir + "\\" + source_image_loc;
                        DestPath = backupPathSetByUser + "\\" + des_image_loc;
                        if (!Directory.Exists(DestPath))
                        {
                            Directory.CreateDirectory(DestPath);
                        }
                        DirectoryInfo dir = new DirectoryInfo(SourcePath);
                        FileInfo[] files = dir.GetFiles();
                        // Copies only the top-level files of the eMap folder, not its subfolders.
                        // A missing source folder makes GetFiles throw, which ends in the catch.
                        foreach (FileInfo f in files)
                        {
                            String temppath = System.IO.Path.Combine(DestPath, f.Name);
                            f.CopyTo(temppath, true);
                        }
                        /* end copy image */

                        /* start: zip file */
                        Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile();
                        // AddDirectory puts the folder's contents at the archive root. The zip
                        // therefore holds UserDBBackup.backup, Setting.xml and eMap\ without the
                        // staging folder's name, which is the layout the restore actions read
                        // after extraction.
                        zip.AddDirectory(backupPathSetByUser + "\\" + dbBackupFolderName); // recurses subdirectories
                        zip.Save(backupPathSetByUser + "\\" + zipFileName);
                        // The staging folder is removed only after Save succeeds.
                        Directory.Delete(backupPathSetByUser + "\\" + dbBackupFolderName, true);
                    }
                    else
                    {
                        session["IS_BACKUP_DB_PROCESS_FAIL"] = "TRUE";
                        // Removes a partly built staging folder. If the folder was never created,
                        // this throws and the catch reports it.
                        Directory.Delete(backupPathSetByUser + "\\" + dbBackupFolderName, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is shown in a message box and flagged, but the action still returns
                // Success, so the installer carries on.
                session["IS_BACKUP_DB_PROCESS_FAIL"] = "TRUE";
                MessageBox.Show(ex.ToString(), "SUSIAccess 3.0 Installer", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// RestoreDBProcess
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult RestoreDBProcess(Session session)
        {
            session.Log("Restore user database");
            string IsUserNeedToRestoreDB = session["IS_USER_NEED_TO_RESTORE_DB"];
            string AllUserPassword = session["AI_SQL_PASSWORD"];
            string AppDir = session["APPDIR"];
            string RestoreFilePathSetByUser = session["RESTORE_FILE_PATH_SET_BY_USER"];
            string postgresqlDir = session["POSTGRESQL_DIR"];
            string ProductVersion = session["ProductVersion"];
            string postgreVer = "9.2";

            string unzipTempFilename = "UserDBBackup.backup";
            string source_image_loc = @"WebApp\images\eMap";
            string des_image_loc = "eMap";
            string settingFile = "Setting.xml";

            string InitialDBBackupFilename = "InitialDB.backup";

            // Set to FALSE first, so each run reports only its own outcome.
            session["IS_RESTORE_DB_PROCESS_FAIL"] = "FALSE";
            postgresqlDir = postgresqlDir + postgreVer + "\\";

            // "TRUE" restores from the user's archive; any other value rebuilds from
            // InitialDB.backup in APPDIR.
            if (IsUserNeedToRestoreDB == "TRUE")
            {
                /* start: check the content of restore file */
                UnZipFiles zip = new UnZipFiles();
                if (zip.UnZipFile(RestoreFilePathSetByUser, String.Empty, unzipTempFilename, settingFile))
                {
                    // The restore gets the archive path and the dump name. A failed restore is
                    // flagged, but the settings and image steps below still run.
                    RestoreDBCMD RecoverDB = new RestoreDBCMD(postgresqlDir, AllUserPassword, RestoreFilePathSetByUser, unzipTempFilename);
                    if (RecoverDB.IsResultError())
                    {
                        session["IS_RESTORE_DB_PROCESS_FAIL"] = "TRUE";
                    }


                    // From here on, the variable names the extraction folder; for example,
                    // "D:\bk\Jan.zip" becomes "D:\bk\Jan".
                    RestoreFilePathSetByUser = RestoreFilePathSetByUser.Replace(".zip", "");

                    string FileName = settingFile;
                    string SourcePath = RestoreFilePathSetByUser;
                    string DestPath = AppDir;
                    string SourceFile = System.IO.Path.Combine(SourcePath, FileName);
                    string DestFile = System.IO.Path.Combine(DestPath, FileName);
                    if (!Directory.Exists(DestPath))

                    {
                        Directory.CreateDirectory(DestPath);

                    }

                    // Overwrites the installed Setting.xml with the one from the backup.
                    System.IO.File.Copy(SourceFile, DestFile, true);

                    /* start: update version info, change version info to toubleshoot cannot show image */
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.Load(DestPath + "\\" + settingFile);

                    XmlNode element = xDoc.SelectSingleNode("setting/Informations/Version");
                    // Replaces the text of the Version element's first child with this package's
                    // ProductVersion. The element must exist and have a child node, or this
                    // throws.
                    element.ChildNodes[0].InnerText = ProductVersion;

                    xDoc.Save(DestPath + "\\" + settingFile);
                    /* end: update version info, change version info to toubleshoot cannot show image */
                    /* start: copy image */
                    SourcePath = RestoreFilePathSetByUser + "\\" + des_image_loc;
                    // No separator is added, so APPDIR must end with a backslash: "C:\App\" gives
                    // "C:\App\WebApp\images\eMap". Only top-level image files are copied, and
                    // files with the same name are overwritten.
                    DestPath = AppDir + source_image_loc;
                    if (!Directory.Exists(DestPath))
                    {
                        Directory.CreateDirectory(DestPath);
                    }
                    DirectoryInfo dir = new DirectoryInfo(SourcePath);
                    FileInfo[] files = dir.GetFiles();
                    foreach (FileInfo f in files)
                    {
                        String temppath = System.IO.Path.Combine(DestPath, f.Name);
                        f.CopyTo(temppath, true);
                    }
                    /* end: copy image */
                }
                else
                {
                    session["IS_RESTORE_DB_PROCESS_FAIL"] = "TRUE";
                }
                /* end: check the content of restore file */
                Directory.Delete(RestoreFilePathSetByUser.Replace(".zip", ""), true);
                /* end: delete unzip file */
            }
            else
            {
                // Without a user archive, the initial dump kept in APPDIR is restored instead.
                RestoreDBCMD RecoverDBWOI = new RestoreDBCMD(postgresqlDir, AllUserPassword, AppDir, InitialDBBackupFilename);
                if (RecoverDBWOI.IsResultError())
                {
                    session["IS_RESTORE_DB_PROCESS_FAIL"] = "TRUE";
                }

            }
            return ActionResult.Success;
        }

        /// <summary>
        /// CleanPostgresDatabase
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult CleanPostgresDatabase(Session session)
        {
            session.Log("Clean postgres database");
            string AllUserPassword = session["AI_SQL_PASSWORD"];
            string postgresqlDir = session["POSTGRESQL_DIR"];
            string postgreVer = "9.2";
            postgresqlDir = postgresqlDir + postgreVer + "\\";

            CleanDBCMD CleanCmd = new CleanDBCMD();
            // Passes the 9.2 directory and the plain SQL password to the helper; no result is
            // checked or reported.
            CleanCmd.CleanDB(postgresqlDir, AllUserPassword);

            return ActionResult.Success;
        }

        /// <summary>
        /// NewPostgresDatabase
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult NewPostgresDatabase(Session session)
        {
            session.Log("New postgres database");
            string AllUserPassword = session["AI_SQL_PASSWORD"];
            string postgresqlDir = session["POSTGRESQL_DIR"];
            
            string postgreVer = "9.2";

            postgresqlDir = postgresqlDir + postgreVer + "\\";
            NewDBCMD NewCmd = new NewDBCMD();

            // As with the clean action, the helper's outcome is not checked.
            NewCmd.NewDB(postgresqlDir, AllUserPassword);
            
            return ActionResult.Success;
        }


        /// <summary>
        ///RestoreDBWithoutSchema
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult RestoreDBWithoutSchema(Session session)
        {

            session.Log("Restore DB without schema");
            string AllUserPassword = session["AI_SQL_PASSWORD"];
            string postgresqlDir = session["POSTGRESQL_DIR"];
            string AppDir = session["APPDIR"];
            string postgreVer = "9.2";
            postgresqlDir = postgresqlDir + postgreVer + "\\";
            string initialDBBackupFilename = "InitialDB.backup";

            RestoreDBWithoutSchemaCMD Restore_WOI_CMD = new RestoreDBWithoutSchemaCMD();
            // Restores InitialDB.backup from APPDIR; the helper's outcome is not reported back.
            Restore_WOI_CMD.RestoreDBWithoutSchema(postgresqlDir, AllUserPassword, AppDir, initialDBBackupFilename);

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult CleanDBTableData(Session session)
        {

            session.Log("Clean DB Table Data");
            string AllUserPassword = session["AI_SQL_PASSWORD"];
            string postgresqlDir = session["POSTGRESQL_DIR"];

            string postgreVer = "9.2";

            postgresqlDir = postgresqlDir + postgreVer + "\\";

            CleanDBTableDataCMD CleanTableData_CMD = new CleanDBTableDataCMD();
            // Clears table data only; no flag records whether this succeeded.
            CleanTableData_CMD.CleanDBTableData(postgresqlDir, AllUserPassword);

            return ActionResult.Success;
        }

        /// <summary>
        ///InitialSA30DB
        ///  </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult InitialSA30DB(Session session)
        {

            session.Log("Initial SA30 DB");
            string AllUserPassword = session["AI_SQL_PASSWORD"];
            string postgresqlDir = session["POSTGRESQL_DIR"];
            InitialPostgresSA30 InitialDB_CMD = new InitialPostgresSA30();
            // Unlike the other database actions, this one passes POSTGRESQL_DIR without the "9.2\"
            // suffix.
            InitialDB_CMD.CreateSA30DB(postgresqlDir, AllUserPassword);
           

            return ActionResult.Success;
        }

        /// <summary>
        /// RestoreNewDB
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult RestoreNewDB(Session session)
        {

            session.Log("Restore DB by Using Newest DB");
            string AllUserPassword = session["AI_SQL_PASSWORD"];
            string postgresqlDir = session["POSTGRESQL_DIR"];
            string AppDir = session["APPDIR"];
            string InitialDBBackupFilename = "InitialDB.backup";

            string postgreVer = "9.2";

            postgresqlDir = postgresqlDir + postgreVer + "\\";

            // The four steps run strictly in order with no checks between them: clean, create,
            // restore the initial dump, then apply InitialDB.sql. A failed step does not stop the
            // later ones.
            CleanDBCMD CleanCmd = new CleanDBCMD();
            CleanCmd.CleanDB(postgresqlDir, AllUserPassword);

            NewDBCMD NewCmd = new NewDBCMD();
            NewCmd.NewDB(postgresqlDir, AllUserPassword);

            RestoreDBWithoutSchemaCMD RestoreWithoutSchemaCmd = new RestoreDBWithoutSchemaCMD();
            RestoreWithoutSchemaCmd.RestoreDBWithoutSchema(postgresqlDir, AllUserPassword, AppDir, InitialDBBackupFilename);

            // psql is called by its bare name against database SA30 on localhost as user postgres.
            // --no-password stops psql from prompting, and the password is not on this command
            // line. The SQL path is quoted so that spaces in APPDIR survive.
            string Command = "psql.exe --host " +
                                                       "localhost " +
                                                   "--username " +
                                                       "postgres " +
                                                   "--dbname " +
                                                       "SA30 " +
                                                   "--no-password " +
                                                   " -f " + '"' + Path.Combine(AppDir, "InitialDB.sql") + '"';
            RunCmd run = new RunCmd(Command, @"C:\dumpResult.txt", true, "Append", "DB backup Test");
            run.Result();
            
            return ActionResult.Success;
        }
        /// <summary>
        /// RestoreOldDB
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult RestoreOldDB(Session session)
        {

            session.Log("Restore DB by Using Old DB");
            string AllUserPassword = session["AI_SQL_PASSWORD"];
            string AppDir = session["APPDIR"];
            string RestoreFilePathSetByUser = session["RESTORE_FILE_PATH_SET_BY_USER"];
            string postgresqlDir = session["POSTGRESQL_DIR"];
            string ProductVersion = session["ProductVersion"];
            string unzipTempFilename = "UserDBBackup.backup";
            string source_image_loc = @"WebApp\images\eMap";
            string des_image_loc = "eMap";
            string settingFile = "Setting.xml";

            // Set to FALSE first, so each run reports only its own outcome.
            session["IS_RESTORE_DB_PROCESS_FAIL"] = "FALSE";

            string postgreVer = "9.2";

            postgresqlDir = postgresqlDir + postgreVer + "\\";
            try
            {
                /* start: clean Postgres Data Base Table before restore Data Base*/
                CleanDBTableDataCMD CleanTableData_CMD = new CleanDBTableDataCMD();
                // Table data is cleared first, before the archive is unpacked or checked.
                CleanTableData_CMD.CleanDBTableData(postgresqlDir, AllUserPassword);
                /* end: clean Postgres Data Base Table before restore Data Base*/
                /* start: check the content of restore file */
                UnZipFiles zip = new UnZipFiles();
                if (zip.UnZipFile(RestoreFilePathSetByUser, String.Empty, unzipTempFilename, settingFile))
                {
                    RestoreDBCMD RecoverDB = new RestoreDBCMD(postgresqlDir, AllUserPassword, RestoreFilePathSetByUser, unzipTempFilename);
                    if (RecoverDB.IsResultError())
                    {
                        session["IS_RESTORE_DB_PROCESS_FAIL"] = "TRUE";
                    }

                    RestoreFilePathSetByUser = RestoreFilePathSetByUser.Replace(".zip", "");

                    string FileName = settingFile;
                    string SourcePath = RestoreFilePathSetByUser;
                    string DestPath = AppDir;
                    string SourceFile = System.IO.Path.Combine(SourcePath, FileName);
                    string DestFile = System.IO.Path.Combine(DestPath, FileName);
                    if (!Directory.Exists(DestPath))

                    {
                        Directory.CreateDirectory(DestPath);

                    }

                    System.IO.File.Copy(SourceFile, DestFile, true);
                    /* start: update version info, change version info to toubleshoot cannot show image */
                    if (!RecoverDB.IsResultError())
                    {
                        XmlDocument xDoc = new XmlDocument();
                        xDoc.Load(DestPath + "\\" + settingFile);

                        XmlNode element = xDoc.SelectSingleNode("setting/Informations/Server_Version");
                        element.ChildNodes[0].InnerText = ProductVersion;

                        xDoc.Save(DestPath + "\\" + settingFile);
                    }
                    /* end: update version info, change version info to toubleshoot cannot show image */
                    /* start: copy image */
                    SourcePath = RestoreFilePathSetByUser + "\\" + des_image_loc;
                    // APPDIR must end with a backslash, since no separator is added before WebApp.
                    DestPath = AppDir + source_image_loc;
                    if (!Directory.Exists(DestPath))
                    {
                        Directory.CreateDirectory(DestPath);
                    }
                    DirectoryInfo dir = new DirectoryInfo(SourcePath);
                    FileInfo[] files = dir.GetFiles();
                    foreach (FileInfo f in files)
                    {
                        String temppath = System.IO.Path.Combine(DestPath, f.Name);
                        f.CopyTo(temppath, true);
                    }
                    /* end: copy image */


                }
                else
                {
                    session["IS_RESTORE_DB_PROCESS_FAIL"] = "TRUE";
                }
                // After the success branch the path has already been stripped, so this changes
                // nothing. After a failed unzip, the path is stripped here.
                RestoreFilePathSetByUser = RestoreFilePathSetByUser.Replace(".zip", "");
                Directory.Delete(RestoreFilePathSetByUser, true);
                /* end: check the content of restore file */
                /* end: delete unzip file */
            }
            catch (Exception)
            {
                // Any exception marks failure and then removes the extraction folder. If that
                // Delete also throws, the exception leaves the action.
                session["IS_RESTORE_DB_PROCESS_FAIL"] = "TRUE";
                RestoreFilePathSetByUser = RestoreFilePathSetByUser.Replace(".zip", "");
                Directory.Delete(RestoreFilePathSetByUser, true);
            }
            return ActionResult.Success;
        }
        #endregion For Management Console

        /// <summary>
        /// 修改db/admin 密碼
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        public static ActionResult setDBPasswd(Session session) {
            // APPDIR must end with a backslash. The same jar exists in lib and in
            // WebApp\WEB-INF\lib, and both copies are replaced below.
            string AdvJavabeansPath = session["APPDIR"] + "lib\\AdvJavabeans.jar";
            string imm = session["APPDIR"] + "WebApp\\WEB-INF\\lib\\AdvJavabeans.jar";
            string xmlfilenamepath = session["APPDIR"] + "persistence.xml";

            // A jar is a ZIP archive, so it is unpacked into %TEMP%\AdvJavabeans; UnzipFile clears
            // that folder first.
            UnzipFile(AdvJavabeansPath, Path.GetTempPath() + "AdvJavabeans");
            // Puts the persistence.xml staged in APPDIR into the unpacked jar; this needs a
            // META-INF folder to exist there.
            File.Copy(xmlfilenamepath, Path.GetTempPath() + "AdvJavabeans\\META-INF\\persistence.xml", true);
            // CreateZipFile adds the folder's contents at the archive root, so META-INF stays at
            // the top level of the rebuilt jar.
            CreateZipFile(Path.GetTempPath() + "AdvJavabeans.jar", Path.GetTempPath() + "AdvJavabeans");
            File.Copy(Path.GetTempPath() + "AdvJavabeans.jar", AdvJavabeansPath, true);
            File.Copy(Path.GetTempPath() + "AdvJavabeans.jar", imm, true);
            File.Delete(Path.GetTempPath() + "AdvJavabeans.jar");
            // The staged persistence.xml is deleted only after both jar copies succeed. An
            // exception earlier leaves it, and the temp files, in place.
            File.Delete(xmlfilenamepath);
            DelFolder(Path.GetTempPath() + "AdvJavabeans");

            return ActionResult.Success;
        }
        public static ActionResult setApache(Session session) {
            // The server.xml staged in APPDIR replaces TOMCAT_DIR\conf\server.xml, so TOMCAT_DIR
            // must end with a backslash.
            string serverxmlpath = session["APPDIR"] + "server.xml";
            string filepath = session["TOMCAT_DIR"] + "conf\\server.xml";
            string tomcat = session["TOMCAT_DIR"] + "bin\\tomcat7.exe";

            System.Diagnostics.Process pro1;
            pro1 = new System.Diagnostics.Process();
            pro1.StartInfo.FileName = tomcat;
            pro1.StartInfo.Arguments = "stop";
            pro1.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            pro1.Start();
            // Waiting for the stop to finish means the config is copied while Tomcat is not
            // running.
            pro1.WaitForExit();
            // A failed copy only shows the exception message; the restart and service steps below
            // still run.
            try
            {
                System.IO.File.Copy(serverxmlpath, filepath, true);
                MessageBox.Show("The Apache Tomcat web directory/Port be changed successfully  " , "SUSIAccess 3.0 Installer ", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            System.Diagnostics.Process pro2;
            pro2 = new System.Diagnostics.Process();
            pro2.StartInfo.FileName = tomcat;
            pro2.StartInfo.Arguments = "start";
            pro2.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            pro2.Start();
            pro2.WaitForExit();

            System.Diagnostics.Process pro3;
            pro3 = new System.Diagnostics.Process();
            pro3.StartInfo.FileName = tomcat;
            // //US// updates the Tomcat7 service so that it starts automatically.
            pro3.StartInfo.Arguments = "//US//Tomcat7 --Startup=auto";
            pro3.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            pro3.Start();
            pro3.WaitForExit();

            System.Diagnostics.Process pro4;
            pro4 = new System.Diagnostics.Process();
            pro4.StartInfo.FileName = "cmd";
            pro4.StartInfo.Arguments = "/c SET PATH=C:\\\\";
            pro4.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            pro4.Start();
            pro4.WaitForExit();


            System.Diagnostics.Process pro5;
            pro5 = new System.Diagnostics.Process();
            pro5.StartInfo.FileName = "net";
            // Each step waits for the previous process to exit, and none of their exit codes are
            // read.
            pro5.StartInfo.Arguments = " start RMSCtrlSrv";
            pro5.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            pro5.Start();
            pro5.WaitForExit();

            // The staged file is removed last, even when the copy failed.
            if (File.Exists(serverxmlpath))
            {
                File.Delete(serverxmlpath);
            }

            return ActionResult.Success;
        }
        public static ActionResult vacuumDB(Session session) {
            // POSTGRESQL_DIR must end with a backslash. The batch file calls vacuumdb by its full,
            // quoted path, so spaces in the directory are kept.
            string postgresbin = session["POSTGRESQL_DIR"] + "9.2\\bin\\";
            string db_passwd = session["AI_SQL_PASSWORD"];
            try
            {
                // Removes a VacuumDB.bat left from an earlier run before a new one is written.
                if (System.IO.File.Exists(Path.GetTempPath() + "VacuumDB.bat"))
                {
                    File.Delete(Path.GetTempPath() + "VacuumDB.bat");
                }
                System.IO.FileStream fs = null;
                System.IO.StreamWriter sw = null;
                fs = new System.IO.FileStream(Path.GetTempPath() + "VacuumDB.bat", System.IO.FileMode.Create, System.IO.FileAccess.Write);
                sw = new System.IO.StreamWriter(fs);

                // vacuumdb --all vacuums every database, connecting as user postgres.
                sw.WriteLine("\"" + postgresbin + "vacuumdb\" -U postgres --all");
                sw.Close();
                fs.Close();
                Process pro = new Process();

                pro.StartInfo.WorkingDirectory = Path.GetTempPath();
                pro.StartInfo.FileName = Path.Combine(Path.GetTempPath(), "VacuumDB.bat");
                // UseShellExecute must be false for EnvironmentVariables to take effect.
                // PGPASSWORD gives vacuumdb the password through the child process's environment,
                // so the password is never written into the batch file.
                pro.StartInfo.UseShellExecute = false;
                pro.StartInfo.CreateNoWindow = true;
                pro.StartInfo.EnvironmentVariables["PGPASSWORD"] = db_passwd;
                pro.Start();
                // Blocks until the vacuum finishes; its exit code is not read.
                pro.WaitForExit();
            }
            catch (Exception ex)
            {

                // Errors are only shown; the action still returns Success.
                MessageBox.Show("this is VacuumDB " + ex.Message);
            }

            return ActionResult.Success;
        }

        private static bool CheckSN(string strSN)
        {
            List<String> MacList = new List<String>();
            bool IsCheck = false;
            // Dashes are ignored, so "0123-4567-89AB-CDEF" and its form without dashes are treated
            // the same.
            strSN = strSN.Replace("-", "");


            //首先判断格式
            IsCheck = System.Text.RegularExpressions.Regex.IsMatch(strSN, "^[a-fA-F0-9]*$");
            // Exactly 16 hex digits (64 bits) are required before the WMI query runs.
            if ((!IsCheck) || (strSN.Length != 16))
                return false;

            //获取机子的Mac物理地址
            ManagementObjectSearcher mos = new ManagementObjectSearcher("select * from Win32_NetworkAdapter Where AdapterType='Ethernet 802.3'");
            foreach (ManagementObject mo in mos.Get())
            {
                // Colons and dashes are stripped from each adapter's MAC text, so it compares as a
                // plain 12-digit hex string.
                String str1 = mo["MACAddress"].ToString().Replace(":", "");
                MacList.Add(str1.Replace("-", ""));
            }


            try
            {
                // Sixteen hex digits fit in a long. A value with the top bit set parses as
                // negative, and the XOR and the "X" format still give a 16-digit hex string for
                // it.
                long a = long.Parse(strSN, System.Globalization.NumberStyles.HexNumber);

                // ToString("X") drops leading zeros and uses upper case. The loop pads on the left
                // to 16 digits so the first 12 line up; a 14-digit result, for example, gets two
                // zeros in front.
                string s = (a ^ 0x65af7bdc6a932b84).ToString("X");
                while (s.Length < 16)
                {
                    s = "0" + s;
                }
                // The first 12 of the 16 digits are compared as the MAC; the last 4 are not used.
                string Get_Mac = s.Substring(0, 12);
                foreach (string mac in MacList)
                {
                    // CompareTo is case-sensitive, so a match needs the adapter string in upper
                    // case, as Get_Mac is. The loop stops at the first match.
                    if (mac.CompareTo(Get_Mac) == 0)
                    {
                        IsCheck = true;
                        break;
                    }
                    else
                        IsCheck = false;
                }
                return IsCheck;
            }
            catch (Exception ex)
            {
                IsCheck = false;
                return IsCheck;
            }
        }

        private static void StopService()
        {
            System.Diagnostics.Process pro;
            pro = new System.Diagnostics.Process();
            pro.StartInfo.FileName = "net";
            // Stops the postgresql-9.2 Windows service and waits for net to exit; the result is
            // not checked.
            pro.StartInfo.Arguments = " stop postgresql-9.2";
            pro.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            pro.Start();
            pro.WaitForExit();

        }

        private static bool UnzipFile(string filePath, string unzipPath) // 將檔案解壓縮
        {

            bool result = false;
            // An existing target folder is emptied and removed first, so no stale files survive.
            // DelFolder reports its own errors, and CreateDirectory then reuses any folder it
            // could not delete.
            if (Directory.Exists(unzipPath))
            {
                DelFolder(unzipPath);
            }
            Directory.CreateDirectory(unzipPath);
            try
            {
                using (ZipFile zip = ZipFile.Read(filePath))
                {
                    // Existing files are overwritten without a prompt.
                    zip.ExtractAll(unzipPath, ExtractExistingFileAction.OverwriteSilently);
                }
                result = true;
            }
            catch
            {
                // Any error while reading or extracting becomes false instead of an exception.
                result = false;
            }
            return result;
        }

        private static void CreateZipFile(string finalfile, string sourcefile) // 將檔案壓縮成檔案
        {
            try
            {
                using (ZipFile zip = new ZipFile())
                {
                    // AddDirectory puts the folder's contents at the archive root, without the
                    // folder's own name.
                    zip.AddDirectory(sourcefile);
                    zip.Save(finalfile);
                }
            }
            catch (Exception ex)
            {

                // The original exception's text goes into the new message, but the exception
                // itself is not kept as InnerException.
                throw new Exception("Error occured: " + ex);
            }

        }

        private static void DelFolder(string folder)
        {

            // Works depth-first: subfolders are emptied and removed before this folder's files,
            // because Directory.Delete without recursion needs an empty directory. GetDirectories
            // is outside the try, so a missing folder throws to the caller.
            foreach (string d in Directory.GetDirectories(folder))
            {
                if (d == null)
                {
                    break;
                }
                else
                {
                    DelFolder(d);
                }
            }

            try
            {
                foreach (string f in Directory.GetFiles(folder))
                {
                    if (f != null)
                    {
                        // Clearing the attributes first lets read-only files be deleted.
                        File.SetAttributes(f, FileAttributes.Normal);
                        File.Delete(f);
                    }

                }

                Directory.Delete(folder);
            }
            catch (Exception ex)
            {
                // Errors are shown in a message box and swallowed, so the caller is not told that
                // the folder is still there.
                MessageBox.Show(ex.Message + "\nPlease close the file and run Uninstall again!", "Error");
            }

        }

        /// <summary>
        /// Get Value from registry
        /// </summary>
        /// <param name="path"></param>
        /// <param name="ValName"></param>
        /// <returns></returns>
        private static string GetRegValue(string path, string ValName)
        {
            // Opens the key under HKEY_LOCAL_MACHINE with write access requested.
            RegistryKey parentKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path, true);
            if (parentKey == null) return "NotExit";
            // The "as string" cast turns a missing value, or a value that is not a string such as
            // a DWORD, into null.
            string val = parentKey.GetValue(ValName) as string;
            parentKey.Close();
            // A missing key and a missing value both give the sentinel "NotExit". Callers either
            // compare it case-insensitively or, when joining paths, get it as a literal prefix.
            if (val == null) return "NotExit";
            return val;
        }

        /// <summary>
        /// Is Valid String
        /// </summary>
        /// <param name="word">字串</param>
        /// <returns></returns>
        public static bool IsNumandEG(string word)
        {
            // Looks for any single character outside ASCII letters and digits. "Backup01" passes,
            // "Backup_01" and "备份" fail, and an empty string passes because nothing in it matches.
            Regex NotNumAndEG = new Regex("[^A-Za-z0-9]");

            if (NotNumAndEG.IsMatch(word)) // 有亂碼
                return false;
            else
                return true;
        }

    }
}
