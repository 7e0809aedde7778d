/*
 * Wraps a native binary-data container in FMWrapper.dll, keeping its handle in ptr and passing
 * that handle to the matching exported function in every instance method. The constructors either
 * have the native side create a new object and mark it owned, or adopt a handle that already
 * exists. The new object can be empty, a copy of another instance, or built from a named buffer.
 * Each call passes a fresh fmxcpt by reference for the native side to fill, and no method reads it
 * afterwards. The finalizer deletes only owned handles, so an owning instance must stay reachable
 * while its handle is used elsewhere.
 */
using System;
using System.Runtime.InteropServices;

namespace fmx
{
public class BinaryData
{
    /// <summary>
    /// Native handle that every bridge call receives first. The copy constructor reads it from
    /// another instance, which is why it is public.
    /// </summary>
    public IntPtr ptr;

    /// <summary>
    /// Set by the constructors that create the native object through the bridge; only such an
    /// object is deleted by the finalizer, not a handle adopted by BinaryData(IntPtr).
    /// </summary>
    private bool owned;

    [ComVisible(true)]
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr FM_BinaryData_Constructor1(ref fmxcpt _x);
    
    [ComVisible(true)]
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr FM_BinaryData_Constructor2(IntPtr sourceData, 
        ref fmxcpt _x);
    
