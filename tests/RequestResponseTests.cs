/*
 * Drives QBFuncs through whole request/response cycles against an in-process company data service.
 * A request is built with RqNew, then RqSetFieldData and the related-record calls, run with
 * RqExecute, and read back through the Rs cursor methods, SGetXML and genError. The private
 * helpers wrap each call in an assertion whose message is genError, so a failure shows the
 * library's own error text. Order matters throughout: RqNew comes before any field is set,
 * RqExecute replaces the response the Rs methods read, and every update, void or delete must send
 * the SyncToken the previous step returned.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using FMBC_OE.IPPPkg;
using Xunit;

/// <summary>
/// The request/response jobs through QBFuncs against the SDK stand-in's in-process
/// company data service: RqNew, RqSetFieldData, RqAddRelatedRecord / RqCloseRelatedRecord,
/// RqExecute, RsOpenFirstRecord / RsOpenNextRecord, RsGetFieldData, the related-record walk,
/// RqGetCountForEntity and SGetXML. Each test signs in to a company of its own (a new realm id).
/// </summary>
public class RequestResponseTests
{
    // ----- helpers -----

    /// <summary>A session restored the way PCQO_SLoadSessionInfo does it, for a new company.</summary>
    private static QBFuncs Session()
    {
        var q = new QBFuncs();
        // The saved session is nine fields joined by "|*|". Only the third changes between calls:
        // it is a new GUID in N format (32 hex digits, no dashes). That is what keeps each
        // Session's company apart, as RqExecute_NeedsASession_AndCompaniesAreApart checks.
        string saved = string.Join("|*|", "access-token", "access-secret", Guid.NewGuid().ToString("N"), "verifier",
            "request-token", "request-secret", "http://link", "http://callback", "QBO");
        // SetFMBOAuthSerialized takes the Base64 of the UTF-8 text, not the joined string itself;
        // if it fails, genError becomes the assertion message.
        Assert.True(q.SetFMBOAuthSerialized(Convert.ToBase64String(Encoding.UTF8.GetBytes(saved))), q.genError);
        // Restoring must also mark the session begun, because RqExecute refuses to run without it
        // and reports -1001.
        Assert.True(q.sessionBegun);
        return q;
    }

    /// <summary>
    /// Takes alternating name, value pairs, so fieldValues must have an even length. A name may be
    /// a "::" path such as BillAddr::City.
    /// </summary>
    private static void Set(QBFuncs q, params string[] fieldValues)
    {
        for (int i = 0; i < fieldValues.Length; i += 2)
            Assert.True(q.RqSetFieldData(fieldValues[i], fieldValues[i + 1]), fieldValues[i] + ": " + q.genError);
    }

    private static void Execute(QBFuncs q)
    {
        // A true return is not enough on its own: a run that worked also leaves genError equal to
        // exactly "Success". A query that finds no rows returns false and leaves an Info text
        // instead.
        Assert.True(q.RqExecute(), q.genError);
        Assert.Equal("Success", q.genError);
    }

    /// <summary>Creates one entity and returns its Id (the response's current record).</summary>
    private static string Create(QBFuncs q, string entity, params string[] fieldValues)
    {
        Assert.True(q.RqNew("create", entity), q.genError);
        Set(q, fieldValues);
        Execute(q);
        // After a create, the response's current record is the new entity, so its Id can be read
        // without calling RsOpenFirstRecord.
        return Get(q, "Id");
    }

    private static string Get(QBFuncs q, string field)
    {
        // RsGetFieldData reports the value's type through a ref string; callers that don't need
        // the type pass this throwaway.
        string type = "";
        return Get(q, field, ref type);
    }

    private static string Get(QBFuncs q, string field, ref string type)
    {
        // RsGetFieldData returns the marker "!!ERROR!!" instead of throwing when a field can't be
        // read, and this check turns that into a failure naming the field. An empty string is a
        // valid answer, such as an unset address city, and passes.
        string value = q.RsGetFieldData(field, ref type);
        Assert.True(value != "!!ERROR!!", field + ": " + q.genError);
        return value;
    }

    /// <summary>Runs a query built by RqSetFieldData; returns whether it found records.</summary>
    private static bool Query(QBFuncs q, string entity, params string[] fieldValues)
    {
        Assert.True(q.RqNew("query", entity), q.genError);
        Set(q, fieldValues);
        // Returned without an assertion because false is an expected outcome here: it is what a
        // query with no rows gives, together with an "Info 1: No results found" genError.
        return q.RqExecute();
    }

    /// <summary>Every record of the response, read with RsOpenFirstRecord / RsOpenNextRecord until END.</summary>
    private static string[] ReadAll(QBFuncs q, string field)
    {
        var values = new System.Collections.Generic.List<string>();
        // Rewinds to the first record, so ReadAll can run twice on the same response, as the
        // scripted run does for DisplayName and then Id.
        Assert.True(q.RsOpenFirstRecord(), q.genError);
        // atEndOfList turns true only after RsOpenNextRecord steps past the last record, and that
        // step still returns true. So the loop reads each record once and stops on the END
        // position, not on a false return.
        while (!q.atEndOfList)
        {
            values.Add(Get(q, field));
            Assert.True(q.RsOpenNextRecord(), q.genError);
        }
        return values.ToArray();
    }

    /// <summary>Runs a request that the service must refuse, and returns genError.</summary>
    private static string Refused(QBFuncs q)
    {
        // Only a failure raised by the service counts here: QBFuncs reports it as "An error
        // occurred during execution", a line break and "Exception " followed by the code. Local
        // checks such as the session check set other texts.
        Assert.False(q.RqExecute());
        Assert.StartsWith("An error occurred during execution\r\nException ", q.genError);
        // The whole text is returned so callers can search it for the code and, after a line
        // break, the detail and the failing field in parentheses.
        return q.genError;
    }

    /// <summary>
    /// Comparing as decimal ignores scale, so "130", "130.0" and "130.00" all equal 130m; the
    /// current culture is the one the tests expect RsGetFieldData to format amounts in.
    /// </summary>
    private static decimal Dec(string s) => decimal.Parse(s, CultureInfo.CurrentCulture);

    /// <summary>A company with one customer, vendor, employee, account and item to refer to.</summary>
    private class Company
    {
        /// <summary>
        /// The field initialiser runs before the constructor body, so the session exists when the
        /// constructor creates records through it. Each Company signs in to a company of its own.
        /// </summary>
        public readonly QBFuncs Q = Session();
        /// <summary>
        /// The Ids of the records that the transaction kinds point at through their Ref fields.
        /// </summary>
        public readonly string Customer, Vendor, Employee, Account, Item;

        public Company()
        {
            Customer = Create(Q, "Customer", "DisplayName", "Acme Ltd");
            Vendor = Create(Q, "Vendor", "DisplayName", "Paper Mill");
            // Employees are named by GivenName and FamilyName; the service derives DisplayName
            // from the two joined by one space.
            Employee = Create(Q, "Employee", "GivenName", "Ann", "FamilyName", "Lee");
            Account = Create(Q, "Account", "Name", "Sales", "AccountType", "Income");
            // The account is created first because the item points at it through
            // IncomeAccountRef::Value.
            Item = Create(Q, "Item", "Name", "Widget", "Type", "Service", "UnitPrice", "12.5", "IncomeAccountRef::Value", Account);
        }

        /// <summary>The fields a script sets to create a useful record of each kind RqNew accepts.</summary>
        public string[] Fields(string entity)
        {
            // Sales kinds point at the customer and purchase kinds at the vendor. Kinds not named
            // here fall to the default case, which gives them a Name.
            switch (entity)
            {
                case "Invoice": case "Estimate": case "SalesReceipt": case "CreditMemo": case "Payment":
                    // TxnDate is sent here but left out of the theory's equality check, because it
                    // reads back as a datetime rather than the text sent.
                    return new[] { "CustomerRef::Value", Customer, "TxnDate", "2024-03-01" };
                case "Bill": case "VendorCredit": case "PurchaseOrder":
                    return new[] { "VendorRef::Value", Vendor, "DocNumber", "V-1" };
                case "BillPayment": return new[] { "VendorRef::Value", Vendor, "PayType", "Check" };
                case "Purchase": return new[] { "AccountRef::Value", Account, "PaymentType", "Cash" };
                case "JournalEntry": return new[] { "DocNumber", "JE-1", "Adjustment", "true" };
                // TimeActivity names its employee with NameOf plus a bare EmployeeRef instead of a
                // "::Value" path. The theory's read-back check skips any field ending in Ref.
                case "TimeActivity": return new[] { "NameOf", "Employee", "EmployeeRef", Employee, "Hours", "3" };
                case "Customer": case "Vendor": return new[] { "DisplayName", "New " + entity };
                case "Employee": return new[] { "GivenName", "Bo", "FamilyName", "Ek" };
                case "Item": return new[] { "Name", "Gadget", "Type", "NonInventory" };
                case "Account": return new[] { "Name", "Bank 2", "AccountType", "Bank" };
                case "Term": return new[] { "Name", "Net 30", "DiscountPercent", "2" };
                case "Attachable": return new[] { "FileName", "scan.pdf" };
                case "CompanyInfo": return new[] { "CompanyName", "Our Co" };
                // Preferences is created with no fields, so the theory's first-field check after
                // the sparse update has nothing to compare and is skipped.
                case "Preferences": return new string[0];
                default: return new[] { "Name", "New " + entity };   // Class, Department, PaymentMethod, TaxCode, TaxRate
            }
        }

        /// <summary>A field left out at create time, set by the updates.</summary>
        public static string UpdateField(string entity)
        {
            // Each name is a field that Fields leaves out. The sparse update adds it, and the full
            // update, which resends only the Fields list, drops it again.
            switch (entity)
            {
                case "Customer": case "Vendor": case "Employee": return "CompanyName";
                case "Item": case "Account": case "TaxCode": case "TaxRate": return "Description";
                // Active and DueDays take typed values, so the theory sends "true" and "30" for
                // them and "changed" for every other field.
                case "Class": case "Department": return "Active";
                case "PaymentMethod": return "Type";
                case "Term": return "DueDays";
                case "Attachable": return "Note";
                case "CompanyInfo": return "LegalName";
                // null leaves the sparse update with only Id and SyncToken, and the theory then
                // skips the checks on the updated value.
                case "Preferences": return null;
                default: return "PrivateNote";   // every transaction
            }
        }
    }

    // ----- create, update (sparse and full), delete, void and query for each of the 26 kinds -----

    [Theory]
    [InlineData("Bill", true)] [InlineData("BillPayment", true)] [InlineData("CreditMemo", true)]
    [InlineData("Estimate", true)] [InlineData("Invoice", true)] [InlineData("JournalEntry", true)]
    [InlineData("Payment", true)] [InlineData("Purchase", true)] [InlineData("PurchaseOrder", true)]
    [InlineData("SalesReceipt", true)] [InlineData("TimeActivity", true)] [InlineData("VendorCredit", true)]
    [InlineData("Account", false)] [InlineData("Class", false)] [InlineData("Customer", false)]
    [InlineData("Department", false)] [InlineData("Employee", false)] [InlineData("Item", false)]
    [InlineData("PaymentMethod", false)] [InlineData("TaxCode", false)] [InlineData("TaxRate", false)]
    [InlineData("Term", false)] [InlineData("Vendor", false)] [InlineData("Attachable", false)]
    [InlineData("CompanyInfo", false)] [InlineData("Preferences", false)]
    public void EveryEntityKind_CreateQueryUpdateVoidDelete(string entity, bool isTransaction)
    {
        // Every InlineData row builds its own Company, so each kind runs against a company holding
        // only the five base records.
        var c = new Company();
        QBFuncs q = c.Q;
        string[] fields = c.Fields(entity);
        string update = Company.UpdateField(entity);
        string value = update == "Active" ? "true" : update == "DueDays" ? "30" : "changed";

        string id = Create(q, entity, fields);
        // A new record starts at SyncToken 0, and each update or void that goes through adds one.
        // Here that runs 0, 1 after the sparse update, 2 after the full update and 3 after a void.
        Assert.Equal("0", Get(q, "SyncToken"));
        // The response root is named after the entity and carries attributes, hence the space
        // after the name.
        Assert.StartsWith("<?xml version=\"1.0\"?><" + entity + " ", q.SGetXML("response"));
        // Only plain fields are compared. "::" paths and Ref fields read back in other forms, and
        // TxnDate reads back as a datetime.
        for (int i = 0; i < fields.Length; i += 2)
            if (!fields[i].Contains("::") && !fields[i].EndsWith("Ref") && fields[i] != "TxnDate")
                Assert.Equal(fields[i + 1], Get(q, fields[i]));

        // query by Id
        Assert.True(Query(q, entity, "Id", id), q.genError);
        Assert.Equal(new[] { id }, ReadAll(q, "Id"));

        // sparse update: only the field sent changes
        Assert.True(q.RqNew("update", entity));
        // Update is sparse unless SparseUpdate is set to false, so only Id, SyncToken and the one
        // new field are sent.
        Set(q, "Id", id, "SyncToken", "0");
        if (update != null) Set(q, update, value);
        Execute(q);
        Assert.Equal("1", Get(q, "SyncToken"));
        if (update != null) Assert.Equal(value, Get(q, update));
        // The first field from create still holding its value shows that fields not sent survived.
        // The check is skipped when that field is a path or a reference, or when there are no
        // fields.
        if (fields.Length > 0 && !fields[0].Contains("::") && !fields[0].EndsWith("Ref"))
            Assert.Equal(fields[1], Get(q, fields[0]));

        // full update: what is not sent is gone
        Assert.True(q.RqNew("update", entity));
        // SparseUpdate false makes a full update: the record becomes exactly what is sent, so the
        // field added by the sparse update is gone afterwards.
        Set(q, "SparseUpdate", "false", "Id", id, "SyncToken", "1");
        Set(q, fields);
        Execute(q);
        Assert.Equal("2", Get(q, "SyncToken"));
        // NotEqual instead of an empty check, because a dropped field may read back as empty or as
        // a default.
        if (update != null) Assert.NotEqual(value, Get(q, update));

        // void: transactions only
        Assert.True(q.RqNew("void", entity));
        Set(q, "Id", id, "SyncToken", "2");
        if (isTransaction)
        {
            // Voiding a transaction keeps the record but zeroes its amounts, so TotalAmt reads 0
            // and the token goes from 2 to 3.
            Execute(q);
            Assert.Equal("3", Get(q, "SyncToken"));
            Assert.Equal(0m, Dec(Get(q, "TotalAmt")));
        }
        else
            Assert.Contains("Exception 500: Unsupported operation", Refused(q));

        // delete
        Assert.True(q.RqNew("delete", entity));
        Set(q, "Id", id, "SyncToken", isTransaction ? "3" : "2");
        Execute(q);
        // The delete response still holds the deleted record, so its Id can be read back.
        Assert.Equal(id, Get(q, "Id"));
        // A query for the deleted Id finds nothing, which gives false and the Info text instead of
        // an error.
        Assert.False(Query(q, entity, "Id", id));
        Assert.Contains("Info 1: No results found", q.genError);
    }

    [Fact]
    public void RqNew_RefusesUnknownOperationAndEntity_AndIdOnCreate()
    {
        QBFuncs q = Session();
        // Each refusal below happens before anything is executed and sets a negative code: -500
        // for an operation RqNew doesn't know, -501 for an unknown entity, -503 for setting Id on
        // a create, and -990 for a field the entity lacks.
        Assert.False(q.RqNew("merge", "Customer"));
        Assert.Contains("-500", q.genError);
        Assert.False(q.RqNew("create", "Widget"));
        Assert.Contains("-501", q.genError);
        Assert.True(q.RqNew("create", "Customer"));
        // The service assigns Id, so a create may not set it, though "create" and "Customer" were
        // both accepted.
        Assert.False(q.RqSetFieldData("Id", "7"));
        Assert.Contains("-503", q.genError);
        Assert.False(q.RqSetFieldData("NoSuchField", "x"));
        Assert.Contains("Error setting the field data\r\nException -990", q.genError);
    }

    // ----- query -----

    [Fact]
    public void Query_FiltersPathsQuotesPagingAndQueryString()
    {
        QBFuncs q = Session();
        // Queries return rows in creation order, and the ReadAll comparisons below rely on that
        // order.
        Create(q, "Customer", "DisplayName", "O'Brien", "BillAddr::City", "Leeds");
        Create(q, "Customer", "DisplayName", "Smith", "BillAddr::City", "Leeds");
        Create(q, "Customer", "DisplayName", "Jones", "BillAddr::City", "York");
        Create(q, "Customer", "DisplayName", "Brown", "BillAddr::City", "Leeds");

        // WHERE ... AND with a "::" path and an escaped quote
        Assert.True(Query(q, "Customer", "DisplayName", "O'Brien", "BillAddr::City", "Leeds"), q.genError);
        Assert.Equal(new[] { "O'Brien" }, ReadAll(q, "DisplayName"));
        // The built statement shows how the filters are written: a "::" path becomes a dot, a
        // single quote in a value is escaped with a backslash, filters are joined with AND, and
        // the paging clause follows.
        Assert.Equal(@"<?xml version=""1.0""?><string>Select * from Customer WHERE DisplayName = 'O\'Brien' AND BillAddr.City = 'Leeds' STARTPOSITION 1 MAXRESULTS 4</string>",
            q.SGetXML("request"));

        Assert.True(Query(q, "Customer", "BillAddr::City", "Leeds"));
        Assert.Equal(new[] { "O'Brien", "Smith", "Brown" }, ReadAll(q, "DisplayName"));

        // StartPosition is 1-based, MaxResults caps the rows
        Assert.True(Query(q, "Customer", "BillAddr::City", "Leeds", "StartPosition", "2", "MaxResults", "1"));
        Assert.Equal(new[] { "Smith" }, ReadAll(q, "DisplayName"));

        // a whole query, keywords in any case; "::" becomes "."
        Assert.True(Query(q, "Customer", "QueryString", "select * FROM Customer where BillAddr::City = 'york'"));
        Assert.Equal(new[] { "Jones" }, ReadAll(q, "DisplayName"));

        // a filter whose name is inside an earlier value still counts
        Create(q, "Customer", "DisplayName", "Active Sports", "Active", "false");
        Assert.False(Query(q, "Customer", "DisplayName", "Active Sports", "Active", "true"));

        // nothing found is an informational warning
        Assert.False(Query(q, "Customer", "DisplayName", "Nobody"));
        Assert.Contains("Info 1: No results found", q.genError);

        // a field the entity does not have
        Assert.False(Query(q, "Customer", "QueryString", "Select * from Customer WHERE Colour = 'red'"));
        // A field the entity lacks is refused by the service with 4001, not by RqSetFieldData,
        // because it arrives inside QueryString.
        Assert.Contains("Exception 4001: Unknown query field", q.genError);
    }

    [Fact]
    public void Query_SelectCount_And_RqGetCountForEntity()
    {
        QBFuncs q = Session();
        // An empty but known entity counts 0; -1 is kept for entities RqNew doesn't know.
        Assert.Equal(0, q.RqGetCountForEntity("Customer"));
        foreach (string name in new[] { "A", "B", "C" })
            Create(q, "Customer", "DisplayName", name, "Active", name == "B" ? "false" : "true");
        Create(q, "Vendor", "DisplayName", "V");

        // Entity names are matched without regard to case.
        Assert.Equal(3, q.RqGetCountForEntity("customer"));
        Assert.Equal(1, q.RqGetCountForEntity("VENDOR"));
        Assert.Equal(0, q.RqGetCountForEntity("Invoice"));
        Assert.Equal(-1, q.RqGetCountForEntity("Widget"));
        Assert.Contains("-501", q.genError);

        // One of the three customers was created inactive, so the count of active ones is 2. The
        // count comes back as a field named countresult, read here in either case.
        Assert.True(Query(q, "Customer", "QueryString", "select count(*) from Customer WHERE Active = 'true'"), q.genError);
        Assert.Equal("2", Get(q, "countresult"));
        // MaxResults caps the rows returned, not what count(*) reports, so all 3 customers are
        // still counted.
        Assert.True(Query(q, "Customer", "QueryString", "select count(*) from Customer", "MaxResults", "1"), q.genError);
        Assert.Equal("3", Get(q, "CountResult"));
    }

    // ----- related records on the request -----

    [Fact]
    public void RqAddRelatedRecord_InvoiceLinesAddressCustomFieldAndLinkedTxn()
    {
        var c = new Company();
        QBFuncs q = c.Q;
        Assert.True(q.RqNew("create", "Invoice"));
        Set(q, "CustomerRef::Value", c.Customer, "DocNumber", "INV-1", "TxnDate", "2024-03-01");
        Assert.False(q.RqAddRelatedRecord("SalesItemLineDetail"));   // a detail needs its Line first
        Assert.Contains("-508", q.genError);
        // The request is built as a stack of open records: each pass opens a Line, opens a
        // SalesItemLineDetail under it, and closes both, inner first, before the next Line.
        foreach (var (qty, price) in new[] { ("2", "12.5"), ("1", "100") })
        {
            Assert.True(q.RqAddRelatedRecord("Line"), q.genError);
            // Amount is quantity times price: 2 × 12.5 = 25 and 1 × 100 = 100. The price is parsed
            // with the invariant culture, while the product is formatted with the current one.
            Set(q, "Amount", (decimal.Parse(qty) * decimal.Parse(price, CultureInfo.InvariantCulture)).ToString(), "Description", "Widgets");
            Assert.True(q.RqAddRelatedRecord("SalesItemLineDetail"), q.genError);
            Set(q, "ItemRef::Value", c.Item, "Qty", qty, "UnitPrice", price);
            Assert.True(q.RqCloseRelatedRecord(), q.genError);
            Assert.True(q.RqCloseRelatedRecord(), q.genError);
        }
        Assert.True(q.RqAddRelatedRecord("Line"), q.genError);   // a line with no detail under it
        Set(q, "Amount", "5", "Description", "Delivery");
        Assert.True(q.RqCloseRelatedRecord(), q.genError);
        // BillAddr and CustomField are opened one level under the invoice with the same calls as
        // lines.
        Assert.True(q.RqAddRelatedRecord("BillAddr"), q.genError);
        Set(q, "Line1", "1 High St", "City", "Leeds", "PostalCode", "LS1");
        Assert.True(q.RqCloseRelatedRecord(), q.genError);
        Assert.True(q.RqAddRelatedRecord("CustomField"), q.genError);
        Set(q, "DefinitionId", "1", "Name", "Crew", "Type", "StringType", "StringValue", "Blue");
        Assert.True(q.RqCloseRelatedRecord(), q.genError);
        // Closing with nothing open is refused with -509.
        Assert.False(q.RqCloseRelatedRecord());   // back at the invoice: nothing open
        Assert.Contains("-509", q.genError);
        string request = q.SGetXML("request");
        // ItemRef set through the "::Value" path is written as the reference element's inner text
        // in the request XML.
        Assert.Contains("<SalesItemLineDetail><ItemRef>" + c.Item + "</ItemRef><Qty>2</Qty><UnitPrice>12.5</UnitPrice></SalesItemLineDetail>", request);
        Execute(q);

        string invoice = Get(q, "Id");
        // The total is the sum of the line amounts: 25 + 100 + 5 = 130.
        Assert.Equal(130m, Dec(Get(q, "TotalAmt")));
        Assert.Equal("Leeds", Get(q, "BillAddr::City"));
        Assert.Equal("Blue", Get(q, "CustomField::StringValue"));
        Assert.Equal("Crew", Get(q, "CustomField::Name"));

        // a payment linked to the invoice
        Assert.True(q.RqNew("create", "Payment"));
        Set(q, "CustomerRef::Value", c.Customer, "UnappliedAmt", "0");
        // LinkedTxn is opened under the Line after its PaymentLineDetail is closed, so it belongs
        // to the line. The third close returns to the payment.
        Assert.True(q.RqAddRelatedRecord("Line"));
        Set(q, "Amount", "125");
        Assert.True(q.RqAddRelatedRecord("PaymentLineDetail"));
        Assert.True(q.RqCloseRelatedRecord());
        Assert.True(q.RqAddRelatedRecord("LinkedTxn"), q.genError);
        Set(q, "TxnId", invoice, "TxnType", "Invoice");
        Assert.True(q.RqCloseRelatedRecord(), q.genError);
        Assert.True(q.RqCloseRelatedRecord(), q.genError);
        Execute(q);
        // After the create, the payment is current, so the link is read by path from its first
        // Line.
        Assert.True(q.RsOpenFirstRelatedRecord("Line"), q.genError);
        Assert.Equal(invoice, Get(q, "LinkedTxn::TxnId"));
        Assert.Equal("Invoice", Get(q, "LinkedTxn::TxnType"));

        // the link and a custom field set through nested names, into new and filled arrays
        Assert.True(q.RqNew("create", "Payment"));
        // No record is opened here. TxnId starts a LinkedTxn entry on the payment, and TxnType
        // lands in that same entry rather than a second one, as the reads below show.
        Set(q, "CustomerRef::Value", c.Customer, "LinkedTxn::TxnId", invoice, "LinkedTxn::TxnType", "Invoice", "CustomField::Name", "Ref");
        Execute(q);
        Assert.Equal(invoice, Get(q, "LinkedTxn::TxnId"));
        Assert.Equal("Invoice", Get(q, "LinkedTxn::TxnType"));
        Assert.Equal("Ref", Get(q, "CustomField::Name"));
    }

    [Fact]
    public void RqAddRelatedRecord_BillPaymentCheckPayment()
    {
        var c = new Company();
        QBFuncs q = c.Q;
        string bank = Create(q, "Account", "Name", "Bank", "AccountType", "Bank");
        Assert.True(q.RqNew("create", "BillPayment"));
        Set(q, "VendorRef::Value", c.Vendor, "PayType", "Check");
        // CheckPayment is opened directly under the BillPayment, with no Line between them.
        Assert.True(q.RqAddRelatedRecord("CheckPayment"), q.genError);
        Set(q, "BankAccountRef::Value", bank);
        Assert.True(q.RqCloseRelatedRecord(), q.genError);
        // In the request, the CheckPayment element is followed by an empty BillPaymentEx element.
        Assert.Contains("<CheckPayment><BankAccountRef>" + bank + "</BankAccountRef></CheckPayment><BillPaymentEx />", q.SGetXML("request"));
        Execute(q);
        Assert.True(q.RsOpenFirstRelatedRecord("CheckPayment"), q.genError);
        // Read without "::Value", a reference field gives the reference's value.
        Assert.Equal(bank, Get(q, "BankAccountRef"));
    }

    // ----- reading the response -----

    [Fact]
    public void RsOpenFirstAndNextRecord_EndAfterTheLast()
    {
        QBFuncs q = Session();
        // Before any RqExecute there is no response to walk, which is refused with -504.
        Assert.False(q.RsOpenFirstRecord());
        Assert.Contains("-504", q.genError);
        foreach (string name in new[] { "A", "B", "C" }) Create(q, "Vendor", "DisplayName", name);
        // A query with no filters returns every vendor in the company.
        Assert.True(Query(q, "Vendor"));
        Assert.True(q.RsOpenFirstRecord());
        Assert.Equal("A", Get(q, "DisplayName"));
        Assert.True(q.RsOpenNextRecord());
        Assert.Equal("B", Get(q, "DisplayName"));
        Assert.True(q.RsOpenNextRecord());
        Assert.Equal("C", Get(q, "DisplayName"));
        Assert.False(q.atEndOfList);
        // Stepping past the third record still succeeds and leaves the cursor on END.
        Assert.True(q.RsOpenNextRecord());
        Assert.True(q.atEndOfList);   // END
        // RsOpenFirstRecord rewinds from END and clears atEndOfList.
        Assert.True(q.RsOpenFirstRecord());
        Assert.False(q.atEndOfList);
        Assert.Equal("A", Get(q, "DisplayName"));
    }

    [Fact]
    public void RsGetFieldData_EachKindOfValue()
    {
        var c = new Company();
        QBFuncs q = c.Q;
        string type;
        // The inner Create for the Term runs first, while the arguments are evaluated. Its Id
        // becomes the customer's SalesTermRef, and the outer Create then leaves the customer on
        // the response.
        Create(q, "Customer", "DisplayName", "Kim", "PrimaryPhone", "555-0100", "PrimaryEmailAddr", "kim@example.com",
            "WebAddr", "http://kim.example", "BillAddr::City", "Hull", "Job", "true", "JobInfo::Description", "Fit-out",
            "JobInfo::StartDate", "2024-05-06", "ParentRef::Value", c.Customer, "SalesTermRef", Create(q, "Term", "Name", "Net 15", "DueDays", "15"));
        // After a query, the first match is already current without calling RsOpenFirstRecord.
        Assert.True(Query(q, "Customer", "DisplayName", "Kim"));
        type = ""; Assert.Equal("Kim", Get(q, "DisplayName", ref type)); Assert.Equal("string", type);
        Assert.Equal("555-0100", Get(q, "PrimaryPhone"));
        Assert.Equal("kim@example.com", Get(q, "PrimaryEmailAddr"));
        Assert.Equal("http://kim.example", Get(q, "WebAddr"));
        Assert.Equal("Hull", Get(q, "BillAddr::City"));
        Assert.Equal("true", Get(q, "Job"));
        Assert.Equal("Fit-out", Get(q, "JobInfo::Description"));
        // Dates are compared after DateTime.Parse, because the text form depends on culture; the
        // reported type is "datetime".
        type = ""; Assert.Equal(new DateTime(2024, 5, 6), DateTime.Parse(Get(q, "JobInfo::StartDate", ref type))); Assert.Equal("datetime", type);
        // A reference reads the same whether asked for by its name or by its "::Value" path.
        Assert.Equal(c.Customer, Get(q, "ParentRef"));
        Assert.Equal(c.Customer, Get(q, "ParentRef::Value"));
        Assert.NotEqual("", Get(q, "SalesTermRef"));   // a choice held in AnyIntuitObject
        Assert.Equal("", Get(q, "ShipAddr::City"));    // no address: empty

        Assert.True(Query(q, "Term", "Name", "Net 15"));
        // A field the entity lacks gives "!!ERROR!!" with -502, unlike an unset field, which reads
        // as empty.
        Assert.Equal("!!ERROR!!", q.RsGetFieldData("Colour", ref type));
        Assert.Contains("-502", q.genError);
        type = ""; Assert.Equal("15", Get(q, "DueDays", ref type)); Assert.Equal("int", type);

        // The invoice has no lines, so its TotalAmt is 0, reported with type "decimal".
        Create(q, "Invoice", "CustomerRef::Value", c.Customer, "TxnDate", "2024-03-01", "DueDate", "2024-03-31");
        type = ""; Assert.Equal(new DateTime(2024, 3, 1), DateTime.Parse(Get(q, "TxnDate", ref type))); Assert.Equal("datetime", type);
        type = ""; Assert.Equal(0m, Dec(Get(q, "TotalAmt", ref type))); Assert.Equal("decimal", type);
        Assert.Equal(c.Customer, Get(q, "CustomerRef"));
    }

    [Fact]
    public void RsRelatedRecords_WalkAnInvoicesLines()
    {
        var c = new Company();
        QBFuncs q = c.Q;
        Assert.True(q.RqNew("create", "Invoice"));
        Set(q, "CustomerRef::Value", c.Customer);
        foreach (string amount in new[] { "10", "20", "30" })
        {
            Assert.True(q.RqAddRelatedRecord("Line"));
            // LineNum is given the same number as the amount, so each line can be told apart.
            Set(q, "Amount", amount, "LineNum", amount);
            Assert.True(q.RqAddRelatedRecord("SalesItemLineDetail"));
            Set(q, "ItemRef::Value", c.Item, "Qty", "1", "UnitPrice", amount);
            Assert.True(q.RqCloseRelatedRecord());
            Assert.True(q.RqCloseRelatedRecord());
        }
        Execute(q);

        // RsOpenFirstRecord also works on a create response, positioning on its single record.
        Assert.True(q.RsOpenFirstRecord(), q.genError);
        // Related cursors nest and share atEndOfList with the record cursor.
        // RsOpenFirstRelatedRecord descends into a child list, and RsCloseRelatedRecord returns to
        // the parent at the place it left.
        Assert.True(q.RsOpenFirstRelatedRecord("Line"), q.genError);
        var amounts = new System.Collections.Generic.List<decimal>();
        while (!q.atEndOfList)
        {
            amounts.Add(Dec(Get(q, "Amount")));
            // DetailType was never sent; it comes back naming the kind of detail the line holds.
            Assert.Equal("SalesItemLineDetail", Get(q, "DetailType"));
            Assert.True(q.RsOpenFirstRelatedRecord("SalesItemLineDetail"), q.genError);
            Assert.Equal(c.Item, Get(q, "ItemRef"));
            Assert.Equal(amounts.Last(), Dec(Get(q, "UnitPrice")));
            Assert.True(q.RsOpenNextRelatedRecord(), q.genError);   // a line has one detail
            Assert.True(q.atEndOfList);
            // Closing the detail list returns to the same line, so its Amount still matches the
            // one just read.
            Assert.True(q.RsCloseRelatedRecord(), q.genError);
            Assert.Equal(amounts.Last(), Dec(Get(q, "Amount")));   // back on the same line
            // Moves to the next line; stepping past the third line sets atEndOfList and ends the
            // loop.
            Assert.True(q.RsOpenNextRelatedRecord(), q.genError);
        }
        Assert.Equal(new[] { 10m, 20m, 30m }, amounts);
        Assert.True(q.RsCloseRelatedRecord());
        // The invoice total is 10 + 20 + 30 = 60.
        Assert.Equal(60m, Dec(Get(q, "TotalAmt")));   // back on the invoice
        // A child list the record doesn't have is refused with -506.
        Assert.False(q.RsOpenFirstRelatedRecord("LinkedTxn"));
        Assert.Contains("-506", q.genError);
    }

    // ----- XML of the request and the response -----

    [Fact]
    public void SGetXML_EntityListAndErrorResponse()
    {
        QBFuncs q = Session();
        Assert.True(q.RqNew("create", "Customer"));
        Set(q, "DisplayName", "Ann & Co", "Balance", "5");
        string request = q.SGetXML("request");
        Assert.StartsWith("<?xml version=\"1.0\"?><Customer ", request);
        // Values are XML-escaped in the request (& becomes &amp;), and fields appear in the order
        // they were set.
        Assert.EndsWith("><DisplayName>Ann &amp; Co</DisplayName><Balance>5</Balance></Customer>", request);
        Execute(q);
        string one = q.SGetXML("response");
        Assert.StartsWith("<?xml version=\"1.0\"?><Customer ", one);
        // In a new company the first record gets Id 1 and SyncToken 0.
        Assert.Contains("<Id>1</Id><SyncToken>0</SyncToken>", one);

        Create(q, "Customer", "DisplayName", "Bob");
        Assert.True(Query(q, "Customer"));
        string list = q.SGetXML("response");
        // A response holding several records is serialised as a list root instead of an entity
        // root.
        Assert.StartsWith("<?xml version=\"1.0\"?><ArrayOfAnyType ", list);
        Assert.Contains("<DisplayName>Ann &amp; Co</DisplayName>", list);
        Assert.Contains("<DisplayName>Bob</DisplayName>", list);

        Assert.True(q.RqNew("create", "Customer"));
        // This name differs from the earlier one only in case and is still a duplicate, so name
        // matching ignores case.
        Set(q, "DisplayName", "bob");
        Refused(q);
        // After a refusal, the response XML is the serialised exception, declared as UTF-16, with
        // the element that failed named in the inner exception.
        Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-16\"?><exception><message>Duplicate name</message><source>Intuit.Ipp</source>"
            + "<innerException><message>Duplicate name</message><source>Intuit.Ipp</source><element>DisplayName</element></innerException></exception>",
            q.SGetXML("response"));
        // SGetXML accepts only "request" and "response"; any other kind gives "!!ERROR!!" and -3.
        Assert.Equal("!!ERROR!!", q.SGetXML("answer"));
        Assert.Contains("-3", q.genError);
    }

    // ----- the service's rules, as the error text QBFuncs sets -----

    [Fact]
    public void Rules_RequiredFieldsAndDuplicateNames()
    {
        QBFuncs q = Session();
        Assert.True(q.RqNew("create", "Customer"));
        Set(q, "CompanyName", "No Name Ltd");
        // CompanyName alone doesn't name a customer; the refusal names the missing field in
        // parentheses.
        Assert.Contains("Exception 2020: Required field missing\r\nThe request has no DisplayName (DisplayName)", Refused(q));

        Assert.True(q.RqNew("create", "Invoice"));
        Set(q, "DocNumber", "1");
        Assert.Contains("Exception 2020: Required field missing", Refused(q));
        Assert.Contains("(CustomerRef)", q.genError);

        Assert.True(q.RqNew("create", "Item"));
        // An Item with no fields at all is refused for its missing Name.
        Assert.Contains("(Name)", Refused(q));

        // people are named by DisplayName, or by given and family name
        Create(q, "Employee", "GivenName", "Ann", "FamilyName", "Lee");
        // DisplayName was derived from the given and family names joined by one space.
        Assert.Equal("Ann Lee", Get(q, "DisplayName"));
        Assert.True(q.RqNew("create", "Customer"));
        // Customers, vendors and employees share one set of names, compared without case, so this
        // customer clashes with the employee.
        Set(q, "DisplayName", "ann lee");   // customers, vendors and employees share names
        Assert.Contains("Exception 6240: Duplicate name", Refused(q));
        Create(q, "Class", "Name", "North");
        Assert.True(q.RqNew("create", "Class"));
        Set(q, "Name", "North");
        Assert.Contains("Exception 6240: Duplicate name", Refused(q));
        Assert.Contains("(Name)", q.genError);
        // The refused duplicate was not stored, so the count stays at 1.
        Assert.Equal(1, q.RqGetCountForEntity("Class"));
    }

    [Fact]
    public void Rules_StaleSyncTokenUnknownIdBadReferenceAndVoidOfANonTransaction()
    {
        var c = new Company();
        QBFuncs q = c.Q;

        // a full update is for its own request: the next update is sparse again
        Assert.True(q.RqNew("update", "Vendor"));
        Set(q, "SparseUpdate", "false", "Id", c.Vendor, "SyncToken", "0", "DisplayName", "Paper Mill");
        Execute(q);
        Assert.True(q.RqNew("update", "Customer"));
        Set(q, "Id", c.Customer, "SyncToken", "0", "CompanyName", "Acme");
        // This sparse update moves the customer's token from 0 to 1 and sets its CompanyName.
        Execute(q);
        Assert.True(q.RqNew("update", "Customer"));
        Set(q, "Id", c.Customer, "SyncToken", "0", "CompanyName", "Acme 2");
        // Token 0 is now stale, so the request is refused with 5010, naming SyncToken.
        Assert.Contains("Exception 5010: Stale object", Refused(q));
        Assert.Contains("(SyncToken)", q.genError);

        Assert.True(q.RqNew("delete", "Customer"));
        Set(q, "Id", "999", "SyncToken", "0");
        Assert.Contains("Exception 610: Object not found", Refused(q));
        Assert.True(q.RqNew("update", "Vendor"));
        Set(q, "Id", c.Customer, "SyncToken", "1");   // a customer's Id is no vendor's
        // Ids are looked up within the requested entity, so a customer's Id is not found as a
        // vendor.
        Assert.Contains("Exception 610: Object not found", Refused(q));

        Assert.True(q.RqNew("create", "Invoice"));
        Set(q, "CustomerRef::Value", c.Vendor);
        // A reference to the wrong kind of record is refused with 2500, naming the reference
        // field.
        Assert.Contains("Exception 2500: Invalid reference", Refused(q));
        Assert.Contains("(CustomerRef)", q.genError);
        Assert.True(q.RqNew("create", "Invoice"));
        Set(q, "CustomerRef::Value", c.Customer);
        Assert.True(q.RqAddRelatedRecord("Line"));
        Set(q, "Amount", "1");
        Assert.True(q.RqAddRelatedRecord("SalesItemLineDetail"));
        Set(q, "ItemRef::Value", "404");
        Assert.True(q.RqCloseRelatedRecord());
        Assert.True(q.RqCloseRelatedRecord());
        // An unknown reference inside a line detail is also refused, naming ItemRef.
        Assert.Contains("(ItemRef)", Refused(q));

        Assert.True(q.RqNew("void", "Customer"));
        Set(q, "Id", c.Customer, "SyncToken", "1");
        Assert.Contains("Exception 500: Unsupported operation\r\nVoid is for transactions only, not for Customer", Refused(q));

        // None of the refused requests changed anything: there are no invoices, and the customer
        // keeps the CompanyName and token 1 from its one update that went through.
        Assert.Equal(0, q.RqGetCountForEntity("Invoice"));
        Assert.True(Query(q, "Customer", "Id", c.Customer));
        Assert.Equal("Acme", Get(q, "CompanyName"));
        Assert.Equal("1", Get(q, "SyncToken"));
    }

    [Fact]
    public void RqExecute_NeedsASession_AndCompaniesAreApart()
    {
        var q = new QBFuncs();
        // Without a begun session, RqNew still builds the request, but RqExecute refuses with
        // -1001.
        q.sessionBegun = false;
        Assert.True(q.RqNew("create", "Customer"));
        Assert.False(q.RqExecute());
        Assert.Contains("-1001", q.genError);

        QBFuncs a = Session();
        Create(a, "Customer", "DisplayName", "Only in A");
        Assert.Equal(1, a.RqGetCountForEntity("Customer"));
        QBFuncs b = Session();   // another company
        // A second session has a different company, so the customer made through the first one is
        // not counted here.
        Assert.Equal(0, b.RqGetCountForEntity("Customer"));
    }

    // ----- a scripted run: create, query, update, void, delete -----

    [Fact]
    public void ScriptedRun_TwoCustomersAnInvoiceQueryUpdateVoidDelete()
    {
        QBFuncs q = Session();
        string account = Create(q, "Account", "Name", "Sales", "AccountType", "Income");
        string item = Create(q, "Item", "Name", "Consulting", "Type", "Service", "UnitPrice", "150", "IncomeAccountRef::Value", account);
        string first = Create(q, "Customer", "DisplayName", "Northwind", "PrimaryEmailAddr", "ap@northwind.example", "BillAddr::City", "Leeds");
        string second = Create(q, "Customer", "DisplayName", "Contoso", "BillAddr::City", "York");
        Assert.NotEqual(first, second);

        // an invoice with two lines
        Assert.True(q.RqNew("create", "Invoice"));
        Set(q, "CustomerRef::Value", first, "DocNumber", "1001", "TxnDate", "2024-04-01");
        foreach (var (qty, desc) in new[] { ("2", "Design"), ("3", "Build") })
        {
            Assert.True(q.RqAddRelatedRecord("Line"));
            // Line amounts are 150 × 2 = 300 and 150 × 3 = 450.
            Set(q, "Amount", (150 * int.Parse(qty)).ToString(), "Description", desc);
            Assert.True(q.RqAddRelatedRecord("SalesItemLineDetail"));
            Set(q, "ItemRef::Value", item, "Qty", qty, "UnitPrice", "150");
            Assert.True(q.RqCloseRelatedRecord());
            Assert.True(q.RqCloseRelatedRecord());
        }
        Execute(q);
        string invoice = Get(q, "Id");
        Assert.Equal("0", Get(q, "SyncToken"));
        // The total is 300 + 450 = 750.
        Assert.Equal(750m, Dec(Get(q, "TotalAmt")));

        // query: the customers in Leeds, and the invoice by its customer
        Assert.True(Query(q, "Customer", "BillAddr::City", "Leeds"));
        Assert.Equal(new[] { "Northwind" }, ReadAll(q, "DisplayName"));
        // The invoice filter names CustomerRef without "::Value".
        Assert.True(Query(q, "Invoice", "CustomerRef", first, "DocNumber", "1001"));
        Assert.Equal(new[] { invoice }, ReadAll(q, "Id"));
        // ReadAll left the cursor on END, so RsOpenFirstRecord rewinds before descending into the
        // lines.
        Assert.True(q.RsOpenFirstRecord());
        Assert.True(q.RsOpenFirstRelatedRecord("Line"));
        Assert.Equal("Design", Get(q, "Description"));
        Assert.True(q.RsOpenNextRelatedRecord());
        Assert.Equal("Build", Get(q, "Description"));
        Assert.Equal(450m, Dec(Get(q, "Amount")));
        Assert.True(q.RsOpenNextRelatedRecord());
        Assert.True(q.atEndOfList);
        Assert.True(q.RsCloseRelatedRecord());

        // update: move the invoice to the second customer (sparse: lines and total stay)
        Assert.True(q.RqNew("update", "Invoice"));
        // The update is sparse, so the lines are kept and the total stays 750 while the customer
        // and PrivateNote change.
        Set(q, "Id", invoice, "SyncToken", "0", "CustomerRef::Value", second, "PrivateNote", "moved");
        Execute(q);
        Assert.Equal("1", Get(q, "SyncToken"));
        Assert.Equal(second, Get(q, "CustomerRef"));
        Assert.Equal(750m, Dec(Get(q, "TotalAmt")));
        // After the move, the first customer has no invoice left.
        Assert.False(Query(q, "Invoice", "CustomerRef", first));
        Assert.True(Query(q, "Invoice", "CustomerRef", second));
        Assert.Equal(new[] { "moved" }, ReadAll(q, "PrivateNote"));

        // void: the invoice stays, its amounts become 0
        Assert.True(q.RqNew("void", "Invoice"));
        Set(q, "Id", invoice, "SyncToken", "1");
        // A void keeps the lines and their descriptions but zeroes the amounts, and it moves the
        // token from 1 to 2.
        Execute(q);
        Assert.Equal("2", Get(q, "SyncToken"));
        Assert.Equal(0m, Dec(Get(q, "TotalAmt")));
        Assert.True(q.RsOpenFirstRelatedRecord("Line"));
        Assert.Equal(0m, Dec(Get(q, "Amount")));
        Assert.Equal("Design", Get(q, "Description"));

        // delete the invoice, then the first customer
        Assert.True(q.RqNew("delete", "Invoice"));
        Set(q, "Id", invoice, "SyncToken", "2");
        Execute(q);
        Assert.Equal(0, q.RqGetCountForEntity("Invoice"));
        Assert.True(q.RqNew("delete", "Customer"));
        // This customer was never updated, so its token is still 0. Its invoice was deleted first.
        Set(q, "Id", first, "SyncToken", "0");
        Execute(q);
        // The delete response still holds the deleted customer.
        Assert.Equal("Northwind", Get(q, "DisplayName"));

        Assert.True(Query(q, "Customer"));
        Assert.Equal(new[] { "Contoso" }, ReadAll(q, "DisplayName"));
        // ReadAll rewinds each time, so the same response can be read twice.
        Assert.Equal(new[] { second }, ReadAll(q, "Id"));
        // Deleting the invoice and the customer left the item in place.
        Assert.Equal(1, q.RqGetCountForEntity("Item"));
    }
}
