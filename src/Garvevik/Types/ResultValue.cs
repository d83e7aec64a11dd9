namespace Garvevik.Types
{
    /// <summary>
    /// Outcome of a device operation. Success is the zero value, so a result read from the wire
    /// without a value counts as a success.
    /// </summary>
    public enum ResultValue
    {
        Success,
        Error,
        Failure,
        WebServiceCallFailed,
        OperationFailed,
        OperationInvalid
    }
}
