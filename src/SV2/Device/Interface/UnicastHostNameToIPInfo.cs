namespace SV2.Device.Interface
{
    /// <summary>
    /// This class represents unicast DNS address and it's associated IP addresses.
    /// </summary>
    public class UnicastHostNameToIPInfo
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="hostName">Unicast DNS address.</param>
        /// <param name="ipAddresse">IP address.</param>
        public UnicastHostNameToIPInfo(string hostName, string[] ipAddresse)
        {
            // The array reference is stored as given, not copied.
            this.LastKnownIPAddresses = ipAddresse;
            // A new entry always starts as not recently changed.
            this.IPRecentlyChanged = false;
            this.DnsAddress = hostName;
        }

        /// <summary>
        /// Gets or sets a DNS address.
        /// </summary>
        public string DnsAddress { get; set; }

        /// <summary>
        /// Gets or sets a last known IP address.
        /// </summary>
        public string[] LastKnownIPAddresses { get; set; }

        /// <summary>
        /// Gets or sets a status indicating whether an IP address has been changed.
        /// </summary>
        public bool IPRecentlyChanged { get; set; }
    }
}
