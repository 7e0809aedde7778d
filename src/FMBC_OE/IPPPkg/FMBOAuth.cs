/*
 * Walks one QuickBooks Online sign-in through its steps. GetOAuthRqToken gets a request token and
 * opens the approval page. The caller then sets OAuthVerifier and CompanyID. GetOAuthAccessToken
 * trades the request token for the access token, InitializeValidator builds the SDK validator from
 * it, and CreateServiceContext wraps that validator for one company. Both token requests go
 * through SignedRequest, which builds the signed Authorization header and parses the form-encoded
 * answer. The settings live in a static dictionary shared by all instances and loaded on first
 * use. Disconnect and Merge clear or replace the whole state.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Intuit.Ipp.Core;
using Intuit.Ipp.Security;

namespace FMBC_OE.IPPPkg
{
    /// <summary>
    /// The sign-in to QuickBooks Online: OAuth 1.0a with HMAC-SHA1 signed requests. The URLs, the
    /// callback and the consumer key and secret come from the appSettings of the plug-in's own
    /// config file (FMBooksOnline.dll.config). Every method returns false on failure with lastErr
    /// saying why.
    /// </summary>
    public class FMBOAuth
    {
        /// <summary>
        /// The tokens and other values start as empty text, not null. The checks below test them
        /// with IsNullOrEmpty, and the reset steps set them back to empty.
        /// </summary>
        public string AccessToken { get; set; } = "";
        public string AccessTokenSecret { get; set; } = "";
        public string CompanyID { get; set; } = "";
        public string OAuthVerifier { get; set; } = "";
        public string RequestToken { get; set; } = "";
        public string RequestTokenSecret { get; set; } = "";
        public string OAuthLink { get; set; } = "";
        public string CallBackURL { get; set; } = "";
        public string DataSource { get; set; } = "";

        /// <summary>
        /// When set, Log traces each request's URL and Authorization header and each answer's
        /// status and body.
        /// </summary>
        public bool debugSession;
        /// <summary>
        /// Starts as a success record and is replaced only by Fail, so after a later success it
        /// still holds the last failure.
        /// </summary>
        public FMBOError lastErr = new FMBOError("No error", "FMBOAuth", "Success", 0);

        /// <summary>
        /// Set only by InitializeValidator and cleared by GetOAuthRqToken, Disconnect and Merge.
        /// After those, CreateServiceContext fails until InitializeValidator runs again.
        /// </summary>
        private OAuthRequestValidator validator;

        // The settings are read once per process, from the config file beside the plug-in.
        private static Dictionary<string, string> settings;
        /// <summary>
        /// Holds why the settings could not be read. HaveSettings appends it to its message, and it
        /// stays empty when the file was read.
        /// </summary>
        private static string settingsError = "";

        public FMBOAuth()
        {
            // Reads the settings on first use in the process. A missing CallbackURL leaves this
            // empty, which GetOAuthRqToken then reports as -600.
            CallBackURL = Setting("CallbackURL");
        }

        /// <summary>
        /// Asks the service for a request token (sending the callback URL), builds OAuthLink, the
        /// approval page for that token, and opens it in the user's browser.
        /// </summary>
        public bool GetOAuthRqToken()
        {
            const string src = "FMBOAuth.GetOAuthRqToken";
            string url = Setting("RequestTokenURL"), approval = Setting("AuthorizeURL");
            // Checked before anything is reset, so a missing setting leaves an earlier sign-in
            // untouched.
            if (!HaveSettings(src, url, approval, CallBackURL))
                return false;

            // Everything from an earlier round is dropped before the request, so a failure below
            // leaves no tokens at all.
            RequestToken = RequestTokenSecret = OAuthVerifier = OAuthLink = "";
            AccessToken = AccessTokenSecret = "";
            validator = null;

            // oauth_callback is signed with the other oauth_ parameters. With no token yet, the
            // signing key is the consumer secret followed by a bare "&".
            var extra = new Dictionary<string, string> { { "oauth_callback", CallBackURL } };
            Dictionary<string, string> answer;
            if (!SignedRequest(src, url, null, "", extra, out answer))
                return false;
            if (!TakeToken(src, answer, out string token, out string secret))
                return false;
            RequestToken = token;
            RequestTokenSecret = secret;
            // The token is percent-encoded. It is joined with "&" when the approval URL already
            // has a query: a base ending in "?a=1" gives "?a=1&oauth_token=…".
            OAuthLink = approval + (approval.Contains("?") ? "&" : "?") + "oauth_token=" + Encode(token);

            // A browser that fails to open does not fail this call; OAuthLink is already set for
            // the caller to show.
            OpenBrowser(OAuthLink);
            return true;
        }

        /// <summary>
        /// Exchanges the request token and OAuthVerifier for the access token.
        /// </summary>
        public bool GetOAuthAccessToken()
        {
            const string src = "FMBOAuth.GetOAuthAccessToken";
            string url = Setting("AccessTokenURL");
            if (!HaveSettings(src, url))
                return false;
            // The request token and its secret must come from GetOAuthRqToken or Merge first;
            // OAuthVerifier is set from outside after the user approves.
            if (string.IsNullOrEmpty(RequestToken) || string.IsNullOrEmpty(RequestTokenSecret))
                return Fail(src, -601, "No request token: begin the session first");
            if (string.IsNullOrEmpty(OAuthVerifier))
                return Fail(src, -602, "No oauth_verifier in the authorization text");

            var extra = new Dictionary<string, string> { { "oauth_verifier", OAuthVerifier } };
            Dictionary<string, string> answer;
            // Signed with the request token secret, with oauth_verifier among the signed
            // parameters.
            if (!SignedRequest(src, url, RequestToken, RequestTokenSecret, extra, out answer))
                return false;
            if (!TakeToken(src, answer, out string token, out string secret))
                return false;
            // The request token is kept after the exchange; only GetOAuthRqToken and Disconnect
            // clear it.
            AccessToken = token;
            AccessTokenSecret = secret;
            return true;
        }

        /// <summary>
        /// Builds the SDK's request validator from the access token and the consumer key.
        /// </summary>
        public bool InitializeValidator()
        {
            const string src = "FMBOAuth.InitializeValidator";
            // Cleared first, so a failed call leaves no validator from an earlier session.
            validator = null;
            string key = Setting("ConsumerKey"), secret = Setting("ConsumerSecret");
            if (!HaveSettings(src, key, secret))
                return false;
            if (string.IsNullOrEmpty(AccessToken) || string.IsNullOrEmpty(AccessTokenSecret))
                return Fail(src, -603, "No access token: the session is not authorized");

            validator = new OAuthRequestValidator(AccessToken, AccessTokenSecret, key, secret);
            return true;
        }

        /// <summary>
        /// Builds the service context for CompanyID with the validator; on failure context is null.
        /// </summary>
        public bool CreateServiceContext(ref ServiceContext context)
        {
            const string src = "FMBOAuth.CreateServiceContext";
            // Set to null first, so every false return hands back null.
            context = null;
            if (validator == null)
                return Fail(src, -604, "The request validator is not initialized");
            if (string.IsNullOrEmpty(CompanyID))
                return Fail(src, -605, "No company id (realmId)");

            context = new ServiceContext(CompanyID, validator);
            return true;
        }

        /// <summary>
        /// Tells the service to end the connection, then forgets the tokens whatever the answer.
        /// Without an access token there is nothing to tell and it returns true.
        /// </summary>
        public bool Disconnect()
        {
            const string src = "FMBOAuth.Disconnect";
            bool ok = true;
            // The service is contacted only when there is an access token. Otherwise ok stays true
            // and only the local reset runs.
            if (!string.IsNullOrEmpty(AccessToken))
            {
                string url = Setting("DisconnectURL");
                ok = HaveSettings(src, url);
                if (ok && SignedRequest(src, url, AccessToken, AccessTokenSecret, null, out _, out string body))
                {
                    // The service answers 200 with an ErrorCode element; 0 means disconnected.
                    string code = Between(body, "<ErrorCode>", "</ErrorCode>");
                    // A missing ErrorCode element counts as success. Only a code other than "0"
                    // after trimming is a refusal: " 0 " passes, "22" fails.
                    if (code != null && code.Trim() != "0")
                        ok = Fail(src, -606, "The service refused to disconnect: " + body);
                }
                else
                    ok = false;
            }

            // Runs whatever happened above, so the tokens are cleared even when the request
            // failed. CallBackURL is left as it is.
            AccessToken = AccessTokenSecret = RequestToken = RequestTokenSecret = "";
            OAuthVerifier = OAuthLink = CompanyID = DataSource = "";
            validator = null;
            return ok;
        }

        /// <summary>
        /// Copies the other sign-in's values (those a saved session holds) into this one.
        /// </summary>
        public void Merge(FMBOAuth other)
        {
            // Copies every public value, empty ones included. debugSession and lastErr keep this
            // object's values.
            AccessToken = other.AccessToken;
            AccessTokenSecret = other.AccessTokenSecret;
            CompanyID = other.CompanyID;
            OAuthVerifier = other.OAuthVerifier;
            RequestToken = other.RequestToken;
            RequestTokenSecret = other.RequestTokenSecret;
            OAuthLink = other.OAuthLink;
            CallBackURL = other.CallBackURL;
            DataSource = other.DataSource;
            // Dropped because it was built from the old tokens, so InitializeValidator must run
            // again.
            validator = null;
        }

        #region Requests

        private bool SignedRequest(string src, string url, string token, string tokenSecret,
            Dictionary<string, string> extra, out Dictionary<string, string> answer)
        {
            // The answer body is form-encoded (oauth_token=…&oauth_token_secret=…) and is parsed
            // only on success.
            bool ok = SignedRequest(src, url, token, tokenSecret, extra, out _, out string body);
            answer = ok ? ParseForm(body) : null;
            return ok;
        }

        /// <summary>
        /// Sends a GET signed with the consumer secret and tokenSecret; the OAuth parameters go in
        /// the Authorization header. A status other than 200 is a failure with the answer's text.
        /// </summary>
        private bool SignedRequest(string src, string url, string token, string tokenSecret,
            Dictionary<string, string> extra, out HttpStatusCode status, out string body)
        {
            // Reset first so every return leaves defined outs; status stays 0 when no response
            // arrived.
            status = 0;
            body = "";
            string key = Setting("ConsumerKey"), secret = Setting("ConsumerSecret");
            if (!HaveSettings(src, key, secret))
                return false;

            try
            {
                string header = AuthorizationHeader("GET", url, key, secret, token, tokenSecret, extra);
                WebRequest request = WebRequest.Create(url);
                request.Method = "GET";
                // Milliseconds, so 30 seconds.
                request.Timeout = 30000;
                request.Headers.Add(HttpRequestHeader.Authorization, header);
                Log("Request: GET " + url + "\r\nAuthorization: " + header);

                HttpWebResponse response;
                // A 4xx or 5xx answer makes GetResponse throw. Its response is taken from the
                // exception so the status and body are still read and reported as -607. Exceptions
                // without a response go to the outer catch as -608.
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException wx) when (wx.Response is HttpWebResponse)
                {
                    response = (HttpWebResponse)wx.Response;
                }
                using (response)
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    status = response.StatusCode;
                    body = reader.ReadToEnd();
                }
                Log("Answer: " + (int)status + " " + status + "\r\n" + body);

                // Any status but 200 fails, other 2xx codes included.
                if (status != HttpStatusCode.OK)
                    return Fail(src, -607, string.Format("{0} answered {1} {2}: {3}", url, (int)status, status, body.Trim()));
                return true;
            }
            catch (Exception ex)
            {
                Log("Failed: " + url + ": " + ex.Message);
                return Fail(src, -608, string.Format("{0}: {1}", url, ex.Message));
            }
        }

        /// <summary>
        /// The OAuth 1.0a Authorization header (RFC 5849): the HMAC-SHA1 signature of the method,
        /// the URL without query, and all oauth_ and query parameters sorted.
        /// </summary>
        private static string AuthorizationHeader(string method, string url, string consumerKey, string consumerSecret,
            string token, string tokenSecret, Dictionary<string, string> extra)
        {
            // The nonce is a new GUID without dashes (32 hex digits), and the timestamp is whole
            // seconds since 1970 UTC.
            var oauth = new Dictionary<string, string>
            {
                { "oauth_consumer_key", consumerKey },
                { "oauth_nonce", Guid.NewGuid().ToString("N") },
                { "oauth_signature_method", "HMAC-SHA1" },
                { "oauth_timestamp", ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString() },
                { "oauth_version", "1.0" },
            };
            // A null or empty token is left out, as in the request-token step.
            if (!string.IsNullOrEmpty(token))
                oauth["oauth_token"] = token;
            // Extra parameters go into the same dictionary, so one with a standard name replaces
            // that value.
            if (extra != null)
                foreach (var kv in extra)
                    oauth[kv.Key] = kv.Value;

            var uri = new Uri(url);
            // Names and values are encoded before sorting. The URL's query parameters join the
            // signed set but stay only in the URL, not in the header.
            var all = oauth.Select(kv => new KeyValuePair<string, string>(Encode(kv.Key), Encode(kv.Value))).ToList();
            all.AddRange(ParseForm(uri.Query.TrimStart('?')).Select(kv => new KeyValuePair<string, string>(Encode(kv.Key), Encode(kv.Value))));
            // Sorted by encoded name, then by value, in ordinal order, so "oauth_callback" comes
            // before "oauth_consumer_key".
            string normalized = string.Join("&", all
                .OrderBy(kv => kv.Key, StringComparer.Ordinal).ThenBy(kv => kv.Value, StringComparer.Ordinal)
                .Select(kv => kv.Key + "=" + kv.Value));
            string baseUrl = uri.Scheme.ToLowerInvariant() + "://" + uri.Host.ToLowerInvariant()
                + (uri.IsDefaultPort ? "" : ":" + uri.Port) + uri.AbsolutePath;
            // The base URL and the joined parameters are encoded again as whole values, so their
            // "&" and "=" become %26 and %3D.
            string baseString = method.ToUpperInvariant() + "&" + Encode(baseUrl) + "&" + Encode(normalized);

            // The key is both secrets, each encoded and joined by "&". A null token secret adds
            // nothing after the "&".
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Encode(consumerSecret) + "&" + Encode(tokenSecret ?? ""))))
                oauth["oauth_signature"] = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));

            return "OAuth " + string.Join(", ", oauth.Select(kv => Encode(kv.Key) + "=\"" + Encode(kv.Value) + "\""));
        }

        /// <summary>
        /// RFC 3986 percent-encoding: all but A-Z a-z 0-9 - . _ ~.
        /// </summary>
        private static string Encode(string value)
        {
            // Null becomes empty text, so a missing value is signed and sent as an empty one.
            return Uri.EscapeDataString(value ?? "");
        }

        private static Dictionary<string, string> ParseForm(string text)
        {
            var result = new Dictionary<string, string>();
            // Empty pieces from "&&" or a trailing "&" are skipped, a piece without "=" gets an
            // empty value, and a repeated name keeps its last value.
            foreach (string pair in (text ?? "").Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string name = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? "" : pair.Substring(eq + 1);
                // "+" is read as a space before percent-decoding, so "a+b%2B" gives "a b+".
                result[Uri.UnescapeDataString(name.Replace('+', ' '))] = Uri.UnescapeDataString(value.Replace('+', ' '));
            }
            return result;
        }

        private bool TakeToken(string src, Dictionary<string, string> answer, out string token, out string secret)
        {
            // A missing name leaves its out null, which the check below treats like empty.
            answer.TryGetValue("oauth_token", out token);
            answer.TryGetValue("oauth_token_secret", out secret);
            if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty(secret))
                return Fail(src, -609, "The service's answer has no oauth_token and oauth_token_secret");
            return true;
        }

        private static string Between(string text, string start, string end)
        {
            // Ordinal, case-sensitive search from the first start marker; the result is null when
            // either marker is missing.
            int i = text.IndexOf(start, StringComparison.Ordinal);
            if (i < 0) return null;
            i += start.Length;
            int j = text.IndexOf(end, i, StringComparison.Ordinal);
            return j < 0 ? null : text.Substring(i, j - i);
        }

        /// <summary>
        /// Hands the URL to the desktop's browser without waiting; a failure is only traced, as the
        /// user can still open OAuthLink by hand. On Linux xdg-open is started directly: Mono's
        /// shell execution of a URL finds xdg-open but does not run it.
        /// </summary>
        private void OpenBrowser(string url)
        {
            try
            {
                // The URL is wrapped in quotes so xdg-open receives it as one argument.
                var start = Environment.OSVersion.Platform == PlatformID.Unix
                    ? new ProcessStartInfo("xdg-open", "\"" + url + "\"") { UseShellExecute = false }
                    : new ProcessStartInfo(url) { UseShellExecute = true };
                using (Process.Start(start)) { }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("FMBOAuth: could not open the browser on " + url + ": " + ex.Message);
            }
        }

        private void Log(string text)
        {
            if (debugSession)
                Trace.WriteLine("FMBOAuth: " + text);
        }

        private bool Fail(string src, int code, string message)
        {
            lastErr = new FMBOError(message, src, "Error", code);
            return false;
        }

        #endregion

        #region Settings

        /// <summary>
        /// The first call loads every appSetting into the static dictionary, even when reading
        /// fails. A bad or missing file is therefore not retried in this process, and each unknown
        /// name gives empty text.
        /// </summary>
        private static string Setting(string name)
        {
            if (settings == null)
            {
                settings = new Dictionary<string, string>();
                try
                {
                    // OpenExeConfiguration with the assembly's own path reads that path plus
                    // ".config" beside the plug-in, not the host's config.
                    string location = typeof(FMBOAuth).Assembly.Location;
                    Configuration config = ConfigurationManager.OpenExeConfiguration(location);
                    // A missing file is only recorded; the loop then finds no settings.
                    if (!config.HasFile)
                        settingsError = "No settings file " + config.FilePath;
                    foreach (KeyValueConfigurationElement e in config.AppSettings.Settings)
                        settings[e.Key] = e.Value;
                }
                catch (Exception ex)
                {
                    settingsError = "Cannot read the settings: " + ex.Message;
                }
            }
            return settings.TryGetValue(name, out string value) ? value : "";
        }

        private bool HaveSettings(string src, params string[] values)
        {
            // Any null or empty value fails, and the message does not say which one: an empty
            // ConsumerSecret fails with -600 just like a missing URL.
            if (values.All(v => !string.IsNullOrEmpty(v)))
                return true;
            return Fail(src, -600, "Sign-in settings missing from FMBooksOnline.dll.config. " + settingsError);
        }

        #endregion
    }
}
