/*
 * Wraps native objects reached through FMWrapper.dll: Text and QuadChar each hold an IntPtr handle
 * in ptr, and ExprEnv hands those handles to native calls that register or unregister an external
 * function. A managed string reaches a Text by being copied into unmanaged memory, passed to an
 * assign call and then freed. GetString runs the other way: it asks for the size, allocates a
 * buffer, has native code copy bytes into it and decodes them. QuadChar indexing and comparisons
 * are answered by native calls on the stored handles. Every native call also takes an fmxcpt
 * record by reference, made fresh in each method except the QuadChar indexer, which uses a field.
 */
using System;
using System.Runtime.InteropServices;

namespace fmx
{
    /// <summary>
    /// Holds a handle to a native text value; the constructors either adopt an existing handle or
    /// create one with FM_Text_Constructor1, and the other members pass ptr to the FM_Text_ calls.
    /// </summary>
    public class Text
    {
        public IntPtr ptr;
        /// <summary>
        /// Encoding ids passed straight to FM_Text_Assign and FM_Text_GetBytes; the members here
        /// use only kEncoding_Native, paired with ANSI marshalling on the managed side.
        /// </summary>
        public enum Encoding
        {
            kEncoding_Native = 0,
            kEncoding_UTF8 = 1,
            kEncoding_ASCII_DOS = 2,
            kEncoding_ASCII_Windows = 3,
            kEncoding_ASCII_Mac = 4,
            kEncoding_ISO_8859_1 = 5,
            kEncoding_ShiftJIS_Mac = 6,
            kEncoding_ShiftJIS_Win = 7,
            kEncoding_Korean_Mac = 8,
            kEncoding_Korean_Win = 9,
            kEncoding_Korean_Johab = 10,
            kEncoding_ChineseTrad_Mac = 11,
            kEncoding_ChineseTrad_Win = 12,
            kEncoding_ChineseSimp_Mac = 13,
            kEncoding_ChineseSimp_Win = 14,
            kEncoding_Cyrillic_Mac = 15,
            kEncoding_Cyrillic_Win = 16,
            kEncoding_ISO_8859_5 = 17,
            kEncoding_CentralEurope_Mac = 18,
            kEncoding_EasternEurope_Win = 19,
            kEncoding_ISO_8859_2 = 20,
            kEncoding_Turkish_Mac = 21,
            kEncoding_Turkish_Win = 22,
            kEncoding_ISO_8859_3 = 23,
            kEncoding_ISO_8859_9 = 24,
            kEncoding_Baltic_Win = 25,
            kEncoding_ISO_8859_4 = 26,
            kEncoding_Arabic_Mac = 27,
            kEncoding_Arabic_Win = 28,
            kEncoding_ISO_8859_6 = 29,
            kEncoding_Greek_Mac = 30,
            kEncoding_Greek_Win = 31,
            kEncoding_ISO_8859_7 = 32,
            kEncoding_Hebrew_Mac = 33,
            kEncoding_Hebrew_Win = 34,
            kEncoding_ISO_8859_8 = 35,
            kEncoding_ISO_8859_15 = 36
        }

        /// <summary>
        /// Returns the length that GetString uses to size its buffer.
        /// </summary>
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        [ComVisible(true)]
        public static unsafe extern uint FM_Text_GetSize(IntPtr ptr, ref fmxcpt x);

        /// <summary>
        /// Receives the null-terminated ANSI copy made by Text(String) and Assign, together with
        /// kEncoding_Native.
        /// </summary>
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        [ComVisible(true)]
        public static unsafe extern void FM_Text_Assign(IntPtr ptr, IntPtr s, Encoding encoding, ref fmxcpt x);

        /// <summary>
        /// Copies encoded bytes into a caller-supplied buffer of buffersize bytes, starting at
        /// position.
        /// </summary>
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        [ComVisible(true)]
        public static unsafe extern void FM_Text_GetBytes(IntPtr ptr, IntPtr buffer, uint buffersize, uint position, uint size, Encoding encoding, ref fmxcpt x);

        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        [ComVisible(true)]
        public static unsafe extern void FM_Text_AssignWide(IntPtr ptr, IntPtr s, ref fmxcpt x);

