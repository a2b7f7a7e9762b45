/*
 * Tests MailProcess's queue operations on tblMail against a local SQL Server process started once
 * for the whole test class. SqlServerStandIn launches that server on port 1433 with a new data
 * folder, polls until the port accepts connections, and kills the process on disposal. Every test
 * gets a new MailQueueTests whose constructor opens the ALPHA connection, ensures the table exists
 * and deletes all rows, so each test starts with an empty queue. The helpers insert rows with raw
 * SQL and read ids and rows back through MailProcess's own query methods.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Mailservice.Tests
{
    // Starts the SQL Server stand-in that the shipped Mailsetup.xml points at, on a fresh data folder.
    public sealed class SqlServerStandIn : IDisposable
    {
        /// <summary>
        /// Kept so Dispose can end the server process once the last test of the class is done.
        /// </summary>
        private readonly Process m_Process;

        public SqlServerStandIn()
        {
            DirectoryInfo output = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); // tests/bin/<configuration>/net48
            // Four Parent steps climb from net48 through the configuration folder, bin and tests
            // to the folder holding stubs. output.Parent.Name reuses the test build's
            // configuration name, so a Debug test run loads the Debug server build.
            string dll = Path.Combine(output.Parent.Parent.Parent.Parent.FullName, "stubs", "SqlServer", "bin", output.Parent.Name, "net10.0", "SqlServer.dll");
            // A new folder per run means the server never starts with rows from an earlier run;
            // format "N" gives 32 hex digits without hyphens.
            string data = Path.Combine(Path.GetTempPath(), "mailservice-tests-" + Guid.NewGuid().ToString("N"));
            // Both paths are quoted because the temp folder may contain spaces; the server takes
            // the port first and the data folder second.
            m_Process = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" 1433 \"" + data + "\"") { UseShellExecute = false });
            // Up to 300 tries 100 ms apart give the server about 30 seconds, and the loop stops
            // early if the process has already exited.
            for (int i = 0; i < 300 && !m_Process.HasExited; i++)
            {
                try
                {
                    // A completed TCP connect shows the server is listening; the client is closed
                    // at once and the constructor returns.
                    using (new TcpClient("127.0.0.1", 1433))
                        return;
                }
                catch (SocketException)
                {
                    // A refused connection raises SocketException, so the loop waits and tries
                    // again.
                    Thread.Sleep(100);
                }
            }
            // Throwing here makes xUnit fail every test in the class instead of running them
            // without a server.
            throw new InvalidOperationException("The SQL Server stand-in did not start on 127.0.0.1:1433");
        }

        public void Dispose()
        {
            m_Process.Kill();
        }
    }

    /// <summary>
    /// xUnit creates one SqlServerStandIn before the first test in this class and disposes it after
    /// the last.
    /// </summary>
    public class MailQueueTests : IClassFixture<SqlServerStandIn>
    {
        private readonly MailProcess m_Mail = new MailProcess();

        /// <summary>
        /// The order matters: the connection must be open before CreateMailTable and the DELETE,
        /// and the DELETE removes rows left by earlier tests on the same server.
        /// </summary>
        public MailQueueTests()
        {
            m_Mail.OpenConnection("ALPHA");
            m_Mail.CreateMailTable();
            m_Mail.CommandText = "DELETE FROM tblMail";
            m_Mail.ExecuteNonQuery();
        }

        /// <summary>
        /// columns and values are pasted into the SQL text, so string values carry their own
        /// quotes, as in "'a.pdf'". MAX(MAIL_ID) is the new row only because tests run one at a
        /// time; the cast requires MAIL_ID to come back as a 64-bit integer.
        /// </summary>
        private long Queue(string columns, string values)
        {
            m_Mail.CommandText = "INSERT INTO tblMail (" + columns + ") VALUES (" + values + ")";
            m_Mail.ExecuteNonQuery();
            return (long)m_Mail.ExecuteQuery("SELECT MAX(MAIL_ID) FROM tblMail").Rows[0][0];
        }

        /// <summary>
        /// Keeps the rows' order, so assertions on the result check the order as well as the ids.
        /// </summary>
        private static long[] Ids(DataTable mails)
        {
            return mails.Rows.Cast<DataRow>().Select(r => (long)r["MAIL_ID"]).ToArray();
        }

        private DataRow Mail(long id)
        {
            // Rows[0] throws if no mail has this id.
            return m_Mail.FilterMaildetails("WHERE MAIL_ID=" + id).Rows[0];
        }

        [Fact]
        public void OpenConnectionOpensOnlyAConfiguredInstance()
        {
            Assert.Equal(ConnectionState.Open, m_Mail.m_dbConnection.State);
            Assert.Equal("AlphaMail", m_Mail.m_dbConnection.Database);

            // GAMMA is not configured, so the login fails; getting text back from ErrorLog.Of
            // shows that OpenConnection logs the failure instead of throwing.
            BaseData unknown = new BaseData { AppSettings = new AppSettings() };
            Assert.Contains("Login failed", ErrorLog.Of(() => unknown.OpenConnection("GAMMA")));
            Assert.NotEqual(ConnectionState.Open, unknown.m_dbConnection.State);
        }

        [Fact]
        public void CreateMailTableTwiceKeepsTheMailsWithTheirDefaults()
        {
            // Only AttachmentFiles is given, so every other column takes its table default.
            long id = Queue("AttachmentFiles", "'a.pdf'");
            // An empty string means the second CreateMailTable added nothing to the error log.
            Assert.Equal("", ErrorLog.Of(() => m_Mail.CreateMailTable()));
            DataRow mail = Mail(id);
            Assert.Equal((short)0, mail["MAIL_STATUS"]);
            Assert.Equal(false, mail["MAIL_TEMP_PROCESS"]);
            Assert.Equal(0, mail["MAIL_NO_OF_RETRY"]);
            Assert.InRange((DateTime)mail["MAIL_CREATED_DATE"], DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            Assert.Equal(DBNull.Value, mail["LastProcessedDate"]);
        }

        [Fact]
        public void ActiveMailsAreTheUnsentDueOnesOldestFirst()
        {
            long fresh = Queue("MAIL_STATUS", "0");
            long retriedJustNow = Queue("MAIL_NO_OF_RETRY, LastProcessedDate", "1, getdate()");
            long retriedLongAgo = Queue("MAIL_NO_OF_RETRY, LastProcessedDate", "1, DATEADD(ss,-600,getdate())");
            Queue("MAIL_NO_OF_RETRY", "3");
            Queue("MAIL_STATUS", "1");
            long older = Queue("MAIL_CREATED_DATE", "DATEADD(ss,-60,getdate())");

            // Expected: older (created 60 s ago) first, then fresh, then retriedLongAgo by
            // creation time; the mail retried just now is still waiting, the one at 3 retries and
            // the sent one are left out.
            long[] due = Ids(m_Mail.GetAllActiveMails());
            Assert.Equal(new[] { older, fresh, retriedLongAgo }, due);
            Assert.DoesNotContain(retriedJustNow, due);
        }

        [Fact]
        public void AClaimedMailIsCompletedOrFailed()
        {
            long sent = Queue("MAIL_STATUS", "0");
            long failed = Queue("MAIL_NO_OF_RETRY", "NULL");
            m_Mail.SetTempProcess(sent);
            // Only a mail marked by SetTempProcess counts as the current active mail; failed was
            // not marked.
            Assert.Equal(1, m_Mail.GetCurrentActiveMailId(sent).Rows.Count);
            Assert.Equal(0, m_Mail.GetCurrentActiveMailId(failed).Rows.Count);

            m_Mail.UpdateCompleteFlag(sent);
            DataRow mail = Mail(sent);
            // Completion gives status 1, clears the temp flag, raises retries from 0 to 1 and
            // stamps LastProcessedDate.
            Assert.Equal(new object[] { (short)1, false, 1 }, new[] { mail["MAIL_STATUS"], mail["MAIL_TEMP_PROCESS"], mail["MAIL_NO_OF_RETRY"] });
            Assert.IsType<DateTime>(mail["LastProcessedDate"]);
            m_Mail.SetTempProcess(sent);
            // Marking a sent mail again does not make it current.
            Assert.Equal(0, m_Mail.GetCurrentActiveMailId(sent).Rows.Count);

            m_Mail.SetTempProcess(failed);
            m_Mail.UpdateFailureFlag(failed);
            mail = Mail(failed);
            // A failure keeps status 0 and clears the flag; a NULL retry count becomes 1, so NULL
            // is counted as 0.
            Assert.Equal(new object[] { (short)0, false, 1 }, new[] { mail["MAIL_STATUS"], mail["MAIL_TEMP_PROCESS"], mail["MAIL_NO_OF_RETRY"] });
            // sent has status 1, and failed was processed a moment ago, so neither is due.
            Assert.Equal(0, m_Mail.GetAllActiveMails().Rows.Count);
        }

        [Fact]
        public void MailStatusIsSetAgainOrAbandonedByRetries()
        {
            long held = Queue("MAIL_STATUS", "0");
            long tried = Queue("MAIL_STATUS, MAIL_NO_OF_RETRY", "1, 3");
            long triedOften = Queue("MAIL_STATUS, MAIL_NO_OF_RETRY", "1, 5");
            long kept = Queue("MAIL_STATUS, MAIL_NO_OF_RETRY", "3, 5");

            m_Mail.UpdateMailContents(held, 3);
            Assert.Equal((short)3, Mail(held)["MAIL_STATUS"]);
            m_Mail.SetMailSatusToBeSend(held);
            // held goes from 3 back to 0, while triedOften, at status 1 with 5 retries, stays at
            // 1.
            m_Mail.SetMailSatusToBeSend(triedOften);
            Assert.Equal((short)0, Mail(held)["MAIL_STATUS"]);
            Assert.Equal((short)1, Mail(triedOften)["MAIL_STATUS"]);

            m_Mail.SetMailSatusAbandoned();
            // Abandoning turns status 1 with 3 or 5 retries into 2, and leaves held (status 0) and
            // kept (status 3) as they were.
            Assert.Equal(new object[] { (short)0, (short)2, (short)2, (short)3 }, new[] { held, tried, triedOften, kept }.Select(id => Mail(id)["MAIL_STATUS"]).ToArray());
        }

        [Fact]
        public void MailsAreFilteredAndDeleted()
        {
            long first = Queue("MAIL_NO_OF_RETRY", "2");
            long sent = Queue("MAIL_NO_OF_RETRY, MAIL_STATUS", "2, 1");
            long last = Queue("MAIL_NO_OF_RETRY", "2");
            long other = Queue("MAIL_NO_OF_RETRY", "0");

            // The filter text is appended to the query, and rows come back newest id first.
            Assert.Equal(new[] { last, sent, first }, Ids(m_Mail.FilterMaildetails("WHERE MAIL_NO_OF_RETRY=2")));
            m_Mail.DeleteFilteredRecord("WHERE MAIL_NO_OF_RETRY=2");
            // An empty filter returns every remaining mail, still newest first.
            Assert.Equal(new[] { other, sent }, Ids(m_Mail.FilterMaildetails("")));
            m_Mail.DeleteSingleMailRecord(other);
            Assert.Equal(new[] { sent }, Ids(m_Mail.FilterMaildetails("")));
        }

        [Fact]
        public void AttachmentPathIsStoredWithItsQuote()
        {
            long id = Queue("MAIL_STATUS", "0");
            m_Mail.UpdateMailAttachmentFilePath(id, "archive/O'Hara.pdf");
            // The reader is disposed before any later command runs on the same connection.
            using (SqlDataReader reader = m_Mail.ExecuteReader("SELECT AttachmentFiles FROM tblMail WHERE MAIL_ID=" + id))
            {
                Assert.True(reader.Read());
                Assert.Equal("archive/O'Hara.pdf", reader.GetString(0));
            }
        }

        [Fact]
        public void ACommandOrQueryOnAMissingTableRaisesSqlException()
        {
            m_Mail.CommandText = "UPDATE tblMissing SET MAIL_STATUS=1";
            // Unlike a failed login, a failing command propagates as SqlException rather than
            // being swallowed.
            Assert.Throws<SqlException>(() => m_Mail.ExecuteNonQuery());
            Assert.Throws<SqlException>(() => m_Mail.ExecuteQuery("SELECT * FROM tblMissing"));
        }
    }
}
