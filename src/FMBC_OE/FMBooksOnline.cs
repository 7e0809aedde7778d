/*
 * Declares interop types for a plugin host: byte-backed command codes, string resource IDs,
 * field-type codes, and two sequentially laid out structs for the per-call block and an error
 * record. Callers read whichCall from the call block and cast it to fmxCmd to decide what to do,
 * and return data through result. LookupTables holds shared static string-to-int maps that every
 * caller in the process sees.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FMBC_OE
{

    namespace IPPPkg
    {

     
        /// <summary>
        /// Values run from 1 to 11 with no zero member, so default(qbFieldTypeEnum) is 0 and names
        /// no member.
        /// </summary>
        public enum qbFieldTypeEnum
        {
            qbTIMEINTERVALTYPE = 1,

            qbQUANTYPE = 2,

            qbPRICETYPE = 3,

            qbPERCENTTYPE = 4,

            qbINTTYPE = 5,

            qbDATETYPE = 6,

            qbDATETIMETYPE = 7,

            qbBOOLTYPE = 8,

            qbAMTTYPE = 9,

            qbSTRTYPE = 10,

            qbFLOATTYPE = 11,
        }

    }

    [ComVisible(true)]
    public enum fmxCmd : byte
    {
        kFMXT_Init = 0,
        kFMXT_Idle = 1,
        kFMXT_External = 3,
        kFMXT_Shutdown = 4,
        kFMXT_DoAppPreferences = 5,

        kFMXT_GetString = 7

    }

    [ComVisible(true)]
    public enum fmxtStrs
    {
        kFMXT_NameStr = 128,
        kFMXT_AppConfigStr = 129,
        kFMXT_OptionsStr = 131
    }

    /// <summary>
    /// Sequential layout marshals the fields in declared order, so reordering, adding or retyping a
    /// field shifts every later offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential), ComVisible(true)]
    public struct FM_ExternCallPtr
    {
        public Int16 extnVersion;           //  version of FM_ExternCallPtr structure

        public Int16 resourceID;            //  resource ID of plugin
        public Int32 entryPoint;            //  index of your routine

        public Char cfmCalls;               //  reserved for internal use;
        public byte whichCall;              //  indicates action to be performed
        public Char unsafeCalls;            //  safe or unsafe call
        public byte param1;                 //  reserved for internal use

        public Int32 param2;                //  reserved
        public Int32 param3;                //  reserved

        public Int32 instanceID;            //  reserved
        /// <summary>
        /// IntPtr is 4 bytes in a 32-bit process and 8 in a 64-bit one, so the offsets of all later
        /// fields depend on process bitness.
        /// </summary>
        public IntPtr result;               //  the data returned by the plugin function

        public Int32 unused;

        public Int32 a1;
        public Int32 a2;
        public Int32 a3;
        public Int32 a4;
        public Int32 a5;
        public Int32 a6;
        public Int32 a7;
        public Int32 a8;
        public Int32 a9;
        public Int32 a10;
        public Int32 a11;
        public Int32 a12;
    }

}

namespace fmx
{

    /// <summary>
    /// Sequential layout keeps m_vers before m_code, giving two 4-byte ints at offsets 0 and 4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct fmxcpt
    {
        public int      m_vers;     //  currently must be 0
        public int      m_code;     //  exception/error code returned to host
    }

}

/// <summary>
/// These static fields start as null, so reading one before it is assigned throws
/// NullReferenceException.
/// </summary>
internal class LookupTables
{

    internal static Dictionary<string, int> FirstLookup;

    internal static Dictionary<string, int> SecondLookup;

    internal static Dictionary<string, int> ThirdLookup;

    internal static Dictionary<string, int> FourthLookup;

    internal static Dictionary<string, int> FifthLookup;

    internal static Dictionary<string, int> SixthLookup;

}
