/*
 * Extends device info with encoder-specific state: stream address, input presence flags, HDMI
 * input video mode, a delayed recording flag and a Result. Equals, GetHashCode, ToString and
 * DeepClone each first run the DeviceInfoData version for the inherited members, then handle their
 * own. The protobuf-net tags 1 to 8 belong to this type's own message, separate from the base
 * tags, and the type is reached through the base's include tag 2.
 */
using System;
using System.Text;

using ProtoBuf;

namespace Garvevik.Types
{
    [ProtoContract]
    public class EncoderInfoData : DeviceInfoData, IEquatable<EncoderInfoData>
    {
        /// <summary>
        /// The base constructor runs first and sets DeviceType to Unknown. This body then marks the
        /// device as an encoder and gives it a non-null stream address, video mode and Result.
        /// </summary>
        public EncoderInfoData()
        {
            this.DeviceType = DeviceType.Encoder;

            StreamAddress = string.Empty;

            HdmiInVideoMode = new VideoMode();

            this.Result = new Result(ResultValue.Success, ResultSource.Uninitialized);
        }

        [ProtoMember(1)]
        public EncoderState State { get; set; }

        [ProtoMember(2)]
        public string StreamAddress { get; set; }

        /// <summary>
        /// Indicates if HDMI input video is present
        /// </summary>
        [ProtoMember(3)]
        public bool HdmiInVideoPresent { get; set; }

        [ProtoMember(4)]
        public VideoMode HdmiInVideoMode { get; set; }

        /// <summary>
        /// Indicates if analog audio input is present
        /// </summary>
        [ProtoMember(5)]
        public bool AnalogInAudioPresent { get; set; }

        /// <summary>
        /// Indicates if HDMI audio input is present
        /// </summary>
        [ProtoMember(6)]
        public bool HdmiInAudioPresent { get; set; }

        [ProtoMember(7)]
        public bool DelayedRecordingInProgress { get; set; }

        [ProtoMember(8)]
        public Result Result { get; set; }

        public static bool operator ==(EncoderInfoData? left, EncoderInfoData? right)
        {
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }

            return left.Equals(right);
        }

        public static bool operator !=(EncoderInfoData left, EncoderInfoData right)
        {
            return !(left == right);
        }

        /// <summary>
        /// The cast to EncoderInfoData means a plain DeviceInfoData, or any other derived type, is
        /// never equal to an encoder info.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return Equals(obj as EncoderInfoData);
        }

        public bool Equals(EncoderInfoData? other)
        {
            if (other is null)
            {
                return false;
            }
            
            if(ReferenceEquals(this, other))
            {
                return true;
            }

            if(GetType() != other.GetType())
            {
                return false;
            }

            // base.Equals(other) binds to the non-virtual DeviceInfoData.Equals(DeviceInfoData).
            // It therefore checks the inherited members without calling back into this method.
            var result = base.Equals(other) &&
                this.State == other.State &&
                this.HdmiInVideoPresent == other.HdmiInVideoPresent &&
                this.HdmiInAudioPresent == other.HdmiInAudioPresent &&
                this.AnalogInAudioPresent == other.AnalogInAudioPresent &&
                this.DelayedRecordingInProgress == other.DelayedRecordingInProgress &&
                this.Result == other.Result;

            if(result)
            {
                // Stream addresses follow the same rule as the inherited strings: null equals
                // empty.
                if(string.IsNullOrEmpty(StreamAddress))
                {
                    result = string.IsNullOrEmpty(other.StreamAddress);
                }
                else
                {
                    result = this.StreamAddress == other.StreamAddress;
                }
            }

            if(result)
            {
                // The video mode matters only when this side has HDMI video. The presence flags
                // already matched above, so when this side has none, neither side does and any
                // leftover modes are ignored.
                if(this.HdmiInVideoPresent)
                {
                    result = this.HdmiInVideoMode == other.HdmiInVideoMode;
                }
            }

            return result;
        }

        /// <summary>
        /// Starts from the base hash instead of 17 and applies the same ×23 steps. The video mode
        /// is hashed only when HDMI video is present, matching Equals, so equal objects with
        /// different leftover modes still hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = base.GetHashCode();

                hash = hash * 23 + State.GetHashCode();

                hash = hash * 23 + HdmiInVideoPresent.GetHashCode();
                hash = hash * 23 + HdmiInAudioPresent.GetHashCode();
                hash = hash * 23 + AnalogInAudioPresent.GetHashCode();
                hash = hash * 23 + DelayedRecordingInProgress.GetHashCode();
                hash = hash * 23 + Result.GetHashCode();

                if (StreamAddress != null)
                {
                    hash = hash * 23 + StreamAddress.GetHashCode();
                }

                if (HdmiInVideoPresent)
                {
                    if (HdmiInVideoMode != null)
                    {
                        hash = hash * 23 + HdmiInVideoMode.GetHashCode();
                    }
                }

                return hash;
            }
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();

            const string cNull = "null";

            // Begins with the base text, which already ends with a line break, then appends the
            // encoder members.
            stringBuilder.Append(base.ToString());
            stringBuilder.Append("State: ").AppendLine(State.ToString());
            stringBuilder.Append("StreamAddress: ").AppendLine(StreamAddress != null ? StreamAddress : cNull);
            stringBuilder.Append("HdmiInVideoPresent: ").AppendLine(HdmiInVideoPresent.ToString());
            stringBuilder.AppendLine("HdmiInVideoMode:");
            stringBuilder.AppendLine(HdmiInVideoMode != null ? HdmiInVideoMode.ToString() : cNull);
            stringBuilder.Append("AnalogInAudioPresent: ").AppendLine(AnalogInAudioPresent.ToString());
            stringBuilder.Append("HdmiInAudioPresent: ").AppendLine(HdmiInAudioPresent.ToString());
            stringBuilder.Append("DelayedRecordingInProgress: ").AppendLine(DelayedRecordingInProgress.ToString());
            stringBuilder.Append("Result: ").AppendLine(this.Result.ToString());

            return stringBuilder.ToString();
        }

        public override object DeepClone()
        {
            return DeepClone(new EncoderInfoData());
        }

        /// <summary>
        /// base.DeepClone(obj) first copies the inherited members into this same new instance, then
        /// the encoder members are set, so one object ends up holding both. The video mode and
        /// Result are cloned rather than shared.
        /// </summary>
        protected EncoderInfoData DeepClone(EncoderInfoData obj)
        {
            if(obj == null)
            {
                return null;
            }
            else
            {
                base.DeepClone(obj);

                obj.State = this.State;

                obj.HdmiInVideoPresent = this.HdmiInVideoPresent;

                obj.HdmiInVideoMode = this.HdmiInVideoMode != null ? HdmiInVideoMode.DeepClone() as VideoMode : null;

                obj.AnalogInAudioPresent = this.AnalogInAudioPresent;

                obj.HdmiInAudioPresent = this.HdmiInAudioPresent;

                obj.StreamAddress = StreamAddress;

                obj.DelayedRecordingInProgress = this.DelayedRecordingInProgress;

                obj.Result = this.Result.DeepClone() as Result;

                return obj;
            }
        }
    }
}
