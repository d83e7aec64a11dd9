namespace Utilities.Internal.Shared
{
    /// <summary>
    /// What <see cref="ADPasswordReplacement.Validate"/> concludes from a plain text and a stored hash.
    /// </summary>
    internal enum ADPasswordReplacementValidationResult
    {
        Success,
        Failure,
        UnsupportedData
    }
}
