/*
 * Wraps an Edid object from SV2.Device.Core loaded from a raw byte buffer and exposes the
 * manufacturer name, model name and preferred timing, each read from that object on first access
 * and cached in a backing field. The constructor hands the whole buffer to SetEdidBuffer. If that
 * fails, IsValid turns false and all three caches are filled with empty values, so the getters
 * return at once without querying Edid. Otherwise each getter trims text at the first NUL byte and
 * caches an empty value when the query reports nothing.
 */
using System;
using SV2.Device.Core;

namespace EdidParser
{
    
    public class EdidParser
    {
        /// <summary>
        /// Loaded once by the constructor; all three getters read from this same instance.
        /// </summary>
        private Edid edidInfo = new Edid();

        public EdidParser(byte[] edidBuffer)
        {
            if (!edidInfo.SetEdidBuffer(ref edidBuffer, (uint)edidBuffer.Length))
            {
                IsValid = false;
                this.manufacturerName = string.Empty;
                this.modelName = string.Empty;
                // Any non-null value counts as already cached, so these empty values stop the
                // getters from querying the rejected buffer.
                this.preferredMode = new VidParamTimingGeneric();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </value>
        public bool IsValid { get; private set; } = true;

        /// <summary>
        /// Null means not read yet; once set, it is never reset.
        /// </summary>
        private string manufacturerName;

        public string ManufacturerName
        {
            get
            {
                if (this.manufacturerName == null)
                {
                    // Fixed 128-byte scratch area; all 128 bytes are decoded as UTF-8 and the text
                    // is then cut at the first NUL, so "ABC" followed by zero bytes yields "ABC".
                    byte[] returnedBuffer = new byte[128];

                    uint size = edidInfo.GetManufacturerName(ref returnedBuffer, (uint)returnedBuffer.Length);

                    // The returned size only decides between name and no name; the text still
                    // comes from the whole scratch buffer.
                    if (size != 0)
                    {
                        string name = System.Text.Encoding.UTF8.GetString(returnedBuffer, 0, returnedBuffer.Length);

                        // When no NUL is found, the full 128-byte decoding is kept.
                        int index = name.IndexOf('\0');

                        if (index != -1)
                        {
                            name = name.Substring(0, index);
                        }

                        this.manufacturerName = name;
                    }
                    else
                    {
                        this.manufacturerName = string.Empty;
                    }
                }

                return this.manufacturerName;
            }
        }

        private string modelName;

        public string ModelName
        {
            get
            {
                if (this.modelName == null)
                {
                    byte[] returnedBuffer = new byte[128];

                    // Unlike GetManufacturerName, this query reports success as a bool rather than
                    // a size.
                    var bResult = edidInfo.GetMonitorName(ref returnedBuffer, (uint)returnedBuffer.Length);

                    if (bResult)
                    {
                        string name = System.Text.Encoding.UTF8.GetString(returnedBuffer, 0, returnedBuffer.Length);

                        int index = name.IndexOf('\0');

                        if (index != -1)
                        {
                            name = name.Substring(0, index);
                        }

                        this.modelName = name;
                    }
                    else
                    {
                        this.modelName = string.Empty;
                    }
                }

                return this.modelName;
            }
        }

        private VidParamTimingGeneric preferredMode;

        public VidParamTimingGeneric PreferredMode
        {
            get
            {
                if (this.preferredMode == null)
                {
                    VidParamTimingGeneric oVidparamPreferredMode = new VidParamTimingGeneric();

                    // The query fills the object passed in; on failure a fresh default object is
                    // cached instead, so this getter never returns null.
                    if (edidInfo.GetPreferredMode(oVidparamPreferredMode))
                    {
                        this.preferredMode = oVidparamPreferredMode;
                    }
                    else
                    {
                        this.preferredMode = new VidParamTimingGeneric();
                    }
                }

                return this.preferredMode;
            }
        }
    }
}
