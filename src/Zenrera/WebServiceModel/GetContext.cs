namespace Zenrera.WebServiceModel
{
	using global::ServiceStack;
	using Zenrera.Types;

	//<summary>Request for GET device context info.</summary>
	[Tag("stream status"), Route("/api/v1/system/context", Verbs = "GET", Summary = "Get the device context info.")]
	public class GetContext : IReturn<Context>
	{
	}
}
