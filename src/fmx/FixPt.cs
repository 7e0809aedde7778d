/*
 * Wraps a native fixed-point number behind the opaque handle in ptr and forwards each operation to
 * FMWrapper.dll through cdecl P/Invoke. Constructors either allocate a new native value or adopt
 * an existing handle. When allocating, the value defaults to 0 and the precision to 2 unless they
 * are given. Every method creates a fresh fmxcpt, passes it by ref, and never reads it afterwards.
 * Data.SetAsNumber hands this handle to its own native call.
 */
using System;
using System.Runtime.InteropServices;

namespace fmx {
	public class FixPt {
		/// <summary>
		/// This is the opaque native handle. It is public so other wrappers, such as Data, can pass
		/// it straight to their native functions.
		/// </summary>
		public nint ptr;

        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl), ComVisible(true)]
        public static extern nint    /*FixPt*/ FM_FixPt_Constructor1(int val, int precision, ref fmxcpt x);
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl), ComVisible(true)]
        public static extern nint    /* FixPt*/ FM_FixPt_Constructor2(int val, nint /*FixPt*/ precisionExample, ref fmxcpt x);

        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl), ComVisible(true)]
        public static extern bool		FM_FixPt_AssignInt(nint self, int that, ref fmxcpt x);
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl), ComVisible(true)]
        public static extern bool		FM_FixPt_AssignDouble(nint self, double that, ref fmxcpt x);
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl), ComVisible(true)]
        public static extern bool		FM_FixPt_AssignFixPt(nint self, /*const*/nint /*FixPt*/ that, ref fmxcpt x);
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl), ComVisible(true)]
        public static extern void		FM_FixPt_SetPrecision(nint self, int precision, ref fmxcpt x);
        [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl), ComVisible(true)]
        public static extern double		FM_FixPt_AsFloat(nint self, ref fmxcpt x);

        public FixPt()
        {
            fmxcpt x = new fmxcpt();
            ptr = FM_FixPt_Constructor1(0, 2, ref x);
        }

        /// <summary>
        /// Adopts an existing native handle as it is. No native call is made here.
        /// </summary>
        public FixPt(nint p)
        {
            ptr = p;
        }

        public FixPt(int val)
        {
          fmxcpt x = new fmxcpt();
            ptr = FM_FixPt_Constructor1(val, 2, ref x);
        }

        public FixPt(int val, int precision)
        {
          fmxcpt x = new fmxcpt();
            ptr = FM_FixPt_Constructor1(val, precision, ref x);
        }
  
        /// <summary>
        /// Copies its precision from precExample's native value rather than taking an int. A null
        /// precExample throws before the native call.
        /// </summary>
        public FixPt(int val, FixPt precExample) /* FM_FixPt_Constructor2 */
        {
            fmxcpt x = new fmxcpt();
            ptr = FM_FixPt_Constructor2(val, precExample.ptr, ref x);
        }

        public bool AssignInt(int value)
        {
          fmxcpt x = new fmxcpt();
          return FM_FixPt_AssignInt(ptr, value, ref x);
        }

        public bool AssignDouble(double value)
        {
          fmxcpt x = new fmxcpt();
          return FM_FixPt_AssignDouble(ptr, value, ref x);
        }

        /// <summary>
        /// Passes value's handle to the native side, so a null value throws before the call.
        /// </summary>
        public bool AssignFixPt(FixPt value)
        {
          fmxcpt x = new fmxcpt();
          return FM_FixPt_AssignFixPt(ptr, value.ptr, ref x);
        }

        public void SetPrecision(int precision)
        {
          fmxcpt x = new fmxcpt();
          FM_FixPt_SetPrecision(ptr, precision, ref x);
        }

        public double AsFloat()
        {
          fmxcpt x = new fmxcpt();
          return FM_FixPt_AsFloat(ptr, ref x);
        }
    }
}  // namespace fmx
