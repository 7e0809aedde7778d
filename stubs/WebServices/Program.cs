// Stand-in for three outside web servers, on http://127.0.0.1:<port>/ (port from the first argument):
// - the QuickBooks Online sign-in service (OAuth 1.0a, HMAC-SHA1 signatures checked):
//     /oauth/request_token, /oauth/authorize (the user's approval page, which approves at once
//     and redirects to the callback), /oauth/access_token, /oauth/disconnect;
// - the plug-in maker's callback page, /callback, which shows the Base64 of its query string (the
//   text a user pastes into PCQO_Authorize);
// - the licence registration server: any other path, always refusing (an answer with a space).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Serves one request at a time from a single loop, and any exception becomes a 500 answer carrying
/// its message. Request and access tokens live only in the two in-memory dictionaries, so a restart
/// forgets them. A request token is stored with its callback and gets a verifier on its first
/// authorize; later authorizes reuse that verifier. The request token is removed when it is
/// exchanged for an access token, and disconnect removes that access token in turn. Signed rebuilds
/// the HMAC-SHA1 base string from the Authorization parameters (except signature and realm) and the
/// query string, with the URL as http at the listener's host and port. It keys the hash with the
/// fixed consumer secret plus the token's secret, which is empty for a request token.
/// </summary>
static class Program
{
    const string ConsumerKey = "standin-consumer-key";
    const string ConsumerSecret = "standin-consumer-secret";
    const string RealmId = "4620816365";

    class RequestToken { public string Secret, Callback, Verifier; }
    static readonly Dictionary<string, RequestToken> requestTokens = new Dictionary<string, RequestToken>();
    static readonly Dictionary<string, string> accessTokens = new Dictionary<string, string>();

    static int Main(string[] args)
    {
        if (args.Length < 1 || !int.TryParse(args[0], out int port))
        {
            Console.Error.WriteLine("usage: WebServices.exe <port>");
            return 2;
        }
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("listening on http://127.0.0.1:" + port + "/");
        while (true)
        {
            HttpListenerContext c = listener.GetContext();
            try { Handle(c.Request, c.Response); }
            catch (Exception ex) { Answer(c.Response, 500, "text/plain", ex.Message); }
        }
    }

    static void Handle(HttpListenerRequest rq, HttpListenerResponse rs)
    {
        string raw = rq.RawUrl;
        string query = raw.Contains("?") ? raw.Substring(raw.IndexOf('?') + 1) : "";
        Dictionary<string, string> oauth = OAuthHeader(rq.Headers["Authorization"]);
        oauth.TryGetValue("oauth_token", out string token);
        string secret;

        switch (rq.Url.AbsolutePath)
        {
            case "/oauth/request_token":
                if (!Signed(rq, oauth, "", rs)) return;
                if (!oauth.TryGetValue("oauth_callback", out string callback) || callback == "")
                {
                    Answer(rs, 400, "text/plain", "oauth_problem=parameter_absent&oauth_parameters_absent=oauth_callback");
                    return;
                }
                token = NewId();
                secret = NewId();
                requestTokens[token] = new RequestToken { Secret = secret, Callback = callback };
                Answer(rs, 200, "text/plain", "oauth_token=" + token + "&oauth_token_secret=" + secret + "&oauth_callback_confirmed=true");
                return;

            case "/oauth/authorize":
                token = rq.QueryString["oauth_token"];
                if (token == null || !requestTokens.TryGetValue(token, out RequestToken rt))
                {
                    Answer(rs, 400, "text/html", "<html><body>Unknown or used request token.</body></html>");
                    return;
                }
                rt.Verifier = rt.Verifier ?? NewId().Substring(0, 12);
                rs.Redirect(rt.Callback + (rt.Callback.Contains("?") ? "&" : "?") + "oauth_token=" + token +
                    "&oauth_verifier=" + rt.Verifier + "&realmId=" + RealmId + "&dataSource=QBO");
                rs.Close();
                return;

            case "/oauth/access_token":
                if (token == null || !requestTokens.TryGetValue(token, out rt))
                {
                    Answer(rs, 401, "text/plain", "oauth_problem=token_rejected");
                    return;
                }
                if (!Signed(rq, oauth, rt.Secret, rs)) return;
                if (rt.Verifier == null || !oauth.TryGetValue("oauth_verifier", out string verifier) || verifier != rt.Verifier)
                {
                    Answer(rs, 401, "text/plain", "oauth_problem=verifier_invalid");
                    return;
                }
                requestTokens.Remove(token);
                token = NewId();
                secret = NewId();
                accessTokens[token] = secret;
                Answer(rs, 200, "text/plain", "oauth_token=" + token + "&oauth_token_secret=" + secret);
                return;

            case "/oauth/disconnect":
                string code = "270", message = "OAuth Token rejected";
                if (token != null && accessTokens.TryGetValue(token, out secret))
                {
                    if (!Signed(rq, oauth, secret, rs)) return;
                    accessTokens.Remove(token);
                    code = "0";
                    message = "";
                }
                Answer(rs, 200, "text/xml", "<Response><ErrorMessage>" + message + "</ErrorMessage><ErrorCode>" + code + "</ErrorCode></Response>");
                return;

            case "/callback":
                string text = Convert.ToBase64String(Encoding.UTF8.GetBytes(query));
                Answer(rs, 200, "text/html", "<html><body><p>Connected. Paste this text into PCQO_Authorize:</p><pre id=\"auth\">" +
                    text + "</pre></body></html>");
                return;

            default:
                Answer(rs, 200, "text/plain", "Registration refused: licence not recognised");
                return;
        }
    }

