namespace SV2.Types
{
    using ServiceStack;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// Container class for SV2.Types.User object.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "User defintion and identification.")]
    public class User
    {
        #region User Class Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="User" /> class.
        /// Non-parameterized constructor.
        /// </summary>
        public User()
        {
            // Leaves Name and Permissions non-null. Equals and GetHashCode call members on both
            // without null checks.
            this.Name = string.Empty;
            this.Permissions = new List<UserPermissions>();
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the User name.
        /// The user name.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Name", Description = "The user name.", IsRequired = true)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is admin.
        /// True if the user has the role Admin
        /// </summary>
        [DataMember]
        [ApiMember(Name = "IsAdmin", Description = "Boolean value indicating whether or not the user has the Admin role.", IsRequired = true)]
        public bool IsAdmin { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is default admin.
        /// True if the user has the role Default Admin.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "IsDefaultAdmin", Description = "Boolean value indicating whether or not the user has the Default Admin role.", IsRequired = true)]
        public bool IsDefaultAdmin { get; set; }

        /// <summary>
        /// Gets or sets the permissions.
        /// List of permissions for this user.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Permissions", Description = "List of permissions for this user.", IsRequired = true, AllowMultiple = true)]
        [ApiAllowableValues("Permissions", typeof(UserPermissions))]
        public List<UserPermissions> Permissions { get; set; }
        #endregion

        #region Instance Methods
        #region Overloaded operators == and !=

        /// <summary>
        /// Performs the == == Comparison operation between two objects of type User.
        /// </summary>
        /// <param name="left">The left hand side operand.</param>
        /// <param name="right">The right hand side operand.</param>
        /// <returns>The result boolean value of the == operation.</returns>
        public static bool operator ==(User left, User right)
        {
            // Check to see if left is null, then check if both sides are
            // null using ReferenceEquals, and then if one but not both are null.
            if (ReferenceEquals(left, right))
            {
                // Both-null and same-instance cases end here by reference, so Equals(User) can
                // test other == null without recursing.
                return true;
            }
            else if (left is null || right is null)
            {
                return false;
            }

            // Call Equals() method.
            return left.Equals(right);
        }

        /// <summary>
        /// Performs the != Not Equal Comparison operation between two objects of type User.
        /// </summary>
        /// <param name="left">The left hand side operand.</param>
        /// <param name="right">The right hand side operand.</param>
        /// <returns>The result boolean value of the != operation.</returns>
        public static bool operator !=(User left, User right)
        {
            return !(left == right);
        }
        #endregion

        #region Operator: User Equals Object Method

        /// <summary>
        /// Checks to see if this User is equal to the object being checked.
        /// </summary>
        /// <param name="obj">The object to compare with.</param>
        /// <returns>True if the objects are equal.</returns>
        public override bool Equals(object obj)
        {
            // An argument that is not a User becomes null through the as-cast and compares
            // unequal.
            return this.Equals(obj as User);
        }
        #endregion

        #region Operator: User Equals Object Type Method

        /// <summary>
        /// Checks to see if this User is equal to the user being checked.
        /// </summary>
        /// <param name="other">The user to compare with.</param>
        /// <returns>True if the objects are equal.</returns>
        public bool Equals(User other)
        {
            // Check for null value passed.
            if (other == null)
            {
                return false;
            }

            // Check to see if the types and reference are equal.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Check to see if any part of this object type is not equal.
            if (this.GetType() != other.GetType())
            {
                return false;
            }

            // Compare the properties of this object type with the object being compared to.
            if ((this.Name != other.Name) || this.IsAdmin != other.IsAdmin || this.IsDefaultAdmin != other.IsDefaultAdmin || (!this.Permissions.SequenceEqual(other.Permissions)))
            {
                return false;
            }

            // Name, both role flags and the permission list all matched. Permissions compare in
            // order with duplicates counting, so [A, B] differs from [B, A] and from [A, A, B].
            return true;
        }
        #endregion

        #region GetHashCode Function

        /// <summary>
        /// Computes hash code of object as a unique number in a set of 32 bit numbers.
        /// </summary>
        /// <returns>The hash value - 32 bit integer.</returns>
        public override int GetHashCode()
        {
            // Folds permissions in list order, matching the order-sensitive comparison in Equals,
            // so equal users hash alike.
            const int factor = 2;

            int hashCode = this.Name.GetHashCode();

            // rotate hash left by factor bits and add the next value
            var hash1 = ((hashCode << factor) | (hashCode >> (32 - factor))) + (this.IsAdmin.GetHashCode());

            var hash2 = ((hash1 << factor) | (hash1 >> (32 - factor))) + (this.IsDefaultAdmin.GetHashCode());

            // Add Array Hash
            if (this.Permissions != null)
            {
                foreach (var item in this.Permissions)
                {
                    hash2 = ((hash2 << factor) | (hash2 >> (32 - factor))) + (item.GetHashCode());
                }
            }

            return hash2;
        }
        #endregion
        #endregion
    }
}
