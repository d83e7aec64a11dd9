using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace Sv2Updater
{
    /// <summary>
    /// The firmware update package manifest: the file contents.json in the source folder lists the
    /// packages, each with the units it fits (manufacturer, product identifiers "PCB" or
    /// "PCB:SUBSYSID", excluded PCB revisions, hardware version range) and its firmware components
    /// (name, importance, versions, files to copy).
    /// </summary>
    public class MatroxSv2FirmwareComponents
    {
        public const string ContentsFileName = "contents.json";

        public enum Importance
        {
            Primary,
            Secondary
        }

        public class FirmwareComponent
        {
            public string Name { get; set; }
            public Importance ComponentImportance { get; set; }
            /// <summary>Versions of the component in this package; the first is the one installed.</summary>
            public List<string> VersionList { get; set; } = new List<string>();
            /// <summary>Files to copy; an entry may name several files, separated by spaces, copied together.</summary>
            public List<string> FileList { get; set; } = new List<string>();
        }

        public class UpdatePackageContents
        {
            /// <summary>The manifest file, kept open for reading only until the list is cleared.</summary>
            [JsonIgnore]
            public FileStream FileLock { get; set; }
            public string Manufacturer { get; set; }
            public List<string> ProductIdentifierList { get; set; } = new List<string>();
            public List<string> ExcludedPcbRevisionList { get; set; } = new List<string>();
            public int MinimumHardwareVersion { get; set; }
            public int MaximumHardwareVersion { get; set; }
            public List<FirmwareComponent> FirmwareComponentList { get; set; } = new List<FirmwareComponent>();
        }

        /// <summary>
        /// Reads the packages listed in the source folder's manifest; none when it has no manifest.
        /// </summary>
        public List<UpdatePackageContents> ReadContentsFile(string sourceFolder)
        {
            string path = Path.Combine(sourceFolder, ContentsFileName);
            if (!File.Exists(path))
            {
                return new List<UpdatePackageContents>();
            }

            FileStream fileLock = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            StreamReader reader = new StreamReader(fileLock);
            List<UpdatePackageContents> contentsList = JsonConvert.DeserializeObject<List<UpdatePackageContents>>(reader.ReadToEnd()) ?? new List<UpdatePackageContents>();
            foreach (UpdatePackageContents contents in contentsList)
            {
                contents.FileLock = fileLock;
            }
            return contentsList;
        }

        public static UpdatePackageContents Copy(UpdatePackageContents contents)
        {
            return new UpdatePackageContents
            {
                FileLock = contents.FileLock,
                Manufacturer = contents.Manufacturer,
                ProductIdentifierList = new List<string>(contents.ProductIdentifierList),
                ExcludedPcbRevisionList = new List<string>(contents.ExcludedPcbRevisionList),
                MinimumHardwareVersion = contents.MinimumHardwareVersion,
                MaximumHardwareVersion = contents.MaximumHardwareVersion,
                FirmwareComponentList = contents.FirmwareComponentList.Select(component => new FirmwareComponent
                {
                    Name = component.Name,
                    ComponentImportance = component.ComponentImportance,
                    VersionList = new List<string>(component.VersionList),
                    FileList = new List<string>(component.FileList)
                }).ToList()
            };
        }

        /// <summary>
        /// The file entries of the package's components (with the manifest first when asked) and
        /// the bytes of those found in the folder.
        /// </summary>
        public static List<string> GetRequiredFilesList(UpdatePackageContents contents, string folder, bool includeContentsFile, out long totalBytes)
        {
            List<string> fileList = new List<string>();
            if (includeContentsFile)
            {
                fileList.Add(ContentsFileName);
            }
            foreach (FirmwareComponent component in contents.FirmwareComponentList)
            {
                fileList.AddRange(component.FileList.Where(entry => !fileList.Contains(entry)));
            }

            totalBytes = 0;
            foreach (string fileName in fileList.SelectMany(entry => entry.Split(' ', StringSplitOptions.RemoveEmptyEntries)))
            {
                FileInfo fileInfo = new FileInfo(Path.Combine(folder, fileName));
                if (fileInfo.Exists)
                {
                    totalBytes += fileInfo.Length;
                }
            }
            return fileList;
        }

        /// <summary>
        /// Size of the file and, when asked, its MD5 as lowercase hex (empty otherwise).
        /// </summary>
        public static void GetFileInfo(string path, bool verbose, out long size, out string md5, bool computeMd5)
        {
            size = new FileInfo(path).Length;
            md5 = string.Empty;
            if (computeMd5)
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    md5 = Convert.ToHexString(MD5.HashData(stream)).ToLowerInvariant();
                }
            }
            if (verbose)
            {
                Console.WriteLine(path + ": " + size + " bytes, MD5 " + md5);
            }
        }
    }
}
