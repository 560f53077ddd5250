/*
 * Rebuilds the language table of the local SA31 PostgreSQL database from the copy in SA31_org. It
 * reads every row from SA31_org ordered by lid and, only when that read succeeds, drops the table,
 * creates it empty, then inserts each row into SA31. Each step opens and closes its own connection.
 * The drop and the create swallow any exception, so a failed step reports nothing and later steps
 * still run; a failed insert goes on to the caller. dropLangTable_SA31 performs only the drop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Npgsql;

namespace CustomAction
{
    class DBControlFromSA31
    {
        public DBControlFromSA31() { }
        public void dropLangTable_SA31(String postgresqlPwd)
        {
            NpgsqlConnection pgConn_SA31 = new NpgsqlConnection(string.Format("Server=127.0.0.1;User Id=postgres;Password={0};Database=SA31", postgresqlPwd));
            drop_language(pgConn_SA31);
        }
        public void syncLanguagefromSA31orgToSA31(String postgresqlPwd)
        {
            NpgsqlConnection pgConn_SA31 = new NpgsqlConnection(string.Format("Server=127.0.0.1;User Id=postgres;Password={0};Database=SA31", postgresqlPwd));
            NpgsqlConnection pgConn_SA31_org = new NpgsqlConnection(string.Format("Server=127.0.0.1;User Id=postgres;Password={0};Database=SA31_org", postgresqlPwd));

            language mylanguage = new language();
            List<String[]> languagelist = mylanguage.getLanguagelist(pgConn_SA31_org);
            if (languagelist == null) return;
            drop_language(pgConn_SA31);
            create_language(pgConn_SA31);

            mylanguage.syncLanguageTable_SA31(pgConn_SA31, languagelist);
        }
        private class language
        {
            /// <summary>
            /// Column order of the table and slot order of each row array; count is the array
            /// length.
            /// </summary>
            public enum language_enum
            {
                lid = 0,
                tag,
                en_us,
                zh_tw,
                zh_cn,
                ja_jp,
                count
            };
            /// <summary>
            /// Copies each row into a string array by column position, so the select * column order
            /// must match language_enum. Returns null, not an empty list, if opening or reading
            /// fails.
            /// </summary>
            public List<String[]> getLanguagelist(NpgsqlConnection conn)
            {
                List<String[]> languagelist = new List<String[]>();
                try
                {
                    conn.Open();
                    var selectDatabase = new NpgsqlCommand("select * from language order by lid", conn);
                    NpgsqlDataReader dr = selectDatabase.ExecuteReader();
                    while (dr.Read())
                    {

                        string[] languageRow = new string[(int)language_enum.count];
                        for (int i = 0; i < dr.FieldCount; i++)
                        {
                            languageRow[i] = dr[i].ToString();
                        }
                        languagelist.Add(languageRow);
                    }
                    conn.Close();
                }
                catch (Exception)
                {
                    conn.Close();
                    languagelist = null;
                }
                return languagelist;
            }
            /// <summary>
            /// Inserts rows one by one with the explicit lid from the source, outside any
            /// transaction. A failing row, such as one with a duplicate tag, stops the loop, leaves
            /// the rows already inserted and goes on to the caller.
            /// </summary>
            public void syncLanguageTable_SA31(NpgsqlConnection conn, List<String[]> languagelist_org)
            {
                try
                {
                    conn.Open();
                    foreach (String[] languageRow in languagelist_org)
                    {
                        var insertCommand = String.Format("insert into language ({0}, {1}, {2}, {3}, {4}, {5}) values(@lid, @tag, @en_us, @zh_tw, @zh_cn, @ja_jp)", language_enum.lid, language_enum.tag, language_enum.en_us, language_enum.zh_tw, language_enum.zh_cn, language_enum.ja_jp);
                        var insertLanguage = new NpgsqlCommand(insertCommand, conn);
                        // lid is parsed back to a long for the bigint column; a non-numeric value
                        // throws and ends the loop.
                        insertLanguage.Parameters.AddWithValue("@lid", long.Parse(languageRow[(int)language_enum.lid]));
                        insertLanguage.Parameters.AddWithValue("@tag", languageRow[(int)language_enum.tag]);
                        insertLanguage.Parameters.AddWithValue("@en_us", languageRow[(int)language_enum.en_us]);
                        insertLanguage.Parameters.AddWithValue("@zh_tw", languageRow[(int)language_enum.zh_tw]);
                        insertLanguage.Parameters.AddWithValue("@zh_cn", languageRow[(int)language_enum.zh_cn]);
                        insertLanguage.Parameters.AddWithValue("@ja_jp", languageRow[(int)language_enum.ja_jp]);
                        insertLanguage.ExecuteNonQuery();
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
        /// <summary>
        /// Fails quietly, closing the connection, if the table does not exist.
        /// </summary>
        private void drop_language(NpgsqlConnection conn)
        {
            try
            {
                conn.Open();
                var dropCommand = @"drop table language";
                var dropLanguage = new NpgsqlCommand(dropCommand, conn);
                dropLanguage.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception)
            {
                conn.Close();
            }
        }
        /// <summary>
        /// Creates the six columns named in language_enum. tag is unique, so source rows sharing a
        /// tag cannot all be inserted.
        /// </summary>
        private void create_language(NpgsqlConnection conn)
        {
            try
            {
                conn.Open();
                var createCommand = @"create table language(lid bigserial constraint PK_LANGUAGE_LID primary key not null, tag character varying(256) constraint UNI_LANGUAGE_TAG unique not null, en_us character varying(256) not null, zh_tw character varying(256) not null,zh_cn character varying(256) not null,ja_jp character varying(256) not null)";
                var createLanguage = new NpgsqlCommand(createCommand, conn);
                createLanguage.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception)
            {
                conn.Close();
            }
        }
    }
}
