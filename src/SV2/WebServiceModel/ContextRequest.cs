using ServiceStack;
using SV2.Types;

namespace SV2.WebServiceModel
{
    /// <summary>
    /// Reads the unit's context. Each mark is the one the caller got with its last context (0 when
    /// it has none): a section whose mark has not moved since comes back empty, unless the boot
    /// mark differs.
    /// </summary>
    [Route("/api/context", "GET")]
    public class ContextRequest : IReturn<ContextResponse>
    {
        public long BootMark { get; set; }
        public long InfoMark { get; set; }
        public long SettingsMark { get; set; }
        public long DynamicSettingsMark { get; set; }
        public long StatisticsMark { get; set; }
        public long LogMark { get; set; }
    }

    public class ContextResponse
    {
        public Context Context { get; set; }
    }
}
