using Newtonsoft.Json;

namespace SolvitraPanopto.Configure
{
    /// <summary>
    /// Configuration of the unit's Panopto remote recorder, exchanged as JSON on
    /// /api/panopto/public/configure.
    /// </summary>
    public class PanoptoConfiguration
    {
        public string ServerUrl { get; set; }
        public string RecorderName { get; set; }
        public string UserName { get; set; }

        public static PanoptoConfiguration Deserialize(string json)
        {
            return JsonConvert.DeserializeObject<PanoptoConfiguration>(json);
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
