/*
 * Names each rule a pipeline check can report; a PipelineViolation carries one of them with the
 * modules involved.
 */
namespace SV2.Types
{
    /// <summary>
    /// A rule an encoder pipeline must respect (see Pipeline.Validate).
    /// </summary>
    public enum PipelineRule
    {
        /// <summary>
        /// No member has a number, so values run from 0 in declaration order; inserting a member
        /// renumbers all members after it.
        /// </summary>
        UniqueModuleID,
        UniqueCapturePort,
        NoNullModuleCollection,
        NoNullReferenceInModuleCollection,
        AllModulesReferenced,
        RespectsConnectionConstraints,
        NeedsAtLeastOneProcessorSource,
        NeedsEncoder,
        AudioProcessorSourceNeedsCapture,
        VideoProcessorSourceNeedsCapture,
        NeedsRecorderOrStreamer,
        NoMoreThanOneAudioProcessorSource,
        VideoCapturePixelFormatAllowed,
        IFrameIntervalTooHighForFmp4Option,
        NotHDCPCompatible
    }
}
