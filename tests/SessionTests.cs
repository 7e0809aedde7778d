using System;
using System.IO;
using System.Net;
using System.Text;
using FMBC_OE.IPPPkg;
using Xunit;

/// <summary>
/// The sign-in jobs through QBFuncs (behind the licence check), against the WebServices stand-in:
/// PCQO_BeginSession, PCQO_Authorize, PCQO_SSaveSessionInfo / PCQO_SLoadSessionInfo,
/// PCQO_EndSession, and PCQO_Register's call to the registration server.
/// </summary>
[Collection("WebServices")]
public class SessionTests
{
    /// <summary>What a user does: begin, open the approval link, copy the callback page's text.</summary>
    private static string BeginAndApprove(QBFuncs q)
    {
        // BeginSession has to succeed first because it sets the OAuthLink requested below;
        // genError serves as the failure message.
        Assert.True(q.BeginSession(), q.genError);
        string page;
        using (var response = WebRequest.Create(q.fmboAuth.OAuthLink).GetResponse())
        using (var reader = new StreamReader(response.GetResponseStream()))
        {
            // The request follows the redirects, so the final URI shows whether approval reached
            // the callback page.
            Assert.StartsWith(WebServicesFixture.BaseUrl + "/callback?", response.ResponseUri.ToString());
            page = reader.ReadToEnd();
        }
        const string start = "<pre id=\"auth\">";
        // Takes the text between the pre tag and the next closing tag: for <pre
        // id="auth">abc</pre>, i lands on 'a' and the length is 3.
        int i = page.IndexOf(start) + start.Length;
        return page.Substring(i, page.IndexOf("</pre>", i) - i);
    }

    private static QBFuncs SignedIn()
    {
        var q = new QBFuncs();
        Assert.True(q.Authorize(BeginAndApprove(q)), q.genError);
        return q;
    }

    /// <summary>
    /// The callback text is Base64 of a UTF-8 query string, which the tests decode to inspect or
    /// alter.
    /// </summary>
    private static string Decode(string base64) => Encoding.UTF8.GetString(Convert.FromBase64String(base64));

    [Fact]
    public void BeginSession_GetsRequestTokenAndApprovalLink()
    {
        var q = new QBFuncs();
        Assert.True(q.BeginSession(), q.genError);
        Assert.Equal("Success", q.genError);
        Assert.NotEqual("", q.fmboAuth.RequestToken);
        Assert.Equal(WebServicesFixture.BaseUrl + "/oauth/authorize?oauth_token=" + q.fmboAuth.RequestToken, q.fmboAuth.OAuthLink);
        // BeginSession alone does not start the session; only a later Authorize sets sessionBegun.
        Assert.False(q.sessionBegun);
    }

    [Fact]
    public void Authorize_WithTheCallbackPageText_BeginsSession()
    {
        var q = new QBFuncs();
        string text = BeginAndApprove(q);
        Assert.Contains("&oauth_verifier=", Decode(text));

        Assert.True(q.Authorize(text), q.genError);
        Assert.True(q.sessionBegun);
        Assert.Equal("4620816365", q.fmboAuth.CompanyID);
        Assert.Equal("QBO", q.fmboAuth.DataSource);
        Assert.NotEqual("", q.fmboAuth.AccessToken);
        // Authorize also fills the static context, which later data requests read.
        Assert.Equal(q.fmboAuth.CompanyID, QBFuncs.context.RealmId);
        Assert.Equal(q.fmboAuth.AccessToken, QBFuncs.context.RequestValidator.AccessToken);
        q.EndSession();
    }

    [Fact]
    public void Authorize_WithWrongVerifier_FailsAndNoSession()
    {
        var q = new QBFuncs();
        string query = Decode(BeginAndApprove(q));
        int v = query.IndexOf("oauth_verifier=") + "oauth_verifier=".Length;
        // Replaces only the verifier's value and keeps everything from the next '&':
        // a=1&oauth_verifier=xyz&b=2 becomes a=1&oauth_verifier=wrong&b=2.
        string wrong = query.Substring(0, v) + "wrong" + query.Substring(query.IndexOf('&', v));

        Assert.False(q.Authorize(Convert.ToBase64String(Encoding.UTF8.GetBytes(wrong))));
        Assert.False(q.sessionBegun);
        Assert.Contains("Failed to get access token", q.genError);
        Assert.Contains("verifier_invalid", q.genError);
    }

    [Fact]
    public void SaveAndLoadSession_RestoresIntoNewQBFuncs_WhichCanQuery()
    {
        var first = SignedIn();
        string saved = first.GetFMBOAuthSerialized();
        // The EndSession test shows that GetFMBOAuthSerialized returns this marker when there is
        // no session.
        Assert.NotEqual("!!ERROR!!", saved);

        var second = new QBFuncs();
        Assert.True(second.SetFMBOAuthSerialized(saved), second.genError);
        Assert.True(second.sessionBegun);
        Assert.Equal(first.fmboAuth.AccessToken, second.fmboAuth.AccessToken);
        // Loading a saved session also points the static context at the saved company.
        Assert.Equal(first.fmboAuth.CompanyID, QBFuncs.context.RealmId);

        // A unique name lets the query find this run's customer among customers created by earlier
        // runs.
        string name = "Session test " + Guid.NewGuid().ToString("N");
        Assert.True(second.RqNew("Create", "Customer"), second.genError);
        Assert.True(second.RqSetFieldData("DisplayName", name), second.genError);
        Assert.True(second.RqExecute(), second.genError);

        Assert.True(second.RqNew("Query", "Customer"), second.genError);
        Assert.True(second.RqExecute(), second.genError);
        string type = "";
        bool found = false;
        // RsOpenNextRecord stays true past the last record and sets atEndOfList.
        for (bool more = second.RsOpenFirstRecord(); more && !second.atEndOfList && !found; more = second.RsOpenNextRecord())
            found = second.RsGetFieldData("DisplayName", ref type) == name;
        Assert.True(found, "the created customer is not in the query's answer");
        second.EndSession();
    }

    [Fact]
    public void LoadSession_Malformed_FailsAndNoSession()
    {
        var q = new QBFuncs();
        Assert.False(q.SetFMBOAuthSerialized("not a saved session"));
        Assert.False(q.sessionBegun);
        Assert.Contains("Exception", q.genError);

        // Valid Base64 but fewer than the nine saved values.
        Assert.False(q.SetFMBOAuthSerialized(Convert.ToBase64String(Encoding.UTF8.GetBytes("token|*|secret"))));
        Assert.False(q.sessionBegun);
        // A failed load leaves the access token empty rather than partly filled.
        Assert.Equal("", q.fmboAuth.AccessToken);
    }

    [Fact]
    public void EndSession_TellsTheServiceAndForgetsTheTokens()
    {
        var q = SignedIn();
        var copy = new FMBOAuth();
        // Merge copies the tokens before EndSession clears them, so the copy can try to disconnect
        // again.
        copy.Merge(q.fmboAuth);

        Assert.True(q.EndSession(), q.fmboAuth.lastErr.ToString());
        Assert.False(q.sessionBegun);
        Assert.Equal("", q.fmboAuth.AccessToken);
        Assert.Equal("!!ERROR!!", q.GetFMBOAuthSerialized());

        // The service has forgotten the access token: disconnecting it again is refused.
        Assert.False(copy.Disconnect());
        Assert.Contains("OAuth Token rejected", copy.lastErr.Message);
        // A second EndSession with no session still returns true.
        Assert.True(q.EndSession());
    }
}
