// Stand-in for the QuickBooks Online SDK's query service (see README): it hands the query text to
// the company's data service (Store.cs), which parses and runs it.
using System.Collections.ObjectModel;
using Intuit.Ipp.Core;
using Intuit.Ipp.Data;
using Intuit.Ipp.DataService;

namespace Intuit.Ipp.QueryFilter
{
    public enum QueryOperationType { query, report }

    public class QueryService<T> where T : IntuitEntity
    {
        private readonly ServiceContext context;

        public QueryService(ServiceContext context)
        {
            this.context = context;
        }

        /// <summary>Runs a query such as "Select * from Customer WHERE DisplayName = 'A' STARTPOSITION 1 MAXRESULTS 10".</summary>
        public ReadOnlyCollection<T> ExecuteIdsQuery(string idsQuery, QueryOperationType operationType)
        {
            return new ReadOnlyCollection<T>(CompanyStore.For(context).Query<T>(idsQuery));
        }

        internal int CountAll()
        {
            return CompanyStore.For(context).Count<T>();
        }
    }
}
