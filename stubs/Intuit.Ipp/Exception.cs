// Stand-in for the QuickBooks Online SDK's exceptions (see README): what the company's data
// service sends back when it refuses a request - an error code and the errors it found.
using System.Collections.Generic;

namespace Intuit.Ipp.Exception
{
    /// <summary>One error the service found: its code, what it means and the element it concerns.</summary>
    public class IdsError
    {
        public string Message { get; set; }
        public string Detail { get; set; }
        public string Element { get; set; }
        public string ErrorCode { get; set; }
        public string Source { get; set; }
        public IdsError InnerException { get; set; }

        public IdsError() { }

        public IdsError(string message, string errorCode, string element, string detail)
        {
            Message = message;
            ErrorCode = errorCode;
            Element = element;
            Detail = detail;
            Source = "Intuit.Ipp";
        }
    }

    /// <summary>An error as the service's fault lists it (the kind the service itself raises).</summary>
    public class ServiceError : IdsError
    {
        public ServiceError(string message, string errorCode, string element, string detail)
            : base(message, errorCode, element, detail) { }
    }

    /// <summary>A refused request: the service's error code and the errors it listed.</summary>
    public class IdsException : System.Exception
    {
        public string ErrorCode { get; private set; }
        public List<IdsError> InnerExceptions { get; private set; }

        public IdsException(string message) : this(message, null, null, null) { }

        public IdsException(string message, string errorCode, List<IdsError> innerExceptions, System.Exception innerException)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
            InnerExceptions = innerExceptions ?? new List<IdsError>();
            Source = "Intuit.Ipp";
        }
    }

    /// <summary>A request the service refused because of what it held (a field, a name, a reference, a SyncToken).</summary>
    public class ValidationException : IdsException
    {
        public ValidationException(string message, string errorCode, List<IdsError> innerExceptions)
            : base(message, errorCode, innerExceptions, null) { }
    }
}
