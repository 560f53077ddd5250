/*
 * Copies recovery rows from the old layout into the new one, which adds a capability column before
 * ts. getRecoverylist_SA30 reads old rows into string arrays indexed by the SA30 enum.
 * syncRecoveryTable_SA31 inserts each row with its device id remapped by MAC string and capability
 * set to an empty string. It also passes latestbackup through getLatestbackupTime, so times that
 * do not parse become SQL NULL. The connection must be closed when either public method is called,
 * since each opens and closes it. After closing it on an error, the getter returns null and the
 * sync passes the error on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Npgsql;

namespace CustomAction
{
    class recovery
    {
        /// <summary>
        /// Ordinals index the select * result, so this order must follow the old table's columns.
        /// </summary>
        public enum recovery_enum_SA30
        {
            rid,
            device_id,
            installed,
            expired,
            activated,
            asz,
            newversion,
            latestbackup,
            warningmsg,
            actionmsg,
            version,
            ts,
            count
        }

        public enum recovery_enum_SA31
        {
            rid,
            device_id,
            installed,
            expired,
            activated,
            asz,
            newversion,
            latestbackup,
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
        /// Returns SQL text, not a value: the unquoted word null when the input does not parse as a
        /// DateTime under the current culture, otherwise the input wrapped in single quotes. An old
        /// NULL column arrives as null, so it yields null.
        /// </summary>
        private string getLatestbackupTime (string latesttime)
        {
            string result = "null";
            DateTime time;
            if (DateTime.TryParse(latesttime, out time))
            {
                result = string.Format("'{0}'", latesttime);
            }
            return result;
        }

        /// <summary>
        /// Maps an old device id to a new one by matching MAC strings exactly, returning -1 if the
        /// old id or its MAC is not found.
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

        public void syncRecoveryTable_SA31 (NpgsqlConnection conn, List<string[]> recoverylist_SA30, List<string[]> devlist_SA30, List<string[]> devlist_SA31)        //convert previous recovery table and insert into the new table
        {
            try
            {
                conn.Open();
                foreach (string[] item in recoverylist_SA30)
                {
                    // Placeholder {22}, the empty capability, alone is quoted, because escapeValue
                    // and getLatestbackupTime already supply either null or a quoted literal;
                    // quoting again would turn null into the text 'null'.
                    string cmdstr = "insert into recovery ({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11}) values({12},{13},{14}," +
                        "{15},{16},{17},{18},{19},{20},{21},'{22}',{23})";
                    // Twelve columns receive the mapped device id, eight copied old fields, the
                    // backup time, an empty capability and the old ts; rid is not written.
                    cmdstr = string.Format(cmdstr, recovery_enum_SA31.device_id, recovery_enum_SA31.installed,
                        recovery_enum_SA31.expired, recovery_enum_SA31.activated, recovery_enum_SA31.asz, recovery_enum_SA31.newversion, recovery_enum_SA31.latestbackup,
                        recovery_enum_SA31.warningmsg, recovery_enum_SA31.actionmsg, recovery_enum_SA31.version, recovery_enum_SA31.capability, recovery_enum_SA31.ts,
                        escapeValue(getMappingId(item[(int)recovery_enum_SA30.device_id], devlist_SA30, devlist_SA31)), escapeValue(item[(int)recovery_enum_SA30.installed]), escapeValue(item[(int)recovery_enum_SA30.expired]), escapeValue(item[(int)recovery_enum_SA30.activated]),
                        escapeValue(item[(int)recovery_enum_SA30.asz]), escapeValue(item[(int)recovery_enum_SA30.newversion]), getLatestbackupTime(item[(int)recovery_enum_SA30.latestbackup]), escapeValue(item[(int)recovery_enum_SA30.warningmsg]),
                        escapeValue(item[(int)recovery_enum_SA30.actionmsg]), escapeValue(item[(int)recovery_enum_SA30.version]), "", escapeValue(item[(int)recovery_enum_SA30.ts]));
                    NpgsqlCommand cmd2 = new NpgsqlCommand(cmdstr, conn);
                    cmd2.ExecuteNonQuery();
                }
                conn.Close();
            }
            catch (Exception)
            {
                // A failing insert halts the loop; earlier rows remain, and the error goes on.
                conn.Close();
                throw;
            }
        }

        public List<string[]> getRecoverylist_SA30 (NpgsqlConnection conn)        //for upgrading, retrieve data from old recovery table
        {
            List<string[]> recoverylist = new List<string[]>();
            try
            {
                conn.Open();
                NpgsqlCommand cmd = new NpgsqlCommand("select * from recovery order by rid", conn);
                NpgsqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // Sized to the 12 old columns; more columns throw and the method returns null,
                    // while NULL columns stay null.
                    string[] recovery = new string[(int)recovery_enum_SA30.count];                    
                    for (int i = 0; i < reader.FieldCount; i+=1)
                    {
                        recovery[i] = reader.IsDBNull(i) ? null : reader[i].ToString();
                    }
                    recoverylist.Add(recovery);
                }
                conn.Close();
            }
            catch (Exception)
            {
                conn.Close();
                recoverylist = null;
            }
            return recoverylist;
        }
    }
}
