/*
 * Wraps native date-time, locale and data-vector objects in managed classes that each keep a raw
 * native handle in a public ptr field and forward their calls to functions exported from
 * FMWrapper.dll with the Cdecl convention. Every forwarding method builds a fresh fmxcpt and
 * passes it last by reference. Methods that act on an existing object pass its ptr first. Each
 * either returns the native value unchanged or wraps a returned handle in a new managed object
 * such as Text, FixPt, BinaryData or Data. Locale handles feed DateTime's parsing constructors,
 * and many DateTime setters and getters exchange further native handles as IntPtr instead of plain
 * numbers. A wrapper gets its handle either from a native constructor or by adopting an IntPtr it
 * is given.
 */
using System;
using System.Runtime.InteropServices;

namespace fmx
{
    /// <summary>
    /// Inside namespace fmx the name DateTime binds to this class, not to System.DateTime, even
    /// though System is imported. That is why the unqualified DateTime.FM_... calls below reach
    /// these externs, and code in this namespace that needs the framework type must write
    /// System.DateTime.
    /// </summary>
    public class DateTime
    {
		/// <summary>
		/// The field is public, and calls that take another date-time pass that wrapper's ptr, the
		/// native handle itself.
		/// </summary>
		public IntPtr ptr;

		/// <summary>
		/// Each extern binds by exact name to an export of FMWrapper.dll with Cdecl, so renaming a
		/// method or changing a parameter type changes what the native side receives. The library
		/// is resolved on the first call, not when the class is loaded.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern System.IntPtr FM_DateTime_Constructor1(ref fmxcpt x);

		/// <summary>
		/// dateString is marshaled as a pointer to its first element with no terminator added, so
		/// dateLength is the only bound the native side gets. Nothing here compares dateLength with
		/// the array's length.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern System.IntPtr FM_DateTime_Constructor2(ushort[] dateString,ulong dateLength,System.IntPtr intl,ref fmxcpt x);

		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern System.IntPtr FM_DateTime_Constructor3(System.IntPtr dateText,System.IntPtr intl,ref fmxcpt x);

		/// <summary>
		/// Without a MarshalAs attribute, a bool return is marshaled as a four-byte Win32 BOOL,
		/// where any nonzero value becomes true. The same holds for the other bool-returning
		/// externs in this file.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern bool FM_DateTime_IsLeapYear(System.IntPtr self,ref fmxcpt x);

		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern System.Int16 FM_DateTime_DayOfWeek(System.IntPtr self,ref fmxcpt x);

		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern System.Int16 FM_DateTime_DayOfYear(System.IntPtr self,ref fmxcpt x);

		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern System.Int16 FM_DateTime_WeekOfYear(System.IntPtr self,ref fmxcpt x);

		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern void FM_DateTime_Now(System.IntPtr self,ref fmxcpt x);

		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern void FM_DateTime_SetDate(System.IntPtr self,System.IntPtr datetime,ref fmxcpt x);

		/// <summary>
		/// Takes month, day, year in that order as Int16 values, while the handle form below takes
		/// year, month, day. Because all three arguments in each form share one type, swapping the
		/// orders compiles and silently puts fields into the wrong slots.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern System.Int16 FM_DateTime_SetNormalizedDate1(System.IntPtr self,System.Int16 month,System.Int16 day,System.Int16 year,ref fmxcpt x);

		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern System.Int16 FM_DateTime_SetNormalizedDate2(System.IntPtr self,System.IntPtr year,System.IntPtr month,System.IntPtr day,ref fmxcpt x);

		/// <summary>
		/// Takes an Int64 day count, while FM_DateTime_GetDaysSinceEpoch returns Int32, so the two
		/// directions use different widths.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern void FM_DateTime_SetDaysSinceEpoch(System.IntPtr self,System.Int64 days,ref fmxcpt x);

		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern void FM_DateTime_SetTime(System.IntPtr self,System.IntPtr datetime,ref fmxcpt x);