    // Checks the consumer key and the HMAC-SHA1 signature (RFC 5849) of a request; answers 401 if wrong.
    static bool Signed(HttpListenerRequest rq, Dictionary<string, string> oauth, string tokenSecret, HttpListenerResponse rs)
    {
        if (!oauth.TryGetValue("oauth_consumer_key", out string key) || key != ConsumerKey)
        {
            Answer(rs, 401, "text/plain", "oauth_problem=consumer_key_rejected");
            return false;
        }
        var pairs = oauth.Where(p => p.Key != "oauth_signature" && p.Key != "realm")
            .Select(p => Esc(p.Key) + "=" + Esc(p.Value)).ToList();
        foreach (string k in rq.QueryString.AllKeys)
            pairs.Add(Esc(k) + "=" + Esc(rq.QueryString[k]));
        pairs.Sort(StringComparer.Ordinal);
        string url = "http://" + rq.Url.Host + ":" + rq.Url.Port + rq.Url.AbsolutePath;
        string baseString = rq.HttpMethod + "&" + Esc(url) + "&" + Esc(string.Join("&", pairs));
        string expected;
        using (var h = new HMACSHA1(Encoding.ASCII.GetBytes(Esc(ConsumerSecret) + "&" + Esc(tokenSecret))))
            expected = Convert.ToBase64String(h.ComputeHash(Encoding.ASCII.GetBytes(baseString)));
        if (!oauth.TryGetValue("oauth_signature", out string sig) || sig != expected)
        {
            Answer(rs, 401, "text/plain", "oauth_problem=signature_invalid");
            return false;
        }
        return true;
    }

    // The parameters of an "OAuth k="v", ..." Authorization header, decoded.
    static Dictionary<string, string> OAuthHeader(string header)
    {
        var result = new Dictionary<string, string>();
        if (header == null || !header.StartsWith("OAuth ")) return result;
        foreach (string part in header.Substring(6).Split(','))
        {
            string[] kv = part.Trim().Split(new[] { '=' }, 2);
            if (kv.Length == 2)
                result[Uri.UnescapeDataString(kv[0])] = Uri.UnescapeDataString(kv[1].Trim('"'));
        }
        return result;
    }

    static string Esc(string s) => Uri.EscapeDataString(s ?? "");

    static string NewId() => Guid.NewGuid().ToString("N");

    static void Answer(HttpListenerResponse rs, int status, string type, string body)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(body);
        rs.StatusCode = status;
        rs.ContentType = type + "; charset=utf-8";
        rs.ContentLength64 = bytes.Length;
        rs.OutputStream.Write(bytes, 0, bytes.Length);
        rs.Close();
    }
}
