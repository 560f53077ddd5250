/*
 * Reads the SA30 event table for migration. getEventlistNum returns the row count and
 * getEventlist_SA30 returns one page ordered by eid, each row as strings indexed by event_30_enum.
 * Each method opens and closes the passed connection itself, so it must be closed when either is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Builders;
using Npgsql;

namespace CustomAction
{
    class eventTable
    {
        /// <summary>
        /// Column positions of select * on the event table. They also serve as MongoDB field names
        /// through ToString, and count equals the number of columns, 12.
        /// </summary>
        public enum event_30_enum
        {
            eid = 0,
            type,
            subtype,
            severity,
            message,
            device_id,
            device_name,
            account_id,
            account_name,
            report,
            sessionid,
            ts,
            count
        }

        /// <summary>
        /// Returns 0 if the query throws.
        /// </summary>
        public int getEventlistNum(NpgsqlConnection conn) {
            int eventcount = 0;
            try
            {
                conn.Open();
                NpgsqlCommand cmd = new NpgsqlCommand("select count(*) from event", conn);
                NpgsqlDataReader data = cmd.ExecuteReader();
                while(data.Read()){
                    eventcount = int.Parse(data[0].ToString());
                }

                conn.Close();
            }
            catch (Exception)
            {
                conn.Close();
            }
            return eventcount;
        }

        public List<string[]> getEventlist_SA30(NpgsqlConnection conn, int offset ,int limit)
        {
            List<string[]> eventlist = new List<string[]>();
            try
            {
                conn.Open();
                // Ordering by eid keeps the limit/offset pages consistent between calls.
                NpgsqlCommand cmd = new NpgsqlCommand(string.Format( "select * from event order by eid limit {0} offset {1}" , limit , offset ), conn);
                NpgsqlDataReader data = cmd.ExecuteReader();
                while (data.Read())
                {
                    // Returns null instead of a list if anything throws.
                    string[] dt = new string[(int)event_30_enum.count];
                    for (int i = 0; i < data.FieldCount; i++)
                    {
                        dt[i] = data[i].ToString();
                    }
                    eventlist.Add(dt);
                }

                conn.Close();
            }
            catch (Exception)
            {
                conn.Close();
                eventlist = null;
            }
            return eventlist;
        }
    }
}
