namespace SV2.Types
{
    /// <summary>
    /// Ranges of result values with a shared meaning. AutomaticProcessing is below zero: what the
    /// unit did on its own to recover counts as a success, not an error.
    /// </summary>
    public enum ResultErrorCodeRanges
    {
        AutomaticProcessing = -1000
    }
}
