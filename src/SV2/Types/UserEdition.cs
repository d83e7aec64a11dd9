using System.Runtime.Serialization;
using ServiceStack;

namespace SV2.Types
{
    /// <summary>
    /// Defines the request to the edit a new user's information.
    /// </summary>
    [System.Serializable]
    [DataContract]
    [Api("User Credentials changes information.")]
    public class UserEdition
    {
        /// <summary>
        /// A new request always starts with a non-null User, so callers can fill in its credential
        /// fields directly without creating one first.
        /// </summary>
        public UserEdition()
        {
            // User is marked required in the API description, so a request built here carries a
            // User even when only Password and OverwritePassword are set.
            User = new User();
        }

        /// <summary>
        /// The user's credentials.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "User", Description = "User credentials.", IsRequired = true, DataType = "model")]
        public User User { get; set; }

        /// <summary>
        /// The password assigned to this user.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Password", Description = "User password.")]
        public string Password { get; set; }

        /// <summary>
        /// Boolean value indicating whether or not the password provided can overwrite the current password of the user.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "OverwritePassword", Description = "Boolean value indicating whether or not the password must be replaced.")]
        public bool OverwritePassword { get; set; }
    }
}
