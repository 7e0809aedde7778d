/*
 * Takes the Preferences entity through create, delete, update, void and query calls on the data
 * service. It also counts many entity types with live queries, turns fmx.Data values into the text
 * forms used when loading QBO entities, reads the authorization callback's query string, does
 * Base64 and error-string helpers, resets request and response state, and replaces typographic
 * characters with plain ones. ExecutePreferencesOp reads the shared op, m_currentEntity, query,
 * max and maxResults fields, and writes its result back into m_currentEntity and m_RsEntities.
 * ClearEntities sets maxResults to -1 and SparseUpdate to true, which ExecutePreferencesOp then
 * relies on. Failures are reported through the genError string built by SetError, and ClearError
 * resets it to "Success".
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Intuit.Ipp.Core;
using Intuit.Ipp.Data;
using Intuit.Ipp.DataService;
using Intuit.Ipp.QueryFilter;
using Intuit.Ipp.LinqExtender;
using Intuit.Ipp.Security;
using Intuit.Ipp.Exception;

using System.Text.RegularExpressions;


namespace FMBC_OE.IPPPkg
{
    public partial class QBFuncs
    {
        //-------------------------------------------------
        //  Private Functions
        //-------------------------------------------------

        //  ExecutePreferencesOp
        //-------------------------//---------------------//
        //  Executes a basic Create, Delete, Update, and Void operations for the Preferences entity.
        //  Returns true if successful, false otherwise.
        //
        private bool ExecutePreferencesOp()
        {
            // Only the null or empty result paths below set this to false. An exception thrown by
            // the service is rethrown and never reaches the return.
            bool retVal = true;

            try
            {
                // For every branch except query, m_currentEntity must already hold a Preferences,
                // or the cast throws InvalidCastException. Each branch replaces m_currentEntity
                // with what the service returns.
                switch (op)
                {
                    case OperationEnum.create:
                        {
                            // The entity returned by Add replaces the one that was sent, so any
                            // fields the server filled in are picked up from here on.
                            m_currentEntity = dService.Add<Preferences>((Preferences)m_currentEntity);
                        }
                        break;
                    case OperationEnum.delete:
                        {
                            m_currentEntity = dService.Delete<Preferences>((Preferences)m_currentEntity);
                        }
                        break;
                    case OperationEnum.update:
                        {
                            ((Preferences)m_currentEntity).sparse = SparseUpdate;
                            ((Preferences)m_currentEntity).sparseSpecified = SparseUpdate;
                            // The sparse flags are copied from SparseUpdate just before the call.
                            // ClearEntities sets SparseUpdate to true, so an update is sparse
                            // unless the request turned it off.
                            m_currentEntity = dService.Update<Preferences>((Preferences)m_currentEntity);
                        }
                        break;
                    case OperationEnum.query:
                        {
                            // The query service is built from the shared context and is used both
                            // to count records and to run the query text.
                            QueryService<Preferences> queryService = new QueryService<Preferences>(context);

                            // A negative maxResults, such as the -1 set by ClearEntities, means no
                            // limit was asked for, so the full record count is fetched with an
                            // extra query first. For example, a count of 37 leaves 37, and a count
                            // of 1200 is cut to 500 below.
                            if (maxResults < 0)
                            {
                                maxResults = queryService.Count();
                            }

                            // Zero, whether given or returned as the count, becomes the 500-record
                            // ceiling rather than a request for no rows. So every query asks for
                            // between 1 and 500 records.
                            if (maxResults == 0)
                            {
                                maxResults = 500; //Number of records that can be returned per query as defined in QBO, default is 500; 
                            }
                            else if (maxResults > 500) //Number of records that can be returned per query as defined in QBO, default is 500; 
                            {
                                maxResults = 500; //Number of records that can be returned per query as defined in QBO, default is 500; 
                            }

                            // This is a plain substring test. If the text of max appears anywhere
                            // in the query, nothing is appended, and the limit already in the
                            // query stands. Otherwise the max text and then the number are
                            // appended, each after a space.
                            if (!query.Contains(max))
                            {
                                query = query + string.Format(" {0}", max);
                                query = query + string.Format(" {0}", maxResults.ToString());
                            }

                            // The raw result goes into m_currentEntity first, and the type checks
                            // below decide whether it is unpacked.
                            m_currentEntity = queryService.ExecuteIdsQuery(query, Intuit.Ipp.QueryFilter.QueryOperationType.query);
                        }
                        break;
                    case OperationEnum.@void:
                        {
                            m_currentEntity = dService.Void<Preferences>((Preferences)m_currentEntity);
                        }
                        break;
                }

                if (op == OperationEnum.query)
                {
                    // A null query result is reported as an informational warning (code 1), not as
                    // an error, but the method still returns false.
                    if (m_currentEntity == null)
                    {
                        SetError(ref genError, new FMBOError("No results found", "PCQO_RqExecute", "Info", 1), "Informational Warning");
                        retVal = false;
                    }
                    else
                    {
                        // An exact GetType comparison is used, so only a
                        // ReadOnlyCollection<Preferences> is unpacked. A result of any other type
                        // stays in m_currentEntity as returned, and the method returns true.
                        if (m_currentEntity.GetType() == typeof(System.Collections.ObjectModel.ReadOnlyCollection<Preferences>))
                        {
                            foreach (Preferences element in (System.Collections.ObjectModel.ReadOnlyCollection<Preferences>)m_currentEntity)
                            {
                                // Elements are appended to m_RsEntities, which this method does
                                // not clear. ClearEntities is what empties it between requests.
                                m_RsEntities.Add(element);
                            }

                            if (m_RsEntities.Count == 0)
                            {
                                m_currentEntity = null;
                                SetError(ref genError, new FMBOError("No results found", "PCQO_RqExecute", "Info", 1), "Informational Warning");
                                retVal = false;
                            }
                            else
                            {
                                // After unpacking, m_currentEntity points at the first entry of
                                // m_RsEntities, not at the collection.
                                m_currentEntity = m_RsEntities[0];
                            }
                        }
                    }
                }
                else
                {
                    // For create, delete, update and void, a null return from the service is
                    // treated as a failed operation with code -510.
                    if (m_currentEntity == null)
                    {
                        SetError(ref genError, new FMBOError("There was an error during the operation", "PCQO_RqExecute", "Error", -510), "Execution Error");
                        retVal = false;
                    }
                }
            }
            catch (Exception)
            {
                // The exception is rethrown with its stack trace, and genError is not set, so
                // callers must catch exceptions from the data service themselves.
                throw;
            }
            return retVal;
        }//ExecutePreferencesOp

        //  RqGetCountForEntity()
        //-------------------------//---------------------//
        //  Retrieves the count of a particular entity type directly from QBO. Unlike array counter, this function executes
        //  a query to QBO.
        //
        public int RqGetCountForEntity(string entityType)
        {
            int count = -1; //An error would return -1
            switch (entityType.ToLower()) //Uses lower case to allow for flexibility in testing. Not sure if getter method would need to be case-sensitive.
            {
                // Each case builds a new QueryService and runs a count query against QBO. None of
                // them catches exceptions, so a service failure propagates to the caller. A null
                // entityType throws at ToLower above.
                case "customer":
                    {
                        count = new QueryService<Customer>(context).Count();
                    }
                    break;
                case "invoice":
                    {
                        count = new QueryService<Invoice>(context).Count();
                    }
                    break;
                case "bill":
                    {
                        count = new QueryService<Bill>(context).Count();
                    }
                    break;
                case "billpayment":
                    {
                        count = new QueryService<BillPayment>(context).Count();
                    }
                    break;
                case "creditmemo":
                    {
                        count = new QueryService<CreditMemo>(context).Count();
                    }
                    break;
                case "estimate":
                    {
                        count = new QueryService<Estimate>(context).Count();
                    }
                    break;
                case "journalentry":
                    {
                        count = new QueryService<JournalEntry>(context).Count();
                    }
                    break;
                case "payment":
                    {
                        count = new QueryService<Payment>(context).Count();
                    }
                    break;
                case "paymentmethod":
                    {
                        count = new QueryService<PaymentMethod>(context).Count();
                    }
                    break;
                case "purchase":
                    {
                        count = new QueryService<Purchase>(context).Count();
                    }
                    break;
                case "purchaseorder":
                    {
                        count = new QueryService<PurchaseOrder>(context).Count();
                    }
                    break;
                case "salesreceipt":
                    {
                        count = new QueryService<SalesReceipt>(context).Count();
                    }
                    break;
                case "timeactivity":
                    {
                        count = new QueryService<TimeActivity>(context).Count();
                    }
                    break;
                case "vendorcredit":
                    {
                        count = new QueryService<VendorCredit>(context).Count();
                    }
                    break;
                case "account":
                    {
                        count = new QueryService<Account>(context).Count();
                    }
                    break;
                case "class":
                    {
                        count = new QueryService<Intuit.Ipp.Data.Class>(context).Count();
                    }
                    break;
                case "department":
                    {
                        count = new QueryService<Department>(context).Count();
                    }
                    break;
                case "employee":
                    {
                        count = new QueryService<Employee>(context).Count();
                    }
                    break;
                case "item":
                    {
                        count = new QueryService<Item>(context).Count();
                    }
                    break;
                case "taxcode":
                    {
                        count = new QueryService<TaxCode>(context).Count();
                    }
                    break;
                case "taxrate":
                    {
                        count = new QueryService<TaxRate>(context).Count();
                    }
                    break;
                case "term":
                    {
                        count = new QueryService<Intuit.Ipp.Data.Term>(context).Count();
                    }
                    break;
                case "vendor":
                    {
                        count = new QueryService<Vendor>(context).Count();
                    }
                    break;
                case "attachable":
                    {
                        count = new QueryService<Attachable>(context).Count();
                    }
                    break;
                case "companyinfo":
                    {
                        count = new QueryService<CompanyInfo>(context).Count();
                    }
                    break;
                case "preferences":
                    {
                        count = new QueryService<Preferences>(context).Count();
                    }
                    break;
                default:
                    {
                        // An unknown name records error -501 in genError and returns -1, the same
                        // value the result started with.
                        SetError(ref genError, new FMBOError("Invalid entity specified.", "PCQO_SCountEntities", "Error", -501), "There was an error counting entities");
                        count = -1;
                    }
                    break;
            }
            return count;
        }//RqGetCountForEntity

        //  FormatInputString (format , &value)
        //  -------------------------//---------------------//
        //  Applies certain string formatting when loading primitive QBO data
        //  types into the QBO entity classes.
        public string FormatInputString(string format, ref fmx.Data value)
        {
            string retVal = "";

            try
            {
                qbFieldTypeEnum fieldType; //Enum of potential FM field types
                // The format name is matched case-insensitively. A null format throws here, and
                // the general catch below turns that into "!!ERROR!!". Any name not listed is
                // treated as a string.
                switch (format.ToUpper())
                {
                    case "QUANTYPE":
                        fieldType = qbFieldTypeEnum.qbQUANTYPE;
                        break;
                    case "PRICETYPE":
                        // PRICETYPE is mapped to the amount type, so price values get the
                        // two-decimal amount formatting. No name in this switch maps to
                        // qbPRICETYPE.
                        fieldType = qbFieldTypeEnum.qbAMTTYPE;
                        break;
                    case "PERCENTTYPE":
                        fieldType = qbFieldTypeEnum.qbPERCENTTYPE;
                        break;
                    case "INTTYPE":
                        fieldType = qbFieldTypeEnum.qbINTTYPE;
                        break;
                    case "DATETYPE":
                    case "DATE":
                        fieldType = qbFieldTypeEnum.qbDATETYPE;
                        break;
                    case "DATETIMETYPE":
                    case "TIME":
                        fieldType = qbFieldTypeEnum.qbDATETIMETYPE;
                        break;
                    case "BOOLTYPE":
                        fieldType = qbFieldTypeEnum.qbBOOLTYPE;
                        break;
                    case "AMTTYPE":
                        fieldType = qbFieldTypeEnum.qbAMTTYPE;
                        break;
                    case "STRTYPE":
                        fieldType = qbFieldTypeEnum.qbSTRTYPE;
                        break;
                    case "TIMEINTERVALTYPE":
                    case "INTERVAL":
                        fieldType = qbFieldTypeEnum.qbTIMEINTERVALTYPE;
                        break;
                    case "FLOATTYPE":
                        fieldType = qbFieldTypeEnum.qbFLOATTYPE;
                        break;
                    default:
                        fieldType = qbFieldTypeEnum.qbSTRTYPE; //Default to string
                        break;
                }//switch

                // The second switch works on the resolved type, so the aliases (DATE, TIME,
                // INTERVAL) share one formatting path with their full names.
                switch (fieldType)
                {
                    case qbFieldTypeEnum.qbAMTTYPE:
                        {
                            fmx.FixPt fmFixVal = new fmx.FixPt();
                            // The value is read as a number and set to two-decimal precision, so
                            // the text below comes from the float form of the amount.
                            fmFixVal.AssignFixPt(value.GetAsNumber());
                            fmFixVal.SetPrecision(2);

                            // textLength is the length of the rounded amount's text and dotIndex
                            // the position of its '.', or -1 if there is none. These decide how
                            // many zeros to append to that text so the amount shows two decimals.
                            int textLength = fmFixVal.AsFloat().ToString().Length;
                            int dotIndex = fmFixVal.AsFloat().ToString().IndexOf('.', 0);

                            // With no decimal point, as for a whole amount of 12, ".00" is
                            // appended to give "12.00".
                            if (dotIndex == -1)
                            {
                                retVal = string.Format("{0}.00", fmFixVal.AsFloat().ToString());
                            }
                            else if (dotIndex == textLength)
                            {
                                // A point can never be found at index textLength, so this branch is
                                // never taken.
                                retVal = string.Format("{0}00", fmFixVal.AsFloat().ToString());
                            }
                            else if (dotIndex == textLength - 2)
                            {
                                // If the dot has one digit after it, a single "0" is appended, as
                                // 12.5 becomes "12.50".
                                retVal = string.Format("{0}0", fmFixVal.AsFloat().ToString());
                            }
                            else
                            {
                                // Text that already has two digits after the point, such as
                                // "12.34", is returned unchanged.
                                retVal = fmFixVal.AsFloat().ToString();
                            }
                        }
                        break;
                    case qbFieldTypeEnum.qbBOOLTYPE:
                        {
                            // Only "true" is compared case-insensitively. "1" and "0" must match
                            // exactly, so "TRUE" gives "true", while " 1" or "yes" fall through to
                            // the error marker.
                            if (value.GetAsText().GetString().ToLower() == "true" || value.GetAsText().GetString() == "1") //Boolean or number
                            {
                                retVal = "true";
                            }
                            else if (value.GetAsText().GetString().ToLower() == "false" || value.GetAsText().GetString() == "0")
                            {
                                retVal = "false";
                            }
                            else
                            {
                                retVal = "!!ERROR!!";
                            }
                        }
                        break;
                    case qbFieldTypeEnum.qbDATETIMETYPE:
                        {
                            //XXXX-XX-XXTXX:XX:XX
                            fmx.DateTime fmDateCombo = value.GetAsDate();
                            // The parts are not zero-padded: a month of 3 gives "3", not "03", and
                            // a minute of 7 gives "7". Whatever reads this text must accept
                            // single-digit parts.
                            retVal = string.Format("{0}-{1}-{2}T{3}:{4}:{5}",
                                                                fmDateCombo.GetYear().ToString(),
                                                                fmDateCombo.GetMonth().ToString(),
                                                                fmDateCombo.GetDay().ToString(),
                                                                fmDateCombo.GetHour().ToString(),
                                                                fmDateCombo.GetMinute().ToString(),
                                                                fmDateCombo.GetSec().ToString()
                                                            );
                        }
                        break;
                    case qbFieldTypeEnum.qbDATETYPE:
                        {
                            fmx.DateTime fmDate = value.GetAsDate();
                            // Same as the date-time case, but without the time part, and again
                            // with no zero padding.
                            retVal = string.Format("{0}-{1}-{2}",
                                                                fmDate.GetYear().ToString(),
                                                                fmDate.GetMonth().ToString(),
                                                                fmDate.GetDay().ToString()
                                                            );
                        }
                        break;
                    case qbFieldTypeEnum.qbINTTYPE:
                        {
                            fmx.FixPt fmNum = new fmx.FixPt();
                            fmNum.AssignFixPt(value.GetAsNumber());
                            // Values above int.MaxValue are rejected. The next test rejects
                            // negatives whose magnitude exceeds int.MaxValue, so int.MinValue
                            // itself is also rejected. No rounding to a whole number happens here;
                            // the float text is returned as-is.
                            if (fmNum.AsFloat() > int.MaxValue)
                            {
                                retVal = "!!ERROR!!";
                            }
                            else if ((fmNum.AsFloat() < 0) && (Math.Abs(fmNum.AsFloat()) > int.MaxValue))
                            {
                                retVal = "!!ERROR!!";
                            }
                            else
                            {
                                retVal = fmNum.AsFloat().ToString();
                            }
                        }
                        break;
                    case qbFieldTypeEnum.qbPRICETYPE:
                    case qbFieldTypeEnum.qbFLOATTYPE:
                        {
                            // The decimal count comes from the value's original text, not from the
                            // number, so "12.50" counts as two decimals even though its value is
                            // 12.5.
                            int textLength = value.GetAsText().GetString().Length;
                            int fractionStart = value.GetAsText().GetString().IndexOf('.', 0);
                            // If there is no decimal point, fractionStart is set to the text
                            // length; otherwise fractionStart is the index of the first fractional
                            // digit.
                            if (fractionStart == -1)
                            {
                                // Using the text length here makes the decimal count zero. For
                                // example, "100" gives 3 - 3 = 0, while "12.345" gives 6 - 3 = 3.
                                fractionStart = textLength;
                            }
                            else
                            {
                                fractionStart += 1;
                            }
                            fmx.FixPt fmFixVal = new fmx.FixPt();
                            fmFixVal.AssignFixPt(value.GetAsNumber());
                            // textLength - fractionStart is the number of decimals given. Fewer
                            // than three take the two-decimal branch and its 9.999999999e07 limit;
                            // three or more keep five decimals.
                            if (textLength - fractionStart < 3) //With at most 2 decimal places, rounding to 2 places loses nothing.
                            {
                                fmFixVal.SetPrecision(2);
                                // At two decimals the largest allowed magnitude is 99,999,999.99,
                                // just under 1e8.
                                if (Math.Abs(fmFixVal.AsFloat()) > 9.999999999e07)
                                {
                                    retVal = "!!ERROR!!";
                                    // This break leaves the switch at once, so the final
                                    // assignment below is skipped and the error marker is
                                    // returned.
                                    break;
                                }
                            }
                            else //Otherwise keep the maximum, since padding with zeros causes some issues for float/double values
                            {
                                fmFixVal.SetPrecision(5);
                                // With five decimals the limit drops to just under 1e7, which
                                // keeps the total digit count the same as in the two-decimal case.
                                if (Math.Abs(fmFixVal.AsFloat()) > 9.99999999999e06)
                                {
                                    retVal = "!!ERROR!!";
                                    break;
                                }
                            }

                            retVal = fmFixVal.AsFloat().ToString();
                        }
                        break;
                    case qbFieldTypeEnum.qbQUANTYPE:
                    case qbFieldTypeEnum.qbPERCENTTYPE:
                        {
                            fmx.FixPt fmFixVal = new fmx.FixPt();
                            fmFixVal.AssignFixPt(value.GetAsNumber());
                            // Quantities and percentages are always set to five decimals, whatever
                            // the input text looks like, and share the just-under-1e7 limit.
                            fmFixVal.SetPrecision(5);
                            if (Math.Abs(fmFixVal.AsFloat()) > 9.99999999999e06)
                            {
                                retVal = "!!ERROR!!";
                            }
                            else
                            {
                                retVal = fmFixVal.AsFloat().ToString();
                            }
                        }
                        break;
                    case qbFieldTypeEnum.qbSTRTYPE:
                        {
                            // String values are passed through as-is. Characters are not scrubbed
                            // here; ScrubStringForInvalidCharacters must be called separately if
                            // that is needed.
                            retVal = value.GetAsText().GetString();
                        }
                        break;
                    case qbFieldTypeEnum.qbTIMEINTERVALTYPE:
                        {
                            // Time intervals have no conversion, so this type always yields the
                            // error marker.
                            retVal = "!!ERROR!!";
                        }
                        break;
                    default:
                        {
                            retVal = value.GetAsText().GetString();
                        }
                        break;
                }
            }
            catch (COMException e)
            {
                // A failure answers the error marker, and genError holds the exception message.
                SetError(ref genError, new FMBOError(e.Message, e.Source, "Exception", -990), "Error formatting the value");
                retVal = "!!ERROR!!";
            }
            catch (Exception e)
            {
                // Any other exception is handled the same way, so callers only ever see the marker
                // string plus the message in genError, never an exception.
                SetError(ref genError, new FMBOError(e.Message, e.Source, "Exception", -990), "Error formatting the value");
                retVal = "!!ERROR!!";
            }

            return retVal;
        }//FormatInputString

        //  ParseInput (input , &companyId , &dataSource , &oauthVerifier)
        //-------------------------//---------------------//
        //  Takes in the input from the browser upon succesful
        //  completing of the QB authentication page.
        //
        private void ParseInput(string input, ref string companyId, ref string dataSource, ref string oauthVerifier)
        {
            // The query string is split on '&' and then '='. A pair without '=' leaves keyValue
            // with a single element, so a key match would index past the end. Values are taken
            // as-is, with no URL decoding. Unknown keys are ignored, and each ref argument keeps
            // its old value if its key is absent.
            string[] pairs = Regex.Split(input, "&");
            // A value containing '=' is split further, and only the part before the second '=' is
            // kept. For example, "a=b=c" yields "b". Empty input gives one empty pair, which
            // matches nothing.
            string[] keyValue;
            foreach (string pair in pairs)
            {
                keyValue = Regex.Split(pair, "=");
                // Key comparisons are exact and case-sensitive, so "RealmId" would not set
                // companyId. When a key appears more than once, the last value wins.
                if (keyValue[0].Equals("oauth_verifier"))
                {
                    oauthVerifier = keyValue[1];
                }
                else if (keyValue[0].Equals("realmId"))
                {
                    companyId = keyValue[1];
                }
                else if (keyValue[0].Equals("dataSource"))
                {
                    dataSource = keyValue[1];
                }
            }
        }//ParseInput

        //  Base64Decode (input)
        //-------------------------//---------------------//
        //  Performs Base64 decoding on a string value and returns
        //  the result.
        //
        private string Base64Decode(string input)
        {
            // The input must be valid Base64, or Convert.FromBase64String throws FormatException.
            // The decoded bytes are read as UTF-8, which matches Base64Encode, so the two
            // functions round-trip.
            byte[] bytes = Convert.FromBase64String(input);
            return System.Text.Encoding.UTF8.GetString(bytes);
        }//Base64Decode

        //  Base64Encode(input)
        //-------------------------//---------------------//
        //  Performs Base64 encoding on a string value and returns
        //  the result.
        //
        private string Base64Encode(string input)
        {
            // The string is converted to UTF-8 bytes before encoding, so non-ASCII text survives a
            // round trip through Base64Decode.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(input);
            return Convert.ToBase64String(bytes);
        }//Base64Encode

        //  SetError(errDest,&err,desc)
        //-------------------------//---------------------//
        //  Sets the error
        //
        private void SetError(ref string errDest, FMBOError err, string desc)
        {
            // Each call replaces the previous message, so only the latest error is kept. The
            // result is desc, a CRLF, then err's text. Because desc becomes part of the format
            // string, a brace in it is read as format syntax.
            errDest = string.Format(desc + "\r\n{0}", err.ToString());
        }//SetError

        //  ClearError()
        //-------------------------//---------------------//
        //  Clears the generic Error string.
        //
        private void ClearError()
        {
            // "Success" is the no-error value. Every SetError call overwrites it.
            genError = "Success";
        }//ClearError

        //  ClearEntities()
        //-------------------------//---------------------//
        //  Cleans all entities stored in internal memory.
        //
        private void ClearEntities()
        {
            // Clears the entity references, the OAuth file path, every request (Rq) and response
            // (Rs) list, and their read indices. This is what keeps results from one request from
            // adding to the next one's m_RsEntities.
            tempEntity = null;
            m_currentEntity = null;
            m_strOAuthFilePath = "";
            m_RqNavigation.Clear();
            m_RqEntities.Clear();
            m_RqRelatedRecordTypes.Clear();
            m_RqLines.Clear();
            m_RsRelatedRecordIndices.Clear();
            m_RsNavigation.Clear();
            m_RsEntities.Clear();

            m_RqLinesIndex = 0;
            m_RqEntIndex = 0;
            m_RqRelatedIndex = 0;
            m_RqNavIndex = 0;

            m_RsRelatedIndex = 0;
            m_RsEntIndex = 0;
            m_RsNavIndex = 0;

            // startPos starts at 1, and maxResults goes back to -1, which makes the next
            // Preferences query count records before it sets its limit.
            startPos = 1;
            maxResults = -1;
            // An update is sparse unless its own request says otherwise.
            SparseUpdate = true;

            // The closing GC.Collect forces a full, blocking collection on every reset, so this
            // call costs more than the field assignments suggest.
            isQuerying = false;

            //Garbage Collect
            GC.Collect();
        }//ClearEntities

        //  ClearEntity ( &obj )
        //-------------------------//---------------------//
        //  Cleans the entity pointer.
        //
        private void ClearEntity(ref object obj)
        {
            // Only the caller's variable is set to null. Any other reference to the object keeps
            // it alive despite the forced collection.
            obj = null;
            GC.Collect();
        }//ClearEntity

        //------------------------------------------------
        //  getData.cpp Utility Clone Scripts:
        //  ScrubStringForInvalidCharacters
        //------------------------------------------------

        //  ScrubStringForInvalidCharacters (&input)
        //-----------------------------------------------//
        //  Removes invalid characters that can't be transmitted via
        //  QBO API due to encoding error:
        //  Based on ENCODING_HACK
        private void ScrubStringForInvalidCharacters(ref string buffer)
        {
            //These characters are not supported for some reason on the server.
            //This utility finds them and replaces them with their correct non-unicode versions.

            if (buffer.IndexOf('–') > -1)
            {
                // Each check is followed by a replace with a plain ASCII character, so the later
                // checks never match text produced by earlier ones, and the order of the checks
                // does not matter. A null buffer throws at the first IndexOf.
                buffer = buffer.Replace('–', '-');
            }

            if (buffer.IndexOf('—') > -1)
            {
                buffer = buffer.Replace('—', '-');
            }

            if (buffer.IndexOf('―') > -1)
            {
                buffer = buffer.Replace('―', '-');
            }

            if (buffer.IndexOf('‗') > -1)
            {
                buffer = buffer.Replace('‗', '_');
            }

            if (buffer.IndexOf('‘') > -1)
            {
                buffer = buffer.Replace('‘', '\'');
            }

            if (buffer.IndexOf('’') > -1)
            {
                buffer = buffer.Replace('’', '\'');
            }

            if (buffer.IndexOf('‚') > -1)
            {
                // This is the low single quotation mark, which looks like a comma, and it is
                // replaced with a real comma rather than an apostrophe.
                buffer = buffer.Replace('‚', ',');
            }

            if (buffer.IndexOf('‛') > -1)
            {
                buffer = buffer.Replace('‛', '\'');
            }

            if (buffer.IndexOf('“') > -1)
            {
                buffer = buffer.Replace('“', '\"');
            }

            if (buffer.IndexOf('”') > -1)
            {
                buffer = buffer.Replace('”', '\"');
            }

            if (buffer.IndexOf('„') > -1)
            {
                buffer = buffer.Replace('„', '\"');
            }

            if (buffer.IndexOf('…') > -1)
            {
                // This is the only replacement that is not one character for one: each ellipsis
                // becomes three periods, so the string grows by two characters per ellipsis. Every
                // other replacement keeps the length.
                buffer = buffer.Replace("…", "...");
            }

            if (buffer.IndexOf('′') > -1)
            {
                buffer = buffer.Replace('′', '\'');
            }

            if (buffer.IndexOf('″') > -1)
            {
                // The double prime is replaced with a straight double quote, just as the curly
                // double quotes above are.
                buffer = buffer.Replace('″', '\"');
            }
        }//ScrubStringForInvalidCharacters
    }
}
