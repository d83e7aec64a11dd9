namespace SV2.Device.Interface
{
    /// <summary>
    /// Failures of the pipeline controller's own link steps, numbered after the values of
    /// ResultValue so that, cast to it, they read as failures of their own.
    /// </summary>
    internal enum ResultCode
    {
        NotFound = 1001,
        XmslModuleHandleMissing = 1002,
        NoFreePortFound = 1003,
        InvalidModuleType = 1004,
        InvalidArguments = 1005
    }
}
