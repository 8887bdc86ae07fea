/*
 * Holds one user's account details read from a DataRow; Parse is the only way to fill an instance,
 * and every property is read-only.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public class dsUser
{
    private string FUserGroupName;
    private string FUserLoginName;
    private string FUserFullName;
    private bool FUserHandler;
    private bool FUserDecisionMaker;
    private bool FUserAdministrator;

    private string FUserAuthType;
    /// <summary>
    /// UserID is kept as text, whatever the column's type.
    /// </summary>
    private string FUserID;
    private string FUserCustomerID;

    /// <summary>
    /// Text columns go through ToString, so a DBNull text column reads as an empty string. The
    /// three flag columns read DBNull as false and otherwise pass their text to bool.Parse, which
    /// accepts True or False in any case and throws for other text such as 1. A column missing from
    /// the row throws.
    /// </summary>
    public static dsUser Parse(DataRow UserRow)
    {
        dsUser user = new dsUser();

        user.FUserGroupName = UserRow["UserGroupName"].ToString();
        user.FUserLoginName = UserRow["UserLoginName"].ToString();
        user.FUserFullName = UserRow["UserFullName"].ToString();
        user.FUserID = UserRow["UserID"].ToString();
        if (UserRow["UserHandler"] == System.DBNull.Value)
        {
            user.FUserHandler = false;
        }
        else
        {
            user.FUserHandler = bool.Parse(UserRow["UserHandler"].ToString());
        }
        if (UserRow["UserDecisionmaker"] == System.DBNull.Value)
        {
            user.FUserDecisionMaker = false;
        }
        else
        {
            user.FUserDecisionMaker = bool.Parse(UserRow["UserDecisionmaker"].ToString());
        }
        if (UserRow["UserAdministrator"] == System.DBNull.Value)
        {
            user.FUserAdministrator = false;
        }
        else
        {
            user.FUserAdministrator = bool.Parse(UserRow["UserAdministrator"].ToString());
        }

        user.FUserAuthType = UserRow["UserAuthType"].ToString();

        // A user without a customer gets an empty string, never null.
        if (UserRow["UserCustomerID"] == System.DBNull.Value)
        {
            user.FUserCustomerID = "";
        }
        else
        {
            user.FUserCustomerID = UserRow["UserCustomerID"].ToString();
        }
        return user;
    }

    public string UserGroupName
    {
        get
        {return FUserGroupName;}
    }
    
    public string UserLoginName
    {
        get
        {return FUserLoginName;}
    }

    public string UserFullName
    {
        get
        { return FUserFullName; }
    }

    public bool UserHandler
    {
        get
        { return FUserHandler; }
    }

    public bool UserDecisionMaker
    {
        get
        { return FUserDecisionMaker; }
    }

    public bool UserAdministrator
    {
        get
        { return FUserAdministrator; }
    }

    public string UserAuthType
    {
        get
        { return FUserAuthType; }
    }

    public string UserID
    {
        get
        { return FUserID; }
    }

    public string UserCustomerID
    {
        get
        { return FUserCustomerID; }
    }
}
