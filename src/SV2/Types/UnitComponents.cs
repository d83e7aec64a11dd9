using System;

namespace SV2.Types
{
    /// <summary>
    /// Physical components of a unit.
    /// </summary>
    [Flags]
    public enum UnitComponents
    {
    }
}
