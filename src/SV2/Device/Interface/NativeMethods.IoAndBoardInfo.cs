using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security;

namespace SV2.Device.Interface
{
    public partial class NativeMethods
    {
        #region Public Structure
        /// <summary>
        /// Structure that holds session specific data
        /// </summary>
        public partial struct Xmsl_SessionParam
        {
            /// <summary>
            /// Implements the operator !=.
            /// </summary>
            /// <param name="value1">The first value to compare.</param>
            /// <param name="value2">The second value to compare.</param>
            /// <returns>
            /// The result of the operator.
            /// </returns>
            public static bool operator !=(NativeMethods.Xmsl_SessionParam value1,
                                           NativeMethods.Xmsl_SessionParam value2)
            {
                // This is defined through == so the two operators stay consistent.
                return !(value1 == value2);
            }

            /// <summary>
            /// Indicates whether this instance and a specified object are equal.
            /// </summary>
            /// <param name="obj">Another object to compare to.</param>
            /// <returns>true if obj and this instance are the same type and represent the same value; otherwise, false.</returns>
            public override bool Equals(System.Object obj)
            {
                // Check for null values and compare run-time types.
                if (obj == null)
                {
                    // A struct instance is never equal to null.
                    return false;
                }
                else if (GetType() != obj.GetType())
                {
                    // Only an exact Xmsl_SessionParam matches. A boxed value of any other struct
                    // with the same layout is unequal.
                    return false;
                }

                // This unboxes a copy, so the comparisons read a snapshot of obj.
                NativeMethods.Xmsl_SessionParam sessionParam = (NativeMethods.Xmsl_SessionParam)obj;
                bool isSame;

                // The whole flag word is compared first, so sessions with different active sets
                // are never equal, even when every field they share matches.
                isSame = (m_uiActiveParams == sessionParam.m_uiActiveParams);
                // The user data is compared as a raw value, never by what it points at.
                isSame = isSame && (m_pvUserData == sessionParam.m_pvUserData);

                // The callback pointer takes part only when m_bEventCallback is set in
                // m_uiActiveParams. With the flag clear, two sessions that differ only in a stale
                // callback value are equal. The flag itself was already compared as part of
                // m_uiActiveParams above, so both sides agree on whether to check it.
                if (isSame && m_uiActiveParams.HasFlag(NativeMethods.SessionActiveParams.m_bEventCallback))
                {
                    isSame = isSame && (m_pfnEventNotifyCallback == sessionParam.m_pfnEventNotifyCallback);
                }

                return isSame;
            }

            /// <summary>
            /// Returns the hash code for this instance.
            /// </summary>
            /// <returns>A 32-bit signed integer hash code.</returns>
            public override int GetHashCode()
            {
                // Rotate by 2 to help avoid any self cancelling issues.
                int hash = m_uiActiveParams.GetHashCode();
                // The running hash is shifted left two places and its top bits are folded back in
                // before the next field is added. This makes the field order matter: swapping two
                // fields with different hashes gives a different result. For example, 5 becomes 20
                // before the next term is added.
                hash = (hash << 2) | (hash >> (32 - 2));
                hash += m_pvUserData.GetHashCode();
                hash = (hash << 2) | (hash >> (32 - 2));
                // The callback contributes 0 when its flag is clear, mirroring Equals. A callback
                // value that Equals ignores must not change the hash, or equal sessions could land
                // in different buckets.
                hash += (m_uiActiveParams.HasFlag(NativeMethods.SessionActiveParams.m_bEventCallback)) ?
                        m_pfnEventNotifyCallback.GetHashCode() : 0;

                return hash;
            }
            /// <summary>
            /// Returns a <see cref="System.String"/> that represents the current <see cref="NativeMethods.Xmsl_SessionParam"/>.
            /// </summary>
            /// <returns>A <see cref="System.String"/> that represents the current <see cref="NativeMethods.Xmsl_SessionParam"/>.</returns>
            public override string ToString()
            {
                // Only the flag word is printed, keeping the callback and user-data values out of
                // log text. InvariantCulture makes the output the same on every machine locale.
                return string.Format(CultureInfo.InvariantCulture, "Session active elements = {0}",
                                     m_uiActiveParams);
            }
        }

        /// <summary>
        /// Structure defining an audio input or output
        /// </summary>
        public struct Xmsl_AudioIoInfo
        {
            /// <summary>
            /// The type of audio I/O
            /// </summary>
            public NativeMethods.Xmsl_AudioIoType m_eType;
            /// <summary>
            /// Supported formats
            /// </summary>
            public NativeMethods.Xmsl_AudioFormat m_flSupportedFormats;

            /// <summary>
            /// Implements the operator ==.
            /// </summary>
            /// <param name="value1">The first value to compare.</param>
            /// <param name="value2">The second value to compare.</param>
            /// <returns>
            /// The result of the operator.
            /// </returns>
            public static bool operator ==(NativeMethods.Xmsl_AudioIoInfo value1,
                                           NativeMethods.Xmsl_AudioIoInfo value2)
            {
                // Both operands are boxed for Equals(object), so the type check there always
                // passes.
                return value1.Equals(value2);
            }

            /// <summary>
            /// Implements the operator !=.
            /// </summary>
            /// <param name="value1">The first value to compare.</param>
            /// <param name="value2">The second value to compare.</param>
            /// <returns>
            /// The result of the operator.
            /// </returns>
            public static bool operator !=(NativeMethods.Xmsl_AudioIoInfo value1,
                                           NativeMethods.Xmsl_AudioIoInfo value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Indicates whether this instance and a specified object are equal.
            /// </summary>
            /// <param name="obj">Another object to compare to.</param>
            /// <returns>true if obj and this instance are the same type and represent the same value; otherwise, false.</returns>
            public override bool Equals(System.Object obj)
            {
                // Check for null values and compare run-time types.
                if (obj == null)
                {
                    // A struct instance is never equal to null.
                    return false;
                }
                else if (GetType() != obj.GetType())
                {
                    // The exact type check keeps the unboxing cast below from throwing.
                    return false;
                }

                NativeMethods.Xmsl_AudioIoInfo audioIoInfo = (NativeMethods.Xmsl_AudioIoInfo)obj;
                // Both the type and the supported formats must match. Formats compare as a whole
                // flag value, not by any subset.
                return (m_eType == audioIoInfo.m_eType) &&
                       (m_flSupportedFormats == audioIoInfo.m_flSupportedFormats);
            }

            /// <summary>
            /// Returns the hash code for this instance.
            /// </summary>
            /// <returns>A 32-bit signed integer hash code.</returns>
            public override int GetHashCode()
            {
                // Rotate by 2 to help avoid any self cancelling issues.
                int hash = m_eType.GetHashCode();
                // The type goes in first and is shifted before the formats are added, so swapping
                // the two values changes the hash.
                hash = (hash << 2) | (hash >> (32 - 2));
                hash += m_flSupportedFormats.GetHashCode();

                return hash;
            }

            /// <summary>
            /// Returns a <see cref="System.String"/> that represents the current <see cref="NativeMethods.Xmsl_AudioIoInfo"/>.
            /// </summary>
            /// <returns>A <see cref="System.String"/> that represents the current <see cref="NativeMethods.Xmsl_AudioIoInfo"/>.</returns>
            public override string ToString()
            {
                // An enum with flags prints as its named values, joined by the enum's usual
                // formatting.
                return string.Format(CultureInfo.InvariantCulture, "Type = {0}, Supported formats = [{1}]",
                                     m_eType, m_flSupportedFormats);
            }
        }

        /// <summary>
        /// Structure defining an audio input or output
        /// </summary>
        public struct Xmsl_IoInfo
        {
            /// <summary>
            /// The type of I/O
            /// </summary>
            public NativeMethods.Xmsl_IoInfoType m_eType;
            /// <summary>
            /// Audio I/O information structure
            /// </summary>
            public NativeMethods.Xmsl_AudioIoInfo m_oAudio;

