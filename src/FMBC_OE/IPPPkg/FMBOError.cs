using System;

namespace FMBC_OE.IPPPkg
{
    /// <summary>
    /// One error as the plug-in reports it: SetError writes ToString() into the status text that
    /// PCQO_SGetStatus returns.
    /// </summary>
    public class FMBOError
    {
        public string Message { get; set; }
        public string Source { get; set; }
        public string Type { get; set; }
        public int Code { get; set; }

        public FMBOError(string message, string source, string type, int code)
        {
            Message = message;
            Source = source;
            Type = type;
            Code = code;
        }

        public override string ToString()
        {
            return string.Format("{0} {1}: {2} ({3})", Type, Code, Message, Source);
        }
    }
}
