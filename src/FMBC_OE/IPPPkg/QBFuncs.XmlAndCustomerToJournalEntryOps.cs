/*
 * Turns objects, object arrays and exception trees into XML strings, and runs create, delete,
 * update, query and void calls through the Intuit IPP DataService and QueryService for customers,
 * invoices, bills, bill payments, credit memos, estimates and journal entries. Each Execute...Op
 * method reads the shared fields op and m_currentEntity, sends the entity through dService or
 * through a QueryService built on context, and writes the service's answer back into
 * m_currentEntity. Queries also copy their rows into m_RsEntities and expose the first row as
 * m_currentEntity. Null or empty results are reported through SetError into genError with a false
 * return, while thrown exceptions pass up unchanged.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.XPath;
using System.Web;

using Intuit.Ipp.Core;
using Intuit.Ipp.Data;
using Intuit.Ipp.DataService;
using Intuit.Ipp.QueryFilter;
using Intuit.Ipp.Security;
using Intuit.Ipp.LinqExtender;
using Intuit.Ipp.Exception;

namespace FMBC_OE.IPPPkg
{
    public partial class QBFuncs
    {
        #region Helper Functions
        /// <summary>
        /// Creates XML from object
        /// </summary>
        private string CreateXML(Type type, object anObj)
        {
            try
            {
                // Only types whose immediate base class is Exception, IdsException or
                // ValidationException take the hand-written exception path; every other type,
                // including a class two levels below Exception, goes to XmlSerializer.
                if (type.BaseType == typeof(Exception) || type.BaseType == typeof(IdsException) || type.BaseType == typeof(ValidationException))
                {
                    // XmlSerializer cannot serialize Exception types, whose Data property is an
                    // IDictionary, so these are written element by element instead.
                    return CreateXMLFromException(anObj);
                }

                XmlDocument doc = new XmlDocument();
                // The serializer is built for the declared type, so anObj must be that type or one
                // the serializer already knows; an undeclared derived type makes Serialize throw
                // InvalidOperationException.
                XmlSerializer serializer = new XmlSerializer(type);
                if (anObj.GetType().BaseType == typeof(string))
                {
                    anObj = HttpUtility.UrlEncodeUnicode((string)anObj);
                }
                using (MemoryStream stream = new MemoryStream())
                {
                    serializer.Serialize(stream, anObj);
                    // Serialize leaves the stream positioned at its end; without rewinding, Load
                    // would read nothing and throw.
                    stream.Position = 0;
                    // Reparsing into an XmlDocument drops the indentation the serializer writes,
                    // because PreserveWhitespace defaults to false, so InnerXml returns compact
                    // markup that still starts with the XML declaration.
                    doc.Load(stream);
                   return doc.InnerXml;
                }
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace, so callers see serializer and
                // parser errors exactly as raised.
                throw;
            }
        }

        /// <summary>
        /// Creates XML from Array
        /// </summary>
        private string CreateXMLFromArray(Type type, object[] arrObj)
        {
            try
            {
                // The runtime type of each element is gathered so the serializer can be told about
                // it; a null element makes GetType throw NullReferenceException before anything is
                // written.
                List<Type> types = new List<Type>(arrObj.Length);
                foreach(object obj in arrObj)
                {
                    types.Add(obj.GetType());
                }
                XmlDocument doc = new XmlDocument();
                // An object[] serializer accepts only element types passed as extra types, and
                // without this list Serialize would throw InvalidOperationException for elements
                // such as Customer or Invoice. With the list, each element is written tagged with
                // an xsi:type naming its runtime type, and an empty array yields just the root
                // element.
                XmlSerializer serializer = new XmlSerializer(typeof(object[]), types.ToArray());

                using (MemoryStream stream = new MemoryStream())
                {
                    serializer.Serialize(stream, arrObj);
                    // As in CreateXML, the stream must be rewound before Load can read what was
                    // just written.
                    stream.Position = 0;
                    doc.Load(stream);
                    return doc.InnerXml;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Creates XML from exception
        /// </summary>
        private string CreateXMLFromException(object exception)
        {
            string xml = "";

            try
            {
                // The ArgumentNullException raised here passes through the catch below to the
                // caller, so a null argument never produces an empty string.
                if (exception == null)
                    throw new ArgumentNullException("exception");

                // StringWriter reports UTF-16, so the declaration that XmlWriter emits names
                // utf-16 rather than utf-8.
                var stringWriter = new StringWriter();

                // The writer has to be disposed before the StringWriter is read, since disposal
                // flushes buffered output and closes open elements; reading inside this block
                // could return partial XML.
                using (var xmlWriter = XmlWriter.Create(stringWriter))
                {
                    // The outer element is named exception, and every nested cause written by
                    // WriteException becomes an innerException child beneath it.
                    WriteException(xmlWriter, "exception", exception);
                }

                xml = stringWriter.ToString();
            }
            catch (Exception)
            {
                throw;
            }
            return xml;
        }

        /// <summary>
        /// Write exception to xml
        /// Used by CreateXMLFromException
        /// </summary>
        private static void WriteException(XmlWriter writer, string name, object exception)
        {
            // Null ends the recursion quietly, so an exception without an InnerException produces
            // no innerException element at all.
            if (exception == null)
            {
                return;
            }
            // Branches are chosen only by the immediate base class, tested in this order; an
            // object whose base is none of the four writes nothing, and at the top level that
            // leaves no exception element in the output.
            if (exception.GetType().BaseType == typeof(IdsError))
            {
                // This is the only branch that also writes an element child, taken from the
                // IdsError's Element property.
                writer.WriteStartElement(name);
                writer.WriteElementString("message", ((IdsError)exception).Message);
                writer.WriteElementString("source", ((IdsError)exception).Source);
                writer.WriteElementString("element", ((IdsError)exception).Element);
                // Recursion follows the inner chain one level at a time, so a chain of three
                // errors nests three innerException elements deep.
                WriteException(writer, "innerException", ((IdsError)exception).InnerException);
                writer.WriteEndElement();
            }
            else if (exception.GetType().BaseType == typeof(Exception))
            {
                writer.WriteStartElement(name);
                writer.WriteElementString("message", ((Exception)exception).Message);
                writer.WriteElementString("source", ((Exception)exception).Source);
                // The inner exception is tested by the same base-class rule, so an inner whose
                // immediate base is not handled is left out rather than written generically.
                WriteException(writer, "innerException", ((Exception)exception).InnerException);
                writer.WriteEndElement();
            }
            else if (exception.GetType().BaseType ==typeof(IdsException))
            {
                writer.WriteStartElement(name);
                writer.WriteElementString("message", ((IdsException)exception).Message);
                writer.WriteElementString("source", ((IdsException)exception).Source);
                // Each IdsError in InnerExceptions becomes a sibling innerException rather than a
                // nested chain; for example two errors give exception containing message, source,
                // innerException, innerException.
                foreach (IdsError error in ((IdsException)exception).InnerExceptions)
                {
                    WriteException(writer, "innerException", error);
                }
                writer.WriteEndElement();
            }
            else if (exception.GetType().BaseType ==typeof(ValidationException))
            {
                writer.WriteStartElement(name);
                writer.WriteElementString("message", ((ValidationException)exception).Message);
                writer.WriteElementString("source", ((ValidationException)exception).Source);
                // ValidationException is written exactly like IdsException, one sibling
                // innerException per IdsError it holds.
                foreach (IdsError error in ((ValidationException)exception).InnerExceptions)
                {
                    WriteException(writer, "innerException", error);
                }
                writer.WriteEndElement();
            }
        }
        #endregion

        /// <summary>
        /// Runs the operation named by op against m_currentEntity as a Customer and returns true
        /// unless the outcome is a null result or an empty query. For every operation except query,
        /// m_currentEntity must already hold a Customer or the cast throws InvalidCastException.
        /// Exceptions from the data service are rethrown unchanged and never turn into a false
        /// return.
        /// </summary>
        private bool ExecuteCustomerOp()
        {
            bool Success = true;
            try
            {
                switch (this.op)
                {
                    case OperationEnum.create:
                        // The object the service returns replaces the one sent, so later reads of
                        // m_currentEntity see the service's copy rather than the caller's
                        // instance.
                        this.m_currentEntity = dService.Add<Customer>(((Customer)this.m_currentEntity));
                        break;
                    case OperationEnum.delete:
                        // A null answer from Delete is not caught here; it falls through to the
                        // execution error reported after the switch.
                        this.m_currentEntity = dService.Delete<Customer>(((Customer)this.m_currentEntity));
                        break;
                    case OperationEnum.update:
                        ((Customer)this.m_currentEntity).sparse = SparseUpdate;
                        ((Customer)this.m_currentEntity).sparseSpecified = SparseUpdate;
                        // sparseSpecified decides whether XmlSerializer writes the sparse
                        // attribute at all, so both flags follow SparseUpdate: when it is false
                        // the attribute is left out of the request entirely, when true a sparse
                        // update is requested.
                        this.m_currentEntity = dService.Update<Customer>(((Customer)this.m_currentEntity));
                        break;
                    case OperationEnum.query:
                        // Queries go through a QueryService bound to the shared context, not
                        // through dService.
                        QueryService<Customer> customerQuery = new QueryService<Customer>(context);

                        // A negative maxResults is replaced by the number of Customer records
                        // Count() reports, which costs an extra service call before the real query
                        // runs.
                        if (maxResults < 0)
                        { maxResults = customerQuery.Count(); }
                        // The limit is then forced into 1..500, with zero also becoming 500.
                        // Examples: -1 with 1200 customers gives 1200 then 500; -1 with no
                        // customers gives 0 then 500; 50 stays 50. Because maxResults is a field,
                        // the clamped value remains for later calls.
                        if (maxResults == 0)
                        {
                            maxResults = 500;
                        }
                        else if (maxResults > 500)
                        {
                            maxResults = 500;
                        }

                        // The limit is appended only when the query text does not already contain
                        // the value of max as a plain substring; if it appears anywhere, the query
                        // runs unchanged and maxResults is not applied. Since query is a field,
                        // the appended text persists, so a later call with the same query skips
                        // this step.
                        if (!query.Contains(max))
                        {
                            // The two appends produce the query, a space, the max text, a space
                            // and the limit; a limit of 50 ends the query with the max text
                            // followed by 50.
                            query = query + string.Format(" {0}", max);
                            query = query + string.Format(" {0}", maxResults.ToString());
                        }

                        // The raw query result sits in m_currentEntity only until the checks below
                        // unpack it into m_RsEntities.
                        this.m_currentEntity = customerQuery.ExecuteIdsQuery(query, QueryOperationType.query);

                       
                        break;
                    case OperationEnum.@void:
                        this.m_currentEntity = dService.Void<Customer>(((Customer)this.m_currentEntity));
                        break;
                    default:
                        break;
                }

                // Query outcomes are judged apart from other operations: no rows gives an
                // FMBOError with the Info values, while a null result from any other operation
                // gives one with the Error values.
                if(this.op == OperationEnum.query) 
                {
                    if (this.m_currentEntity == null)
                    {
                        SetError(ref this.genError, new FMBOError("No results found", "ELVATIX_RqExecute", "Info", 1), "Informational Warning");
                        Success = false;
                    }
                    else if (this.m_currentEntity.GetType() == typeof(ReadOnlyCollection<Customer>))
                    {
                        // Only an exact ReadOnlyCollection<Customer> is unpacked; any other
                        // non-null result type stays in m_currentEntity and the method still
                        // returns true.
                        foreach (object entity in ((ReadOnlyCollection<Customer>)this.m_currentEntity))
                        {
                            // Rows are appended to m_RsEntities as it stands; nothing here clears
                            // it, so rows from earlier calls stay ahead of these.
                            this.m_RsEntities.Add(entity);
                        }

                        // The count covers the whole list, including any rows that were already in
                        // it before this call.
                        if (this.m_RsEntities.Count == 0)
                        {
                            this.m_currentEntity = null;
                            SetError(ref this.genError, new FMBOError("No results found", "ELVATIX_RqExecute", "Info", 1), "Informational Warning");
                            Success = false;
                        }
                        else
                        {
                            // The first list entry becomes the current entity, which is this
                            // query's first row only when the list started empty.
                            this.m_currentEntity = this.m_RsEntities[0];
                        }
                    }
                }
                else if (this.m_currentEntity == null)
                {
                    // Any non-query operation, including an unmatched op that leaves
                    // m_currentEntity untouched, fails here only when the entity is null
                    // afterwards.
                    SetError(ref this.genError, new FMBOError("There was an error during the operation", "ELVATIX_RqExecute", "Error", -510), "Execution Error");
                    Success = false;
                }

            }
            catch (Exception)
            {
                throw;
            }
            return Success;
        }

        /// <summary>
        /// Performs the same dispatch as ExecuteCustomerOp with Invoice as the entity type: op
        /// picks the call, m_currentEntity is cast to Invoice and replaced by the result, and query
        /// rows go into m_RsEntities. The shared fields maxResults and query are modified in place
        /// here as well.
        /// </summary>
        private bool ExecuteInvoiceOp()
        {
            bool Success = true;
            try
            {
                switch (this.op)
                {
                    case OperationEnum.create:
                        this.m_currentEntity = dService.Add<Invoice>(((Invoice)this.m_currentEntity));
                        break;
                    case OperationEnum.delete:
                        this.m_currentEntity = dService.Delete<Invoice>(((Invoice)this.m_currentEntity));
                        break;
                    case OperationEnum.update:
                        ((Invoice)this.m_currentEntity).sparse = SparseUpdate;
                        ((Invoice)this.m_currentEntity).sparseSpecified = SparseUpdate;
                        // The sparse flags are written onto the caller's Invoice object itself, so
                        // that instance keeps them after the call.
                        this.m_currentEntity = dService.Update<Invoice>(((Invoice)this.m_currentEntity));
                        break;
                    case OperationEnum.query:
                        QueryService<Invoice> invoiceQuery = new QueryService<Invoice>(context);
                        // Count() here counts Invoice records, so a negative limit resolves to the
                        // invoice total before the clamp to 500.
                        if (maxResults < 0)
                        { maxResults = invoiceQuery.Count(); }
                        if (maxResults == 0)
                        {
                            maxResults = 500;
                        }
                        else if (maxResults > 500)
                        {
                            maxResults = 500;
                        }

                        // If an earlier call, even for a different entity, already appended the
                        // limit to query, this substring test finds the max text and the query is
                        // sent unchanged.
                        if (!query.Contains(max))
                        {
                            query = query + string.Format(" {0}", max);
                            query = query + string.Format(" {0}", maxResults.ToString());
                        }

                        this.m_currentEntity = invoiceQuery.ExecuteIdsQuery(query, QueryOperationType.query);

                        
                        break;
                    case OperationEnum.@void:
                        // Void hands back the voided invoice; a null answer leads to the execution
                        // error below.
                        this.m_currentEntity = dService.Void<Invoice>(((Invoice)this.m_currentEntity));
                        break;
                    default:
                        break;
                }

                if (this.op == OperationEnum.query) 
                {
                    if (this.m_currentEntity == null)
                    {
                        SetError(ref this.genError, new FMBOError("No results found", "ELVATIX_RqExecute", "Info", 1), "Informational Warning");
                        Success = false;
                    }
                    else if (this.m_currentEntity.GetType() == typeof(ReadOnlyCollection<Invoice>))
                    {
                        // Only an exact ReadOnlyCollection<Invoice> is unpacked; other result
                        // types stay as returned with a true result.
                        foreach (object entity in ((ReadOnlyCollection<Invoice>)this.m_currentEntity))
                        {
                            this.m_RsEntities.Add(entity);
                        }

                        if (this.m_RsEntities.Count == 0)
                        {
                            this.m_currentEntity = null;
                            SetError(ref this.genError, new FMBOError("No results found", "ELVATIX_RqExecute", "Info", 1), "Informational Warning");
                            Success = false;
                        }
                        else
                        {
                            this.m_currentEntity = this.m_RsEntities[0];
                        }
                    }
                }
                else if (this.m_currentEntity == null)
                {
                    SetError(ref this.genError, new FMBOError("There was an error during the operation", "ELVATIX_RqExecute", "Error", -510), "Execution Error");
                    Success = false;
                }
            }
            catch (Exception)
            {
                throw;
            }
            return Success;
        }

        /// <summary>
        /// Bill version of the same create, delete, update, query and void dispatch; the result,
        /// warning and error rules match ExecuteCustomerOp.
        /// </summary>
        private bool ExecuteBillOp()
        {
            bool Success = true;
            try
            {
                switch (this.op)
                {
                    case OperationEnum.create:
                        this.m_currentEntity = dService.Add<Bill>(((Bill)this.m_currentEntity));
                        break;
                    case OperationEnum.delete:
                        this.m_currentEntity = dService.Delete<Bill>(((Bill)this.m_currentEntity));
                        break;
                    case OperationEnum.update:
                        ((Bill)this.m_currentEntity).sparse = SparseUpdate;
                        ((Bill)this.m_currentEntity).sparseSpecified = SparseUpdate;
                        this.m_currentEntity = dService.Update<Bill>(((Bill)this.m_currentEntity));
                        break;
                    case OperationEnum.query:
                        QueryService<Bill> billQuery = new QueryService<Bill>(context);
                        // Example: a maxResults of 800 skips the Count() call and is cut to 500,
                        // while -5 triggers Count() over bills first.
                        if (maxResults < 0)
                        { maxResults = billQuery.Count(); }
                        if (maxResults == 0)
                        {
                            maxResults = 500;
                        }
                        else if (maxResults > 500)
                        {
                            maxResults = 500;
                        }

                        if (!query.Contains(max))
                        {
                            query = query + string.Format(" {0}", max);
                            query = query + string.Format(" {0}", maxResults.ToString());
                        }

                        // ExecuteIdsQuery receives the possibly extended query text, so whatever
                        // limit was appended is part of the request sent.
                        this.m_currentEntity = billQuery.ExecuteIdsQuery(query, QueryOperationType.query);

                        
                        break;
                    case OperationEnum.@void:
                        this.m_currentEntity = dService.Void<Bill>(((Bill)this.m_currentEntity));
                        break;
                    default:
                        break;
                }


                if (this.op == OperationEnum.query) 
                {
                    if (this.m_currentEntity == null)
                    {
                        SetError(ref this.genError, new FMBOError("No results found", "ELVATIX_RqExecute", "Info", 1), "Informational Warning");
                        Success = false;
                    }
                    else if (this.m_currentEntity.GetType() == typeof(ReadOnlyCollection<Bill>))
                    {
                        foreach (object entity in ((ReadOnlyCollection<Bill>)this.m_currentEntity))
                        {
                            this.m_RsEntities.Add(entity);
                        }

                        // With an empty m_RsEntities beforehand, zero bills returned clears
                        // m_currentEntity and reports no results.
                        if (this.m_RsEntities.Count == 0)
                        {
                            this.m_currentEntity = null;
                            SetError(ref this.genError, new FMBOError("No results found", "ELVATIX_RqExecute", "Info", 1), "Informational Warning");
                            Success = false;
                        }
                        else
                        {
                            this.m_currentEntity = this.m_RsEntities[0];
                        }
                    }
                }
                else if (this.m_currentEntity == null)
                {
                    SetError(ref this.genError, new FMBOError("There was an error during the operation", "ELVATIX_RqExecute", "Error", -510), "Execution Error");
                    Success = false;
                }

            }
            catch (Exception)
            {
                throw;
            }
            return Success;
        }

        /// <summary>
        /// BillPayment version of the shared dispatch; m_currentEntity must hold a BillPayment for
        /// every operation except query.
        /// </summary>
        private bool ExecuteBillPaymentOp()
        {
            bool Success = true;
            try
            {
                switch (this.op)
                {
                    case OperationEnum.create:
                        this.m_currentEntity = dService.Add<BillPayment>(((BillPayment)this.m_currentEntity));
                        break;
                    case OperationEnum.delete:
                        this.m_currentEntity = dService.Delete<BillPayment>(((BillPayment)this.m_currentEntity));
                        break;
                    case OperationEnum.update:
                        ((BillPayment)this.m_currentEntity).sparse = SparseUpdate;
                        ((BillPayment)this.m_currentEntity).sparseSpecified = SparseUpdate;
                        this.m_currentEntity = dService.Update<BillPayment>(((BillPayment)this.m_currentEntity));
                        break;
                    case OperationEnum.query:
                        QueryService<BillPayment> billpmtQuery = new QueryService<BillPayment>(context);
                        // A negative limit costs a BillPayment Count() call before the clamp to at
                        // most 500.
                        if (maxResults < 0)
                        { maxResults = billpmtQuery.Count(); }
                        if (maxResults == 0)
                        {
                            maxResults = 500;
                        }
                        else if (maxResults > 500)
                        {
                            maxResults = 500;
                        }

                        if (!query.Contains(max))
                        {
                            query = query + string.Format(" {0}", max);
                            query = query + string.Format(" {0}", maxResults.ToString());
                        }

                        // The query result replaces m_currentEntity, so any BillPayment the caller
                        // left there is no longer referenced by this field.
                        this.m_currentEntity = billpmtQuery.ExecuteIdsQuery(query, QueryOperationType.query);

                        
                        break;
                    case OperationEnum.@void:
                        this.m_currentEntity = dService.Void<BillPayment>(((BillPayment)this.m_currentEntity));
                        break;
                    default:
                        break;
                }

                if (this.op == OperationEnum.query) 
                {
                    if (this.m_currentEntity == null)
                    {
                        SetError(ref this.genError, new FMBOError("No results found", "ELVATIX_RqExecute", "Info", 1), "Informational Warning");
                        Success = false;
                    }
                    else if (this.m_currentEntity.GetType() == typeof(ReadOnlyCollection<BillPayment>))
                    {
                        foreach (object entity in ((ReadOnlyCollection<BillPayment>)this.m_currentEntity))
                        {
                            this.m_RsEntities.Add(entity);
                        }

                        if (this.m_RsEntities.Count == 0)
                        {
                            this.m_currentEntity = null;
                            SetError(ref this.genError, new FMBOError("No results found", "ELVATIX_RqExecute", "Info", 1), "Informational Warning");
                            Success = false;
                        }
                        else
                        {
                            // Afterwards m_currentEntity holds a single BillPayment while
                            // m_RsEntities holds every row.
                            this.m_currentEntity = this.m_RsEntities[0];
                        }
                    }
                }
                else if (this.m_currentEntity == null)
                {
                    SetError(ref this.genError, new FMBOError("There was an error during the operation", "ELVATIX_RqExecute", "Error", -510), "Execution Error");
                    Success = false;
                }

            }
            catch (Exception)
            {
                throw;
            }
            return Success;
        }

        /// <summary>
        /// CreditMemo version of the shared dispatch, with the same null and empty-result reporting
        /// as ExecuteCustomerOp.
        /// </summary>
        private bool ExecuteCreditMemoOp()
        {
            bool Success = true;
            try
            {
                switch (this.op)
                {
                    case OperationEnum.create:
                        this.m_currentEntity = dService.Add<CreditMemo>(((CreditMemo)this.m_currentEntity));
                        break;
                    case OperationEnum.delete:
                        this.m_currentEntity = dService.Delete<CreditMemo>(((CreditMemo)this.m_currentEntity));
                        break;
                    case OperationEnum.update:
                        ((CreditMemo)this.m_currentEntity).sparse = SparseUpdate;
                        ((CreditMemo)this.m_currentEntity).sparseSpecified = SparseUpdate;
                        this.m_currentEntity = dService.Update<CreditMemo>(((CreditMemo)this.m_currentEntity));
                        break;
                    case OperationEnum.query:
                        QueryService<CreditMemo> creditMemoQuery = new QueryService<CreditMemo>(context);
                        // The same limit rule applies: negative becomes the CreditMemo count, then
                        // zero becomes 500 and anything above 500 is cut to 500.
                        if (maxResults < 0)
                        { maxResults = creditMemoQuery.Count(); }
                        if (maxResults == 0)
                        {
                            maxResults = 500;
                        }
                        else if (maxResults > 500)
                        {
                            maxResults = 500;
                        }

                        if (!query.Contains(max))
                        {
                            query = query + string.Format(" {0}", max);
                            query = query + string.Format(" {0}", maxResults.ToString());
                        }

                        this.m_currentEntity = creditMemoQuery.ExecuteIdsQuery(query, QueryOperationType.query);

                       
                        break;
                    case OperationEnum.@void:
                        this.m_currentEntity = dService.Void<CreditMemo>(((CreditMemo)this.m_currentEntity));
                        break;
                    default:
                        break;
                }

                if (this.op == OperationEnum.query) 
                {
                    if (this.m_currentEntity == null)
                    {
                        SetError(ref this.genError, new FMBOError("No results found", "ELVATIX_RqExecute", "Info", 1), "Informational Warning");
                        Success = false;
                    }
                    else if (this.m_currentEntity.GetType() == typeof(ReadOnlyCollection<CreditMemo>))
                    {
                        // Entries are added as plain objects, so consumers of m_RsEntities must
                        // cast each back to CreditMemo.
                        foreach (object entity in ((ReadOnlyCollection<CreditMemo>)this.m_currentEntity))
                        {
                            this.m_RsEntities.Add(entity);
                        }

                        if (this.m_RsEntities.Count == 0)
                        {
                            this.m_currentEntity = null;
                            SetError(ref this.genError, new FMBOError("No results found", "ELVATIX_RqExecute", "Info", 1), "Informational Warning");
                            Success = false;
                        }
                        else
                        {
                            this.m_currentEntity = this.m_RsEntities[0];
                        }
                    }
                }
                else if (this.m_currentEntity == null)
                {
                    SetError(ref this.genError, new FMBOError("There was an error during the operation", "ELVATIX_RqExecute", "Error", -510), "Execution Error");
                    Success = false;
                }

            }
            catch (Exception)
            {
                throw;
            }
            return Success;
        }

        /// <summary>
        /// Estimate version of the shared dispatch; void and delete return the service's copy of
        /// the estimate, and a null copy is reported as an execution error.
        /// </summary>
        private bool ExecuteEstimateOp()
        {
            bool Success = true;
            try
            {
                switch (this.op)
                {
                    case OperationEnum.create:
                        this.m_currentEntity = dService.Add<Estimate>(((Estimate)this.m_currentEntity));
                        break;
                    case OperationEnum.delete:
                        this.m_currentEntity = dService.Delete<Estimate>(((Estimate)this.m_currentEntity));
                        break;
                    case OperationEnum.update:
                        ((Estimate)this.m_currentEntity).sparse = SparseUpdate;
                        ((Estimate)this.m_currentEntity).sparseSpecified = SparseUpdate;
                        this.m_currentEntity = dService.Update<Estimate>(((Estimate)this.m_currentEntity));
                        break;
                    case OperationEnum.query:
                        QueryService<Estimate> estimateQuery = new QueryService<Estimate>(context);
                        // Count() over estimates runs only when maxResults is negative; for any
                        // other value no extra call is made.
                        if (maxResults < 0)
                        { maxResults = estimateQuery.Count(); }
                        if (maxResults == 0)
                        {
                            maxResults = 500;
                        }
                        else if (maxResults > 500)
                        {
                            maxResults = 500;
                        }

                        if (!query.Contains(max))
                        {
                            query = query + string.Format(" {0}", max);
                            query = query + string.Format(" {0}", maxResults.ToString());
                        }

                        this.m_currentEntity = estimateQuery.ExecuteIdsQuery(query, QueryOperationType.query);

                        
                        break;
                    case OperationEnum.@void:
                        this.m_currentEntity = dService.Void<Estimate>(((Estimate)this.m_currentEntity));
                        break;
                    default:
                        break;
                }

                if (this.op == OperationEnum.query) {

                    if (this.m_currentEntity == null)
                    {
                        SetError(ref this.genError, new FMBOError("No results found", "ELVATIX_RqExecute", "Info", 1), "Informational Warning");
                        Success = false;
                    }
                    else if (this.m_currentEntity.GetType() == typeof(ReadOnlyCollection<Estimate>))
                    {
                        // Only an exact ReadOnlyCollection<Estimate> is copied row by row into
                        // m_RsEntities.
                        foreach (object entity in ((ReadOnlyCollection<Estimate>)this.m_currentEntity))
                        {
                            this.m_RsEntities.Add(entity);
                        }

                        if (this.m_RsEntities.Count == 0)
                        {
                            this.m_currentEntity = null;
                            SetError(ref this.genError, new FMBOError("No results found", "ELVATIX_RqExecute", "Info", 1), "Informational Warning");
                            Success = false;
                        }
                        else
                        {
                            this.m_currentEntity = this.m_RsEntities[0];
                        }
                    }
                }
                else if (this.m_currentEntity == null)
                {
                    SetError(ref this.genError, new FMBOError("There was an error during the operation", "ELVATIX_RqExecute", "Error", -510), "Execution Error");
                    Success = false;
                }

            }
            catch (Exception)
            {
                throw;
            }
            return Success;
        }

        /// <summary>
        /// JournalEntry version of the shared dispatch, following the same order: run the call,
        /// then judge query results by row count and other results by null.
        /// </summary>
        private bool ExecuteJournalEntryOp()
        {
            bool Success = true;
            try
            {
                
                switch (this.op)
                {
                    case OperationEnum.create:
                        this.m_currentEntity = dService.Add<JournalEntry>(((JournalEntry)this.m_currentEntity));
                        break;
                    case OperationEnum.delete:
                        this.m_currentEntity = dService.Delete<JournalEntry>(((JournalEntry)this.m_currentEntity));
                        break;
                    case OperationEnum.update:
                        ((JournalEntry)this.m_currentEntity).sparse = SparseUpdate;
                        ((JournalEntry)this.m_currentEntity).sparseSpecified = SparseUpdate;
                        // With SparseUpdate false, sparseSpecified is also false, so the journal
                        // entry is sent with no sparse attribute at all.
                        this.m_currentEntity = dService.Update<JournalEntry>(((JournalEntry)this.m_currentEntity));
                        break;
                    case OperationEnum.query:
                        QueryService<JournalEntry> journalEntryQuery = new QueryService<JournalEntry>(context);
                        // A negative limit becomes the JournalEntry count, for example 0 when none
                        // exist, which the next check turns into 500.
                        if (maxResults < 0)
                        { maxResults = journalEntryQuery.Count(); }
                        if (maxResults == 0)
                        {
                            maxResults = 500;
                        }
                        else if (maxResults > 500)
                        {
                            maxResults = 500;
                        }

                        if (!query.Contains(max))
                        {
                            query = query + string.Format(" {0}", max);
                            query = query + string.Format(" {0}", maxResults.ToString());
                        }

                        // The appended limit persists in the query field, so repeating this query
                        // later does not append it a second time.
                        this.m_currentEntity = journalEntryQuery.ExecuteIdsQuery(query, QueryOperationType.query);                      
                        break;
                    case OperationEnum.@void:
                        this.m_currentEntity = dService.Void<JournalEntry>(((JournalEntry)this.m_currentEntity));
                        break;
                    default:
                        break;
                }

                if (this.op == OperationEnum.query)
                {
                    if (this.m_currentEntity == null)
                    {
                        SetError(ref this.genError, new FMBOError("No results found", "ELVATIX_RqExecute", "Info", 1), "Informational Warning");
                        Success = false;
                    }
                    else if (this.m_currentEntity.GetType() == typeof(ReadOnlyCollection<JournalEntry>))
                    {
                        foreach (object entity in ((ReadOnlyCollection<JournalEntry>)this.m_currentEntity))
                        {
                            this.m_RsEntities.Add(entity);
                        }

                        if (this.m_RsEntities.Count == 0)
                        {
                            this.m_currentEntity = null;
                            SetError(ref this.genError, new FMBOError("No results found", "ELVATIX_RqExecute", "Info", 1), "Informational Warning");
                            Success = false;
                        }
                        else
                        {
                            // The first collected row is exposed as the current entity for callers
                            // that read one result.
                            this.m_currentEntity = this.m_RsEntities[0];
                        }
                    }
                }
                else if (this.m_currentEntity == null)
                {
                    // Reaching here means create, delete, update or void produced no entity,
                    // reported with the Error values and a false return.
                    SetError(ref this.genError, new FMBOError("There was an error during the operation", "ELVATIX_RqExecute", "Error", -510), "Execution Error");
                    Success = false;
                }

            }
            catch (Exception)
            {
                throw;
            }
            return Success;
        }

    }
}
