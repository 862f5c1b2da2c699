// Stand-in for Microsoft SQL Server, which cannot be had on these machines: a console program that
// serves the TDS 7.4 protocol on 127.0.0.1 and keeps one SQLite database with SQL Server's
// catalog built from it. Usage: SqlServer.exe [--port N] [script.sql ...]
using System;
using System.IO;
using System.Threading;

namespace SqlServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int port = 1433;
            Database database = new Database();

            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length)
                {
                    port = int.Parse(args[++i]);
                }
                else
                {
                    database.RunScript(File.ReadAllText(args[i]));
                }
            }

            TdsServer server = new TdsServer(database, port);
            server.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
