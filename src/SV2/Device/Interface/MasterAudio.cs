/*
 * Reads and writes a disable_audio_input flag on the "options sv2" line of a modprobe
 * configuration file, inverted so callers work with an enabled state. Reading and writing both use
 * GetEffectiveOptionsLineIndex, so a value read back comes from the line last written.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SV2.Device.Interface
{
    public static class MasterAudio
    {
        private const string ControlDisableAudioFilePath = "/etc/modprobe.d/sv2.conf";
        private const string DisableAudioInputAssignmentText = "disable_audio_input=";

        /// <summary>
        /// Returns false without writing anything when the configuration file does not exist.
        /// </summary>
        public static bool Enable(bool enable)
        {
            return SetDisableAudioState(!enable);
        }

        /// <summary>
        /// Reports enabled when the file is missing, has no matching options line, or the flag is
        /// not 1.
        /// </summary>
        public static bool IsEnabled()
        {
            return !GetDisableAudioState();
        }

        private static bool SetDisableAudioState(bool disable)
        {
            if (File.Exists(ControlDisableAudioFilePath))
            {
                string[] lines = File.ReadAllLines(ControlDisableAudioFilePath);
                string assignLine = $"{DisableAudioInputAssignmentText}{(disable ? "1" : "0")}";

                int optionsLineIndex = GetEffectiveOptionsLineIndex(lines);
                if (optionsLineIndex != -1)
                {
                    if (lines[optionsLineIndex].Contains(DisableAudioInputAssignmentText))
                    {
                        // Only the opposite value is swapped, so a line already holding the wanted
                        // value is written back unchanged.
                        lines[optionsLineIndex] = lines[optionsLineIndex].Replace($"{DisableAudioInputAssignmentText}{(disable ? "0" : "1")}", assignLine);
                    }
                    else
                    {
                        // Appends the assignment to the chosen line, e.g. "options sv2 foo=1"
                        // becomes "options sv2 foo=1 disable_audio_input=1".
                        lines[optionsLineIndex] += $" {assignLine}";
                    }

                    File.WriteAllLines(ControlDisableAudioFilePath, lines);
                    return true;
                }
                else
                {
                    // With no options sv2 line present, a new one is appended after a line break
                    // instead of rewriting the file.
                    File.AppendAllText(ControlDisableAudioFilePath, string.Format($"{Environment.NewLine}options sv2 {assignLine}"));
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        private static bool GetDisableAudioState()
        {
            if (File.Exists(ControlDisableAudioFilePath))
            {
                string[] lines = File.ReadAllLines(ControlDisableAudioFilePath);
                int optionsLineIndex = GetEffectiveOptionsLineIndex(lines);
                if (optionsLineIndex != -1)
                {
                    // Only a literal "disable_audio_input=1" counts as disabled.
                    return lines[optionsLineIndex].Contains($"{DisableAudioInputAssignmentText}1");
                }
            }

            return false;
        }

        /// <summary>
        /// Picks the last line whose first two whitespace-separated tokens are "options" and "sv2",
        /// preferring the last one that already holds the assignment; -1 if none. For ["options sv2
        /// disable_audio_input=0", "options sv2 foo=1"] it returns 0.
        /// </summary>
        private static int GetEffectiveOptionsLineIndex(string[] lines)
        {
            int optionsLineIndex = -1;
            int disableAudioInputLineIndex = -1;
            for (int index = 0; index < lines.Length; ++index)
            {
                string line = lines[index].Trim();
                string[] lineParts = line.Split();
                List<string> nonEmptyLineParts = new List<string>();
                foreach (var linePart in lineParts)
                {
                    if (linePart.Length > 0)
                    {
                        nonEmptyLineParts.Add(linePart);
                    }
                }
                if (nonEmptyLineParts.Count >= 2 && nonEmptyLineParts[0] == "options" && nonEmptyLineParts[1] == "sv2")
                {
                    optionsLineIndex = index;
                    if (line.Contains(DisableAudioInputAssignmentText))
                    {
                        disableAudioInputLineIndex = index;
                    }
                }
            }
            if (disableAudioInputLineIndex == -1)
            {
                return optionsLineIndex;
            }
            return disableAudioInputLineIndex;
        }

    }
}
