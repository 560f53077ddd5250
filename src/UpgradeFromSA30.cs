/*
 * Copies an SA30 installation into SA31. getSA30GUID reads the uninstall code from the old
 * uninstall shortcut's arguments. syncDBfromSA30 copies PostgreSQL tables in dependency order,
 * handing each step the SA30 rows plus SA31 lists re-read after earlier steps, so old IDs can be
 * remapped. syncEventDBfromSA30 pages SA30 events into the MongoDB Event collection. syncXmlConfig
 * and syncXmlConfigSch copy setting values and schedule group references from the old
 * configuration XML into the new one. IDs are remapped through natural keys (login name for
 * accounts, MAC for devices, group name plus owning account for groups), and each mapping helper
 * returns a fixed default when no match is found.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using System.IO;

namespace CustomAction
{
    class UpgradeFromSA30
    {
        // CSIDLs (File System only)
        private const int CSIDL_COMMON_DESKTOPDIRECTORY = 0x0019;        // All Users\Desktop
        private const int CSIDL_COMMON_STARTMENU = 0x0016;               // All Users\Start Menu

        /// <summary>
        /// Fills lpszPath with the file-system path of the folder given by the CSIDL in nFolder;
        /// with fCreate false the folder is not created when absent.
        /// </summary>
        [DllImport("shell32.dll")]
        private static extern bool SHGetSpecialFolderPath(
                IntPtr hwndOwner,
                [Out] StringBuilder lpszPath,
                int nFolder,
                bool fCreate);

        /// <summary>
        /// Each array names the attributes to copy for the node path at the same position in
        /// nodePathList; syncXmlConfig pairs the two by index, so both must stay in the same order
        /// and have the same count (20 each).
        /// </summary>
        string[] sysloglist = { "server", "port", "enable" };
        string[] smslist = { "apiid", "account", "password", "enable" };
        string[] smtplist = { "server", "port", "ssl", "tls", "enable" };
        string[] senderlist = { "address", "account", "password" };

        string[] policylist = { "interval", "retrytime" };
        /// <summary>
        /// For subject and schedules paths fillSettingXml copies the whole inner XML and never
        /// reads these names; the single-entry arrays only keep the positions aligned with
        /// nodePathList.
        /// </summary>
        string[] subjectlist = { "" };
        string[] reportlist = { "interval", "unit", "time", "nextreportdate" };
        string[] langlist = { "value" };
        string[] conditionlist = { "diskspace", "unit" };
        string[] recycledevlist = { "enable", "interval", "unit" };
        string[] periodlist = { "interval", "unit" };
        string[] operationlist = { "enable", "interval", "unit" };
        /// <summary>
        /// The first name is the key fillSettingXml uses to match an old item to a new one; the
        /// remaining names are the values copied across.
        /// </summary>
        string[] errorlist = { "name", "sms", "mail" };
        string[] warninglist = { "name", "sms", "mail" };
        string[] normallist = { "name", "sms", "mail" };
        string[] mapsourcelist = { "src" };

        string[] PluginSchedulelist = { "ScheduleLimit", "enable" };
        string[] PowerOnOfflist = { "enable" };
        string[] PowerOnOffScheduleslist = { "" };
        string[] SystemRecoveryScheduleslist = { "" };

        /// <summary>
        /// fillSettingXml picks a copy mode from each path, ignoring case. Paths containing
        /// //setting//event//action are item lists, and paths containing //setting//mail//subject
        /// or //schedules are copied as inner XML. Every other path is copied attribute by
        /// attribute, including //setting//PluginSchedule, whose lower-case form has no
        /// //schedules.
        /// </summary>
        string[] nodePathList = {
            "//setting//syslog//syslog","//setting//sms//clcikatell","//setting//mail//smtp","//setting//mail//smtp//sender" , "//setting//mail//policy"
                                     ,"//setting//mail//subject" ,"//setting//event//schedule//report" ,"//setting//event//schedule//lang", "//setting//event//condition//diskspace"
                                     , "//setting//event//recycle//device", "//setting//event//recycle//device//period", "//setting//event//recycle//operation"
                                     , "//setting//event//action//error//item", "//setting//event//action//warning//item", "//setting//event//action//normal//item"
                                     ,"//setting//map//mapsource", "//setting//PluginSchedule"
                                     , "//setting//PluginSchedule//PowerOnOff", "//setting//PluginSchedule//PowerOnOff//Schedules"
                                     , "//setting//PluginSchedule//SystemRecovery//Schedules"
        };
        
        /// <summary>
        /// Looks for the uninstall shortcut under the all-users Start Menu Programs folder, in the
        /// serverName subfolder. It returns the shortcut's argument string with every "/x "
        /// removed, so arguments of /x followed by the code yield just the code. It returns an
        /// empty string when the shortcut file is absent.
        /// </summary>
        public string getSA30GUID(string serverName) {
            string guid = string.Empty;
            string lnk_uninstall = string.Format(@"{0}\{1}\Uninstall SUSIAccess Server.lnk"
                                                   ,getCommonProfilePath() ,serverName);
            if (File.Exists(lnk_uninstall))
            {
                guid = getShortcutTargetFile(lnk_uninstall).Replace("/x ", "");
            }

            return guid;
        }
        private string getCommonProfilePath()
        {
            // 260 characters is the Windows MAX_PATH limit this API writes into.
            StringBuilder sb = new StringBuilder(260);
            // CSIDL_COMMON_STARTMENU
            SHGetSpecialFolderPath(IntPtr.Zero, sb, CSIDL_COMMON_STARTMENU, false);
            string target = System.IO.Path.Combine(sb.ToString(), "Programs");

            return target;
        }
        /// <summary>
        /// Despite the name, returns the shortcut's command-line arguments rather than its target
        /// path. It asks the Shell for the containing folder, parses the file name to a FolderItem
        /// and reads its link object. It returns an empty string when the Shell finds no such item.
        /// </summary>
        private string getShortcutTargetFile(string shortcutFilename)
        {
            string pathOnly = System.IO.Path.GetDirectoryName(shortcutFilename);
            string filenameOnly = System.IO.Path.GetFileName(shortcutFilename);

            // Activated by class ID through Activator, so the Shell COM class is resolved from the
            // registry at run time.
            Shell32.Shell shell = (Shell32.Shell)Activator.CreateInstance(Type.GetTypeFromCLSID(
            new Guid("13709620-C279-11CE-A49E-444553540000")));

            Shell32.Folder folder = shell.NameSpace(pathOnly);
            Shell32.FolderItem folderItem = folder.ParseName(filenameOnly);

            if (folderItem != null)
            {
                Shell32.ShellLinkObject link = (Shell32.ShellLinkObject)folderItem.GetLink;
                return link.Arguments;
            }

            return string.Empty;
        }
        /// <summary>
        /// Maps an SA30 device-group ID to its SA31 ID in two hops. Example: old GID 5 has SA30 row
        /// {5, Lab, 3}. Account 3's login name is looked up in SA31, giving say ID 1, and the SA31
        /// group named Lab owned by account 1 supplies the result. Returns "1" when the old group
        /// is not found or no SA31 group matches. Every call builds new connections and reads all
        /// four lists from both databases.
        /// </summary>
        private string getMappingGid(string oldGid, string postgresqlPwd) {
            string mappingGid = "1";
            string conn_string_sa30 = string.Format("Server=127.0.0.1;User Id=postgres;Password={0};Database=SA30", postgresqlPwd);
            string conn_string_sa31 = string.Format("Server=127.0.0.1;User Id=postgres;Password={0};Database=SA31", postgresqlPwd);
            Npgsql.NpgsqlConnection conn30 = new Npgsql.NpgsqlConnection(conn_string_sa30);
            Npgsql.NpgsqlConnection conn31 = new Npgsql.NpgsqlConnection(conn_string_sa31);
            devicegroup dg = new devicegroup();
            List<string[]> m_devgroup_30 = dg.getDevicegrouplist_SA30(conn30);
            List<string[]> m_devgroup_31 = dg.getDevicegrouplist_SA31(conn31);

            account acut = new account();
            List<string[]> m_acut_30 = acut.getAccountlist_SA30(conn30);
            List<string[]> m_acut_31 = acut.getAccountlist_SA31(conn31);

            string sa31_compare_gname = null;
            string sa31_compare_acutID = null;
            //Step.1 find SA30 group name by old GID
            foreach (string[] sa30devgrp in m_devgroup_30) {
                // Group rows are read as [0] ID, [1] name, [2] owning account ID.
                if( sa30devgrp[0].Equals(oldGid)){
                    sa31_compare_gname = sa30devgrp[1];
                    sa31_compare_acutID = getMappingId_acut(sa30devgrp[2], m_acut_30 , m_acut_31);
                    break;
                }
            }
            
            //Step.2 mapping by SA30_GID-name and sa30_ACT-id
            if (sa31_compare_gname != null) {
                foreach (string[] sa31devgrp in m_devgroup_31)
                {
                    // Both the name and the mapped owner must match. When the owner could not be
                    // mapped, the compare ID is "-1" and only a group whose account column is "-1"
                    // can match.
                    if( sa31devgrp[1].Equals(sa31_compare_gname) && sa31devgrp[2].Equals(sa31_compare_acutID)){
                        mappingGid = sa31devgrp[0];
                        break;
                    }
                }
            }

            return mappingGid;
        }
        /// <summary>
        /// Maps an account ID by login name: finds the old row whose [0] equals oldId, takes its
        /// [1], then returns [0] of the first new row with the same [1]. Returns "-1" on no match,
        /// unlike getMappingAccountID, which returns "1".
        /// </summary>
        private string getMappingId_acut(string oldId,  List<string[]> oldAcutlist ,List<string[]> newAcutlist) {
            string mappingGid = "-1";

            string loginName = null;
            foreach (string[] acut in oldAcutlist)
            {
                if (oldId.Equals(acut[0]))
                {
                    loginName = acut[1];
                    break;
                }
            }

            if (loginName != null) {
                foreach (string[] acut in newAcutlist)
                {
                    if (loginName.Equals(acut[1]))
                    {
                        mappingGid = acut[0];
                        break;
                    }
                }
            }
                    
           

            return mappingGid;
        }

        /// <summary>
        /// Rewrites the group references in the new configuration's PowerOnOff and SystemRecovery
        /// schedule device lists. Each old mac attribute containing "group:" (any case) is mapped
        /// to an SA31 GID in document order. Those GIDs are then written, in order, into the new
        /// file's group mac attributes, so the pairing is purely positional. Both documents are
        /// reloaded for each path, so the second pass starts from the file the first pass saved.
        /// Loads happen outside the try, so their exceptions reach the caller. An exception inside
        /// the try skips the save for that path only.
        /// </summary>
        public void syncXmlConfigSch(string source_ConfigFilePath , string target_ConfigFilePath , string postgresqlPwd) {
            string[] NodePathList = { "//setting//PluginSchedule//PowerOnOff//Schedules//Schedule//Devices//Device" , "//setting//PluginSchedule//SystemRecovery//Schedules//Schedule//Devices//Device"};
            foreach (string nodePath in NodePathList) {
                XmlDocument sa30doc = new XmlDocument();
                XmlDocument sa31doc = new XmlDocument();
                sa30doc.Load(source_ConfigFilePath);
                sa31doc.Load(target_ConfigFilePath);
                //Get all correct GID by mac Group:X
                List<string> m_GIDs = new List<string>();
                try
                {
                    XmlNodeList nodeList30 = sa30doc.SelectNodes(nodePath);
                    XmlNodeList nodeList31 = sa31doc.SelectNodes(nodePath);

                    foreach (XmlNode theNode in nodeList30)
                    {
                        XmlAttributeCollection attribs = theNode.Attributes;
                        foreach (XmlAttribute attrib in attribs) {
                            if (attrib.Name.Equals("mac")) {
                                string mac = attrib.Value;
                                if (mac.ToLower().Contains("group:")) {
                                    // Only the exact "Group:" prefix is removed, leaving the old
                                    // GID text, for example "Group:5" gives "5".
                                    string oldGid = mac.Replace("Group:", "");
                                    //we have to check the mapping new-GID by compare device group name and Account in SA31;
                                    m_GIDs.Add(getMappingGid(oldGid , postgresqlPwd));
                                }
                            }
                        }                       
                    }
                    // Position in m_GIDs; the nth group entry in the new file receives the nth
                    // mapped GID from the old file.
                    int Gindex = 0;
                    foreach (XmlNode theNode in nodeList31) {
                        XmlAttributeCollection attribs = theNode.Attributes;
                        foreach (XmlAttribute attrib in attribs)
                        {
                            if (attrib.Name.Equals("mac"))
                            {
                                string mac = attrib.Value;
                                if (mac.ToLower().Contains("group:")) {
                                    attrib.Value = string.Format("Group:{0}", m_GIDs[Gindex]);
                                    Gindex++;
                                }
                            }
                        }
                    }
                    sa31doc.Save(target_ConfigFilePath);
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Builds the attribute lists in the same order as nodePathList and runs fillSettingXml
        /// once per path. Each call reloads and saves the target file, so later paths see earlier
        /// changes. The returned bool is not checked, so a failing path does not stop the rest.
        /// </summary>
        public void syncXmlConfig(string source_ConfigFilePath, string target_ConfigFilePath)
        {
            List<string[]> m_attributeName = new List<string[]>() { sysloglist, smslist, smtplist, senderlist, policylist, subjectlist
                                                                , reportlist, langlist, conditionlist , recycledevlist, periodlist, operationlist
                                                                , errorlist, warninglist, normallist , mapsourcelist
                                                                , PluginSchedulelist,PowerOnOfflist,PowerOnOffScheduleslist,SystemRecoveryScheduleslist
            };
            for (int index = 0; index < nodePathList.Length; index++)
            {
                fillSettingXml(source_ConfigFilePath, target_ConfigFilePath, nodePathList[index], m_attributeName[index]);
            }
        }

        /// <summary>
        /// Copy modes chosen per node path in fillSettingXml: matching attributes, keyed item
        /// lists, or whole inner XML.
        /// </summary>
        enum xmlType { attribute , itemlist , innerxml }

        /// <summary>
        /// Copies one node path from the source XML into the target XML and saves the target. In
        /// attribute mode, every old node is applied to every new node with the path, and only
        /// attributes already present on the new node are updated. With several old matches, the
        /// last one wins. Returns false and leaves the target unsaved when anything inside the try
        /// throws. A load failure is thrown to the caller instead.
        /// </summary>
        private bool fillSettingXml(string source_ConfigFilePath, string target_ConfigFilePath, string NodePath, string[] attributeName)
        {
            bool bResult = true;

            XmlDocument sa30doc = new XmlDocument();
            XmlDocument sa31doc = new XmlDocument();
            sa30doc.Load(source_ConfigFilePath);
            sa31doc.Load(target_ConfigFilePath);
            xmlType type = xmlType.attribute;
            if (NodePath.ToLower().Contains("//setting//event//action")) {
                type = xmlType.itemlist;
            }

            // Checked after the item-list test, so inner-XML mode wins if a path matched both.
            if (NodePath.ToLower().Contains("//setting//mail//subject") || NodePath.ToLower().Contains("//schedules")) {
                type = xmlType.innerxml;
            }
                
            try
            {
                XmlNodeList nodeList30 = sa30doc.SelectNodes(NodePath);
                XmlNodeList nodeList31 = sa31doc.SelectNodes(NodePath);
                // One array per old item, holding values in attributeName order; used only in
                // item-list mode.
                List<string[]> m_tmp_att = new List<string[]>(); ;
                foreach (XmlNode theNode in nodeList30)
                {
                    if (type == xmlType.attribute)
                    {

                        foreach (XmlNode theNode31 in nodeList31)
                        {
                            XmlAttributeCollection attribs = theNode.Attributes;
                            XmlAttributeCollection attribs31 = theNode31.Attributes;
                            foreach (XmlAttribute attrib in attribs)
                            {
                                foreach (string attname in attributeName)
                                {
                                    if (attrib.Name.Equals(attname))
                                    {
                                        string value = attrib.Value;
                                        foreach (XmlAttribute attrib31 in attribs31)
                                        {
                                            if (attrib31.Name.Equals(attname))
                                            {
                                                attrib31.Value = value;
                                                break;
                                            }
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else if (type == xmlType.itemlist) {
                        // Missing attributes stay null in the array, so an old item without the
                        // key attribute can never match a new item's key.
                        string[] attValueItem = new string[attributeName.Length];
                        XmlAttributeCollection attribs = theNode.Attributes;
                        foreach (XmlAttribute attrib in attribs) {
                            for (int attIndex = 0; attIndex < attributeName.Length; attIndex++)
                            {
                                if (attrib.Name.Equals(attributeName[attIndex])){
                                    attValueItem[attIndex] = attrib.Value;
                                    break;
                                }
                            } 
                        }
                        m_tmp_att.Add(attValueItem);
                    }
                    else if (type == xmlType.innerxml) {
                        foreach (XmlNode theNode31 in nodeList31)
                        {
                            // Replaces all children of each new node. When several old nodes
                            // match, each new node ends with the last one's content.
                            theNode31.InnerXml = theNode.InnerXml;
                        }
                    }
                }
                // Attribute and inner-XML modes already wrote their changes inside the loop above.
                if (type == xmlType.attribute ) { }
                else if (type == xmlType.itemlist)
                {
                    // Each new item's key is its attributeName[0] attribute, or "" if absent.
                    // Every old item with the same key copies its remaining values onto it.
                    // Example: an old item with name disk, sms 1 and mail 0 sets sms 1 and mail 0
                    // on the new item named disk.
                    foreach (XmlNode theNode31 in nodeList31)
                    {
                        XmlAttributeCollection attribs31 = theNode31.Attributes;
                        string comp_Value = "";
                        foreach (XmlAttribute attrib in attribs31)
                        {
                            if (attrib.Name.Equals(attributeName[0])) {
                                comp_Value = attrib.Value;
                                break;
                            }
                        }
                        foreach (string[] att in m_tmp_att) {
                            if (att[0] == comp_Value) { 
                                foreach (XmlAttribute attrib in attribs31)
                                {
                                    for (int attIndex = 1; attIndex < attributeName.Length ; attIndex++)
                                    {
                                        if (attrib.Name.Equals(attributeName[attIndex]))
                                        {
                                            attrib.Value = att[attIndex];
                                            break;
                                        }
                                    }
                                }  
                            } 
                        }
                    }
                }
                sa31doc.Save(target_ConfigFilePath);

            }
            catch (Exception)
            {
                bResult = false;
            }


            return bResult;
        }


        /// <summary>
        /// Moves SA30 PostgreSQL events into the Event collection of MongoDB database SA31 on
        /// localhost:27017. It logs in as user admin against that database. Device and account
        /// lists are read once and reused to remap every event's IDs.
        /// </summary>
        public void syncEventDBfromSA30(string postgresqlPwd , string mongoPwd)
        {
            string conn_string_sa30 = string.Format("Server=127.0.0.1;User Id=postgres;Password={0};Database=SA30", postgresqlPwd);
            string conn_string_sa31 = string.Format("Server=127.0.0.1;User Id=postgres;Password={0};Database=SA31", postgresqlPwd);
            Npgsql.NpgsqlConnection conn30 = new Npgsql.NpgsqlConnection(conn_string_sa30);
            Npgsql.NpgsqlConnection conn31 = new Npgsql.NpgsqlConnection(conn_string_sa31);

            string dbName = "SA31";



            MongoDB.Driver.MongoCredential cred = MongoDB.Driver.MongoCredential.CreateCredential(dbName, "admin", mongoPwd);

            MongoDB.Driver.MongoClientSettings settings = new MongoDB.Driver.MongoClientSettings
            {
                Credentials = new[] { cred },
                Server = new MongoDB.Driver.MongoServerAddress("localhost", 27017)
            };
            var client = new MongoDB.Driver.MongoClient(settings);
            var server = client.GetServer();
            var db = server.GetDatabase(dbName);

            MongoDB.Driver.MongoCollection<MongoDB.Bson.BsonDocument> collection = db.GetCollection<MongoDB.Bson.BsonDocument>("Event");

            var eventIndex = MongoDB.Driver.Builders.IndexKeys.Descending("ts");

            // Descending index on ts, the timestamp field written below.
            collection.CreateIndex(eventIndex);

            device dev = new device();
            List<string[]> m_device_30 = dev.getDevicelist_SA30(conn30);
            List<string[]> m_device_31 = dev.getDevicelist_SA31(conn31);
            account acut = new account();
            List<string[]> m_acut_30 = acut.getAccountlist_SA30(conn30);
            List<string[]> m_acut_31 = acut.getAccountlist_SA31(conn31);



            eventTable evt = new eventTable();
            int eventCount = evt.getEventlistNum(conn30);
            int activeSize = 1000;
            // Runs eventCount/1000 + 1 pages. 2500 rows give offsets 0, 1 and 2, covering rows
            // 0–999, 1000–1999 and 2000–2499. With 2000 rows the third page is empty.
            for (int offset = 0; offset <= eventCount / activeSize; offset++)
            {
                List<string[]> m_event_30 = evt.getEventlist_SA30(conn30, offset * activeSize, activeSize);
                var batch = collection.InitializeUnorderedBulkOperation();
                foreach (string[] sa30data in m_event_30)
                {
                    DateTime evt_timestamp = DateTime.Parse(sa30data[(int)eventTable.event_30_enum.ts]);
                    // Devices and accounts that cannot be remapped are stored with ID 1.
                    string device_id = getMappingDeviceID(sa30data[(int)eventTable.event_30_enum.device_id], m_device_30, m_device_31);
                    string account_id = getMappingAccountID(sa30data[(int)eventTable.event_30_enum.account_id], m_acut_30, m_acut_31);

                    // Field names come from event_30_enum.ToString, so they match the SA30 column
                    // order names. eid is stored as long, the two IDs as int, ts as a BSON date,
                    // and the message is rewritten by getMappingEventMsg.
                    var doc = new MongoDB.Bson.BsonDocument
                        {
                            { eventTable.event_30_enum.eid.ToString(), long.Parse(sa30data[(int)eventTable.event_30_enum.eid]) },
                            { eventTable.event_30_enum.type.ToString(), sa30data[(int)eventTable.event_30_enum.type] },
                            { eventTable.event_30_enum.subtype.ToString(), sa30data[(int)eventTable.event_30_enum.subtype] },
                            { eventTable.event_30_enum.severity.ToString(), sa30data[(int)eventTable.event_30_enum.severity] },
                            { eventTable.event_30_enum.message.ToString(), getMappingEventMsg( sa30data[(int)eventTable.event_30_enum.message]) },
                            { eventTable.event_30_enum.device_id.ToString(), int.Parse(device_id) },
                            { eventTable.event_30_enum.device_name.ToString(), sa30data[(int)eventTable.event_30_enum.device_name] },
                            { eventTable.event_30_enum.account_id.ToString(), int.Parse(account_id)},
                            { eventTable.event_30_enum.account_name.ToString(), sa30data[(int)eventTable.event_30_enum.account_name]},
                            { eventTable.event_30_enum.report.ToString(), sa30data[(int)eventTable.event_30_enum.report]},
                            { eventTable.event_30_enum.sessionid.ToString(), sa30data[(int)eventTable.event_30_enum.sessionid]},
                            { eventTable.event_30_enum.ts.ToString(), new  MongoDB.Bson.BsonDateTime(evt_timestamp)}
                        };
                    batch.Insert(doc);
                }
                // Pages with no rows, such as the final page when the count is a multiple of 1000,
                // are not executed.
                if (m_event_30.Count != 0)
                {
                    batch.Execute();
                }

            }


        }

        /// <summary>
        /// Order matters: each table is synced only after the tables its rows refer to. Roles come
        /// first, and the SA31 roles are re-read so permissions and accounts can map role IDs.
        /// Accounts follow, re-read for shares, maps and device groups. Devices need the re-read
        /// SA31 groups and maps plus the SA30 wake-on-LAN and device-state rows. The SA31 device
        /// list is re-read after the device sync for on/off, protection, recovery and KVM.
        /// </summary>
        public void syncDBfromSA30(string postgresqlPwd) {

            string conn_string_sa30 = string.Format("Server=127.0.0.1;User Id=postgres;Password={0};Database=SA30", postgresqlPwd);
            string conn_string_sa31 = string.Format("Server=127.0.0.1;User Id=postgres;Password={0};Database=SA31", postgresqlPwd);
            Npgsql.NpgsqlConnection conn30 = new Npgsql.NpgsqlConnection(conn_string_sa30);
            Npgsql.NpgsqlConnection conn31 = new Npgsql.NpgsqlConnection(conn_string_sa31);
            role rle = new role();
            List<string[]> m_role_30 = rle.getRolelist_SA30(conn30);
            rle.syncRoleTable_SA31(conn31, m_role_30);

            List<string[]> m_role_31 = rle.getRolelist_SA31(conn31);

            permission prmssn = new permission();
            List<string[]> m_permission_30 = prmssn.getPermissionlist_SA30(conn30);
            prmssn.syncPermissionTable_SA31(conn31, m_permission_30, m_role_30, m_role_31);

            account acut = new account();
            List<string[]> m_acut_30 = acut.getAccountlist_SA30(conn30);
            acut.syncAccountTable_SA31(conn31, m_acut_30, m_role_30, m_role_31);
            List<string[]> m_acut_31 = acut.getAccountlist_SA31(conn31);

            share shr = new share();
            List<string[]> m_share_30 = shr.getSharelist_SA30(conn30);
            shr.syncShareTable_SA31(conn31, m_share_30, m_acut_30, m_acut_31);
            
            map mp = new map();
            List<string[]> m_map_30 = mp.getMaplist_SA30(conn30);
            mp.syncMapTable_SA31(conn31, m_map_30, m_acut_30, m_acut_31);
            
            devicegroup dg = new devicegroup();
            List<string[]> m_devgroup_30 = dg.getDevicegrouplist_SA30(conn30);
            dg.syncDevicegroupTable_SA31(conn31, m_devgroup_30, m_acut_30, m_acut_31);

            wol wakeonlan = new wol();
            List<string[]> wakeonlanlist_30 = wakeonlan.getWollist_SA30(conn30);

            devicestate devstate = new devicestate();
            List<string[]> devicestatelist_30 = devstate.getDevicestatelist_SA30(conn30);


            device dev = new device();
            List<string[]> m_device_30 = dev.getDevicelist_SA30(conn30);
            List<string[]> m_devgroup_31 = dg.getDevicegrouplist_SA31(conn31);
            List<string[]> m_map_31 = mp.getMaplist_SA31(conn31);
            dev.syncDeviceTable_SA31(conn31, m_device_30, m_devgroup_30, m_devgroup_31 , m_acut_30 , m_acut_31 ,m_map_30 , m_map_31 , devicestatelist_30 , wakeonlanlist_30);

            rulestatus alarm = new rulestatus();
            alarm.syncRulestatusTable_SA31(conn31);

            onoff pwron = new onoff();
            List<string[]> m_onoff_30 = pwron.getOnofflist_SA30(conn30);
            List<string[]> m_device_31 = dev.getDevicelist_SA31(conn31);
            pwron.syncOnoffTable_SA31(conn31, m_onoff_30, m_device_30, m_device_31);

            protection wdog = new protection();
            List<string[]> m_protection_30 = wdog.getProtectionlist_SA30(conn30);
            wdog.syncProtectionTable_SA31(conn31, m_protection_30, m_device_30, m_device_31);

            recovery rvery = new recovery();
            List<string[]> m_recovery_30 = rvery.getRecoverylist_SA30(conn30);
            rvery.syncRecoveryTable_SA31(conn31, m_recovery_30, m_device_30, m_device_31);

            kvm strmng = new kvm();
            List<string[]> m_kvm_30 = strmng.getKvmlist_SA30(conn30);
            strmng.syncKvmTable_SA31(conn31, m_kvm_30, m_device_30, m_device_31);

            // Runs last, after every step that takes the role lists.
            rle.modifyRoleNameSA30ToSA31(conn31);


        }

        /// <summary>
        /// Turns runs of one to three semicolons into a single #tk# token, replacing longer runs
        /// first. Example: a;;b;c becomes a#tk#b#tk#c, and ;;;; becomes #tk##tk#.
        /// </summary>
        private string getMappingEventMsg(string oldMsg) {
            string msg = "";
            msg = oldMsg.Replace(";;;", "#tk#");
            msg = msg.Replace(";;", "#tk#");
            msg = msg.Replace(";", "#tk#");


            return msg;
        }

        /// <summary>
        /// Maps a device ID by MAC. It finds the SA30 row whose [0] equals oldID, takes its [1],
        /// then returns [0] of the first SA31 row with that MAC. Returns "1" when either lookup
        /// fails.
        /// </summary>
        private string getMappingDeviceID(string oldID, List<string[]> m_device_30, List<string[]> m_device_31)
        {
            string mappingDevId = "1";
            string deviceMAC = null;
            foreach(string[] sa30dev in m_device_30)            {
                if (sa30dev[0].Equals(oldID)) {
                    deviceMAC = sa30dev[1];
                    break;
                }
            }
            if (deviceMAC != null) {
                foreach (string[] sa31dev in m_device_31)
                {
                    if (sa31dev[1].Equals(deviceMAC))
                    {
                        mappingDevId = sa31dev[0];
                        break;
                    }
                }
            }
            return mappingDevId;
        }
        /// <summary>
        /// Maps an account ID by name through [0] and [1] as getMappingDeviceID does. Returns "1"
        /// when either lookup fails.
        /// </summary>
        private string getMappingAccountID(string oldID, List<string[]> m_acut_30, List<string[]> m_acut_31)
        {
            string mappingAcutId = "1";
            string account = null;
            foreach (string[] sa30account in m_acut_30)
            {
                if (sa30account[0].Equals(oldID))
                {
                    account = sa30account[1];
                    break;
                }
            }
            if (account != null)
            {
                foreach (string[] sa31account in m_acut_31)
                {
                    if (sa31account[1].Equals(account))
                    {
                        mappingAcutId = sa31account[0];
                        break;
                    }
                }
            }
            return mappingAcutId;
        }


    }
}
