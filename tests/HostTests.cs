using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using FMBC_OE;
using static HostApi;
using Xunit;

/// <summary>
/// Loads the plug-in the way FileMaker Pro does (FMwrapperEntryPt init), once for the class: init
/// shows the ten-second splash while the plug-in is not registered. Shuts it down at the end.
/// </summary>
public sealed class PluginHostFixture : IDisposable
{
    public int InitResult { get; private set; }
    public bool Loaded { get; private set; }

    public PluginHostFixture() { Init(); }

    public void Init()
    {
        var call = new FM_ExternCallPtr { extnVersion = 57, whichCall = 0 };
        CSFMWrapper.FMwrapperEntryPt(ref call);
        InitResult = (int)call.result;
        Loaded = true;
    }

    public void Shutdown()
    {
        var call = new FM_ExternCallPtr { whichCall = 4 };
        CSFMWrapper.FMwrapperEntryPt(ref call);
        Loaded = false;
    }

    public void Dispose()
    {
        if (Loaded)
            Shutdown();
    }
}

/// <summary>
/// The host's side of the jobs: load and unload, the plug-in's own functions, the licence gate,
/// and PCQO_SFormatString's formatting on host Data. Functions are called as the host calls them:
/// looked up by name in the FMWrapper stand-in's registry, the registered pointer called with a
/// DataVect of arguments and a result Data. Unregistered here, as on any machine without a
/// licence certificate, so every gated function answers !!ERROR!!.
/// </summary>
[Collection("WebServices")]
public class HostTests : IClassFixture<PluginHostFixture>
{
    [DllImport("FMWrapper.dll", CallingConvention = CallingConvention.Cdecl)] static extern int FM_Host_FunctionCount();

    private const string Version = "1.0.1.4";
    private const string NotRegistered = "Please register this plug-in before using.";

    // Name, id, min and max arguments: Do_PluginInit's 22 and PCQO_SFormatString.
    public static readonly object[][] Registered =
    {
        new object[] { "PCQO_Version", 150, 0, 1 },
        new object[] { "PCQO_SGetStatus", 151, 0, 1 },
        new object[] { "PCQO_GetOperatingMode", 152, 0, 0 },
        new object[] { "PCQO_Register", 153, 4, 4 },
        new object[] { "PCQO_BeginSession", 180, 0, 1 },
        new object[] { "PCQO_Authorize", 181, 1, 1 },
        new object[] { "PCQO_EndSession", 182, 0, 0 },
        new object[] { "PCQO_RqNew", 183, 2, 2 },
        new object[] { "PCQO_RqSetFieldValue", 184, 2, 2 },
        new object[] { "PCQO_RqAddRelatedRecord", 185, 1, 1 },
        new object[] { "PCQO_RqCloseRelatedRecord", 186, 0, 0 },
        new object[] { "PCQO_RqExecute", 187, 0, 0 },
        new object[] { "PCQO_RsOpenFirstRecord", 189, 0, 0 },
        new object[] { "PCQO_RsOpenNextRecord", 190, 0, 0 },
        new object[] { "PCQO_RsGetFieldValue", 191, 1, 1 },
        new object[] { "PCQO_RsOpenFirstRelatedRecord", 192, 1, 1 },
        new object[] { "PCQO_RsOpenNextRelatedRecord", 193, 0, 0 },
        new object[] { "PCQO_RsCloseRelatedRecord", 194, 0, 0 },
        new object[] { "PCQO_SCountEntities", 195, 1, 1 },
        new object[] { "PCQO_SGetXML", 196, 1, 1 },
        new object[] { "PCQO_SSaveSessionInfo", 197, 0, 0 },
        new object[] { "PCQO_SLoadSessionInfo", 198, 1, 1 },
        new object[] { "PCQO_SFormatString", 199, 2, 2 },
    };

    private readonly PluginHostFixture host;

    public HostTests(PluginHostFixture host)
    {
        this.host = host;
        if (!host.Loaded)
            host.Init();
    }

