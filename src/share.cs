/*
 * Copies account-to-account share links into the new database. syncShareTable_SA31 inserts every
 * old share row and translates both the source and destination account ids by account name through
 * the old and new account lists. ts is copied and sid is left for the database to assign. An error
 * closes the connection, skips the remaining rows and goes on to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Npgsql;

namespace CustomAction
{
    class share
    {
        /// <summary>
        /// Column positions of a share row; count (4) sizes each array read.
        /// </summary>
        enum share_enum
        {
            sid = 0,           //0
            srcaccount, destaccount, ts,
            count              //4
        }
        /// <summary>
        /// Maps an old account id to the new one by name, where column 0 of an account row is the
        /// id and column 1 the name. The result is "-1" when the old id or its name has no match.
        /// Such a share is still inserted, pointing at '-1'.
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
        /// <summary>
        /// Quotes a value as an escape-string literal, doubling backslashes and single quotes; null
        /// becomes E''.
        /// </summary>
        private static string sqlLiteral(object value)
        {
            string text = value == null ? "" : value.ToString();
            return "E'" + text.Replace("\\", "\\\\").Replace("'", "''") + "'";
        }
        public void syncShareTable_SA31(NpgsqlConnection conn, List<string[]> sharelist_SA30, List<string[]> acutlist_SA30, List<string[]> acutlist_SA31)
        {
            try
            {
                conn.Open();
                foreach (var u in sharelist_SA30)
                {
                    // {0} to {2} take column names and {3} to {5} the values. This is why the
                    // quoting loop below starts at 3.
                    string str = "insert into share ({0}, {1}, {2}) values({3}, {4}, {5})";
                    object[] args = 
                    {
                        share_enum.srcaccount.ToString(), share_enum.destaccount.ToString(),share_enum.ts.ToString(),
                        getMappingId(u[(int)share_enum.srcaccount],acutlist_SA30,acutlist_SA31),
                        getMappingId(u[(int)share_enum.destaccount],acutlist_SA30,acutlist_SA31),u[(int)share_enum.ts]
                    };
                    for (int j = 3; j < args.Length; j++)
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
        /// Reads all old share rows ordered by sid as 4-slot string arrays, or returns null on any
        /// error.
        /// </summary>
        public List<string[]> getSharelist_SA30(NpgsqlConnection conn)
        {
            List<string[]> list = new List<string[]>();
            try
            {
                conn.Open();
                string select = "select * from share order by sid";
                NpgsqlCommand cmd = new NpgsqlCommand(select, conn);
                NpgsqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    string[] data = new string[(int)share_enum.count];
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
