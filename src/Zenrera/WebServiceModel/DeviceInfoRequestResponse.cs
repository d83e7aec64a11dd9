/*
 * Response shape pairing an operation Result with the device's vendor, model, submodel, serial
 * number, hardware revision and MAC strings. It has no behavior. The ApiMember attributes only
 * mark every member as required in the API description.
 */
namespace Zenrera.WebServiceModel
{
	using ServiceStack;
	using Zenrera.Types;

	/// <summary>
	/// No interfaces or equality overrides are declared, so instances compare by reference.
	/// </summary>
	[Api(Description = "Response to the XVC device info request.")]
	public class DeviceInfoRequestResponse
	{
		/// <summary>Result of the operation.</summary>
		[ApiMember(Name = "Result", Description = "Result of the operation.", IsRequired = true)]
		public Zenrera.Types.Result Result { get; set; }

		/// <summary>Device Vendor.</summary>
		[ApiMember(Name = "Vendor", Description = "Device Vendor.", IsRequired = true)]
		public string Vendor { get; set; }

		/// <summary>Device Model.</summary>
		[ApiMember(Name = "Model", Description = "Device Model.", IsRequired = true)]
		public string Model { get; set; }

		/// <summary>Device Submodel.</summary>
		[ApiMember(Name = "Submodel", Description = "Device Submodel.", IsRequired = true)]
		public string Submodel { get; set; }

		/// <summary>Serialnumber.</summary>
		[ApiMember(Name = "Serialnumber", Description = "Serialnumber.", IsRequired = true)]
		public string Serialnumber { get; set; }

		/// <summary>Hwrev</summary>
		[ApiMember(Name = "Hwrev", Description = "Hwrev", IsRequired = true)]
		public string Hwrev { get; set; }

		/// <summary>Device mac.</summary>
		[ApiMember(Name = "Mac", Description = "Device mac.", IsRequired = true)]
		public string Mac { get; set; }
	}	
}
