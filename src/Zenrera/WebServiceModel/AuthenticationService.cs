namespace Zenrera.WebServiceModel
{
	using ServiceStack;
	using Zenrera.Types;


 	//<summary>Request for GET Authentication method.</summary>
	[Tag("LDAP authentication"), Route("/api/v1/system/auth_method", Verbs = "GET", Summary = "Get authentication method")]
	public class GetAuthenticationMethodRequest : IReturn<AuthenticationMethod>
	{
	}

	
 	//<summary>Request to change the authentication method on the device.</summary>
	[Tag("Login authentication management"), Route("/api/v1/system/auth_method", Verbs = "POST", Summary = "Request to change the authentication method on the device.")]
	public class SetAuthenticationMethodRequest : IReturn<Result>
	{
		/// <summary>
		/// Free-form string with no allowed values declared here. It is sent in the field
		/// auth_method, the same name the GET response uses.
		/// </summary>
		public string auth_method { get; set; }
	}
 }
