namespace CustomAction
{
    class InitialPostgresSA30
    {
        public void CreateSA30DB(string postgresDir, string postgresLoginPassword)
        {
            // The caller passes POSTGRESQL_DIR without the version folder.
            new NewDBCMD().NewDB(postgresDir + "9.2", postgresLoginPassword);
        }
    }
}
