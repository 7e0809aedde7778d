// Stand-in for the QuickBooks Online company data service behind the SDK (see README): it keeps each
// company's entities in this process, one store per realm id, and applies the service's rules for
// Add, Update (sparse and full), Delete, Void and queries, with the service's error codes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Intuit.Ipp.Core;
using Intuit.Ipp.Data;
using Intuit.Ipp.Exception;

namespace Intuit.Ipp
{
    internal sealed class CompanyStore
    {
        private static readonly Dictionary<string, CompanyStore> companies = new Dictionary<string, CompanyStore>();
        private static readonly Dictionary<Type, XmlSerializer> serializers = new Dictionary<Type, XmlSerializer>();

        private readonly object gate = new object();
        private readonly List<IntuitEntity> entities = new List<IntuitEntity>();
        private int lastId;

        /// <summary>The store of the company the context names (its realm id).</summary>
        public static CompanyStore For(ServiceContext context)
        {
            if (context == null || string.IsNullOrEmpty(context.RealmId))
                throw new IdsException("The service context names no company (realm id).");
            lock (companies)
            {
                CompanyStore store;
                if (!companies.TryGetValue(context.RealmId, out store))
                    companies[context.RealmId] = store = new CompanyStore();
                return store;
            }
        }

        // ----- Add, Update, Delete, Void -----

        public T Add<T>(T entity) where T : IntuitEntity
        {
            lock (gate)
            {
                T copy = Copy(entity);
                Validate(copy, null);
                copy.Id = (++lastId).ToString(CultureInfo.InvariantCulture);
                copy.SyncToken = "0";
                Settle(copy);
                entities.Add(copy);
                return Copy(copy);
            }
        }

        public T Update<T>(T entity) where T : IntuitEntity
        {
            lock (gate)
            {
                T stored = Current(entity);
                T updated = entity.sparseSpecified && entity.sparse ? MergeSent(Copy(stored), entity) : Copy(entity);
                updated.Id = stored.Id;
                Validate(updated, stored.Id);
                updated.SyncToken = NextToken(stored);
                Settle(updated);
                entities[entities.IndexOf(stored)] = updated;
                return Copy(updated);
            }
        }

        /// <summary>
        /// Any stored entity can be removed here, including a customer, vendor, item or account,
        /// whereas the service deletes no name-list entities and has them made inactive instead.
        /// </summary>
        public T Delete<T>(T entity) where T : IntuitEntity
        {
            lock (gate)
            {
                T stored = Current(entity);
                entities.Remove(stored);
                return Copy(stored);
            }
        }

        public T Void<T>(T entity) where T : IntuitEntity
        {
            lock (gate)
            {
                if (!(entity is Transaction))
                    throw Wrapped("500", "Unsupported operation", "Operation",
                        string.Format("Void is for transactions only, not for {0}", typeof(T).Name));
                T stored = Current(entity);
                Transaction txn = (Transaction)(object)Copy(stored);
                foreach (Line line in txn.Line ?? new Line[0])
                    if (line != null) line.Amount = 0;
                if (txn.TxnTaxDetail != null) txn.TxnTaxDetail.TotalTax = 0;
                if (txn is DueTransaction) ((DueTransaction)txn).Balance = 0;
                if (txn is Payment) ((Payment)txn).UnappliedAmt = 0;
                txn.SyncToken = NextToken(stored);
                Settle(txn);
                entities[entities.IndexOf(stored)] = txn;
                return Copy((T)(object)txn);
            }
        }

        /// <summary>The stored entity that the request names by Id, checked against its SyncToken.</summary>
        private T Current<T>(T entity) where T : IntuitEntity
        {
            if (string.IsNullOrEmpty(entity.Id)) throw Required("Id");
            T stored = entities.OfType<T>().FirstOrDefault(e => e.GetType() == typeof(T) && e.Id == entity.Id);
            if (stored == null)
                throw Wrapped("610", "Object not found", "Id",
                    string.Format("No {0} with Id {1} is stored", typeof(T).Name, entity.Id));
            if (string.IsNullOrEmpty(entity.SyncToken)) throw Required("SyncToken");
            if (entity.SyncToken != stored.SyncToken)
                throw Refused("5010", "Stale object", "SyncToken",
                    string.Format("{0} Id {1} is at SyncToken {2}, the request sent {3}",
                        typeof(T).Name, stored.Id, stored.SyncToken, entity.SyncToken));
            return stored;
        }