            /// <summary>
            /// Implements the operator ==.
            /// </summary>
            /// <param name="value1">The first value to compare.</param>
            /// <param name="value2">The second value to compare.</param>
            /// <returns>
            /// The result of the operator.
            /// </returns>
            public static bool operator ==(NativeMethods.Xmsl_IoInfo value1,
                                           NativeMethods.Xmsl_IoInfo value2)
            {
                // Both operands are boxed for Equals(object), so the type check there always
                // passes.
                return value1.Equals(value2);
            }

            /// <summary>
            /// Implements the operator !=.
            /// </summary>
            /// <param name="value1">The first value to compare.</param>
            /// <param name="value2">The second value to compare.</param>
            /// <returns>
            /// The result of the operator.
            /// </returns>
            public static bool operator !=(NativeMethods.Xmsl_IoInfo value1,
                                           NativeMethods.Xmsl_IoInfo value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Indicates whether this instance and a specified object are equal.
            /// </summary>
            /// <param name="obj">Another object to compare to.</param>
            /// <returns>true if obj and this instance are the same type and represent the same value; otherwise, false.</returns>
            public override bool Equals(System.Object obj)
            {
                // Check for null values and compare run-time types.
                if (obj == null)
                {
                    // A struct instance is never equal to null.
                    return false;
                }
                else if (GetType() != obj.GetType())
                {
                    // The exact type check keeps the unboxing cast below from throwing.
                    return false;
                }

                NativeMethods.Xmsl_IoInfo ioInfo = (NativeMethods.Xmsl_IoInfo)obj;
                // The audio member is compared through its own == operator, which in turn compares
                // its type and formats.
                return (m_eType == ioInfo.m_eType) && (m_oAudio == ioInfo.m_oAudio);
            }

            /// <summary>
            /// Returns the hash code for this instance.
            /// </summary>
            /// <returns>A 32-bit signed integer hash code.</returns>
            public override int GetHashCode()
            {
                // Rotate by 2 to help avoid any self cancelling issues.
                int hash = m_eType.GetHashCode();
                hash = (hash << 2) | (hash >> (32 - 2));
                // The nested hash is added as is, so any change to Xmsl_AudioIoInfo hashing
                // changes this result too.
                hash += m_oAudio.GetHashCode();

                return hash;
            }

            /// <summary>
            /// Returns a <see cref="System.String"/> that represents the current <see cref="NativeMethods.Xmsl_IoInfo"/>.
            /// </summary>
            /// <returns>A <see cref="System.String"/> that represents the current <see cref="NativeMethods.Xmsl_IoInfo"/>.</returns>
            public override string ToString()
            {
                // The nested structure's ToString supplies the bracketed text.
                return string.Format(CultureInfo.InvariantCulture, "Type = {0}, Audio I/O info = [{1}]",
                                     m_eType, m_oAudio);
            }
        }
        /// <summary>
        /// Structure with audio volume information
        /// </summary>
        public struct Xmsl_AudioVolumeInfo
        {
            /// <summary>
            /// The minimum volume that can be set, in device specific units
            /// </summary>
            public System.UInt32 m_uiMinVolume;
            /// <summary>
            /// The maximum volume that can be set, in device specific units
            /// </summary>
            public System.UInt32 m_uiMaxVolume;
            /// <summary>
            /// The current volume setting, in device specific units
            /// </summary>
            public System.UInt32 m_uiCurVolume;
            /// <summary>
            /// The current muted state
            /// </summary>
            [MarshalAs (UnmanagedType.Bool)]
            public System.Boolean m_bMuted;
            /// <summary>
            /// The minimum gain that is possible for the volume setting, in millidecibels
            /// </summary>
            public System.Int32 m_iMinVolumeGainDb;
            /// <summary>
            /// The maximum gain that is possible for the volume setting, in millidecibels
            /// </summary>
            public System.Int32 m_iMaxVolumeGainDb;
            /// <summary>
            /// The current gain being applied by the volume setting, in millidecibels
            /// </summary>
            public System.Int32 m_iCurVolumeGainDb;
            /// <summary>
            /// Implements the operator ==.
            /// </summary>
            /// <param name="value1">The first value to compare.</param>
            /// <param name="value2">The second value to compare.</param>
            /// <returns>
            /// The result of the operator.
            /// </returns>
            public static bool operator ==(NativeMethods.Xmsl_AudioVolumeInfo value1,
                                           NativeMethods.Xmsl_AudioVolumeInfo value2)
            {
                // Both operands are boxed for Equals(object), so the type check there always
                // passes.
                return value1.Equals(value2);
            }

            /// <summary>
            /// Implements the operator !=.
            /// </summary>
            /// <param name="value1">The first value to compare.</param>
            /// <param name="value2">The second value to compare.</param>
            /// <returns>
            /// The result of the operator.
            /// </returns>
            public static bool operator !=(NativeMethods.Xmsl_AudioVolumeInfo value1,
                                           NativeMethods.Xmsl_AudioVolumeInfo value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Indicates whether this instance and a specified object are equal.
            /// </summary>
            /// <param name="obj">Another object to compare to.</param>
            /// <returns>true if obj and this instance are the same type and represent the same value; otherwise, false.</returns>
            public override bool Equals(System.Object obj)
            {
                // Check for null values and compare run-time types.
                if (obj == null)
                {
                    // A struct instance is never equal to null.
                    return false;
                }
                else if (GetType() != obj.GetType())
                {
                    // The exact type check keeps the unboxing cast below from throwing.
                    return false;
                }

                NativeMethods.Xmsl_AudioVolumeInfo audioVolumeInfo =
                    (NativeMethods.Xmsl_AudioVolumeInfo)obj;
                // The fields are checked in declaration order, and the first mismatch
                // short-circuits the rest.
                return (m_uiMinVolume == audioVolumeInfo.m_uiMinVolume) &&
                       (m_uiMaxVolume == audioVolumeInfo.m_uiMaxVolume) &&
                       (m_uiCurVolume == audioVolumeInfo.m_uiCurVolume) &&
                       (m_bMuted == audioVolumeInfo.m_bMuted) &&
                       (m_iMinVolumeGainDb == audioVolumeInfo.m_iMinVolumeGainDb) &&
                       (m_iMaxVolumeGainDb == audioVolumeInfo.m_iMaxVolumeGainDb) &&
                       (m_iCurVolumeGainDb == audioVolumeInfo.m_iCurVolumeGainDb);
            }

            /// <summary>
            /// Returns the hash code for this instance.
            /// </summary>
            /// <returns>A 32-bit signed integer hash code.</returns>
            public override int GetHashCode()
            {
                // Rotate by 2 to help avoid any self cancelling issues.
                int hash = m_uiMinVolume.GetHashCode();
                // The fields are folded in the order they are declared. Changing that order
                // changes every stored hash value, though equality is unaffected.
                hash = (hash << 2) | (hash >> (32 - 2));
                hash += m_uiMaxVolume.GetHashCode();
                hash = (hash << 2) | (hash >> (32 - 2));
                hash += m_uiCurVolume.GetHashCode();
                hash = (hash << 2) | (hash >> (32 - 2));
                // A bool contributes 1 or 0 here.
                hash += m_bMuted.GetHashCode();
                hash = (hash << 2) | (hash >> (32 - 2));
                hash += m_iMinVolumeGainDb.GetHashCode();
                hash = (hash << 2) | (hash >> (32 - 2));
                hash += m_iMaxVolumeGainDb.GetHashCode();
                hash = (hash << 2) | (hash >> (32 - 2));
                hash += m_iCurVolumeGainDb.GetHashCode();

                return hash;
            }

            /// <summary>
            /// Returns a <see cref="System.String"/> that represents the current <see cref="NativeMethods.Xmsl_AudioVolumeInfo"/>.
            /// </summary>
            /// <returns>A <see cref="System.String"/> that represents the current <see cref="NativeMethods.Xmsl_AudioVolumeInfo"/>.</returns>
            public override string ToString()
            {
                // InvariantCulture keeps the number formatting independent of the machine locale.
                // The gain values are printed in the same millidecibel units the device reports.
                return string.Format(CultureInfo.InvariantCulture, "Volume min = {0}, max = {1}, current = {2}, muted = {3}; Gain min = {4}, max = {5} current = {6}",
                                     m_uiMinVolume, m_uiMaxVolume, m_uiCurVolume, m_bMuted,
                                     m_iMinVolumeGainDb, m_iMaxVolumeGainDb, m_iCurVolumeGainDb);
            }
        }

