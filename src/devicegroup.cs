/*
 * Carries device groups from the old database into the new one in two passes over the old group
 * list. The first pass overwrites the new group with the same gid using the old name, account,
 * description and ts. The second pass inserts every old group except gid 1 as a new row. Both
 * passes translate account ids by account name. The two old device counters are read but not
 * copied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Npgsql;

namespace CustomAction
{
    class devicegroup
    {
        /// <summary>
        /// Old group row layout; totaldevs and errordevs exist only here, and count (7) sizes each
        /// array.
        /// </summary>
        public enum devicegroup_enum_SA30
        { 
           gid = 0,           //0
            name, account_id, description, totaldevs, errordevs, ts,
            count              //7
        }
        /// <summary>
        /// New group row layout, count 5; its member names supply the column names of the insert.
        /// </summary>
        public enum devicegroup_enum_SA31
        {
            gid = 0,           //0
            name, account_id, description, ts,
            count              //5
        }
        /// <summary>
        /// Translates an old account id to the new one through the account name in column 1, or
        /// returns "-1" when no match is found.
        /// </summary>
        private string getMappingId(string oldId, List<string[]> oldAcutlist, List<string[]> newAcutlist)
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
        private static string sqlLiteral(object value)
        {
            string text = value == null ? "" : value.ToString();
            return "E'" + text.Replace("\\", "\\\\").Replace("'", "''") + "'";
        }
        public void syncDevicegroupTable_SA31(NpgsqlConnection conn, List<string[]> devicegrouplist_SA30, List<string[]> acutlist_SA30, List<string[]> acutlist_SA31)
        {
            try
            {
                conn.Open();
                foreach (var u in devicegrouplist_SA30)
                {
                    // Updates by the old gid, so it only touches a new group that already has that
                    // id. gid is quoted like the other values, which is why the loop starts at 0.
                    string str = "update devicegroup set name={0}, account_id={1}, description={2}, ts={3} where gid={4}";
                    object[] args = 
                    {
                        u[(int)devicegroup_enum_SA30.name], getMappingId(u[(int)devicegroup_enum_SA30.account_id],acutlist_SA30,acutlist_SA31),
                        u[(int)devicegroup_enum_SA30.description],u[(int)devicegroup_enum_SA30.ts], u[(int)devicegroup_enum_SA30.gid]
                    };
                    for (int j = 0; j < args.Length; j++)
                    {
                        args[j] = sqlLiteral(args[j]);
                    }
                    string query = string.Format(str, args);
                    NpgsqlCommand cmd = new NpgsqlCommand(query, conn);
                    cmd.ExecuteNonQuery();
                }


                foreach (var u in devicegrouplist_SA30)
                {
                    // Group 1 is carried over only by the update pass. Every other old group is
                    // applied to its matching gid by that pass and is also inserted here as a new
                    // row.
                    if (!u[(int)devicegroup_enum_SA30.gid].Equals("1"))
                    {
                        string str2 = "insert into devicegroup ({0}, {1}, {2},{3}) values({4},{5},{6}, {7})";
                        object[] args2 = 
                        {
                            devicegroup_enum_SA31.name.ToString(),  devicegroup_enum_SA31.account_id.ToString(),      devicegroup_enum_SA31.description.ToString(), devicegroup_enum_SA31.ts.ToString(),
                            u[(int)devicegroup_enum_SA30.name], getMappingId(u[(int)devicegroup_enum_SA30.account_id],acutlist_SA30,acutlist_SA31),u[(int)devicegroup_enum_SA30.description], u[(int)devicegroup_enum_SA30.ts]
                        };
                        // Values start at index 4; indexes 0 to 3 are column names and stay
                        // unquoted.
                        for (int j = 4; j < args2.Length; j++)
                        {
                            args2[j] = sqlLiteral(args2[j]);
                        }
                        string query2 = string.Format(str2, args2);
                        NpgsqlCommand cmd2 = new NpgsqlCommand(query2, conn);
                        cmd2.ExecuteNonQuery();
                    }
                }
                conn.Close();
            }
            catch (Exception) { conn.Close(); throw; }
        }
        /// <summary>
        /// Reads all old groups ordered by gid as 7-slot string arrays, or returns null on any
        /// error, including a table wider than the enum.
        /// </summary>
        public List<string[]> getDevicegrouplist_SA30(NpgsqlConnection conn)
        {
            List<string[]> list = new List<string[]>();
            try
            {
                conn.Open();
                string select = "select * from devicegroup order by gid";
                NpgsqlCommand cmd = new NpgsqlCommand(select, conn);
                NpgsqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    string[] data = new string[(int)devicegroup_enum_SA30.count];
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
        /// Same for the new table, sized for its 5 columns.
        /// </summary>
        public List<string[]> getDevicegrouplist_SA31(NpgsqlConnection conn)
        {
            List<string[]> list = new List<string[]>();
            try
            {
                conn.Open();
                string select = "select * from devicegroup order by gid";
                NpgsqlCommand cmd = new NpgsqlCommand(select, conn);
                NpgsqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    string[] data = new string[(int)devicegroup_enum_SA31.count];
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
