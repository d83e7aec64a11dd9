/*
 * Describes a display pass-through connector and any monitor attached to it, with ServiceStack Api
 * attributes documenting each property for the service API. Equality is layered: MonitorIsPresent
 * counts only when the connector is capable, and manufacturer, model and preferred mode count only
 * when a monitor is also present. GetHashCode follows the same layering, while ToString and
 * DeepClone cover every property regardless of the flags.
 */
using System;
using System.Globalization;
using ServiceStack;

namespace SV2.Types
{
    [Serializable]
    [Api("Pass-through Monitor Information")]
    public class PassthroughInfo : IEquatable<PassthroughInfo>, IDeepCloneable
    {
        [ApiMember(Name = "IsPassthroughCapable", Description = "Value indicating whether a pass-through connector exists.")]
        public bool IsPassthroughCapable { get; set; }

        [ApiMember(Name = "MonitorIsPresent", Description = "Value indicating whether a monitor is attached to the pass-through connector.")]
        public bool MonitorIsPresent { get; set; }

        [ApiMember(Name = "Manufacturer", Description = "Attached monitor's manufacturer.")]
        public string Manufacturer { get; set; }

        [ApiMember(Name = "Model", Description = "Attached monitor's model.")]
        public string Model { get; set; }

        [ApiMember(Name = "PreferredMode", Description = "Attached monitor's preferred mode.")]
        public VideoMode PreferredMode { get; set; }


        #region Equality members

        public static bool operator ==(PassthroughInfo left, PassthroughInfo right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            if ((object)left == null || (object)right == null)
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(PassthroughInfo left, PassthroughInfo right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PassthroughInfo);
        }

        public bool Equals(PassthroughInfo other)
        {
            if ((object)other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (GetType() != other.GetType())
            {
                // We're in inheritance hell...
                return false;
            }

            var isEqual = IsPassthroughCapable == other.IsPassthroughCapable;
            // Two non-capable instances are equal even if their MonitorIsPresent values differ.
            if (isEqual && IsPassthroughCapable)
            {
                isEqual = MonitorIsPresent == other.MonitorIsPresent;
            }

            // This is reached with isEqual true only if the earlier flags matched, so checking
            // this side's flags alone is enough.
            if (isEqual && IsPassthroughCapable && MonitorIsPresent)
            {
                // Monitor details are compared only here, so details left behind a false flag do
                // not affect equality.
                isEqual = Manufacturer == other.Manufacturer
                    && Model == other.Model
                    && PreferredMode == other.PreferredMode;
            }

            return isEqual;
        }

        public override int GetHashCode()
        {
            var hash = IsPassthroughCapable.GetHashCode();
            // MonitorIsPresent is folded in only when the connector is capable, mirroring Equals.
            // A non-capable instance has a hash of 0 + 0 = 0 at this point.
            hash = (hash << 2 | hash >> 30) + (IsPassthroughCapable ? MonitorIsPresent.GetHashCode() : 0);
            // Monitor details are hashed only under the same condition in which Equals compares
            // them, so instances that Equals treats as equal hash alike.
            if (IsPassthroughCapable && MonitorIsPresent)
            {
                hash = ((hash << 2 | hash >> 30) + Manufacturer?.GetHashCode()) ?? 0;
                hash = ((hash << 2 | hash >> 30) + Model?.GetHashCode()) ?? 0;
                hash = ((hash << 2 | hash >> 30) + PreferredMode?.GetHashCode()) ?? 0;
            }

            return hash;
        }

        public override string ToString()
        {
            // Prints every field regardless of the flags, with placeholder text for null values.
            return string.Format(CultureInfo.InvariantCulture, "Passthrough capable = {0}, Monitor present = {1} , Manufaturer = {2}, Model = {3}, PreferredMode = {4}",
                IsPassthroughCapable, MonitorIsPresent, Manufacturer ?? "missing", Model ?? "missing", PreferredMode?.ToString() ?? "missing!");
        }

        #endregion

        #region Implementation of IDeepCloneable

        public virtual object DeepClone()
        {
            // Builds the copy directly. The strings are shared because they are immutable, and
            // only PreferredMode is cloned through its own DeepClone, with the as cast yielding
            // null if that clone is not a VideoMode.
            var obj = new PassthroughInfo
            {
                IsPassthroughCapable = IsPassthroughCapable,
                MonitorIsPresent = MonitorIsPresent,
                Manufacturer = Manufacturer,
                Model = Model,
                PreferredMode = PreferredMode?.DeepClone() as VideoMode
            };


            return obj;
        }

        #endregion
    }
}
