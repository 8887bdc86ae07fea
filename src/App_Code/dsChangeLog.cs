/*
 * Records field-level changes of one database row into the ChangeLog table. Init reads the row
 * selected by the table's query, with @RowID bound to Id, and keeps each listed field's value as a
 * baseline. Log reads the same row again and writes one ChangeLog row for each field whose current
 * value differs from that baseline. Subclasses supply the table name, field list, query, ID type
 * and Id. The query must return a ChangeLogObjectID column holding a GUID plus one column per
 * listed field. Init is meant to be called before the change and Log after it.
 */
using System;
using System.Data;
using System.Data.SqlClient;

public class dsChangeLog
{
    private dsDBTable table;
    protected object Id;
    protected SqlDbType IDType;
    private string connectionString;
    /// <summary>
    /// Set by Init as soon as it starts, even if the read then fails.
    /// </summary>
    private bool initialized;

    public dsChangeLog()
    {
        this.table = new dsDBTable();
    }
    /// <summary>
    /// Every exception, such as a failed connection or a missing column, is swallowed and leaves
    /// the baseline as it was.
    /// </summary>
    public virtual void Init()
    {
        this.initialized = true;
        using (SqlConnection connFrom = new SqlConnection())
        {
            try
            {
                connFrom.ConnectionString = this.connectionString;
                SqlCommand cmdFrom = new SqlCommand(this.table.QueryString, connFrom);
                cmdFrom.Parameters.Add("@RowID", this.IDType);
                cmdFrom.Parameters["@RowID"].Value = this.Id;

                connFrom.Open();
                SqlDataReader sqlFrom = cmdFrom.ExecuteReader();
                // When no row matches, nothing is stored and the baseline keeps its previous
                // values.
                if (sqlFrom.HasRows)
                {
                    sqlFrom.Read();
                    this.Table.ChangeLogObjectID = sqlFrom["ChangeLogObjectID"].ToString();
                    foreach (dsDBField field in this.Table.Fields)
                    {
                        field.value = sqlFrom[field.name];
                    }
                }
            }
            catch (Exception exp)
            {
            }
        }
    }
    /// <summary>
    /// The read runs on connFrom and the inserts on connTo, because a connection with an open data
    /// reader cannot run another command; every insert happens while the reader is still open.
    /// </summary>
    public virtual void Log()
    {
        string sqlStringForTo = "INSERT INTO ChangeLog (ChangeLogDate, ChangeLogAction, ChangeLogObjectType, " +
            "\tChangeLogObjectName, ChangeLogObjectID, ChangeLogObjectProperty, " +
            "\tChangeLogObjectOldValue, ChangeLogObjectNewValue) VALUES (@ChangeLogDate, @ChangeLogAction, " +
            "@ChangeLogObjectType, " +
            "\t@ChangeLogObjectName, @ChangeLogObjectID, @ChangeLogObjectProperty, " +
            "\t@ChangeLogObjectOldValue, @ChangeLogObjectNewValue)";
        using (SqlConnection connFrom = new SqlConnection())
        {
            using (SqlConnection connTo = new SqlConnection())
            {

                try
                {
                    connFrom.ConnectionString = this.connectionString;
                    connTo.ConnectionString = this.connectionString;

                    SqlCommand cmdFrom = new SqlCommand(this.table.QueryString, connFrom);
                    cmdFrom.Parameters.Add("@RowID", this.IDType);
                    cmdFrom.Parameters["@RowID"].Value = this.Id;

                    SqlCommand cmdTo = new SqlCommand(sqlStringForTo, connTo);

                    cmdTo.Parameters.Add("@ChangeLogDate", SqlDbType.SmallDateTime);
                    cmdTo.Parameters.Add("@ChangeLogAction", SqlDbType.Int);
                    cmdTo.Parameters.Add("@ChangeLogObjectType", SqlDbType.VarChar);
                    cmdTo.Parameters.Add("@ChangeLogObjectName", SqlDbType.VarChar);
                    cmdTo.Parameters.Add("@ChangeLogObjectID", SqlDbType.UniqueIdentifier);
                    cmdTo.Parameters.Add("@ChangeLogObjectProperty", SqlDbType.VarChar);
                    cmdTo.Parameters.Add("@ChangeLogObjectOldValue", SqlDbType.NVarChar);
                    cmdTo.Parameters.Add("@ChangeLogObjectNewValue", SqlDbType.NVarChar);

                    connFrom.Open();
                    SqlDataReader sqlFrom = cmdFrom.ExecuteReader();
                    if (sqlFrom.HasRows)
                    {
                        sqlFrom.Read();

                        connTo.Open();
                        this.Table.ChangeLogObjectID = sqlFrom["ChangeLogObjectID"].ToString();
                        foreach (dsDBField field in this.Table.Fields)
                        {
                            // ChangeLogObjectID identifies the row, so it is skipped if it also
                            // appears in the field list.
                            if (field.name != "ChangeLogObjectID")
                            {
                                object value = sqlFrom[field.name];
                                // Object.Equals on boxed values also compares types, so a baseline
                                // boxed as one numeric type differs from a database value of
                                // another type even when the numbers match. A database NULL
                                // arrives as DBNull and equals only DBNull.
                                if (!value.Equals(field.value))
                                {
                                    this.SaveToChangeLog(cmdTo, ChangeLogAction.DS_LOG_CHANGE, field.name, field.value, value);
                                }
                            }
                        }
                    }
                    sqlFrom.Close();
                }
                catch (Exception exp)
                {
                }
            }
        }
    }
    /// <summary>
    /// Fills the prepared insert and runs it once per changed field. Values are stored as text,
    /// except DBNull, which is passed through as is so the column receives SQL NULL. A
    /// ChangeLogObjectID that is not a GUID string makes new Guid throw; Log's catch absorbs that,
    /// and the fields after it are not logged.
    /// </summary>
    private void SaveToChangeLog(SqlCommand cmd, ChangeLogAction LogAction, string fieldName, object oldValue, object newValue)
    {
        // The time is recorded in UTC.
        cmd.Parameters["@ChangeLogDate"].Value = DateTime.UtcNow;
        cmd.Parameters["@ChangeLogAction"].Value = (int)LogAction;
        cmd.Parameters["@ChangeLogObjectType"].Value = "db";
        cmd.Parameters["@ChangeLogObjectName"].Value = this.Table.Name;
        cmd.Parameters["@ChangeLogObjectID"].Value = new Guid(this.Table.ChangeLogObjectID);
        cmd.Parameters["@ChangeLogObjectProperty"].Value = fieldName;
        if (oldValue != System.DBNull.Value)
        {
            cmd.Parameters["@ChangeLogObjectOldValue"].Value = oldValue.ToString();
        }
        else
        {
            cmd.Parameters["@ChangeLogObjectOldValue"].Value = oldValue;
        }

        if (newValue != System.DBNull.Value)
        {
            cmd.Parameters["@ChangeLogObjectNewValue"].Value = newValue.ToString();
        }
        else
        {
            cmd.Parameters["@ChangeLogObjectNewValue"].Value = newValue;
        }
        cmd.ExecuteScalar();
    }

    public string ConnectionString
    {
        set { this.connectionString = value; }
        get { return this.connectionString; }
    }
    public bool Initialized
    {
        get { return this.initialized; }
    }
    public dsDBTable Table
    {
        set { this.table = value; }
        get { return this.table; }
    }
}