		/// <summary>
		/// hour is Int64 and usec is int here; the managed numeric SetNormalizedTime overload
		/// widens its Int16 arguments to these types.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern System.Int16 FM_DateTime_SetNormalizedTime1(System.IntPtr self,System.Int64 hour,System.Int16 minute,System.Int16 sec,int usec,ref fmxcpt x);

		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern System.Int16 FM_DateTime_SetNormalizedTime2(System.IntPtr self,System.IntPtr hour,System.IntPtr minute,System.IntPtr sec,ref fmxcpt x);

		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern void FM_DateTime_SetSecsSinceMidnight(System.IntPtr self,System.IntPtr secs,ref fmxcpt x);

		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern void FM_DateTime_SetSecondsSinceEpoch(System.IntPtr self,System.IntPtr seconds,ref fmxcpt x);

		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern System.Int16 FM_DateTime_GetYear(System.IntPtr self,ref fmxcpt x);

		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern System.Int16 FM_DateTime_GetMonth(System.IntPtr self,ref fmxcpt x);

		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern System.Int16 FM_DateTime_GetDay(System.IntPtr self,ref fmxcpt x);

		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern System.Int32 FM_DateTime_GetDaysSinceEpoch(System.IntPtr self,ref fmxcpt x);

		/// <summary>
		/// Hour comes back as Int32, while minute and second come back as Int16.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern System.Int32 FM_DateTime_GetHour(System.IntPtr self,ref fmxcpt x);

		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern System.Int16 FM_DateTime_GetMinute(System.IntPtr self,ref fmxcpt x);

		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern System.Int16 FM_DateTime_GetSec(System.IntPtr self,ref fmxcpt x);

		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern System.Int32 FM_DateTime_GetUSec(System.IntPtr self,ref fmxcpt x);

		/// <summary>
		/// These three getters return void and take a results handle from the caller, so whatever
		/// they produce does not arrive as a return value.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern void FM_DateTime_GetSeconds(System.IntPtr self,System.IntPtr results,ref fmxcpt x);

		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern void FM_DateTime_GetSecsSinceMidnight(System.IntPtr self,System.IntPtr results,ref fmxcpt x);

		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern void FM_DateTime_GetSecondsSinceEpoch(System.IntPtr self,System.IntPtr results,ref fmxcpt x);

		/// <summary>
		/// Adopts an existing native handle, such as one Data returns, without creating a new object.
		/// </summary>
		public DateTime(IntPtr p)
		{
			ptr = p;
		}

		/// <summary>
		/// Creates a new native date-time with no arguments; its starting value is whatever the
		/// native constructor sets.
		/// </summary>
		public DateTime()
		{
			// The fmxcpt is a local made fresh for this call, so nothing in it carries over from
			// an earlier call.
			fmxcpt x = new fmxcpt();
			ptr = DateTime.FM_DateTime_Constructor1(ref x);
		}

		/// <summary>
		/// dateString holds the date text's UTF-16 units and goes to the native side as a pointer to
		/// the first of them; dateLength says how many to read.
		/// </summary>
		public DateTime(ushort[] dateString,ulong dateLength,fmx.Locale intl)
		{
			fmxcpt x = new fmxcpt();
			// If intl is null, reading intl.ptr throws NullReferenceException before the native
			// call. A null dateString is marshaled as a null pointer.
			ptr = DateTime.FM_DateTime_Constructor2(dateString,dateLength,intl.ptr,ref x);
		}

		/// <summary>
		/// dateText.ptr and intl.ptr are passed, so neither argument may be null. Reading .ptr on a
		/// null wrapper throws before the native call is made.
		/// </summary>
		public DateTime(fmx.Text dateText,fmx.Locale intl)
		{
			fmxcpt x = new fmxcpt();
			ptr = DateTime.FM_DateTime_Constructor3(dateText.ptr,intl.ptr,ref x);
		}

		/// <summary>
		/// Each query reads whatever value the native object holds at the moment of the call, so
		/// results change after Now or any setter.
		/// </summary>
		public bool IsLeapYear()
		{
			fmxcpt x = new fmxcpt();
			return DateTime.FM_DateTime_IsLeapYear(this.ptr,ref x);
		}

