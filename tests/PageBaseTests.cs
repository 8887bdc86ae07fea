/*
 * Drives the running site over HTTP: it checks that the default page is translated and that its
 * back button redirects only to a referrer on this site. BackFrom loads the page with a ref value,
 * then posts the button together with the view state and event validation fields copied from that
 * page, because ASP.NET rejects a postback without them. It returns the Location header of the 302
 * response.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

public class PageBaseTests : IClassFixture<Site>
{
    private static string Field(string page, string name)
    {
        // Reads a hidden field's value by its id; when the field is absent the group does not
        // match, so the result is an empty string.
        return Regex.Match(page, "id=\"" + name + "\" value=\"([^\"]*)\"").Groups[1].Value;
    }

    private static HttpWebResponse Post(string url, string form)
    {
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Site.Url + url);
        // Redirects are not followed, so the test can read the 302 status and its Location header.
        request.AllowAutoRedirect = false;
        request.Method = "POST";
        request.ContentType = "application/x-www-form-urlencoded";
        using (StreamWriter writer = new StreamWriter(request.GetRequestStream()))
        {
            writer.Write(form);
        }
        return (HttpWebResponse)request.GetResponse();
    }

    private static string BackFrom(string referrer)
    {
        string url = "default.aspx?ref=" + Uri.EscapeDataString(referrer);
        string page = new WebClient().DownloadString(Site.Url + url);
        string form = "__VIEWSTATE=" + Uri.EscapeDataString(Field(page, "__VIEWSTATE")) +
            "&__EVENTVALIDATION=" + Uri.EscapeDataString(Field(page, "__EVENTVALIDATION")) + "&btnBack=Back";
        using (HttpWebResponse response = Post(url, form))
        {
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            return response.Headers["Location"];
        }
    }

    [Fact]
    public void DefaultPageIsTranslated()
    {
        string page = new WebClient().DownloadString(Site.Url + "default.aspx");
        Assert.Contains(">Welcome to DuoSTATION</span>", page);
        Assert.Contains("value=\"Go back\"", page);
    }

    [Fact]
    public void ButtonGoesBackToLocalReferrerOnly()
    {
        Assert.Equal("/default.aspx?x=1", BackFrom("/default.aspx?x=1"));
        Assert.Equal("/default.aspx", BackFrom("http://example.org/x"));
        Assert.Equal("/x", BackFrom("/x"));
    }
}
