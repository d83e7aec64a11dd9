/*
 * Base for text commands received over a serial port. A caller sets Text and SerialPort, then
 * calls IsAMatch to test Text against CommandAliases. A match also extracts Parameter, after which
 * the caller invokes the subclass's Process. Process reads Parameter and writes its replies
 * through SerialPort.
 */
namespace SV2.Device.Interface
{
    using SV2.Types;
    using System;
    using System.Collections.Generic;
    using System.IO.Ports;

    internal abstract class RS232CommandBase
    {
        public abstract bool Process(Pipeline pipeline, IUnitNetwork unitIPAddress, ref bool echo);

        public List<string> CommandAliases { get; } = new List<string>();

        public string Parameter { get; private set; } = string.Empty;

        public string Text { get; set; } = string.Empty;

        public SerialPort? SerialPort { get; set; }

        public bool IsAMatch()
        {
            List<string> splitText = new List<string>();
            // Only the first word and the first two words are tried, so an alias can be at most
            // two words long.
            string[] lines = Text.Split(' ');
            splitText.Add(lines[0]);
            if (lines.Length > 1)
            {
                splitText.Add($"{lines[0]} {lines[1]}");
            }

            foreach (string commandText in CommandAliases)
            {
                foreach (string splitLine in splitText)
                {
                    // The match ignores case under the current culture, so "es" or "disable
                    // streamer" match. The first alias in list order that matches wins.
                    if (string.Equals(commandText, splitLine, StringComparison.CurrentCultureIgnoreCase))
                    {
                        Parameter = string.Empty;
                        // The parameter is everything after the alias and one separator. For "ES
                        // 1234", result is 3, the length 7 exceeds it, and Parameter becomes
                        // "1234". For "ES" or "ES ", Parameter stays empty.
                        int result = commandText.Length + 1;
                        if (Text.Length > result)
                        {
                            Parameter = Text.Remove(0, result);
                        }

                        return true;
                    }
                }
            }

            // On no match Parameter is not reset, so it keeps the value from the last successful
            // match.
            return false;
        }
    }
}