        private static string NextToken(IntuitEntity stored)
        {
            int token;
            int.TryParse(stored.SyncToken, NumberStyles.Integer, CultureInfo.InvariantCulture, out token);
            return (token + 1).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>What the service works out itself: a transaction's total, and no request flags.</summary>
        private static void Settle(IntuitEntity entity)
        {
            entity.sparse = false;
            entity.sparseSpecified = false;
            Transaction txn = entity as Transaction;
            if (txn != null)
            {
                // The total here is the sum of every line's Amount, with no tax added and no kind
                // of line left out, whereas the service's TotalAmt leaves out subtotal lines and
                // includes the transaction's tax.
                txn.TotalAmt = (txn.Line ?? new Line[0]).Where(l => l != null).Sum(l => l.Amount);
                txn.TotalAmtSpecified = true;
            }
        }

        /// <summary>A sparse update: only the fields the request sent replace the stored ones.</summary>
        private static T MergeSent<T>(T stored, T sent) where T : IntuitEntity
        {
            foreach (PropertyInfo p in typeof(T).GetProperties())
            {
                if (!p.CanWrite || p.Name == "Id" || p.Name == "SyncToken" || p.Name.StartsWith("sparse")
                    || p.Name.EndsWith("Specified") || p.Name == "ItemElementName") continue;
                PropertyInfo specified = typeof(T).GetProperty(p.Name + "Specified");
                object value = p.GetValue(sent, null);
                bool wasSent = specified != null ? (bool)specified.GetValue(sent, null) : (!p.PropertyType.IsValueType && value != null);
                if (!wasSent) continue;
                p.SetValue(stored, Copy(value), null);
                if (specified != null) specified.SetValue(stored, true, null);
                if (p.Name == "AnyIntuitObject")
                {
                    PropertyInfo choice = typeof(T).GetProperty("ItemElementName");
                    if (choice != null) choice.SetValue(stored, choice.GetValue(sent, null), null);
                }
            }
            return stored;
        }

        // ----- Validation: required fields, unique names, references -----

        private void Validate(IntuitEntity entity, string ownId)
        {
            NameEntity person = entity as NameEntity;
            NamedListEntity list = entity as NamedListEntity;
            if (person != null)
            {
                if (string.IsNullOrWhiteSpace(person.DisplayName))
                {
                    string given = string.Join(" ", new[] { person.GivenName, person.FamilyName }.Where(s => !string.IsNullOrWhiteSpace(s)));
                    if (given.Length == 0) throw Required("DisplayName");
                    person.DisplayName = given;
                }
                // Customers, vendors and employees share one set of names.
                if (entities.OfType<NameEntity>().Any(e => e.Id != ownId && SameName(e.DisplayName, person.DisplayName)))
                    throw Duplicate("DisplayName", person.DisplayName);
            }
            else if (list != null)
            {
                if (string.IsNullOrWhiteSpace(list.Name)) throw Required("Name");
                if (entities.Any(e => e.GetType() == entity.GetType() && e.Id != ownId && SameName(((NamedListEntity)e).Name, list.Name)))
                    throw Duplicate("Name", list.Name);
            }
            if ((entity is SalesTransaction && IsEmpty(((SalesTransaction)entity).CustomerRef))
                || (entity is Payment && IsEmpty(((Payment)entity).CustomerRef)))
                throw Required("CustomerRef");
            if (entity is PurchaseTransaction && IsEmpty(((PurchaseTransaction)entity).VendorRef))
                throw Required("VendorRef");
            CheckReferences(entity, entity.GetType(), 0);
        }

        private static bool SameName(string a, string b)
        {
            return string.Equals((a ?? "").Trim(), (b ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsEmpty(ReferenceType reference)
        {
            return reference == null || string.IsNullOrWhiteSpace(reference.Value);
        }

        /// <summary>The kinds of entity a reference of this name may point at (null: not checked).</summary>
        private static Type[] Targets(string name, ReferenceType reference, Type ownerType)
        {
            switch (name)
            {
                case "CustomerRef": return new[] { typeof(Customer) };
                case "VendorRef": return new[] { typeof(Vendor) };
                case "EmployeeRef": return new[] { typeof(Employee) };
                case "ItemRef": case "GroupItemRef": return new[] { typeof(Item) };
                case "AccountRef": case "APAccountRef": case "IncomeAccountRef": case "ExpenseAccountRef":
                case "DepositToAccountRef": case "BankAccountRef": case "CCAccountRef": return new[] { typeof(Account) };
                case "PaymentMethodRef": return new[] { typeof(PaymentMethod) };
                case "SalesTermRef": return new[] { typeof(Term) };
                case "TaxRateRef": return new[] { typeof(TaxRate) };
                case "TaxCodeRef": case "TxnTaxCodeRef": case "DefaultTaxCodeRef": case "TaxGroupCodeRef":
                    // "TAX" and "NON" are the service's own codes for taxable and not taxable.
                    return reference.Value == "TAX" || reference.Value == "NON" ? null : new[] { typeof(TaxCode) };
                case "ParentRef": return new[] { ownerType };
                case "EntityRef": case "ShipTo":
                    Type named = typeof(Customer).Assembly.GetType("Intuit.Ipp.Data." + reference.type);
                    return named != null && typeof(NameEntity).IsAssignableFrom(named)
                        ? new[] { named } : new[] { typeof(Customer), typeof(Vendor), typeof(Employee) };
                default: return null;
            }
        }

        private void CheckReferences(object part, Type ownerType, int depth)
        {
            if (part == null || depth > 8) return;
            foreach (PropertyInfo p in part.GetType().GetProperties())
            {
                object value = p.GetValue(part, null);
                if (value == null || value is string || p.PropertyType.IsValueType) continue;
                string name = p.Name;
                if (name == "AnyIntuitObject")
                {
                    PropertyInfo choice = part.GetType().GetProperty("ItemElementName");
                    if (choice != null) name = choice.GetValue(part, null).ToString();
                }
                ReferenceType reference = value as ReferenceType;
                if (reference != null)
                {
                    Type[] targets = IsEmpty(reference) ? null : Targets(name, reference, ownerType);
                    if (targets != null && !entities.Any(e => targets.Contains(e.GetType()) && e.Id == reference.Value.Trim()))
                        throw Refused("2500", "Invalid reference", name,
                            string.Format("{0} {1} is not a stored {2}", name, reference.Value,
                                string.Join(" or ", targets.Select(t => t.Name))));
                }
                else if (value is Array)
                {
                    foreach (object element in (Array)value) CheckReferences(element, ownerType, depth + 1);
                }
                else if (value.GetType().Namespace == typeof(Line).Namespace)
                {
                    CheckReferences(value, ownerType, depth + 1);
                }
            }
        }

        // ----- Queries -----

        public int Count<T>() where T : IntuitEntity
        {
            lock (gate) return entities.Count(e => e.GetType() == typeof(T));
        }

        public List<T> Query<T>(string text) where T : IntuitEntity
        {
            StoreQuery query = StoreQuery.Parse(text, typeof(T));
            lock (gate)
            {
                IEnumerable<T> rows = entities.Where(e => e.GetType() == typeof(T)).Cast<T>()
                    .Where(e => query.Filters.All(f => f.Matches(e)));
                // A count(*) query here returns the matching entities themselves and ignores
                // STARTPOSITION and MAXRESULTS, whereas the service answers such a query with a
                // total count and no entities.
                if (!query.Counting)
                    rows = rows.Skip(Math.Max(query.StartPosition, 1) - 1).Take(query.MaxResults);
                return rows.Select(Copy).ToList();
            }
        }

        // ----- Copies and errors -----

        /// <summary>A deep copy, made the way the service would send it: through its XML.</summary>
        internal static T Copy<T>(T value)
        {
            if (value == null || value is string || value.GetType().IsValueType) return value;
            XmlSerializer serializer;
            lock (serializers)
            {
                if (!serializers.TryGetValue(value.GetType(), out serializer))
                    serializers[value.GetType()] = serializer = new XmlSerializer(value.GetType());
            }
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.Serialize(stream, value);
                stream.Position = 0;
                return (T)serializer.Deserialize(stream);
            }
        }

        internal static ValidationException Refused(string code, string message, string element, string detail)
        {
            return new ValidationException(message, code, new List<IdsError> { new ServiceError(message, code, element, detail) });
        }

        private static ValidationException Required(string element)
        {
            return Refused("2020", "Required field missing", element,
                string.Format("The request has no {0}", element));
        }

        private static ValidationException Duplicate(string element, string name)
        {
            return Refused("6240", "Duplicate name", element,
                string.Format("Another entity already uses the name {0}", name));
        }

        /// <summary>A service fault that is not a validation error reaches the caller wrapped, as the SDK's call layer passes it on.</summary>
        private static IdsException Wrapped(string code, string message, string element, string detail)
        {
            IdsException fault = new IdsException(message, code, new List<IdsError> { new ServiceError(message, code, element, detail) }, null);
            return new IdsException(message, code, fault.InnerExceptions, fault);
        }
    }
}