        /// <summary>
        /// Structure used to hold video content stream information.
        /// </summary>
        public struct Xmsl_VideoContentInfo
        {
            /// <summary>
            /// Flags indicating which member variables are relevant
            /// </summary>
            public NativeMethods.VideoContentInfoActiveParams m_uiActiveParams;
            /// <summary>
            /// Is video present?
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public System.Boolean m_bVideoPresent;
            /// <summary>
            /// Video mode parameters
            /// </summary>
            public NativeMethods.Xmsl_VideoMode m_oMode;
            /// <summary>
            /// Pixel format being received by device
            /// </summary>
            public NativeMethods.Xmsl_PixelFormat m_ePixelFormat;
            /// <summary>
            /// Is the content encrypted?
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public System.Boolean m_bEncrypted;
            /// <summary>
            /// Is the content low latency?
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public System.Boolean m_bLowLatency;

            /// <summary>
            /// Implements the operator ==.
            /// </summary>
            /// <param name="value1">The first value to compare.</param>
            /// <param name="value2">The second value to compare.</param>
            /// <returns>
            /// The result of the operator.
            /// </returns>
            public static bool operator ==(NativeMethods.Xmsl_VideoContentInfo value1,
                                           NativeMethods.Xmsl_VideoContentInfo value2)
            {
                // This routes through the flag-aware Equals, so members marked inactive are
                // ignored.
                return value1.Equals(value2);
            }

            /// <summary>
            /// Implements the operator !=.
            /// </summary>
            /// <param name="value1">The first value to compare.</param>
            /// <param name="value2">The second value to compare.</param>
            /// <returns>
            /// The result of the operator.
            /// </returns>
            public static bool operator !=(NativeMethods.Xmsl_VideoContentInfo value1,
                                           NativeMethods.Xmsl_VideoContentInfo value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Indicates whether this instance and a specified object are equal.
            /// </summary>
            /// <param name="obj">Another object to compare to.</param>
            /// <returns>true if obj and this instance are the same type and represent the same value; otherwise, false.</returns>
            public override bool Equals(System.Object obj)
            {
                // Check for null values and compare run-time types.
                if (obj == null)
                {
                    // A struct instance is never equal to null.
                    return false;
                }
                else if (GetType() != obj.GetType())
                {
                    // The exact type check keeps the unboxing cast below from throwing.
                    return false;
                }

                NativeMethods.Xmsl_VideoContentInfo videoContentInfo =
                    (NativeMethods.Xmsl_VideoContentInfo)obj;

                // Each optional member is handled in two steps. First, both sides must agree on
                // whether its flag is set; otherwise they are unequal. Then the member value is
                // compared only when the flag is set. A member whose flag is clear is ignored,
                // whatever bytes it holds.
                if (m_uiActiveParams.HasFlag(NativeMethods.VideoContentInfoActiveParams.m_bVideoPresent) !=
                    videoContentInfo.m_uiActiveParams.HasFlag(NativeMethods.VideoContentInfoActiveParams.m_bVideoPresent))
                {
                    return false;
                }
                else if (m_uiActiveParams.HasFlag(NativeMethods.VideoContentInfoActiveParams.m_bVideoPresent) &&
                         (m_bVideoPresent != videoContentInfo.m_bVideoPresent))
                {
                    return false;
                }

                // The mode is compared through its own != operator, so its equality rules apply
                // here.
                if (m_uiActiveParams.HasFlag(NativeMethods.VideoContentInfoActiveParams.m_bMode) !=
                    videoContentInfo.m_uiActiveParams.HasFlag(NativeMethods.VideoContentInfoActiveParams.m_bMode))
                {
                    return false;
                }
                else if (m_uiActiveParams.HasFlag(NativeMethods.VideoContentInfoActiveParams.m_bMode) &&
                         (m_oMode != videoContentInfo.m_oMode))
                {
                    return false;
                }

                // This follows the same two-step rule as above, here for the pixel format.
                if (m_uiActiveParams.HasFlag(NativeMethods.VideoContentInfoActiveParams.m_bPixelFormat) !=
                    videoContentInfo.m_uiActiveParams.HasFlag(NativeMethods.VideoContentInfoActiveParams.m_bPixelFormat))
                {
                    return false;
                }
                else if (m_uiActiveParams.HasFlag(NativeMethods.VideoContentInfoActiveParams.m_bPixelFormat) &&
                         (m_ePixelFormat != videoContentInfo.m_ePixelFormat))
                {
                    return false;
                }

                // This follows the same two-step rule, here for the encrypted flag.
                if (m_uiActiveParams.HasFlag(NativeMethods.VideoContentInfoActiveParams.m_bEncrypted) !=
                    videoContentInfo.m_uiActiveParams.HasFlag(NativeMethods.VideoContentInfoActiveParams.m_bEncrypted))
                {
                    return false;
                }
                else if (m_uiActiveParams.HasFlag(NativeMethods.VideoContentInfoActiveParams.m_bEncrypted) &&
                         (m_bEncrypted != videoContentInfo.m_bEncrypted))
                {
                    return false;
                }

                // This follows the same two-step rule, here for low latency.
                if (m_uiActiveParams.HasFlag(NativeMethods.VideoContentInfoActiveParams.m_bLowLatency) !=
                    videoContentInfo.m_uiActiveParams.HasFlag(NativeMethods.VideoContentInfoActiveParams.m_bLowLatency))
                {
                    return false;
                }
                else if (m_uiActiveParams.HasFlag(NativeMethods.VideoContentInfoActiveParams.m_bLowLatency) &&
                         (m_bLowLatency != videoContentInfo.m_bLowLatency))
                {
                    return false;
                }

                // This is reached only when every flag agrees and every member marked active
                // matches.
                return true;
            }

            /// <summary>
            /// Returns the hash code for this instance.
            /// </summary>
            /// <returns>A 32-bit signed integer hash code.</returns>
            public override int GetHashCode()
            {
                // Rotate by 2 to help avoid any self cancelling issues.
                int hash = m_uiActiveParams.GetHashCode();

                // Each member adds its hash only when its flag is set and adds 0 otherwise, in the
                // same order as Equals. This keeps values whose inactive members differ in the
                // same bucket.
                hash = (hash << 2) | (hash >> (32 - 2));
                // A bool hashes to 1 for true and 0 for false. A present flag with value false
                // therefore adds the same 0 as a clear flag, and only the flag word at the start
                // tells them apart.
                hash += (m_uiActiveParams.HasFlag(NativeMethods.VideoContentInfoActiveParams.m_bVideoPresent)) ?
                        m_bVideoPresent.GetHashCode() : 0;
                hash = (hash << 2) | (hash >> (32 - 2));
                hash += (m_uiActiveParams.HasFlag(NativeMethods.VideoContentInfoActiveParams.m_bMode)) ?
                        m_oMode.GetHashCode() : 0;
                hash = (hash << 2) | (hash >> (32 - 2));
                hash += (m_uiActiveParams.HasFlag(NativeMethods.VideoContentInfoActiveParams.m_bPixelFormat)) ?
                        m_ePixelFormat.GetHashCode() : 0;
                hash = (hash << 2) | (hash >> (32 - 2));
                hash += (m_uiActiveParams.HasFlag(NativeMethods.VideoContentInfoActiveParams.m_bEncrypted)) ?
                        m_bEncrypted.GetHashCode() : 0;
                hash = (hash << 2) | (hash >> (32 - 2));
                hash += (m_uiActiveParams.HasFlag(NativeMethods.VideoContentInfoActiveParams.m_bLowLatency)) ?
                        m_bLowLatency.GetHashCode() : 0;

                return hash;
            }

            /// <summary>
            /// Returns a <see cref="System.String"/> that represents the current <see cref="NativeMethods.Xmsl_VideoContentInfo"/>.
            /// </summary>
            /// <returns>A <see cref="System.String"/> that represents the current <see cref="NativeMethods.Xmsl_VideoContentInfo"/>.</returns>
            public override string ToString()
            {
                // Parts are appended in a fixed order, and each part after the first is preceded
                // by ", ". With no flags set, the result is an empty string.
                string retVal = String.Empty;

                // Only members marked active are printed, so stale values never show up in text.
                if (m_uiActiveParams.HasFlag(NativeMethods.VideoContentInfoActiveParams.m_bVideoPresent))
                {
                    // On this first branch retVal is always empty here, so no separator is added.
                    // The check keeps all branches alike, so they can be reordered.
                    if (retVal.Length > 0)
                    {
                        retVal += ", ";
                    }

                    retVal += "Video Present " + m_bVideoPresent;
                }

                if (m_uiActiveParams.HasFlag(NativeMethods.VideoContentInfoActiveParams.m_bMode))
                {
                    if (retVal.Length > 0)
                    {
                        retVal += ", ";
                    }

                    // The mode is formatted through its own ToString.
                    retVal += "Video Mode " + m_oMode;
                }

                if (m_uiActiveParams.HasFlag(NativeMethods.VideoContentInfoActiveParams.m_bPixelFormat))
                {
                    if (retVal.Length > 0)
                    {
                        retVal += ", ";
                    }

                    retVal += "Pixel Format " + m_ePixelFormat;
                }

                if (m_uiActiveParams.HasFlag(NativeMethods.VideoContentInfoActiveParams.m_bEncrypted))
                {
                    if (retVal.Length > 0)
                    {
                        retVal += ", ";
                    }

                    retVal += "Encrypted " + m_bEncrypted;
                }

                if (m_uiActiveParams.HasFlag(NativeMethods.VideoContentInfoActiveParams.m_bLowLatency))
                {
                    if (retVal.Length > 0)
                    {
                        retVal += ", ";
                    }

                    retVal += "Low latency " + m_bLowLatency;
                }

                return retVal;
            }
        }

