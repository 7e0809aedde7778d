/*
 * Wraps the Intuit IPP data service behind a string-driven API that reports failure through return
 * flags and strings rather than exceptions. A session starts with BeginSession followed by
 * Authorize, or is restored by passing the string from GetFMBOAuthSerialized to
 * SetFMBOAuthSerialized. Both paths end by initializing the validator and creating the data
 * service, and only then set sessionBegun. RqNew then chooses an operation and an SDK entity by
 * name and makes that entity current. RsGetFieldData reads properties of whatever object is
 * current by reflection and flattens each into a string plus a type tag. Errors go into genError
 * through SetError and are signalled by false or the "!!ERROR!!" sentinel.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Reflection;
using Intuit.Ipp.LinqExtender;
using Intuit.Ipp.Security;
using Intuit.Ipp.Core;
using Intuit.Ipp.Data;
using Intuit.Ipp.DataService;
using Intuit.Ipp.QueryFilter;

namespace FMBC_OE.IPPPkg {
    public partial class QBFuncs {
        /// <summary>
        /// These two fields are static, so every QBFuncs instance in the process shares one data
        /// service and one context, and an assignment made through any instance is seen by all of
        /// them.
        /// </summary>
        public static DataService dService = null;
        public static ServiceContext context = null;
        /// <summary>
        /// Holds the OAuth state for this instance. The constructor creates it, Authorize fills it
        /// field by field, and SetFMBOAuthSerialized merges restored values into it rather than
        /// replacing the object.
        /// </summary>
        public FMBOAuth fmboAuth;

        /// <summary>
        /// Becomes true only after Authorize or SetFMBOAuthSerialized has completed every step.
        /// EndSession sets it back to false, and GetFMBOAuthSerialized refuses to run while it is
        /// false.
        /// </summary>
        public bool sessionBegun;
        /// <summary>
        /// Set by RqNew from the operation name. If the name is not recognised, RqNew returns
        /// before assigning it, so it keeps its previous value.
        /// </summary>
        public OperationEnum op;
        /// <summary>
        /// Cursor positions into the request and response lists. The constructor zeroes
        /// m_RsEntIndex, m_RsNavIndex and m_RqLinesIndex, and RqNew resets m_RqNavIndex to 0 so
        /// that it points at the new root entity.
        /// </summary>
        protected int m_RqEntIndex;
        protected int m_RqNavIndex;
        protected int m_RqRelatedIndex;
        protected int m_RsEntIndex;
        protected int m_RsNavIndex;
        protected int m_RsRelatedIndex;
        protected int m_RqLinesIndex;

        /// <summary>
        /// RqNew sets this after each successful call. The next RqNew checks it to decide whether
        /// ClearEntities must run first.
        /// </summary>
        public bool hasCalledNew;
        public bool willReadAll;
        public bool atEndOfList;
        public bool addingRelatedRecord;
        public bool addingALine;
        /// <summary>
        /// RqNew sets this only for query operations. It does not set it back to false for other
        /// operations.
        /// </summary>
        bool isQuerying;
        /// <summary>
        /// RqNew resets this to false. While it is true, RsGetFieldData answers the field name
        /// "countresult" from m_RsCountedEntities instead of reading a property.
        /// </summary>
        bool countingEntities;
        /// <summary>
        /// Per request: true unless the request sets "SparseUpdate" to false.
        /// </summary>
        public bool SparseUpdate { get; set; }
        /// <summary>
        /// Last error text. SetError fills it and ClearError runs at the start of most public
        /// methods, but GetFMBOAuthSerialized assigns it directly when no session exists.
        /// </summary>
        public string genError = "";

        public bool debugSession;

		/// <summary>
		/// The object that RsGetFieldData reads. RqNew points it at a fresh SDK entity. The
		/// UnitPrice remapping in RsGetFieldData shows that it may also hold a line-detail object.
		/// </summary>
		protected object m_currentEntity = null;
        protected object tempEntity = null;

        /// <summary>
        /// RqNew sets m_Request to the same instance it adds to m_RqEntities and m_RqNavigation.
        /// All three therefore share one object, so a change made through any of them is visible
        /// through the others.
        /// </summary>
        protected object m_Request;
        protected object m_Response;
        protected List<object> m_RqNavigation = null;
        protected List<object> m_RsNavigation = null;
        protected List<object> m_RqEntities = null;
        protected List<object> m_RsEntities = null;
        protected List<string> m_RqRelatedRecordTypes = null;
        protected List<string> m_RsRelatedRecordTypes = null;
        protected List<int> m_RsRelatedRecordIndices = null;
        protected List<object> m_RqLines = null;

        /// <summary>
        /// Returned as text when "countresult" is requested while countingEntities is true.
        /// </summary>
        public int m_RsCountedEntities = 0;

        /// <summary>
        /// For query operations RqNew fills this with "Select * from " followed by the entity name
        /// exactly as the caller spelled it. For example, "Invoice" gives "Select * from Invoice".
        /// </summary>
        public string query = "";
        public string start = "STARTPOSITION";
        public string max = "MAXRESULTS";
        public int startPos = 1;
        public int maxResults = -1;

        public string m_strOAuthFilePath = "";

        /// <summary>
        /// Builds a fresh FMBOAuth, clears any error and sets every flag to a known start value. It
        /// then creates empty request and response lists, so that ClearEntities, called last, has
        /// lists to work on.
        /// </summary>
        public QBFuncs() {
            fmboAuth = new FMBOAuth();
            ClearError();

            hasCalledNew = false;
            willReadAll = false;
            atEndOfList = false;
            addingRelatedRecord = false;
            addingALine = false;
            // Sparse updates are on by default and stay on until something sets this property to
            // false.
            SparseUpdate = true;
            countingEntities = false;

            m_RqNavigation = new List<object>();
            m_RqEntities = new List<object>();

            m_RsNavigation = new List<object>();
            m_RsEntities = new List<object>();

            m_RqRelatedRecordTypes = new List<string>();
            m_RsRelatedRecordTypes = new List<string>();
            m_RsRelatedRecordIndices = new List<int>();


            m_RqLines = new List<object>();

            m_RsEntIndex = 0;
            m_RsNavIndex = 0;
            m_RqLinesIndex = 0;
            m_RsCountedEntities = 0;

            ClearEntities();
        }

        ~QBFuncs() {
        }

        /// <summary>
        /// The ComVisible attribute exposes this method to COM callers. It fetches only the OAuth
        /// request token and does not set sessionBegun, so Authorize or SetFMBOAuthSerialized must
        /// follow before the session is usable.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public bool BeginSession() {
            bool success = true;
            ClearError();

            // The debug flag is copied before the token call so that the call itself runs with the
            // caller's setting.
            fmboAuth.debugSession = debugSession;
            success = fmboAuth.GetOAuthRqToken();
            if (!success) {
                SetError(ref genError, fmboAuth.lastErr, "Failed to initialize validator");
                return false;
            }
            
            return success;
        }

        /// <summary>
        /// Completes the OAuth exchange in three ordered steps: get the access token, initialize
        /// the validator, then create the data service. Each step depends on the one before it. The
        /// first failure records the error and returns false. sessionBegun is set only when all
        /// three succeed.
        /// </summary>
        public bool Authorize(string input) {
            bool success = true;
            ClearError();

            string company = "";
            string oauth = "";
            string ds = "";

            // The input is passed through Base64Decode first. ParseInput then fills company, data
            // source and verifier through its ref parameters, and those values are copied onto
            // fmboAuth before the access-token request that needs them.
            string decodedInput = Base64Decode(input);

            ParseInput(decodedInput, ref company, ref ds, ref oauth);
            fmboAuth.CompanyID = company;
            fmboAuth.OAuthVerifier = oauth;
            fmboAuth.DataSource = ds;

            success = fmboAuth.GetOAuthAccessToken();
            // A failure to get the access token returns without calling Disconnect. The failure
            // paths after this point do call Disconnect before returning.
            if (! success) {
                SetError(ref genError, fmboAuth.lastErr, "Failed to get access token");
                return false;
            }

            success = fmboAuth.InitializeValidator();
            if (! success) {
                SetError(ref genError, fmboAuth.lastErr, "Failed to initialize validator");
                fmboAuth.Disconnect();
                return false;
            }

            success = CreateDataService();
            if (!success) {
                SetError(ref genError, fmboAuth.lastErr, "Failed to create data service");
                fmboAuth.Disconnect();
                return false;
            }

            sessionBegun = true;
            return success;
        }

        /// <summary>
        /// Calling this with no active session is a no-op that returns true. Otherwise the result
        /// is whatever Disconnect reports.
        /// </summary>
        public bool EndSession() {
            bool success = true;
            ClearError();

            if (!sessionBegun) {
                return true;
            }

            success = fmboAuth.Disconnect();
            // sessionBegun is cleared even when Disconnect returns false, so a second EndSession
            // call returns true without trying to disconnect again.
            sessionBegun = false;

            return success;
        }

        /// <summary>
        /// Packs the nine OAuth fields into one Base64-encoded string that SetFMBOAuthSerialized
        /// can later restore. It returns "!!ERROR!!" when no session exists or when formatting or
        /// encoding throws.
        /// </summary>
        public string GetFMBOAuthSerialized() {
            string retStr = "0";

            if (!sessionBegun) {
                genError = "Cannot save session information. Session not begun or authorized.";
                return "!!ERROR!!";
            }

            try {
                // The fields are joined by "|*|" in a fixed order that SetFMBOAuthSerialized reads
                // back by index, so any reordering must be made in both methods. For example,
                // values a through i become "a|*|b|*|c|*|d|*|e|*|f|*|g|*|h|*|i" before encoding.
                string format = "{0}|*|{1}|*|{2}|*|{3}|*|{4}|*|{5}|*|{6}|*|{7}|*|{8}";
                string plainText = string.Format(format, fmboAuth.AccessToken, fmboAuth.AccessTokenSecret, fmboAuth.CompanyID, fmboAuth.OAuthVerifier,
                    fmboAuth.RequestToken, fmboAuth.RequestTokenSecret, fmboAuth.OAuthLink, fmboAuth.CallBackURL, fmboAuth.DataSource);

                retStr = Base64Encode(plainText);
            }
            catch (Exception xcp) {
                retStr = "!!ERROR!!";
                // The exception is wrapped as an FMBOError with code -1000 and an empty context
                // message. The caller sees the "!!ERROR!!" sentinel that was set just before this
                // line.
                SetError(ref genError, new FMBOError(xcp.Message, xcp.Source, "Exception", -1000), "");
            }

            return retStr;
        }

        /// <summary>
        /// Restores a session from a string produced by GetFMBOAuthSerialized. It decodes the
        /// string, splits it on "|*|" and copies the nine parts into a temporary FMBOAuth. It then
        /// merges those values into fmboAuth and repeats the validator and data-service steps of
        /// Authorize, skipping the token exchange.
        /// </summary>
        public bool SetFMBOAuthSerialized(string base64Str) {
            bool success = true;
            string normStr = "";
            FMBOAuth tempAuth;
            string[] parts;

            try {
                normStr = Base64Decode(base64Str);

                tempAuth = new FMBOAuth();
                // If the string has fewer than nine parts, reading a missing index throws
                // IndexOutOfRangeException before Merge runs. fmboAuth is then left unchanged and
                // the catch returns false. Parts beyond the ninth are ignored.
                parts = normStr.Split(new string[] { "|*|" }, StringSplitOptions.None);
                tempAuth.AccessToken = parts[0];
                tempAuth.AccessTokenSecret = parts[1];
                tempAuth.CompanyID = parts[2];
                tempAuth.OAuthVerifier = parts[3];
                tempAuth.RequestToken = parts[4];
                tempAuth.RequestTokenSecret = parts[5];
                tempAuth.OAuthLink = parts[6];
                tempAuth.CallBackURL = parts[7];
                tempAuth.DataSource = parts[8];

                // Merge is called only after all nine parts have been read, so a malformed string
                // never changes fmboAuth partway.
                fmboAuth.Merge(tempAuth);

                // As in Authorize, a failure here or in CreateDataService calls Disconnect and
                // returns false, and sessionBegun stays false.
                success = fmboAuth.InitializeValidator();
                if (!success) {
                    SetError(ref genError, fmboAuth.lastErr, "Failed to initialize validator");
                    fmboAuth.Disconnect();
                    return false;
                }

                success = CreateDataService();
                if (!success) {
                    SetError(ref genError, fmboAuth.lastErr, "Failed to create data service");
                    fmboAuth.Disconnect();
                    return false;
                }

                sessionBegun = true;
            }
            catch (Exception xcp) {
                // Any exception, including one from decoding or from the steps after Merge, is
                // recorded with code -1000 and turns the result into false.
                SetError(ref genError, new FMBOError(xcp.Message, xcp.Source, "Exception", -1000), "");
                success = false;
            }

            return success;

        }

        /// <summary>
        /// Starts a new request. It maps crudOp to an OperationEnum value and entityType to a new,
        /// empty SDK entity object, then makes that object the current entity, the request root and
        /// the first entry of the request lists. Both names are matched case-insensitively. An
        /// unknown name records an error and returns false.
        /// </summary>
        public bool RqNew(string crudOp, string entityType) {
            string lowerEntity;
            string lowerOp;

            bool success = true;
            ClearError();

            // ClearEntities runs only when a previous RqNew succeeded. A failed RqNew leaves
            // hasCalledNew false, so the state it cleared is not cleared a second time.
            if (hasCalledNew) {
                ClearEntities();
                hasCalledNew = false;
            }

            // Resetting this flag makes "countresult" stop working until something sets counting
            // mode again.
            countingEntities = false;

            // Lower-casing the name lets "Create", "CREATE" and "create" all match. An unknown
            // name fails with code -500 before any entity is created.
            lowerOp = crudOp.ToLower();
            switch (lowerOp) {
                case "create":
                    this.op = OperationEnum.create;
                    break;
                case "delete":
                    this.op = OperationEnum.delete;
                    break;
                case "update":
                    this.op = OperationEnum.update;
                    break;
                case "query":
                    this.op = OperationEnum.query;
                    break;
                case "report":
                    this.op = OperationEnum.report;
                    break;
                case "revert":
                    this.op = OperationEnum.revert;
                    break;
                case "void":
                    this.op = OperationEnum.@void;
                    break;
                default:
                    SetError(ref genError, new FMBOError("Invalid operation defined", "ELVATIX_RqNew", "Error", -500), "Error creating new request");
                    return false;
            }

            // Names must be written without spaces or separators, so "salesreceipt" matches and
            // "sales receipt" does not. An unknown name fails with code -501. By then op has
            // already been set, but nothing is added to the lists and hasCalledNew stays false.
            lowerEntity = entityType.ToLower();
            switch (lowerEntity) {
                case "bill":
                    m_currentEntity = new Bill();
                    break;
                case "billpayment":
                    m_currentEntity = new BillPayment();
                    break;
                case "creditmemo":
                    m_currentEntity = new CreditMemo();
                    break;
                case "estimate":
                    m_currentEntity = new Estimate();
                    break;
                case "invoice":
                    m_currentEntity = new Invoice();
                    break;
                case "journalentry":
                    m_currentEntity = new JournalEntry();
                    break;
                case "payment":
                    m_currentEntity = new Payment();
                    break;
                case "purchase":
                    m_currentEntity = new Purchase();
                    break;
                case "purchaseorder":
                    m_currentEntity = new PurchaseOrder();
                    break;
                case "salesreceipt":
                    m_currentEntity = new SalesReceipt();
                    break;
                case "timeactivity":
                    m_currentEntity = new TimeActivity();
                    break;
                case "vendorcredit":
                    m_currentEntity = new VendorCredit();
                    break;
                case "account":
                    m_currentEntity = new Account();
                    break;
                case "class":
                    m_currentEntity = new Class();
                    break;
                case "customer":
                    m_currentEntity = new Customer();
                    break;
                case "department":
                    m_currentEntity = new Department();
                    break;
                case "employee":
                    m_currentEntity = new Employee();
                    break;
                case "item":
                    m_currentEntity = new Item();
                    break;
                case "paymentmethod":
                    m_currentEntity = new PaymentMethod();
                    break;
                case "taxcode":
                    m_currentEntity = new TaxCode();
                    break;
                case "taxrate":
                    m_currentEntity = new TaxRate();
                    break;
                case "term":
                    m_currentEntity = new Term();
                    break;
                case "vendor":
                    m_currentEntity = new Vendor();
                    break;
                case "attachable":
                    m_currentEntity = new Attachable();
                    break;
                case "companyinfo":
                    m_currentEntity = new CompanyInfo();
                    break;
                case "preferences":
                    m_currentEntity = new Preferences();
                    break;
                default:
                    SetError(ref genError, new FMBOError("Invalid entity defined", "ELVATIX_RqNew", "Error", -501), "Error creating new request");
                    return false;
            }

            // Only query operations build a query string and set isQuerying. The other operations
            // leave query as it was.
            if (this.op == OperationEnum.query) {
                this.query = string.Format("Select * from {0}", entityType );
                isQuerying = true;
            }

            // The same object goes into both lists and into m_Request. m_RqNavIndex 0 then points
            // at this root entity.
            m_RqEntities.Add(m_currentEntity);
            m_RqNavigation.Add(m_currentEntity);
            m_RqNavIndex = 0;

            m_Request = m_currentEntity;

            this.hasCalledNew = true;

            return success;
        }

        /// <summary>
        /// Returns one property of m_currentEntity as text and writes a type tag such as "string",
        /// "int", "decimal" or "datetime" into fieldType. fieldType is written only when a value is
        /// converted, so for null values and errors it keeps whatever the caller passed in. Errors
        /// return "!!ERROR!!" and set genError.
        /// </summary>
        public string RsGetFieldData(string field, ref string fieldType) {
            string retStr = "";
            ClearError();

            // The "::" separator is split as literal text. For example, "BillAddr::City" gives
            // ["BillAddr", "City"], and a name without "::" gives a single element.
            string[] fieldParts = Regex.Split(field, "::");
            // When there is no current entity, the method returns "" without setting any error.
            if (m_currentEntity != null) {

                // The name check ignores case, so "CountResult" also works. The count is returned
                // as plain text and fieldType is left unchanged.
                if (countingEntities && field.ToLower() == "countresult") {
                    retStr = m_RsCountedEntities.ToString();
                }
                else {
                    Type entityType = m_currentEntity.GetType();

                    try {

                        // For these line-detail types, a request for "UnitPrice" reads the
                        // AnyIntuitObject property instead.
                        if (entityType == typeof(SalesItemLineDetail) ||
                            entityType == typeof(ItemBasedExpenseLineDetail) ||
                            entityType == typeof(PurchaseOrderItemLineDetail)) {
                            if (field == "UnitPrice") {
                                field = "AnyIntuitObject";
                            }
                        }

                        // With "Parent::Child", fieldParts[0] names a property of the current entity
                        // and fieldParts[1] names a property of that property's value. Any segments
                        // after the second are ignored. The UnitPrice remapping above changes field
                        // but not fieldParts, so it only affects single-segment names.
                        if (fieldParts.Length > 1) {
                            // The parent name must be a public property of the entity's runtime
                            // type. If it is not, the method fails with code -502 and jumps to
                            // EXIT.
                            PropertyInfo propInfo = entityType.GetProperty(fieldParts[0]);
                            if (propInfo == null) {
                                SetError(ref genError, new FMBOError("Invalid field name specified", "GetFieldValue", "Error", -502), "Error getting field value");
                                retStr = "!!ERROR!!";
                                goto EXIT;
                            }
                            object parentValue = propInfo.GetValue(m_currentEntity, null);

                            // A null parent value returns "" and does not try the child lookup.
                            if (parentValue != null) {
                                PropertyInfo childPropInfo = parentValue.GetType().GetProperty(fieldParts[1]);

                                if (childPropInfo == null) {
                                    // When the parent is a LinkedTxn or CustomField array that has
                                    // no property with the child's name, the lookup moves to the
                                    // first element of the array. Only element 0 can be reached
                                    // this way. An empty array throws, and the catch below turns
                                    // that into "!!ERROR!!" with code -990.
                                    if (parentValue.GetType().FullName.Contains("LinkedTxn[]")) {
                                        parentValue = ((LinkedTxn[])parentValue)[0];
                                        childPropInfo = parentValue.GetType().GetProperty(fieldParts[1]);

                                    } else if (parentValue.GetType().FullName.Contains("CustomField[]")) {
                                        parentValue = ((CustomField[])parentValue)[0];
                                        childPropInfo = parentValue.GetType().GetProperty(fieldParts[1]);
                                        if (childPropInfo == null) {
                                            // A custom field's value may sit in AnyIntuitObject
                                            // rather than in a property named after it, so that
                                            // property is the fallback when fieldParts[1] is not
                                            // found.
                                            childPropInfo = parentValue.GetType().GetProperty("AnyIntuitObject");
                                        }
                                    }
                                }

                                if (childPropInfo == null) {
                                    SetError(ref genError, new FMBOError("Invalid field name specified", "GetFieldValue", "Error", -502), "Error getting field value");
                                    retStr = "!!ERROR!!";
                                    goto EXIT;
                                }

                                // The child value is read from the parent object found above,
                                // which may be the first array element rather than the property
                                // value itself.
                                object childValue = childPropInfo.GetValue(parentValue, null);

                                // A null child reads as "", as a null parent does. The branches then
                                // test the parent property's declared type first. The child value's
                                // own runtime type is examined only when none of them matches.
                                if (childValue == null) {
                                    retStr = "";
                                }
                                else if (propInfo.PropertyType == typeof(PhysicalAddress)) {
                                    // The as operator yields null for any child value that is not
                                    // a string. EXIT then turns that null into "", while fieldType
                                    // still becomes "string".
                                    retStr = childValue as string;
                                    fieldType = "string";
                                }
                                else if (propInfo.PropertyType == typeof(JobInfo)) {
                                    if (childValue.GetType() == typeof(string)) {
                                        retStr = childValue as string;
                                        fieldType = "string";
                                    }
                                    else if (childValue.GetType() == typeof(DateTime)) {
                                        // DateTime.ToString() with no arguments uses the current
                                        // culture, so the same date can produce different text on
                                        // different machines.
                                        retStr = ((DateTime)childValue).ToString();
                                        fieldType = "datetime";
                                    }
                                    else if (childValue.GetType() == typeof(ReferenceType)) {
                                        retStr = ((ReferenceType)childValue).Value;
                                        fieldType = "string";
                                    }
                                    else {
                                        SetError(ref genError, new FMBOError("Invalid field name specified", "GetFieldValue", "Error", -502), "Error getting field value");
                                        retStr = "!!ERROR!!";
                                    }
                                }
                                else if (propInfo.PropertyType == typeof(CustomField)) {
                                    if (childValue.GetType() == typeof(string)) {
                                        retStr = childValue as string;
                                        fieldType = "string";
                                    }
                                    else if (childValue.GetType() == typeof(bool)) {
                                        // Booleans become lower-case "true" or "false" and are
                                        // tagged "string", not given a boolean tag.
                                        bool boolValue = (bool)childValue;
                                        if (boolValue) {
                                            retStr = "true";
                                        }
                                        else {
                                            retStr = "false";
                                        }
                                        fieldType = "string";
                                    }
                                    else if (childValue.GetType() == typeof(decimal)) {
                                        retStr = childValue.ToString();
                                        fieldType = "decimal";
                                    }
                                    else if (childValue.GetType() == typeof(float)) {
                                        retStr = childValue.ToString();
                                        fieldType = "float";
                                    }
                                    else if (childValue.GetType() == typeof(double)) {
                                        retStr = childValue.ToString();
                                        fieldType = "double";
                                    }
                                    else if (childValue.GetType() == typeof(int)) {
                                        retStr = childValue.ToString();
                                        fieldType = "int";
                                    }
                                    else if (childValue.GetType() == typeof(long)) {
                                        retStr = childValue.ToString();
                                        fieldType = "long";
                                    }
                                    else if (childValue.GetType() == typeof(DateTime)) {
                                        retStr = ((DateTime)childValue).ToString();
                                        fieldType = "datetime";
                                    }
                                    else if (childValue.GetType() == typeof(CustomFieldTypeEnum)) {
                                        retStr = childValue.ToString();
                                        fieldType = "string";
                                    }
                                    else {
                                        SetError(ref genError, new FMBOError("Invalid field name specified", "GetFieldValue", "Error", -502), "Error getting field value");
                                        retStr = "!!ERROR!!";
                                    }
                                }
                                else if (propInfo.PropertyType == typeof(CheckPayment)) {
                                    if (childValue.GetType() == typeof(string)) {
                                        retStr = childValue as string;
                                        fieldType = "string";
                                    }
                                    else {
                                        SetError(ref genError, new FMBOError("Invalid field name specified", "GetFieldValue", "Error", -502), "Error getting field value");
                                        retStr = "!!ERROR!!";
                                    }
                                }
                                else if (propInfo.PropertyType == typeof(CreditCardPayment)) {
                                    if (childValue.GetType() == typeof(string)) {
                                        retStr = childValue as string;
                                        fieldType = "string";
                                    }
                                    else if (childValue.GetType() == typeof(bool)) {
                                        bool boolValue = (bool)childValue;
                                        if (boolValue) {
                                            retStr = "true";
                                        }
                                        else {
                                            retStr = "false";
                                        }
                                        fieldType = "string";
                                    }
                                    else if (childValue.GetType() == typeof(decimal)) {
                                        retStr = childValue.ToString();
                                        fieldType = "decimal";
                                    }
                                    else if (childValue.GetType() == typeof(float)) {
                                        retStr = childValue.ToString();
                                        fieldType = "float";
                                    }
                                    else if (childValue.GetType() == typeof(double)) {
                                        retStr = childValue.ToString();
                                        fieldType = "double";
                                    }
                                    else if (childValue.GetType() == typeof(int)) {
                                        retStr = childValue.ToString();
                                        fieldType = "int";
                                    }
                                    else if (childValue.GetType() == typeof(long)) {
                                        retStr = childValue.ToString();
                                        fieldType = "long";
                                    }
                                    else if (childValue.GetType() == typeof(DateTime)) {
                                        retStr = ((DateTime)childValue).ToString();
                                        fieldType = "datetime";
                                    }
                                    else if (childValue.GetType() == typeof(CustomFieldTypeEnum)) {
                                        retStr = childValue.ToString();
                                        fieldType = "string";
                                    }
                                    else {
                                        SetError(ref genError, new FMBOError("Invalid field name specified", "GetFieldValue", "Error", -502), "Error getting field value");
                                        retStr = "!!ERROR!!";
                                    }
                                }
                                else if (propInfo.PropertyType == typeof(LinkedTxn)) {
                                    if (childValue.GetType() == typeof(string)) {
                                        retStr = childValue as string;
                                        fieldType = "string";
                                    }
                                    else {
                                        SetError(ref genError, new FMBOError("Invalid field name specified", "GetFieldValue", "Error", -502), "Error getting field value");
                                        retStr = "!!ERROR!!";
                                    }
                                }
                                else if (propInfo.PropertyType == typeof(Line)) {
                                    if (childValue.GetType() == typeof(string)) {
                                        retStr = childValue as string;
                                        fieldType = "string";
                                    }
                                    else if (childValue.GetType() == typeof(int)) {
                                        retStr = childValue.ToString();
                                        fieldType = "int";
                                    }
                                    else if (childValue.GetType() == typeof(long)) {
                                        retStr = childValue.ToString();
                                        fieldType = "long";
                                    }
                                    else if (childValue.GetType() == typeof(decimal)) {
                                        retStr = childValue.ToString();
                                        fieldType = "decimal";
                                    }
                                    else if (childValue.GetType() == typeof(float)) {
                                        retStr = childValue.ToString();
                                        fieldType = "float";
                                    }
                                    else if (childValue.GetType() == typeof(double)) {
                                        retStr = childValue.ToString();
                                        fieldType = "double";
                                    }
                                    else if (childValue.GetType().IsEnum) {
                                        retStr = ((Enum)childValue).ToString();
                                        fieldType = "string";
                                    }
                                    else {
                                        SetError(ref genError, new FMBOError("Invalid field name specified", "GetFieldValue", "Error", -502), "Error getting field value");
                                        retStr = "!!ERROR!!";
                                    }
                                }
                                else if (propInfo.PropertyType == typeof(ReferenceType)) {
                                    if (childValue == null) {
                                        retStr = "";
                                    }
                                    else {
                                        retStr = childValue.ToString();
                                    }
                                    fieldType = "string";
                                }
                                else if (childValue.GetType() == typeof(string)) {
                                    retStr = childValue as string;
                                    fieldType = "string";
                                }
                                else if (childValue.GetType() == typeof(decimal)) {
                                    retStr = childValue.ToString();
                                    fieldType = "decimal";
                                }
                                else if (childValue.GetType() == typeof(float)) {
                                    retStr = childValue.ToString();
                                    fieldType = "float";
                                }
                                else if (childValue.GetType() == typeof(double)) {
                                    retStr = childValue.ToString();
                                    fieldType = "double";
                                }
                                else if (childValue.GetType() == typeof(int)) {
                                    retStr = childValue.ToString();
                                    fieldType = "int";
                                }
                                else if (childValue.GetType() == typeof(long)) {
                                    retStr = childValue.ToString();
                                    fieldType = "long";
                                }
                                else if (childValue.GetType() == typeof(TelephoneNumber)) {
                                    retStr = ((TelephoneNumber)childValue).FreeFormNumber;
                                    fieldType = "string";
                                }
                                else if (childValue.GetType() == typeof(EmailAddress)) {
                                    retStr = ((EmailAddress)childValue).Address;
                                    fieldType = "string";
                                }
                                else if (childValue.GetType() == typeof(WebSiteAddress)) {
                                    retStr = ((WebSiteAddress)childValue).URI;
                                    fieldType = "string";
                                }
                                else if (childValue.GetType() == typeof(ReferenceType)) {
                                    retStr = ((ReferenceType)childValue).Value;
                                    fieldType = "string";
                                }
                                else if (childValue.GetType() == typeof(DateTime)) {
                                    retStr = ((DateTime)childValue).ToString();
                                    fieldType = "datetime";
                                }
                                else if (childValue.GetType().BaseType == typeof(Enum)) {
                                    retStr = ((Enum)childValue).ToString();
                                    fieldType = "string";
                                }
                                else {
                                    // A child type not listed in this chain, a bool for example,
                                    // fails with code -502.
                                    SetError(ref genError, new FMBOError("Invalid field name specified", "GetFieldValue", "Error", -502), "Error getting field value");
                                    retStr = "!!ERROR!!";
                                }
                            }
                            else {
                                retStr = "";
                            }
                        }
                        else {
                            // A single-segment name is looked up directly on the entity. If the
                            // property does not exist, the lookup falls back to AnyIntuitObject.
                            // On a type that has AnyIntuitObject, an unknown name such as "Foo"
                            // therefore returns that property's value instead of an error.
                            PropertyInfo propInfo = entityType.GetProperty(field);
                            
                            if (propInfo == null) {
                                propInfo = entityType.GetProperty("AnyIntuitObject");
                            }
                            
                            // This error is reached only when the entity type has neither the
                            // named property nor AnyIntuitObject.
                            if (propInfo == null) {
                                SetError(ref genError, new FMBOError("Invalid field name specified", "GetFieldValue", "Error", -502), "Error getting field value");
                                retStr = "!!ERROR!!";
                                goto EXIT;
                            }
                            object fieldValue = propInfo.GetValue(m_currentEntity, null);

                            if (fieldValue != null) {
                                if (fieldValue.GetType() == typeof(string)) {
                                    retStr = fieldValue as string;
                                    fieldType = "string";
                                }
                                else if (fieldValue.GetType() == typeof(bool)) {
                                    bool boolValue = (bool)fieldValue;
                                    if (boolValue) {
                                        retStr = "true";
                                    }
                                    else {
                                        retStr = "false";
                                    }
                                    fieldType = "string";
                                }
                                else if (fieldValue.GetType() == typeof(decimal)) {
                                    retStr = fieldValue.ToString();
                                    fieldType = "decimal";
                                }
                                else if (fieldValue.GetType() == typeof(double)) {
                                    retStr = fieldValue.ToString();
                                    fieldType = "double";
                                }
                                else if (fieldValue.GetType() == typeof(float)) {
                                    retStr = fieldValue.ToString();
                                    fieldType = "float";
                                }
                                else if (fieldValue.GetType() == typeof(int)) {
                                    retStr = fieldValue.ToString();
                                    fieldType = "int";
                                }
                                else if (fieldValue.GetType() == typeof(long)) {
                                    retStr = fieldValue.ToString();
                                    fieldType = "long";
                                }
                                else if (fieldValue.GetType() == typeof(TelephoneNumber)) {
                                    retStr = ((TelephoneNumber)fieldValue).FreeFormNumber;
                                    fieldType = "string";
                                }
                                else if (fieldValue.GetType() == typeof(EmailAddress)) {
                                    retStr = ((EmailAddress)fieldValue).Address;
                                    fieldType = "string";
                                }
                                else if (fieldValue.GetType() == typeof(WebSiteAddress)) {
                                    retStr = ((WebSiteAddress)fieldValue).URI;
                                    fieldType = "string";
                                }
                                else if (fieldValue.GetType() == typeof(ReferenceType)) {
                                    retStr = ((ReferenceType)fieldValue).Value;
                                    fieldType = "string";
                                }
                                else if (fieldValue.GetType() == typeof(DateTime)) {
                                    retStr = ((DateTime)fieldValue).ToString();
                                    fieldType = "datetime";
                                }
                                else if (fieldValue.GetType().BaseType == typeof(Enum)) {
                                    retStr = ((Enum)fieldValue).ToString();
                                    fieldType = "string";
                                }
                                else if (fieldValue.GetType() == typeof(MemoRef)) {
                                    retStr = ((MemoRef)fieldValue).Value;
                                    fieldType = "string";
                                }
                                else {
                                    SetError(ref genError, new FMBOError("Invalid field name specified", "GetFieldValue", "Error", -502), "Error getting field value");
                                    retStr = "!!ERROR!!";
                                }
                            }
                            else {
                                // A null property value reads as "" and leaves fieldType
                                // unchanged.
                                retStr = "";
                            }
                        }
                    }
                    catch (Exception xcp) {
                        // Any exception thrown during reflection, casting or array access ends up
                        // here with code -990, and the method returns "!!ERROR!!".
                        SetError(ref genError, new FMBOError(xcp.Message, xcp.Source, "Exception", -990), "Error getting the field data");
                        retStr = "!!ERROR!!";
                    }
                }
            }

        // Every path reaches this label, including the early goto exits. A null retStr, for
        // example from an as-string cast, is normalised to "" here.
        EXIT:
            if (retStr == null) {
                retStr = "";
            }

            // A full garbage collection is forced before every return, including the cases where
            // there is no current entity and where a field name is invalid.
            GC.Collect();
            return retStr;
        }
    }
}
