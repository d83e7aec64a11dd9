namespace Zenrera.Types
{
    /// <summary>
    /// Value of a unit operation's <see cref="Result"/>: zero and below are successes, positive
    /// values failures. The client names no value but Success.
    /// </summary>
    public enum ResultValue
    {
        Success = 0
    }
}
