/*
 * Configures the change log for one row of the Cases table, keyed by an integer CaseID, and
 * supplies preset baseline values when no Init was done. The constructor's field list and the
 * SELECT column list must name the same columns, because the base class reads each field by name
 * from the query result.
 */
using System;
using System.Data;
using System.Data.SqlClient;

public class dsChangeLogCase : dsChangeLog
{
    private string userName = "";

    public dsChangeLogCase()
    {
        this.IDType = SqlDbType.Int;
        this.Table.Name = "Cases";
        dsDBFields fields = this.Table.Fields;
        fields.Add("CaseStatus");
        fields.Add("CasePriority");
        fields.Add("CaseCustomerID");
        fields.Add("CaseReportedBy");
        fields.Add("CaseType");
        fields.Add("CaseServiceID");
        fields.Add("CaseLevel");
        fields.Add("CaseGroupID");
        fields.Add("CaseAssignedTo");
        this.Table.QueryString = "SELECT CaseStatus, CasePriority, CaseCustomerID, CaseReportedBy, " + 
            "\tCaseType, CaseServiceID, CaseLevel, CaseGroupID, " + 
            "\tCaseAssignedTo, CaseUniqueID AS ChangeLogObjectID FROM Cases WHERE (CaseID = @RowID)";
    }
    public dsChangeLogCase(int CaseID)
        : this()
    {
        this.Id = CaseID;
    }

    /// <summary>
    /// Without an Init baseline, Log compares against presets instead: priority and type 0,
    /// UserName as reporter, and the customer ID looked up for UserName. Fields with no preset keep
    /// whatever value they already hold.
    /// </summary>
    public override void Log()
    {
        if (this.Initialized == false)
        {
            object userCustomerID = DBNull.Value;
            string sqlForCustomerID = "SELECT UserCustomerID FROM Users WHERE (UserLoginName = @UserLoginName)";
            using (SqlConnection conn = new SqlConnection())
            {
                try
                {
                    conn.ConnectionString = this.ConnectionString;
                    SqlCommand cmd = new SqlCommand(sqlForCustomerID, conn);
                    cmd.Parameters.AddWithValue("@UserLoginName", this.userName ?? "");
                    conn.Open();
                    // ExecuteScalar gives null when no user matches; if an error occurs, the value
                    // stays DBNull.
                    userCustomerID = cmd.ExecuteScalar();
                }
                catch (Exception exp)
                {
                }
            }
            // The boxed type matters here: Log's Equals treats a short 0 and an int 0 as different
            // values.
            this.Table.FieldByName("CasePriority").value = (short)0;
            this.Table.FieldByName("CaseCustomerID").value = userCustomerID;
            this.Table.FieldByName("CaseReportedBy").value = this.userName;
            this.Table.FieldByName("CaseType").value = (byte)0;
        }
        base.Log();
    }
    public int CaseID
    {
        set { this.Id = value; }
        // Unboxing throws when no ID has been set.
        get { return ((int)this.Id); }
    }
    public string UserName
    {
        set { this.userName = value; }
        get { return this.userName; }
    }
    
}
