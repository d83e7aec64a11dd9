namespace Zenrera.WebServiceModel
{
	using global::ServiceStack;
	using Zenrera.Types;

	//<summary>Request for GET Device Information.</summary>
	[Tag("Generic context"), Route("/api/v1/device/info", Verbs = "GET", Summary = "Get the device info.")]
	public class GetDeviceInfoRequest : IReturn<DeviceInfo>
	{
	}
}