        /// <summary>
        /// Creates a new native text object and returns its handle, which Text() and Text(String)
        /// store in ptr.
        /// </summary>
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        [ComVisible(true)]
        public static unsafe extern IntPtr FM_Text_Constructor1(ref fmxcpt x);

        /// <summary>
        /// Receives the UTF-16 copy made by AssignUnicode.
        /// </summary>
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        [ComVisible(true)]
        public static unsafe extern void FM_Text_AssignUnicode(IntPtr ptr, IntPtr s, ref fmxcpt x);



        /// <summary>
        /// <see cref="IntPtr" /> constructor.
        /// </summary>
        public Text(IntPtr p)
        {
            // Adopts the handle as is: no native object is created and nothing is copied.
            this.ptr = p;
        }

        /// <summary>
        /// Default constructor. <see cref="Text" />.
        /// </summary>
        public Text()
        {
            fmxcpt x = new fmxcpt();
            this.ptr = FM_Text_Constructor1(ref x);
        }

        /// <summary>
        /// String constructor. <see cref="Text" />.
        /// </summary>
        public Text(String s)
        {
            fmxcpt x = new fmxcpt();
            // The ANSI copy is made before the native object exists; a null s yields IntPtr.Zero,
            // which is then passed on to FM_Text_Assign.
            IntPtr ansiCopy = Marshal.StringToHGlobalAnsi(s);
            this.ptr = FM_Text_Constructor1(ref x);
            // Assign needs the handle from the line above, so construction must come first; both
            // calls share one x, and a constructor has no way to return its code.
            FM_Text_Assign(this.ptr, ansiCopy, Encoding.kEncoding_Native, ref x);
            // The native side keeps its own copy of the characters, so the ANSI copy is freed.
            Marshal.FreeHGlobal(ansiCopy);
        }

        /// <summary>
        /// String assignment method. Returns zero if successful.
        /// </summary>
        public int Assign(String s)
        {
            fmxcpt x = new fmxcpt();
            // Characters with no equivalent in the current ANSI code page may be replaced during
            // this copy, before native code sees them; AssignUnicode passes UTF-16 instead.
            IntPtr ansiCopy = Marshal.StringToHGlobalAnsi(s);
            FM_Text_Assign(this.ptr, ansiCopy, Encoding.kEncoding_Native, ref x);
            Marshal.FreeHGlobal(ansiCopy);
            // The result is the code the native call reports in the exception record, 0 when it
            // succeeds.
            return x.m_code;
        }


        /// <summary>
        /// Unicode string assignment method, alternative to <see cref="Text.Assign(String)" />. Returns zero if successful.
        /// </summary>
        public int AssignUnicode(String s)
        {
            fmxcpt x = new fmxcpt();
            // StringToHGlobalUni gives a null-terminated UTF-16 copy, so no characters pass
            // through the ANSI code page.
            IntPtr utf16Copy = Marshal.StringToHGlobalUni(s);
            FM_Text_AssignUnicode(this.ptr, utf16Copy, ref x);
            Marshal.FreeHGlobal(utf16Copy);
            return x.m_code;
        }

        /// <summary>
        /// Converts this <see cref="Text" /> object to a <see cref="System.String" /> object and returns it.
        /// </summary>
        public String GetString()
        {
            fmxcpt x = new fmxcpt();
            uint position = 0;
            // Position 0 with uint.MaxValue as the count asks for the text from its first
            // character onward.
            uint npos = uint.MaxValue;
            // Read first because the buffer is sized from it; for example a size of 5 gives a
            // bufferSize of 21.
            uint size = FM_Text_GetSize(this.ptr, ref x);
            // The size counts characters, and the native encoding can take up to four bytes for
            // one, so the buffer has room for that many bytes plus a terminator. An empty value
            // (size 0) still gets a one-byte buffer.
            uint bufferSize = size * 4 + 1;
            // AllocHGlobal takes an int, hence the cast.
            IntPtr buffer = Marshal.AllocHGlobal((int)bufferSize);
            FM_Text_GetBytes(this.ptr, buffer, bufferSize, position, npos, Encoding.kEncoding_Native, ref x);
            // Reads up to the terminator the native copy writes after the encoded bytes.
            // The bytes are decoded as ANSI, matching the native encoding requested above.
            String s = Marshal.PtrToStringAnsi(buffer);
            // Freed only after PtrToStringAnsi has copied the characters into the managed string.
            Marshal.FreeHGlobal(buffer);
            return s;
        }

    }

