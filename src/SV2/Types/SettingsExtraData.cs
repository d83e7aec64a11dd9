using System.Collections.Generic;

namespace SV2.Types
{
    /// <summary>
    /// What travels with new settings outside them: the stream credentials, by stream location.
    /// </summary>
    public class SettingsExtraData
    {
        public Dictionary<string, Credentials> StreamCredentials { get; set; }
    }
}
