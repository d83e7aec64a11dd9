/*
 * A serializable RS232 configuration with value equality, a mode-dependent text form, and a deep
 * copy. Equals compares all nine properties and requires the exact same runtime type. GetHashCode
 * combines the same nine properties, seeded from the type, so equal objects hash alike. DeepClone
 * copies every property into a new instance, and the protected overload lets a subclass supply the
 * instance to fill. The defaults are 115200 baud, no parity, 8 data bits, 1 stop bit, no flow
 * control, client TCP mode, port 11999 and an empty target address.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;
using SV2.Types.Utilities;

namespace SV2.Types.Decoder.SettingsDetails
{
    [Serializable]
    [DataContract]
    [Api(Description = "RS232 settings of the unit.")]
    public class Rs232Settings : IEquatable<Rs232Settings>, IDeepCloneable
    {
        /// <summary>
        /// RS 232 mode.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Mode", Description = "RS232 connection mode.")]
        [ApiAllowableValues("Mode", typeof(RS232TcpMode))]
        public Types.RS232Mode Mode { get; set; }

        #region Comparable

        public static bool operator ==(Rs232Settings left, Rs232Settings right)
        {
            // A null left operand is equal only to a null right operand; otherwise the comparison
            // is left to Equals, which returns false for a null argument.
            return left?.Equals(right) ?? ReferenceEquals(right, null);
        }

        public static bool operator !=(Rs232Settings left, Rs232Settings right)
        {
            // Defined as the negation so that the two operators can never disagree.
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            // Any object that is not an Rs232Settings becomes null through the cast and compares
            // as unequal.
            return this.Equals(obj as Rs232Settings);
        }

        public bool Equals(Rs232Settings other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // The exact type check makes a base instance and a derived instance unequal even when
            // their values match, although the cast above lets derived types through.
            if (GetType() != other.GetType())
            {
                return false;
            }
            // TargetUnitAddress is compared as a string value; every other property is compared
            // with its own equality operator.
            return
                Mode == other.Mode &&
                BaudRate == other.BaudRate &&
                Parity == other.Parity &&
                DataBits == other.DataBits &&
                StopBits == other.StopBits &&
                FlowControl == other.FlowControl &&
                TargetUnitAddress == other.TargetUnitAddress &&
                TcpMode == other.TcpMode &&
                TcpPort == other.TcpPort;
        }

        public override int GetHashCode()
        {
            // Seeded from the runtime type, matching the exact type check in Equals.
            var hash = new HashCodeBuilder(GetType().GetHashCode());
            // The properties added here must stay the same set as those compared in Equals, or
            // equal objects could hash differently.
            hash.Add(Mode);
            hash.Add(BaudRate);
            hash.Add(Parity);
            hash.Add(DataBits);
            hash.Add(StopBits);
            hash.Add(FlowControl);
            hash.Add(TargetUnitAddress);
            hash.Add(TcpMode);
            hash.Add(TcpPort);
            return hash;
        }

        #endregion

        #region Stringable

        /// <summary>
        /// Mode, TargetUnitAddress and TcpMode are always listed. For example, in Tcp mode the
        /// output continues with TcpPort:11999 and then BaudRate: Baud115200 and the other line
        /// settings.
        /// </summary>
        public override string ToString()
        {
            var enumerable = new[]
                {
                    $"Mode: {Mode}",                    
                    $"TargetUnitAddress{TargetUnitAddress}",
                    $"TcpMode:{TcpMode}",
                }.AsEnumerable();

            if (Mode == Types.RS232Mode.Tcp)
            {
                enumerable = enumerable.Concat(new []
                    {
                        $"TcpPort:{TcpPort}",
                    }
                );
            }

            // The serial line settings are shown in Tcp mode, or in Conduit mode when TcpMode is
            // Client, and are omitted in every other combination.
            if (Mode == Types.RS232Mode.Tcp ||
                (Mode == Types.RS232Mode.Conduit && TcpMode == RS232TcpMode.Client))
            {
                var transportEnumerable = new[]
                {
                    $"BaudRate: {BaudRate}",
                    $"Parity:{Parity}",
                    $"DataBits:{DataBits}",
                    $"StopBits:{StopBits}",
                    $"FlowControl:{FlowControl}",
                };

                enumerable = enumerable.Concat(transportEnumerable);
            } 

            return string.Join(", ", enumerable);
        }

        #endregion

        #region IDeepCloneable

        /// <summary>
        /// Virtual so that a subclass can override it and pass a new instance of its own type to
        /// the protected overload.
        /// </summary>
        public virtual object DeepClone()
        {
            return DeepClone(new Rs232Settings());
        }

        protected Rs232Settings DeepClone(Rs232Settings obj)
        {
            // Null is returned only when a caller passes null; the public overload always passes a
            // new instance.
            if (obj == null)
            {
                return null;
            }

            // Each of the nine properties is copied by assignment, including the target address
            // string.
            obj.Mode = Mode;
            obj.BaudRate = BaudRate;
            obj.Parity = Parity;
            obj.DataBits = DataBits;
            obj.StopBits = StopBits;
            obj.FlowControl = FlowControl;
            obj.TargetUnitAddress = TargetUnitAddress;
            obj.TcpMode = TcpMode;
            obj.TcpPort = TcpPort;

            return obj;
        }

        #endregion

        /// <summary>
        /// RS 232 baud rate.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "BaudRate", Description = "RS232 communication speed.")]
        [ApiAllowableValues("BaudRate", typeof(RS232BaudRate))]
        public RS232BaudRate BaudRate { get; set; } = RS232BaudRate.Baud115200;

        /// <summary>
        /// RS 232 parity checking.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Parity", Description = "RS232 parity.")]
        [ApiAllowableValues("Parity", typeof(RS232ParityCheck))]
        public RS232ParityCheck Parity { get; set; } = RS232ParityCheck.UseNone;

        /// <summary>
        /// RS 232 data bit count.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "DataBits", Description = "RS232 data bits to use for communication.")]
        [ApiAllowableValues("DataBits", typeof(RS232DataBits))]
        public RS232DataBits DataBits { get; set; } = RS232DataBits.Use8;

        /// <summary>
        /// RS 232 stop bit count.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "StopBits", Description = "RS232 stop bits to use for communication.")]
        [ApiAllowableValues("StopBits", typeof(RS232StopBits))]
        public RS232StopBits StopBits { get; set; } = RS232StopBits.Use1;

        /// <summary>
        /// RS 232 flow control.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "FlowControl", Description = "RS232 flow control.")]
        [ApiAllowableValues("FlowControl", typeof(RS232FlowControl))]
        public RS232FlowControl FlowControl { get; set; } = RS232FlowControl.UseNone;

        /// <summary>
        /// IP address of the unit to establish communication with.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "TargetUnitAddress", Description = "IP address of the unit to establish communication.")]
        public string TargetUnitAddress { get; set; } = string.Empty;

        /// <summary>
        /// TCP mode of us.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "TcpMode", Description = "TCP mode.")]
        [ApiAllowableValues("TcpMode", typeof(RS232TcpMode))]
        public RS232TcpMode TcpMode { get; set; } = RS232TcpMode.Client;

        /// <summary>
        /// TCP port to use on us to establish/accept communication.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "TcpPort", Description = "TCP port.")]
        public int TcpPort { get; set; } = 11999;
    }
}