    /// <summary>
    /// Binds the same native entry point as the next declaration. This one takes a raw unmanaged
    /// pointer, and the next takes a managed byte array that the runtime marshals for the call.
    /// </summary>
    [ComVisible(true)]
    [DllImport("FMWrapper.dll", EntryPoint = "FM_BinaryData_Constructor3", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr FM_BinaryData_Constructor3IntPtr(IntPtr name, uint amount, 
        IntPtr buffer, ref fmxcpt _x);
    
    [ComVisible(true)]
    [DllImport("FMWrapper.dll", EntryPoint = "FM_BinaryData_Constructor3", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr FM_BinaryData_Constructor3Byte(IntPtr name, uint amount, 
        byte[] buffer, ref fmxcpt _x);

    [ComVisible(true)]
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern int FM_BinaryData_GetCount(IntPtr ptr, 
        ref fmxcpt _x);

    [ComVisible(true)]
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern int FM_BinaryData_GetIndex(IntPtr ptr, IntPtr dataType, 
        ref fmxcpt _x);
    
    [ComVisible(true)]
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern uint FM_BinaryData_GetTotalSize(IntPtr ptr, 
        ref fmxcpt _x);

    [ComVisible(true)]
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern void FM_BinaryData_GetType(IntPtr ptr, int index, 
        IntPtr dataType, ref fmxcpt _x);
    
    [ComVisible(true)]
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern uint FM_BinaryData_GetSize(IntPtr ptr, int index, 
        ref fmxcpt _x);

    [ComVisible(true)]
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern short FM_BinaryData_GetData(IntPtr ptr, int index, uint offset, 
        uint amount, IntPtr buffer, ref fmxcpt _x);
    
    [ComVisible(true)]
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern short FM_BinaryData_Add(IntPtr ptr, IntPtr dataType, uint amount, 
        IntPtr buffer, ref fmxcpt _x);

    [ComVisible(true)]
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool FM_BinaryData_Remove(IntPtr ptr, IntPtr dataType, 
        ref fmxcpt _x);
    
    [ComVisible(true)]
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern void FM_BinaryData_RemoveAll(IntPtr ptr, 
        ref fmxcpt _x);
    
    [ComVisible(true)]
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern void FM_BinaryData_Delete(IntPtr ptr, 
        ref fmxcpt _x);
    
    [ComVisible(true)]
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern short FM_BinaryData_GetFNAMData(IntPtr ptr, IntPtr filepathlist, 
        ref fmxcpt _x);
    
    [ComVisible(true)]
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern short FM_BinaryData_AddFNAMData(IntPtr ptr, IntPtr filepathlist, 
        ref fmxcpt _x);
    
    /// <summary>
    /// Width and height come back through the ref parameters, and the short result is the native
    /// status.
    /// </summary>
    [ComVisible(true)]
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern short FM_BinaryData_GetSIZEData(IntPtr ptr, ref Int16 width, 
        ref Int16 height, ref fmxcpt _x);
    
    [ComVisible(true)]
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern short FM_BinaryData_AddSIZEData(IntPtr ptr, Int16 width, Int16 height, 
        ref fmxcpt _x);
        
    /// <summary>
    /// Creates an empty native object that this instance owns and deletes in the finalizer.
    /// </summary>
    public BinaryData()
    {
        fmxcpt x = new fmxcpt();
        ptr = FM_BinaryData_Constructor1(ref x);
        owned = true;
    }
	
    /// <summary>
    /// Reads source.ptr, so a null source throws NullReferenceException before any native call. The
    /// copy gets its own handle, which this instance owns.
    /// </summary>
    public BinaryData(BinaryData source)
    {
        fmxcpt x = new fmxcpt();
        ptr = FM_BinaryData_Constructor2(source.ptr, ref x);
        owned = true;
    }

    /// <summary>
    /// Passes size to the native side as the amount to read from buffer. The caller must keep
    /// buffer valid for at least that many bytes during the call.
    /// </summary>
    public BinaryData(Text name, uint size, IntPtr buffer)
    {
        fmxcpt x = new fmxcpt();
        ptr = FM_BinaryData_Constructor3IntPtr(name.ptr, size, buffer, ref x);
        owned = true;
    }

    /// <summary>
    /// The size comes from the argument and not from buffer.Length, so the array must hold at least
    /// size bytes.
    /// </summary>
    public BinaryData(Text name, uint size, Byte[] buffer)
    {
        fmxcpt x = new fmxcpt();
        ptr = FM_BinaryData_Constructor3Byte(name.ptr, size, buffer, ref x);
        owned = true;
    }

    /// <summary>
    /// Adopts p without setting owned, so the finalizer leaves the native object for whoever
    /// created it.
    /// </summary>
    public BinaryData(IntPtr p)
    {
        ptr = p;
    }

    public int GetCount()
    {
        fmxcpt x = new fmxcpt();
        return FM_BinaryData_GetCount(ptr, ref x);
    }
    
    /// <summary>
    /// Looks up the position of a data item by its QuadChar type and returns the native result
    /// unchanged.
    /// </summary>
    public int GetIndex(QuadChar dataType)
    {
        fmxcpt x = new fmxcpt();
        return FM_BinaryData_GetIndex(ptr, dataType.ptr, ref x);
    }

    public uint GetTotalSize()
    {
        fmxcpt x = new fmxcpt();
        return FM_BinaryData_GetTotalSize(ptr, ref x);
    }

    public QuadChar GetTypeAsQuadCharAt(int index)
    {
        fmxcpt x = new fmxcpt();
        // The native side writes the type into an existing QuadChar, so one is made first.
        IntPtr p = new QuadChar().ptr;
        FM_BinaryData_GetType(ptr, index, p, ref x);
        return new QuadChar(p);
    }

    public uint GetSize(int index)
    {
        fmxcpt x = new fmxcpt();
        return FM_BinaryData_GetSize(ptr, index, ref x);
    }

    // general version of GetData
    public short GetData(int index, uint offset, uint amount, 
        Byte[] buffer)
    {
        fmxcpt x = new fmxcpt();
        IntPtr dataBufferPtr = Marshal.AllocHGlobal((int)amount);
        short retval = FM_BinaryData_GetData(ptr, index, offset, amount, dataBufferPtr, 
            ref x);
        // The copy runs whatever retval reports, and retval is returned only after the block is
        // freed.
        Marshal.Copy(dataBufferPtr, buffer, 0, (int)amount);
        Marshal.FreeHGlobal(dataBufferPtr);
        return retval;
    }

    /// <summary>
    /// Passes buffer straight through with no copy, so the caller owns that memory and keeps it
    /// valid for amount bytes during the call.
    /// </summary>
    public short Add(QuadChar dataType, uint amount, IntPtr buffer)
    {
        fmxcpt x = new fmxcpt();
        return FM_BinaryData_Add(ptr, dataType.ptr, amount, buffer, ref x);
    }

    /// <summary>
    /// Removes the item whose type matches dataType, and the bool result comes straight from the
    /// native side.
    /// </summary>
    public bool Remove(QuadChar dataType)
    {
        fmxcpt x = new fmxcpt();
        return FM_BinaryData_Remove(ptr, dataType.ptr, ref x);
    }

    public void RemoveAll()
    {
        fmxcpt x = new fmxcpt();
        FM_BinaryData_RemoveAll(ptr, ref x);
    }

    ~BinaryData()
    {
        // Adopted handles skip deletion here, which prevents a native object from being deleted
        // through a wrapper that did not create it.
        if (owned)
        {
            fmxcpt x = new fmxcpt();
            FM_BinaryData_Delete(ptr, ref x);
        }
    }

    /// <summary>
    /// Hands the Text's native handle to the bridge and returns the native short status unchanged.
    /// </summary>
    public short GetFNAMData(Text filepathlist)
    {
        fmxcpt x = new fmxcpt();
        return FM_BinaryData_GetFNAMData(ptr, filepathlist.ptr, ref x);
    }

    public short AddFNAMData(Text filepathlist)
    {
        fmxcpt x = new fmxcpt();
        return FM_BinaryData_AddFNAMData(ptr, filepathlist.ptr, ref x);
    }

    public short GetSIZEData(ref Int16 width, ref Int16 height)
    {
        fmxcpt x = new fmxcpt();
        return FM_BinaryData_GetSIZEData(ptr, ref width, ref height, ref x);
    }
    
    /// <summary>
    /// Returns the native short status for adding a size item built from width and height.
    /// </summary>
    public short AddSIZEData(short width, short height)
    {
        fmxcpt x = new fmxcpt();
        return FM_BinaryData_AddSIZEData(ptr, width, height, ref x);
    }

}
}
