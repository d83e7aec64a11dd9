using SV2.Types;
using System;

namespace SV2.Device.Interface
{
    /// <summary>
    /// Reports the signal detected on an input port: video, audio, or both (an HDMI input reports
    /// its video and audio together).
    /// </summary>
    public class InputSignalChangedEventArgs : EventArgs
    {
        public InputSignalChangedEventArgs(int inputPortIndex, bool isVideoSignalPresent, VideoParameters videoParameters)
            : this(inputPortIndex, AVCombination.Video, isVideoSignalPresent, videoParameters, false, null)
        {
        }

        public InputSignalChangedEventArgs(int inputPortIndex, bool isAudioSignalPresent, AudioParameters audioParameters)
            : this(inputPortIndex, AVCombination.Audio, false, null, isAudioSignalPresent, audioParameters)
        {
        }

        public InputSignalChangedEventArgs(int inputPortIndex, AVCombination detectionPerformed, bool isVideoSignalPresent, VideoParameters videoParameters, bool isAudioSignalPresent, AudioParameters audioParameters)
        {
            InputPortIndex = inputPortIndex;
            DetectionPerformed = detectionPerformed;
            IsVideoSignalPresent = isVideoSignalPresent;
            VideoParameters = videoParameters;
            IsAudioSignalPresent = isAudioSignalPresent;
            AudioParameters = audioParameters;
        }

        public int InputPortIndex { get; private set; }

        /// <summary>
        /// Which of video and audio this report covers; the other half's values are not meaningful.
        /// </summary>
        public AVCombination DetectionPerformed { get; private set; }

        public bool IsVideoSignalPresent { get; private set; }

        /// <summary>
        /// The video signal's parameters, or null when no video signal is present.
        /// </summary>
        public VideoParameters VideoParameters { get; private set; }

        public bool IsAudioSignalPresent { get; private set; }

        /// <summary>
        /// The audio signal's parameters, or null when no audio signal is present.
        /// </summary>
        public AudioParameters AudioParameters { get; private set; }

        /// <summary>
        /// Set when a detection ended without an answer from the input, i.e. no signal.
        /// </summary>
        public bool TimedOut { get; set; }

        public override string ToString()
        {
            string video = DetectionPerformed.HasFlag(AVCombination.Video) ? $", video {(IsVideoSignalPresent ? VideoParameters?.Mode?.ToString() : "none")}" : string.Empty;
            string audio = DetectionPerformed.HasFlag(AVCombination.Audio) ? $", audio {(IsAudioSignalPresent ? AudioParameters?.ToString() : "none")}" : string.Empty;
            return $"port {InputPortIndex}{video}{audio}";
        }
    }
}
