/*
 * Gives the device state row layouts for both schema versions and reads the old devicestate table.
 * The new layout adds hddstate and netstate. Its member names also name the columns when state
 * rows are created for copied devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Npgsql;

namespace CustomAction
{
    class devicestate
    {
         public enum devicestate_enum_SA30
        {
            sid = 0,           //0
           maintaintime, maintainstate, responsetime, hwstate,
           swstate, upgrade_flag, upgrade_status,
            ts,
            count              //9
        }
        public enum devicestate_enum_SA31
        {
            sid = 0,           //0
           maintaintime, maintainstate, responsetime, hwstate,
           hddstate, netstate, swstate, upgrade_flag, upgrade_status,
            ts,
            count              //11
        }
        /// <summary>
        /// Loads all old state rows ordered by sid as 9-slot string arrays, or returns null on any
        /// error.
        /// </summary>
        public List<string[]> getDevicestatelist_SA30(NpgsqlConnection conn)
        {
            List<string[]> list = new List<string[]>();
            try
            {
                conn.Open();
                string select = "select * from devicestate order by sid";
                NpgsqlCommand cmd = new NpgsqlCommand(select, conn);
                NpgsqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    string[] data = new string[(int)devicestate_enum_SA30.count];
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