    /// <summary>
    /// Wraps a native value built from four bytes; indexing and all six comparisons are forwarded
    /// to FM_QuadChar_ calls on ptr.
    /// </summary>
    public class QuadChar
    {
        
        /// <summary>
        /// Used only by the indexer getter, so repeated reads through one instance share this
        /// record.
        /// </summary>
        fmxcpt _x;

        public IntPtr ptr;

        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        [ComVisible(true)]
        public static unsafe extern IntPtr FM_QuadChar_Constructor2(byte ch0, byte ch1, byte ch2, byte ch3, ref fmxcpt _x);

        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        [ComVisible(true)]
        public static unsafe extern IntPtr FM_QuadChar_Constructor1(ref fmxcpt _x);

        [DllImport("FMWrapper.dll")]
        [ComVisible(true)]
        public static unsafe extern char FM_QuadChar_operatorAR(IntPtr qc, int i, ref fmxcpt _x);

        [DllImport("FMWrapper.dll")]
        [ComVisible(true)]
        public static unsafe extern bool FM_QuadChar_operatorEQ(IntPtr qc, IntPtr val, ref fmxcpt _x);
        [DllImport("FMWrapper.dll")]
        [ComVisible(true)]
        public static unsafe extern bool FM_QuadChar_operatorNE(IntPtr qc, IntPtr val, ref fmxcpt _x);
        [DllImport("FMWrapper.dll")]
        [ComVisible(true)]
        public static unsafe extern bool FM_QuadChar_operatorLT(IntPtr qc, IntPtr val, ref fmxcpt _x);
        [DllImport("FMWrapper.dll")]
        [ComVisible(true)]
        public static unsafe extern bool FM_QuadChar_operatorLE(IntPtr qc, IntPtr val, ref fmxcpt _x);
        [DllImport("FMWrapper.dll")]
        [ComVisible(true)]
        public static unsafe extern bool FM_QuadChar_operatorGT(IntPtr qc, IntPtr val, ref fmxcpt _x);
        [DllImport("FMWrapper.dll")]
        [ComVisible(true)]
        public static unsafe extern bool FM_QuadChar_operatorGE(IntPtr qc, IntPtr val, ref fmxcpt _x);


        public QuadChar(byte ch0, byte ch1, byte ch2, byte ch3)
        {
            fmxcpt x = new fmxcpt();
            // The four bytes go to native code in order ch0 to ch3.
            this.ptr = FM_QuadChar_Constructor2(ch0, ch1, ch2, ch3, ref x);
        }

        public QuadChar()
        {
            fmxcpt x = new fmxcpt();
            this.ptr = FM_QuadChar_Constructor1(ref x);
        }

        public QuadChar(IntPtr p)
        {
            // Adopts an existing handle without creating a native object.
            this.ptr = p;
        }

        public char this[int i]
        {
            // Index i is passed to native code with no range check here.
            get { return FM_QuadChar_operatorAR(this.ptr, i, ref _x); }
            set { }
        }