    [Fact]
    public void Init_ReturnsItsResult_AndRegistersEveryFunctionUnderItsName()
    {
        Assert.Equal(53, host.InitResult);
        Assert.Equal(Registered.Length, FM_Host_FunctionCount());
        foreach (object[] f in Registered)
        {
            var prototype = new StringBuilder(256);
            Assert.True(1 == FM_Host_FindFunction((string)f[0], out IntPtr function, out short min, out short max, out ushort id, prototype, prototype.Capacity), (string)f[0]);
            Assert.NotEqual(IntPtr.Zero, function);
            Assert.Equal((int)f[1], id);
            Assert.Equal((int)f[2], min);
            Assert.Equal((int)f[3], max);
            // The prototype names the function and lists as many parameters as it may take.
            string p = prototype.ToString();
            Assert.StartsWith((string)f[0], p);
            int parameters = p.Contains("(") ? p.Split(';').Length : 0;
            Assert.Equal((int)f[3], parameters);
        }
    }

    [Fact]
    public void GetString_GivesThePluginsNameAndOptions()
    {
        Assert.Equal("FM Books Connector Online", GetString(128));
        Assert.StartsWith("PCQO1", GetString(131));
    }

    [Fact]
    public void Shutdown_UnregistersEveryFunction_AndInitRegistersThemAgain()
    {
        host.Shutdown();
        Assert.Equal(0, FM_Host_FunctionCount());
        foreach (object[] f in Registered)
            Assert.Equal(0, FM_Host_FindFunction((string)f[0], out _, out _, out _, out _, null, 0));

        host.Init();
        Assert.Equal(53, host.InitResult);
        Assert.Equal(Registered.Length, FM_Host_FunctionCount());
    }

    [Fact]
    public void Version_NoArgumentAndShortGiveTheNumber_OtherTextTheFullName()
    {
        Assert.Equal(Version, Call("PCQO_Version"));
        Assert.Equal(Version, Call("PCQO_Version", "short"));
        Assert.Equal("FM Books Connector Online " + Version, Call("PCQO_Version", "full"));
    }

    [Fact]
    public void GetOperatingMode_IsUnregistered()
    {
        Assert.Equal("UNREGISTERED", Call("PCQO_GetOperatingMode"));
    }

    [Fact]
    public void Register_IsRefusedByTheRegistrationServer()
    {
        string answer = Call("PCQO_Register", WebServicesFixture.Server, WebServicesFixture.Port.ToString(), "/register", "FO1-1234-5678");
        Assert.StartsWith("-10 ", answer);
        Assert.Contains("refused", answer);
        Assert.Equal("UNREGISTERED", Call("PCQO_GetOperatingMode"));
    }

    [Fact]
    public void Register_WithThreeArguments_IsRefusedByThePluginsOwnCheck()
    {
        // The host would refuse this call; the plug-in checks the count again itself.
        Assert.Equal("!!ERROR!!", CallUnchecked("PCQO_Register", "127.0.0.1", "18765", "/register"));
        Assert.Equal("Invalid number of parameters", Call("PCQO_SGetStatus"));
    }

    [Theory]
    [InlineData("PCQO_BeginSession")]
    [InlineData("PCQO_RqNew", "Create", "Customer")]
    [InlineData("PCQO_SSaveSessionInfo")]
    [InlineData("PCQO_SFormatString", "12", "AMTTYPE")]
    [InlineData("PCQO_SCountEntities", "Customer")]
    public void GatedFunction_AnswersError_AndSGetStatusSaysWhy(string name, params string[] args)
    {
        Assert.Equal("!!ERROR!!", Call(name, args));
        Assert.Equal(NotRegistered, Call("PCQO_SGetStatus"));
    }

    [Fact]
    public void SLoadSessionInfo_EmptyString_MeetsTheLicenceGateFirst()
    {
        // Its own "No session information is specified" check comes after the licence check.
        Assert.Equal("!!ERROR!!", Call("PCQO_SLoadSessionInfo", ""));
        Assert.Equal(NotRegistered, Call("PCQO_SGetStatus"));
    }