		public System.Int16 DayOfWeek()
		{
			fmxcpt x = new fmxcpt();
			return DateTime.FM_DateTime_DayOfWeek(this.ptr,ref x);
		}

		public System.Int16 DayOfYear()
		{
			fmxcpt x = new fmxcpt();
			return DateTime.FM_DateTime_DayOfYear(this.ptr,ref x);
		}

		public System.Int16 WeekOfYear()
		{
			fmxcpt x = new fmxcpt();
			return DateTime.FM_DateTime_WeekOfYear(this.ptr,ref x);
		}

		/// <summary>
		/// Replaces this object's value in place and returns nothing; values read earlier from the
		/// getters are not updated.
		/// </summary>
		public void Now()
		{
			fmxcpt x = new fmxcpt();
			DateTime.FM_DateTime_Now(this.ptr,ref x);
		}

		/// <summary>
		/// Reads from another wrapper's handle. That wrapper must already be constructed, and its
		/// ptr is passed.
		/// </summary>
		public void SetDate(fmx.DateTime datetime)
		{
			fmxcpt x = new fmxcpt();
			DateTime.FM_DateTime_SetDate(this.ptr,datetime.ptr,ref x);
		}

		/// <summary>
		/// Returns the native Int16 result unchanged. Example: to set month m, day d and year y,
		/// call SetNormalizedDate(m, d, y), not (y, m, d) as the IntPtr overload expects.
		/// </summary>
		public System.Int16 SetNormalizedDate(System.Int16 month,System.Int16 day,System.Int16 year)
		{
			fmxcpt x = new fmxcpt();
			return DateTime.FM_DateTime_SetNormalizedDate1(this.ptr,month,day,year,ref x);
		}

		/// <summary>
		/// hour is widened from Int16 to the Int64 the native call takes, and usec from Int16 to
		/// int, with no loss. usec can only carry -32768 to 32767 through this overload, so a value
		/// such as 500000 cannot be given here.
		/// </summary>
		public System.Int16 SetNormalizedTime(System.Int16 hour,System.Int16 minute,System.Int16 second,System.Int16 usec)
		{
			fmxcpt x = new fmxcpt();
			return DateTime.FM_DateTime_SetNormalizedTime1(this.ptr,hour,minute,second,usec,ref x);
		}

		/// <summary>
		/// Year, month and day are native handles in that order, unlike the numeric overload's
		/// month, day, year.
		/// </summary>
		public System.Int16 SetNormalizedDate(System.IntPtr fxptYear,System.IntPtr fxptMonth,System.IntPtr fxptDay)
		{
			fmxcpt x = new fmxcpt();
			return DateTime.FM_DateTime_SetNormalizedDate2(this.ptr,fxptYear,fxptMonth,fxptDay,ref x);
		}

		/// <summary>
		/// days is forwarded as a full Int64, while GetDaysSinceEpoch hands back only an Int32.
		/// </summary>
		public void SetDaysSinceEpoch(System.Int64 days)
		{
			fmxcpt x = new fmxcpt();
			DateTime.FM_DateTime_SetDaysSinceEpoch(this.ptr,days,ref x);
		}

		/// <summary>
		/// The IntPtr is a native handle, passed as it is.
		/// </summary>
		public void SetTime(System.IntPtr datetime)
		{
			fmxcpt x = new fmxcpt();
			DateTime.FM_DateTime_SetTime(this.ptr,datetime,ref x);
		}

		/// <summary>
		/// Hour, minute and second are native handles, not numeric values. Each is passed as it is.
		/// </summary>
		public System.Int16 SetNormalizedTime(System.IntPtr hour,System.IntPtr minute,System.IntPtr second)
		{
			fmxcpt x = new fmxcpt();
			return DateTime.FM_DateTime_SetNormalizedTime2(this.ptr,hour,minute,second,ref x);
		}