        /// <summary>
        /// Structure used to hold audio content stream information.
        /// </summary>
        public struct Xmsl_AudioContentInfo
        {
            /// <summary>
            /// Flags indicating which member variables are relevant
            /// </summary>
            public NativeMethods.AudioContentInfoActiveParams m_uiActiveParams;
            /// <summary>
            /// Is audio present?
            /// </summary>
            [MarshalAs (UnmanagedType.Bool)]
            public System.Boolean m_bAudioPresent;
            /// <summary>
            /// Audio parameters
            /// </summary>
            public NativeMethods.Xmsl_AudioParameters m_oParameters;
            /// <summary>
            /// AAC profile
            /// </summary>
            public NativeMethods.Xmsl_AacProfile m_eAacProfile;
            /// <summary>
            /// Is the content encrypted?
            /// </summary>
            [MarshalAs (UnmanagedType.Bool)]
            public System.Boolean m_bEncrypted;

            /// <summary>
            /// Implements the operator ==.
            /// </summary>
            /// <param name="value1">The first value to compare.</param>
            /// <param name="value2">The second value to compare.</param>
            /// <returns>
            /// The result of the operator.
            /// </returns>
            public static bool operator ==(NativeMethods.Xmsl_AudioContentInfo value1,
                                           NativeMethods.Xmsl_AudioContentInfo value2)
            {
                // This routes through the flag-aware Equals, so members marked inactive are
                // ignored.
                return value1.Equals(value2);
            }

            /// <summary>
            /// Implements the operator !=.
            /// </summary>
            /// <param name="value1">The first value to compare.</param>
            /// <param name="value2">The second value to compare.</param>
            /// <returns>
            /// The result of the operator.
            /// </returns>
            public static bool operator !=(NativeMethods.Xmsl_AudioContentInfo value1,
                                           NativeMethods.Xmsl_AudioContentInfo value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Indicates whether this instance and a specified object are equal.
            /// </summary>
            /// <param name="obj">Another object to compare to.</param>
            /// <returns>true if obj and this instance are the same type and represent the same value; otherwise, false.</returns>
            public override bool Equals(System.Object obj)
            {
                // Check for null values and compare run-time types.
                if (obj == null)
                {
                    // A struct instance is never equal to null.
                    return false;
                }
                else if (GetType() != obj.GetType())
                {
                    // The exact type check keeps the unboxing cast below from throwing.
                    return false;
                }

                NativeMethods.Xmsl_AudioContentInfo audioContentInfo =
                    (NativeMethods.Xmsl_AudioContentInfo)obj;

                // This is the same two-step rule as for video: the flags must agree, and the value
                // counts only when its flag is set.
                if (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bAudioPresent) !=
                    audioContentInfo.m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bAudioPresent))
                {
                    return false;
                }
                else if (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bAudioPresent) &&
                         (m_bAudioPresent != audioContentInfo.m_bAudioPresent))
                {
                    return false;
                }

                // The parameters are compared through their own != operator.
                if (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bParameters) !=
                    audioContentInfo.m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bParameters))
                {
                    return false;
                }
                else if (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bParameters) &&
                         (m_oParameters != audioContentInfo.m_oParameters))
                {
                    return false;
                }