    [Theory]
    [InlineData("AMTTYPE", "12", kDTText, "12.00")]
    [InlineData("AMTTYPE", "12.5", kDTText, "12.50")]
    [InlineData("AMTTYPE", "12.", kDTText, "12.00")]
    [InlineData("FLOATTYPE", "2.123456", kDTText, "2.12346")]
    [InlineData("DATETYPE", "3/5/2021", kDTText, "2021-3-5")]
    [InlineData("DATETIMETYPE", "3/5/2021 9:04:07", kDTText, "2021-3-5T9:4:7")]
    [InlineData("INTTYPE", "42", kDTText, "42")]
    [InlineData("INTTYPE", "99999999999", kDTText, "!!ERROR!!")]
    [InlineData("INTTYPE", "-99999999999", kDTNumber, "!!ERROR!!")]
    [InlineData("QUANTYPE", "2.1234567", kDTText, "2.12346")]
    [InlineData("BOOLTYPE", "1", kDTText, "true")]
    [InlineData("STRTYPE", "Café Noir, O'Neill & Sons", kDTText, "Café Noir, O'Neill & Sons")]
    [InlineData("NOSUCHTYPE", "as it is", kDTText, "as it is")]
    public void SFormatString_FormatsHostData(string format, string value, int nativeType, string expected)
    {
        // PCQO_SFormatString's work, behind the licence gate: QBFuncs.FormatInputString on the
        // argument Data the host hands over.
        fmx.Data data = new fmx.Data(NewData(value, nativeType));
        Assert.Equal(expected, CSFMWrapper.qbFuncs.FormatInputString(format, ref data));
    }

    [Fact]
    public void SetAsText_WithoutAText_AnswersAFailedStatus()
    {
        // Every function hands its answer to the host through SetAsText; a failure there must not
        // read as the success status 0.
        fmx.Data data = new fmx.Data(FM_Data_Constructor1(ref x));
        Assert.NotEqual(0, data.SetAsText(null, new fmx.Locale(fmx.Locale.localeType.kType_System)));
    }

    // ---- the host's part ----

    private static string GetString(byte which)
    {
        IntPtr buffer = Marshal.AllocHGlobal(512);
        try
        {
            Marshal.Copy(new byte[512], 0, buffer, 512);
            var call = new FM_ExternCallPtr { whichCall = 7, param1 = which, param3 = 255, result = buffer };
            CSFMWrapper.FMwrapperEntryPt(ref call);
            return Marshal.PtrToStringUni(buffer);
        }
        finally { Marshal.FreeHGlobal(buffer); }
    }

    /// <summary>Calls a registered function as the host does, arguments counted first.</summary>
    private static string Call(string name, params string[] args)
    {
        Assert.True(1 == FM_Host_FindFunction(name, out _, out short min, out short max, out _, null, 0), name + " is not registered");
        Assert.InRange(args.Length, min, max);
        return CallUnchecked(name, args);
    }

    private static unsafe string CallUnchecked(string name, params string[] args)
    {
        Assert.True(1 == FM_Host_FindFunction(name, out IntPtr function, out _, out _, out ushort id, null, 0), name + " is not registered");
        IntPtr parameters = FM_DataVect_Constructor1(ref x);
        foreach (string a in args)
            FM_DataVect_PushBack(parameters, NewData(a, kDTText), ref x);
        IntPtr result = FM_Data_Constructor1(ref x);
        // Through the registered pointer, as the host calls it (no ExprEnv here).
        var f = (delegate* unmanaged[Cdecl]<short, IntPtr, IntPtr, IntPtr, int>)function;
        Assert.Equal(0, f((short)id, IntPtr.Zero, parameters, result));
        return TextOf(FM_Data_GetAsText(result, ref x));
    }

    private static IntPtr NewData(string value, int nativeType)
    {
        IntPtr data = FM_Data_Constructor1(ref x);
        FM_Data_SetAsText(data, NewText(value), FM_Locale_Constructor1(kType_System, ref x), nativeType, ref x);
        return data;
    }
}
