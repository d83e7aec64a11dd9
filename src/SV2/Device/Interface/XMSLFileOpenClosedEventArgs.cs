/*
 * Event data for a file being opened or closed by a module identified by its handle. IsOpening
 * tells which of the two it is, alongside the file path and a duration. All three values are fixed
 * at construction.
 */
namespace SV2.Device.Interface
{
    using SV2.Types;
    using System;

    public class XMSLFileOpenClosedEventArgs : XMSLModuleEventArgs
    {
        public XMSLFileOpenClosedEventArgs(ulong moduleHandle, bool isOpening, string filePath, TimeSpan fileDuration)
            : base(moduleHandle)
        {
            IsOpening = isOpening;
            FilePath = filePath;
            FileDuration = fileDuration;
        }

        public bool IsOpening { get; private set; }

        public string FilePath { get; private set; }

        public TimeSpan FileDuration { get; private set; }
    }
}
