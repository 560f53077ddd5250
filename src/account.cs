/*
 * Copies account rows from the old database into the new one. The two list readers load each
 * account table into string arrays indexed by that version's column enum. syncAccountTable_SA31
 * takes the old account list plus the old and new role lists. It first overwrites new rows that
 * share an old aid, then inserts the remaining old accounts with their role id translated by role
 * name. Column names come from enum member names and every value passes through sqlLiteral.
 * Readers return null on any error, and the sync stops at a failing statement, leaving statements
 * already run in place, and passes the error on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Npgsql;

namespace CustomAction
{
    class account
    {
        /// <summary>
        /// Column positions of an old account row as returned by select *. count (17) sizes the
        /// array each row is copied into, so this order must match the old table's column order.
        /// </summary>
        public enum account_30_enum
        {
           aid = 0,                   //0
            name, password, rid, description, email, email2, phone, active, recvmail, recvsms, lasteventid, unassigngroupdevs, unassigngrouperrdevs, rootmapdevs, rootmaperrdevs, ts,
         count                       //17
        }
        /// <summary>
        /// Column positions in the new account table. The four columns from unassigngroupdevs
        /// through rootmaperrdevs are gone and enable and theme are added, so count is 15.
        /// </summary>
        public enum account_31_enum
        {
            aid = 0,                   //0
            name, password, rid, description, email, email2, phone, active, recvmail, recvsms, lasteventid,enable,theme, ts,
            count                      //15
        }
        /// <summary>
        /// Translates an old role id by name. It finds the old row whose column 0 equals oldId,
        /// takes its column 1 name, then returns column 0 of the first new row with that name. Old
        /// rid "4" named Operator, with Operator at id "7" in the new list, gives "7". If either
        /// lookup fails the result is "-1".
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
        /// Builds a PostgreSQL escape-string literal: backslashes and single quotes are doubled so
        /// the text cannot close the literal early, and null becomes E''. For example it's\x
        /// becomes E'it''s\\x'.
        /// </summary>
        private static string sqlLiteral(object value)
        {
            string text = value == null ? "" : value.ToString();
            return "E'" + text.Replace("\\", "\\\\").Replace("'", "''") + "'";
        }
        /// <summary>
        /// Expects a closed connection to the new database, since it opens and closes it itself.
        /// Each row is its own statement with no transaction, so a failure part way keeps the
        /// earlier rows, skips the rest and goes on to the caller.
        /// </summary>
        public void syncAccountTable_SA31(NpgsqlConnection conn, List<string[]> accountlist_SA30, List<string[]> rolelist_SA30, List<string[]> rolelist_SA31)
        {
            try
            {
                conn.Open();
                for (int i = 0; i < accountlist_SA30.Count; i++)
                {
                        // Placeholders follow the args order below, not the column order: name is
                        // {11}, enable {10} and the where key {12}. rid is mapped by role name, as
                        // in the insert below. An old aid with no matching new row updates nothing.
                        string str = "update account set name={11}, password={0}, rid={1}, description={2},email={3},email2={4},phone={5},active={6},recvmail={7},recvsms={8}, lasteventid={9},enable={10} where aid={12}";
                        object[] args = 
                    {
                        accountlist_SA30[i][(int)account_30_enum.password],  getMappingId(accountlist_SA30[i][(int)account_30_enum.rid],rolelist_SA30,rolelist_SA31),
                        accountlist_SA30[i][(int)account_30_enum.description], accountlist_SA30[i][(int)account_30_enum.email],accountlist_SA30[i][(int)account_30_enum.email2],
                        accountlist_SA30[i][(int)account_30_enum.phone], accountlist_SA30[i][(int)account_30_enum.active], accountlist_SA30[i][(int)account_30_enum.recvmail], 
                        accountlist_SA30[i][(int)account_30_enum.recvsms], accountlist_SA30[i][(int)account_30_enum.lasteventid], "True", accountlist_SA30[i][(int)account_30_enum.name], accountlist_SA30[i][(int)account_30_enum.aid]
                    };
                        // Every argument here is a value, so all are quoted, including the aid in
                        // the where clause.
                        for (int j = 0; j < args.Length; j++)
                        {
                            args[j] = sqlLiteral(args[j]);
                        }
                        string query = string.Format(str, args);
                        NpgsqlCommand cmd = new NpgsqlCommand(query, conn);
                        cmd.ExecuteNonQuery();
                }
                
                foreach (var u in accountlist_SA30)
                {
                    // Accounts with aid 1 and 2 are carried over only by the update loop. Every
                    // other old account also becomes a new row whose aid the insert leaves to the
                    // database.
                    if (!u[(int)account_30_enum.aid].Equals("1") && !u[(int)account_30_enum.aid].Equals("2"))
                    {
                    // {0} to {13} are column names and {14} to {27} their values, in the same
                    // order.
                    string str = "insert into account ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12}, {13} ) values({14}, {15}, {16}, {17}, {18}, {19}, {20}, {21}, {22}, {23}, {24}, {25}, {26}, {27})";
                    // Each copied account gets enable True and theme 0, and ts is taken from the
                    // old row.
                    object[] args = 
                    {
                        account_31_enum.name.ToString(), account_31_enum.password.ToString(), account_31_enum.rid.ToString(),
                        account_31_enum.description.ToString(), account_31_enum.email.ToString(), account_31_enum.email2.ToString(), account_31_enum.phone.ToString(),
                        account_31_enum.active.ToString(), account_31_enum.recvmail.ToString(), account_31_enum.recvsms.ToString(), account_31_enum.lasteventid.ToString(),
                        account_31_enum.enable.ToString(), account_31_enum.theme.ToString(), account_31_enum.ts.ToString(),
                        u[(int)account_30_enum.name], u[(int)account_30_enum.password], getMappingId(u[(int)account_30_enum.rid],rolelist_SA30,rolelist_SA31),
                        u[(int)account_30_enum.description], u[(int)account_30_enum.email], u[(int)account_30_enum.email2], u[(int)account_30_enum.phone], 
                        u[(int)account_30_enum.active], u[(int)account_30_enum.recvmail], u[(int)account_30_enum.recvsms], u[(int)account_30_enum.lasteventid], 
                        "True", "0", u[(int)account_30_enum.ts]
                    };
                    // Starts at 14 so the column names at 0 to 13 stay bare identifiers; quoted,
                    // they would become string literals inside the column list.
                    for (int j = 14; j < args.Length; j++)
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
        /// Loads every old account row ordered by aid, each as a 17-slot string array, with SQL
        /// nulls read as empty strings. Any error returns null rather than a partial list,
        /// including a table with more columns than the enum, so callers must check for null.
        /// </summary>
        public List<string[]> getAccountlist_SA30(NpgsqlConnection conn)
        {
            List<string[]> list = new List<string[]>();
            try
            {
                conn.Open();
                string select = "select * from account order by aid";
                NpgsqlCommand cmd = new NpgsqlCommand(select, conn);
                NpgsqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    string[] data = new string[(int)account_30_enum.count];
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
        /// Same as getAccountlist_SA30 but sized by account_31_enum.count (15) for the new table.
        /// </summary>
        public List<string[]> getAccountlist_SA31(NpgsqlConnection conn)
        {
            List<string[]> list = new List<string[]>();
            try
            {
                conn.Open();
                string select = "select * from account order by aid";
                NpgsqlCommand cmd = new NpgsqlCommand(select, conn);
                NpgsqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    string[] data = new string[(int)account_31_enum.count];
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
