// SQL Server stand-in: `mono SqlServer.exe [port] [database file]` serves SQLite on 127.0.0.1 through TDS (see TdsServer.cs).
using System;
using System.Threading;

namespace SqlServerStandIn {
    public static class Program {
        public static void Main(string[] args) {
            int port = args.Length > 0 ? int.Parse(args[0]) : 14330;
            string database = args.Length > 1 ? args[1] : ":memory:";
            using (var server = new TdsServer(port, database)) {
                Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + server.Port + ", database " + database + " (Ctrl-C stops it)");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
