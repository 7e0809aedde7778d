/*
 * Runs one create, delete, update, query or void request against the Intuit IPP data service for a
 * single entity type, with one near-identical method per type. Each method reads the requested
 * operation from op and the entity from m_currentEntity, calls dService or a QueryService built on
 * the shared context, and writes the service's answer back into m_currentEntity. Queries also read
 * and rewrite the shared query and maxResults fields and append rows to m_RsEntities. A null
 * result, or an empty query set, is recorded through SetError into genError and reported by a
 * false return, while thrown exceptions go straight to the caller.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using Intuit.Ipp.Core;
using Intuit.Ipp.Data;
using Intuit.Ipp.DataService;
using Intuit.Ipp.QueryFilter;
using Intuit.Ipp.LinqExtender;
using Intuit.Ipp.Security;

namespace FMBC_OE.IPPPkg
{
    public partial class QBFuncs
    {
        /// <summary>
        /// Performs op on m_currentEntity as an Employee and returns true unless a null result or
        /// an empty query set was recorded. For every case except query, the entity must already be
        /// an Employee or null, because each cast throws InvalidCastException otherwise. For a
        /// query, the entity's old value is ignored and overwritten.
        /// </summary>
        private bool ExecuteEmployeeOp()
        {
            // Starts true and is cleared only next to a SetError call. An op that matches no case
            // leaves the entity untouched and returns true if that entity is not null.
            bool success = true;

            try
            {
                switch (this.op)
                {
                    case OperationEnum.create:
                        // The object returned by Add replaces the one that was sent, so after a
                        // create m_currentEntity holds the service's answer rather than the
                        // caller's object.
                        this.m_currentEntity = dService.Add<Employee>((Employee)this.m_currentEntity);
                        break;

                    case OperationEnum.delete:
                        // Delete's return value also replaces the entity. A null answer here
                        // becomes the -510 execution error after the switch.
                        this.m_currentEntity = dService.Delete<Employee>((Employee)this.m_currentEntity);
                        break;

                    // sparse and sparseSpecified both take SparseUpdate. Under the usual XML
                    // serializer rule for Specified properties, the sparse flag is written to the
                    // request only when SparseUpdate is true; otherwise it is left out.
                    case OperationEnum.update:
                        ((Employee)this.m_currentEntity).sparse = SparseUpdate;
                        ((Employee)this.m_currentEntity).sparseSpecified = SparseUpdate;

                        this.m_currentEntity = dService.Update<Employee>((Employee)this.m_currentEntity);
                        break;

                    case OperationEnum.query:
                        // A new query service is built from the shared context on each call, and
                        // both the row count and the query itself go through it.
                        QueryService<Employee> querySvc = new QueryService<Employee>(context);

                        // A negative maxResults is replaced by the service's row count for
                        // Employee. For example, -1 with 37 employees becomes 37, which then
                        // passes the checks below unchanged.
                        if (maxResults < 0)
                        {
                            maxResults = querySvc.Count();
                        }
                        // This clamp runs after the count, so a count of 0 also becomes 500.
                        // Because maxResults is a field, the adjusted value is what later calls
                        // start from.
                        if (maxResults == 0)
                        {
                            // Defaulting to max 500
                            maxResults = 500;
                        }
                        else if (maxResults > 500)
                        {
                            // maxResults exceeds Qbs max query lmit, so set to 500
                            maxResults = 500;
                        }

                        // The limit clause is appended only when the text in max does not already
                        // occur in query. A query that already carries it is sent as is, and the
                        // clamped maxResults plays no part in it.
                        if (!query.Contains(max))
                        {
                            // The two appends add a space, the max text, a space and the number.
                            // With maxResults at 750, the tail ends in " 500". Since query is a
                            // field, a second call finds max already present and appends nothing.
                            query = query + string.Format(" {0}", max);
                            query = query + string.Format(" {0}", maxResults.ToString());
                        }

                        // What comes back is the raw query result, not a single Employee. The
                        // block after the switch unpacks it.
                        this.m_currentEntity = querySvc.ExecuteIdsQuery(query, QueryOperationType.query);

                        break;
                    case OperationEnum.@void:
                        this.m_currentEntity = dService.Void<Employee>((Employee)this.m_currentEntity);
                        break;
                }

                // Queries report a null or empty result as an informational warning with code 1.
                // The other operations report a null result as an error with code -510.
                if (this.op == OperationEnum.query)
                {
                    if (this.m_currentEntity == null)
                    {
                        SetError(ref genError,
                                new FMBOError(
                                    "No results found",
                                    "PCQO_RqExecute","Info",1),
                                "Informational Warning");
                        success = false;
                    }
                    else if (this.m_currentEntity.GetType() == typeof(ReadOnlyCollection<Employee>))
                    {
                        // Only a result whose runtime type is exactly ReadOnlyCollection<Employee>
                        // is unpacked. Any other non-null result stays in m_currentEntity as it
                        // came back, and the method returns true.
                        foreach (Employee rsEntity in (ReadOnlyCollection<Employee>)this.m_currentEntity)
                        {
                            // Rows are appended to m_RsEntities, which this method never clears,
                            // so anything already in the list stays ahead of the new rows.
                            this.m_RsEntities.Add(rsEntity);
                        }

                        // The emptiness test counts the whole list, so it fires only when the
                        // service returned no rows and the list was empty beforehand.
                        if (this.m_RsEntities.Count == 0)
                        {
                            // Setting the entity to null makes an empty set look the same to
                            // callers as a query that returned null.
                            this.m_currentEntity = null;
                            SetError(ref genError,
                            new FMBOError(
                                "No results found",
                                "PCQO_RqExecute", "Info", 1), "Informational Warning");

                            success = false;
                        }
                        else
                        {
                            // Otherwise, there are results, set to first instance
                            this.m_currentEntity = this.m_RsEntities[0];
                        }
                    }
                }
                else if (this.m_currentEntity == null)
                {
                    // Reached for create, delete, update and void when the service returned null.
                    // It is also reached when op matched no case and the entity was already null.
                    SetError(ref genError,
                                    new FMBOError("There was an error during the operation",
                                    "PCQO_RqExecute", "Error", -510),
                                    "Execution Error");
                    success = false;
                }
            }
            catch (System.Exception)
            {
                // The bare throw passes every exception on with its original stack trace. Service
                // failures and bad casts therefore skip SetError, and no false is returned for
                // them.
                throw;
            }
            return success;
        }

        /// <summary>
        /// Runs the same flow as the Employee method for Item, with the same casts, limit rules and
        /// error codes. None of the nine methods shares code with the others, so a change to the
        /// limit or error handling has to be made in each one.
        /// </summary>
        private bool ExecuteItemOp()
        {
            bool success = true;

            try
            {
                switch (this.op)
                {
                    case OperationEnum.create:
                        // After a create, m_currentEntity is the Item the service returned.
                        // Callers that need the service-assigned values read them from here, not
                        // from their own object.
                        this.m_currentEntity = dService.Add<Item>((Item)this.m_currentEntity);
                        break;

                    case OperationEnum.delete:
                        this.m_currentEntity = dService.Delete<Item>((Item)this.m_currentEntity);
                        break;

                    case OperationEnum.update:
                        ((Item)this.m_currentEntity).sparse = SparseUpdate;
                        ((Item)this.m_currentEntity).sparseSpecified = SparseUpdate;

                        // The update sends the Item currently held in m_currentEntity. Whether the
                        // sparse flag goes with it depends only on SparseUpdate at the moment of
                        // the call.
                        this.m_currentEntity = dService.Update<Item>((Item)this.m_currentEntity);
                        break;

                    case OperationEnum.query:
                        QueryService<Item> querySvc = new QueryService<Item>(context);

                        if (maxResults < 0)
                        {
                            // The count is one extra round trip, made only when maxResults is
                            // negative. With 2300 items it yields 2300, which the next check cuts
                            // to 500.
                            maxResults = querySvc.Count();
                        }
                        if (maxResults == 0)
                        {
                            // Defaulting to max 500
                            maxResults = 500;
                        }
                        else if (maxResults > 500)
                        {
                            // maxResults exceeds Qbs max query lmit, so set to 500
                            maxResults = 500;
                        }

                        // With maxResults at 0, the limit becomes 500 and, if query lacks the max
                        // text, the query ends with the max text followed by " 500".
                        if (!query.Contains(max))
                        {
                            query = query + string.Format(" {0}", max);
                            query = query + string.Format(" {0}", maxResults.ToString());
                        }

                        // ExecuteIdsQuery runs the text in query as is. Nothing here checks that
                        // it names Item, but only a ReadOnlyCollection<Item> result is unpacked
                        // below.
                        this.m_currentEntity = querySvc.ExecuteIdsQuery(query, QueryOperationType.query);

                        break;
                    case OperationEnum.@void:
                        this.m_currentEntity = dService.Void<Item>((Item)this.m_currentEntity);
                        break;
                }

                if (this.op == OperationEnum.query)
                {
                    if (this.m_currentEntity == null)
                    {
                        // This is a warning rather than a failure of the call, yet it still makes
                        // the method return false.
                        SetError(ref genError,
                                new FMBOError(
                                    "No results found",
                                    "PCQO_RqExecute","Info",1),
                                "Informational Warning");
                        success = false;
                    }
                    else if (this.m_currentEntity.GetType() == typeof(ReadOnlyCollection<Item>))
                    {
                        foreach (Item rsEntity in (ReadOnlyCollection<Item>)this.m_currentEntity)
                        {
                            // Each Item is stored in the shared result list, where it can be read
                            // after the method returns.
                            this.m_RsEntities.Add(rsEntity);
                        }

                        if (this.m_RsEntities.Count == 0)
                        {
                            this.m_currentEntity = null;
                            SetError(ref genError,
                            new FMBOError(
                                "No results found",
                                "PCQO_RqExecute", "Info", 1), "Informational Warning");

                            success = false;
                        }
                        else
                        {
                            // Otherwise, there are results, set to first instance
                            this.m_currentEntity = this.m_RsEntities[0];
                        }
                    }
                }
                else if (this.m_currentEntity == null)
                {
                    // Code -510 with severity "Error" marks a non-query operation whose service
                    // call returned null.
                    SetError(ref genError,
                                    new FMBOError("There was an error during the operation",
                                    "PCQO_RqExecute", "Error", -510),
                                    "Execution Error");
                    success = false;
                }
            }
            catch (System.Exception)
            {
                throw;
            }
            return success;
        }

        /// <summary>
        /// Applies op to m_currentEntity as a PaymentMethod. Queries fill m_RsEntities and point
        /// m_currentEntity at the list's first row, and every other operation replaces the entity
        /// with the service's answer.
        /// </summary>
        private bool ExecutePaymentMethodOp()
        {
            bool success = true;

            try
            {
                switch (this.op)
                {
                    case OperationEnum.create:
                        // If m_currentEntity is null, the cast still succeeds and null is handed
                        // to Add. What happens then depends on the service, and an exception from
                        // it reaches the caller.
                        this.m_currentEntity = dService.Add<PaymentMethod>((PaymentMethod)this.m_currentEntity);
                        break;

                    case OperationEnum.delete:
                        this.m_currentEntity = dService.Delete<PaymentMethod>((PaymentMethod)this.m_currentEntity);
                        break;

                    case OperationEnum.update:
                        ((PaymentMethod)this.m_currentEntity).sparse = SparseUpdate;
                        ((PaymentMethod)this.m_currentEntity).sparseSpecified = SparseUpdate;

                        // The entity goes to Update only after the two sparse flags are set on it,
                        // so those flags are part of what is sent.
                        this.m_currentEntity = dService.Update<PaymentMethod>((PaymentMethod)this.m_currentEntity);
                        break;

                    case OperationEnum.query:
                        QueryService<PaymentMethod> querySvc = new QueryService<PaymentMethod>(context);

                        if (maxResults < 0)
                        {
                            // For example, maxResults -1 with 12 payment methods becomes 12 and
                            // stays 12 after the clamp below. A later call then sees 12 and does
                            // no count.
                            maxResults = querySvc.Count();
                        }
                        if (maxResults == 0)
                        {
                            // Defaulting to max 500
                            maxResults = 500;
                        }
                        else if (maxResults > 500)
                        {
                            // maxResults exceeds Qbs max query lmit, so set to 500
                            maxResults = 500;
                        }

                        // The check is a plain substring test on query, so the max text appearing
                        // anywhere in it, even inside a value, stops the limit from being added.
                        if (!query.Contains(max))
                        {
                            query = query + string.Format(" {0}", max);
                            query = query + string.Format(" {0}", maxResults.ToString());
                        }

                        // This call replaces whatever PaymentMethod was in m_currentEntity before
                        // the query.
                        this.m_currentEntity = querySvc.ExecuteIdsQuery(query, QueryOperationType.query);

                        break;
                    case OperationEnum.@void:
                        this.m_currentEntity = dService.Void<PaymentMethod>((PaymentMethod)this.m_currentEntity);
                        break;
                }

                if (this.op == OperationEnum.query)
                {
                    if (this.m_currentEntity == null)
                    {
                        // Recorded when the query service returned null. m_RsEntities is left as
                        // it was.
                        SetError(ref genError,
                                new FMBOError(
                                    "No results found",
                                    "PCQO_RqExecute","Info",1),
                                "Informational Warning");
                        success = false;
                    }
                    else if (this.m_currentEntity.GetType() == typeof(ReadOnlyCollection<PaymentMethod>))
                    {
                        foreach (PaymentMethod rsEntity in (ReadOnlyCollection<PaymentMethod>)this.m_currentEntity)
                        {
                            this.m_RsEntities.Add(rsEntity);
                        }

                        if (this.m_RsEntities.Count == 0)
                        {
                            // Setting the entity to null here, together with success false, is how
                            // callers can tell an empty set from a found row.
                            this.m_currentEntity = null;
                            SetError(ref genError,
                            new FMBOError(
                                "No results found",
                                "PCQO_RqExecute", "Info", 1), "Informational Warning");

                            success = false;
                        }
                        else
                        {
                            // Otherwise, there are results, set to first instance
                            this.m_currentEntity = this.m_RsEntities[0];
                        }
                    }
                }
                else if (this.m_currentEntity == null)
                {
                    // Reached only when op is not query, because query results are handled in the
                    // branch above.
                    SetError(ref genError,
                                    new FMBOError("There was an error during the operation",
                                    "PCQO_RqExecute", "Error", -510),
                                    "Execution Error");
                    success = false;
                }
            }
            catch (System.Exception)
            {
                throw;
            }
            return success;
        }

        /// <summary>
        /// Applies op to a TaxCode held in m_currentEntity and returns false only when an error or
        /// warning has been stored in genError by this call.
        /// </summary>
        private bool ExecuteTaxCodeOp()
        {
            bool success = true;

            try
            {
                switch (this.op)
                {
                    case OperationEnum.create:
                        // An exception from Add leaves m_currentEntity as it was before the call,
                        // since the assignment never completes.
                        this.m_currentEntity = dService.Add<TaxCode>((TaxCode)this.m_currentEntity);
                        break;

                    case OperationEnum.delete:
                        this.m_currentEntity = dService.Delete<TaxCode>((TaxCode)this.m_currentEntity);
                        break;

                    case OperationEnum.update:
                        ((TaxCode)this.m_currentEntity).sparse = SparseUpdate;
                        ((TaxCode)this.m_currentEntity).sparseSpecified = SparseUpdate;

                        // A null answer from Update clears the held TaxCode and leads to the -510
                        // error below.
                        this.m_currentEntity = dService.Update<TaxCode>((TaxCode)this.m_currentEntity);
                        break;

                    case OperationEnum.query:
                        QueryService<TaxCode> querySvc = new QueryService<TaxCode>(context);

                        if (maxResults < 0)
                        {
                            // This count is taken before the clamp. A large count never reaches
                            // the query text above 500.
                            maxResults = querySvc.Count();
                        }
                        if (maxResults == 0)
                        {
                            // Defaulting to max 500
                            maxResults = 500;
                        }
                        else if (maxResults > 500)
                        {
                            // maxResults exceeds Qbs max query lmit, so set to 500
                            maxResults = 500;
                        }

                        // The limit text is built only once per query string. If query is changed
                        // later to a text without max, the current maxResults is appended again.
                        if (!query.Contains(max))
                        {
                            query = query + string.Format(" {0}", max);
                            query = query + string.Format(" {0}", maxResults.ToString());
                        }

                        // The result kind decides the path below: null gives a warning, an exact
                        // ReadOnlyCollection<TaxCode> is unpacked, and anything else is kept as
                        // is.
                        this.m_currentEntity = querySvc.ExecuteIdsQuery(query, QueryOperationType.query);

                        break;
                    case OperationEnum.@void:
                        this.m_currentEntity = dService.Void<TaxCode>((TaxCode)this.m_currentEntity);
                        break;
                }

                if (this.op == OperationEnum.query)
                {
                    if (this.m_currentEntity == null)
                    {
                        SetError(ref genError,
                                new FMBOError(
                                    "No results found",
                                    "PCQO_RqExecute","Info",1),
                                "Informational Warning");
                        success = false;
                    }
                    else if (this.m_currentEntity.GetType() == typeof(ReadOnlyCollection<TaxCode>))
                    {
                        // The cast to ReadOnlyCollection<TaxCode> is safe here because the type
                        // was checked for exact equality just before.
                        foreach (TaxCode rsEntity in (ReadOnlyCollection<TaxCode>)this.m_currentEntity)
                        {
                            this.m_RsEntities.Add(rsEntity);
                        }

                        if (this.m_RsEntities.Count == 0)
                        {
                            this.m_currentEntity = null;
                            SetError(ref genError,
                            new FMBOError(
                                "No results found",
                                "PCQO_RqExecute", "Info", 1), "Informational Warning");

                            // False here comes with an Info-level entry, not an error entry, so
                            // callers that need to tell the two apart read genError.
                            success = false;
                        }
                        else
                        {
                            // Otherwise, there are results, set to first instance
                            this.m_currentEntity = this.m_RsEntities[0];
                        }
                    }
                }
                else if (this.m_currentEntity == null)
                {
                    // The message is the same for every operation. genError does not say whether a
                    // create, delete, update or void failed.
                    SetError(ref genError,
                                    new FMBOError("There was an error during the operation",
                                    "PCQO_RqExecute", "Error", -510),
                                    "Execution Error");
                    success = false;
                }
            }
            catch (System.Exception)
            {
                throw;
            }
            return success;
        }

        /// <summary>
        /// Applies op to m_currentEntity as a TaxRate, following the same pattern as the methods
        /// above and below.
        /// </summary>
        private bool ExecuteTaxRateOp()
        {
            bool success = true;

            try
            {
                switch (this.op)
                {
                    case OperationEnum.create:
                        // The answer from Add, even if it is null, overwrites the TaxRate that was
                        // passed in.
                        this.m_currentEntity = dService.Add<TaxRate>((TaxRate)this.m_currentEntity);
                        break;

                    case OperationEnum.delete:
                        this.m_currentEntity = dService.Delete<TaxRate>((TaxRate)this.m_currentEntity);
                        break;

                    case OperationEnum.update:
                        ((TaxRate)this.m_currentEntity).sparse = SparseUpdate;
                        ((TaxRate)this.m_currentEntity).sparseSpecified = SparseUpdate;

                        // With SparseUpdate true, only the fields set on this TaxRate are meant to
                        // change. With it false, the flag is not sent.
                        this.m_currentEntity = dService.Update<TaxRate>((TaxRate)this.m_currentEntity);
                        break;

                    case OperationEnum.query:
                        QueryService<TaxRate> querySvc = new QueryService<TaxRate>(context);

                        if (maxResults < 0)
                        {
                            // For example, -5 with 600 tax rates becomes 600, which the next check
                            // lowers to 500.
                            maxResults = querySvc.Count();
                        }
                        if (maxResults == 0)
                        {
                            // Defaulting to max 500
                            maxResults = 500;
                        }
                        else if (maxResults > 500)
                        {
                            // maxResults exceeds Qbs max query lmit, so set to 500
                            maxResults = 500;
                        }

                        // query must not be null here, because Contains is called on it and a null
                        // query would throw.
                        if (!query.Contains(max))
                        {
                            query = query + string.Format(" {0}", max);
                            query = query + string.Format(" {0}", maxResults.ToString());
                        }

                        // The limit text has already been appended to the shared query field, so
                        // the text sent here is the field's current value.
                        this.m_currentEntity = querySvc.ExecuteIdsQuery(query, QueryOperationType.query);

                        break;
                    case OperationEnum.@void:
                        this.m_currentEntity = dService.Void<TaxRate>((TaxRate)this.m_currentEntity);
                        break;
                }

                if (this.op == OperationEnum.query)
                {
                    if (this.m_currentEntity == null)
                    {
                        SetError(ref genError,
                                new FMBOError(
                                    "No results found",
                                    "PCQO_RqExecute","Info",1),
                                "Informational Warning");
                        // Because a null query result is not unpacked, m_RsEntities keeps only
                        // what it held before.
                        success = false;
                    }
                    else if (this.m_currentEntity.GetType() == typeof(ReadOnlyCollection<TaxRate>))
                    {
                        foreach (TaxRate rsEntity in (ReadOnlyCollection<TaxRate>)this.m_currentEntity)
                        {
                            // The rows are copied one by one from the read-only collection into
                            // the shared list, which can then be changed by other code.
                            this.m_RsEntities.Add(rsEntity);
                        }

                        if (this.m_RsEntities.Count == 0)
                        {
                            this.m_currentEntity = null;
                            SetError(ref genError,
                            new FMBOError(
                                "No results found",
                                "PCQO_RqExecute", "Info", 1), "Informational Warning");

                            success = false;
                        }
                        else
                        {
                            // Otherwise, there are results, set to first instance
                            this.m_currentEntity = this.m_RsEntities[0];
                        }
                    }
                }
                else if (this.m_currentEntity == null)
                {
                    // The held entity is already null when this runs, so callers get both a null
                    // entity and a false return.
                    SetError(ref genError,
                                    new FMBOError("There was an error during the operation",
                                    "PCQO_RqExecute", "Error", -510),
                                    "Execution Error");
                    success = false;
                }
            }
            catch (System.Exception)
            {
                throw;
            }
            return success;
        }

        /// <summary>
        /// Applies op to a Term in m_currentEntity. Queries go through QueryService&lt;Term&gt;,
        /// and every other case goes through dService.
        /// </summary>
        private bool ExecuteTermOp()
        {
            bool success = true;

            try
            {
                switch (this.op)
                {
                    case OperationEnum.create:
                        // After this returns, the Term in m_currentEntity is the service's version
                        // of the new record.
                        this.m_currentEntity = dService.Add<Term>((Term)this.m_currentEntity);
                        break;

                    case OperationEnum.delete:
                        this.m_currentEntity = dService.Delete<Term>((Term)this.m_currentEntity);
                        break;

                    case OperationEnum.update:
                        ((Term)this.m_currentEntity).sparse = SparseUpdate;
                        ((Term)this.m_currentEntity).sparseSpecified = SparseUpdate;

                        // Update's answer becomes the held Term, so later reads see the server's
                        // copy after the update.
                        this.m_currentEntity = dService.Update<Term>((Term)this.m_currentEntity);
                        break;

                    case OperationEnum.query:
                        QueryService<Term> querySvc = new QueryService<Term>(context);

                        if (maxResults < 0)
                        {
                            // Only a negative value triggers the count. Zero goes to the 500
                            // default without contacting the service.
                            maxResults = querySvc.Count();
                        }
                        if (maxResults == 0)
                        {
                            // Defaulting to max 500
                            maxResults = 500;
                        }
                        else if (maxResults > 500)
                        {
                            // maxResults exceeds Qbs max query lmit, so set to 500
                            maxResults = 500;
                        }

                        // For example, with maxResults already 200 from an earlier call and no max
                        // text in query, the query ends with the max text and " 200".
                        if (!query.Contains(max))
                        {
                            query = query + string.Format(" {0}", max);
                            query = query + string.Format(" {0}", maxResults.ToString());
                        }

                        // A query call discards any Term that was held before it.
                        this.m_currentEntity = querySvc.ExecuteIdsQuery(query, QueryOperationType.query);

                        break;
                    case OperationEnum.@void:
                        this.m_currentEntity = dService.Void<Term>((Term)this.m_currentEntity);
                        break;
                }

                if (this.op == OperationEnum.query)
                {
                    if (this.m_currentEntity == null)
                    {
                        // The severity text "Informational Warning" separates this case from the
                        // "Execution Error" entry used for the other operations.
                        SetError(ref genError,
                                new FMBOError(
                                    "No results found",
                                    "PCQO_RqExecute","Info",1),
                                "Informational Warning");
                        success = false;
                    }
                    else if (this.m_currentEntity.GetType() == typeof(ReadOnlyCollection<Term>))
                    {
                        foreach (Term rsEntity in (ReadOnlyCollection<Term>)this.m_currentEntity)
                        {
                            // Each Term is appended after any rows the list already held, so the
                            // position of this call's first row depends on the list's earlier
                            // contents.
                            this.m_RsEntities.Add(rsEntity);
                        }

                        if (this.m_RsEntities.Count == 0)
                        {
                            this.m_currentEntity = null;
                            SetError(ref genError,
                            new FMBOError(
                                "No results found",
                                "PCQO_RqExecute", "Info", 1), "Informational Warning");

                            success = false;
                        }
                        else
                        {
                            // Otherwise, there are results, set to first instance
                            this.m_currentEntity = this.m_RsEntities[0];
                        }
                    }
                }
                else if (this.m_currentEntity == null)
                {
                    // A void, delete, update or create whose result is null ends here and returns
                    // false.
                    SetError(ref genError,
                                    new FMBOError("There was an error during the operation",
                                    "PCQO_RqExecute", "Error", -510),
                                    "Execution Error");
                    success = false;
                }
            }
            catch (System.Exception)
            {
                throw;
            }
            return success;
        }

        /// <summary>
        /// Applies op to a Vendor in m_currentEntity and reports the outcome through the return
        /// value and genError. The shared fields it changes stay changed for the next call.
        /// </summary>
        private bool ExecuteVendorOp()
        {
            bool success = true;

            try
            {
                switch (this.op)
                {
                    case OperationEnum.create:
                        // A Vendor cast on a non-Vendor entity throws before Add is reached, and
                        // the exception is rethrown to the caller.
                        this.m_currentEntity = dService.Add<Vendor>((Vendor)this.m_currentEntity);
                        break;

                    case OperationEnum.delete:
                        this.m_currentEntity = dService.Delete<Vendor>((Vendor)this.m_currentEntity);
                        break;

                    case OperationEnum.update:
                        ((Vendor)this.m_currentEntity).sparse = SparseUpdate;
                        ((Vendor)this.m_currentEntity).sparseSpecified = SparseUpdate;

                        // The sparse flags are written onto the caller's Vendor object itself, not
                        // onto a copy.
                        this.m_currentEntity = dService.Update<Vendor>((Vendor)this.m_currentEntity);
                        break;

                    case OperationEnum.query:
                        QueryService<Vendor> querySvc = new QueryService<Vendor>(context);

                        if (maxResults < 0)
                        {
                            // Count runs against the same context as the query. For example, with
                            // 90 vendors a negative maxResults becomes 90.
                            maxResults = querySvc.Count();
                        }
                        if (maxResults == 0)
                        {
                            // Defaulting to max 500
                            maxResults = 500;
                        }
                        else if (maxResults > 500)
                        {
                            // maxResults exceeds Qbs max query lmit, so set to 500
                            maxResults = 500;
                        }

                        // An existing max text in query takes priority, so maxResults set above is
                        // used only when the limit is appended here.
                        if (!query.Contains(max))
                        {
                            query = query + string.Format(" {0}", max);
                            query = query + string.Format(" {0}", maxResults.ToString());
                        }

                        // ExecuteIdsQuery is given the final query text, with the limit if one was
                        // added.
                        this.m_currentEntity = querySvc.ExecuteIdsQuery(query, QueryOperationType.query);

                        break;
                    case OperationEnum.@void:
                        this.m_currentEntity = dService.Void<Vendor>((Vendor)this.m_currentEntity);
                        break;
                }

                if (this.op == OperationEnum.query)
                {
                    if (this.m_currentEntity == null)
                    {
                        // genError is passed by ref, so SetError can replace the error object the
                        // caller sees.
                        SetError(ref genError,
                                new FMBOError(
                                    "No results found",
                                    "PCQO_RqExecute","Info",1),
                                "Informational Warning");
                        success = false;
                    }
                    else if (this.m_currentEntity.GetType() == typeof(ReadOnlyCollection<Vendor>))
                    {
                        foreach (Vendor rsEntity in (ReadOnlyCollection<Vendor>)this.m_currentEntity)
                        {
                            // Every returned Vendor is added, and the number of added rows is at
                            // most the limit placed in the query.
                            this.m_RsEntities.Add(rsEntity);
                        }

                        if (this.m_RsEntities.Count == 0)
                        {
                            this.m_currentEntity = null;
                            SetError(ref genError,
                            new FMBOError(
                                "No results found",
                                "PCQO_RqExecute", "Info", 1), "Informational Warning");

                            success = false;
                        }
                        else
                        {
                            // Otherwise, there are results, set to first instance
                            this.m_currentEntity = this.m_RsEntities[0];
                        }
                    }
                }
                else if (this.m_currentEntity == null)
                {
                    // This is the only error entry for non-query operations. Exceptions do not
                    // produce one.
                    SetError(ref genError,
                                    new FMBOError("There was an error during the operation",
                                    "PCQO_RqExecute", "Error", -510),
                                    "Execution Error");
                    success = false;
                }
            }
            catch (System.Exception)
            {
                throw;
            }
            return success;
        }

        /// <summary>
        /// Applies op to an Attachable in m_currentEntity through the same create, delete, update,
        /// query and void paths as the other methods.
        /// </summary>
        private bool ExecuteAttachableOp()
        {
            bool success = true;

            try
            {
                switch (this.op)
                {
                    case OperationEnum.create:
                        // The Attachable returned by Add replaces the one sent. A null return
                        // gives a -510 error below.
                        this.m_currentEntity = dService.Add<Attachable>((Attachable)this.m_currentEntity);
                        break;

                    case OperationEnum.delete:
                        this.m_currentEntity = dService.Delete<Attachable>((Attachable)this.m_currentEntity);
                        break;

                    case OperationEnum.update:
                        ((Attachable)this.m_currentEntity).sparse = SparseUpdate;
                        ((Attachable)this.m_currentEntity).sparseSpecified = SparseUpdate;

                        // The held Attachable is sent with its sparse flags set from SparseUpdate,
                        // and the response becomes the new held value.
                        this.m_currentEntity = dService.Update<Attachable>((Attachable)this.m_currentEntity);
                        break;

                    case OperationEnum.query:
                        QueryService<Attachable> querySvc = new QueryService<Attachable>(context);

                        if (maxResults < 0)
                        {
                            // A negative limit costs an extra Count call. A positive limit of 500
                            // or less is used exactly as given, so 120 stays 120.
                            maxResults = querySvc.Count();
                        }
                        if (maxResults == 0)
                        {
                            // Defaulting to max 500
                            maxResults = 500;
                        }
                        else if (maxResults > 500)
                        {
                            // maxResults exceeds Qbs max query lmit, so set to 500
                            maxResults = 500;
                        }

                        // Both the max text and the number are appended only inside this check, so
                        // they are added together or not at all.
                        if (!query.Contains(max))
                        {
                            query = query + string.Format(" {0}", max);
                            query = query + string.Format(" {0}", maxResults.ToString());
                        }

                        // The raw result goes into m_currentEntity, and only the type check below
                        // turns it into a list of Attachable rows.
                        this.m_currentEntity = querySvc.ExecuteIdsQuery(query, QueryOperationType.query);

                        break;
                    case OperationEnum.@void:
                        this.m_currentEntity = dService.Void<Attachable>((Attachable)this.m_currentEntity);
                        break;
                }

                if (this.op == OperationEnum.query)
                {
                    if (this.m_currentEntity == null)
                    {
                        // Recorded when the query returned null. The held entity is already null
                        // at this point, so nothing else needs resetting.
                        SetError(ref genError,
                                new FMBOError(
                                    "No results found",
                                    "PCQO_RqExecute","Info",1),
                                "Informational Warning");
                        success = false;
                    }
                    else if (this.m_currentEntity.GetType() == typeof(ReadOnlyCollection<Attachable>))
                    {
                        foreach (Attachable rsEntity in (ReadOnlyCollection<Attachable>)this.m_currentEntity)
                        {
                            // The list receives each Attachable in the order the collection yields
                            // it.
                            this.m_RsEntities.Add(rsEntity);
                        }

                        if (this.m_RsEntities.Count == 0)
                        {
                            this.m_currentEntity = null;
                            SetError(ref genError,
                            new FMBOError(
                                "No results found",
                                "PCQO_RqExecute", "Info", 1), "Informational Warning");

                            success = false;
                        }
                        else
                        {
                            // Otherwise, there are results, set to first instance
                            this.m_currentEntity = this.m_RsEntities[0];
                        }
                    }
                }
                else if (this.m_currentEntity == null)
                {
                    // Raised when the operation ran but the service gave back no entity.
                    SetError(ref genError,
                                    new FMBOError("There was an error during the operation",
                                    "PCQO_RqExecute", "Error", -510),
                                    "Execution Error");
                    success = false;
                }
            }
            catch (System.Exception)
            {
                throw;
            }
            return success;
        }

        /// <summary>
        /// Applies op to a CompanyInfo held in m_currentEntity. Its limit and error handling match
        /// the other eight methods exactly.
        /// </summary>
        private bool ExecuteCompanyInfoOp()
        {
            bool success = true;

            try
            {
                switch (this.op)
                {
                    case OperationEnum.create:
                        // The returned CompanyInfo replaces the one sent, so later reads of
                        // m_currentEntity see the service's answer.
                        this.m_currentEntity = dService.Add<CompanyInfo>((CompanyInfo)this.m_currentEntity);
                        break;

                    case OperationEnum.delete:
                        this.m_currentEntity = dService.Delete<CompanyInfo>((CompanyInfo)this.m_currentEntity);
                        break;

                    case OperationEnum.update:
                        ((CompanyInfo)this.m_currentEntity).sparse = SparseUpdate;
                        ((CompanyInfo)this.m_currentEntity).sparseSpecified = SparseUpdate;

                        // The update sends the held CompanyInfo, and a null response from the
                        // service turns into the -510 error below.
                        this.m_currentEntity = dService.Update<CompanyInfo>((CompanyInfo)this.m_currentEntity);
                        break;

                    case OperationEnum.query:
                        QueryService<CompanyInfo> querySvc = new QueryService<CompanyInfo>(context);

                        if (maxResults < 0)
                        {
                            // A negative maxResults is replaced by the count of CompanyInfo rows.
                            // For example, a count of 1 keeps 1 as the limit.
                            maxResults = querySvc.Count();
                        }
                        if (maxResults == 0)
                        {
                            // Defaulting to max 500
                            maxResults = 500;
                        }
                        else if (maxResults > 500)
                        {
                            // maxResults exceeds Qbs max query lmit, so set to 500
                            maxResults = 500;
                        }

                        // If query already has the max text, the limit from maxResults is not
                        // applied to it.
                        if (!query.Contains(max))
                        {
                            query = query + string.Format(" {0}", max);
                            query = query + string.Format(" {0}", maxResults.ToString());
                        }

                        // The query result is checked below against
                        // ReadOnlyCollection<CompanyInfo> only.
                        this.m_currentEntity = querySvc.ExecuteIdsQuery(query, QueryOperationType.query);

                        break;
                    case OperationEnum.@void:
                        this.m_currentEntity = dService.Void<CompanyInfo>((CompanyInfo)this.m_currentEntity);
                        break;
                }

                if (this.op == OperationEnum.query)
                {
                    if (this.m_currentEntity == null)
                    {
                        // A null query answer gives this informational entry and a false return,
                        // with m_RsEntities left as it was.
                        SetError(ref genError,
                                new FMBOError(
                                    "No results found",
                                    "PCQO_RqExecute","Info",1),
                                "Informational Warning");
                        success = false;
                    }
                    else if (this.m_currentEntity.GetType() == typeof(ReadOnlyCollection<CompanyInfo>))
                    {
                        foreach (CompanyInfo rsEntity in (ReadOnlyCollection<CompanyInfo>)this.m_currentEntity)
                        {
                            // Rows are added after anything already in m_RsEntities, and the first
                            // list entry becomes the held entity below.
                            this.m_RsEntities.Add(rsEntity);
                        }

                        if (this.m_RsEntities.Count == 0)
                        {
                            this.m_currentEntity = null;
                            SetError(ref genError,
                            new FMBOError(
                                "No results found",
                                "PCQO_RqExecute", "Info", 1), "Informational Warning");

                            success = false;
                        }
                        else
                        {
                            // Otherwise, there are results, set to first instance
                            this.m_currentEntity = this.m_RsEntities[0];
                        }
                    }
                }
                else if (this.m_currentEntity == null)
                {
                    // Any non-query operation that left m_currentEntity null records this error
                    // before the method returns false.
                    SetError(ref genError,
                                    new FMBOError("There was an error during the operation",
                                    "PCQO_RqExecute", "Error", -510),
                                    "Execution Error");
                    success = false;
                }
            }
            catch (System.Exception)
            {
                // Exceptions leave the method unchanged, so the caller must catch them itself. The
                // return value covers only null and empty results.
                throw;
            }
            return success;
        }
    }


}
