namespace SV2.Types
{
    /// <summary>
    /// What the user asks a startable module (capture, streamer, recorder) to do.
    /// </summary>
    public enum UserAction
    {
        Undefined = 0,
        Start = 1,
        Stop = 2,
        ButtonTriggered = 3,
        EventMessageIDTriggered = 4
    }
}
