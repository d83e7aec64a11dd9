namespace SV2.Types
{
    /// <summary>
    /// What the unit does when power comes back.
    /// </summary>
    public enum PowerRecoveryPolicy
    {
        NotSet = 0,
        StayAtPowerLoss = 1,
        AlwaysOn = 2,
        LastState = 3
    }
}
