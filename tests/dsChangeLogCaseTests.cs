/*
 * Starts the SQL Server stub under mono on port 14330, using a fresh database file built from the
 * shipped schema. The tests check that dsChangeLogCase writes one ChangeLog row for each Cases
 * column that changed. Both test methods share one fixture and one database, so each one uses its
 * own CaseID.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// The SQL Server stand-in, started on loopback with the shipped schema on a new database file.
public class SqlServerStandIn : IDisposable
{
    public const string ConnectionString = "Data Source=127.0.0.1,14330;User ID=sa;Password=duostation";
    private readonly Process process;

    public SqlServerStandIn()
    {
        // A new file name on each run makes the stub create the tables from the schema, since it
        // does so only for a file that does not exist yet.
        string database = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        this.process = Site.Start("mono", string.Join(" ", Path.Combine(Site.Top, "stubs/SqlServer/bin/Debug/net48/SqlServer.exe"),
            "14330", database, Path.Combine(Site.Root, "App_Data/DuoSTATION.sql")));
        // Waits for the port to accept a connection, trying up to 100 times at 100 ms apart (about
        // ten seconds).
        for (int i = 0; i < 100; i++)
        {
            try
            {
                new TcpClient("127.0.0.1", 14330).Close();
                break;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
        Execute("INSERT INTO Users (UserID, UserLoginName, UserCustomerID) VALUES (1, 'jdoe', 42)");
    }

    public void Dispose()
    {
        this.process.Kill();
    }

    public static void Execute(string sql)
    {
        using (SqlConnection connection = new SqlConnection(ConnectionString))
        {
            connection.Open();
            new SqlCommand(sql, connection).ExecuteNonQuery();
        }
    }

    // "property old new action" of each ChangeLog row of the Cases row with that unique id
    public static List<string> ChangeLog(Guid caseUniqueID)
    {
        List<string> rows = new List<string>();
        using (SqlConnection connection = new SqlConnection(ConnectionString))
        {
            connection.Open();
            SqlCommand command = new SqlCommand("SELECT ChangeLogObjectProperty, ChangeLogObjectOldValue, ChangeLogObjectNewValue, " +
                "ChangeLogAction FROM ChangeLog WHERE ChangeLogObjectName = 'Cases' AND ChangeLogObjectID = @ID", connection);
            command.Parameters.AddWithValue("@ID", caseUniqueID);
            using (SqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // A NULL old value is written as the word NULL, so the rows of a new case can
                    // be compared as plain text.
                    rows.Add(string.Join(" ", reader[0], reader.IsDBNull(1) ? "NULL" : reader[1], reader[2], reader[3]));
                }
            }
        }
        return rows;
    }
}

public class dsChangeLogCaseTests : IClassFixture<SqlServerStandIn>
{
    private static Guid AddCase(int caseID, string values)
    {
        Guid caseUniqueID = Guid.NewGuid();
        // The values go straight into the statement in the table's column order, with the unique
        // id last.
        SqlServerStandIn.Execute("INSERT INTO Cases VALUES (" + caseID + ", " + values + ", '" + caseUniqueID + "')");
        return caseUniqueID;
    }

    [Fact]
    public void LogsTheColumnsThatAnEditChanged()
    {
        Guid caseUniqueID = AddCase(1, "0, 1, 42, 'jdoe', 1, 3, 1, 2, 'helpdesk'");
        dsChangeLogCase log = new dsChangeLogCase(1);
        log.ConnectionString = SqlServerStandIn.ConnectionString;
        string query = log.Table.QueryString;
        // The first Init runs against a missing table, which comes back as a SQL error; the test
        // carries on, so Init must not throw, and the restored query must then load the case
        // normally.
        log.Table.QueryString = query.Replace("FROM Cases", "FROM Missing");
        log.Init();
        log.Table.QueryString = query;
        log.Init();
        SqlServerStandIn.Execute("UPDATE Cases SET CaseStatus = 2, CaseAssignedTo = 'mary' WHERE CaseID = 1");
        log.Log();
        int change = (int)ChangeLogAction.DS_LOG_CHANGE;
        // Only the two columns the update changed are logged, in this order, each with its old and
        // new value.
        Assert.Equal(new[] { "CaseStatus 0 2 " + change, "CaseAssignedTo helpdesk mary " + change }, SqlServerStandIn.ChangeLog(caseUniqueID));

        // A fresh snapshot taken right after logging sees no further edit, so logging again adds
        // no rows.
        log.Init();
        log.Log();
        Assert.Equal(2, SqlServerStandIn.ChangeLog(caseUniqueID).Count);
    }

    [Fact]
    public void LogsANewCaseAgainstItsDefaults()
    {
        Guid caseUniqueID = AddCase(2, "1, 0, 42, 'jdoe', 0, 3, NULL, 2, 'helpdesk'");
        dsChangeLogCase log = new dsChangeLogCase();
        log.ConnectionString = SqlServerStandIn.ConnectionString;
        // There is no Init here, so no earlier snapshot exists; the expected rows log four columns
        // of the new case against a NULL old value.
        log.CaseID = 2;
        log.UserName = "jdoe";
        log.Log();
        int change = (int)ChangeLogAction.DS_LOG_CHANGE;
        Assert.Equal(new[] { "CaseStatus NULL 1 " + change, "CaseServiceID NULL 3 " + change, "CaseGroupID NULL 2 " + change,
            "CaseAssignedTo NULL helpdesk " + change }, SqlServerStandIn.ChangeLog(caseUniqueID));
    }
}
