using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using Utilities.Internal.Shared;

namespace SV2Client
{
    /// <summary>
    /// Class which contains the video modes for a given plasma/LCD display.
    /// The <see cref="FixedVideoModeList{T}"/> is loaded from an external configuration file, 
    /// which is written as Xml and deserialised by using
    /// <see cref="SimpleXmlSerializer"/> calls.
    /// </summary>
    /// <typeparam name="T">The video mode type</typeparam>
    public class FixedVideoModeList<T> where T : new()
    {
        private string filePath;

        /// <summary>
        /// Initializes an instance of the <see cref="FixedVideoModeList{T}"/> 
        /// class with the specified video mode XML file.
        /// </summary>
        /// <param name="filePath">The video mode filename.</param>
        public FixedVideoModeList(string filePath)
        {
            this.filePath = filePath;
        }

        /// <summary>
        /// Provides a readonly interface to the internal fixed video mode list.
        /// </summary>
        public ReadOnlyCollection<T> VideoModes
        {
            get
            {
                // Loading and the copy made for the caller both happen under the lock, so
                // concurrent first calls load the XML file only once.
                lock (syncLock)
                {
                    EnsureListIsLoaded();
                    // A new read-only wrapper is built on every call, over the same array that
                    // holds the loaded modes.
                    return new ReadOnlyCollection<T>(modes);
                }
            }
        }

        private void EnsureListIsLoaded()
        {
            if (!isLoadDone)
            {
                ModeList modeList = (ModeList)SimpleXmlSerializer.Load(filePath, typeof(ModeList));
                // When the serializer returns null, the list stays empty but is still marked as
                // loaded, so the file is never read again.
                if (modeList != null)
                {
                    modes = new T[modeList.Modes.Length];
                    Array.Copy(modeList.Modes, modes, modeList.Modes.Length);
                }
                isLoadDone = true;
            }
        }

        /// <summary>
        /// Serializable class with the sole purpose of encapsulating 
        /// a collection of fixed video modes.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential)]
        public class ModeList
        {
            /// <summary>
            /// The collection of modes, settable and gettable for serialization purposes.
            /// </summary>
            public T[] Modes { get; set; }
        }

        private object syncLock = new object();
        private bool isLoadDone = false;
        /// <summary>
        /// Starts as an empty array, so a list that never loads successfully is empty rather than
        /// null.
        /// </summary>
        private T[] modes = new T[0];
    }
}
