/*
 * Exposes a set of calculation functions to a FileMaker plug-in host and routes each call to one
 * shared QBFuncs object. The host calls FMwrapperEntryPt with a command code. On init,
 * Do_PluginInit registers each handler in fnDelegates under a numeric id, taking its name and
 * prototype from resource strings, then hooks an assembly resolver, extracts the bundled DLLs to a
 * per-user folder and builds the static cert and qbFuncs objects. Each handler wraps the host's
 * argument vector, runs the shared guards (demo expiry, argument count and, for most, a begun
 * session), calls into qbFuncs and writes "0", "!!ERROR!!", "END" or a value into the host's
 * result. Details of a failure are left in qbFuncs.genError, and the SGetStatus function reports
 * them. Init must finish before any handler runs, because the guards and handlers dereference cert
 * and qbFuncs without null checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using fmx;
using FMBC_OE.IPPPkg;
using System.Resources;
using DateTime = System.DateTime;

namespace FMBC_OE
{
    /// <summary>
    /// All state and every entry point the host reaches are static, so every registered function
    /// shares one certificate, one qbFuncs and one pair of timers.
    /// </summary>
    public class CSFMWrapper
    {
        private static string kVersionStringTxt = "FM Books Connector Online";
        private static string kVersionStringNum = "1.0.1.4";
        private static string kVersionStringLong = kVersionStringTxt + @" " + kVersionStringNum;
        /// <summary>
        /// These four values are passed in this order to the certificate constructor in PluginInit.
        /// </summary>
        private static string PRODUCTNAME = "FMBOOKSONLINE";
        private static string PRODUCTVERS = "1.0.1.4";
        private static string PRODUCTID = "FO1";
        private static string DEMOVALUE = "DEMO-FMBO1";

        private System.Resources.ResourceManager rm
          = new System.Resources.ResourceManager(
              "Resources.resx",
              System.Reflection.Assembly.GetExecutingAssembly());

        //yyyy/MM/dd
        private static DateTime m_dtDllReleaseDate = new DateTime(2014, 8, 15, 0, 0, 0);

        /// <summary>
        /// Set by PluginInit and read by PluginExpired, TimerExpired, DoSplash and the Register and
        /// GetOperatingMode handlers, none of which check it for null, so PluginInit must run
        /// first.
        /// </summary>
        public static DorlaNex.Certificate cert;
        /// <summary>
        /// Stamped at init; TimerExpired moves it forward once more than 300 seconds have passed in
        /// non-live mode.
        /// </summary>
        static DateTime m_SplashTime;
        /// <summary>
        /// Stamped only in PluginInit, so the 120-minute limit in TimerExpired counts from plug-in
        /// load, not from when a session began.
        /// </summary>
        static DateTime m_StartTime;
        /// <summary>
        /// The single instance behind every handler. It carries the session flags (sessionBegun,
        /// debugSession, atEndOfList) and the genError text that the guards write and SGetStatus
        /// reads.
        /// </summary>
        public static QBFuncs qbFuncs;

        /// <summary>
        /// Native registration call: it binds functionPtr to functionID under the plug-in key, with
        /// the name and prototype text pointers and the host-enforced argument range. Error details
        /// come back through the ref fmxcpt.
        /// </summary>
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        [ComVisible(true)]
        public static extern int FM_ExprEnv_RegisterExternalFunction(IntPtr pluginId, UInt16 functionID, IntPtr fname, IntPtr fprototype, Int16 mina, Int16 maxa, UInt32 flags, IntPtr functionPtr, ref fmxcpt _x);

        /// <summary>
        /// Native counterpart that removes a function registered under the same key and id.
        /// </summary>
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        [ComVisible(true)]
        public static extern int FM_ExprEnv_UnRegisterExternalFunction(IntPtr pluginId, UInt16 functionID, ref fmxcpt _x);

        /// <summary>
        /// Handlers the host calls through native pointers. Each has the fnDelegate signature and
        /// is found by exact method name through reflection in RegisterFunction. The delegates list
        /// holds every delegate made from them.
        /// </summary>
        public static class fnDelegates
        {
            //An internal shared list for the delegates
            public static List<Delegate> delegates;

            //Old-style function calls:

            //Plug-in information:
            //Get the version of this plug-in
            public delegate int fnDelegate (short functionId, IntPtr env, IntPtr dataVect, IntPtr results);
            public static int Do_PCQO_Version(short functionId, IntPtr env, IntPtr dataVect, IntPtr results)
            {
                DataVect inDV = new DataVect(dataVect);
                Text inText;
                // The host allows zero or one argument here. Any size other than one falls back to
                // empty text, which selects the short number.
                if (inDV.Size() == 1)
                    inText = inDV.AtAsText(0);
                else
                    inText = new Text("");

                Text retText;
                string inParam = inText.GetString();
                if (inParam != "")
                {
                    if (inParam.ToLower() == "short")
                        retText = new Text(kVersionStringNum);
                    else
                        retText = new Text(kVersionStringLong);
                }
                else
                    retText = new Text(kVersionStringNum);

                // Data wraps the host's result pointer, and SetAsText writes the text using the
                // system locale; every handler below ends with this same sequence.
                Data outData = new Data(results);
                Locale fmLocale;
                fmLocale = new Locale(Locale.localeType.kType_System);
                outData.SetAsText(retText, fmLocale);
                // Every handler returns 0; success or failure reaches the caller only through the
                // text or number written into the result.
                return 0;
            }

            public static int Do_PCQO_GetOperatingMode(short functionId, IntPtr env, IntPtr dataVect, IntPtr results)
            {
                // Returns the certificate's operating-mode text unchanged, with no expiry,
                // argument or session check.
                string retText = CSFMWrapper.cert.OperatingMode;
                Data outData = new Data(results);
                Locale fmLocale;
                fmLocale = new Locale(Locale.localeType.kType_System);
                Text retTExt = new Text(retText);
                outData.SetAsText(retTExt, fmLocale);
                return 0;
            }

            //Register the plugin with a product code:
            public static int Do_PCQO_Register(short functionId, IntPtr env, IntPtr dataVect, IntPtr results)
            {
                // Needs exactly four arguments and deliberately skips the expiry check, so
                // registration still works while PluginExpired is blocking the other functions.
                string retText = "";
                DataVect inDV = new DataVect(dataVect);
                if (!CSFMWrapper.HasRightNumParams(inDV.Size(), 4, 4))
                    retText = "!!ERROR!!";
                else
                {
                    string a = inDV.AtAsText(0).GetString();
                    string b = inDV.AtAsText(1).GetString();
                    string c = inDV.AtAsText(2).GetString();
                    string d = inDV.AtAsText(3).GetString();
                    // cert.Register may put a message into retText through the ref; that message
                    // is returned as is when the result is false, and replaced by "0" when it is
                    // true.
                    bool result = CSFMWrapper.cert.Register(a, b, c, d, ref retText);
                    if (result)
                        retText = "0";
                }
                Data outData = new Data(results);
                Locale fmLocale;
                fmLocale = new Locale(Locale.localeType.kType_System);
                Text retTExt = new Text(retText);
                outData.SetAsText(retTExt, fmLocale);
                return 0;
            }

            //Get the status of the function:
            public static int Do_PCQO_SGetStatus(short functionId, IntPtr env, IntPtr dataVect, IntPtr results)
            {
                // Reads genError without clearing it, so the last failure text is still reported
                // after later calls succeed, unless QBFuncs resets it elsewhere. Arguments are
                // ignored, although the host accepts one.
                string retString = "";
                if (CSFMWrapper.qbFuncs.genError != "")
                    retString = CSFMWrapper.qbFuncs.genError;
                else
                    retString = "Success";

                Data outData = new Data(results);
                Locale fmLocale;
                fmLocale = new Locale(Locale.localeType.kType_System);
                Text retText = new Text(retString);
                outData.SetAsText(retText, fmLocale);
                return 0;
            }

            //Begin the session.
            public static int Do_PCQO_BeginSession(short functionId, IntPtr env, IntPtr dataVect, IntPtr results)
            {
                // Optional first argument: exactly "true" or "True" switches debugSession on
                // before the session starts. Any other value leaves the flag as it was, because it
                // is never set back to false here.
                string retString;
                DataVect inDV = new DataVect(dataVect);
                // A demo that is unregistered or timed out stops here, with the reason left in
                // genError by PluginExpired.
                if (CSFMWrapper.PluginExpired())
                    retString = "!!ERROR!!";
                else
                {
                    bool ok = true;
                    try
                    {
                        if (inDV.Size() > 0)
                        {
                            Text debug;
                            debug = inDV.AtAsText(0);
                            // Checks both the native pointer and the managed string before
                            // comparing, so a missing or empty debug argument is simply skipped.
                            if (debug.ptr != IntPtr.Zero && debug.GetString() != null)
                            {
                                if (debug.GetString() == "true" || debug.GetString() == "True")
                                    CSFMWrapper.qbFuncs.debugSession = true;
                            }
                        }
                        // Does not go through FunctionClearToProceed, because a session cannot
                        // already be begun at this point; BeginSession itself decides success.
                        ok = CSFMWrapper.qbFuncs.BeginSession();
                        if (ok)
                            retString = "0";
                        else
                            retString = "!!ERROR!!";
                    }
                    catch (System.Exception ex)
                    {
                        // The exception message, not "!!ERROR!!", becomes the result, so callers
                        // should treat anything other than "0" as failure.
                        retString = ex.Message;
                    }
                }
                Data outData = new Data(results);
                Locale fmLocale;
                fmLocale = new Locale(Locale.localeType.kType_System);
                Text retText = new Text(retString);
                outData.SetAsText(retText, fmLocale);
                return 0;
            }

            //Authorize the session.
            public static int Do_PCQO_Authorize(short functionId, IntPtr env, IntPtr dataVect, IntPtr results)
            {
                // Needs exactly one argument, the session string, and no begun session. retString
                // starts at "0", and only the failing branches overwrite it.
                DataVect inDV = new DataVect(dataVect);
                string sessionString;
                string retString = "0";
                if (CSFMWrapper.PluginExpired())
                    retString = "!!ERROR!!";
                else if (!CSFMWrapper.HasRightNumParams(inDV.Size(), 1, 1))
                    retString = "!!ERROR!!";
                else
                {
                    Text inSessionString = inDV.AtAsText(0);
                    // AtAsText could yield null for a missing value; that case sets its own
                    // genError text so SGetStatus can explain it.
                    if (inSessionString == null)
                    {
                        retString = "!!ERROR!!";
                        CSFMWrapper.qbFuncs.genError = "No session string was provided.";
                    }
                    else
                    {
                        sessionString = inSessionString.GetString();
                        bool ok = CSFMWrapper.qbFuncs.Authorize(sessionString);
                        if (!ok)
                            retString = "!!ERROR!!";
                    }
                }
                Text retText = new Text(retString);
                Data outData = new Data(results);
                Locale fmLocale;
                fmLocale = new Locale(Locale.localeType.kType_System);
                outData.SetAsText(retText, fmLocale);
                return 0;
            }

            //End the session:
            public static int Do_PCQO_EndSession(short functionId, IntPtr env, IntPtr dataVect, IntPtr results)
            {
                // Only the expiry check runs; the argument count is left to the host's 0..0
                // registration, and no begun session is required to end one.
                bool ok = false;
                DataVect inDV = new DataVect(dataVect);
                string retString = "";
                if (CSFMWrapper.PluginExpired())
                    retString = "!!ERROR!!";
                else
                {
                    ok = CSFMWrapper.qbFuncs.EndSession();
                    if (ok)
                        retString = "0";
                    else
                        retString = "!!ERROR!!";
                }
                Text retText = new Text(retString);
                Data outData = new Data(results);
                Locale fmLocale;
                fmLocale = new Locale(Locale.localeType.kType_System);
                outData.SetAsText(retText, fmLocale);
                return 0;
            }

            //The Request functions:
            // RqNew
            public static int Do_PCQO_RqNew(short functionId, IntPtr env, IntPtr dataVect, IntPtr results)
            {
                // Starts a new request from a type and an intent text. Both must be present, the
                // plug-in unexpired and a session begun.
                DataVect inDV = new DataVect(dataVect);
                string requestType = "";
                string requestIntent = "";
                string retString = "0";

                // FunctionClearToProceed checks expiry, then argument count, then session, and
                // stops at the first failure, so genError holds only that first reason.
                if (!CSFMWrapper.FunctionClearToProceed(inDV.Size(), 2, 2))
                    retString = "!!ERROR!!";
                else
                {
                    Text theParam1 = inDV.AtAsText(0);
                    Text theParam2 = inDV.AtAsText(1);
                    if (theParam1 == null || theParam2 == null)
                    {
                        retString = "!!ERROR!!";
                        CSFMWrapper.qbFuncs.genError = "Parameters cannot be null";
                    }
                    else
                    {
                        requestType = theParam1.GetString();
                        requestIntent = theParam2.GetString();
                        bool ok = CSFMWrapper.qbFuncs.RqNew(requestType, requestIntent);
                        if (ok)
                            retString = "0";
                        else
                            retString = "!!ERROR!!";
                    }
                }
                Text retText = new Text(retString);
                Data outData = new Data(results);
                Locale fmLocale;
                fmLocale = new Locale(Locale.localeType.kType_System);
                outData.SetAsText(retText, fmLocale);
                return 0;
            }

            //Get the number of entities we'll be getting on this minor version
            public static int Do_PCQO_SCountEntities(short functionId, IntPtr env, IntPtr dataVect, IntPtr results)
            {
                // Answers a number on success but text on failure, so callers must handle both
                // types. A count of 3 gives the number 3, while -1 gives "!!ERROR!!".
                DataVect inDV = new DataVect(dataVect);
                Data outData = new Data(results);
                string entityName = "";
                string retString = "0";
                Text inParm = inDV.AtAsText(0);
                if (!CSFMWrapper.FunctionClearToProceed(inDV.Size(), 1, 1))
                    retString = "!!ERROR!!";
                else if (inParm == null)
                {
                    retString = "!!ERROR!!";
                    CSFMWrapper.qbFuncs.genError = "Parameter cannot be null";
                }
                else
                {
                    entityName = inParm.GetString();
                    int count = CSFMWrapper.qbFuncs.RqGetCountForEntity(entityName);
                    // Any negative count from RqGetCountForEntity is taken as failure; zero is a
                    // valid answer and is returned as the number 0.
                    if (count < 0)
                        retString = "!!ERROR!!";
                    else
                    {
                        // SetAsNumber leaves outData a number, and the text branch below runs only
                        // on the failed paths, so the two writes never both happen.
                        FixPt retNum = new FixPt(count);
                        outData.SetAsNumber(retNum);
                    }
                }
                // Every failed path, the checks and a negative count alike, answers the error text.
                if (retString == "!!ERROR!!")
                {
                    Text retText = new Text(retString);
                    Locale fmLocale;
                    fmLocale = new Locale(Locale.localeType.kType_System);
                    outData.SetAsText(retText, fmLocale);
                }
                return 0;
            }

            /// <summary>
            /// Passes the single file-name text to SGetXML and returns whatever string it gives, so
            /// the result is not limited to "0" or "!!ERROR!!".
            /// </summary>
            public static int Do_PCQO_SGetXML(short functionId, IntPtr env, IntPtr dataVect, IntPtr results)
            {
                DataVect inDV = new DataVect(dataVect);
                string retString = "0";
                string fileName = "";
                if (!CSFMWrapper.FunctionClearToProceed(inDV.Size(), 1, 1))
                    retString = "!!ERROR!!";
                else
                {
                    Text fileNameParam = inDV.AtAsText(0);
                    if (fileNameParam == null)
                    {
                        retString = "!!ERROR!!";
                        CSFMWrapper.qbFuncs.genError = "Parameters cannot be null";
                    }
                    else
                    {
                        fileName = fileNameParam.GetString();
                        retString = CSFMWrapper.qbFuncs.SGetXML(fileName);
                    }
                }
                Text retText = new Text(retString);
                Data outData = new Data(results);
                Locale fmLocale;
                fmLocale = new Locale(Locale.localeType.kType_System);
                outData.SetAsText(retText, fmLocale);
                return 0;
            }

            //RqSetFieldValue
            public static int Do_PCQO_RqSetFieldValue(short functionId, IntPtr env, IntPtr dataVect, IntPtr results)
            {
                // Both the field identifier and the value go to RqSetFieldData as text; any
                // conversion to a field's real type happens there.
                DataVect inDV = new DataVect(dataVect);
                string fieldNum = "";
                string theValue = "";
                string retString = "0";
                if (!CSFMWrapper.FunctionClearToProceed(inDV.Size(), 2, 2))
                    retString = "!!ERROR!!";
                else
                {
                    Text theParam1 = inDV.AtAsText(0);
                    Text theParam2 = inDV.AtAsText(1);
                    if (theParam1 == null || theParam2 == null)
                    {
                        retString = "!!ERROR!!";
                        CSFMWrapper.qbFuncs.genError = "Parameters cannot be null";
                    }
                    else
                    {
                        fieldNum = theParam1.GetString();
                        theValue = theParam2.GetString();
                        bool ok = CSFMWrapper.qbFuncs.RqSetFieldData(fieldNum, theValue);
                        if (ok)
                            retString = "0";
                        else
                            retString = "!!ERROR!!";
                    }
                }
                Text retText = new Text(retString);
                Data outData = new Data(results);
                Locale fmLocale;
                fmLocale = new Locale(Locale.localeType.kType_System);
                outData.SetAsText(retText, fmLocale);
                return 0;
            }

            //Add related record
            public static int Do_PCQO_RqAddRelatedRecord(short functionId, IntPtr env, IntPtr dataVect, IntPtr results)
            {
                // Opens a related record of the given entity type inside the current request. This
                // must follow RqNew and pair with RqCloseRelatedRecord.
                string retString = "0";
                DataVect inDV = new DataVect(dataVect);
                bool ok = false;
                if (!CSFMWrapper.FunctionClearToProceed(inDV.Size(), 1, 1))
                    retString = "!!ERROR!!";
                else
                {
                    Text newEntityType = inDV.AtAsText(0);
                    string entityType = newEntityType.GetString();
                    // Empty text is rejected here and the result becomes "!!ERROR!!", because ok
                    // stays false.
                    if (entityType == "")
                    {
                        retString = "!!ERROR!!";
                        CSFMWrapper.qbFuncs.genError = "Parameter cannot be empty.";
                    }
                    else
                        ok = CSFMWrapper.qbFuncs.RqAddRelatedRecord(entityType);
                    if (!ok)
                        retString = "!!ERROR!!";
                }
                Text retText = new Text(retString);
                Data outData = new Data(results);
                Locale fmLocale;
                fmLocale = new Locale(Locale.localeType.kType_System);
                outData.SetAsText(retText, fmLocale);
                return 0;
            }

            //Close related record
            public static int Do_PCQO_RqCloseRelatedRecord(short functionId, IntPtr env, IntPtr dataVect, IntPtr results)
            {
                // Takes no arguments; it closes the related record most recently opened by
                // RqAddRelatedRecord, as tracked by QBFuncs.
                string retString = "0";
                DataVect inDV = new DataVect(dataVect);
                bool ok = false;
                if (!CSFMWrapper.FunctionClearToProceed(inDV.Size(), 0, 0))
                    retString = "!!ERROR!!";
                else
                {
                    ok = CSFMWrapper.qbFuncs.RqCloseRelatedRecord();
                    if (!ok)
                        retString = "!!ERROR!!";
                }
                Text retText = new Text(retString);
                Data outData = new Data(results);
                Locale fmLocale;
                fmLocale = new Locale(Locale.localeType.kType_System);
                outData.SetAsText(retText, fmLocale);
                return 0;
            }

            //RqExecute:
            public static int Do_PCQO_RqExecute(short functionId, IntPtr env, IntPtr dataVect, IntPtr results)
            {
                // Sends the request built by RqNew, RqSetFieldValue and the related-record calls;
                // the response is then read with the Rs functions.
                string retString = "0";
                DataVect inDV = new DataVect(dataVect);
                bool ok = false;
                if (!CSFMWrapper.FunctionClearToProceed(inDV.Size(), 0, 0))
                    retString = "!!ERROR!!";
                else
                {
                    ok = CSFMWrapper.qbFuncs.RqExecute();
                    if (!ok)
                        retString = "!!ERROR!!";
                }
                Text retText = new Text(retString);
                Data outData = new Data(results);
                Locale fmLocale;
                fmLocale = new Locale(Locale.localeType.kType_System);
                outData.SetAsText(retText, fmLocale);
                return 0;
            }

            //Open First Record
            public static int Do_PCQO_RsOpenFirstRecord(short functionId, IntPtr env, IntPtr dataVect, IntPtr results)
            {
                // Positions the response reader on the first returned record; RsGetFieldValue
                // reads from whichever record is open.
                string retString = "0";
                DataVect inDV = new DataVect(dataVect);
                bool ok = false;
                if (!CSFMWrapper.FunctionClearToProceed(inDV.Size(), 0, 0))
                    retString = "!!ERROR!!";
                else
                {
                    ok = CSFMWrapper.qbFuncs.RsOpenFirstRecord();
                    if (!ok)
                        retString = "!!ERROR!!";
                }
                Text retText = new Text(retString);
                Data outData = new Data(results);
                Locale fmLocale;
                fmLocale = new Locale(Locale.localeType.kType_System);
                outData.SetAsText(retText, fmLocale);
                return 0;
            }

            //Open Next Record:
            public static int Do_PCQO_RsOpenNextRecord(short functionId, IntPtr env, IntPtr dataVect, IntPtr results)
            {
                // Moves to the next response record. The caller loops until "END" comes back.
                string retString = "0";
                DataVect inDV = new DataVect(dataVect);
                bool ok = false;
                if (!CSFMWrapper.FunctionClearToProceed(inDV.Size(), 0, 0))
                    retString = "!!ERROR!!";
                else
                {
                    ok = CSFMWrapper.qbFuncs.RsOpenNextRecord();
                    if (!ok)
                        retString = "!!ERROR!!";
                    // When atEndOfList is set, "END" replaces the result even if RsOpenNextRecord
                    // returned false. A failed guard never reaches this line, so a failed guard
                    // still gives "!!ERROR!!".
                    if (CSFMWrapper.qbFuncs.atEndOfList)
                        retString = "END";
                }
                Text retText = new Text(retString);
                Data outData = new Data(results);
                Locale fmLocale;
                fmLocale = new Locale(Locale.localeType.kType_System);
                outData.SetAsText(retText, fmLocale);
                return 0;
            }

            //RsGetFieldValue (this takes care of figuring out the type and what to pass back to FMP
            public static int Do_PCQO_RsGetFieldValue(short functionId, IntPtr env, IntPtr dataVect, IntPtr results)
            {
                // The result type depends on the fieldType that RsGetFieldData sets through the
                // ref, so the same function can answer text, a number or a timestamp.
                DataVect inDV = new DataVect(dataVect);
                string fieldNum = "";
                string retString = "0";
                string fieldType = "";
                if (!CSFMWrapper.FunctionClearToProceed(inDV.Size(), 1, 1))
                    retString = "!!ERROR!!";
                else
                {
                    // Only the argument count is checked here; an empty field identifier is passed
                    // on to RsGetFieldData.
                    Text theParam = inDV.AtAsText(0);
                    fieldNum = theParam.GetString();
                    retString = CSFMWrapper.qbFuncs.RsGetFieldData(fieldNum, ref fieldType);
                }
                Data outData = new Data(results);
                Locale fmLocale;
                fmLocale = new Locale(Locale.localeType.kType_System);
                // If the parameter check fails, fieldType stays empty and the error text falls
                // through to the default text branch. Decimal kinds, and long values that may not
                // fit the Int32 a host number is built from here, are returned as text.
                switch (fieldType)
                {
                    case "string":
                    case "double":
                    case "float":
                    case "decimal":
                    case "long":
                        {
                            Text retText = new Text(retString);
                            outData.SetAsText(retText, fmLocale);
                        }
                        break;
                    // RsGetFieldData must return decimal integer text for these kinds; "42"
                    // becomes the number 42.
                    case "int":
                    case "short":
                        {
                            FixPt retNum = new FixPt(Convert.ToInt32(retString));
                            outData.SetAsNumber(retNum);
                        }
                        break;
                    case "datetime":
                        {
                            // The text is parsed with the current culture by Convert.ToDateTime,
                            // and its parts are copied into a host timestamp in the month, day,
                            // year order that SetNormalizedDate takes, then hour, minute, second
                            // and millisecond.
                            fmx.DateTime fmDateTime = new fmx.DateTime();
                            System.DateTime dtTime = Convert.ToDateTime(retString);
                            fmDateTime.SetNormalizedDate((Int16)dtTime.Month, (Int16)dtTime.Day, (Int16)dtTime.Year);
                            fmDateTime.SetNormalizedTime((Int16)dtTime.Hour, (Int16)dtTime.Minute,
                                               (Int16)dtTime.Second, (Int16)dtTime.Millisecond);
                            outData.SetAsTimeStamp(fmDateTime);
                        }
                        break;
                    default:
                        {
                            Text retText = new Text(retString);
                            outData.SetAsText(retText, fmLocale);
                        }
                        break;
                }
                return 0;
            }

            //RsOpenFirstRelatedRecord
            public static int Do_PCQO_RsOpenFirstRelatedRecord(short functionId, IntPtr env, IntPtr dataVect, IntPtr results)
            {
                // Opens the first related record of the named entity type within the current
                // response record. Empty text is rejected with its own genError, because ok stays
                // false.
                string retString = "0";
                DataVect inDV = new DataVect(dataVect);
                bool ok = false;
                if (!CSFMWrapper.FunctionClearToProceed(inDV.Size(), 1, 1))
                    retString = "!!ERROR!!";
                else
                {
                    Text newEntityType = inDV.AtAsText(0);
                    string entityType = newEntityType.GetString();
                    if (entityType == "")
                    {
                        retString = "!!ERROR!!";
                        CSFMWrapper.qbFuncs.genError = "Parameter cannot be empty.";
                    }
                    else
                        ok = CSFMWrapper.qbFuncs.RsOpenFirstRelatedRecord(entityType);
                    if (!ok)
                        retString = "!!ERROR!!";
                }
                Text retText = new Text(retString);
                Data outData = new Data(results);
                Locale fmLocale;
                fmLocale = new Locale(Locale.localeType.kType_System);
                outData.SetAsText(retText, fmLocale);
                return 0;
            }

            //RsOpenNextRelatedRecord
            public static int Do_PCQO_RsOpenNextRelatedRecord(short functionId, IntPtr env, IntPtr dataVect, IntPtr results)
            {
                // Same end-of-list rule as RsOpenNextRecord: when atEndOfList is set after the
                // call, "END" is returned instead of the success or error text.
                string retString = "0";
                DataVect inDV = new DataVect(dataVect);
                bool ok;
                if (!CSFMWrapper.FunctionClearToProceed(inDV.Size(), 0, 0))
                    retString = "!!ERROR!!";
                else
                {
                    ok = CSFMWrapper.qbFuncs.RsOpenNextRelatedRecord();
                    if (!ok)
                        retString = "!!ERROR!!";
                    if (CSFMWrapper.qbFuncs.atEndOfList)
                        retString = "END";
                }
                Text retText = new Text(retString);
                Data outData = new Data(results);
                Locale fmLocale;
                fmLocale = new Locale(Locale.localeType.kType_System);
                outData.SetAsText(retText, fmLocale);
                return 0;
            }

            //RsCloseRelatedRecord
            public static int Do_PCQO_RsCloseRelatedRecord(short functionId, IntPtr env, IntPtr dataVect, IntPtr results)
            {
                // Returns the reader from a related record to its parent record. It takes no
                // arguments and needs a begun session.
                string retString = "0";
                DataVect inDV = new DataVect(dataVect);
                bool ok = false;
                if (!CSFMWrapper.FunctionClearToProceed(inDV.Size(), 0, 0))
                    retString = "!!ERROR!!";
                else
                {
                    ok = CSFMWrapper.qbFuncs.RsCloseRelatedRecord();
                }
                // ok starts false, so a failed parameter or session check also reaches this error.
                if (!ok)
                    retString = "!!ERROR!!";

                Text retText = new Text(retString);
                Data outData = new Data(results);
                Locale fmLocale;
                fmLocale = new Locale(Locale.localeType.kType_System);
                outData.SetAsText(retText, fmLocale);
                return 0;
            }

            //SFormatString
            public static int Do_PCQO_SFormatString(short functionId, IntPtr env, IntPtr dataVect, IntPtr results)
            {
                // Needs two arguments and no session. The result starts as "!!ERROR!!" and stays
                // that way unless the guard passes.
                DataVect inDV = new DataVect(dataVect);
                string retString = "!!ERROR!!";
                if (CSFMWrapper.FunctionClearNoSession(inDV.Size(), 2, 2))
                {
                    inDV.Size();
                    // The first argument is taken as raw Data, not text, so FormatInputString
                    // receives the host value itself; the second argument names the type it should
                    // be formatted as.
                    Data theData = inDV.At(0);
                    string vType = inDV.AtAsText(1).GetString();
                    // theData is passed by ref to FormatInputString; its formatted text is the result.
                    retString = CSFMWrapper.qbFuncs.FormatInputString(vType, ref theData);
                }
                Text retText = new Text(retString);
                Data outData = new Data(results);
                Locale fmLocale;
                fmLocale = new Locale(Locale.localeType.kType_System);
                outData.SetAsText(retText, fmLocale);
                return 0;
            }

            //SSaveSessionInfo
            //(returns serialized session info that can be transmitted and loaded by server)
            public static int Do_PCQO_SSaveSessionInfo(short functionId, IntPtr env, IntPtr dataVect, IntPtr results)
            {
                // Needs no session. Returns the serialized authorization text from
                // GetFMBOAuthSerialized, which SLoadSessionInfo can later take back.
                string retString = "0";
                DataVect inDV = new DataVect(dataVect);

                if (!CSFMWrapper.FunctionClearNoSession(inDV.Size(), 0, 0))
                    retString = "!!ERROR!!";
                else
                {
                    retString = CSFMWrapper.qbFuncs.GetFMBOAuthSerialized();
                }
                Text retText = new Text(retString);
                Data outData = new Data(results);
                Locale fmLocale;
                fmLocale = new Locale(Locale.localeType.kType_System);
                outData.SetAsText(retText, fmLocale);
                return 0;
            }

            //SLoadSessionInfo
            //(will populate a session with previously-aquired authorization info, to eliminate
            //unnecessary use of Authorize/BeginSession, when the sessionAuthString as retrieved
            //by SSaveSessionInfo is supplied
            public static int Do_PCQO_SLoadSessionInfo(short functionId, IntPtr env, IntPtr dataVect, IntPtr results)
            {
                // Needs one argument and no begun session, since it supplies the authorization
                // that would otherwise come from Authorize and BeginSession.
                string retString = "0";
                DataVect inDV = new DataVect(dataVect);
                bool ok = false;
                if (!CSFMWrapper.FunctionClearNoSession(inDV.Size(), 1, 1))
                    retString = "!!ERROR!!";
                else
                {
                    inDV.Size();
                    string sessionAuthString = inDV.AtAsText(0).GetString();
                    // Empty text is refused before SetFMBOAuthSerialized is called; genError says
                    // why, and the result becomes "!!ERROR!!".
                    if (sessionAuthString == "")
                    {
                        ok = false;
                        CSFMWrapper.qbFuncs.genError = "No session information is specified";
                    }
                    else
                        ok = CSFMWrapper.qbFuncs.SetFMBOAuthSerialized(sessionAuthString);

                    if (!ok)
                        retString = "!!ERROR!!";
                }
                Text retText = new Text(retString);
                Data outData = new Data(results);
                Locale fmLocale;
                fmLocale = new Locale(Locale.localeType.kType_System);
                outData.SetAsText(retText, fmLocale);
                return 0;
            }
        }

        /// <summary>
        /// Host init path: it registers every handler, hooks the resolver, extracts the DLLs and
        /// builds the shared objects, in that order. An exception from any registration skips the
        /// registrations after it, yet init carries on.
        /// </summary>
        [ComVisible(true)]
        static public int Do_PluginInit(short extnVersion)
        {
            // Created fresh before the first RegisterFunction call, which adds to it without a
            // null check.
            fnDelegates.delegates = new List<Delegate>();

            // The plug-in key built from four bytes; Do_PluginShutdown builds the same key, so the
            // unregister calls match these registrations.
            fmx.QuadChar cmdKey = new QuadChar((byte)'P', (byte)'C', (byte)'Q', (byte)'O');
            UInt32 flags = 0xFF01;

            try
            {
                //PluginInformation
                //Get the version of this plug-in
                RegisterFunction(150, cmdKey, "Do_PCQO_Version", 0, 1, flags);
                // Each id needs a matching Str<id> resource, which supplies the function's name
                // and prototype. The min and max counts here are what the host enforces, and the
                // handlers recheck the same range.
                RegisterFunction(151, cmdKey, "Do_PCQO_SGetStatus", 0, 1, flags);
                RegisterFunction(152, cmdKey, "Do_PCQO_GetOperatingMode", 0, 0, flags);
                RegisterFunction(153, cmdKey, "Do_PCQO_Register", 4, 4, flags);

                //Begin session
                RegisterFunction(180, cmdKey, "Do_PCQO_BeginSession", 0, 1, flags);
                // Session functions: Authorize needs exactly one argument, while BeginSession and
                // EndSession take none or an optional flag.
                RegisterFunction(181, cmdKey, "Do_PCQO_Authorize", 1, 1, flags);
                RegisterFunction(182, cmdKey, "Do_PCQO_EndSession", 0, 0, flags);

                //Request
                RegisterFunction(183, cmdKey, "Do_PCQO_RqNew", 2, 2, flags);
                // Request-building functions; with RqNew they must run after a session has begun,
                // because each one goes through FunctionClearToProceed.
                RegisterFunction(184, cmdKey, "Do_PCQO_RqSetFieldValue", 2, 2, flags);
                RegisterFunction(185, cmdKey, "Do_PCQO_RqAddRelatedRecord", 1, 1, flags);
                RegisterFunction(186, cmdKey, "Do_PCQO_RqCloseRelatedRecord", 0, 0, flags);
                RegisterFunction(187, cmdKey, "Do_PCQO_RqExecute", 0, 0, flags);

                //Response
                RegisterFunction(189, cmdKey, "Do_PCQO_RsOpenFirstRecord", 0, 0, flags);
                // Response functions, to be called after RqExecute; the counting and XML functions
                // sit in the same id block.
                RegisterFunction(190, cmdKey, "Do_PCQO_RsOpenNextRecord", 0, 0, flags);
                RegisterFunction(191, cmdKey, "Do_PCQO_RsGetFieldValue", 1, 1, flags);
                RegisterFunction(192, cmdKey, "Do_PCQO_RsOpenFirstRelatedRecord", 1, 1, flags);
                RegisterFunction(193, cmdKey, "Do_PCQO_RsOpenNextRelatedRecord", 0, 0, flags);
                RegisterFunction(194, cmdKey, "Do_PCQO_RsCloseRelatedRecord", 0, 0, flags);
                RegisterFunction(195, cmdKey, "Do_PCQO_SCountEntities", 1, 1, flags);
                RegisterFunction(196, cmdKey, "Do_PCQO_SGetXML", 1, 1, flags);
                //Session
                RegisterFunction(197, cmdKey, "Do_PCQO_SSaveSessionInfo", 0, 0, flags);
                // These three use FunctionClearNoSession, so they work without a begun session.
                RegisterFunction(198, cmdKey, "Do_PCQO_SLoadSessionInfo", 1, 1, flags);
                RegisterFunction(199, cmdKey, "Do_PCQO_SFormatString", 2, 2, flags);
            }
            catch (System.Exception)
            {
            }

            AppDomain domain = AppDomain.CurrentDomain;
            // The resolver must be hooked before PluginInit runs. PluginInit constructs QBFuncs,
            // whose bundled SDK and OAuth assemblies are not beside the plug-in and can only be
            // found through LoadFromDllFolder.
            domain.AssemblyResolve += LoadFromDllFolder;

            // Extraction must finish before PluginInit, so the folder the resolver searches
            // already holds the files when QBFuncs is constructed.
            ExtractDlls();
            PluginInit();

            // FMwrapperEntryPt stores this value in the result field of the host's init call.
            return 53;
        }

        public static void PluginInit()
        {
            // Builds the certificate from the product constants, sets its operating mode and calls
            // CallHome, all before the timers start.
            cert = new DorlaNex.Certificate(PRODUCTNAME, PRODUCTVERS, PRODUCTID, DEMOVALUE);
            cert.SetOperatingMode();
            cert.CallHome();
            m_SplashTime = DateTime.Now;
            // Both timers start here, so the demo window and splash interval count from plug-in
            // load.
            m_StartTime = DateTime.Now;

            // Created after the certificate, and after the resolver and extraction in
            // Do_PluginInit, because the handlers and guards use both objects.
            qbFuncs = new QBFuncs();

            // In non-live mode the splash blocks this thread for about ten seconds before init
            // returns to the host.
            if (!cert.LiveMode)
                DoSplash();

            GC.Collect();
        }

        /// <summary>
        /// Unregisters ids 150 to 153 and 180 to 199 under the same key used at init. Each call has
        /// its own try, so one failure does not stop the rest.
        /// </summary>
        static public void Do_PluginShutdown()
        {
            fmx.QuadChar cmdKey = new QuadChar((byte)'P', (byte)'C', (byte)'Q', (byte)'O');
            // The bound is exclusive, so i runs 150, 151, 152 and 153, matching the first
            // registration block.
            for (UInt16 i = 150; i < 154; i++)
            {
                try
                {
                    UnregisterFunction(i, cmdKey);
                }
                catch (System.Exception)
                {
                }
            }
            for (UInt16 i = 180; i < 200; i++)
            {
                try
                {
                    UnregisterFunction(i, cmdKey);
                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// Live mode never expires. Otherwise an unregistered certificate wins over the timer, and
        /// genError is set only when the result is true.
        /// </summary>
        public static bool PluginExpired()
        {
            bool v = false;
            if (!cert.LiveMode)
            {
                if (cert.MustRegister)
                {
                    CSFMWrapper.qbFuncs.genError = "Please register this plug-in before using.";
                    v = true;
                }
                else if (TimerExpired())
                {
                    CSFMWrapper.qbFuncs.genError = "You will have to restart FileMaker to obtain another demo session.";
                    v = true;
                }
            }
            return v;
        }

        /// <summary>
        /// The 120-minute limit is measured from m_StartTime in every mode; only PluginExpired
        /// calls this, and only in non-live mode. At 121 minutes after load every guarded handler
        /// fails until the host reloads the plug-in.
        /// </summary>
        public static bool TimerExpired()
        {
            bool v = false;
            DateTime now = DateTime.Now;
            if (!cert.LiveMode)
            {
                // Moves the splash timestamp forward after more than 300 seconds; the expiry
                // decision below does not depend on it.
                TimeSpan ts = now - m_SplashTime;
                if (ts.TotalSeconds > 300)
                    m_SplashTime = DateTime.Now;
            }
            TimeSpan ts1 = now - m_StartTime;
            if (ts1.TotalMinutes > 120)
            {
                v = true;
            }
            else
            {
                v = false;
            }
            return v;
        }

        /// <summary>
        /// The range is inclusive. With min and max both 1, a size of 2 fails and sets genError,
        /// while a size of 1 passes.
        /// </summary>
        public static bool HasRightNumParams(uint dvSize, int min, int max)
        {
            if ((dvSize < min) || (dvSize > max))
            {
                CSFMWrapper.qbFuncs.genError = "Invalid number of parameters";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the sessionBegun flag kept by QBFuncs and sets genError only on the failing path.
        /// </summary>
        public static bool HasBegunSession()
        {
            if (CSFMWrapper.qbFuncs.sessionBegun)
                return true;
            else
                CSFMWrapper.qbFuncs.genError = "Session not started or authenticated.";
            return false;
        }

        /// <summary>
        /// Guard for functions that need a running session. The checks are chained with else, so
        /// the genError left behind describes the first check that failed.
        /// </summary>
        public static bool FunctionClearToProceed(uint dvSize, int min, int max)
        {
            bool v = true;
            if (PluginExpired())
                v = false;
            else if (!HasRightNumParams(dvSize, min, max))
                v = false;
            else if (!HasBegunSession())
                v = false;
            return v;
        }

        /// <summary>
        /// Same as FunctionClearToProceed without the session check, for the format and session
        /// save/load functions.
        /// </summary>
        public static bool FunctionClearNoSession(uint dvSize, int min, int max)
        {
            bool v = true;
            if (PluginExpired())
                v = false;
            else if (!HasRightNumParams(dvSize, min, max))
                v = false;
            return v;
        }

        /// <summary>
        /// Finds the handler by name, builds a delegate, keeps it and passes its native pointer to
        /// the host. It returns the native call's result code.
        /// </summary>
        public static int RegisterFunction(UInt16 theId, QuadChar qc, string fName, short minargs, short maxargs, UInt32 flags)
        {
            // This starting text is replaced by Assign before the texts are passed to the host.
            string placeholder = "XXXXGetVersion";

            System.Reflection.MethodInfo theMethodInfo;
            System.IntPtr functionPtr;

            Delegate d;

            fmx.fmxcpt theErr;
            theErr = new fmxcpt();


            fmx.Text fn = new Text(placeholder);
            fmx.Text fp = new Text(placeholder);

            //Get the function pointer
            theMethodInfo = typeof(CSFMWrapper.fnDelegates).GetMethod(fName, BindingFlags.Static | BindingFlags.Public);

            // The name is the resource text cut before its first "(", and the prototype is the
            // full text. A resource "Foo(a; b)" gives the name "Foo" and the prototype "Foo(a;
            // b)".
            fn.Assign(Do_GetString(theId, true));
            fp.Assign(Do_GetString(theId, false));

            // The null target suits a static method. If fName does not match a public static
            // method, GetMethod gives null and CreateDelegate throws, which ends the registrations
            // in Do_PluginInit.
            d = Delegate.CreateDelegate(typeof(CSFMWrapper.fnDelegates.fnDelegate), null, theMethodInfo);
            // Holding the delegate in a static list keeps it reachable, because the garbage
            // collector does not track the native pointer made from it, and the host calls that
            // pointer later.
            fnDelegates.delegates.Add(d);
           
            functionPtr = Marshal.GetFunctionPointerForDelegate(d);

            // The QuadChar and Text wrappers pass their native pointers, so the host reads the
            // key, name and prototype from those objects.
            return FM_ExprEnv_RegisterExternalFunction(qc.ptr, theId, fn.ptr, fp.ptr, minargs, maxargs, flags, functionPtr, ref theErr);
        }

        /// <summary>
        /// Uses a fresh error record for each call and returns the native result, which
        /// Do_PluginShutdown ignores.
        /// </summary>
        public static int UnregisterFunction(UInt16 theId, QuadChar qc)
        {
            fmx.fmxcpt theErr;
            theErr = new fmxcpt();
            return FM_ExprEnv_UnRegisterExternalFunction(qc.ptr, theId, ref theErr);
        }

        //Splash screen, etc
        public static void DoSplash()
        {
            // demoMode is true only when OperatingMode is neither "LIVE" nor "DEMO";
            // SetSplashStrings receives it along with the certificate file's creation date.
            SplashScreen s = new SplashScreen();
            bool demoMode = false;
            if ((cert.OperatingMode == "LIVE") || (cert.OperatingMode == "DEMO"))
            {
                demoMode = false;
            }
            else
                demoMode = true;
            s.SetSplashStrings(cert.CertFileCreationDate, demoMode);
            s.Show();
            s.Refresh();
            DateTime now = DateTime.Now;
            DateTime later = DateTime.Now;
            TimeSpan interval = now - later;
            // interval is now minus later, so it grows negative; Math.Abs of its Seconds part
            // reaches 10 after about ten seconds. The loop keeps refreshing the form while it
            // holds the calling thread.
            while (Math.Abs(interval.Seconds) < 10)
            {
                later = DateTime.Now;
                interval = now - later;
                s.Refresh();
            }
            s.Close();
        }

        /// <summary>
        /// Host dispatch. Init stores Do_PluginInit's value in result, Shutdown unregisters,
        /// GetString copies a resource into the host's buffer, and every other command, including
        /// idle and external calls, does nothing.
        /// </summary>
        [ComVisible(true)]
        static public void FMwrapperEntryPt([MarshalAs(UnmanagedType.Struct)] ref FM_ExternCallPtr gFMX_ExternCallPtr)
        {
            switch (gFMX_ExternCallPtr.whichCall)
            {
                case (byte)fmxCmd.kFMXT_Init:
                    {
                        int result = Do_PluginInit(gFMX_ExternCallPtr.extnVersion);
                        gFMX_ExternCallPtr.result = (IntPtr)result;
                    }
                    break;
                case (byte)fmxCmd.kFMXT_Shutdown:
                    Do_PluginShutdown();
                    break;
                case (byte)fmxCmd.kFMXT_GetString:
                    {
                        // param1 is the string id, param2 a language id and param3 a buffer size,
                        // and result is treated as the output buffer pointer.
                        Do_GetString(gFMX_ExternCallPtr.param1, gFMX_ExternCallPtr.param2,
                        gFMX_ExternCallPtr.param3, gFMX_ExternCallPtr.result);
                    }
                    break;
                case (byte)fmxCmd.kFMXT_Idle:
                case 2:
                case (byte)fmxCmd.kFMXT_External:
                default:
                    break;
            }
            return;
        }

        /// <summary>
        /// Looks up the key "Str" plus the id, so id 183 reads "Str183". If the key is missing,
        /// stripping throws on null and the catch returns empty text, while the unstripped path
        /// returns null.
        /// </summary>
        public static string Do_GetString(int whichString, bool stripParams)
        {
            System.Resources.ResourceManager rm = new System.Resources.ResourceManager("FMBC_OE.Properties.Resources", typeof(CSFMWrapper).Assembly);
            string resourceText = rm.GetString(@"Str" + whichString.ToString());
            string retString;
            try
            {
                if (stripParams)
                {
                    int i = resourceText.IndexOf("(");
                    // i > 0 means a "(" at position 0 does not cut anything; the whole text is
                    // kept.
                    if (i > 0)
                        retString = resourceText.Substring(0, i);
                    else
                        retString = resourceText;
                }
                else
                    retString = resourceText;
            }
            catch (System.Exception)
            {
                retString = "";
            }
            return retString;
        }

        /// <summary>
        /// Copies the resource text into the host's buffer as UTF-16 chars, resourceText.Length of
        /// them, with no terminator appended. It returns 1 whether or not a string was found or the
        /// copy succeeded.
        /// </summary>
        public static int Do_GetString(int whichString, int winLangId, int resultsize, IntPtr outstr)
        {
            try
            {
                System.Resources.ResourceManager rm = new System.Resources.ResourceManager("FMBC_OE.Properties.Resources", typeof(CSFMWrapper).Assembly);
                string resourceText = rm.GetString(@"Str" + whichString.ToString());
                if (resourceText != null)
                {
                    char[] charArray = resourceText.ToCharArray();
                    System.Runtime.InteropServices.Marshal.Copy(charArray, 0, outstr, resourceText.Length);
                }
            }
            catch (System.Exception)
            {
            }
            return 1; //yes we set it
        }

        //Method to pick up dll references from the LocalAppData PCINC\FMBOOKSONLINE\FMBCOE folder
        private static System.Reflection.Assembly LoadFromDllFolder(object sender, ResolveEventArgs args)
        {
            // Looks only in the per-user folder under local application data that ExtractDlls
            // fills. Only the simple name is used, so version and culture are ignored, and
            // returning null lets normal resolution failure proceed.
            string folderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + @"\PCINC\FMBOOKSONLINE\FMBCOE";
            string assemblyPath = Path.Combine(folderPath, new AssemblyName(args.Name).Name + ".dll");
            if (!File.Exists(assemblyPath)) return null;
            return Assembly.LoadFrom(assemblyPath);
        }

        //Method to extract dlls from resources and create a place where we can squirrel them away to use later
        private static void ExtractDlls()
        {
            // For each listed DLL it writes the embedded copy when the file is missing, or
            // rewrites it when its creation time is older than the release date. Any exception
            // stops the remaining files and is only written to the console.
            try
            {
                Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                List<string> filenames = new List<string>() {
                    "DevDefined.OAuth.dll",
                    "Intuit.Ipp.Core.dll",
                    "Intuit.Ipp.Data.dll",
                    "Intuit.Ipp.DataService.dll",
                    "Intuit.Ipp.Diagnostics.dll",
                    "Intuit.Ipp.Exception.dll",
                    "Intuit.Ipp.LinqExtender.dll",
                    "Intuit.Ipp.PlatformService.dll",
                    "Intuit.Ipp.QueryFilter.dll",
                    "Intuit.Ipp.Retry.dll",
                    "Intuit.Ipp.Security.dll",
                    "Intuit.Ipp.Utility.dll",
                    "Intuit.Ipp.ReportService.dll",
                    "Newtonsoft.Json.dll"
                };

                string dllFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                // This folder must stay identical to the one in LoadFromDllFolder, or the resolver
                // will not find the extracted files.
                dllFolder = Path.Combine(dllFolder, "PCINC\\FMBOOKSONLINE\\FMBCOE");

                // CreateDirectory also creates any missing parent folders along the three-level
                // path.
                if (!Directory.Exists(dllFolder))
                {
                    Directory.CreateDirectory(dllFolder);
                }

                foreach (string s in filenames)
                {
                    string filepath = Path.Combine(dllFolder, s);
                    if (!File.Exists(filepath))
                    {
                        // The manifest name is the default namespace plus "Resources." plus the
                        // file name. A name not embedded under exactly that key yields a null
                        // stream, and CopyTo then throws.
                        // Both streams are closed even when the copy throws.
                        using (System.IO.Stream inStream = executingAssembly.GetManifestResourceStream("FMBC_OE.Resources." + s))
                        using (System.IO.Stream outStream = System.IO.File.Create(filepath))
                        {
                            inStream.CopyTo(outStream);
                        }
                        // Stamping the creation time with the release date makes the "older than"
                        // test false on later loads, so the file is kept instead of rewritten.
                        System.IO.File.SetCreationTime(filepath, m_dtDllReleaseDate);
                    }
                    else
                    {
                        // Only files stamped before the release date are replaced. Deleting first
                        // means OpenWrite creates a new file rather than overwriting part of a
                        // longer old one.
                        if (System.IO.File.GetCreationTime(filepath) < m_dtDllReleaseDate)
                        {
                            System.IO.File.Delete(filepath);
                            using (System.IO.Stream inStream = executingAssembly.GetManifestResourceStream("FMBC_OE.Resources." + s))
                            using (System.IO.Stream outStream = System.IO.File.OpenWrite(filepath))
                            {
                                inStream.CopyTo(outStream);
                            }
                            System.IO.File.SetCreationTime(filepath, m_dtDllReleaseDate);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Extraction failures are not reported to the host; a missing DLL shows up later
                // as a failed load when QBFuncs needs it.
                System.Console.WriteLine(ex.Message);
            }
        }
    }
}