                // This follows the same two-step rule, here for the AAC profile.
                if (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bAacProfile) !=
                    audioContentInfo.m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bAacProfile))
                {
                    return false;
                }
                else if (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bAacProfile) &&
                         (m_eAacProfile != audioContentInfo.m_eAacProfile))
                {
                    return false;
                }

                // This follows the same two-step rule, here for the encrypted flag.
                if (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bEncrypted) !=
                    audioContentInfo.m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bEncrypted))
                {
                    return false;
                }
                else if (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bEncrypted) &&
                         (m_bEncrypted != audioContentInfo.m_bEncrypted))
                {
                    return false;
                }

                // This is reached only when all four flags agree and every active member matches.
                return true;
            }

            /// <summary>
            /// Returns the hash code for this instance.
            /// </summary>
            /// <returns>A 32-bit signed integer hash code.</returns>
            public override int GetHashCode()
            {
                // Rotate by 2 to help avoid any self cancelling issues.
                int hash = m_uiActiveParams.GetHashCode();
                // Inactive members add 0, in the same order as Equals, so the hash follows the
                // equality rule.
                hash = (hash << 2) | (hash >> (32 - 2));
                hash += (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bAudioPresent)) ?
                        m_bAudioPresent.GetHashCode() : 0;
                hash = (hash << 2) | (hash >> (32 - 2));
                hash += (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bParameters)) ?
                        m_oParameters.GetHashCode() : 0;
                hash = (hash << 2) | (hash >> (32 - 2));
                hash += (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bAacProfile)) ?
                        m_eAacProfile.GetHashCode() : 0;
                hash = (hash << 2) | (hash >> (32 - 2));
                hash += (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bEncrypted)) ?
                        m_bEncrypted.GetHashCode() : 0;

                return hash;
            }

            /// <summary>
            /// Returns a <see cref="System.String"/> that represents the current <see cref="NativeMethods.Xmsl_AudioContentInfo"/>.
            /// </summary>
            /// <returns>A <see cref="System.String"/> that represents the current <see cref="NativeMethods.Xmsl_AudioContentInfo"/>.</returns>
            public override string ToString()
            {
                // With no flags set, the text is empty. Otherwise, the active parts are joined by
                // ", ".
                string retVal = String.Empty;

                // The order here is presence, parameters, profile, then encryption, matching the
                // flag bit order.
                if (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bAudioPresent))
                {
                    if (retVal.Length > 0)
                    {
                        retVal += ", ";
                    }

                    retVal += "Audio Present " + m_bAudioPresent;
                }

                if (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bParameters))
                {
                    if (retVal.Length > 0)
                    {
                        retVal += ", ";
                    }

                    // The parameters are formatted through their own ToString.
                    retVal += "Parameters " + m_oParameters;
                }

                if (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bAacProfile))
                {
                    if (retVal.Length > 0)
                    {
                        retVal += ", ";
                    }

                    retVal += "AAC Profile " + m_eAacProfile;
                }

                if (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bEncrypted))
                {
                    if (retVal.Length > 0)
                    {
                        retVal += ", ";
                    }

                    retVal += "Encrypted " + m_bEncrypted;
                }

                return retVal;
            }
        }

        /// <summary>
        /// Structure used to hold information about a monitor.
        /// </summary>
        public struct Xmsl_MonitorInfo
        {
            /// <summary>
            /// Is the device currently connected by HDMI?
            /// </summary>
            [MarshalAs (UnmanagedType.Bool)]
            public System.Boolean m_bIsConnected;
            /// <summary>
            /// The size of the current EDID
            /// </summary>
            public System.UInt32 m_uiEdidSize;
            /// <summary>
            /// Is the device capable of overriding the current EDID?
            /// </summary>
            [MarshalAs (UnmanagedType.Bool)]
            public System.Boolean m_bEdidOverrideSupported;
            /// <summary>
            /// The size of the override EDID
            /// </summary>
            public System.UInt32 m_uiEdidOverrideSize;

            /// <summary>
            /// Implements the operator ==.
            /// </summary>
            /// <param name="value1">The first value to compare.</param>
            /// <param name="value2">The second value to compare.</param>
            /// <returns>
            /// The result of the operator.
            /// </returns>
            public static bool operator ==(NativeMethods.Xmsl_MonitorInfo value1,
                                           NativeMethods.Xmsl_MonitorInfo value2)
            {
                // Both operands are boxed for Equals(object).
                return value1.Equals(value2);
            }

            /// <summary>
            /// Implements the operator !=.
            /// </summary>
            /// <param name="value1">The first value to compare.</param>
            /// <param name="value2">The second value to compare.</param>
            /// <returns>
            /// The result of the operator.
            /// </returns>
            public static bool operator !=(NativeMethods.Xmsl_MonitorInfo value1,
                                           NativeMethods.Xmsl_MonitorInfo value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Indicates whether this instance and a specified object are equal.
            /// </summary>
            /// <param name="obj">Another object to compare to.</param>
            /// <returns>true if obj and this instance are the same type and represent the same value; otherwise, false.</returns>
            public override bool Equals(System.Object obj)
            {
                // Check for null values and compare run-time types.
                if (obj == null)
                {
                    // A struct instance is never equal to null.
                    return false;
                }
                else if (GetType() != obj.GetType())
                {
                    // The exact type check keeps the unboxing cast below from throwing.
                    return false;
                }

                NativeMethods.Xmsl_MonitorInfo monitorInfo =
                    (NativeMethods.Xmsl_MonitorInfo)obj;
                // All four fields must match. The EDID sizes are compared as plain numbers; no
                // EDID bytes are involved.
                return (m_bIsConnected == monitorInfo.m_bIsConnected) &&
                       (m_uiEdidSize == monitorInfo.m_uiEdidSize) &&
                       (m_bEdidOverrideSupported == monitorInfo.m_bEdidOverrideSupported) &&
                       (m_uiEdidOverrideSize == monitorInfo.m_uiEdidOverrideSize);
            }

            /// <summary>
            /// Returns the hash code for this instance.
            /// </summary>
            /// <returns>A 32-bit signed integer hash code.</returns>
            public override int GetHashCode()
            {
                // Rotate by 2 to help avoid any self cancelling issues.
                int hash = m_bIsConnected.GetHashCode();
                // The fold order follows the declaration order: connected, size, override support,
                // override size.
                hash = (hash << 2) | (hash >> (32 - 2));
                hash += m_uiEdidSize.GetHashCode();
                hash = (hash << 2) | (hash >> (32 - 2));
                hash += m_bEdidOverrideSupported.GetHashCode();
                hash = (hash << 2) | (hash >> (32 - 2));
                hash += m_uiEdidOverrideSize.GetHashCode();

                return hash;
            }

            /// <summary>
            /// Returns a <see cref="System.String"/> that represents the current <see cref="NativeMethods.Xmsl_MonitorInfo"/>.
            /// </summary>
            /// <returns>A <see cref="System.String"/> that represents the current <see cref="NativeMethods.Xmsl_MonitorInfo"/>.</returns>
            public override string ToString()
            {
                // InvariantCulture keeps the numbers free of locale digit grouping.
                return string.Format(CultureInfo.InvariantCulture, "Is connected = {0}, EDID size = {1}, EDID override supported = {2}, EDID override size = {3}",
                                     m_bIsConnected, m_uiEdidSize, m_bEdidOverrideSupported, m_uiEdidOverrideSize);
            }
        }

        /// <summary>
        /// Structure used to hold a Vout Identifier.
        /// </summary>
        public struct Xmsl_VoutId
        {
            /// <summary>
            /// Vout type
            /// </summary>
            public NativeMethods.Xmsl_VoutType m_eVoutType;
            /// <summary>
            /// Vout index
            /// </summary>
            public System.UInt32 m_uiVoutIndex;

            /// <summary>
            /// Implements the operator ==.
            /// </summary>
            /// <param name="value1">The first value to compare.</param>
            /// <param name="value2">The second value to compare.</param>
            /// <returns>
            /// The result of the operator.
            /// </returns>
            public static bool operator ==(NativeMethods.Xmsl_VoutId value1,
                                           NativeMethods.Xmsl_VoutId value2)
            {
                // Both operands are boxed for Equals(object).
                return value1.Equals(value2);
            }

            /// <summary>
            /// Implements the operator !=.
            /// </summary>
            /// <param name="value1">The first value to compare.</param>
            /// <param name="value2">The second value to compare.</param>
            /// <returns>
            /// The result of the operator.
            /// </returns>
            public static bool operator !=(NativeMethods.Xmsl_VoutId value1,
                                           NativeMethods.Xmsl_VoutId value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Indicates whether this instance and a specified object are equal.
            /// </summary>
            /// <param name="obj">Another object to compare to.</param>
            /// <returns>true if obj and this instance are the same type and represent the same value; otherwise, false.</returns>
            public override bool Equals(System.Object obj)
            {
                // Check for null values and compare run-time types.
                if (obj == null)
                {
                    // A struct instance is never equal to null.
                    return false;
                }
                else if (GetType() != obj.GetType())
                {
                    // The exact type check keeps the unboxing cast below from throwing.
                    return false;
                }

                NativeMethods.Xmsl_VoutId voutId = (NativeMethods.Xmsl_VoutId)obj;
                // An identifier matches only when both the index and the type match. The same
                // index under different types is a different output.
                return (m_uiVoutIndex == voutId.m_uiVoutIndex) &&
                       (m_eVoutType == voutId.m_eVoutType);
            }

            /// <summary>
            /// Returns the hash code for this instance.
            /// </summary>
            /// <returns>A 32-bit signed integer hash code.</returns>
            public override int GetHashCode()
            {
                // Rotate by 2 to help avoid any self cancelling issues.
                int hash = m_eVoutType.GetHashCode();
                // The type is shifted before the index is added. Type 1 with index 0 gives 4,
                // while type 0 with index 4 also gives 4, so collisions are possible and Equals
                // decides.
                hash = (hash << 2) | (hash >> (32 - 2));
                hash += m_uiVoutIndex.GetHashCode();
                return hash;
            }

            /// <summary>
            /// Returns a <see cref="System.String"/> that represents the current <see cref="NativeMethods.Xmsl_VoutId"/>.
            /// </summary>
            /// <returns>A <see cref="System.String"/> that represents the current <see cref="NativeMethods.Xmsl_VoutId"/>.</returns>
            public override string ToString()
            {
                // The type prints as its enum name and the index as a decimal number.
                return string.Format(CultureInfo.InvariantCulture, "Vout type = {0}, Index = {1}",
                                     m_eVoutType, m_uiVoutIndex);
            }
        }

        /// <summary>
        /// This pairs a video input index with the output identifier it maps to. Both take part in
        /// equality and hashing.
        /// </summary>
        public struct Xmsl_VinPassthroughInfo
        {
            public System.UInt32 m_uiVinIndex;
            public NativeMethods.Xmsl_VoutId m_oVoutId;
            /// <summary>
            /// Implements the operator ==.
            /// </summary>
            /// <param name="value1">The first value to compare.</param>
            /// <param name="value2">The second value to compare.</param>
            /// <returns>
            /// The result of the operator.
            /// </returns>
            public static bool operator ==(NativeMethods.Xmsl_VinPassthroughInfo value1,
                                           NativeMethods.Xmsl_VinPassthroughInfo value2)
            {
                // Both operands are boxed for Equals(object).
                return value1.Equals(value2);
            }

            /// <summary>
            /// Implements the operator !=.
            /// </summary>
            /// <param name="value1">The first value to compare.</param>
            /// <param name="value2">The second value to compare.</param>
            /// <returns>
            /// The result of the operator.
            /// </returns>
            public static bool operator !=(NativeMethods.Xmsl_VinPassthroughInfo value1,
                                           NativeMethods.Xmsl_VinPassthroughInfo value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Indicates whether this instance and a specified object are equal.
            /// </summary>
            /// <param name="obj">Another object to compare to.</param>
            /// <returns>true if obj and this instance are the same type and represent the same value; otherwise, false.</returns>
            public override bool Equals(System.Object obj)
            {
                // Check for null values and compare run-time types.
                if (obj == null)
                {
                    // A struct instance is never equal to null.
                    return false;
                }
                else if (GetType() != obj.GetType())
                {
                    // The exact type check keeps the unboxing cast below from throwing.
                    return false;
                }

                NativeMethods.Xmsl_VinPassthroughInfo voutId = (NativeMethods.Xmsl_VinPassthroughInfo)obj;
                // The output identifier is compared through Xmsl_VoutId's ==, so its type and
                // index must both match.
                return (m_uiVinIndex == voutId.m_uiVinIndex) &&
                       (m_oVoutId == voutId.m_oVoutId);
            }

            /// <summary>
            /// Returns the hash code for this instance.
            /// </summary>
            /// <returns>A 32-bit signed integer hash code.</returns>
            public override int GetHashCode()
            {
                // Rotate by 2 to help avoid any self cancelling issues.
                int hash = m_uiVinIndex.GetHashCode();
                // The input index goes in first, then the nested identifier hash is added after
                // the shift.
                hash = (hash << 2) | (hash >> (32 - 2));
                hash += m_oVoutId.GetHashCode();
                return hash;
            }

            /// <summary>
            /// Returns a <see cref="System.String"/> that represents the current <see cref="NativeMethods.Xmsl_VinPassthroughInfo"/>.
            /// </summary>
            /// <returns>A <see cref="System.String"/> that represents the current <see cref="NativeMethods.Xmsl_VinPassthroughInfo"/>.</returns>
            public override string ToString()
            {
                // The identifier is printed through Xmsl_VoutId's ToString.
                return string.Format(CultureInfo.InvariantCulture, "Video Input Index = {0}, Identifier = {1}",
                                     m_uiVinIndex, m_oVoutId);
            }
        }

        /// <summary>
        /// Structure to set the WOL state.
        /// </summary>
        public struct LBoard_CustomCall_WakeOnLanEnableState
        {
            /// <summary>
            /// Boolean to store the WakeOnLan enable state.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public System.Boolean bWakeOnLanEnable;

            /// <summary>
            /// Implements the operator ==.
            /// </summary>
            /// <param name="value1">The first value to compare.</param>
            /// <param name="value2">The second value to compare.</param>
            /// <returns>
            /// The result of the operator.
            /// </returns>
            public static bool operator ==(NativeMethods.LBoard_CustomCall_WakeOnLanEnableState value1,
                                           NativeMethods.LBoard_CustomCall_WakeOnLanEnableState value2)
            {
                // Both operands are boxed for Equals(object).
                return value1.Equals(value2);
            }

            /// <summary>
            /// Implements the operator !=.
            /// </summary>
            /// <param name="value1">The first value to compare.</param>
            /// <param name="value2">The second value to compare.</param>
            /// <returns>
            /// The result of the operator.
            /// </returns>
            public static bool operator !=(NativeMethods.LBoard_CustomCall_WakeOnLanEnableState value1,
                                           NativeMethods.LBoard_CustomCall_WakeOnLanEnableState value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Indicates whether this instance and a specified object are equal.
            /// </summary>
            /// <param name="obj">Another object to compare to.</param>
            /// <returns>true if obj and this instance are the same type and represent the same value; otherwise, false.</returns>
            public override bool Equals(System.Object obj)
            {
                // Check for null values and compare run-time types.
                if (obj == null)
                {
                    // A struct instance is never equal to null.
                    return false;
                }
                else if (GetType() != obj.GetType())
                {
                    // The exact type check keeps the unboxing cast below from throwing.
                    return false;
                }

                // The type was checked above, so this unboxing cast cannot fail.
                NativeMethods.LBoard_CustomCall_WakeOnLanEnableState value = (NativeMethods.LBoard_CustomCall_WakeOnLanEnableState)obj;
                // One field decides equality, so this matches plain bool equality.
                return (bWakeOnLanEnable == value.bWakeOnLanEnable);
            }

            /// <summary>
            /// Returns the hash code for this instance.
            /// </summary>
            /// <returns>A 32-bit signed integer hash code.</returns>
            public override int GetHashCode()
            {
                // The hash is 1 when enabled and 0 when disabled.
                int hash = bWakeOnLanEnable.GetHashCode();
                return hash;
            }

            /// <summary>
            /// Returns a <see cref="System.String"/> that represents the current <see cref="NativeMethods.LBoard_CustomCall_WakeOnLanEnableState"/>.
            /// </summary>
            /// <returns>A <see cref="System.String"/> that represents the current <see cref="NativeMethods.LBoard_CustomCall_WakeOnLanEnableState"/>.</returns>
            public override string ToString()
            {
                // Only the enable state is printed.
                return string.Format(CultureInfo.InvariantCulture, "Enabled = {0}", bWakeOnLanEnable);
            }
        }

        /// <summary>
        /// Structure defining date format YYYYMMDD.
        /// </summary>
        public struct LBoard_Date
        {
            /// <summary>
            /// 32bit unsined int YYYYMMDD format.
            /// </summary>
            [SuppressMessage("StyleCop.CSharp.SpacingRules",
                             "SA1008:OpeningParenthesisMustBeSpacedCorrectly",
                             Justification = "Use of SuppresMessageAttribute to resolve StyleCop bug that generates the same warning with the fix everyone suggests.")]
            public System.UInt32 uiValue;

            /// <summary>
            /// Year component in YYYYMMDD.
            /// </summary>
            public int Year => (int)(uiValue >> 16 & 0xFFFF);

            /// <summary>
            /// Month component in YYYYMMDD.
            /// </summary>
            public int Month => (int)(uiValue >> 8 & 0xFF);

            /// <summary>
            /// Day component in YYYYMMDD.
            /// </summary>
            public int Day => (int)uiValue & 0xFF;

            /// <summary>
            /// Explicit cast operator.
            /// </summary>
            /// <param name="date">Date to cast.</param>
            public static explicit operator DateTime(NativeMethods.LBoard_Date date)
            {
                // DateTime's constructor throws ArgumentOutOfRangeException when a component is
                // out of range. A Month of 0 or above 12, a Day of 0 or past the month's end, or a
                // Year of 0 all throw here, so check the value before casting if it may not hold a
                // real calendar day.
                return new DateTime(date.Year, date.Month, date.Day);
            }

            /// <summary>
            /// Equality operator.
            /// </summary>
            /// <param name="left">the left side of the test statement.</param>
            /// <param name="right">The right side of the test statemnet.</param>
            public static bool operator ==(NativeMethods.LBoard_Date left, NativeMethods.LBoard_Date right)
            {
                // This resolves to the typed Equals overload, so no boxing happens on this path.
                return left.Equals(right);
            }

            /// <summary>
            /// Non-equals operator.
            /// </summary>
            /// <param name="left">the left side of the test statement.</param>
            /// <param name="right">The right side of the test statemnet.</param>
            public static bool operator !=(NativeMethods.LBoard_Date left, NativeMethods.LBoard_Date right)
            {
                // This is defined through == so the two operators can never disagree.
                return !(left == right);
            }

            /// <summary>
            /// Implementation of the <see cref="System.Object.Equals(object)"/>
            /// for instances of <see cref="LBoard_Date"/>.
            /// </summary>
            /// <param name="obj">Instance of <see cref="LBoard_Date"/> to compare with.</param>
            /// <returns>True if the objects are the same, false otherwise.</returns>
            public override bool Equals(object obj)
            {
                // The pattern match unboxes only an LBoard_Date, so null and any other type return
                // false before the typed overload runs.
                return obj is NativeMethods.LBoard_Date other && this.Equals(other);
            }

            /// <summary>
            /// Implementation of <see cref="System.Object.GetHashCode()"/>
            /// for instances of <see cref="LBoard_Date"/>.
            /// </summary>
            /// <returns>Hash code value of this instance.</returns>
            public override int GetHashCode()
            {
                // The hash uses only the packed field, matching the typed Equals, which compares
                // only uiValue. Two values with the same Year, Month and Day therefore always hash
                // alike.
                return this.uiValue.GetHashCode();
            }

            /// <summary>
            /// Implementation of the <see cref="System.IEquatable{LBoard_Date}.Equals"/>
            /// for instances of <see cref="LBoard_Date"/>.
            /// </summary>
            /// <param name="other">Instance of <see cref="LBoard_Date"/> to compare with.</param>
            /// <returns>True if the instances are the same, false otherwise.</returns>
            public bool Equals(NativeMethods.LBoard_Date other)
            {
                // this and other are value types, so each is boxed separately for ReferenceEquals.
                // The decision always falls to the uiValue comparison below.
                if (ReferenceEquals(this, other))
                {
                    return true;
                }

                // Equality is on the raw packed word, so any bits outside the Year, Month and Day
                // fields also take part in the comparison.
                return this.uiValue == other.uiValue;
            }
        }

        /// <summary>
        /// Structure to set the Power Down Button state.
        /// </summary>
        public struct LBoard_CustomCall_PowerDownButtonEnableState
        {
            /// <summary>
            /// atomic to store the power down button enable state.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public System.Boolean m_bPowerDownButtonEnable;

            /// <summary>
            /// Implements the operator ==.
            /// </summary>
            /// <param name="value1">The first value to compare.</param>
            /// <param name="value2">The second value to compare.</param>
            /// <returns>
            /// The result of the operator.
            /// </returns>
            public static bool operator ==(NativeMethods.LBoard_CustomCall_PowerDownButtonEnableState value1,
                                           NativeMethods.LBoard_CustomCall_PowerDownButtonEnableState value2)
            {
                // Both operands are boxed for Equals(object).
                return value1.Equals(value2);
            }

            /// <summary>
            /// Implements the operator !=.
            /// </summary>
            /// <param name="value1">The first value to compare.</param>
            /// <param name="value2">The second value to compare.</param>
            /// <returns>
            /// The result of the operator.
            /// </returns>
            public static bool operator !=(NativeMethods.LBoard_CustomCall_PowerDownButtonEnableState value1,
                                           NativeMethods.LBoard_CustomCall_PowerDownButtonEnableState value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Indicates whether this instance and a specified object are equal.
            /// </summary>
            /// <param name="obj">Another object to compare to.</param>
            /// <returns>true if obj and this instance are the same type and represent the same value; otherwise, false.</returns>
            public override bool Equals(System.Object obj)
            {
                // Check for null values and compare run-time types.
                if (obj == null)
                {
                    // A struct instance is never equal to null.
                    return false;
                }
                else if (GetType() != obj.GetType())
                {
                    // The exact type check keeps the unboxing cast below from throwing.
                    return false;
                }

                // The type was checked above, so this unboxing cast cannot fail.
                NativeMethods.LBoard_CustomCall_PowerDownButtonEnableState value = (NativeMethods.LBoard_CustomCall_PowerDownButtonEnableState)obj;
                // One field decides equality.
                return (m_bPowerDownButtonEnable == value.m_bPowerDownButtonEnable);
            }

            /// <summary>
            /// Returns the hash code for this instance.
            /// </summary>
            /// <returns>A 32-bit signed integer hash code.</returns>
            public override int GetHashCode()
            {
                // The hash is 1 when enabled and 0 when disabled.
                int hash = m_bPowerDownButtonEnable.GetHashCode();
                return hash;
            }

            /// <summary>
            /// Returns a <see cref="System.String"/> that represents the current <see cref="NativeMethods.LBoard_CustomCall_PowerDownButtonEnableState"/>.
            /// </summary>
            /// <returns>A <see cref="System.String"/> that represents the current <see cref="NativeMethods.LBoard_CustomCall_PowerDownButtonEnableState"/>.</returns>
            public override string ToString()
            {
                return string.Format(CultureInfo.InvariantCulture, "Enabled = {0}", m_bPowerDownButtonEnable);
            }
        }

        /// <summary>
        /// Structure to set the Auto Restart Behavior.
        /// </summary>
        public struct LBoard_CustomCall_AutoRestartBehaviorState
        {
            /// <summary>
            /// Store the Auto Restart Behavior state.
            /// </summary>
            public NativeMethods.AutoRestartBehavior m_eAutoRestartBehavior;

            /// <summary>
            /// Implements the operator ==.
            /// </summary>
            /// <param name="value1">The first value to compare.</param>
            /// <param name="value2">The second value to compare.</param>
            /// <returns>
            /// The result of the operator.
            /// </returns>
            public static bool operator ==(NativeMethods.LBoard_CustomCall_AutoRestartBehaviorState value1,
                                           NativeMethods.LBoard_CustomCall_AutoRestartBehaviorState value2)
            {
                // Both operands are boxed for Equals(object).
                return value1.Equals(value2);
            }

            /// <summary>
            /// Implements the operator !=.
            /// </summary>
            /// <param name="value1">The first value to compare.</param>
            /// <param name="value2">The second value to compare.</param>
            /// <returns>
            /// The result of the operator.
            /// </returns>
            public static bool operator !=(NativeMethods.LBoard_CustomCall_AutoRestartBehaviorState value1,
                                           NativeMethods.LBoard_CustomCall_AutoRestartBehaviorState value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Indicates whether this instance and a specified object are equal.
            /// </summary>
            /// <param name="obj">Another object to compare to.</param>
            /// <returns>true if obj and this instance are the same type and represent the same value; otherwise, false.</returns>
            public override bool Equals(System.Object obj)
            {
                // Check for null values and compare run-time types.
                if (obj == null)
                {
                    // A struct instance is never equal to null.
                    return false;
                }
                else if (GetType() != obj.GetType())
                {
                    // The exact type check keeps the unboxing cast below from throwing.
                    return false;
                }

                // The type was checked above, so this unboxing cast cannot fail.
                NativeMethods.LBoard_CustomCall_AutoRestartBehaviorState value = (NativeMethods.LBoard_CustomCall_AutoRestartBehaviorState)obj;
                // Values compare by their underlying integer, so a number outside the named
                // members still compares and hashes normally.
                return (m_eAutoRestartBehavior == value.m_eAutoRestartBehavior);
            }

            /// <summary>
            /// Returns the hash code for this instance.
            /// </summary>
            /// <returns>A 32-bit signed integer hash code.</returns>
            public override int GetHashCode()
            {
                // An enum hashes by its underlying int value.
                int hash = m_eAutoRestartBehavior.GetHashCode();
                return hash;
            }

            /// <summary>
            /// Returns a <see cref="System.String"/> that represents the current <see cref="NativeMethods.LBoard_CustomCall_AutoRestartBehaviorState"/>.
            /// </summary>
            /// <returns>A <see cref="System.String"/> that represents the current <see cref="NativeMethods.LBoard_CustomCall_AutoRestartBehaviorState"/>.</returns>
            public override string ToString()
            {
                // A value with no named member prints as its number.
                return string.Format(CultureInfo.InvariantCulture, "Auto restart behavior = {0}", m_eAutoRestartBehavior);
            }
        }
        #endregion Public Structure

        #region Public Enum
        /// <summary>
        /// Flags indicating the audio capability bits.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1714:FlagsEnumsShouldHavePluralNames", Justification = "Correct capitalization is more important than following a guideline we're not using.")]
        [Flags]
        public enum LBoardInfoFlags : uint /* We use Enum to match the native definition. */
        {
            /// <summary>
            /// Is the system processor a master device on the secondary bus?
            /// </summary>
            bIsSystemProcessorOnBoard            = 0x00000001U,
            /// <summary>
            /// Is the OMAP device able to communicate with the OMAP device on the primary bus?
            /// </summary>
            bIsSystemProcessorOnPrimaryBus       = 0x00000002U,
            /// <summary>
            /// Is an alternate Texas Instrumens device capable of being used in place of the board processor?
            /// </summary>
            bIsExternalProcessorAvailable        = 0x00000004U,
            /// <summary>
            /// Has the external memory been initialized?
            /// </summary>
            bIsMemoryInitialized                 = 0x00000008U,
            /// <summary>
            /// Are all video processing elements (VPE) enabled?
            /// </summary>
            bIsAllVPEEnabled                     = 0x00000010U,
            /// <summary>
            /// Are all video processing capture (VPC) enabled?
            /// </summary>
            bIsAllVPCEnabled                     = 0x00000020U,
            /// <summary>
            /// Is the device in a mode that allows a selected field to be transmitted?
            /// </summary>
            bIsSubFieldEnabled                   = 0x00000040U,
            /// <summary>
            /// Is the device in a mode currently in which interleaving is employed across two hardware memory access modules?
            /// </summary>
            bIsMemoryInterleaveDualMode          = 0x00000080U,
            /// <summary>
            /// Is the device capable of acting as an Encoder?
            /// </summary>
            bIsEncoderCapable                    = 0x00000100U,
            /// <summary>
            /// Is the device capable of converting between RGB and YUV full range.
            /// </summary>
            bIsRgbYuvFullRangeConversion         = 0x00000200U,
            /// <summary>
            /// Is HDCP enabled for content protection?
            /// </summary>
            bIsHdcpEnabled                       = 0x00000400U,
            /// <summary>
            /// Is this device capable of using HDCP for content protection?
            /// </summary>
            bIsHdcpCapable                       = 0x00000800U,
        }

        /// <summary>
        /// Active values in Xmsl_AudioCaptureEx.
        /// </summary>
        public enum AudioCaptureExActiveParams : int /* We use Enum to match the native definition. */
        {
            /// <summary>
            /// In <see cref="NativeMethods.Xmsl_AudioCaptureEx"/> if raw IEC 60958 data should be passed through from HDMI input
            /// </summary>
            m_bRawIec60958 = 1,
        }

        /// <summary>
        /// Flags indicating which member variables of the <see cref="NativeMethods.Xmsl_AudioContentInfo"/> structure have valid settings
        /// </summary>
        [Flags]
        public enum AudioContentInfoActiveParams : int /* We use Enum to match the native definition. */
        {
            /// <summary>
            /// m_bAudioPresent
            /// </summary>
            m_bAudioPresent = 0x00000001,
            /// <summary>
            /// m_oParameters
            /// </summary>
            m_bParameters   = 0x00000002,
            /// <summary>
            /// m_eAacProfile
            /// </summary>
            m_bAacProfile   = 0x00000004,
            /// <summary>
            /// m_bEncrypted
            /// </summary>
            m_bEncrypted    = 0x00000008,
            /// <summary>
            /// All parameters
            /// </summary>
            m_bAll          = 0x0000000F,
        }

        /// <summary>
        /// Flags indicating which member variables of the <see cref="NativeMethods.Xmsl_AudioEncoding"/> structure have valid settings
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1714:FlagsEnumsShouldHavePluralNames", Justification = "Correct capitalization is more important than following a guideline we're not using.")]
        [Flags]
        public enum AudioEncodingActiveParams : int /* We use Enum to match the native definition. */
        {
            /// <summary>
            /// Valid bit rate
            /// </summary>
            m_bBitRate     = 0x00000001,
            /// <summary>
            /// Valid profile
            /// </summary>
            m_bProfile     = 0x00000002,
            /// <summary>
            /// Valid stream format
            /// </summary>
            m_bStreamFormat = 0x00000004,
            /// <summary>
            /// Valid quality level
            /// </summary>
            m_bQualityLevel = 0x00000008,
            /// <summary>
            /// Valid TNS flag
            /// </summary>
            m_bUseTns      = 0x00000010,
            /// <summary>
            /// Valid maximum latency parameter
            /// </summary>
            m_bMaxLatency  = 0x00000020,
        }

        /// <summary>
        /// This enumeration specifies the criteria used to determine which S-state to remain in after an auto restart (AC power cycle).
        /// </summary>
        public enum AutoRestartBehavior : int /* We use Enum to match the native definition. */
        {
            /// <summary>
            /// Always Stay on S5.
            /// </summary>
            StayInS5 = 0,
            /// <summary>
            /// Always power up to S0.
            /// </summary>
            GoToS0 = 1,
            /// <summary>
            /// Attempt to power up to the last known state, S3 or S0. If the Last Power State button event was not previously preserved
            /// (S5 was last state before the AC presently cycled away and returned), remain on S5.
            /// </summary>
            GoToLastRecordedState = 2,
            /// <summary>
            /// Always Stay on S5 on auto restart (removal and then restoration of AC power), regardless of LPSE notifications.
            /// </summary>
            AlsoStayInS5 = 3,
        }

        /// <summary>
        /// Flags indicating which member variables of the <see cref="NativeMethods.Xmsl_Compositor"/> structure have valid settings
        /// </summary>
        [Flags]
        public enum CompositorExActiveParams : int
        {
            /// <summary>
            /// The <p><see cref="NativeMethods.Xmsl_Compositor.m_bLowLatency"/></p> member variable is populated correctly.
            /// </summary>
            m_bLowLatency = 1,
            /// <summary>
            /// The <p><see cref="NativeMethods.Xmsl_Compositor.m_bSlaveMode"/></p> member variable is populated correctly.
            /// </summary>
            m_bSlaveMode = 1 << 1,
        }

        /// <summary>
        /// Flags indicating which member variables of the <see cref="NativeMethods.Xmsl_DisplayParam"/> structure have valid settings.
        /// </summary>
        [Flags]
        public enum DisplayExActiveParams : int
        {
            /// <summary>
            /// Valid resync display setting.
            /// </summary>
            m_bResyncDisplay = 1,

            /// <summary>
            /// Valid auto resync setting.
            /// </summary>
            m_bAutoResync = 1 << 1
        }

        /// <summary>
        /// Flags indicating which member variables of the <see cref="NativeMethods.Xmsl_CustomDynamicEncoding"/>
        /// structure have valid settings
        /// </summary>
        [Flags]
        public enum DynEncodingActiveParams : int
        {
            /// <summary>
            /// Valid target bit rate
            /// </summary>
            m_bTargetBitRate = 0x00000001,

            /// <summary>
            /// Valid GOP size
            /// </summary>
            m_bGop = 0x00000002,

            /// <summary>
            /// Valid rate control values
            /// </summary>
            m_bRateCtl = 0x00000004,
        }

        /// <summary>
        /// Enum to hold the available values for the Board Custom Call, DeviceID
        /// </summary>
        public enum LBoardCustomCallID : int /* We use Enum to match the native definition. */
        {
            /// <summary>
            /// Get the Wol state of the device
            /// </summary>
            GetWakeOnLanEnableState = 25,
            /// <summary>
            /// Set the Wol state of the device.
            /// </summary>
            SetWakeOnLanEnableState = 26,
            /// <summary>
            /// Get the Power Down Button state of the device.
            /// </summary>
            GetPowerDownButtonEnableState = 27,
            /// <summary>
            /// Set the Power Down Button state of the device.
            /// </summary>
            SetPowerDownButtonEnableState = 28,
            /// <summary>
            /// Get the Auto Restart Behavior state of the device.
            /// </summary>
            GetAutoRestartBehaviorState = 29,
            /// <summary>
            /// Set the Auto Restart Behavior state of the device.
            /// </summary>
            SetAutoRestartBehaviorState = 30,
        }
        #endregion Public Enum
    }
}
