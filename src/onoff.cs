/*
 * Copies power-status rows from the old onoff layout into the new one. getOnofflist_SA30 reads
 * each old row into a string array indexed by the SA30 enum. syncOnoffTable_SA31 then inserts each
 * array as a new row, remapping its device id through getMappingId and writing the old agentmsg
 * value into the new capability column. The caller supplies both device lists, each entry holding
 * an id at index 0 and a MAC string at index 1. Both public methods open and close the connection
 * themselves, so it must be closed on entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Npgsql;

namespace CustomAction
{
    class onoff
    {
        /// <summary>
        /// Ordinals are column positions in the select * result, so member order must match the old
        /// table's column order; count sizes each row array.
        /// </summary>
        public enum onoff_enum_SA30
        {
            oid,
            device_id,
            maclist,
            lastbootuptime,
            powertime,
            amtaccount,
            amtpasswd,
            agentmsg,
            ts,
            count
        }

        public enum onoff_enum_SA31
        {
            oid,
            device_id,
            maclist,
            lastbootuptime,
            powertime,
            amtaccount,
            amtpasswd,
            capability,
            ts,
            count
        }

        private static string escapeValue(string value)
        {
            return value == null ? "null" : "'" + value.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Finds the old device with this id, takes its MAC string, and returns the id of the first
        /// new device whose MAC string is exactly equal, otherwise -1. Example: old [3, AA-01] and
        /// new [9, AA-01] map 3 to 9, while an id missing from the old list or a MAC missing from
        /// the new one gives -1.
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
        public void syncOnoffTable_SA31 (NpgsqlConnection conn, List<string[]> onofflist_SA30, List<string[]> devlist_SA30, List<string[]> devlist_SA31)        //convert previous onoff table and insert into the new table
        {
            try
            {
                conn.Open();
                foreach (string[] item in onofflist_SA30)
                {
                    string cmdstr = "insert into onoff ({0}, {1}, {2},{3},{4}, {5}, {6},{7}) values({8},{9},{10}," +
                        " {11},{12},{13},{14}, {15})";
                    // The oid column is left out of the insert, and every value, the mapped id
                    // included, goes in as a quoted string literal, or as null for an old NULL.
                    cmdstr = string.Format(cmdstr, onoff_enum_SA31.device_id, onoff_enum_SA31.maclist,
                        onoff_enum_SA31.lastbootuptime, onoff_enum_SA31.powertime, onoff_enum_SA31.amtaccount, onoff_enum_SA31.amtpasswd,
                        onoff_enum_SA31.capability, onoff_enum_SA31.ts, escapeValue(getMappingId(item[(int)onoff_enum_SA30.device_id], devlist_SA30, devlist_SA31)), escapeValue(item[(int)onoff_enum_SA30.maclist]),
                        escapeValue(item[(int)onoff_enum_SA30.lastbootuptime]), escapeValue(item[(int)onoff_enum_SA30.powertime]), escapeValue(item[(int)onoff_enum_SA30.amtaccount]), escapeValue(item[(int)onoff_enum_SA30.amtpasswd]),
                        escapeValue(item[(int)onoff_enum_SA30.agentmsg]), escapeValue(item[(int)onoff_enum_SA30.ts]));
                    NpgsqlCommand cmd2 = new NpgsqlCommand(cmdstr, conn);
                    cmd2.ExecuteNonQuery();
                }
                conn.Close();
            }
            catch (Exception)
            {
                // A failing insert ends the loop; rows already inserted stay, and the error goes on
                // to the caller.
                conn.Close();
                throw;
            }
        }

        public List<string[]> getOnofflist_SA30 (NpgsqlConnection conn)        //for upgrading, retrieve data from old onoff table
        {
            List<string[]> onofflist = new List<string[]>();
            try
            {
                conn.Open();
                NpgsqlCommand cmd = new NpgsqlCommand("select * from onoff order by oid", conn);
                NpgsqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // Sized to the 9 old columns: a NULL column stays null, and a table with more
                    // than 9 columns throws, which makes the method return null.
                    string[] onoff = new string[(int)onoff_enum_SA30.count];                    
                    for (int i = 0; i < reader.FieldCount; i+=1)
                    {
                        onoff[i] = reader.IsDBNull(i) ? null : reader[i].ToString();
                    }
                    onofflist.Add(onoff);
                }
                conn.Close();
            }
            catch (Exception)
            {
                conn.Close();
                // Null, not a partial list, marks a failed read, distinct from the empty list of
                // an empty table.
                onofflist = null;
            }
            return onofflist;
        }
    }

}
