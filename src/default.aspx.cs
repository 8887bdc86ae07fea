/*
 * Translates the page on load; the back button returns to the referrer.
 */
using System;

public partial class _Default : PageBase
{
    protected void Page_Load(object sender, EventArgs e)
    {
        TranslateX(this);
    }
    protected void btnBack_Click(object sender, EventArgs e)
    {
        BackToRefferer();
    }
}
