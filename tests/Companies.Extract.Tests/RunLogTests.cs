/*
 * Covers how the extract aborts and what it prints and logs, with a new run for each case. A bad
 * query resource and an unreachable server each lead to an abort. A third theory checks that the
 * connection test finds the server wherever the Server part sits in the connection string, with or
 * without a timeout.
 */
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Companies.Extract.Tests
{
    public class RunLogTests
    {
        [Fact]
        public void AbortsAndNamesAMissingQueryFileOnTheConsoleAndInTheLog()
        {
            // Port 1 and a one-second timeout would fail, but the abort on the deleted resource
            // comes before any connection attempt.
            ExtractRun run = new ExtractRun("Server=127.0.0.1,1;Connection Timeout=1", missingResource: "queryACE.txt");

            // The same messages must reach both the console and the log file.
            foreach (string text in new[] { run.Output, run.Read("Logs/Companies Extract Log.txt") })
            {
                Assert.Contains("Started Companies Extract", text);
                Assert.Contains("Companies Extract Aborted!", text);
                Assert.Contains("File 'queryACE.txt' does not exist in the Resources folder", text);
                Assert.DoesNotContain("Testing Database Connection", text);
            }
        }

        [Fact]
        public void AbortsAfterTestingTheConnectionWhenNothingListens()
        {
            // Port 0 lets the system pick a free port; stopping the listener leaves nothing
            // listening on it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            ExtractRun run = new ExtractRun("Server=127.0.0.1," + port + ";Database=ecdbqual;UID=migration;PWD=migration;Connection Timeout=30");

            // The abort text follows the probe text directly, on the same line.
            Assert.Contains("Testing Database Connection...Companies Extract Aborted!", run.Output);
            Assert.Contains("SqlException", run.Output);
            Assert.DoesNotContain("Successfull", run.Output);
        }

        [Theory]
        [InlineData("Connection Timeout=30;{0};Database=ecdbqual")]
        [InlineData("Initial Catalog=ecdbqual; {0}; Connection Timeout=30; User ID=migration")]
        [InlineData("{0};Database=ecdbqual")]
        public void TestsTheConnectionWhereverTheTimeoutStandsOrWithoutOne(string connectionString)
        {
            using (SqlServerStandIn server = new SqlServerStandIn())
            {
                ExtractRun run = new ExtractRun(string.Format(connectionString, server.ConnectionString.Split(';')[0]));

                Assert.Contains("Testing Database Connection... - Successfull", run.Output);
                Assert.Contains("(4 Companies Extracted)", run.Output);
            }
        }
    }
}
