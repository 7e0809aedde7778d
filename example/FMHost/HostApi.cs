// The host's API library (the stand-in stubs/FMWrapper): what the host itself uses to build
// arguments, read results and find the functions the plug-in registered. The tests play the host
// through the same file.
using System;
using System.Runtime.InteropServices;
using System.Text;

static class HostApi
{
    /// <summary>
    /// Every wrapper below binds to this native library with the C calling convention.
    /// </summary>
    const string Lib = "FMWrapper.dll";
    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern IntPtr FM_Text_Constructor1(ref fmx.fmxcpt x);
    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void FM_Text_Assign(IntPtr text, byte[] s, int encoding, ref fmx.fmxcpt x);
    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern uint FM_Text_GetSize(IntPtr text, ref fmx.fmxcpt x);
    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void FM_Text_GetBytes(IntPtr text, byte[] buffer, uint bufferSize, uint position, uint size, int encoding, ref fmx.fmxcpt x);
    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern IntPtr FM_Locale_Constructor1(int type, ref fmx.fmxcpt x);
    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern IntPtr FM_Data_Constructor1(ref fmx.fmxcpt x);
    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern short FM_Data_SetAsText(IntPtr data, IntPtr text, IntPtr locale, int nativeType, ref fmx.fmxcpt x);
    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern IntPtr FM_Data_GetAsText(IntPtr data, ref fmx.fmxcpt x);
    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern IntPtr FM_DataVect_Constructor1(ref fmx.fmxcpt x);
    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void FM_DataVect_PushBack(IntPtr vect, IntPtr data, ref fmx.fmxcpt x);
    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern int FM_Host_FindFunction(string name, out IntPtr function, out short minArgs, out short maxArgs, out ushort functionId, StringBuilder prototype, int prototypeSize);

    internal const int kEncoding_UTF8 = 1, kDTText = 1, kDTNumber = 2, kType_System = 1;
    /// <summary>
    /// The one exception record passed by ref to every call made through these helpers and by
    /// Program.
    /// </summary>
    internal static fmx.fmxcpt x;

    internal static IntPtr NewText(string s)
    {
        IntPtr text = FM_Text_Constructor1(ref x);
        // A zero is appended before encoding, so the library gets NUL-terminated UTF-8: "ab" is
        // sent as the bytes 61 62 00.
        FM_Text_Assign(text, Encoding.UTF8.GetBytes(s + "\0"), kEncoding_UTF8, ref x);
        return text;
    }

    internal static string TextOf(IntPtr text)
    {
        uint size = FM_Text_GetSize(text, ref x);
        // Allows three UTF-8 bytes for each unit GetSize reports, plus one. For a size of 4 the
        // buffer is 13 bytes, and its unwritten part stays zero.
        var buffer = new byte[size * 3 + 1];
        FM_Text_GetBytes(text, buffer, (uint)buffer.Length, 0, size, kEncoding_UTF8, ref x);
        // Decodes only up to the first zero byte, which ends the text GetBytes wrote.
        return Encoding.UTF8.GetString(buffer, 0, Array.IndexOf(buffer, (byte)0));
    }
}
