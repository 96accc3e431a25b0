/*
 * Starts the SqlServer program built under stubs and passes it four arguments: port 0, a database
 * file in a new temporary folder, the schema script and the data script. It then reads the first
 * line the program prints and takes the text after the first colon as the port. Dispose kills the
 * process and leaves the database file.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Companies.Extract.Tests
{
    // Starts the SQL Server stand-in (stubs/SqlServer) on a free loopback port with the legacy tables
    // and the tests' data, on a new database file.
    public class SqlServerStandIn : IDisposable
    {
        private readonly Process server;

        public string ConnectionString { get; }

        public SqlServerStandIn()
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(ExtractRun.BuiltFolder(Path.Combine("stubs", "SqlServer")), "SqlServer.dll"));
            start.ArgumentList.Add("0");
            start.ArgumentList.Add(Path.Combine(Directory.CreateTempSubdirectory("ecdbqual-").FullName, "ecdbqual.db"));
            start.ArgumentList.Add(Path.Combine(ExtractRun.RepositoryRoot, "stubs", "SqlServer", "ecdbqual.sql"));
            start.ArgumentList.Add(Path.Combine(ExtractRun.RepositoryRoot, "tests", "Companies.Extract.Tests", "data.sql"));
            server = Process.Start(start);
            string port = server.StandardOutput.ReadLine().Split(':')[1];
            ConnectionString = "Server=127.0.0.1," + port + ";Database=ecdbqual;UID=migration;PWD=migration;Connection Timeout=30";
        }

        public void Dispose()
        {
            server.Kill();
        }
    }
}
