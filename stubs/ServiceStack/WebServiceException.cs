// Stand-in for the ServiceStack framework (client side): the error a service client throws when
// the service answers with an HTTP error status.
namespace ServiceStack
{
    public class WebServiceException : Exception
    {
        public WebServiceException(int statusCode, string statusDescription, ResponseStatus responseStatus)
            : base(responseStatus?.Message ?? statusDescription)
        {
            StatusCode = statusCode;
            StatusDescription = statusDescription;
            ResponseStatus = responseStatus;
        }

        /// <summary>The HTTP status code, e.g. 401.</summary>
        public int StatusCode { get; }

        /// <summary>The HTTP status text (reason phrase) the service sent.</summary>
        public string StatusDescription { get; }

        /// <summary>The error description in the response body; null when the body had none.</summary>
        public ResponseStatus ResponseStatus { get; }

        /// <summary>The message of the body's error description, else the status text.</summary>
        public string ErrorMessage => ResponseStatus?.Message ?? StatusDescription;
    }
}