		/// <summary>
		/// fxptSecs is a native handle, not a count of seconds.
		/// </summary>
		public void SetSecsSinceMidnight(System.IntPtr fxptSecs)
		{
			fmxcpt x = new fmxcpt();
			DateTime.FM_DateTime_SetSecsSinceMidnight(this.ptr,fxptSecs,ref x);
		}

		/// <summary>
		/// As with SetSecsSinceMidnight, fxptSecs is a native handle handed over unchanged, not a
		/// number of seconds.
		/// </summary>
		public void SetSecondsSinceEpoch(System.IntPtr fxptSecs)
		{
			fmxcpt x = new fmxcpt();
			DateTime.FM_DateTime_SetSecondsSinceEpoch(this.ptr,fxptSecs,ref x);
		}

		/// <summary>
		/// Getter widths differ. Year, month, day, minute and second are Int16, while hour,
		/// microseconds and days since epoch are Int32, each returned exactly as the native call
		/// gives it.
		/// </summary>
		public System.Int16 GetYear()
		{
			fmxcpt x = new fmxcpt();
			return DateTime.FM_DateTime_GetYear(this.ptr,ref x);
		}

		public System.Int16 GetMonth()
		{
			fmxcpt x = new fmxcpt();
			return DateTime.FM_DateTime_GetMonth(this.ptr,ref x);
		}

		public System.Int16 GetDay()
		{
			fmxcpt x = new fmxcpt();
			return DateTime.FM_DateTime_GetDay(this.ptr,ref x);
		}

		public System.Int32 GetDaysSinceEpoch()
		{
			fmxcpt x = new fmxcpt();
			return DateTime.FM_DateTime_GetDaysSinceEpoch(this.ptr,ref x);
		}

		public System.Int32 GetHour()
		{
			fmxcpt x = new fmxcpt();
			return DateTime.FM_DateTime_GetHour(this.ptr,ref x);
		}

		public System.Int16 GetMinute()
		{
			fmxcpt x = new fmxcpt();
			return DateTime.FM_DateTime_GetMinute(this.ptr,ref x);
		}

		public System.Int16 GetSec()
		{
			fmxcpt x = new fmxcpt();
			return DateTime.FM_DateTime_GetSec(this.ptr,ref x);
		}

		/// <summary>
		/// Returns Int32, wider than the Int16 usec the numeric SetNormalizedTime overload accepts.
		/// </summary>
		public System.Int32 GetUSec()
		{
			fmxcpt x = new fmxcpt();
			return DateTime.FM_DateTime_GetUSec(this.ptr,ref x);
		}

		/// <summary>
		/// The method returns nothing; its only output path is the caller's fxptResults handle,
		/// which is passed unchanged. The same holds for the two getters below.
		/// </summary>
		public void GetSeconds(System.IntPtr fxptResults)
		{
			fmxcpt x = new fmxcpt();
			DateTime.FM_DateTime_GetSeconds(this.ptr,fxptResults,ref x);
		}

		public void GetSecsSinceMidnight(System.IntPtr fxptResults)
		{
			fmxcpt x = new fmxcpt();
			DateTime.FM_DateTime_GetSecsSinceMidnight(this.ptr,fxptResults,ref x);
		}

		public void GetSecondsSinceEpoch(System.IntPtr fxptResults)
		{
			fmxcpt x = new fmxcpt();
			DateTime.FM_DateTime_GetSecondsSinceEpoch(this.ptr,fxptResults,ref x);
		}

    }

    /// <summary>
    /// Managed handle over a native locale. ptr is set only by the constructors and is passed into
    /// DateTime's constructors.
    /// </summary>
    public class Locale
    {
		/// <summary>
		/// Public and writable, so any caller can replace the handle; DateTime's constructors read
		/// it at the moment they run.
		/// </summary>
		public IntPtr ptr;

