namespace SV2.Types.Decoder.ContextDetails
{
    using System;
    using System.Linq;
    using System.Text;
    using SV2.Types.Utilities;

    using System.Runtime.Serialization;

    using ServiceStack;

    ///
    /// <summary>
    /// Device static information (cannot be changed).
    /// </summary>
    [Serializable,DataContract, Api(Description = "Device static information (cannot be changed).")]
    public class StaticInformation : IEquatable<StaticInformation>, IDeepCloneable {

        /// <summary>
        /// Device Serial Number.
        /// </summary>
        [DataMember(IsRequired = true), ApiMember(Name="SerialNumber", Description = "Device Serial Number.", IsRequired = true)]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Device Product Name.
        /// </summary>
        [DataMember(IsRequired = true), ApiMember(Name="ProductName", Description = "Device Product Name.", IsRequired = true)]
        public string ProductName { get; set; }

        /// <summary>
        /// Device Type.
        /// </summary>
        [DataMember(IsRequired = true), ApiMember(Name="DeviceType", Description = "Device Type.", IsRequired = true), ApiAllowableValues("DeviceType", typeof(DeviceType))]
        public DeviceType DeviceType { get; set; }

        /// <summary>
        /// Device PCI Vendor ID.
        /// </summary>
        [DataMember(IsRequired = true), ApiMember(Name="VendorID", Description = "Device PCI Vendor ID.", IsRequired = true)]
        public int VendorID { get; set; }

        /// <summary>
        /// PCI Device ID.
        /// </summary>
        [DataMember(IsRequired = true), ApiMember(Name="DeviceID", Description = "PCI Device ID.", IsRequired = true)]
        public int DeviceID { get; set; }

        /// <summary>
        /// Device PCI Subsystem ID.
        /// </summary>
        [DataMember(IsRequired = true), ApiMember(Name="SubsystemID", Description = "Device PCI Subsystem ID.", IsRequired = true)]
        public int SubsystemID { get; set; }

        /// <summary>
        /// Device PCB identification number.
        /// </summary>
        [DataMember(IsRequired = true), ApiMember(Name="PCBNumber", Description = "Device PCB identification number.", IsRequired = true)]
        public string PCBNumber { get; set; }

        /// <summary>
        /// Device PCB revision.
        /// </summary>
        [DataMember(IsRequired = true), ApiMember(Name="PCBRevision", Description = "Device PCB revision.", IsRequired = true)]
        public string PCBRevision { get; set; }

        /// <summary>
        /// Device Local video memory size (in megabytes).
        /// </summary>
        [DataMember(IsRequired = true), ApiMember(Name="LocalMemorySize", Description = "Device Local video memory size (in megabytes).", IsRequired = true)]
        public int LocalMemorySize { get; set; }

        /// <summary>
        /// Device System memory size (in megabytes).
        /// </summary>
        [DataMember(IsRequired = true), ApiMember(Name="SystemMemorySize", Description = "Device System memory size (in megabytes).", IsRequired = true)]
        public int SystemMemorySize { get; set; }

        /// <summary>
        /// AudioVideo processor count on the board.
        /// </summary>
        [DataMember(IsRequired = true), ApiMember(Name="AVProcCount", Description = "AudioVideo processor count on the board.", IsRequired = true)]
        public int AVProcCount { get; set; }

        /// <summary>
        /// Device Physical components.
        /// </summary>
        [DataMember(IsRequired = true), ApiMember(Name="Components", Description = "Device Physical components.", IsRequired = true), ApiAllowableValues("Components", typeof(UnitComponents))]
        public UnitComponents Components { get; set; }

        /// <summary>
        /// Total number of bytes for the CPU (RAM).
        /// </summary>
        [DataMember(IsRequired = false), ApiMember(Name="TotalBytesForCPU", Description = "Total number of bytes for the CPU (RAM).")]
        public ulong TotalBytesForCPU { get; set; }

        /// <summary>
        /// Total number of bytes for the physical local low heap video memory.
        /// </summary>
        [DataMember(IsRequired = false), ApiMember(Name="TotalBytesInLocalPhysicalLow", Description = "Total number of bytes for the physical local low heap video memory.")]
        public ulong TotalBytesInLocalPhysicalLow { get; set; }

        /// <summary>
        /// Total number of bytes for the physical local high heap video memory.
        /// </summary>
        [DataMember(IsRequired = false), ApiMember(Name="TotalBytesInLocalPhysicalHigh", Description = "Total number of bytes for the physical local high heap video memory.")]
        public ulong TotalBytesInLocalPhysicalHigh { get; set; }

        /// <summary>
        /// Total number of bytes on the disk drive.
        /// </summary>
        [DataMember(IsRequired = false), ApiMember(Name="TotalBytesOnDisk", Description = "Total number of bytes on the disk drive.")]
        public ulong TotalBytesOnDisk { get; set; }

        /// <summary>
        /// Collection of device thermometers.
        /// </summary>
        [DataMember(IsRequired = false), ApiMember(Name="Thermometer", Description = "Collection of device thermometers.", AllowMultiple =true)]
        public Thermometer[] Thermometers { get; set; }

