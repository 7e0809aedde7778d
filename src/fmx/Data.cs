using System;
using System.Runtime.InteropServices;

namespace fmx {
	/// <summary>
	/// Managed handle over a native Data object owned by the bridge library. Every call passes ptr
	/// straight through, so ptr must stay a live native pointer for as long as any method is used;
	/// nothing here deletes it.
	/// </summary>
	public class Data {
		public nint ptr;

        /// <summary>
        /// Values must match the native enum exactly, since they cross the bridge as plain ints.
        /// </summary>
        public enum DataType : int
        {
            kDTInvalid  = 0,
            kDTText     = 1,
            kDTNumber   = 2,
            kDTDate     = 3,
            kDTTime     = 4,
            kDTTimeStamp = 5,
            kDTBinary   = 6,
            kDTBoolean  = 7
        }

        /// <summary>
        /// Each import below gets a fresh fmxcpt by ref, and the wrappers never read it back
        /// afterwards, so a failure reported through it is silently dropped.
        /// </summary>
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl), ComVisible(true)]
        public static extern bool     FM_Data_IsEmpty(nint /*Data*/ d, ref fmxcpt x);
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl), ComVisible(true)]
        public static extern bool     FM_Data_IsValid(nint /*Data*/ d, ref fmxcpt x);
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl), ComVisible(true)]
        public static extern bool     FM_Data_IsFindRequest(nint /*Data*/ d, ref fmxcpt x);
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl), ComVisible(true)]
        public static extern void     FM_Data_Clear(nint /*Data*/ d, DataType newType, ref fmxcpt x);
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl), ComVisible(true)]
        public static extern nint     FM_Data_GetAsText(nint /*Data*/ d, ref fmxcpt x);
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl), ComVisible(true)]
        public static extern nint     FM_Data_GetAsNumber(nint /*Data*/ d, ref fmxcpt x);
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl), ComVisible(true)]
        public static extern nint         FM_Data_GetAsDate(nint /*Data*/ d, ref fmxcpt x);
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl), ComVisible(true)]
        public static extern nint         FM_Data_GetAsTime(nint /*Data*/ d, ref fmxcpt x);
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl), ComVisible(true)]
        public static extern nint         FM_Data_GetAsTimeStamp(nint /*Data*/ d, ref fmxcpt x);
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl), ComVisible(true)]
        public static extern bool     FM_Data_GetAsBoolean(nint /*Data*/ d, ref fmxcpt x);
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl), ComVisible(true)]
        public static extern nint        FM_Data_GetBinaryData(nint /*Data*/ d, ref fmxcpt x);
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl), ComVisible(true)]
        public static extern nint       FM_Data_GetLocale(nint /*Data*/ d, ref fmxcpt x);
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl), ComVisible(true)]
        public static extern DataType     FM_Data_GetNativeType(nint /*Data*/ d, ref fmxcpt x);
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl), ComVisible(true)]
        public static extern void     FM_Data_ConvertData(nint /*Data*/ d, DataType nativeType, ref fmxcpt x);
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl), ComVisible(true)]
        public static extern short    FM_Data_SetAsText(nint /*Data*/ d, /*const*/nint /*Text*/ textData,  /*const*/nint /*Locale*/ sourceLocale, DataType nativeType,  ref fmxcpt x);
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl), ComVisible(true)]
        public static extern void     FM_Data_SetAsNumber(nint /*Data*/ d, /*const*/nint /*FixPt*/ numericData, DataType nativeType,  ref fmxcpt x);
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl), ComVisible(true)]
        public static extern void     FM_Data_SetAsDate(nint /*Data*/ d, /*const*/nint /*DateTime*/ dateData, DataType nativeType,  ref fmxcpt x);
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl), ComVisible(true)]
        public static extern void     FM_Data_SetAsTime(nint /*Data*/ d, /*const*/nint /*DateTime*/ timeData, DataType nativeType,  ref fmxcpt x);
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl), ComVisible(true)]
        public static extern void     FM_Data_SetAsTimeStamp(nint /*Data*/ d, /*const*/nint /*DateTime*/ timeStampData, DataType nativeType,  ref fmxcpt x);
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl), ComVisible(true)]
        public static extern void     FM_Data_SetDateTime(nint /*Data*/ d, /*const*/nint /*DateTime*/ dateTimeData, DataType nativeType,  ref fmxcpt x);
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl), ComVisible(true)]
        public static extern void     FM_Data_SetBinaryData(nint /*Data*/ d, /*const*/nint /*BinaryData*/ binaryData, bool forceBinaryNativeType,  ref fmxcpt x);
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl), ComVisible(true)]
        public static extern void     FM_Data_Delete(nint /*Data*/ d, ref fmxcpt x);
        
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl), ComVisible(true)]
        public static extern nint     /*Data*/ FM_Data_Constructor1(ref fmxcpt x);
        
        /// <summary>
        /// These two take fmxcpt by value rather than by ref, unlike every other import here, so
        /// nothing written to it can come back to the caller.
        /// </summary>
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl), ComVisible(true)]
        public static extern void     FM_Data_GetFontID(nint /* Data */  d, fmxcpt /*x*/ x);
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl), ComVisible(true)]
        public static extern void     FM_Data_GetFontInfo(nint /* Data */  d, fmxcpt /*x*/ x);

        /// <summary>
        /// Allocates a new native Data. Construction is the only place this class creates one.
        /// </summary>
        public Data()
        {

            fmxcpt x = new fmxcpt();
            ptr = FM_Data_Constructor1( ref x);

        }

        /// <summary>
        /// Wraps an existing native pointer without taking a copy, so the wrapper and whoever
        /// supplied p share the same native object.
        /// </summary>
        public Data(nint p)
        {
            ptr = p;
        }


      public bool IsEmpty()
      {
          fmxcpt x = new fmxcpt();
          return FM_Data_IsEmpty(ptr, ref x);
      }

      public bool IsValid()
      {
          fmxcpt x = new fmxcpt();
          return FM_Data_IsValid(ptr, ref x);
      }

      public bool IsFindRequest()
      {
          fmxcpt x = new fmxcpt();
          return FM_Data_IsFindRequest(ptr, ref x);
      }

      /// <summary>
      /// With the default kDTInvalid the cleared value is left without a usable native type until
      /// something sets one.
      /// </summary>
      public void Clear(DataType newNativeType = DataType.kDTInvalid)
      {
          fmxcpt x = new fmxcpt();
          FM_Data_Clear(ptr, newNativeType, ref x);
      }

      /* These methods reflect the content of the Data instance back to the caller
       * as an instance of its native type (no conversion is performed). */
  
      public Text GetAsText()
      {
          fmxcpt x = new fmxcpt();
          return new Text(FM_Data_GetAsText(ptr, ref x));
      }

      public FixPt GetAsNumber()
      {
          fmxcpt x = new fmxcpt();
          return new FixPt(FM_Data_GetAsNumber(ptr, ref x));
      }

      public DateTime GetAsDate()
      {
          fmxcpt x = new fmxcpt();
          return new DateTime(FM_Data_GetAsDate(ptr, ref x));
      }
  
      public DateTime GetAsTime()
      {
          fmxcpt x = new fmxcpt();
          return new DateTime(FM_Data_GetAsTime(ptr, ref x));
      }

      public DateTime GetAsTimeStamp()
      {
          fmxcpt x = new fmxcpt();
          return new DateTime(FM_Data_GetAsTimeStamp(ptr, ref x));
      }

      public bool GetAsBoolean()
      {
          fmxcpt x = new fmxcpt();
          return FM_Data_GetAsBoolean(ptr, ref x);
      }  

      /* These Data methods are defined only if native type is kDTBinary. */
      public BinaryData GetBinaryData()
      {
          fmxcpt x = new fmxcpt();
          return new BinaryData(FM_Data_GetBinaryData(ptr, ref x));
      }

      /* These methods return the default locale and native type of Data. */
      public Locale GetLocale()
      {
          fmxcpt x = new fmxcpt();
          return new Locale(FM_Data_GetLocale(ptr, ref x));
      }

      public DataType GetNativeType()
      {
          fmxcpt x = new fmxcpt();
          return FM_Data_GetNativeType(ptr, ref x);
      }
  
      /* This method converts the Data instance to the specified native type.
       * Note that converting a Data instance to an incompatible native type may result in 
       * loss of information..e.g. a Data instance containing non-numeric text is converted
       * to a number, resulting in the number 0.  Converting a Data instance to an incompatible
       * type is an error. */
      public void ConvertData(DataType nativeType)
      {
          fmxcpt x = new fmxcpt();
          FM_Data_ConvertData(ptr, nativeType, ref x);
      }

      /* These methods copy the value of the argument into the Data instance on which they're
       * invoked.  SetAsText(..) returns kOK if the Data instance was successfully updated, 
       * i.e. the source argument was valid for the destination Data.  Any of the other methods
       * will cause an exception to be thrown if the source argument is invalid for the destination
       * Data instance. SetAsText(..) is the only routine that takes an optional DataType as an
       * argument.  The default native type for SetAsText(..) is kDTText.  The other methods
       * take DataTypes as arguments, but they always force the Data instance to the type passed
       * in as an argument.  This behavior explains why SetAsText(..) is the only routine that
       * takes a DataType as an optional argument. */
      public short SetAsText(Text textData, /*const*/Locale sourceLocale, DataType nativeType = DataType.kDTText)
      {
          fmxcpt x = new fmxcpt();

          // Holds the native status, or -1 if the call throws, so a thrown failure never reads as
          // the success status 0.
          short result = 0;
          try
          {
              // Locale's IntPtr handle is passed as it is, since IntPtr and nint are the same type;
              // a null textData or sourceLocale throws before the native call, and the catch below
              // turns that exception into a failed status.
              result = FM_Data_SetAsText(ptr, textData.ptr, sourceLocale.ptr, nativeType, ref x);
          }
          catch (System.Exception)
          {
              // The exception stops here, so the caller sees the failure only as the status -1.
              result = -1;
          }

          return result;
      }

      /// <summary>
      /// Like the other setters, this forces the Data to nativeType, and an argument that is
      /// invalid for it raises an error rather than returning a status.
      /// </summary>
      public void SetAsNumber(/*const*/FixPt numericData, DataType nativeType = DataType.kDTNumber)
      {
          fmxcpt x = new fmxcpt();
          FM_Data_SetAsNumber(ptr, numericData.ptr, nativeType, ref x);
      }

      public void SetAsDate(/*const*/DateTime dateData, DataType nativeType = DataType.kDTDate)
      {
          fmxcpt x = new fmxcpt();
          FM_Data_SetAsDate(ptr, dateData.ptr, nativeType, ref x);
      }

      public void SetAsTime(/*const*/DateTime timeData, DataType nativeType = DataType.kDTTime)
      {
          fmxcpt x = new fmxcpt();
          FM_Data_SetAsTime(ptr, timeData.ptr, nativeType, ref x);
      }
  
      public void SetAsTimeStamp(/*const*/DateTime timeStampData, DataType nativeType = DataType.kDTTimeStamp)
      {
          fmxcpt x = new fmxcpt();
          FM_Data_SetAsTimeStamp(ptr, timeStampData.ptr, nativeType, ref x);
      }

      /// <summary>
      /// Only nativeType is forwarded to the bridge; dateTimeType is accepted but has no effect on
      /// the call.
      /// </summary>
      public void SetDateTime(/*const*/DateTime dateTimeData, DataType dateTimeType, DataType nativeType)
      {
          fmxcpt x = new fmxcpt();
          FM_Data_SetDateTime(ptr, dateTimeData.ptr, nativeType, ref x);
      }

      /// <summary>
      /// With forceBinaryNativeType left at true, the Data is forced to kDTBinary.
      /// </summary>
      public void SetBinaryData(/*const*/BinaryData binaryData, bool forceBinaryNativeType = true)
      {
          fmxcpt x = new fmxcpt();
          FM_Data_SetBinaryData(ptr, binaryData.ptr, forceBinaryNativeType, ref x);
      }
    }
}  // namespace fmx
