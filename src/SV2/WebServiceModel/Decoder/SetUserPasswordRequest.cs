using ServiceStack;
using SV2.Types;

namespace SV2.WebServiceModel.Decoder
{
    /// <summary>
    ///     Sets the password of a user.
    /// </summary>
    [Route("/api/users/password", "POST", Summary = "Sets the password of a user.")]
    [Tag("User management")]
    public class SetUserPasswordRequest : IReturn<Result>
    {
        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
