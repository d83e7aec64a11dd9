/*
 * Holds the settings of an encoder's local preview. These are whether it is on, the user action
 * and button tied to it, the display mode and cycle timing, optional audio from one input port,
 * and the title and legend placement. Equality is conditional, so fields with no effect in the
 * current state are ignored: the audio port counts only with audio, the title only when shown, and
 * the mode and cycle duration only when enabled. GetHashCode follows the same conditions so equal
 * instances hash alike, while ToString and DeepClone cover every field.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace SV2.Types 
{
    [Serializable]
    [DataContract]
    public class EncoderLocalPreview : IEquatable<EncoderLocalPreview>, IDeepCloneable
    {
        /// <summary>
        /// Hidden (0) is the value that Equals and GetHashCode check to decide whether Title counts
        /// at all.
        /// </summary>
        public enum TextPosition
        {
            Hidden = 0,
            TopLeft = 1,
            TopCenter = 2,
            TopRight = 3,
            MiddleLeft = 4,
            MiddleCenter = 5,
            MiddleRight = 6,
            BottomLeft = 7,
            BottomCenter = 8,
            BottomRight = 9
        }

        /// <summary>
        /// Cycle is the only mode for which CycleDuration takes part in equality and hashing.
        /// </summary>
        public enum Mode
        {
            HDMI1,
            HDMI2,
            HDMI3,
            HDMI4,
            Tile,
            Cycle
        }

        #region [Construction]
        public EncoderLocalPreview()
        {
        }

        public EncoderLocalPreview(string title)
        {
            this.Title = title;
        }
        #endregion

        [DataMember]
        public bool IsEnabled { get; set; } = false;

        [DataMember(IsRequired = false)]
        public UserAction UserAction { get; set; } = UserAction.Stop;

        [DataMember(IsRequired = false)]
        public ActionButtonID ActionButtonID { get; set; } = ActionButtonID.None;

        [DataMember]
        public Mode PreviewMode { get; set; } = Mode.Tile;

        /// <summary>
        /// Defaults to three seconds. It only affects equality when the preview is enabled and
        /// PreviewMode is Cycle.
        /// </summary>
        [DataMember]
        public TimeSpan CycleDuration { get; set; } = TimeSpan.FromSeconds(3);

        [DataMember]
        public bool IncludeAudio { get; set; } = false;

        [DataMember]
        public int AudioInputPortIndex { get; set; }

        [DataMember]
        public string Title { get; set; } = string.Empty;

        [DataMember]
        public TextPosition TitlePosition { get; set; } = TextPosition.TopCenter;

        [DataMember]
        public TextPosition VideoInputLegendPosition { get; set; } = TextPosition.BottomRight;

        public static bool operator ==(EncoderLocalPreview left, EncoderLocalPreview right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            // Both-null and same-instance cases were already handled, so this only rejects exactly
            // one null side.
            if ((object)left == null || right is null)
            {
                return false;
            }

            return left.Equals(right);
        }
        public static bool operator !=(EncoderLocalPreview left, EncoderLocalPreview right) => !(left == right);

        public override bool Equals(object obj) => Equals(obj as EncoderLocalPreview);
        public bool Equals(EncoderLocalPreview other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (GetType() != other.GetType())
                return false;

            // These unconditional comparisons include every flag the later checks branch on.
            // Afterwards, testing only this side's IncludeAudio, TitlePosition or IsEnabled gives
            // the same answer as testing the other side's.
            bool equals = this.IsEnabled == other.IsEnabled && this.UserAction == other.UserAction && this.ActionButtonID == other.ActionButtonID
                && this.IncludeAudio == other.IncludeAudio
                && this.TitlePosition == other.TitlePosition
                && this.VideoInputLegendPosition == other.VideoInputLegendPosition;
            if (equals && this.IncludeAudio)
            {
                equals = this.AudioInputPortIndex == other.AudioInputPortIndex;
            }
            // With TitlePosition set to Hidden, two previews whose titles are "Cam A" and "Cam B"
            // still compare equal.
            if (equals && this.TitlePosition != TextPosition.Hidden)
            {
                equals = this.Title == other.Title;
            }
            // A disabled preview ignores mode and cycle duration entirely. An enabled one in Tile
            // mode ignores the cycle duration, and only Cycle mode compares it.
            if (equals && this.IsEnabled)
            {
                equals = PreviewMode == other.PreviewMode;
                if (equals && PreviewMode == Mode.Cycle)
                {
                    equals = CycleDuration == other.CycleDuration;
                }
            }
            return equals;
        }

        /// <summary>
        /// Each step shifts the running value left by two, ORs in the value shifted right by 30,
        /// and adds the next field's hash. Fields that Equals skips under the current flags are
        /// skipped here too, keeping equal instances on equal hashes. The mixing order differs from
        /// the order in Equals, but only needs to be the same for every instance.
        /// </summary>
        public override int GetHashCode()
        {
            var hashDontChange = IsEnabled.GetHashCode();
            hashDontChange = ((hashDontChange << 2) | (hashDontChange >> 30)) + UserAction.GetHashCode();
            hashDontChange = ((hashDontChange << 2) | (hashDontChange >> 30)) + ActionButtonID.GetHashCode();
            if (this.IsEnabled)
            {
                hashDontChange = ((hashDontChange << 2) | (hashDontChange >> 30)) + PreviewMode.GetHashCode();
                if (this.PreviewMode == Mode.Cycle)
                {
                    hashDontChange = ((hashDontChange << 2) | (hashDontChange >> 30)) + CycleDuration.GetHashCode();
                }
            }
            hashDontChange = ((hashDontChange << 2) | (hashDontChange >> 30)) + IncludeAudio.GetHashCode();
            hashDontChange = ((hashDontChange << 2) | (hashDontChange >> 30)) + TitlePosition.GetHashCode();
            hashDontChange = ((hashDontChange << 2) | (hashDontChange >> 30)) + VideoInputLegendPosition.GetHashCode();
            if (IncludeAudio)
            {
                hashDontChange = ((hashDontChange << 2) | (hashDontChange >> 30)) + AudioInputPortIndex.GetHashCode();
            }
            if (TitlePosition != TextPosition.Hidden)
            {
                hashDontChange = ((hashDontChange << 2) | (hashDontChange >> 30)) + (Title?.GetHashCode() ?? 0);
            }
            return hashDontChange;
        }

        public override string ToString()
        {
            // Prints every field regardless of the flags, so two previews that are equal can still
            // produce different strings.
            return string.Format(CultureInfo.InvariantCulture, "{0}, User action = {1}, Action button ID = {2}, Mode {3}, Delay {4} s, {5}, from port {6}. Title \"{7}\" with position {8}. Legend position is {9}",
                this.IsEnabled ? "Enabled" : "Disabled", this.UserAction, this.ActionButtonID,
                this.PreviewMode, this.CycleDuration.TotalSeconds, this.IncludeAudio ? "with audio" : "without audio", this.AudioInputPortIndex, this.Title, this.TitlePosition,
                this.VideoInputLegendPosition);
        }

        public virtual object DeepClone()
        {
            return this.DeepClone(new EncoderLocalPreview());
        }

        /// <summary>
        /// Returns null when given null instead of throwing. Title is a string, so the clone shares
        /// it rather than copying it.
        /// </summary>
        protected EncoderLocalPreview DeepClone(EncoderLocalPreview obj)
        {
            if (object.ReferenceEquals(obj, null))
            {
                return null;
            }
            obj.IsEnabled = this.IsEnabled;
            obj.UserAction= this.UserAction;
            obj.ActionButtonID = this.ActionButtonID;
            obj.PreviewMode = this.PreviewMode;
            obj.CycleDuration = this.CycleDuration;
            obj.IncludeAudio = this.IncludeAudio;
            obj.AudioInputPortIndex = this.AudioInputPortIndex;
            obj.Title = this.Title;
            obj.TitlePosition = this.TitlePosition;
            obj.VideoInputLegendPosition = this.VideoInputLegendPosition;
            return obj;
        }
    }
}
