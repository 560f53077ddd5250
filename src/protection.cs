/*
 * Copies protection rows from the old layout into the new one, which adds a capability column
 * before ts. getProtectionlist_SA30 reads old rows into string arrays indexed by the SA30 enum.
 * syncProtectionTable_SA31 inserts each one with its device id remapped by MAC string through
 * getMappingId and capability set to an empty string. Both public methods open and close the
 * connection themselves, so it must be closed on entry. After closing it on an error, the getter
 * returns null and the sync passes the error on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Npgsql;

namespace CustomAction
{
    class protection
    {
        /// <summary>
        /// Member order must match the old table's column order, because these ordinals index the
        /// select * result.
        /// </summary>
        public enum protection_enum_SA30
        {
            pid,
            device_id,
            installed,
            expired,
            activated,
            newversion,
            enable,
            warningmsg,
            actionmsg,
            version,
            ts,
            count
        }

        /// <summary>
        /// Names are written as column names in the insert; pid and count are not among the
        /// inserted columns.
        /// </summary>
        public enum protection_enum_SA31
        {
            pid,
            device_id,
            installed,
            expired,
            activated,
            newversion,
            enable,
            warningmsg,
            actionmsg,
            version,
            capability,
            ts,
            count
        }

        private static string escapeValue(string value)
        {
            return value == null ? "null" : "'" + value.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Returns the id of the first new device whose MAC string equals that of the old device
        /// with id oldId, or -1 when either lookup fails; with duplicate MAC strings the first
        /// match wins.
        /// </summary>
        private string getMappingId(string oldId, List<string[]> oldDevlist, List<string[]> newDevlist)
        {
            string result = "-1";
            string baseMacs = null;
            foreach (string[] device in oldDevlist)
            {
                if (device[0].Equals(oldId))
                {
                    baseMacs = device[1];
                    break;
                }
            }
            if (baseMacs != null)
            {
                foreach (string[] device in newDevlist)
                {
                    if (baseMacs.Equals(device[1]))
                    {
                        result = device[0];
                        break;
                    }
                }
            }
            return result;
        }

        public void syncProtectionTable_SA31 (NpgsqlConnection conn, List<string[]> protectionlist_SA30, List<string[]> devlist_SA30, List<string[]> devlist_SA31)        //convert previous protection table and insert into the new table
        {
            try
            {
                conn.Open();
                foreach (string[] item in protectionlist_SA30)
                {
                    string cmdstr = "insert into protection ({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10}) values({11},{12},{13}," +
                        "{14},{15},{16},{17},{18},{19},'{20}',{21})";
                    // Eleven columns take eleven quoted values, or null for an old NULL.
                    // capability gets the empty literal '' because old rows carry no such field,
                    // and the enum names fill in the column list.
                    cmdstr = string.Format(cmdstr, protection_enum_SA31.device_id, protection_enum_SA31.installed,
                        protection_enum_SA31.expired, protection_enum_SA31.activated, protection_enum_SA31.newversion, protection_enum_SA31.enable, protection_enum_SA31.warningmsg,
                        protection_enum_SA31.actionmsg, protection_enum_SA31.version, protection_enum_SA31.capability, protection_enum_SA31.ts, escapeValue(getMappingId(item[(int)protection_enum_SA30.device_id], devlist_SA30, devlist_SA31)), escapeValue(item[(int)protection_enum_SA30.installed]),
                        escapeValue(item[(int)protection_enum_SA30.expired]), escapeValue(item[(int)protection_enum_SA30.activated]), escapeValue(item[(int)protection_enum_SA30.newversion]), escapeValue(item[(int)protection_enum_SA30.enable]),
                        escapeValue(item[(int)protection_enum_SA30.warningmsg]), escapeValue(item[(int)protection_enum_SA30.actionmsg]), escapeValue(item[(int)protection_enum_SA30.version]), "", escapeValue(item[(int)protection_enum_SA30.ts]));
                    NpgsqlCommand cmd2 = new NpgsqlCommand(cmdstr, conn);
                    cmd2.ExecuteNonQuery();
                }
                conn.Close();
            }
            catch (Exception)
            {
                // Any failure stops the copy part way; rows inserted before it remain.
                conn.Close();
                throw;
            }
        }

        public List<string[]> getProtectionlist_SA30 (NpgsqlConnection conn)        //for upgrading, retrieve data from old protection table
        {
            List<string[]> protectionlist = new List<string[]>();
            try
            {
                conn.Open();
                NpgsqlCommand cmd = new NpgsqlCommand("select * from protection order by pid", conn);
                NpgsqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // Holds 11 fields; extra table columns throw, which turns into a null result,
                    // and NULL columns read as null.
                    string[] protection = new string[(int)protection_enum_SA30.count];                    
                    for (int i = 0; i < reader.FieldCount; i+=1)
                    {
                        protection[i] = reader.IsDBNull(i) ? null : reader[i].ToString();
                    }
                    protectionlist.Add(protection);
                }
                conn.Close();
            }
            catch (Exception)
            {
                conn.Close();
                // A null result marks a failed read, distinct from the empty list of an empty
                // table.
                protectionlist = null;
            }
            return protectionlist;
        }
    }

}