        /// <summary>
        /// Equal operator overload
        /// </summary>
        ///
        /// <remarks>
        /// Returns bool value
        /// </remarks>
        public static bool operator ==(StaticInformation left, StaticInformation right) => left?.Equals(right) == true || ReferenceEquals(left, right);

        /// <summary>
        /// Not equal operator overload
        /// </summary>
        ///
        /// <remarks>
        /// Returns bool value
        /// </remarks>
        public static bool operator !=(StaticInformation left, StaticInformation right) => !(left == right);

        /// <summary>
        /// Equal function for IEquatable implementation
        /// </summary>
        public bool Equals(StaticInformation other) {
            // A null argument is never equal.
            if (other is null) {
                return false;
            }

            // Same instance is equal without comparing the seventeen properties.
            if (ReferenceEquals(this, other)) {
                return true;
            }

            // The strings compare by value with ordinal semantics, and the enums and integers
            // compare by value. Thermometers uses the array's reference ==, so two instances with
            // separately built but identical arrays compare unequal. DeepClone builds a new array,
            // so a clone is not equal to its source unless both arrays are null. Every property
            // added to the type must also be added here, in GetHashCode and in DeepClone.
            return (this.SerialNumber == other.SerialNumber && this.ProductName == other.ProductName && this.DeviceType == other.DeviceType && this.VendorID == other.VendorID && this.DeviceID == other.DeviceID && this.SubsystemID == other.SubsystemID && this.PCBNumber == other.PCBNumber && this.PCBRevision == other.PCBRevision && this.LocalMemorySize == other.LocalMemorySize && this.SystemMemorySize == other.SystemMemorySize && this.AVProcCount == other.AVProcCount && this.Components == other.Components && this.TotalBytesForCPU == other.TotalBytesForCPU && this.TotalBytesInLocalPhysicalLow == other.TotalBytesInLocalPhysicalLow && this.TotalBytesInLocalPhysicalHigh == other.TotalBytesInLocalPhysicalHigh && this.TotalBytesOnDisk == other.TotalBytesOnDisk && this.Thermometers == other.Thermometers);
        }

        /// <summary>
        /// Equal function for IEquatable implementation
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as StaticInformation);

        /// <summary>
        /// Hash Code operator overload
        /// </summary>
        public override int GetHashCode() {
            // Add the same properties that Equals compares, so that equal objects produce equal
            // hashes.
            HashCodeBuilder hashCode = new HashCodeBuilder();

            hashCode.Add(this.SerialNumber);
            hashCode.Add(this.ProductName);
            hashCode.Add(this.DeviceType);
            hashCode.Add(this.VendorID);
            hashCode.Add(this.DeviceID);
            hashCode.Add(this.SubsystemID);
            hashCode.Add(this.PCBNumber);
            hashCode.Add(this.PCBRevision);
            hashCode.Add(this.LocalMemorySize);
            hashCode.Add(this.SystemMemorySize);
            hashCode.Add(this.AVProcCount);
            hashCode.Add(this.Components);
            hashCode.Add(this.TotalBytesForCPU);
            hashCode.Add(this.TotalBytesInLocalPhysicalLow);
            hashCode.Add(this.TotalBytesInLocalPhysicalHigh);
            hashCode.Add(this.TotalBytesOnDisk);
            // The array goes in as one value, matching the reference comparison in Equals.
            hashCode.Add(this.Thermometers);

            // HashCodeBuilder is returned through its conversion to int.
            return hashCode;
        }

        /// <summary>
        /// Clone / DeepCopy function. Make sure to keep up to date on type changes.
        /// </summary>
        /// <returns>
        /// StaticInformation instance with exact data contents as this instance
        /// if all types are cloned correctly.
        /// </returns>
        public object DeepClone() {
            // Compares against null with the overloaded ==. Inside an instance method this is
            // never true.
            if (this == default(StaticInformation)) {
                return null;
            }

            // Strings are immutable and the remaining scalar properties are value types, so
            // copying them directly is enough. Only Thermometers needs a per-element clone. A null
            // array stays null.
            StaticInformation deepCopy = new StaticInformation() {
                SerialNumber = this.SerialNumber, 
                ProductName = this.ProductName, 
                DeviceType = this.DeviceType, 
                VendorID = this.VendorID, 
                DeviceID = this.DeviceID, 
                SubsystemID = this.SubsystemID, 
                PCBNumber = this.PCBNumber, 
                PCBRevision = this.PCBRevision, 
                LocalMemorySize = this.LocalMemorySize, 
                SystemMemorySize = this.SystemMemorySize, 
                AVProcCount = this.AVProcCount, 
                Components = this.Components, 
                TotalBytesForCPU = this.TotalBytesForCPU, 
                TotalBytesInLocalPhysicalLow = this.TotalBytesInLocalPhysicalLow, 
                TotalBytesInLocalPhysicalHigh = this.TotalBytesInLocalPhysicalHigh, 
                TotalBytesOnDisk = this.TotalBytesOnDisk, 
                Thermometers = this.Thermometers?.Select(p => p.DeepClone() as Thermometer).ToArray()
            };

            return deepCopy;
        }
    }
}
