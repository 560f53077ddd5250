/*
 * Copies role-to-privilege links from the old permission table into the new one.
 * getPermissionlist_SA30 loads the old rows. syncPermissionTable_SA31 inserts each link whose role
 * id is not 1, 2 or 3, translating the role id by role name and swapping privilege ids 8 and 9.
 * Statements are built as text with quoted values and run without a transaction. An error closes
 * the connection, drops the remaining rows and goes on to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Npgsql;

namespace CustomAction
{
    class permission
    {
        /// <summary>
        /// Column positions of a permission row; count (3) sizes each array read.
        /// </summary>
        enum permission_enum
        {
            pid = 0,           //0
            role_id, privilege_id,
            count              //3
        }
        /// <summary>
        /// Translates an old role id to a new one through the role name in column 1, the same way
        /// as the account copy. The result is "-1" when either lookup finds nothing.
        /// </summary>
        private string getMappingId(string oldId, List<string[]> oldRolelist, List<string[]> newRolelist)
        {
            string newId = "-1";
            string mappingRoleName = null;
            foreach (string[] role in oldRolelist)
            {
                if (oldId.Equals(role[0]))
                {
                    mappingRoleName = role[1];
                    break;
                }
            }
            if (mappingRoleName != null)
            {
                foreach (string[] role in newRolelist)
                {
                    if (mappingRoleName.Equals(role[1]))
                    {
                        newId = role[0];
                        break;
                    }
                }
            }
            return newId;
        }
        /// <summary>
        /// Swaps privilege ids 8 and 9 and leaves every other id unchanged: "8" gives "9", "9"
        /// gives "8", and "5" stays "5".
        /// </summary>
        private string getMappingPermissionId(string oldId)
        {
            string newId = oldId;
            if (newId.Equals("8"))
            {
                newId = "9";
            }
            else if (newId.Equals("9"))
            {
                newId = "8";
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
        public void syncPermissionTable_SA31(NpgsqlConnection conn, List<string[]> permissionlist_SA30, List<string[]> rolelist_SA30, List<string[]> rolelist_SA31)
        {
            try
            {
                conn.Open();
                foreach (var u in permissionlist_SA30)
                {
                    // Links for role ids 1, 2 and 3 are not copied. A role id with no name match
                    // still produces a row, with role_id '-1'.
                    if (!u[(int)permission_enum.role_id].Equals("1") && !u[(int)permission_enum.role_id].Equals("2") && !u[(int)permission_enum.role_id].Equals("3"))
                    {
                        string str = "insert into permission ({0}, {1}) values({2}, {3})";
                        object[] args = 
                    {
                        permission_enum.role_id.ToString(), permission_enum.privilege_id.ToString(),
                        getMappingId(u[(int)permission_enum.role_id],rolelist_SA30,rolelist_SA31), getMappingPermissionId(u[(int)permission_enum.privilege_id])
                    };
                        // Indexes 0 and 1 are column names and stay bare; only the two values are
                        // quoted.
                        for (int j = 2; j < args.Length; j++)
                        {
                            args[j] = sqlLiteral(args[j]);
                        }
                        string query = string.Format(str, args);
                        NpgsqlCommand cmd = new NpgsqlCommand(query, conn);
                        cmd.ExecuteNonQuery();
                    }
                }

                conn.Close();
            }
            catch (Exception) { conn.Close(); throw; }
        }
        /// <summary>
        /// Reads all old permission rows ordered by pid as 3-slot string arrays, or returns null on
        /// any error.
        /// </summary>
        public List<string[]> getPermissionlist_SA30(NpgsqlConnection conn)
        {
            List<string[]> list = new List<string[]>();
            try
            {
                conn.Open();
                string select = "select * from permission order by pid";
                NpgsqlCommand cmd = new NpgsqlCommand(select, conn);
                NpgsqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    string[] data = new string[(int)permission_enum.count];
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
