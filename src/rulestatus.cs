/*
 * Seeds one rulestatus row for each did read from the device table, with its four rule flags set
 * to the text FALSE. The method opens and closes the connection itself, so the caller must pass it
 * closed. Any error closes the connection and goes on to the caller, and rows already inserted
 * stay in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Npgsql;

namespace CustomAction
{
    class rulestatus
    {
        /// <summary>
        /// Member names double as column names, because string.Format writes an enum value as its
        /// name; rid and count are never written.
        /// </summary>
        public enum rulestatus_enum_SA31
        {
            rid,
            device_id,
            m_prcrule,
            m_hwrule,
            m_networkrule,
            m_hddrule,
            count
        }

        /// <summary>
        /// Doubling single quotes lets a value sit inside a quoted SQL literal; null passes
        /// through, and string.Format renders it as empty text.
        /// </summary>
        private static string escapeValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public void syncRulestatusTable_SA31 (NpgsqlConnection conn)
        {
            try
            {
                conn.Open();
                NpgsqlCommand cmd = new NpgsqlCommand("select did from device", conn);
                NpgsqlDataReader reader = cmd.ExecuteReader();
                List<string> did_list = new List<string>();
                while (reader.Read())
                {
                    string did = reader[0].ToString();
                    did_list.Add(did);
                }
                reader.Close();
                foreach (string did in did_list)
                {
                    string cmdstr = "insert into rulestatus ({0}, {1},{2}, {3},{4}) values('{5}','{6}','{7}','{8}','{9}')";
                    // For did 7 this yields insert into rulestatus (device_id, m_prcrule,m_hwrule,
                    // m_networkrule,m_hddrule) values('7','FALSE','FALSE','FALSE','FALSE').
                    cmdstr = string.Format(cmdstr, rulestatus_enum_SA31.device_id, rulestatus_enum_SA31.m_prcrule, rulestatus_enum_SA31.m_hwrule, rulestatus_enum_SA31.m_networkrule, rulestatus_enum_SA31.m_hddrule, escapeValue(did), "FALSE", "FALSE", "FALSE", "FALSE");
                    NpgsqlCommand cmd2 = new NpgsqlCommand(cmdstr, conn);
                    cmd2.ExecuteNonQuery();                 //insert data
                }
                conn.Close();
            }
            catch (Exception)
            {
                conn.Close();
                throw;
            }
        }
    }
}
