using System;

namespace Garvevik.Types
{
    /// <summary>
    /// One fixed video mode of a unit's display, as VideoModeList1.xml lists them for the client.
    /// </summary>
    [Serializable]
    public class VideoParameters
    {
        public VideoParameters()
        {
            Mode = new VideoMode();
        }

        public VideoMode Mode { get; set; }
    }
}
