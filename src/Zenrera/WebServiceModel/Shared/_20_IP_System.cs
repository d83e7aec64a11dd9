/*
 * Three POST request DTOs for LDAP. One sends the full parameters to /ldap, one sends only the
 * bind credentials to /ldap_simple, and one sends the same full set to /ldap/test_credentials.
 * Each declares Result as its return type. The lowercase snake_case property names are the field
 * names ServiceStack binds from the request.
 */
namespace Zenrera.WebServiceModel.Shared
{
  using ServiceStack;
  using Zenrera.Types;

  //<summary>Request for SET LDAP params settings.</summary>
  [Tag("LDAP params")]
  [Route("/api/v1/system/ldap", Verbs = "POST", Summary = "Set LDAP params")]
  public class SetLdapRequest : IReturn<Zenrera.Types.Result>
  {
      public string host { get; set; }

      /// <summary>
      /// Binds as 0 when the field is absent.
      /// </summary>
      public int port { get; set; }

      public string base_dn { get; set; }

      public string user_filter { get; set; }

      public string bind_user { get; set; }

      public string bind_password { get; set; }

      /// <summary>
      /// Binds as false when the field is absent.
      /// </summary>
      public bool secure { get; set; }
  }

  //<summary>Request for SET LDAP simple settings.</summary>
  [Tag("LDAP params")]
  [Route("/api/v1/system/ldap_simple", Verbs = "POST", Summary = "Set LDAP simple")]
  public class SetLdapSimpleRequest : IReturn<Zenrera.Types.Result>
  {
      /// <summary>
      /// Only the bind pair is sent; host, port and filters are absent from this request.
      /// </summary>
      public string bind_password { get; set; }

      public string bind_user { get; set; }
  }

  //<summary>Request for LDAP test credentials.</summary>
  [Tag("LDAP test credentials "), Route("/api/v1/system/ldap/test_credentials", Verbs = "POST", Summary = "Test ldap credentials ")]
  public class GetLdapTestCredentialsRequest : IReturn<Zenrera.Types.Result>
  {
      /// <summary>
      /// Mirrors SetLdapRequest field for field, so a change to one set of parameters should be
      /// made in both.
      /// </summary>
      public string host { get; set; }

      public int port { get; set; }

      public string base_dn { get; set; }

      public string user_filter { get; set; }

      public string bind_user { get; set; }

      public string bind_password { get; set; }

      public bool secure { get; set; }
  }
}
