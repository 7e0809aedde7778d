/*
 * Sends one request to the accounting data service and keeps its request and response for later
 * reading. Callers can then walk through the response records and build nested records for the
 * next request. RqExecute checks that a session has begun and adds a paging clause to a query. It
 * then picks a per-entity Execute method by the runtime type of m_currentEntity, stores the
 * request and response, and turns any thrown exception into a recorded error. The Rs methods step
 * through m_RsEntities and descend into the related records of a response on a navigation stack.
 * The Rq methods push new child records onto a separate request stack, and LinkRelatedRecord
 * attaches each one to its owner when it is closed. SGetXML serialises whichever request or
 * response was stored last.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using Intuit.Ipp.Security;
using Intuit.Ipp.QueryFilter;
using Intuit.Ipp.Data;
using Intuit.Ipp.DataService;
using Intuit.Ipp.Core;
using Intuit.Ipp.Exception;
using System.Data;
using System.Reflection;
using System.Xml.Serialization;
using System.Linq;
using Intuit.Ipp.LinqExtender;
using System.Windows.Forms;

namespace FMBC_OE.IPPPkg
{
    public partial class QBFuncs
    {
        #region ExternalFunctions

        /// <summary>
        /// Failures are recorded through SetError and reported by returning false. Both catch
        /// blocks return false, so no exception from the per-entity methods reaches the caller.
        /// </summary>
        public bool RqExecute()
        {
            bool rtnValue = true;
            // Clears any error left by an earlier call, so the caller sees only this call's
            // outcome.
            ClearError();

            // Without a begun session nothing is sent, and the -1001 error is returned before any
            // state is touched.
            if (!sessionBegun)
            {
                SetError(ref genError, new FMBOError("Session not authenticated or begun", "ELVATIX_RqExecute", "Error", -1001),
                    "An error occurred during execution");
                return false;
            }

            // Each dispatch branch below compares this exact runtime type with ==. A type derived
            // from a listed entity therefore matches no branch and ends in the -505 error.
            System.Type currentType = m_currentEntity.GetType();
            // The paging clause built from start and startPos is appended only when the query text
            // doesn't already contain start. Running the same query string again therefore doesn't
            // append it a second time.
            if (op == OperationEnum.query)
            {
                if(!query.Contains(start))
                {
                    query = query + String.Format(" {0} {1}", start, startPos);
                }
            }
            else
            {
                // For a change operation the entity itself is the request, kept so that
                // SGetXML("request") can serialise it.
                m_Request = m_currentEntity;
            }

            try
            {
                // The branches use exact equality, so their order doesn't affect which method
                // runs. Any entity type not listed falls to the final else.
                if (currentType == typeof(Intuit.Ipp.Data.Customer))
                { rtnValue = ExecuteCustomerOp(); }
                else if (currentType == typeof(Intuit.Ipp.Data.Bill))
                { rtnValue = ExecuteBillOp(); }
                else if (currentType == typeof(Intuit.Ipp.Data.Invoice))
                { rtnValue = ExecuteInvoiceOp(); }
                else if (currentType == typeof(Intuit.Ipp.Data.BillPayment))
                { rtnValue = ExecuteBillPaymentOp(); }
                else if (currentType == typeof(Intuit.Ipp.Data.Class))
                { rtnValue = ExecuteClassOp(); }
                else if (currentType == typeof(Intuit.Ipp.Data.CompanyInfo))
                { rtnValue = ExecuteCompanyInfoOp(); }
                else if (currentType == typeof(Intuit.Ipp.Data.Account))
                { rtnValue = ExecuteAccountOp(); }
                else if (currentType == typeof(Intuit.Ipp.Data.Attachable))
                { rtnValue = ExecuteAttachableOp(); }
                else if (currentType == typeof(Intuit.Ipp.Data.CreditMemo))
                { rtnValue = ExecuteCreditMemoOp(); }
                else if (currentType == typeof(Intuit.Ipp.Data.Department))
                { rtnValue = ExecuteDepartmentOp(); }
                else if (currentType == typeof(Intuit.Ipp.Data.Employee))
                { rtnValue = ExecuteEmployeeOp(); }
                else if (currentType == typeof(Intuit.Ipp.Data.Estimate))
                { rtnValue = ExecuteEstimateOp(); }
                else if (currentType == typeof(Intuit.Ipp.Data.Item))
                { rtnValue = ExecuteItemOp(); }
                else if (currentType == typeof(Intuit.Ipp.Data.JournalEntry))
                { rtnValue = ExecuteJournalEntryOp(); }
                else if (currentType == typeof(Intuit.Ipp.Data.PaymentMethod))
                { rtnValue = ExecutePaymentMethodOp(); }
                else if (currentType == typeof(Intuit.Ipp.Data.Payment))
                { rtnValue = ExecutePaymentOp(); }
                else if (currentType == typeof(Intuit.Ipp.Data.Preferences))
                { rtnValue = ExecutePreferencesOp(); }
                else if (currentType == typeof(Intuit.Ipp.Data.Purchase))
                { rtnValue = ExecutePurchaseOp(); }
                else if (currentType == typeof(Intuit.Ipp.Data.PurchaseOrder))
                { rtnValue = ExecutePurchaseOrderOp(); }
                else if (currentType == typeof(Intuit.Ipp.Data.SalesReceipt))
                { rtnValue = ExecuteSalesReceiptOp(); }
                else if (currentType == typeof(Intuit.Ipp.Data.TaxCode))
                { rtnValue = ExecuteTaxCodeOp(); }
                else if (currentType == typeof(Intuit.Ipp.Data.TaxRate))
                { rtnValue = ExecuteTaxRateOp(); }
                else if (currentType == typeof(Intuit.Ipp.Data.Term))
                { rtnValue = ExecuteTermOp(); }
                else if (currentType == typeof(Intuit.Ipp.Data.TimeActivity))
                { rtnValue = ExecuteTimeActivityOp(); }
                else if (currentType == typeof(Intuit.Ipp.Data.VendorCredit))
                { rtnValue = ExecuteVendorCreditOp(); }
                else if (currentType == typeof(Intuit.Ipp.Data.Vendor))
                { rtnValue = ExecuteVendorOp(); }
                else
                {
                    // With rtnValue false the response block below is skipped. For a query,
                    // m_Request is still set to the query text further down.
                    SetError(ref genError, new FMBOError("Invalid entity for execution", "ELVATIX_RqExecute", "Error", -505),
                        "An error occurred during execution");
                    rtnValue = false;
                }

                if(rtnValue)
                {
                    // A successful run resets the request-side related counter.
                    // RqCloseRelatedRecord then reports -509 until RqAddRelatedRecord is called
                    // again.
                    m_RqRelatedIndex = 0;
                    // When a change returns no records, the entity the service sent back is the
                    // single response record. A query keeps only the records it found.
                    if (m_RsEntities.Count < 1 && op != OperationEnum.query)
                    {
                        m_RsEntities.Add(m_currentEntity);
                    }
                    // m_Response holds the list object itself, so later changes to m_RsEntities
                    // also show through m_Response.
                    m_Response = m_RsEntities;
                }
                // For a query, the stored request is the final query string, including any paging
                // clause appended above.
                if (op == OperationEnum.query)
                {
                    m_Request = query;
                    if (m_currentEntity != null)
                    {
                        // This is a plain substring test, so the text must contain count(*)
                        // written exactly that way, with no spaces inside the parentheses.
                        if (query.Contains("count(*)"))
                        {
                            m_RsCountedEntities = m_RsEntities.Count;
                            countingEntities = true;
                        }
                        // With exactly one record, the response becomes m_currentEntity instead of
                        // the list. SGetXML then serialises a single object rather than an array.
                        if (m_RsEntities.Count == 1) { m_Response = m_currentEntity; }
                    }
                    else
                    {
                        // With no current entity after a query, the response is this literal
                        // string, and SGetXML serialises it as a string.
                        m_Response = "<QueryResponse/>";
                    }
                }
            }
            catch (ValidationException ex)
            {
                // A code of "0", "" or null maps to -1000, and any other code is converted with
                // Convert.ToInt32. For example, ErrorCode "400" gives errNo 400.
                int errNo = -1;
                FMBOError newError;

                if (ex.ErrorCode == "0" || ex.ErrorCode == "" || ex.ErrorCode == null)
                {
                    errNo = -1000;
                }
                else
                {
                    errNo = Convert.ToInt32(ex.ErrorCode);
                }

                // Only the first inner error is reported. Its Message and Detail are joined with
                // CRLF, and its Element becomes the error's source field.
                if (ex.InnerExceptions != null && ex.InnerExceptions.Count > 0)
                {
                    newError = new FMBOError(String.Format("{0}\r\n{1}", ex.InnerExceptions[0].Message,
                        ex.InnerExceptions[0].Detail), ex.InnerExceptions[0].Element,
                        "Exception", errNo);
                }
                else
                {
                    newError = new FMBOError(ex.Message, ex.Source, "Exception", errNo);
                }

                SetError(ref genError, newError, "An error occurred during execution");
                if (op == OperationEnum.query)
                {
                    m_Request = query;
                }
                // The exception object itself becomes the response, so SGetXML("response") hands
                // the exception to CreateXML.
                m_Response = ex;
                return false;
            }
            catch (Exception ex)
            {
                // Exceptions that wrap a ValidationException or IdsException one level down are
                // unwrapped and reported like a direct ValidationException. Both tests use exact
                // type equality, so a subclass of either falls to the generic branch with -990.
                if (ex.InnerException != null && ex.InnerException.GetType() == typeof(ValidationException))
                {
                    ValidationException vex = (ValidationException)ex.InnerException;
                    int errNo = -1;
                    FMBOError newError;

                    if (vex.ErrorCode == "0" || vex.ErrorCode == "" || vex.ErrorCode == null)
                    {
                        errNo = -1000;
                    }
                    else
                    {
                        errNo = Convert.ToInt32(vex.ErrorCode);
                    }

                    if (vex.InnerExceptions != null && vex.InnerExceptions.Count > 0)
                    {
                        newError = new FMBOError(String.Format("{0}\r\n{1}", vex.InnerExceptions[0].Message,
                            vex.InnerExceptions[0].Detail), vex.InnerExceptions[0].Element,
                            "Exception", errNo);
                    }
                    else
                    {
                        newError = new FMBOError(vex.Message, vex.Source, "Exception", errNo);
                    }

                    SetError(ref genError, newError, "An error occurred during execution");
                    if (op == OperationEnum.query)
                    {
                        m_Request = query;
                    }
                    m_Response = vex;
                }
                else if (ex.InnerException != null && ex.InnerException.GetType() == typeof(IdsException))
                {
                    IdsException iex = (IdsException)ex.InnerException;
                    int errNo = -1;
                    FMBOError newError;

                    // This uses the same mapping as above: an empty, null or "0" code gives -1000,
                    // and any other code is converted with Convert.ToInt32.
                    if (iex.ErrorCode == "0" || iex.ErrorCode == "" || iex.ErrorCode == null)
                    {
                        errNo = -1000;
                    }
                    else
                    {
                        errNo = Convert.ToInt32(iex.ErrorCode);
                    }

                    if (iex.InnerExceptions != null && iex.InnerExceptions.Count > 0)
                    {
                        newError = new FMBOError(String.Format("{0}\r\n{1}", iex.InnerExceptions[0].Message,
                            iex.InnerExceptions[0].Detail), iex.InnerExceptions[0].Element,
                            "Exception", errNo);
                    }
                    else
                    {
                        newError = new FMBOError(iex.Message, iex.Source, "Exception", errNo);
                    }

                    SetError(ref genError, newError, "An error occurred during execution");
                    if (op == OperationEnum.query)
                    {
                        m_Request = query;
                    }
                    m_Response = iex;
                }
                else
                {
                    // Reports the innermost exception up to two levels down. If A wraps B and B
                    // wraps C, C's message is reported; anything below C is not followed.
                    if (ex.InnerException != null && ex.InnerException.InnerException != null)
                    { ex = ex.InnerException.InnerException; }
                    else if (ex.InnerException != null)
                    { ex = ex.InnerException; }
                    SetError(ref genError, new FMBOError(ex.Message, ex.Source, "Exception", -990),
                        "An error occurred during execution");
                    if (op == OperationEnum.query)
                    {
                        m_Request = query;
                    }
                    m_Response = ex;
                }
                // Every branch of this catch records an error and stores the exception as the
                // response before returning false.
                return false;
            }
            return rtnValue;
        }

        /// <summary>
        /// Positions the cursor on the first response record and resets the navigation stack to
        /// that single top-level entry.
        /// </summary>
        public bool RsOpenFirstRecord()
        {
            ClearError();
            if (m_RsEntities == null || m_RsEntities.Count == 0)
            {
                SetError(ref genError, new FMBOError("ELVATIX_RqExecute not called or no records available", "ELVATIX_RsOpenFirstRecord", "Error", -504),
                    "Error opening first record");
                return false;
            }
            try
            {
                m_RsEntIndex = 0;
                // The post-increment leaves m_RsEntIndex at 1, the slot RsOpenNextRecord reads
                // next. With three records, first opens [0], the next two calls open [1] and [2],
                // and a further call sets atEndOfList.
                m_currentEntity = m_RsEntities[m_RsEntIndex++];
                m_RsNavIndex = 0;
                // Clearing drops any related levels left from an earlier walk. Entry 0 of the
                // stack is the top-level record, and related levels are appended above it.
                m_RsNavigation.Clear();
                m_RsNavigation.Add(m_currentEntity);
                // Opening the first record always clears the end flag, even when the list holds
                // only one record.
                atEndOfList = false;
            }
            catch (Exception ex)
            {
                SetError(ref genError, new FMBOError(ex.Message, ex.Source, "Exception", -990),
                    "Error executing an operation");
                return false;
            }
            return true;
        }

        public bool RsOpenNextRecord()
        {
            ClearError();
            // An empty list is an error only when no entity is loaded. With an entity still
            // loaded, the index check below finds the end and returns true with atEndOfList set.
            if (m_RsEntities == null || m_RsEntities.Count == 0)
            {

                if (m_currentEntity == null)
                {
                    SetError(ref genError, new FMBOError("ELVATIX_RqExecute not called or no records available", "ELVATIX_RsOpenNextRecord", "Error", -504),
                        "Error opening next record");
                    return false;
                }
            }
            // Running past the end returns true, not false; callers detect the end through
            // atEndOfList. m_currentEntity stays on the last record.
            if(m_RsEntIndex > m_RsEntities.Count - 1)
            {
                atEndOfList = true;
                return true;
            }
            try
            {
                m_currentEntity = m_RsEntities[m_RsEntIndex++];
                // The stack entry at m_RsNavIndex is replaced in place, so the stack depth doesn't
                // change. With no related level open that index is 0, the top-level slot.
                m_RsNavigation.RemoveAt(m_RsNavIndex);
                m_RsNavigation.Insert(m_RsNavIndex, m_currentEntity);
            }
            catch (Exception ex)
            {
                SetError(ref genError, new FMBOError(ex.Message, ex.Source, "Exception", -990),
                    "Error executing an operation");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Descends one level, from the current record into its property named by type, and opens
        /// the first record found there.
        /// </summary>
        public bool RsOpenFirstRelatedRecord(string type)
        {
            ClearError();
            if (m_currentEntity == null)
            {
                SetError(ref genError, new FMBOError("No entity is currently loaded", "ELVATIX_OpenFirstRelatedRecord", "Error", -504),
                    "Error opening first related record");
                return false;
            }
            atEndOfList = false;
            object relatedRecord = null;
            List<object> relatedRecords = new List<object>();
            try
            {
                System.Type currentType = m_currentEntity.GetType();
                // GetProperty matches the name exactly, including case. When no such property
                // exists, AnyIntuitObject is read instead, which is where a Line holds its detail.
                // If neither exists, getter is null and the call fails with -990.
                PropertyInfo getter = currentType.GetProperty(type);
                if (getter == null)
                {
                    getter = currentType.GetProperty("AnyIntuitObject");
                }
                relatedRecord = getter.GetValue(m_currentEntity, null);
                if (relatedRecord != null)
                {
                    // A reference-type array is taken as object[] and its elements copied. For
                    // example, a Line[] of three lines gives three entries, and the first is
                    // opened.
                    if (relatedRecord.GetType().IsArray)
                    {
                        relatedRecords.AddRange((object[])relatedRecord);
                    }
                    else
                    {
                        relatedRecords.Add(relatedRecord);
                    }
                    // Only the first element is opened here. RsOpenNextRelatedRecord reaches the
                    // rest by reading the property from the owner again.
                    m_currentEntity = relatedRecords[0];
                    // The record opened, not the array it sits in, is pushed, so the level below
                    // finds its owner here; the stack grows by one entry per related level.
                    m_RsNavigation.Add(m_currentEntity);
                    m_RsNavIndex++;
                    // The outer level's related index is saved so that RsCloseRelatedRecord can
                    // restore it. The type name is saved so that RsOpenNextRelatedRecord knows
                    // which property to read again. The new level then starts at index 0.
                    m_RsRelatedRecordIndices.Add(m_RsRelatedIndex);
                    m_RsRelatedRecordTypes.Add(type);
                    m_RsRelatedIndex = 0;
                }
                else
                {
                    // A null property value is reported as -506 and leaves the navigation state
                    // unchanged.
                    SetError(ref genError, new FMBOError("The related record was not found", "ELVATIX_OpenFirstRelatedRecord", "Error", -506),
                        "Error opening first related record");
                    return false;
                }
            }
            catch (Exception ex)
            {
                SetError(ref genError, new FMBOError(ex.Message, ex.Source, "Exception", -990),
                    "Error opening the first related record");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Moves to the next sibling within the related level opened by RsOpenFirstRelatedRecord,
        /// using the owner and property name saved by that call.
        /// </summary>
        public bool RsOpenNextRelatedRecord()
        {
            ClearError();
            if (m_currentEntity == null)
            {
                SetError(ref genError, new FMBOError("No entity is currently loaded", "ELVATIX_OpenFirstRelatedRecord", "Error", -504),
                    "Error opening first related record");
                return false;
            }
            object relatedRecord = null;
            List<object> relatedRecords = new List<object>();
            try
            {
                // The owner sits one entry below the top of the stack. With no related level open,
                // m_RsNavIndex is 0, the read at -1 throws, and the call ends with -990 without
                // changing any state.
                object owner = m_RsNavigation[m_RsNavIndex - 1];
                string type = m_RsRelatedRecordTypes.Last();
                System.Type currentType = owner.GetType();
                PropertyInfo getter = currentType.GetProperty(type);
                if (getter == null)
                {
                    getter = currentType.GetProperty("AnyIntuitObject");
                }
                // The property is read from the owner again on each call, so records added to or
                // removed from it between calls are seen.
                relatedRecord = getter.GetValue(owner, null);
                if (relatedRecord != null)
                {
                    if (relatedRecord.GetType().IsArray)
                    {
                        relatedRecords.AddRange((object[])relatedRecord);
                    }
                    else
                    {
                        relatedRecords.Add(relatedRecord);
                    }
                    // Example with three lines: the first open shows index 0, and the next two
                    // calls show 1 and 2. A fourth call raises the index to 3, sets atEndOfList
                    // and leaves m_currentEntity on the last line.
                    m_RsRelatedIndex++;
                    if (m_RsRelatedIndex < relatedRecords.Count)
                    { 
                        m_currentEntity = relatedRecords[m_RsRelatedIndex];
                        // The top stack entry is overwritten rather than pushed, so the depth
                        // stays the same and a deeper descent finds this sibling as its owner.
                        m_RsNavigation[m_RsNavIndex] = m_currentEntity;
                        // The last saved index is overwritten with this level's position.
                        // RsCloseRelatedRecord removes that entry and restores m_RsRelatedIndex
                        // from the one before it.
                        m_RsRelatedRecordIndices.RemoveAt(m_RsRelatedRecordIndices.Count - 1);
                        m_RsRelatedRecordIndices.Add(m_RsRelatedIndex);
                    }
                    else
                    {
                        atEndOfList = true;
                    }
                }
                else
                {
                    SetError(ref genError, new FMBOError("The related record was not found", "ELVATIX_OpenFirstRelatedRecord", "Error", -506),
                        "Error opening first related record");
                    return false;
                }
            }
            catch (Exception ex)
            {
                SetError(ref genError, new FMBOError(ex.Message, ex.Source, "Exception", -990),
                    "Error opening next related record");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Undoes one RsOpenFirstRelatedRecord: pops the top stack entry and makes its owner the
        /// current record again.
        /// </summary>
        public bool RsCloseRelatedRecord()
        {
            ClearError();
            if (m_currentEntity == null)
            {
                SetError(ref genError, new FMBOError("No entity is currently loaded", "ELVATIX_OpenFirstRelatedRecord", "Error", -504),
                    "Error opening first related record");
                return false;
            }
            try
            {
                // The owner is read before anything is removed. With no level open, the read at
                // index -1 throws, so the -990 error leaves the stack and lists unchanged.
                object owner = m_RsNavigation[m_RsNavIndex - 1];
                m_RsNavigation.RemoveAt(m_RsNavIndex);
                m_currentEntity = owner;
                m_RsNavIndex--;
                m_RsRelatedRecordIndices.RemoveAt(m_RsRelatedRecordIndices.Count - 1);
                m_RsRelatedRecordTypes.RemoveAt(m_RsRelatedRecordTypes.Count - 1);
                // After the last related level is closed, the index falls back to 0. Otherwise it
                // takes the value now at the top of the saved list.
                if (m_RsRelatedRecordIndices.Count > 0)
                {
                    m_RsRelatedIndex = m_RsRelatedRecordIndices.Last();
                }
                else
                {
                    m_RsRelatedIndex = 0;
                }
                // Clearing the end flag lets the outer level carry on stepping after an inner
                // level ran to its end.
                atEndOfList = false;
            }
            catch (Exception ex)
            {
                SetError(ref genError, new FMBOError(ex.Message, ex.Source, "Exception", -990),
                    "Error closing a related record");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates an empty child record, makes it current and pushes it on the request stack. A
        /// Line or other property record is attached to its owner only when RqCloseRelatedRecord
        /// runs. A line detail is attached at once to the newest open Line.
        /// </summary>
        public bool RqAddRelatedRecord(string type)
        {
            ClearError();
            bool returnValue = true;
            // Reset at the start, so an early failure leaves the flag false.
            addingALine = false;
            try
            {
                // Enum.IsDefined is case-sensitive, so line-related names must match a
                // LineDetailTypeEnum name exactly or be "Line" or "TaxLine". Every other name is
                // treated as a property name in the branch below.
                if (Enum.IsDefined(typeof(LineDetailTypeEnum), type) || type == "Line" || type == "TaxLine")
                {
                    object relatedRecord;
                    if (type == "Line")
                    {
                        relatedRecord = new Line();
                    }
                    else if (type == "TaxLine")
                    {
                        // A TaxLine is a plain Line. The only difference is that the stored type
                        // name "TaxLine" becomes the property name LinkRelatedRecord sets when it
                        // is closed.
                        relatedRecord = new Line();
                    }
                    else if (type == "PaymentLineDetail")
                    {
                        relatedRecord = new PaymentLineDetail();
                    }
                    else if (type == "DiscountLineDetail")
                    {
                        relatedRecord = new DiscountLineDetail();
                    }
                    else if (type == "TaxLineDetail")
                    {
                        relatedRecord = new TaxLineDetail();
                    }
                    else if (type == "SalesItemLineDetail")
                    {
                        relatedRecord = new SalesItemLineDetail();
                    }
                    else if (type == "DescriptionLineDetail")
                    {
                        relatedRecord = new DescriptionLineDetail();
                    }
                    else if (type == "DescriptionOnly")
                    {
                        relatedRecord = new DescriptionLineDetail();
                    }
                    else if (type == "ItemBasedExpenseLineDetail")
                    {
                        relatedRecord = new ItemBasedExpenseLineDetail();
                    }
                    else if (type == "AccountBasedExpenseLineDetail")
                    {
                        relatedRecord = new AccountBasedExpenseLineDetail();
                    }
                    else if (type == "DepositLineDetail")
                    {
                        relatedRecord = new DepositLineDetail();
                    }
                    else if (type == "PurchaseOrderItemLineDetail")
                    {
                        relatedRecord = new PurchaseOrderItemLineDetail();
                    }
                    else if (type == "ItemReceiptLineDetail")
                    {
                        relatedRecord = new ItemReceiptLineDetail();
                    }
                    else if (type == "JournalEntryLineDetail")
                    {
                        relatedRecord = new JournalEntryLineDetail();
                    }
                    else if (type == "GroupLineDetail")
                    {
                        relatedRecord = new GroupLineDetail();
                    }
                    else if (type == "SubTotalLineDetail")
                    {
                        relatedRecord = new SubTotalLineDetail();
                    }
                    else
                    {
                        SetError(ref genError, new FMBOError("Invalid type of related record", "ELVATIX_RqAddRelatedRecord", "Error", -507),
                            "An error occurred while adding a related record");
                        return false;
                    }
                    // addingALine tells RqCloseRelatedRecord not to link a detail through
                    // LinkRelatedRecord, because details are attached to their Line here. A Line
                    // itself is linked to its owner when it is closed.
                    addingALine = relatedRecord.GetType() != typeof(Line);
                    // A detail needs an open Line to hang on. Without one the call fails with
                    // -508, and addingALine has already been set from the type test above.
                    if(relatedRecord.GetType() != typeof(Line))
                    {
                        if (m_RqLines.Count == 0)
                        {
                            SetError(ref genError, new FMBOError("Cannot add a line detail without first adding a Line", "ELVATIX_RqAddRelatedRecord", "Error", -508),
                                "An error occurred while adding a related record");
                            return false;
                        }
                        ((Line)m_RqLines.ElementAt<object>(m_RqLinesIndex - 1)).AnyIntuitObject = relatedRecord;
                        ((Line)m_RqLines.ElementAt<object>(m_RqLinesIndex - 1)).DetailType =
                            (LineDetailTypeEnum)Enum.Parse(typeof(LineDetailTypeEnum), type);
                        ((Line)m_RqLines.ElementAt<object>(m_RqLinesIndex - 1)).DetailTypeSpecified = true;
                    }
                    else
                    {
                        // Open Lines are kept in m_RqLines so that later details know which Line
                        // to attach to. RqCloseRelatedRecord pops a Line from here when it is
                        // closed.
                        m_RqLines.Add(relatedRecord);
                        m_RqLinesIndex++;
                    }
                    // Lines and details are both pushed, so each add needs its own matching
                    // RqCloseRelatedRecord.
                    m_RqNavigation.Add(relatedRecord);
                    m_RqNavIndex++;
                    m_currentEntity = relatedRecord;
                    m_RqRelatedRecordTypes.Add(type);
                    m_RqRelatedIndex++;
                }
                else
                {
                    object relatedRecord;
                    // The type name must be a property of the current record, and the property's
                    // declared type decides which object is created. A null current record throws
                    // here and ends in -990.
                    System.Type currentType = m_currentEntity.GetType();
                    PropertyInfo getter = currentType.GetProperty(type);
                    if (getter != null)
                    {
                        currentType = getter.PropertyType;
                        if (currentType == typeof(PhysicalAddress))
                        {
                            relatedRecord = new PhysicalAddress();
                        }
                        else if (currentType == typeof(JobInfo))
                        {
                            relatedRecord = new JobInfo();
                        }
                        else if (currentType == typeof(CustomField))
                        {
                            relatedRecord = new CustomField();
                        }
                        else if (currentType == typeof(CustomField[]))
                        {
                            // For a CustomField[] property, the new field is written into the
                            // first null slot of the array the property returns, or of a new
                            // three-slot array when it returns null. A full array leaves the new
                            // field unplaced there.
                            CustomField[] customFields = (CustomField[])getter.GetValue(m_currentEntity, null);
                            if (customFields == null) { customFields = new CustomField[3]; }
                            relatedRecord = new CustomField();
                            for (int i = 0; i < customFields.Length; i++)
                            {
                                if (customFields[i] == null)
                                {
                                    customFields[i] = (CustomField)relatedRecord; break;
                                }
                            }
                        }
                        else if (currentType == typeof(CheckPayment))
                        {
                            relatedRecord = new CheckPayment();
                        }
                        else if (currentType == typeof(CreditCardPayment))
                        {
                            relatedRecord = new CreditCardPayment();
                        }
                        else if (currentType == typeof(TxnTaxDetail))
                        {
                            relatedRecord = new TxnTaxDetail();
                        }
                        else if (currentType == typeof(BillPaymentCheck))
                        {
                            relatedRecord = new BillPaymentCheck();
                        }
                        else if (currentType == typeof(BillPaymentCreditCard))
                        {
                            relatedRecord = new BillPaymentCreditCard();
                        }
                        else if (currentType == typeof(LinkedTxn))
                        {
                            relatedRecord = new LinkedTxn();
                        }
                        else if (currentType == typeof(LinkedTxn[]))
                        {
                            // Works like the CustomField[] case, with a new five-slot array used
                            // when the property returns null.
                            LinkedTxn[] linkedTxns = (LinkedTxn[])getter.GetValue(m_currentEntity, null);
                            if(linkedTxns == null) { linkedTxns = new LinkedTxn[5]; }
                            relatedRecord = new LinkedTxn();
                            for(int i = 0; i < linkedTxns.Length; i++)
                            {
                                if(linkedTxns[i] == null)
                                {
                                    linkedTxns[i] = (LinkedTxn)relatedRecord; break;
                                }
                            }
                        }
                        else
                        {
                            SetError(ref genError, new FMBOError("Invalid type of related record", "ELVATIX_RqAddRelatedRecord", "Error", -507),
                                "An error occurred while adding a related record");
                            return false;
                        }
                    }
                    else if (currentType == typeof(BillPayment))
                    {
                        if(type.ToLower() == "checkpayment")
                        {
                            relatedRecord = new BillPaymentCheck();
                        }
                        else if(type.ToLower() == "creditcardpayment")
                        {
                            relatedRecord = new BillPaymentCreditCard();
                        }
                        else
                        {
                            SetError(ref genError, new FMBOError("Invalid type of related record", "ELVATIX_RqAddRelatedRecord", "Error", -507),
                                "An error occurred while adding a related record");
                            return false;
                        }
                    }
                    else
                    {
                        SetError(ref genError, new FMBOError("Invalid type of related record", "ELVATIX_RqAddRelatedRecord", "Error", -507),
                            "An error occurred while adding a related record");
                        return false;
                    }
                    if (relatedRecord == null)
                    {
                        SetError(ref genError, new FMBOError("Invalid type of related record", "ELVATIX_RqAddRelatedRecord", "Error", -507),
                            "An error occurred while adding a related record");
                        addingALine = false;
                        return false;
                    }
                    // addingALine stays false on this path, so these records are linked to their
                    // owner through LinkRelatedRecord when they are closed.
                    m_RqNavigation.Add(relatedRecord);
                    m_RqNavIndex++;
                    m_RqRelatedRecordTypes.Add(type);
                    m_RqRelatedIndex++;
                    m_currentEntity = relatedRecord;
                }
            }
            catch (Exception ex)
            {
                SetError(ref genError, new FMBOError(ex.Message, ex.Source, "Exception", -990),
                    "Error adding a related record");
                return false;
            }
            // m_Request follows the current record, so SGetXML("request") after an add shows only
            // the new child.
            this.m_Request = m_currentEntity;
            return returnValue;
        }

        /// <summary>
        /// Attaches the current record to its owner unless it is a line detail, then pops one level
        /// of the request stack and makes the owner current.
        /// </summary>
        public bool RqCloseRelatedRecord()
        {
            ClearError();
            bool returnValue = true;
            if (m_currentEntity == null)
            {
                SetError(ref genError, new FMBOError("No entity is currently loaded", "ELVATIX_RqCloseRelatedRecord", "Error", -504),
                    "Error closing related record");
                return false;
            }
            // m_RqRelatedIndex counts the open request levels, so zero means there is nothing to
            // close. RqExecute resets it to zero.
            if (m_RqRelatedIndex == 0)
            {
                SetError(ref genError, new FMBOError("No related record to close", "ELVATIX_RqCloseRelatedRecord", "Error", -509),
                    "Error closing related record");
                return false;
            }
            try
            {
                object owner = m_RqNavigation[m_RqNavIndex - 1];
                if (!addingALine)
                {
                    // LinkRelatedRecord reads the property name from
                    // m_RqRelatedRecordTypes[m_RqRelatedIndex - 1], so it must run before that
                    // entry is removed below.
                    returnValue = LinkRelatedRecord(owner, m_currentEntity);
                }
                // A failed link pops nothing, so the record stays current and the close can be
                // tried again.
                if(!returnValue) { return false; }
                m_RqNavigation.RemoveAt(m_RqNavIndex);
                m_RqNavIndex--;
                if (m_RqRelatedRecordTypes.Count > 0)
                {
                    // Removes the entry at m_RqRelatedIndex - 1, the type pushed last while the
                    // list and the index stay in step.
                    m_RqRelatedRecordTypes.RemoveAt(m_RqRelatedIndex - 1);
                    m_RqRelatedIndex--;
                }
                // Closing a Line removes it from m_RqLines. After Line A gets a detail, the detail
                // is closed and A is closed, m_RqLines is empty again.
                if (m_currentEntity.GetType() == typeof(Line) && m_RqLines.Count > 0)
                {
                    m_RqLines.RemoveAt(m_RqLinesIndex - 1);
                    m_RqLinesIndex--;
                }
                m_currentEntity = owner;
                // When the owner is a Line, a detail has just been closed; when m_RqLines is
                // empty, no Line is open. In either case the flag is cleared, so the next close
                // links normally.
                if (m_RqLines.Count == 0 || m_currentEntity.GetType() == typeof(Line))
                {
                    addingALine = false;
                }
            }
            catch (Exception ex)
            {
                SetError(ref genError, new FMBOError(ex.Message, ex.Source, "Exception", -990),
                    "Error executing an operation");
                return false;
            }
            // As in RqAddRelatedRecord, the stored request is the new current record.
            this.m_Request = m_currentEntity;
            return returnValue;
        }

        /// <summary>
        /// Accepts "request" or "response" in any case. Any other value, or any exception such as a
        /// null m_Request, returns "!!ERROR!!" and records an error.
        /// </summary>
        public string SGetXML(string type)
        {
            string rtnString = "";
            try
            {
                if (type.ToLower() == "request")
                {
                    rtnString = CreateXML(m_Request.GetType(), m_Request);
                }
                else if (type.ToLower() == "response")
                {
                    if(m_Response == null)
                    {
                        SetError(ref genError, new FMBOError("Response is null", "ELVATIX_SGetXML", "Error", -510),
                    "An error was encountered while getting XML");
                        rtnString = "!!ERROR!!";
                    }
                    else if (m_Response.GetType() != typeof(List<object>))
                    {
                        rtnString = CreateXML(m_Response.GetType(), m_Response);
                    }
                    else
                    {
                        if (((List<object>)m_Response).Count == 1)
                        {
                            rtnString = CreateXML(((List<object>)m_Response)[0].GetType(), ((List<object>)m_Response)[0]);
                        }
                        else
                        {
                            rtnString = CreateXMLFromArray(((List<object>)m_Response).GetType(), ((List<object>)m_Response).ToArray());
                        }
                    }
                }
                else
                {
                    rtnString = "!!ERROR!!";
                    SetError(ref genError, new FMBOError("Invalid parameter value", "SGetXML", "Error", -3),
                        "An error occurred while getting XML");
                }
            }
            catch (Exception ex)
            {
                rtnString = "!!ERROR!!";
                SetError(ref genError, new FMBOError(ex.Message, ex.Source, "Exception", -990),
                    "An error occurred while getting XML");
            }
            return rtnString;
        }
        #endregion
        #region PrivateAndProtectedFunctions

        /// <summary>
        /// Builds the service context through fmboAuth and then the DataService on it. If
        /// CreateServiceContext returns false but still sets a context, dService is still created
        /// and false is returned.
        /// </summary>
        private bool CreateDataService()
        {
            bool returnValue = true;
            try
            {
                returnValue = fmboAuth.CreateServiceContext(ref context);
                if (context == null)
                {
                    // A null context is reported with fmboAuth.lastErr instead of a new error, so
                    // the caller sees the authentication error itself.
                    SetError(ref genError, fmboAuth.lastErr, "Service context not initialized before data service");
                    return false;
                }
                dService = new Intuit.Ipp.DataService.DataService(context);
            }
            catch (Exception ex)
            {
                SetError(ref genError, new FMBOError(ex.Message, ex.Source, "Exception", -990),
                    "Error executing an operation");
                return false;
            }
            return returnValue;
        }

        /// <summary>
        /// Maps a name to an integer by exact, case-sensitive match, and returns -1 for unknown
        /// names. The same numbers repeat across three separate groups of names, so the caller must
        /// know which group it is asking about. For example, "Service" gives 7,
        /// "SalesItemLineDetail" gives 3 and "DateType" gives 3.
        /// </summary>
        private int GetValueForEnumString(string enumString)
        {
            int rtnInt = -1;
            switch(enumString)
            {
                case "Assembly":
                    rtnInt = 0;
                    break;
                case "Fixed Asset":
                    rtnInt = 1;
                    break;
                case "Group":
                    rtnInt = 2;
                    break;
                case "Inventory":
                    rtnInt = 3;
                    break;
                case "NonInventory":
                    rtnInt = 4;
                    break;
                case "Other Charge":
                    rtnInt = 5;
                    break;
                case "Payment":
                    rtnInt = 6;
                    break;
                case "Service":
                    rtnInt = 7;
                    break;
                case "Subtotal":
                    rtnInt = 8;
                    break;
                case "Discount":
                    rtnInt = 9;
                    break;
                case "Tax":
                    rtnInt = 10;
                    break;
                case "TaxGroup":
                    rtnInt = 11;
                    break;
                case "PaymentLineDetail":
                    rtnInt = 0;
                    break;
                case "DiscountLineDetail":
                    rtnInt = 1;
                    break;
                case "TaxLineDetail":
                    rtnInt = 2;
                    break;
                case "SalesItemLineDetail":
                    rtnInt = 3;
                    break;
                case "ItemBasedExpenseLineDetail":
                    rtnInt = 4;
                    break;
                case "AccountBasedExpenseLineDetail":
                    rtnInt = 5;
                    break;
                case "DepositLineDetail":
                    rtnInt = 6;
                    break;
                case "PurchaseOrderLineDetail":
                    rtnInt = 7;
                    break;
                case "ItemReceiptLineDetail":
                    rtnInt = 8;
                    break;
                case "JournalEntryLineDetail":
                    rtnInt = 9;
                    break;
                case "GroupLineDetail":
                    rtnInt = 10;
                    break;
                case "DescriptionLineDetail":
                    rtnInt = 11;
                    break;
                case "SubTotalLineDetail":
                    rtnInt = 12;
                    break;
                case "StringType":
                    rtnInt = 0;
                    break;
                case "BooleanType":
                    rtnInt = 1;
                    break;
                case "NumberType":
                    rtnInt = 2;
                    break;
                case "DateType":
                    rtnInt = 3;
                    break;
            }
            return rtnInt;
        }

        /// <summary>
        /// Stores related in the owner's property named by the newest type entry. An array property
        /// gains the record at its end, and any other property is replaced by it.
        /// </summary>
        private bool LinkRelatedRecord(object owner, object related)
        {
            bool returnValue = true;
            List<object> values = new List<object>();
            try
            {
                System.Type ownerType = owner.GetType();
                // The property name comes from the request type list, so this must run while that
                // list still holds the entry for the record being closed.
                string relatedTypeString = m_RqRelatedRecordTypes[m_RqRelatedIndex - 1];
                PropertyInfo setter = ownerType.GetProperty(relatedTypeString);
                if (setter != null)
                {
                    // BaseType == System.Array picks out array-typed properties such as Line[].
                    // The existing elements are copied and the new record is appended, so two
                    // lines plus one gives a three-element Line[].
                    if (setter.PropertyType.BaseType == typeof(System.Array))
                    {
                        object val = setter.GetValue(owner, null);
                        if (val != null)
                        {
                            if (val.GetType().BaseType == typeof(System.Array))
                            {
                                // There are already multiple related records
                                for (int i = 0; i < ((object[])val).Length; i++)
                                {
                                    values.Add(((object[])val)[i]);
                                }
                            }
                            else
                            {
                                // There is already one related record
                                values.Add(val);
                            }
                        }
                        values.Add(related);
                        // Reflection's SetValue needs the property's exact array type, so typed
                        // arrays are built for these names. The last branch passes object[], which
                        // matches only an object[] property; any other type throws and is reported
                        // as -990.
                        if (relatedTypeString == "Line" || relatedTypeString == "TaxLine")
                        {
                            int i = 0;
                            Line[] lines = new Line[values.Count];
                            // The foreach casts each element to Line, so an element of another
                            // type throws InvalidCastException and ends in -990.
                            foreach (Line l in values)
                            {
                                lines[i] = l;
                                i++;
                            }
                            setter.SetValue(owner, lines, null);
                        }
                        else if (relatedTypeString == "LinkedTxn")
                        {
                            int i = 0;
                            LinkedTxn[] linkedTxns = new LinkedTxn[values.Count];
                            foreach (LinkedTxn l in values)
                            {
                                linkedTxns[i] = l;
                                i++;
                            }
                            setter.SetValue(owner, linkedTxns, null);
                        }
                        else if (relatedTypeString == "CustomField")
                        {
                            int i = 0;
                            CustomField[] customFields = new CustomField[values.Count];
                            foreach (CustomField c in values)
                            {
                                customFields[i] = c;
                                i++;
                            }
                            setter.SetValue(owner, customFields, null);
                        }
                        else
                        {
                            setter.SetValue(owner, values.ToArray(), null);
                        }
                    }
                    else
                    {
                        // A property that isn't an array is simply replaced by the related record,
                        // dropping any earlier value.
                        setter.SetValue(owner, related, null);
                    }
                }
                else if (owner.GetType() == typeof(BillPayment))
                {
                    ((BillPayment)owner).AnyIntuitObject = related;
                    ((BillPayment)owner).BillPaymentEx = new IntuitAnyType();
                }
                else
                {
                    // For any other owner without the named property, false is returned with no
                    // error recorded. RqCloseRelatedRecord then returns false without popping the
                    // level.
                    returnValue = false;
                }
            }
            catch (Exception ex)
            {
                // Any reflection failure, such as a SetValue type mismatch or a failed cast, is
                // reported as -990, and no further property is set.
                SetError(ref genError, new FMBOError(ex.Message, ex.Source, "Exception", -990),
                    "Error closing a related record");
                return false;
            }
            return returnValue;
        }
        #endregion
    }
}
