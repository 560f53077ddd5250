/*
 * Copies devices from the old database into the new one and re-points each device's references.
 * For every old device, syncDeviceTable_SA31 builds one insert in which group, account and map ids
 * are translated by name through old and new lists. State and wake-on-LAN references are filled by
 * inserting fresh devicestate and wol rows on the same connection and using their returned ids.
 * These helper inserts run while the argument array is built, before the device insert. Old status
 * text becomes a boolean connected flag, and columns new to the schema get fixed defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Npgsql;

namespace CustomAction
{
    class device
    {
        /// <summary>
        /// Old device row layout, count 26; status and address exist only here.
        /// </summary>
        public enum device_enum_SA30
        {
           did = 0,           //0
            agent_id, group_id, account_id, map_id, state_id, wol_id,
            name, status, localip, globalip, islocal, serial, description, lal, address, model, platformname,
            cpuname, memsize, os_version, bios_version, agent_version, icon, LOCK, ts,
            count              //26
        }
        /// <summary>
        /// New device row layout, count 28: connected replaces status, address is gone, and
        /// autoreport, report_interval and handlerlist are new.
        /// </summary>
        public enum device_enum_SA31
        {
            did = 0,           //0
            agent_id, group_id, account_id, map_id, state_id, wol_id,
            name, connected, localip, globalip, islocal, serial, description, lal, model, platformname,
            cpuname, memsize, os_version, bios_version, agent_version, icon, LOCK, autoreport, report_interval,handlerlist,
            ts,
            count              //28
        }
        /// <summary>
        /// Identifies a group by name and owner together. The old row gives the name (column 1) and
        /// account id (column 2), the account id goes through getMappingId_acut, and the first new
        /// group matching both wins. Example: old group 5 named Lab, owned by account 3 which maps
        /// to 8, matches the new Lab whose account_id is 8. An old id that is not found gives "-1".
        /// </summary>
        private string getMappingId_group(string oldId, List<string[]> oldGrouplist, List<string[]> newGrouplist, List<string[]> oldAcutlist, List<string[]> newAcutlist)
        {
            string newId = "-1";
            string mappingGroupName = null;
            string mappingAcutName = null;
            foreach (string[] group in oldGrouplist)
            {
                if (oldId.Equals(group[0]))
                {
                    mappingGroupName = group[1];
                    mappingAcutName = getMappingId_acut(group[2],oldAcutlist, newAcutlist);
                    break;
                }
            }
            if (mappingGroupName != null)
            {
                foreach (string[] group in newGrouplist)
                {
                    // When the owner account had no match, mappingAcutName is "-1", so only a new
                    // group whose account_id is '-1' can match.
                    if (mappingGroupName.Equals(group[1])&&mappingAcutName.Equals(group[2]))
                    {
                        newId = group[0];
                        break;
                    }
                }
            }
            return newId;
        }
        /// <summary>
        /// Translates an old account id to the new one through the name in column 1, returning "-1"
        /// when either lookup fails.
        /// </summary>
        private string getMappingId_acut(string oldId, List<string[]> oldAcutlist, List<string[]> newAcutlist)
        {
            string newId = "-1";
            string mappingAcutName = null;
            foreach (string[] acut in oldAcutlist)
            {
                if (oldId.Equals(acut[0]))
                {
                    mappingAcutName = acut[1];
                    break;
                }
            }
            if (mappingAcutName != null)
            {
                foreach (string[] acut in newAcutlist)
                {
                    if (mappingAcutName.Equals(acut[1]))
                    {
                        newId = acut[0];
                        break;
                    }
                }
            }
            return newId;
        }
        /// <summary>
        /// Translates map ids the same way: column 0 is the id and column 1 the name matched
        /// between the old and new lists.
        /// </summary>
        private string getMappingId_map(string oldId, List<string[]> oldMaplist, List<string[]> newMaplist)
        {
            string newId = "-1";
            string mappingMapName = null;
            foreach (string[] map in oldMaplist)
            {
                if (oldId.Equals(map[0]))
                {
                    mappingMapName = map[1];
                    break;
                }
            }
            if (mappingMapName != null)
            {
                foreach (string[] map in newMaplist)
                {
                    if (mappingMapName.Equals(map[1]))
                    {
                        newId = map[0];
                        break;
                    }
                }
            }
            return newId;
        }
        /// <summary>
        /// Uses only the existence of the old state row and copies none of its values. When found,
        /// a new devicestate row gets default values, and its sid, read back through returning,
        /// becomes the device's state_id. Otherwise nothing is inserted and the result is "-1".
        /// </summary>
        private string getMappingStateIP(NpgsqlConnection conn, string deviceStateid_30, List<string[]> devicestatelist_SA30)
        {
            string[] data = null;
            string newId = "-1";
            foreach (string[] state in devicestatelist_SA30)
            {
                if (state[0].Equals(deviceStateid_30))
                {
                    data = state;
                    break;
                }
            }
            if (data != null)
            {
                System.DateTime currentTime = new System.DateTime();
                currentTime = System.DateTime.Now;
                // DateTime.ToString uses the current culture's format; this one string fills
                // maintaintime, responsetime and ts.
                string ts = currentTime.ToString();
                // The values are fixed strings, so they are wrapped in plain quotes rather than
                // sqlLiteral. maintainstate and upgrade_status get empty strings, and hwstate,
                // hddstate, netstate, swstate and upgrade_flag get FALSE.
                string str = "insert into devicestate ({0}, {1},{2}, {3},{4}, {5},{6}, {7},{8}, {9}) values('{10}','{11}','{12}','{13}','{14}','{15}','{16}','{17}','{18}','{19}') returning sid";
                object[] args = 
                    {
                        devicestate.devicestate_enum_SA31.maintaintime.ToString(), devicestate.devicestate_enum_SA31.maintainstate.ToString(),
        devicestate.devicestate_enum_SA31.responsetime.ToString(), devicestate.devicestate_enum_SA31.hwstate.ToString(),
                        devicestate.devicestate_enum_SA31.hddstate.ToString(), devicestate.devicestate_enum_SA31.netstate.ToString(),
        devicestate.devicestate_enum_SA31.swstate.ToString(),devicestate.devicestate_enum_SA31.upgrade_flag.ToString(),
                        devicestate.devicestate_enum_SA31.upgrade_status.ToString(),devicestate.devicestate_enum_SA31.ts.ToString(),
                        ts,"",ts,"FALSE","FALSE","FALSE","FALSE","FALSE","",ts
                    };
                string query = string.Format(str, args);
                NpgsqlCommand cmd = new NpgsqlCommand(query, conn);
                NpgsqlDataReader datareader = cmd.ExecuteReader();
                while (datareader.Read())
                {
                    newId = datareader[0].ToString();
                }
                datareader.Close();
            }
            return newId;
        }
        /// <summary>
        /// Quotes a value as an escape-string literal, doubling backslashes and single quotes; null
        /// becomes E''.
        /// </summary>
        private static string sqlLiteral(object value)
        {
            string text = value == null ? "" : value.ToString();
            return "E'" + text.Replace("\\", "\\\\").Replace("'", "''") + "'";
        }
        /// <summary>
        /// Finds the old wol row whose column 0 equals wolid_30 and copies its columns 1 and 2 into
        /// mode and repeater of a new wol row. It returns the new wid, or "-1" when the old id is
        /// not in the list.
        /// </summary>
        private string getMappingWolIP(NpgsqlConnection conn, string wolid_30, List<string[]> wollist_SA30)
        {
            string[] data = null;
            string newId = "-1";
            foreach (string[] state in wollist_SA30)
            {
                if (state[0].Equals(wolid_30))
                {
                    data = state;
                    break;
                }
            }
            if (data != null)
            {
                string str = "insert into wol ({0}, {1}) values({2},{3}) returning wid";
                object[] args = 
                    {
                        wol.wol_enum_SA31.mode.ToString(), wol.wol_enum_SA31.repeater.ToString(),
                        data[1],data[2]
                    };
                for (int j = 2; j < args.Length; j++)
                {
                    args[j] = sqlLiteral(args[j]);
                }
                string query = string.Format(str, args);
                NpgsqlCommand cmd = new NpgsqlCommand(query, conn);
                NpgsqlDataReader datareader = cmd.ExecuteReader();
                while (datareader.Read())
                {
                    newId = datareader[0].ToString();
                }
                datareader.Close();
            }
            return newId;
        }
        /// <summary>
        /// Maps the old free-text status to the new flag: only a case-insensitive "connected" gives
        /// "TRUE". So "Connected" is TRUE, while "disconnected" or an empty status is FALSE.
        /// </summary>
        private string getMappingConnectedStatus(string status)
        {
            string connected = "FALSE";
            if (status.ToLower().Equals("connected"))
            {
                connected = "TRUE";
            }
            return connected;
        }
        /// <summary>
        /// Expects a closed connection to the new database, plus the old lists and the new group,
        /// account and map lists used for translation. Ids whose names are missing from the new
        /// lists are written as "-1".
        /// </summary>
        public void syncDeviceTable_SA31(NpgsqlConnection conn, List<string[]> devicelist_SA30, List<string[]> grouplist_SA30, List<string[]> grouplist_SA31,
            List<string[]> acutlist_SA30, List<string[]> acutlist_SA31, List<string[]> maplist_SA30, List<string[]> maplist_SA31, List<string[]> devicestatelist_SA30, List<string[]> wollist_SA30)
        {
            try
            {
                conn.Open();
                foreach (var u in devicelist_SA30)
                {
                    // {0} to {26} are the 27 new column names and {27} to {53} the matching
                    // values. did is left out, so the database assigns it.
                    string str = "insert into device ({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12},{13},{14},{15},{16},{17},{18},{19},{20},{21},{22},{23},{24},{25},{26}) values({27},{28},{29},{30},{31},{32},{33},{34},{35},{36},{37},{38},{39},{40},{41},{42},{43},{44},{45},{46},{47},{48},{49},{50},{51},{52},{53})";
                    // Building this array has side effects: getMappingStateIP and getMappingWolIP
                    // insert their rows while it is evaluated, so each device gets new state and
                    // wol rows even if its own insert then fails. LOCK is lowercased to name the
                    // lock column and address is not copied. autoreport and handlerlist get empty
                    // strings and report_interval gets 60.
                    object[] args = 
                    {
                        device.device_enum_SA31.agent_id.ToString(),
                        device.device_enum_SA31.group_id.ToString(),
                        device.device_enum_SA31.account_id.ToString(),
                        device.device_enum_SA31.map_id.ToString(),
                        device.device_enum_SA31.state_id.ToString(),
                        device.device_enum_SA31.wol_id.ToString(),
                        device.device_enum_SA31.name.ToString(),
                        device.device_enum_SA31.connected.ToString(),
                        device.device_enum_SA31.localip.ToString(),
                        device.device_enum_SA31.globalip.ToString(),
                        device.device_enum_SA31.islocal.ToString(),
                        device.device_enum_SA31.serial.ToString(),
                        device.device_enum_SA31.description.ToString(),
                        device.device_enum_SA31.lal.ToString(),
                        device.device_enum_SA31.model.ToString(),
                        device.device_enum_SA31.platformname.ToString(),
                        device.device_enum_SA31.cpuname.ToString(),
                        device.device_enum_SA31.memsize.ToString(),
                        device.device_enum_SA31.os_version.ToString(),
                        device.device_enum_SA31.bios_version.ToString(),
                        device.device_enum_SA31.agent_version.ToString(),
                        device.device_enum_SA31.icon.ToString(),
                        device.device_enum_SA31.LOCK.ToString().ToLower(),
                        device.device_enum_SA31.autoreport.ToString(),
                        device.device_enum_SA31.report_interval.ToString(),
                        device.device_enum_SA31.handlerlist.ToString(),
                        device.device_enum_SA31.ts.ToString(),
                        u[(int)device.device_enum_SA30.agent_id], getMappingId_group(u[(int)device.device_enum_SA30.group_id],grouplist_SA30,grouplist_SA31,acutlist_SA30,acutlist_SA31),
                        getMappingId_acut(u[(int)device.device_enum_SA30.account_id],acutlist_SA30,acutlist_SA31),
                        getMappingId_map(u[(int)device.device_enum_SA30.map_id],maplist_SA30,maplist_SA31),
                        getMappingStateIP(conn,u[(int)device.device_enum_SA30.state_id],devicestatelist_SA30),
                        getMappingWolIP(conn,u[(int)device.device_enum_SA30.wol_id],wollist_SA30),
                        u[(int)device.device_enum_SA30.name],getMappingConnectedStatus(u[(int)device.device_enum_SA30.status]),
                        u[(int)device.device_enum_SA30.localip], u[(int)device.device_enum_SA30.globalip],
                        u[(int)device.device_enum_SA30.islocal], u[(int)device.device_enum_SA30.serial],
                        u[(int)device.device_enum_SA30.description], u[(int)device.device_enum_SA30.lal],
                        u[(int)device.device_enum_SA30.model], u[(int)device.device_enum_SA30.platformname],
                        u[(int)device.device_enum_SA30.cpuname], u[(int)device.device_enum_SA30.memsize],
                        u[(int)device.device_enum_SA30.os_version], u[(int)device.device_enum_SA30.bios_version],
                        u[(int)device.device_enum_SA30.agent_version], u[(int)device.device_enum_SA30.icon],
                        u[(int)device.device_enum_SA30.LOCK],"","60","",
                        u[(int)device.device_enum_SA30.ts]
                    };
                    // Only values from index 27 on are quoted, including the translated ids, so a
                    // returned "12" becomes E'12'.
                    for (int j = 27; j < args.Length; j++)
                    {
                        args[j] = sqlLiteral(args[j]);
                    }
                    string query = string.Format(str, args);
                    NpgsqlCommand cmd = new NpgsqlCommand(query, conn);
                    cmd.ExecuteNonQuery();
                }
                conn.Close();
            }
            catch (Exception) { conn.Close(); throw; }


        }
        /// <summary>
        /// Reads all old device rows ordered by did as 26-slot string arrays, or returns null on
        /// any error, including a table wider than the enum.
        /// </summary>
        public List<string[]> getDevicelist_SA30(NpgsqlConnection conn)
        {
            List<string[]> list = new List<string[]>();
            try
            {
                conn.Open();
                string select = "select * from device order by did";
                NpgsqlCommand cmd = new NpgsqlCommand(select, conn);
                NpgsqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    string[] data = new string[(int)device_enum_SA30.count];
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        data[i] = reader[i].ToString();
                    }
                    list.Add(data);
                }
                conn.Close();
            }
            catch (Exception) { conn.Close(); list = null; }
            return list;
        }

        /// <summary>
        /// Same for the new table, sized for its 28 columns.
        /// </summary>
        public List<string[]> getDevicelist_SA31(NpgsqlConnection conn)
        {
            List<string[]> list = new List<string[]>();
            try
            {
                conn.Open();
                string select = "select * from device order by did";
                NpgsqlCommand cmd = new NpgsqlCommand(select, conn);
                NpgsqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    string[] data = new string[(int)device_enum_SA31.count];
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        data[i] = reader[i].ToString();
                    }
                    list.Add(data);
                }
                conn.Close();
            }
            catch (Exception) { conn.Close(); list = null; }
            return list;
        }
    }
}
