/*
 * Describes one database table as a name, a query, a change-log object id and an ordered list of
 * named fields, each of which starts as DBNull.
 */
using System;
using System.Collections.Generic;

public class dsDBTable
{
    private string name;
    private string queryString;
    private string changeLogObjectID;
    private dsDBFields fields;

    public dsDBTable()
    {
        this.fields = new dsDBFields();
    }
    public dsDBField FieldByName(string name)
    {
        // Searches the list in order with an exact, case-sensitive compare; gives the first match,
        // or null when no field has that name.
        return this.fields.Find(delegate(dsDBField field) { return field.name == name; });
    }

    public string Name
    {
        set { this.name = value; }
        get { return this.name; }
    }
    public string QueryString
    {
        set { this.queryString = value; }
        get { return this.queryString; }
    }
    public string ChangeLogObjectID
    {
        set { this.changeLogObjectID = value; }
        get { return this.changeLogObjectID; }
    }
    public dsDBFields Fields
    {
        get { return this.fields; }
    }
}
public class dsDBFields : List<dsDBField>
{
    /// <summary>
    /// Appends the field and returns it so the caller can set its value; duplicate names are not
    /// rejected, and FieldByName then finds the first one.
    /// </summary>
    public dsDBField Add(string name)
    {
        dsDBField field = new dsDBField();
        field.name = name;
        base.Add(field);
        return field;
    }
}
public class dsDBField
{
    public string name;
    public object value = DBNull.Value;
}
