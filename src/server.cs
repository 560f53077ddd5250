/*
 * Copies server records from the old kvm table into the new server table. getServerlist_SA30 reads
 * kvm rows ordered by kid into arrays indexed by the SA30 enum. syncServerTable_SA31 inserts the
 * name, url, account and ts of each, leaving sid out. Both methods open and close the connection
 * themselves and close it on an error; then the getter returns null and the sync passes the
 * error on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Npgsql;

namespace CustomAction
{
    class server
    {
        /// <summary>
        /// These ordinals index the kvm select * result, so the kvm columns must come in this
        /// order.
        /// </summary>
        public enum server_enum_SA30
        {
            sid,
            name,
            url,
            account,
            ts,
            count
        }

        public enum server_enum_SA31
        {
            sid,
            name,
            url,
            account,
            ts,
            count
        }

        private static string escapeValue(string value)
        {
            return value == null ? "null" : "'" + value.Replace("'", "''") + "'";
        }

        public void syncServerTable_SA31 (NpgsqlConnection conn, List<string[]> serverlist_SA30)        //convert previous server table and insert into the new table
        {
            try
            {
                conn.Open();
                foreach (string[] server in serverlist_SA30)
                {
                    // Four quoted values go in, each escaped, so quotes inside a name or url
                    // survive as literal characters; an old NULL goes in as null.
                    string cmdstr = "insert into server ({0},{1},{2},{3}) values({4},{5},{6},{7})";
                    cmdstr = string.Format(cmdstr, server_enum_SA31.name, server_enum_SA31.url, server_enum_SA31.account,
                        server_enum_SA31.ts, escapeValue(server[(int)server_enum_SA30.name]), escapeValue(server[(int)server_enum_SA30.url]),
                        escapeValue(server[(int)server_enum_SA30.account]), escapeValue(server[(int)server_enum_SA30.ts]));
                    NpgsqlCommand cmd2 = new NpgsqlCommand(cmdstr, conn);
                    cmd2.ExecuteNonQuery();
                }
                conn.Close();
            }
            catch (Exception)
            {
                conn.Close();
                throw;
            }
        }

        public List<string[]> getServerlist_SA30 (NpgsqlConnection conn)        //for upgrading, retrieve data from old server table
        {
            List<string[]> serverlist = new List<string[]>();
            try
            {
                conn.Open();
                // Rows come from the kvm table ordered by kid; a row with more than 5 columns
                // throws and makes the method return null.
                NpgsqlCommand cmd = new NpgsqlCommand("select * from kvm order by kid", conn);
                NpgsqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    string[] server = new string[(int)server_enum_SA30.count];                    
                    for (int i = 0; i < reader.FieldCount; i+=1)
                    {
                        server[i] = reader.IsDBNull(i) ? null : reader[i].ToString();
                    }
                    serverlist.Add(server);
                }
                conn.Close();
            }
            catch (Exception)
            {
                conn.Close();
                serverlist = null;
            }
            return serverlist;
        }
    }
}
