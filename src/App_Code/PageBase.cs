/*
 * Keeps a same-host return address taken from the ref request parameter and fills control texts
 * from global resources chosen by a language ID. OnLoad checks the ref value through IsLocalUrl
 * and stores it, and Referrer and BackToRefferer read that stored value later in the request. The
 * Translate overloads walk the form's control tree. Containers whose exact type name is in a fixed
 * list are recursed into. Text-bearing controls get their Text, ErrorMessage or HeaderText from a
 * resource key built from a class name, an underscore and the control ID. A grid with no such
 * entry gets per-column headers through TranslateGridHeaders. The language ID comes from the
 * DuoSTATIONLangID session value in TranslateX and in the one-argument GetTranslationx.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public class PageBase : System.Web.UI.Page
{
    /// <summary>
    /// Return address for this request; null unless OnLoad found a non-empty ref parameter that
    /// passed IsLocalUrl.
    /// </summary>
    private string FReferrer;

    protected override void OnLoad(EventArgs e)
    {
	    // Referrer
        FReferrer = this.Request.Params["ref"];
        // A missing ref value, an empty one and one that fails IsLocalUrl all end as null, so
        // Referrer later yields an empty string for each of them.
        if (FReferrer != null && FReferrer != "")
        {
            if (!IsLocalUrl(FReferrer))
            {
                FReferrer = null;
            }
        }
        else
        {
            FReferrer = null;
        }

        // The check runs before base.OnLoad, so Load handlers on the page already see the filtered
        // value.
        base.OnLoad(e);
    }

    /// <summary>
    /// Accepts a URL only when, resolved against the current request URL, it is http or https on
    /// the same host, compared case-insensitively. For example, a relative value such as b.aspx
    /// resolves under the current host and passes, while an absolute value naming another host
    /// fails the host test.
    /// </summary>
    private bool IsLocalUrl(string url)
    {
        // These forms are refused before any parsing, because browsers may read them as naming
        // another host, whatever the host test below would say.
        if (url.StartsWith("//") || url.StartsWith("/\\") || url.StartsWith("\\"))
        {
            return false;
        }
        Uri target;
        if (!Uri.TryCreate(Request.Url, url, out target))
        {
            return false;
        }
        // Resolved schemes other than http and https, such as javascript or file, are refused.
        if (target.Scheme != Uri.UriSchemeHttp && target.Scheme != Uri.UriSchemeHttps)
        {
            return false;
        }
        // Only the host is compared, so a different port or scheme on the same host still passes.
        return string.Equals(target.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Redirects to the stored return address, or to default.aspx relative to the current page when
    /// none was accepted. Response.Redirect ends the response, so code after a call to this method
    /// does not run.
    /// </summary>
    public void BackToRefferer()
    {
        if (Referrer != "")
        {
            Response.Redirect(Referrer);
        }
        else
        {
            Response.Redirect("default.aspx");
        }
    }
    

    /// <summary>
    /// Never null: a missing or refused ref value reads as an empty string, which is what
    /// BackToRefferer tests for.
    /// </summary>
    public string Referrer
    {
        get
        {
            if (FReferrer != null)
            {
                return FReferrer;
            }
            else
            {
                return "";
            }

        }
    }
    /// <summary>
    /// Recursive worker for one container. Keys are strForm, an underscore and the control ID, and
    /// strForm stays the page-level name at every nesting depth, so a label inside a panel is
    /// looked up under the page's name and not the panel's. Types are matched by exact full name,
    /// so a subclass of a listed control is neither recursed into nor translated.
    /// </summary>
    private void Translate(Control c, string LangID, string strForm)
    {
        for (int i = 0; i < c.Controls.Count; i++)
        {
            Control tc = c.Controls[i];
            string t = tc.GetType().FullName;
            // These are containers whose children may hold translatable controls; the list
            // includes a user control type and the AjaxControlToolkit tab container.
            if (t == "System.Web.UI.WebControls.Panel" || t == "System.Web.UI.WebControls.ContentPlaceHolder" || t == "System.Web.UI.WebControls.FormView" || t == "System.Web.UI.WebControls.FormViewRow" || t == "System.Web.UI.WebControls.ChildTable" || t == "System.Web.UI.WebControls.TableCell" || t == "System.Web.UI.WebControls.Table" || t == "System.Web.UI.WebControls.TableRow" ||t == "ASP.usercontrols_basic_genericpagepart_ascx" || t == "AjaxControlToolkit.TabContainer")
            {
                
                Translate(tc, LangID, strForm);
            }
            else if (t == "System.Web.UI.WebControls.Label" || t == "System.Web.UI.WebControls.Button" || t == "System.Web.UI.WebControls.CheckBox" || t == "System.Web.UI.WebControls.LinkButton" || t == "System.Web.UI.WebControls.HyperLink" || t == "System.Web.UI.WebControls.CustomValidator" || t == "System.Web.UI.WebControls.DataControlFieldHeaderCell" || t == "System.Web.UI.WebControls.GridView" || t == "System.Web.UI.WebControls.CheckBox" || t == "AjaxControlToolkit.TabPanel")
            {
                WebControl myobj = (WebControl)tc;
                string sID = myobj.ID;
                string x;

                // Any exception from the lookup is treated like a missing key and leaves the
                // control's text unchanged.
                try
                {
                    x = (string)GetGlobalResourceObject(LangID, strForm + "_" + sID);
                }
                catch
                {
                    x = null;
                }

                if (x != null)
                {
                    if (t == "System.Web.UI.WebControls.Label")
                    {
                        ((Label)(myobj)).Text = x;
                    }
                    else if (t == "System.Web.UI.WebControls.Button")
                    {
                        ((Button)(myobj)).Text = x;
                    }
                    else if (t == "System.Web.UI.WebControls.CheckBox")
                    {
                        ((CheckBox)(myobj)).Text = x;
                    }
                    else if (t == "System.Web.UI.WebControls.LinkButton")
                    {
                        ((LinkButton)(myobj)).Text = x;
                    }
                    else if (t == "System.Web.UI.WebControls.HyperLink")
                    {
                        ((HyperLink)(myobj)).Text = x;
                    }
                    else if (t == "System.Web.UI.WebControls.CheckBox")
                    {
                        ((CheckBox)(myobj)).Text = x;
                    }
                    else if (t == "System.Web.UI.WebControls.CustomValidator")
                    {
                        ((CustomValidator)(myobj)).ErrorMessage = x;
                    }
                    else if (t == "System.Web.UI.WebControls.RequredFieldValidator")
                    {
                        ((RequiredFieldValidator)(myobj)).ErrorMessage = x;
                    }
                    else if (t == "AjaxControlToolkit.TabPanel")
                    {
                       
                        ((AjaxControlToolkit.TabPanel)(myobj)).HeaderText = x;
                    }
                }
                else
                {
                    // A GridView never gets text here. With no entry for its own ID, its column
                    // headers are looked up one by one; with an entry, nothing changes.
                    if (t == "System.Web.UI.WebControls.GridView")
                    {
                        TranslateGridHeaders(strForm, (GridView)tc);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Page-level entry point. It walks only the direct children of Form.Form, the page's server
    /// form, and names keys after the base type of the page's runtime type, which is the
    /// code-behind class when ASP.NET compiles the page from markup. For example, class CaseEdit
    /// with a Label lblTitle looks up CaseEdit_lblTitle. Its container list is shorter than the
    /// recursive worker's list.
    /// </summary>
    public void Translate(Page Form, string LangID)
    {
        for (int i = 0; i < Form.Form.Controls.Count; i++)
        {
            Control tc = Form.Form.Controls[i];
            string t = tc.GetType().FullName;


            System.Type myType = Form.GetType().BaseType;
            string classname = myType.Name;
            if (t == "System.Web.UI.WebControls.Panel" || t == "System.Web.UI.WebControls.ContentPlaceHolder" || t == "System.Web.UI.WebControls.FormView"  || t == "System.Web.UI.WebControls.Table")
            {
                Translate(tc, LangID, classname );
            }
            else if (t == "System.Web.UI.WebControls.Label" || t == "System.Web.UI.WebControls.Button" || t == "System.Web.UI.WebControls.CheckBox" || t == "System.Web.UI.WebControls.LinkButton" || t == "System.Web.UI.WebControls.HyperLink" || t == "System.Web.UI.WebControls.CustomValidator" || t == "System.Web.UI.WebControls.GridView")
            {
                WebControl myobj = (WebControl)tc;
                string sID = myobj.ID;
                string x;

                try
                {
                    x = (string)GetGlobalResourceObject(LangID, classname + "_" + sID);
                }
                catch
                {
                    x = null;
                }

                if (x != null)
                {
                    if (t == "System.Web.UI.WebControls.Label")
                    {
                        ((Label)(myobj)).Text = x;
                    }
                    else if (t == "System.Web.UI.WebControls.Button")
                    {
                        ((Button)(myobj)).Text = x;
                    }
                    else if (t == "System.Web.UI.WebControls.CheckBox")
                    {
                        ((CheckBox)(myobj)).Text = x;
                    }
                    else if (t == "System.Web.UI.WebControls.LinkButton")
                    {
                        ((LinkButton)(myobj)).Text = x;
                    }
                    else if (t == "System.Web.UI.WebControls.HyperLink")
                    {
                        ((HyperLink)(myobj)).Text = x;
                    }
                    else if (t == "System.Web.UI.WebControls.CustomValidator")
                    {
                        ((CustomValidator)(myobj)).ErrorMessage = x;
                    }
                }
                else
                {
                    if (t == "System.Web.UI.WebControls.GridView")
                    {
                        TranslateGridHeaders(classname, (GridView)tc);
                    }

                }
            }
        }
    }
    /// <summary>
    /// Translates this page using the session's language ID; an empty session value skips
    /// translation.
    /// </summary>
    public void TranslateX(Page Form)
    {
        string LangID;
        try
        {
            LangID = Session["DuoSTATIONLangID"].ToString();
        }
        catch
        {
            LangID = null;
        }
        if (LangID != "")
            Translate(this, LangID);
    }
    /// <summary>
    /// Returns the entry named ID from the global resource class named by LangID. It returns null
    /// when the entry is missing, or when the lookup or the string cast throws.
    /// </summary>
    public string GetTranslationx(string ID, string LangID)
    {
        try
        {
            string x = (string)GetGlobalResourceObject(LangID, ID);

            return x;
        }
        catch
        {
            return null;
        }

    }

    /// <summary>
    /// Session-based variant: an empty language ID returns null without any lookup.
    /// </summary>
    public string GetTranslationx(string ID)
    {
        string x;
        try
        {
            x = Session["DuoSTATIONLangID"].ToString();
        }
        catch
        {
            x = null;
        }
        if (x != "")
            return GetTranslationx(ID, x);
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Column keys are FormID, an underscore, the grid ID, the word Column and the zero-based
    /// column index. For form CaseList and grid gvCases, the third column uses
    /// CaseList_gvCasesColumn2. A missing or empty translation leaves the header as declared.
    /// </summary>
    public void TranslateGridHeaders(string FormID, GridView Grid)
    {
        // load translation for column headers of the grid


        int Col;
        string Hdr;
        string Trans;

        for (Col = 0; Col < Grid.Columns.Count; Col++)
        {
            // this is the id we need to look for in the translations
            Hdr = FormID + "_" + Grid.ID + "Column" + Col.ToString();
            // The lookup uses the session language, not the LangID that was passed to Translate.
            Trans = GetTranslationx(Hdr);

            if (Trans != null && Trans != "")
            {
                Grid.Columns[Col].HeaderText = Trans;
            }
        }
    }
}
