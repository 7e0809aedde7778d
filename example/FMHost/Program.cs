// Plays FileMaker Pro for the plug-in, and no more: loads it, initialises it, asks its name, then
// evaluates one calculation a line, in the host's syntax, from the file given or standard input:
//     PCQO_Version
//     PCQO_RqNew( "Create" ; "Customer" )
// Arguments are text in double quotes (\" and \\ inside) or plain numbers, separated by ";".
// Lines that are empty or start with "//" are skipped. At the end it shuts the plug-in down.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using FMBC_OE;
using static HostApi;

static class Program
{
    static readonly IntPtr locale = FM_Locale_Constructor1(kType_System, ref x);

    static int Main(string[] args)
    {
        TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;

        var call = new FM_ExternCallPtr { extnVersion = 57, whichCall = 0 };   // init
        CSFMWrapper.FMwrapperEntryPt(ref call);
        Console.WriteLine("init: " + call.result.ToInt64());

        IntPtr nameBuffer = Marshal.AllocHGlobal(512);                          // get string 128
        Marshal.Copy(new byte[512], 0, nameBuffer, 512);
        call = new FM_ExternCallPtr { whichCall = 7, param1 = 128, param3 = 255, result = nameBuffer };
        CSFMWrapper.FMwrapperEntryPt(ref call);
        Console.WriteLine("plug-in: " + Marshal.PtrToStringUni(nameBuffer));

        string line;
        while ((line = input.ReadLine()) != null)
        {
            line = line.Trim();
            if (line == "" || line.StartsWith("//"))
                continue;
            Console.WriteLine(line);
            Console.WriteLine("  = " + Evaluate(line));
        }

        call = new FM_ExternCallPtr { whichCall = 4 };                          // shutdown
        CSFMWrapper.FMwrapperEntryPt(ref call);
        Console.WriteLine("shutdown");
        return 0;
    }

    static unsafe string Evaluate(string line)
    {
        int open = line.IndexOf('(');
        string name = (open < 0 ? line : line.Substring(0, open)).Trim();
        List<string[]> arguments;
        try { arguments = open < 0 ? new List<string[]>() : ParseArguments(line.Substring(open + 1)); }
        catch (FormatException e) { return "(host) " + e.Message; }

        if (FM_Host_FindFunction(name, out IntPtr function, out short min, out short max, out ushort id, null, 0) == 0)
            return "(host) no function named " + name;
        if (arguments.Count < min || arguments.Count > max)
            return string.Format("(host) {0} takes {1} to {2} arguments, not {3}", name, min, max, arguments.Count);

        IntPtr parameters = FM_DataVect_Constructor1(ref x);
        foreach (string[] a in arguments)
        {
            IntPtr data = FM_Data_Constructor1(ref x);
            FM_Data_SetAsText(data, NewText(a[1]), locale, a[0] == "number" ? kDTNumber : kDTText, ref x);
            FM_DataVect_PushBack(parameters, data, ref x);
        }
        IntPtr result = FM_Data_Constructor1(ref x);
        // The registered function, called through its pointer as the host calls it (no ExprEnv here).
        var f = (delegate* unmanaged[Cdecl]<short, IntPtr, IntPtr, IntPtr, int>)function;
        f((short)id, IntPtr.Zero, parameters, result);
        return TextOf(FM_Data_GetAsText(result, ref x));
    }

    // "a" ; 12 ; "b\"c" )  ->  (text a), (number 12), (text b"c)
    static List<string[]> ParseArguments(string s)
    {
        var list = new List<string[]>();
        int i = 0;
        while (true)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
            if (i < s.Length && s[i] == ')' && list.Count == 0) break;
            if (i < s.Length && s[i] == '"')
            {
                var sb = new StringBuilder();
                for (i++; i < s.Length && s[i] != '"'; i++)
                    sb.Append(s[i] == '\\' && i + 1 < s.Length ? s[++i] : s[i]);
                if (i++ >= s.Length) throw new FormatException("unclosed text");
                list.Add(new[] { "text", sb.ToString() });
            }
            else
            {
                int start = i;
                while (i < s.Length && s[i] != ';' && s[i] != ')') i++;
                string token = s.Substring(start, i - start).Trim();
                if (!double.TryParse(token, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _))
                    throw new FormatException("not text in quotes nor a number: " + token);
                list.Add(new[] { "number", token });
            }
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
            if (i < s.Length && s[i] == ';') { i++; continue; }
            if (i < s.Length && s[i] == ')') break;
            throw new FormatException("expected ; or )");
        }
        return list;
    }
}
