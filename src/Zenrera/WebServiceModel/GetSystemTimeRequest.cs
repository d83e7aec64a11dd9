namespace Zenrera.WebServiceModel
{
	using global::ServiceStack;
	using Zenrera.Types;


	//<summary>Request for GET device Time and Date.</summary>
	[Tag("Time and Date"), Route("/api/v1/system/time", Verbs = "GET", Summary = "Get device Time and Date.")]
	public class GetSystemTimeRequest : IReturn<TimeSettings>
	{
	}
}