		/// <summary>
		/// Values are sent to the native side as their int codes, so the explicit numbers must not
		/// change. They are not contiguous, jumping from 4 to 16, and kType_Invalid sits at 65535.
		/// </summary>
		public enum localeType : int
		{
			 kType_None = 0, kType_System = 1, kType_UnicodeRaw = 2, kType_UnicodeStandard = 3, kType_Catalog = 4, kType_CAT = 16, kType_HRV = 17, kType_CES = 18, kType_DAN = 19, kType_NLD = 20, kType_ENG = 21, kType_FIN = 22, kType_FIN_fmi = 23, kType_FRA = 24, kType_DEU = 25, kType_DEU_dictionary = 26, kType_ELL = 27, kType_HUN = 28, kType_ISL = 29, kType_ITA = 30, kType_JPN = 31, kType_NOR = 32, kType_POL = 33, kType_POR = 34, kType_RON = 35, kType_RUS = 36, kType_SLK = 37, kType_SLV = 38, kType_SPA = 39, kType_SPA_traditional = 40, kType_SWE = 41, kType_SWE_fmi = 42, kType_TUR = 43, kType_UKR = 44, kType_CHI = 45, kType_CHI_stroke = 46, kType_HE = 47, kType_HI = 48, kType_AR = 49, kType_ET = 50, kType_LT = 51, kType_LV = 52, kType_SR = 53, kType_FA = 54, kType_BG = 55, kType_VI = 56, kType_TH = 57, kType_ELL_Mixed = 58, kType_BEN = 59, kType_TEL = 60, kType_MAR = 61, kType_TAM = 62, kType_GUJ = 63, kType_KAN = 64, kType_MAL = 65, kType_ORI = 66, kType_PAN = 67, kType_SIN = 68, kType_URD = 69, kType_DIV = 70, kType_BUR = 71, kType_SAN = 72, kType_LAO = 73, kType_KHM = 74, kType_BOD = 75, kType_Invalid = 65535
		}

		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern System.IntPtr FM_Locale_Constructor1(int inputType,ref fmxcpt x);

		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern System.IntPtr FM_Locale_Constructor2(System.IntPtr locale,ref fmxcpt x);

		/// <summary>
		/// Object.Equals compares references. Two Locale wrappers over the same native handle, or a
		/// Locale and its copy, compare unequal: new Locale(l.ptr).Equals(l) is false.
		/// </summary>
		public override bool Equals(System.Object obj)
		{
			return base.Equals(obj);
		}
	
		/// <summary>
		/// The base hash follows object identity, matching Equals, so a Locale used as a dictionary
		/// key matches only the same wrapper instance.
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	
		/// <summary>
		/// Returns the type name fmx.Locale, not a description of the locale.
		/// </summary>
		public override string ToString()
		{
			return base.ToString();
		}

		public Locale(fmx.Locale.localeType inputType)
		{
			fmxcpt x = new fmxcpt();
			// The enum is cast to int without checks, so an undeclared value such as (localeType)5
			// still compiles and is passed through unchanged.
			ptr = Locale.FM_Locale_Constructor1((int)inputType,ref x);
		}

		/// <summary>
		/// Adopts an existing native handle, such as one Data returns, without creating a new object.
		/// </summary>
		public Locale(IntPtr p)
		{
			ptr = p;
		}

		/// <summary>
		/// The native side copies the locale behind copy.ptr. A null copy throws on reading .ptr,
		/// before the native call is made.
		/// </summary>
		public Locale(fmx.Locale copy)
		{
			fmxcpt x = new fmxcpt();
			ptr = Locale.FM_Locale_Constructor2(copy.ptr,ref x);
		}

    }
	/// <summary>
	/// Declared without an access modifier, so the class is internal to its assembly even though
	/// its members are public. It keeps a native vector handle in ptr and hands elements back
	/// either as plain values or as new wrapper objects.
	/// </summary>
	class DataVect
	{
		public IntPtr ptr;
		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern System.IntPtr FM_DataVect_Constructor1(ref fmxcpt x);
		/// <summary>
		/// position is unsigned, so a negative index cannot be passed. No managed code in this
		/// class checks position against Size.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern System.IntPtr FM_DataVect_At(System.IntPtr ptr, uint position, ref fmxcpt _x);

		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern bool FM_DataVect_AtAsBoolean(System.IntPtr ptr,uint position,ref fmxcpt _x);

		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern System.IntPtr FM_DataVect_AtAsText(System.IntPtr ptr,uint position,ref fmxcpt _x);

		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern System.IntPtr FM_DataVect_AtAsNumber(System.IntPtr ptr,uint position,ref fmxcpt _x);

		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern System.IntPtr FM_DataVect_AtAsDate(System.IntPtr ptr,uint position,ref fmxcpt _x);

		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern System.IntPtr FM_DataVect_AtAsTime(System.IntPtr ptr,uint position,ref fmxcpt _x);

		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern System.IntPtr FM_DataVect_AtAsTimeStamp(System.IntPtr ptr,uint position,ref fmxcpt _x);

		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern System.IntPtr FM_DataVect_AtAsBinaryData(System.IntPtr ptr,uint position,ref fmxcpt _x);

