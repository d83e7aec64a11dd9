/*
 * Represents a result tied to one device by its serial number, layered on the base Result's value,
 * source, details and inner result. The parameterised constructors pass those to the base and
 * reject a null or empty serial. The parameterless one starts as Success with an Uninitialized
 * source and an empty serial, and deep cloning uses it. Protobuf stores the serial as member 2 and
 * maps LowLevelResult as subtype 1. Equality, hashing, cloning and text output each extend the
 * base behaviour with the serial.
 */
using System;
using System.Text;

namespace Garvevik.Types
{
    [ProtoBuf.ProtoContract]
    [ProtoBuf.ProtoInclude(1, typeof (LowLevelResult))]
    public class DeviceResult: Result
    {
        public DeviceResult()
            :base(ResultValue.Success, ResultSource.Uninitialized)
        {
            SerialNumber = string.Empty;
        }

        public DeviceResult(string deviceSerialNumber, ResultValue value, ResultSource source)
            : base(value, source)
        {
            ValidateSerial(deviceSerialNumber);
            SerialNumber = deviceSerialNumber;
        }

        public DeviceResult(string deviceSerialNumber, ResultValue value, ResultSource source, Result innerResult)
            : base(value, source, innerResult)
        {
            ValidateSerial(deviceSerialNumber);
            SerialNumber = deviceSerialNumber;
        }

        public DeviceResult(string deviceSerialNumber, ResultValue value, ResultSource source, string details)
            : base(value, source, details)
        {
            ValidateSerial(deviceSerialNumber);
            SerialNumber = deviceSerialNumber;
        }

        public DeviceResult(string deviceSerialNumber, ResultValue value, ResultSource source, string details, Result innerResult)
            :base(value, source, details, innerResult)
        {
            ValidateSerial(deviceSerialNumber);
            SerialNumber = deviceSerialNumber;
        }

        [ProtoBuf.ProtoMember(2)]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Because of the &amp;&amp; short-circuit, the cast and the serial comparison run only
        /// after base.Equals has returned true.
        /// </summary>
        public override bool Equals(object obj) => base.Equals(obj) && SerialNumber == ((DeviceResult)obj).SerialNumber;

        public override int GetHashCode() => HashCode.Combine(base.GetHashCode(), SerialNumber);

        public override object DeepClone()
        {
            return DeepClone(new DeviceResult());
        }

        /// <summary>
        /// Fills an instance the caller supplies, so derived types can pass their own type and
        /// reuse this copying. It copies the base fields first and then the serial; a null argument
        /// yields null.
        /// </summary>
        protected DeviceResult DeepClone(DeviceResult obj)
        {
            if(obj == null)
            {
                return null;
            }

            base.DeepClone(obj);
            obj.SerialNumber = SerialNumber;

            return obj;
        }

        protected override void AppendToString(StringBuilder builder)
        {
            // The serial comes before the base text, for example "ABC123: " followed by whatever
            // the base appends.
            builder.AppendFormat("{0}: ", SerialNumber);
            base.AppendToString(builder);
        }

        private static void ValidateSerial(string serialNumber)
        {
            if( serialNumber is null)
            {
                throw new ArgumentNullException(nameof(serialNumber));
            }

            // The null case has already thrown above, so this check only rejects the empty string.
            if(string.IsNullOrEmpty(serialNumber))
            {
                throw new ArgumentException("String can't be empty", nameof(serialNumber));
            }
        }
    }
}
