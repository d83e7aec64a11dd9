using System;

namespace SV2.Device.Interface
{
    /// <summary>
    /// Defines a class that provides data for the RecorderEvent event.
    /// </summary>
    public class RecorderEventArgs : ModuleEventArgs
    {
        /// <summary>
        /// Recorder is recording?
        /// </summary>
        public bool IsRecording { get; set; }

        /// <summary>
        /// Recorder is scheduled?
        /// </summary>
        public bool IsScheduled { get; set; }

        /// <summary>
        /// Closing recorder file?
        /// </summary>
        public bool? IsFileClosing { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RecorderEventArgs"/> class.
        /// </summary>
        /// <param name="moduleID">Value identifier of a module that triggered the event.</param>
        /// <param name="isRecording">Recorder is recording?</param>
        /// <param name="isScheduled">Recorder is scheduled?</param>
        /// <param name="isFileClosing">Closing recorder file?</param>
        public RecorderEventArgs(Guid moduleID, bool isRecording, bool isScheduled, bool? isFileClosing) : base(moduleID)
        {
            // All three values are stored as given. Nothing here ties recording and scheduled
            // state together.
            IsRecording = isRecording;
            IsScheduled = isScheduled;
            // IsFileClosing is nullable, so null is kept distinct from false rather than being
            // collapsed into it.
            IsFileClosing = isFileClosing;
        }
    }
}
