/*
 * Holds a flat set of settable values, all strings except the ModelList string list, and carries
 * no logic beyond starting that list empty.
 */
using System.Collections.Generic;


namespace Matrox
{
    public class CustomizableInformation
    {
        public CustomizableInformation ()
        {
            // Creating the list here lets callers add models at once without a null check, though
            // the public setter can still replace it with another list or null.
            ModelList = new List<string> ();
        }
        
        public string UpnpIdentifier { get; set; }
        public string Manufacturer { get; set; }
        public string ManufacturerUrl { get; set; }
        public List<string> ModelList { get; set; }
        public string ModelUrl { get; set; }
        public string EthernetPortPriority { get; set; }
        public string PowerSetting { get; set; }
        /// <summary>
        /// Stored as text, like every value here; nothing in this class parses or checks it.
        /// </summary>
        public string RecordingSupported { get; set; }
        public string TelnetSupported { get; set; }
        public string DefaultIPv { get; set; }
        public string ControlSystem1 { get; set; }
        public string ControlSystem2 { get; set; }
        public string OSDForegroundColor { get; set; }
        public string OSDBackgroundColor { get; set; }
        public string FtpSupported { get; set; }
        public string NtpServer { get; set; }
        public string TransmitterName { get; set; }
        public string ReceiverName { get; set; }
        public string ProvidedSelfSignedCertificateValidation { get; set; }
        public string ConfigureUI { get; set; }
        public string ModelNumber { get; set; }
    }
}
