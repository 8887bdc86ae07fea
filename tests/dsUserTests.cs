/*
 * Builds an in-memory Users table with one full row and one mostly null row, then checks how
 * dsUser.Parse maps each column.
 */
using System;
using System.Data;
using Xunit;

public class dsUserTests
{
    [Fact]
    public void ParseReadsARowOfTheUsersTable()
    {
        DataTable users = new DataTable("Users");
        users.Columns.Add("UserID", typeof(int));
        users.Columns.Add("UserLoginName");
        users.Columns.Add("UserFullName");
        users.Columns.Add("UserGroupName");
        users.Columns.Add("UserHandler", typeof(bool));
        users.Columns.Add("UserDecisionmaker", typeof(bool));
        users.Columns.Add("UserAdministrator", typeof(bool));
        users.Columns.Add("UserAuthType");
        users.Columns.Add("UserCustomerID", typeof(int));
        users.Rows.Add(7, "jdoe", "John Doe", "Support", true, true, true, "Forms", 42);
        // This row leaves the three flags and the customer id null.
        users.Rows.Add(8, "guest", "Guest", "Customers", DBNull.Value, DBNull.Value, DBNull.Value, "Windows", DBNull.Value);

        dsUser user = dsUser.Parse(users.Rows[0]);
        // Numeric ids come back as strings.
        Assert.Equal("7", user.UserID);
        Assert.Equal("jdoe", user.UserLoginName);
        Assert.Equal("John Doe", user.UserFullName);
        Assert.Equal("Support", user.UserGroupName);
        Assert.True(user.UserHandler && user.UserDecisionMaker && user.UserAdministrator);
        Assert.Equal("Forms", user.UserAuthType);
        Assert.Equal("42", user.UserCustomerID);

        user = dsUser.Parse(users.Rows[1]);
        // Null flags read as false, and a null customer id reads as an empty string.
        Assert.False(user.UserHandler || user.UserDecisionMaker || user.UserAdministrator);
        Assert.Equal("", user.UserCustomerID);
    }
}
