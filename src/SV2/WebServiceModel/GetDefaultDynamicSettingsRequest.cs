/*
 * Declares a parameterless GET request answered directly with a DynamicSettings object.
 */
using ServiceStack;
using SV2.Types;

namespace SV2.WebServiceModel
{
    [Route("/api/context/dynamicsettings/default", "GET")]
    public class GetDefaultDynamicSettingsRequest : IReturn<DynamicSettings>
    {
    }
}
