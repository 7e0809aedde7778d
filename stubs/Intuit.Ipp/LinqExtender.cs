// Stand-in for the QuickBooks Online SDK's LINQ extensions (see README): the Count() that asks the
// company's data service how many entities of a kind it holds.
using Intuit.Ipp.Data;
using Intuit.Ipp.QueryFilter;

namespace Intuit.Ipp.LinqExtender
{
    public static class QueryServiceExtensions
    {
        /// <summary>The number of stored entities of type T in the service context's company.</summary>
        public static int Count<T>(this QueryService<T> queryService) where T : IntuitEntity
        {
            return queryService.CountAll();
        }
    }
}
