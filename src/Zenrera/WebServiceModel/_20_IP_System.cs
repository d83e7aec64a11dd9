namespace Zenrera.WebServiceModel
{
  using ServiceStack;
  using Zenrera.Types;

  //<summary>Request for device system status info settings.</summary>
  [Tag("system status"), Route("/api/v1/system/status", Verbs = "GET", Summary = "Get the system status info.")]
  public class GetSystemStatusRequest : IReturn<SystemStatus>
  {
  }

  //<summary>Request for device user info.</summary>
  [Tag("Generic context"), Route("/api/v1/system/user", Verbs = "GET", Summary = "Get the system user info.")]
  public class GetUserInfoRequest : IReturn<UserInfo>
  {
  }

  //<summary>Request to change the user password on the device.</summary>
  [Tag("User management"), Route("/api/v1/system/user", Verbs = "POST", Summary = "Request to change the user password on the device.")]
  public class SetUserPasswordRequest : IReturn<Result>
  {
    /// <summary>
    /// The POST on /api/v1/system/user uses the same path as the GET user-info request. The two are
    /// told apart only by the verb.
    /// </summary>
    public string User { get; set; }			//<summary>User name.</summary>
    /// <summary>
    /// Sent as plain text in the request body. Any protection depends on the transport used.
    /// </summary>
    public string Password { get; set; }		//<summary>Password.</summary>
  }

  //<summary>Response to the XVC get system user info request.</summary>
  [Api(Description = "Response to the XVC get system user info request.")]
  public class GetUserInfoRequestResponse
  {
    	///<summary>Result of the operation.</summary>
		[ApiMember(Name="Result", Description="Result of the operation.", IsRequired=true)]
      public Zenrera.Types.Result Result { get; set; }
	
    	///<summary>authentication.</summary>
		[ApiMember(Name="authentication", Description="authentication.", IsRequired=true)]
      public string Authentication { get; set; }
	
    	///<summary>User Name.</summary>
		[ApiMember(Name="user", Description="User Name.", IsRequired=true)]
      public string User { get; set; }
	
    	///<summary>Password.</summary>
		[ApiMember(Name="password", Description="Password.", IsRequired=true)]
      public string Password { get; set; }
	
  }

  //<summary>Request for device system ssdp info.</summary>
  [Tag("Generic context"), Route("/api/v1/system/ssdp", Verbs = "GET", Summary = "Get the ssdp info.")]
  public class GetSystemSsdpInfoRequest : IReturn<SsdpInfo>
  {
  }

  //<summary>Request for GET LDAP params settings.</summary>
  [Tag("LDAP"), Route("/api/v1/system/ldap", Verbs = "GET", Summary = "Get LDAP params")]
  public class GetLdapRequest : IReturn<Ldap>
  {
  }

  //<summary>Request for GET LDAP login.</summary>
  [Tag("LDAP login"), Route("/api/v1/system/ldap/login", Verbs = "POST", Summary = "Get login info.")]
  public class SendLoginRequest : IReturn<LdapLogin>
  {
    /// <summary>
    /// Both the ApiMember Name and the property name are lowercase, so the wire names are "user"
    /// and "password".
    /// </summary>
    [ApiMember(Name = "user", Description = "User name for authentication.", IsRequired = true)]
    public string user { get; set; }	  //<summary>user.</summary>
	
    [ApiMember(Name = "password", Description = "Password for authentication.", IsRequired = true)]
    public string password { get; set; }	//<summary>password.</summary>
  }
}
