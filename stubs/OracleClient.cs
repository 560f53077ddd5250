/*
 * Stand-in for System.Data.OracleClient: no Oracle client or server can be had here. Open makes a
 * TCP connection to the HOST and PORT of the connection string. When nothing answers it raises
 * ORA-12541 (TNS:no listener). A listener that answers with a line "ORA-nnnnn" right away stands
 * for a server refusing the login, and that code is raised; silence means the login was taken.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace System.Data.OracleClient
{
    public sealed class OracleConnection : IDisposable
    {
        private TcpClient client;

        public string ConnectionString { get; set; }

        public void Open()
        {
            string host = Regex.Match(ConnectionString, @"\(HOST=([^)]+)\)").Groups[1].Value;
            int port = int.Parse(Regex.Match(ConnectionString, @"\(PORT=(\d+)\)").Groups[1].Value);
            try
            {
                client = new TcpClient(host, port);
            }
            catch (SocketException)
            {
                throw new OracleException(12541, "ORA-12541: TNS:no listener");
            }
            client.ReceiveTimeout = 500;
            string answer = null;
            try
            {
                answer = new StreamReader(client.GetStream()).ReadLine();
            }
            catch (IOException)
            {
            }
            Match error = Regex.Match(answer ?? "", @"^ORA-(\d+)");
            if (error.Success)
            {
                Close();
                throw new OracleException(int.Parse(error.Groups[1].Value), answer);
            }
        }

        public void Close()
        {
            if (client != null)
            {
                client.Close();
                client = null;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }

    public sealed class OracleException : Exception
    {
        internal OracleException(int code, string message) : base(message)
        {
            Code = code;
        }

        public int Code { get; }
    }
}
