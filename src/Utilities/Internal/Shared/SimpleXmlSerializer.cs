using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Utilities.Internal.Shared
{
    /// <summary>
    /// Serializes the object type specified to the XML format.
    /// This class only serializes the public properties as well as public / internal fields.
    /// </summary>
    internal static class SimpleXmlSerializer
    {
        /// <summary>
        /// A single lock serializes all loads and saves in the process, so a read never sees a file
        /// that another thread is halfway through writing.
        /// </summary>
        private static object syncLock = new object();

        /// <summary>
        /// Loads the XML file from the specified file into an object.
        /// </summary>
        /// <param name="file">The file where the to be loaded XML resides.</param>
        /// <param name="expectedType">The type that is expected in the <paramref name="file"/>.</param>
        /// <returns>The deserialized object.</returns>
        public static object Load(string file, Type expectedType)
        {
            if (expectedType == null)
            {
                throw new ArgumentNullException("expectedType");
            }

            if (string.IsNullOrEmpty(file))
            {
                throw new ArgumentException("string is null or empty", "file");
            }

            FileInfo fi = new FileInfo(file);
            // A missing file returns null, the same as an unreadable file, so callers cannot tell
            // the two cases apart.
            if (fi.Exists)
            {
                object result = null;
                lock (syncLock)
                {
                    try
                    {
                        using (XmlTextReader reader = new XmlTextReader(file))
                        {
                            // DTDs are prohibited, so a file declaring one throws an XmlException
                            // and yields null.
                            reader.DtdProcessing = DtdProcessing.Prohibit;
                            XmlSerializer s = new XmlSerializer(expectedType);
                            result = s.Deserialize(reader);
                        }
                    }
                    catch (Exception ex) when (ex is XmlException || ex is InvalidOperationException)
                    {
                        // Ignore error and return default
                    }
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Loads the XML file from the specified stream into an object.
        /// </summary>
        /// <param name="stream">The stream to be read from.</param>
        /// <param name="expectedType">The type that is expected in the <paramref name="stream"/>.</param>
        /// <returns>The deserialized object.</returns>
        public static object Load(Stream stream, Type expectedType)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            if (expectedType == null)
            {
                throw new ArgumentNullException("expectedType");
            }

            object result = null;
            lock (syncLock)
            {
                try
                {
                    using (XmlTextReader reader = new XmlTextReader(stream))
                    {
                        reader.DtdProcessing = DtdProcessing.Prohibit;
                        XmlSerializer s = new XmlSerializer(expectedType);
                        result = s.Deserialize(reader);
                    }
                }
                catch (Exception ex) when (ex is XmlException || ex is InvalidOperationException)
                {
                    // Ignore error and return default
                }
            }

            return result;
        }

        /// <summary>
        /// Saves an object to the specified file.
        /// It will overwrite the specified file if it already exists.
        /// </summary>
        /// <param name="valueToSave">The object to save.</param>
        /// <param name="file">The file to save to.</param>
        public static void Save(object valueToSave, string file)
        {
            if (valueToSave == null)
            {
                throw new ArgumentNullException("valueToSave");
            }

            if (string.IsNullOrEmpty(file))
            {
                throw new ArgumentException("string is null or empty", "file");
            }

            lock (syncLock)
            {
                FileInfo fi = new FileInfo(file);
                if (fi.Exists)
                {
                    // The old file is deleted before writing. If serialization then fails, the
                    // file is left partial or missing, with no backup.
                    fi.Delete();
                }

                // Force indent and UTF8
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                settings.Indent = true;
                // Each attribute goes on its own line for readability; Load ignores this
                // formatting.
                settings.NewLineOnAttributes = true;
                settings.NewLineHandling = NewLineHandling.Replace;
                settings.NewLineChars = Environment.NewLine;

                XmlWriter writer = null;
                try
                {
                    writer = XmlWriter.Create(file, settings);
                    XmlSerializer s = new XmlSerializer(valueToSave.GetType());
                    s.Serialize(writer, valueToSave);
                }
                catch (InvalidOperationException)
                {
                    throw;
                }
                finally
                {
                    if (writer != null)
                    {
                        writer.Close();
                    }
                }
            }
        }
    }
}
