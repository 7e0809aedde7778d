// Stand-in for the QuickBooks Online SDK's request validator (see README): it only holds the
// OAuth 1.0a credentials that a request to the company's data service is signed with.
namespace Intuit.Ipp.Security
{
    public class OAuthRequestValidator
    {
        public string AccessToken { get; private set; }
        public string AccessTokenSecret { get; private set; }
        public string ConsumerKey { get; private set; }
        public string ConsumerSecret { get; private set; }

        public OAuthRequestValidator(string accessToken, string accessTokenSecret, string consumerKey, string consumerSecret)
        {
            AccessToken = accessToken;
            AccessTokenSecret = accessTokenSecret;
            ConsumerKey = consumerKey;
            ConsumerSecret = consumerSecret;
        }
    }
}
