/*
 * Wraps character style and colour objects that live in FMWrapper.dll, each managed instance
 * holding a native handle in ptr. Every instance method forwards that handle and a fresh fmxcpt to
 * a matching Cdecl entry point and returns the native result unchanged. A style's handle comes
 * from a native constructor or is adopted as given through the IntPtr constructor, and the
 * finalizer passes it to FM_CharacterStyle_Delete. Colours cross between the two classes only as
 * handles: Color.ptr goes into style construction and SetColor, and GetColor wraps a returned
 * handle in a new Color. Font, face and size travel as UInt16, so styleFace values need a cast
 * before being passed.
 */
using System;
using System.Runtime.InteropServices;

namespace fmx
{
  /// <summary>
  /// Calls on an instance need ptr to hold a live native handle. The field is public and nothing
  /// here checks it, so replacing it changes which native object later calls and the finalizer act
  /// on.
  /// </summary>
  public class CharacterStyle
  {
    /// <summary>
    /// Native style handle, set by each constructor and passed as the first argument to every
    /// FM_CharacterStyle_* call except the constructors.
    /// </summary>
    public IntPtr ptr;
    /// <summary>
    /// Codes run from 0 to 13, plus kInvalidFont at 0xFFFF, the largest UInt16 value. Every member
    /// therefore fits in a UInt16 after a cast.
    /// </summary>
    public enum styleLang : int
    {
      kRoman = 0,
      kGreek = 1,
      kCyrillic = 2,
      kCentralEurope = 3,
      kShiftJIS = 4,
      kTraditionalChinese = 5,
      kSimplifiedChinese = 6,
      kOEM = 7,
      kSymbol = 8,
      kNative = 9,
      kOther = 10,
      kKorean = 11,
      kDingbats = 12,
      kTurkish = 13,
      kInvalidFont = 0xFFFF
    }
    /// <summary>
    /// Face values are bit flags meant to be ORed. Bold 0x0100 through Extend 0x4000 sit in the
    /// high byte, and Strikethrough 0x0001 through DoubleUnderline 0x0080 sit in the low byte. The
    /// enum is int-based while the face parameters are UInt16, so callers cast, e.g.
    /// (UInt16)(styleFace.kFace_Bold | styleFace.kFace_Underline) = 0x0100 | 0x0400 = 0x0500.
    /// </summary>
    public enum styleFace : int
    {
      /// <summary>
      /// Zero, so ORing Plain into any mask leaves the mask unchanged, and a mask equal to Plain
      /// has no flags set.
      /// </summary>
      kFace_Plain = 0x0000,
      kFace_Bold = 0x0100,
      kFace_Italic = 0x0200,
      kFace_Underline = 0x0400,
      kFace_Outline = 0x0800,
      kFace_Shadow = 0x1000,
      kFace_Condense = 0x2000,
      kFace_Extend = 0x4000,
      kFace_Strikethrough = 0x0001,
      kFace_SmallCaps = 0x0002,
      kFace_Superscript = 0x0004,
      kFace_Subscript = 0x0008,
      kFace_Uppercase = 0x0010,
      kFace_Lowercase = 0x0020,
      /// <summary>
      /// 0x0030 is Uppercase 0x0010 | Lowercase 0x0020. A mask with both case bits set therefore
      /// reads as Titlecase, and a bit test for Uppercase or Lowercase alone also matches
      /// Titlecase.
      /// </summary>
      kFace_Titlecase = 0x0030,
      kFace_WordUnderline = 0x0040,
      kFace_DoubleUnderline = 0x0080,
      /// <summary>
      /// 0x7fff sets bits 0 through 14. That covers every flag above, from 0x0001 up to Extend at
      /// 0x4000; bit 15 (0x8000) is outside it.
      /// </summary>
      kFace_AllStyles = 0x7fff
    }
    /// <summary>
    /// Wraps a native colour handle in the same way as the outer class: each accessor passes ptr
    /// and a fresh fmxcpt to an FM_Color_* entry point.
    /// </summary>
    public class Color
    {
      /// <summary>
      /// Native colour handle from whichever FM_Color constructor built this object. CharacterStyle
      /// reads it directly when passing a colour to its own native calls.
      /// </summary>
      public IntPtr ptr;
      /// <summary>
      /// The two ends of the byte channel range, 255 and 0, usable with the channel setters after a
      /// cast to Byte.
      /// </summary>
      public enum colorChannel
      {
        kColorChannel_ON = 255,
        kColorChannel_OFF = 0
      }
      [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
      [ComVisible(true)]
      public static extern void FM_Color_SetRed(System.IntPtr ptr, Byte r, ref fmxcpt x);
      [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
      [ComVisible(true)]
      public static extern void FM_Color_SetGreen(System.IntPtr ptr, Byte g, ref fmxcpt x);
      [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
      [ComVisible(true)]
      public static extern void FM_Color_SetBlue(System.IntPtr ptr, Byte b, ref fmxcpt x);
      [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
      [ComVisible(true)]
      public static extern void FM_Color_SetAlpha(System.IntPtr ptr, Byte a, ref fmxcpt x);
      [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
      [ComVisible(true)]
      public static extern Byte FM_Color_GetRed(System.IntPtr ptr, ref fmxcpt x);
      [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
      [ComVisible(true)]
      public static extern Byte FM_Color_GetGreen(System.IntPtr ptr, ref fmxcpt x);
      [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
      [ComVisible(true)]
      public static extern Byte FM_Color_GetBlue(System.IntPtr ptr, ref fmxcpt x);
      [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
      [ComVisible(true)]
      public static extern Byte FM_Color_GetAlpha(System.IntPtr ptr, ref fmxcpt x);
      /// <summary>
      /// The *Upsample getters return a UInt16 from the native side, not the Byte that the plain
      /// channel getters return.
      /// </summary>
      [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
      [ComVisible(true)]
      public static extern UInt16 FM_Color_GetRedUpsample(System.IntPtr ptr, ref fmxcpt x);
      [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
      [ComVisible(true)]
      public static extern UInt16 FM_Color_GetGreenUpsample(System.IntPtr ptr, ref fmxcpt x);
      [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
      [ComVisible(true)]
      public static extern UInt16 FM_Color_GetBlueUpsample(System.IntPtr ptr, ref fmxcpt x);
      [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
      [ComVisible(true)]
      public static extern UInt16 FM_Color_GetAlphaUpsample(System.IntPtr ptr, ref fmxcpt x);
      /// <summary>
      /// Unlike every other entry point here, the two colour factories take no fmxcpt argument.
      /// </summary>
      [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
      [ComVisible(true)]
      public static extern System.IntPtr FM_Color_White();
      [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
      [ComVisible(true)]
      public static extern System.IntPtr FM_Color_Black();
      [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
      [ComVisible(true)]
      public static extern System.IntPtr FM_Color_Constructor1(ref fmxcpt x);
      [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
      [ComVisible(true)]
      public static extern System.IntPtr FM_Color_Constructor2(Byte red, Byte green, Byte blue, Byte alpha, ref fmxcpt x);
      [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
      [ComVisible(true)]
      public static extern System.IntPtr FM_Color_Constructor3(System.IntPtr color, ref fmxcpt x);
      /// <summary>
      /// The Byte parameter already limits each channel to 0–255, so the setters pass the value
      /// straight through without a range check.
      /// </summary>
      public void SetRed(Byte r) {
        // x is a fresh fmxcpt that the native side receives by reference. These wrappers return
        // without reading it afterwards.
        fmxcpt x = new fmxcpt();
        FM_Color_SetRed(ptr,r,ref x);
      }
      public void SetGreen(Byte g) {
        fmxcpt x = new fmxcpt();
        FM_Color_SetGreen(ptr,g,ref x);
      }
      public void SetBlue(Byte b) {
        fmxcpt x = new fmxcpt();
        FM_Color_SetBlue(ptr,b,ref x);
      }
      public void SetAlpha(Byte a) {
        fmxcpt x = new fmxcpt();
        FM_Color_SetAlpha(ptr,a,ref x);
      }
      /// <summary>
      /// Channel getters return the native byte as is, in the range 0–255.
      /// </summary>
      public Byte GetRed() {
        fmxcpt x = new fmxcpt();
        return FM_Color_GetRed(ptr,ref x);
      }
      public Byte GetGreen() {
        fmxcpt x = new fmxcpt();
        return FM_Color_GetGreen(ptr,ref x);
      }
      public Byte GetBlue() {
        fmxcpt x = new fmxcpt();
        return FM_Color_GetBlue(ptr,ref x);
      }
      public Byte GetAlpha() {
        fmxcpt x = new fmxcpt();
        return FM_Color_GetAlpha(ptr,ref x);
      }
      /// <summary>
      /// Same pattern as GetRed, but the native call returns a UInt16 rather than a Byte.
      /// </summary>
      public UInt16 GetRedUpsample() {
        fmxcpt x = new fmxcpt();
        return FM_Color_GetRedUpsample(ptr,ref x);
      }
      public UInt16 GetGreenUpsample() {
        fmxcpt x = new fmxcpt();
        return FM_Color_GetGreenUpsample(ptr,ref x);
      }
      public UInt16 GetBlueUpsample() {
        fmxcpt x = new fmxcpt();
        return FM_Color_GetBlueUpsample(ptr,ref x);
      }
      public UInt16 GetAlphaUpsample() {
        fmxcpt x = new fmxcpt();
        return FM_Color_GetAlphaUpsample(ptr,ref x);
      }

      /// <summary>
      /// White and Black wrap the native side's colour through the IntPtr constructor, which gives
      /// each wrapper its own copy.
      /// </summary>
      public static CharacterStyle.Color White() {
        return new CharacterStyle.Color(FM_Color_White());
      }
      public static CharacterStyle.Color Black() {
        return new CharacterStyle.Color(FM_Color_Black());
      }

      /// <summary>
      /// Leaves the initial channel values entirely to FM_Color_Constructor1.
      /// </summary>
      public Color() {
        fmxcpt x = new fmxcpt();
        ptr = FM_Color_Constructor1(ref x);
      }
      /// <summary>
      /// Channels go to the native constructor in red, green, blue, alpha order. For example, new
      /// Color(255, 0, 0, 255) sets red and alpha to kColorChannel_ON and green and blue to
      /// kColorChannel_OFF.
      /// </summary>
      public Color(Byte red, Byte green, Byte blue, Byte alpha) {
        fmxcpt x = new fmxcpt();
        ptr = FM_Color_Constructor2(red,green,blue,alpha,ref x);
      }
      /// <summary>
      /// Unlike CharacterStyle(IntPtr), this passes the given handle to FM_Color_Constructor3 and
      /// stores the handle that call returns, not the argument itself.
      /// </summary>
      public Color(IntPtr color) {
        fmxcpt x = new fmxcpt();
        ptr = FM_Color_Constructor3(color,ref x);
      }
    }
    /// <summary>
    /// Font, size and colour are toggled as a whole, while the face toggles and queries take a
    /// UInt16 flag value built from styleFace.
    /// </summary>
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern void FM_CharacterStyle_EnableFont(System.IntPtr ptr, ref fmxcpt x);
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern void FM_CharacterStyle_EnableFace(System.IntPtr ptr, UInt16 face, ref fmxcpt x);
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern void FM_CharacterStyle_EnableSize(System.IntPtr ptr, ref fmxcpt x);
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern void FM_CharacterStyle_EnableColor(System.IntPtr ptr, ref fmxcpt x);
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern void FM_CharacterStyle_DisableFont(System.IntPtr ptr, ref fmxcpt x);
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern void FM_CharacterStyle_DisableFace(System.IntPtr ptr, UInt16 face, ref fmxcpt x);
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern void FM_CharacterStyle_DisableAllFaces(System.IntPtr ptr, ref fmxcpt x);
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern void FM_CharacterStyle_DisableSize(System.IntPtr ptr, ref fmxcpt x);
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern void FM_CharacterStyle_DisableColor(System.IntPtr ptr, ref fmxcpt x);
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern void FM_CharacterStyle_DisableAll(System.IntPtr ptr, ref fmxcpt x);
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern Boolean FM_CharacterStyle_IsAllDisabled(System.IntPtr ptr, ref fmxcpt x);
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern Boolean FM_CharacterStyle_IsFontEnabled(System.IntPtr ptr, ref fmxcpt x);
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern Boolean FM_CharacterStyle_IsFaceEnabled(System.IntPtr ptr, UInt16 face, ref fmxcpt x);
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern Boolean FM_CharacterStyle_IsAnyFaceEnabled(System.IntPtr ptr, ref fmxcpt x);
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern Boolean FM_CharacterStyle_IsSizeEnabled(System.IntPtr ptr, ref fmxcpt x);
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern Boolean FM_CharacterStyle_IsColorEnabled(System.IntPtr ptr, ref fmxcpt x);
    /// <summary>
    /// Font, face and size can be set or read in one call here; the getter returns all three
    /// through ref parameters.
    /// </summary>
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern void FM_CharacterStyle_SetFontInformation(System.IntPtr ptr, UInt16 font, UInt16 face, UInt16 size, ref fmxcpt x);
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern void FM_CharacterStyle_GetFontInformation(System.IntPtr ptr, ref UInt16 font, ref UInt16 face, ref UInt16 size, ref fmxcpt x);
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern void FM_CharacterStyle_SetFont(System.IntPtr ptr, UInt16 font, ref fmxcpt x);
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern void FM_CharacterStyle_SetFace(System.IntPtr ptr, UInt16 face, ref fmxcpt x);
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern void FM_CharacterStyle_SetSize(System.IntPtr ptr, UInt16 size, ref fmxcpt x);
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern UInt16 FM_CharacterStyle_GetFont(System.IntPtr ptr, ref fmxcpt x);
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern UInt16 FM_CharacterStyle_GetFace(System.IntPtr ptr, ref fmxcpt x);
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern UInt16 FM_CharacterStyle_GetSize(System.IntPtr ptr, ref fmxcpt x);
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern void FM_CharacterStyle_SetColor(System.IntPtr ptr, System.IntPtr color, ref fmxcpt x);
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern System.IntPtr FM_CharacterStyle_GetColor(System.IntPtr ptr, ref fmxcpt x);
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern System.IntPtr FM_CharacterStyle_Constructor1(ref fmxcpt x);
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern System.IntPtr FM_CharacterStyle_Constructor2(UInt16 font, UInt16 face, UInt16 size, System.IntPtr color, ref fmxcpt x);
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern System.IntPtr FM_CharacterStyle_Constructor3(System.IntPtr style, ref fmxcpt x);
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern CharacterStyle FM_CharacterStyle_operatorAS(System.IntPtr ptr, ref CharacterStyle style, ref fmxcpt x);
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern Boolean FM_CharacterStyle_operatorEQ(System.IntPtr ptr, System.IntPtr compareTo, ref fmxcpt x);
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern Boolean FM_CharacterStyle_operatorNE(System.IntPtr ptr, System.IntPtr compareTo, ref fmxcpt x);
    /// <summary>
    /// Used only by the finalizer below.
    /// </summary>
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    [ComVisible(true)]
    public static extern void FM_CharacterStyle_Delete(System.IntPtr ptr, ref fmxcpt x);
    /// <summary>
    /// Obtains a new handle from FM_CharacterStyle_Constructor1 and leaves all initial style values
    /// to the native side.
    /// </summary>
    public CharacterStyle() {
      fmxcpt x = new fmxcpt();
      ptr = FM_CharacterStyle_Constructor1(ref x);
    }
    /// <summary>
    /// Stores p as is, with no native copy. Because the finalizer later passes ptr to
    /// FM_CharacterStyle_Delete, p's lifetime becomes tied to this wrapper.
    /// </summary>
    public CharacterStyle(IntPtr p) {
      ptr = p;
    }
    /// <summary>
    /// Reads color.ptr before the native call, so a null color throws NullReferenceException here.
    /// Face is a styleFace mask cast to UInt16, e.g. 0x0300 for Bold | Italic.
    /// </summary>
    public CharacterStyle(UInt16 font, UInt16 face, UInt16 size, CharacterStyle.Color color) {
      fmxcpt x = new fmxcpt();
      ptr = FM_CharacterStyle_Constructor2(font,face,size,color.ptr,ref x);
    }
    /// <summary>
    /// Passes style.ptr to FM_CharacterStyle_Constructor3 and keeps the handle that call returns
    /// rather than style.ptr. A null style throws NullReferenceException before any native call is
    /// made.
    /// </summary>
    public CharacterStyle(CharacterStyle style) {
      fmxcpt x = new fmxcpt();
      ptr = FM_CharacterStyle_Constructor3(style.ptr,ref x);
    }

    /// <summary>
    /// Equals and GetHashCode keep object's reference identity and never consult the native side
    /// the way == does. Two distinct wrappers that == reports equal still differ under Equals and
    /// in hash-based collections.
    /// </summary>
    public override bool Equals(object obj) {
        return base.Equals(obj);
    }
    public override int GetHashCode() {
        return base.GetHashCode();
    }
    /// <summary>
    /// Returns the default type name; no font, face, size or colour value is included.
    /// </summary>
    public override string ToString() {
        return base.ToString();
    }
    /// <summary>
    /// Each Enable/Disable method forwards ptr to the matching native toggle. The face versions
    /// take the UInt16 mask of styleFace flags to change, e.g. (UInt16)styleFace.kFace_Bold =
    /// 0x0100.
    /// </summary>
    public void EnableFont() {
      fmxcpt x = new fmxcpt();
      FM_CharacterStyle_EnableFont(ptr,ref x);
    }
    public void EnableFace(UInt16 face) {
      fmxcpt x = new fmxcpt();
      FM_CharacterStyle_EnableFace(ptr,face,ref x);
    }
    public void EnableSize() {
      fmxcpt x = new fmxcpt();
      FM_CharacterStyle_EnableSize(ptr,ref x);
    }
    public void EnableColor() {
      fmxcpt x = new fmxcpt();
      FM_CharacterStyle_EnableColor(ptr,ref x);
    }
    public void DisableFont() {
      fmxcpt x = new fmxcpt();
      FM_CharacterStyle_DisableFont(ptr,ref x);
    }
    public void DisableFace(UInt16 face) {
      fmxcpt x = new fmxcpt();
      FM_CharacterStyle_DisableFace(ptr,face,ref x);
    }
    public void DisableAllFaces() {
      fmxcpt x = new fmxcpt();
      FM_CharacterStyle_DisableAllFaces(ptr,ref x);
    }
    public void DisableSize() {
      fmxcpt x = new fmxcpt();
      FM_CharacterStyle_DisableSize(ptr,ref x);
    }
    public void DisableColor() {
      fmxcpt x = new fmxcpt();
      FM_CharacterStyle_DisableColor(ptr,ref x);
    }
    public void DisableAll() {
      fmxcpt x = new fmxcpt();
      FM_CharacterStyle_DisableAll(ptr,ref x);
    }
    /// <summary>
    /// The Is* queries return the native Boolean unchanged, with no caching on the managed side.
    /// </summary>
    public Boolean IsAllDisabled() {
      fmxcpt x = new fmxcpt();
      return FM_CharacterStyle_IsAllDisabled(ptr,ref x);
    }
    public Boolean IsFontEnabled() {
      fmxcpt x = new fmxcpt();
      return FM_CharacterStyle_IsFontEnabled(ptr,ref x);
    }
    public Boolean IsFaceEnabled(UInt16 face) {
      fmxcpt x = new fmxcpt();
      return FM_CharacterStyle_IsFaceEnabled(ptr,face,ref x);
    }
    public Boolean IsAnyFaceEnabled() {
      fmxcpt x = new fmxcpt();
      return FM_CharacterStyle_IsAnyFaceEnabled(ptr,ref x);
    }
    public Boolean IsSizeEnabled() {
      fmxcpt x = new fmxcpt();
      return FM_CharacterStyle_IsSizeEnabled(ptr,ref x);
    }
    public Boolean IsColorEnabled() {
      fmxcpt x = new fmxcpt();
      return FM_CharacterStyle_IsColorEnabled(ptr,ref x);
    }
    /// <summary>
    /// Sets font, face and size in one native call; face takes an ORed styleFace mask cast to
    /// UInt16.
    /// </summary>
    public void SetFontInformation(UInt16 font, UInt16 face, UInt16 size) {
      fmxcpt x = new fmxcpt();
      FM_CharacterStyle_SetFontInformation(ptr,font,face,size,ref x);
    }
    /// <summary>
    /// Fills font, face and size through ref parameters. As C# requires for ref arguments, the
    /// caller must initialise all three variables before passing them.
    /// </summary>
    public void GetFontInformation(ref UInt16 font, ref UInt16 face, ref UInt16 size) {
      fmxcpt x = new fmxcpt();
      FM_CharacterStyle_GetFontInformation(ptr,ref font,ref face,ref size,ref x);
    }
    /// <summary>
    /// Each single-value setter changes one of the three values that SetFontInformation sets
    /// together.
    /// </summary>
    public void SetFont(UInt16 font) {
      fmxcpt x = new fmxcpt();
      FM_CharacterStyle_SetFont(ptr,font,ref x);
    }
    public void SetFace(UInt16 face) {
      fmxcpt x = new fmxcpt();
      FM_CharacterStyle_SetFace(ptr,face,ref x);
    }
    public void SetSize(UInt16 size) {
      fmxcpt x = new fmxcpt();
      FM_CharacterStyle_SetSize(ptr,size,ref x);
    }
    /// <summary>
    /// Returns the native UInt16 unchanged. GetFace gives a flag mask, so test one flag with
    /// (GetFace() &amp; (UInt16)styleFace.kFace_Bold) != 0.
    /// </summary>
    public UInt16 GetFont() {
      fmxcpt x = new fmxcpt();
      return FM_CharacterStyle_GetFont(ptr,ref x);
    }
    public UInt16 GetFace() {
      fmxcpt x = new fmxcpt();
      return FM_CharacterStyle_GetFace(ptr,ref x);
    }
    public UInt16 GetSize() {
      fmxcpt x = new fmxcpt();
      return FM_CharacterStyle_GetSize(ptr,ref x);
    }
    /// <summary>
    /// Hands the colour's native handle to the native side.
    /// </summary>
    public void SetColor(CharacterStyle.Color color) {
      fmxcpt x = new fmxcpt();
      FM_CharacterStyle_SetColor(ptr,color.ptr,ref x);
    }
    /// <summary>
    /// Returns a copy, made by the colour's IntPtr constructor, of the colour the native side gives
    /// back for this style.
    /// </summary>
    public CharacterStyle.Color GetColor() {
      fmxcpt x = new fmxcpt();
      return new CharacterStyle.Color(FM_CharacterStyle_GetColor(ptr,ref x));
    }
    /// <summary>
    /// Equality is decided by the native side from the handles of a and b. A null operand equals
    /// only null.
    /// </summary>
    public static Boolean operator==(CharacterStyle a, CharacterStyle b)
    {
      // The null test uses ReferenceEquals rather than == so it does not recurse into this
      // operator.
      if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
        return ReferenceEquals(a, b);
      fmxcpt x = new fmxcpt();
      return FM_CharacterStyle_operatorEQ(a.ptr,b.ptr,ref x);
    }
    /// <summary>
    /// Answered by its own native call rather than by negating ==, except for a null operand.
    /// </summary>
    public static Boolean operator!=(CharacterStyle a, CharacterStyle b)
    {
      // Uses the same recursion-free null test as ==. Both operands null gives false, and exactly
      // one null gives true.
      if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
        return !ReferenceEquals(a, b);
      fmxcpt x = new fmxcpt();
      return FM_CharacterStyle_operatorNE(a.ptr,b.ptr,ref x);
    }
    /// <summary>
    /// Runs on the finalizer thread when the wrapper is collected. It passes whatever handle ptr
    /// holds at that moment to FM_CharacterStyle_Delete, including a handle adopted through the
    /// IntPtr constructor.
    /// </summary>
    ~CharacterStyle() {
      fmxcpt x = new fmxcpt();
      FM_CharacterStyle_Delete(ptr,ref x);
    }
  }
}
