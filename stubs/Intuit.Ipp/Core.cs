// Stand-in for the QuickBooks Online SDK's service context (see README): the company (realm id)
// that every data service and query call works on, and the validator its requests carry.
using Intuit.Ipp.Security;

namespace Intuit.Ipp.Core
{
    public class ServiceContext
    {
        public string RealmId { get; private set; }
        public OAuthRequestValidator RequestValidator { get; private set; }

        public ServiceContext(string realmId, OAuthRequestValidator requestValidator)
        {
            RealmId = realmId;
            RequestValidator = requestValidator;
        }
    }
}
