// Stand-in for the QuickBooks Online SDK's data service (see README): each call goes to the
// company's data service (Store.cs), which keeps the company's entities in this process.
using Intuit.Ipp.Core;
using Intuit.Ipp.Data;

namespace Intuit.Ipp.DataService
{
    public class DataService
    {
        private readonly ServiceContext context;

        public DataService(ServiceContext context)
        {
            this.context = context;
        }

        public T Add<T>(T entity) where T : IntuitEntity { return CompanyStore.For(context).Add(entity); }
        public T Update<T>(T entity) where T : IntuitEntity { return CompanyStore.For(context).Update(entity); }
        public T Delete<T>(T entity) where T : IntuitEntity { return CompanyStore.For(context).Delete(entity); }
        public T Void<T>(T entity) where T : IntuitEntity { return CompanyStore.For(context).Void(entity); }
    }
}