		/// <summary>
		/// Returns the native uint size unchanged.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern uint FM_DataVect_Size(System.IntPtr ptr,ref fmxcpt _x);

		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern void FM_DataVect_Clear(System.IntPtr ptr,ref fmxcpt _x);

		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern bool FM_DataVect_IsEmpty(System.IntPtr ptr,ref fmxcpt _x);

		/// <summary>
		/// data is a native handle passed unchanged into the vector.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern void FM_DataVect_PushBack(System.IntPtr ptr,System.IntPtr data,ref fmxcpt _x);

		[System.Runtime.InteropServices.DllImport("FMWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[System.Runtime.InteropServices.ComVisible(true)]public static extern System.IntPtr FM_DataVect_PopBack(System.IntPtr ptr,ref fmxcpt _x);

		/// <summary>
		/// Adopts the given handle without creating a native vector.
		/// </summary>
		public DataVect(IntPtr p)
		{
			ptr = p;
		}

		/// <summary>
		/// Creates a new native vector; its handle is the only state the object keeps.
		/// </summary>
		public DataVect()
		{
			fmxcpt x = new fmxcpt();
			ptr = DataVect.FM_DataVect_Constructor1(ref x);
		}

		/// <summary>
		/// Each call wraps the returned handle in a new Text, so two calls for the same position
		/// give two separate wrappers. AtAsNumber, AtAsBinaryData and At follow the same pattern.
		/// </summary>
		public fmx.Text AtAsText(uint position)
		{
			fmxcpt x = new fmxcpt();
			return new fmx.Text(DataVect.FM_DataVect_AtAsText(this.ptr,position,ref x));
		}

		public fmx.FixPt AtAsNumber(uint position)
		{
			fmxcpt x = new fmxcpt();
			return new fmx.FixPt(DataVect.FM_DataVect_AtAsNumber(this.ptr,position,ref x));
		}

		public fmx.BinaryData AtAsBinaryData(uint position)
		{
			fmxcpt x = new fmxcpt();
			return new fmx.BinaryData(DataVect.FM_DataVect_AtAsBinaryData(this.ptr,position,ref x));
		}

		/// <summary>
		/// The bool comes straight back from the native call, marshaled as a four-byte BOOL.
		/// </summary>
		public System.Boolean AtAsBoolean(uint position)
		{
			fmxcpt x = new fmxcpt();
			return DataVect.FM_DataVect_AtAsBoolean(this.ptr,position,ref x);
		}

		/// <summary>
		/// Because the At methods forward position unchecked, callers must compare it with this
		/// size themselves.
		/// </summary>
		public uint Size()
		{
			fmxcpt x = new fmxcpt();
			return DataVect.FM_DataVect_Size(this.ptr,ref x);
		}

		/// <summary>
		/// Wraps the element handle in a new fmx.Data, whose handle can then be passed on to the
		/// IntPtr constructors of the other wrappers.
		/// </summary>
		public fmx.Data At(uint position)
		{
			fmxcpt x = new fmxcpt();
			return new fmx.Data(DataVect.FM_DataVect_At(this.ptr,position,ref x));
		}

    }
}
