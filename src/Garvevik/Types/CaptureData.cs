/*
 * Bundles a device's capture settings: a nested audio input block, an FPS divider for incoming
 * HDMI video, a delay, and a flag for stopping capture on signal loss. Unlike the flat types
 * beside it, it owns a reference to a CaptureAudioData. Equality compares that block by value
 * through its == operator, hashing skips it when it is null, and DeepClone copies it through its
 * own DeepClone instead of sharing the reference. The constructor creates an empty audio block, so
 * a new instance starts with AudioIn set.
 */
using ProtoBuf;
using System;
using System.Text;

namespace Garvevik.Types
{


    /// <summary>
    /// Holds the capture configuration of a device
    /// </summary>
    [ProtoContract]
    public class CaptureData : IEquatable<CaptureData>, IDeepCloneable
    {
        public CaptureData()
        {
            // Starting with a block rather than null lets callers set audio fields without first
            // creating the nested object.
            this.AudioIn = new CaptureAudioData();
        }

        /// <summary>
        /// Audio input configuration
        /// </summary>
        [ProtoMember(1)]
        public CaptureAudioData AudioIn { get; set; }

        /// <summary>
        /// FPS divider of incoming video (1 is the same as the input FPS, i.e. 60 / 1 = 60 FPS, 60 / 2 = 30 FPS)
        /// </summary>
        [ProtoMember(2)]
        public CaptureFpsDivider HdmiVideoInFpsDivider { get; set; }

        /// <summary>
        /// Delay after a video resolution change before restarting the capture
        /// </summary>
        [ProtoMember(3)]
        public int NoSignalDelay { get; set; }

        /// <summary>
        /// Whether the capture is stopped when the input signal is lost
        /// </summary>
        [ProtoMember(4)]
        public bool StopCaptureOnInputSignalLoss { get; set; }

        public static bool operator ==(CaptureData left, CaptureData right)
        {
            if (Object.ReferenceEquals(left, null))
            {
                return Object.ReferenceEquals(right, null);
            }
            return left.Equals(right);
        }

        public static bool operator !=(CaptureData left, CaptureData right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            // An argument that is not a CaptureData becomes null through the as cast and compares
            // unequal.
            return this.Equals(obj as CaptureData);
        }

        public bool Equals(CaptureData other)
        {
            if (other == null)
            {
                return false;
            }

            if (Object.ReferenceEquals(this, other))
            {
                return true;
            }

            if (this.GetType() != other.GetType())
            {
                return false;
            }

            // AudioIn is compared with the CaptureAudioData == operator. Two separate audio blocks
            // with the same port, bitrate and sampling rate count as equal, and so do two null
            // blocks.
            return this.HdmiVideoInFpsDivider == other.HdmiVideoInFpsDivider &&
                   this.AudioIn == other.AudioIn &&
                   this.StopCaptureOnInputSignalLoss == other.StopCaptureOnInputSignalLoss &&
                   this.NoSignalDelay == other.NoSignalDelay;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;

                hash = hash * 23 + this.HdmiVideoInFpsDivider.GetHashCode();
                hash = hash * 23 + this.StopCaptureOnInputSignalLoss.GetHashCode();

                // A null AudioIn adds nothing to the hash. Equal objects still agree, because
                // equality requires both to have a null block.
                if (this.AudioIn != null)
                {
                    hash = hash * 23 + this.AudioIn.GetHashCode();
                }

                hash = hash * 23 + this.NoSignalDelay.GetHashCode();

                return hash;
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("AudioIn:");
            // The nested ToString already ends each of its lines with a newline, so it is appended
            // without an extra one.
            sb.Append(this.AudioIn != null ? this.AudioIn.ToString() : "null");
            sb.Append("HdmiVideoInFpsDivider: ").AppendLine(this.HdmiVideoInFpsDivider.ToString());
            sb.Append("StopCaptureOnInputSignalLoss: ").AppendLine(this.StopCaptureOnInputSignalLoss.ToString());
            sb.Append("NoSignalDelay: ").AppendLine(this.NoSignalDelay.ToString());
            return sb.ToString();
        }

        public virtual object DeepClone()
        {
            return DeepClone(new CaptureData());
        }

        protected CaptureData DeepClone(CaptureData obj)
        {
            if (obj == null)
                return null;

            obj.HdmiVideoInFpsDivider = this.HdmiVideoInFpsDivider;
            // Cloning the nested block keeps the copy independent, so later changes to obj.AudioIn
            // do not alter this instance's block.
            obj.AudioIn = this.AudioIn != null ? this.AudioIn.DeepClone() as CaptureAudioData : null;
            obj.StopCaptureOnInputSignalLoss = this.StopCaptureOnInputSignalLoss;
            obj.NoSignalDelay = this.NoSignalDelay;
            return obj;
        }
    }



}