        /// <summary>
        /// The comparison is done by native code on the two handles, not by managed reference
        /// equality; with == and != a null operand equals only null. Equals and GetHashCode below
        /// stay with the base object behaviour, so == and Equals can disagree for two separate
        /// wrappers.
        /// </summary>
        public static Boolean operator ==(QuadChar a, QuadChar b)
        {
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return ReferenceEquals(a, b);
            fmxcpt x = new fmxcpt();
            return FM_QuadChar_operatorEQ(a.ptr, b.ptr, ref x);
        }
        public static Boolean operator !=(QuadChar a, QuadChar b)
        {
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return !ReferenceEquals(a, b);
            fmxcpt x = new fmxcpt();
            return FM_QuadChar_operatorNE(a.ptr, b.ptr, ref x);
        }
        /// <summary>
        /// Unlike == and !=, the four ordering operators have no null checks, so a null operand
        /// throws NullReferenceException when its ptr is read; the order itself is decided by
        /// native code.
        /// </summary>
        public static Boolean operator <(QuadChar a, QuadChar b)
        {
            fmxcpt x = new fmxcpt();
            return FM_QuadChar_operatorLT(a.ptr, b.ptr, ref x);
        }
        public static Boolean operator <=(QuadChar a, QuadChar b)
        {
            fmxcpt x = new fmxcpt();
            return FM_QuadChar_operatorLE(a.ptr, b.ptr, ref x);
        }
        public static Boolean operator >(QuadChar a, QuadChar b)
        {
            fmxcpt x = new fmxcpt();
            return FM_QuadChar_operatorGT(a.ptr, b.ptr, ref x);
        }
        public static Boolean operator >=(QuadChar a, QuadChar b)
        {
            fmxcpt x = new fmxcpt();
            return FM_QuadChar_operatorGE(a.ptr, b.ptr, ref x);
        }



        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        /// <summary>
        /// Reference-based hash, consistent with Equals but not with ==.
        /// </summary>
        public override int GetHashCode()
        {

            return base.GetHashCode();
        }


        /// <summary>
        /// Gives the default object text, the type name, rather than the four characters.
        /// </summary>
        public override string ToString()
        {
            return base.ToString();
        }


    }

    /// <summary>
    /// Static entry points that register and unregister external functions by handing QuadChar and
    /// Text handles to FMWrapper.dll.
    /// </summary>
    class ExprEnv
    {

        /// <summary>
        /// Bit flags: each kDisplay value is one bit from 256 (0x100) to 32768 (0x8000), and
        /// kDisplayInAllDialogs, 65280 (0xFF00), is all eight ORed together; kMayEvaluateOnServer,
        /// 1, lies outside that byte, so it combines with any of them.
        /// </summary>
        public enum evalContex
        {
            kMayEvaluateOnServer = 1,
            kDisplayCalcFields = 256,
            kDisplayAutoEnter = 512,
            kDisplayValidation = 1024,
            kDisplayCustomFunctions = 2048,
            kDisplayPrivileges = 4096,
            kDisplayInFuture1 = 8192,
            kDisplayInFuture2 = 16384,
            kDisplayGeneric = 32768,
            kDisplayInAllDialogs = 65280
        }



        /// <summary>
        /// Takes raw handles rather than wrappers; RegisterExternalFunction supplies them from its
        /// QuadChar and Text arguments.
        /// </summary>
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        [ComVisible(true)]
        public static unsafe extern short FM_ExprEnv_RegisterExternalFunction(IntPtr piid, short functionID, IntPtr fname, IntPtr fprototype, short mina, short maxa, uint flags, IntPtr functionPtr, ref fmxcpt x);

        [DllImport("FMWrapper.dll")]
        [ComVisible(true)]
        public static unsafe extern short FM_ExprEnv_UnRegisterExternalFunction(IntPtr piid, short functionID, ref fmxcpt x);


        public IntPtr Evaluate (ref Text expression, ref Data result)
        {

            return IntPtr.Zero;
        }

        
       /// <summary>
       /// Reads pluginId.ptr, functionName.ptr and functionPrototype.ptr, so all three wrappers
       /// must be non-null, or a NullReferenceException is thrown here; the short from native code
       /// is returned as is.
       /// </summary>
       public static short RegisterExternalFunction( QuadChar pluginId, short functionId, Text functionName, Text functionPrototype, short minArgs, short maxArgs, uint typeFlags, IntPtr funcPtr)
        {
            fmxcpt x = new fmxcpt();
             
            return FM_ExprEnv_RegisterExternalFunction(pluginId.ptr, functionId, functionName.ptr, functionPrototype.ptr, minArgs, maxArgs, typeFlags, funcPtr,  ref x);
        }

        /// <summary>
        /// Reads only pluginId.ptr and returns the native short unchanged.
        /// </summary>
        public static short UnRegisterExternalFunction(ref QuadChar pluginId, short functionId)
        {
            fmxcpt x = new fmxcpt();
            return FM_ExprEnv_UnRegisterExternalFunction(pluginId.ptr, functionId, ref x);
        }


    }
}
