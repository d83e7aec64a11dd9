/*
 * Tracks the external partitions mounted as folders under /media, gives each a stable id of the
 * form msdN, and exposes each one through a symbolic link /media/storage/<id> that points at its
 * mount folder. Refresh asks udev about every mount folder, keeps an id already tied to a
 * partition's filesystem uuid when it can, and gives the lowest free id otherwise. It then swaps
 * in new caches and rewrites the uuid-to-id file when the map changed. The other public methods
 * read only the caches built by the last Refresh, so they return empty or not-found results until
 * Refresh has run.
 */
namespace SV2.Device.Interface
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using SV2.Types;
    using Mono.Unix.Native;
    using ServiceStack;
    
    using NLog;
    using Utilities.Device.Core;

    /// <summary>
    /// External storage
    /// </summary>
    internal class ExternalStorage
    {
        #region Constant Members
        /// <summary>
        /// JSON file holding the uuid-to-id map; it is read once by the constructor and rewritten
        /// by Save whenever Refresh changes the map.
        /// </summary>
        private const string UuidToIdMappingFile = "/rw/config/SV2.MappingUuid.txt";
        /// <summary>
        /// Ids are built by filling in a counter, giving msd0, msd1, msd2 and so on.
        /// </summary>
        private const string StorageIdFormat = "msd{0}";
        private const bool BlockExFatUsbRecording = true;
        #endregion Constant Members

        #region Static Members
        private static readonly LoggerExt Log;
        #endregion Static Members

        #region Members
        /// <summary>
        /// Filesystem uuid to id, kept across restarts through the mapping file; this code only
        /// adds or reassigns entries and never removes one, so an absent drive keeps its entry.
        /// </summary>
        private Dictionary<string, string> uuidToId = new Dictionary<string, string>();
        /// <summary>
        /// The list and the four maps below describe the same partitions under the same ids,
        /// because every branch of Refresh adds to all of them together, and Refresh replaces them
        /// all at once.
        /// </summary>
        private List<StorageInformation> cachedStorageInformation = new List<StorageInformation>();
        private Dictionary<string, string> cachedIdToDevPath = new Dictionary<string, string>();
        private Dictionary<string, string> cachedIdToMediaStoragePath = new Dictionary<string, string>();
        private Dictionary<string, string> cachedIdToMediaDevPath = new Dictionary<string, string>();
        private Dictionary<string, string> cachedIdToUuid = new Dictionary<string, string>();
        #endregion Members

        #region Static Constructor
        /// <summary>
        /// Runs once, before the first instance is made, so /media/storage exists before any link
        /// is made inside it.
        /// </summary>
        static ExternalStorage()
        {
            Log = new LoggerExt(LogManager.GetCurrentClassLogger());

            // Create "storage" subfolder in "media" mount point
            if (!Directory.Exists("/media/storage"))
            {
                Directory.CreateDirectory("/media/storage");
            }
        }
        #endregion Static Constructor

        #region Constructor
        public ExternalStorage()
        {
            // Ids persisted by an earlier run are reused by the first Refresh, so a drive that was
            // seen before gets its old msdN back.
            this.uuidToId = Load();
        }
        #endregion Constructor
        
        #region Public Methods
        /// <summary>
        /// Refresh storage
        /// </summary>
        public void Refresh()
        {
            // Snapshot of the map before this pass; comparing against it at the end decides
            // whether the file must be rewritten.
            var persitUuidToId = new Dictionary<string, string>(this.uuidToId);

            // The new caches are built in locals and published only at the end, so readers see
            // either the old state or the complete new one.
            var storageInformation = new List<StorageInformation>();
            var idToDevPath = new Dictionary<string, string>();
            var idToMediaDevPath = new Dictionary<string, string>();
            var idToMediaStoragePath = new Dictionary<string, string>();
            var idToUuid = new Dictionary<string, string>();

            // Holds anonymous objects for partitions that still need an id; their members are
            // bound only at run time, so the member names here must match those read in the second
            // loop.
            var incompleteCandidates = new List<dynamic>();

            // Every folder under /media is treated as a mount point, apart from the four removed
            // below; /media/storage is where the links live.
            var directories = new List<string>(Directory.GetDirectories("/media"));

            directories.Remove("/media/labels");
            directories.Remove("/media/net");
            directories.Remove("/media/storage");
            directories.Remove("/media/mmcblk0p1");

            foreach (var directory in directories)
            {
                var model = string.Empty;
                var vendor = string.Empty;
                var label = string.Empty;
                var fsType = string.Empty;
                var fsVersion = string.Empty;
                var uuid = string.Empty;

                // The device node is taken from the folder name, e.g. /media/sda1 gives /dev/sda1.
                var devPath = "/dev/" + Path.GetFileName(directory);

                var output = string.Empty;
                var error = string.Empty;
                // The exit code is ignored; output is empty when udevadm prints nothing, which
                // parses to an empty map, so such a folder is skipped by the check below.
                _ = DeviceHelper.ExecuteProcess("/bin/udevadm", "info --query=property --name " + devPath, ProcessStartType.Wait, out output, true, out error);

                var storagePartition = CreateSettingsMapping(output);

                // Only folders whose device reports a filesystem uuid are used.
                if (storagePartition.ContainsKey("ID_FS_UUID_ENC"))
                {
                    if (storagePartition.ContainsKey("ID_MODEL_ENC"))
                    {
                        // The udev values ending in _ENC carry escape sequences, which
                        // Regex.Unescape turns back into plain characters before trimming.
                        model = Regex.Unescape(storagePartition["ID_MODEL_ENC"]).Trim();
                    }

                    if (storagePartition.ContainsKey("ID_VENDOR_ENC"))
                    {
                        vendor = Regex.Unescape(storagePartition["ID_VENDOR_ENC"]).Trim();
                    }

                    if (storagePartition.ContainsKey("ID_FS_LABEL_ENC"))
                    {
                        label = Regex.Unescape(storagePartition["ID_FS_LABEL_ENC"]).Trim();
                    }
                    
                    if (storagePartition.ContainsKey("ID_FS_TYPE"))
                    {
                        fsType = storagePartition["ID_FS_TYPE"];
                    }

                    if (storagePartition.ContainsKey("ID_FS_VERSION"))
                    {
                        fsVersion = storagePartition["ID_FS_VERSION"];
                    }

                    if (storagePartition.ContainsKey("ID_FS_UUID"))
                    {
                        uuid = storagePartition["ID_FS_UUID"];
                    }

                    // An exFAT partition is logged and left out entirely: it gets no id, no link
                    // and no cache entry.
                    if (fsType.CompareTo("exfat") == 0)
                    {
                        // ExFat formatted disks are not used.
                        Log.Error($"[{nameof(ExternalStorage)}/{nameof(ExternalStorage.Refresh)}] {label} usb storage is {fsType}. The partition will not be used", nameof(Refresh));
                    }
                    else
                    {
                        // Three cases follow: the uuid has an id that the previous pass also gave
                        // it, the uuid has an id that the previous pass did not use, or the uuid
                        // has never been seen and is deferred.
                        if (uuidToId.ContainsKey(uuid))
                        {
                            // is it a known partition ?
                            var knownId = uuidToId[uuid];

                            // An id present in the previous cache is reused only if it still
                            // points at the same uuid, so the existing symlink is kept, unless
                            // the drive came back under another device node and mount folder.
                            if (cachedIdToUuid.ContainsKey(knownId))
                            {
                                // Is it a known partition ?
                                if (cachedIdToUuid[knownId] == uuid)
                                {
                                    // cachedIdToUuid and the other caches share their keys, so
                                    // these lookups cannot miss; the link is rebuilt only when the
                                    // mount folder has changed.
                                    if (cachedIdToMediaDevPath[knownId] != directory)
                                    {
                                        Syscall.unlink(cachedIdToMediaStoragePath[knownId]);
                                        Syscall.symlink(directory, cachedIdToMediaStoragePath[knownId]);
                                    }

                                    // Add known paritition to cache
                                    idToDevPath.Add(knownId, devPath);
                                    idToMediaDevPath.Add(knownId, directory);
                                    idToMediaStoragePath.Add(knownId, cachedIdToMediaStoragePath[knownId]);
                                    idToUuid.Add(knownId, uuid);
                                    
                                    storageInformation.Add(new StorageInformation(
                                      knownId,
                                      label,
                                      fsType,
                                      fsVersion,
                                      vendor,
                                      model,
                                      StorageType.External,
                                      true,
                                      false));
                                }
                                else
                                {
                                    // We insert partition mapping with uuid modification according to the customer clips swaping : msd1 -> msd2, msd2 -1 msd1, ...
                                    incompleteCandidates.Add(new
                                                             {
                                                                  Model = model,
                                                                  Vendor = vendor,
                                                                  PartitionUuid = uuid,
                                                                  PartitionLabel = label,
                                                                  PartitionType = fsType,
                                                                  PartitionTypeVersion = fsVersion,
                                                                  DevPath = devPath,
                                                                  MediaDevPath = directory
                                                              });
                                }
                            }
                            else
                            {
                                // Another folder earlier in this pass may already have claimed the
                                // id; if so, this partition is deferred and later gets a free id.
                                if (!idToUuid.ContainsKey(knownId))
                                {
                                    // Initialize unknown partition in cache
                                    var mediaStoragePath = Path.Combine("/media/storage", knownId);
                                    // A leftover entry under /media/storage would make symlink
                                    // fail; removal only happens for this id, so other partitions'
                                    // links are untouched. A link whose mount folder is gone is
                                    // no folder, and is removed as a file.
                                    if (Directory.Exists(mediaStoragePath))
                                    {
                                        Directory.Delete(mediaStoragePath);
                                    }
                                    else if (File.Exists(mediaStoragePath))
                                    {
                                        File.Delete(mediaStoragePath);
                                    }

                                    // symlink returns 0 on success; if it fails, this partition is
                                    // dropped from this pass and is not deferred.
                                    if (Syscall.symlink(directory, mediaStoragePath) == 0)
                                    {
                                        idToDevPath.Add(knownId, devPath);
                                        idToMediaDevPath.Add(knownId, directory);
                                        idToMediaStoragePath.Add(knownId, mediaStoragePath);
                                        idToUuid.Add(knownId, uuid);

                                        storageInformation.Add(new StorageInformation(
                                             knownId,
                                             label,
                                             fsType,
                                             fsVersion,
                                             vendor,
                                             model,
                                             StorageType.External,
                                             true,
                                             false));
                                    }
                                }
                                else
                                {
                                    // We insert partition mapping with uuid modification according to the customer clips swaping : msd1 -> msd2, msd2 -1 msd1, ...
                                    incompleteCandidates.Add(new
                                                             {
                                                                 Model = model,
                                                                 Vendor = vendor,
                                                                 PartitionUuid = uuid,
                                                                 PartitionLabel = label,
                                                                 PartitionType = fsType,
                                                                 PartitionTypeVersion = fsVersion,
                                                                 DevPath = devPath,
                                                                 MediaDevPath = directory
                                                             });
                                }
                            }
                        }
                        else
                        {
                            // A uuid never seen before is deferred to get a new id.
                            incompleteCandidates.Add(new
                                                     {
                                                         Model = model,
                                                         Vendor = vendor,
                                                         PartitionUuid = uuid,
                                                         PartitionLabel = label,
                                                         PartitionType = fsType,
                                                         PartitionTypeVersion = fsVersion,
                                                         DevPath = devPath,
                                                         MediaDevPath = directory
                                                     });
                        }
                    }
                }
            }

            // Deferred partitions are handled only after all reused ids are in idToUuid, so a new
            // id never takes one that a known partition kept; with msd0 and msd2 taken, the first
            // candidate gets msd1 and the next gets msd3.
            foreach (var incompleteCandidate in incompleteCandidates)
            {
                // The id is taken from this pass's map, not from uuidToId, so an id held in the
                // file by an absent drive can be handed to a new one.
                var newMappedId = GenerateFreeId(idToUuid);

                var mediaStoragePath = Path.Combine("/media/storage", newMappedId);
                if (Directory.Exists(mediaStoragePath))
                {
                    Directory.Delete(mediaStoragePath);
                }
                else if (File.Exists(mediaStoragePath))
                {
                    File.Delete(mediaStoragePath);
                }

                // On failure nothing is recorded, so the same id stays free and the next candidate
                // is offered it.
                if (Syscall.symlink(incompleteCandidate.MediaDevPath, mediaStoragePath) == 0)
                {
                    idToDevPath.Add(newMappedId, incompleteCandidate.DevPath);
                    idToMediaDevPath.Add(newMappedId, incompleteCandidate.MediaDevPath);
                    idToMediaStoragePath.Add(newMappedId, mediaStoragePath);
                    idToUuid.Add(newMappedId, incompleteCandidate.PartitionUuid);

                    // A uuid that moved off its old id is pointed at the new one, so the file
                    // follows the latest assignment.
                    if (uuidToId.ContainsKey(incompleteCandidate.PartitionUuid))
                    {
                        // Map already mapped uuid to the new Id
                        uuidToId[incompleteCandidate.PartitionUuid] = newMappedId;
                    }
                    else
                    {
                        uuidToId.Add(incompleteCandidate.PartitionUuid, newMappedId);
                    }
                    
                    storageInformation.Add(new StorageInformation(
                        newMappedId,
                        incompleteCandidate.PartitionLabel,
                        incompleteCandidate.PartitionType,
                        incompleteCandidate.PartitionTypeVersion,
                        incompleteCandidate.Vendor,
                        incompleteCandidate.Model,
                        StorageType.External,
                        true,
                        false));
                }
            }

            // All five caches are replaced together; any partition not found in this pass drops
            // out of them.
            cachedStorageInformation = storageInformation;
            cachedIdToDevPath = idToDevPath;
            cachedIdToMediaDevPath = idToMediaDevPath;
            cachedIdToMediaStoragePath = idToMediaStoragePath;
            cachedIdToUuid = idToUuid;

            // SequenceEqual compares the pairs in order, and an in-place value change or an added
            // entry both make it differ, which triggers a write.
            if (!uuidToId.SequenceEqual(persitUuidToId))
            {
                Save(this.uuidToId);
            }
        }

        /// <summary>
        /// Returns cached storage information
        /// </summary>
        /// <returns>storage information</returns>
        public List<StorageInformation> GetStorageInfoCache()
        {
            return this.cachedStorageInformation;
        }

        /// <summary>
        /// Builds current storage usage information
        /// </summary>
        /// <returns>list of storage usage information</returns>
        public List<StorageUsage> BuildStorageUsage()
        {
            var response = new List<StorageUsage>();

            // Iterates the real mount folders, not the /media/storage links, and reports each
            // under its id.
            foreach (var mediaDevPath in this.cachedIdToMediaDevPath)
            {
                try
                {
                    // A drive that does not answer within the default timeout makes this return
                    // false, and it is left out without logging.
                    if (DriveUtils.GetDriveInfo(mediaDevPath.Value, out DriveUtils.DriveInformation systemDriveInformation, DriveUtils.GetDriveInfoDefaultTimeout))
                    {
                        try
                        {
                            var totalSize = systemDriveInformation.TotalSize;
                            long totalAvailableFreeSpace = systemDriveInformation.AvailableFreeSpace;
                            long totalFreeSpace = systemDriveInformation.TotalFreeSpace;

                            response.Add(new StorageUsage(mediaDevPath.Key,
                                                          totalSize,
                                                          totalAvailableFreeSpace,
                                                          totalFreeSpace));
                        }
                        catch (Exception e)
                        {
                            // A failure while reading the sizes is logged and only that drive is
                            // skipped; the loop goes on.
                            Log.Error($"[{nameof(ExternalStorage)}/{nameof(ExternalStorage.BuildStorageUsage)}] Exception occured while trying to read info from {mediaDevPath.Value} : ", e, nameof(BuildStorageUsage));
                        }
                    }
                }
                catch (ArgumentException)
                {
                    //Do nothing, the driver doesnt exist anymore.
                }
            }

            // Contains only the drives that answered, so it can hold fewer entries than the cache.
            return response;
        }

        /// <summary>
        /// Returns local path from given identifier
        /// </summary>
        /// <param name="id">Identifier</param>
        /// <returns>If id is found, the corresponding path is returned otherwise an empty string</returns>
        public string GetLocalPathFromId(string id)
        {
            // Returns the /media/storage/<id> link, which stays the same even when the drive comes
            // back under another mount folder.
            if (this.cachedIdToMediaStoragePath.ContainsKey(id))
            {
                return this.cachedIdToMediaStoragePath[id];
            }

            return string.Empty;
        }
        
        /// <summary>
        /// Eject a device
        /// </summary>
        /// <param name="id">storage id</param>
        /// <returns>true if ok else false if fail</returns>
        public Result Eject(string id)
        {
            // Null or blank ids are rejected first, which also keeps null away from ContainsKey,
            // where it would throw.
            if (string.IsNullOrWhiteSpace(id))
            {
                return new Result(ResultValue.BadArgument, nameof(Eject), "id is null");
            }

            // Only ids from the last Refresh are known; ejecting does not touch the caches, so the
            // id stays listed until the next Refresh.
            if (this.cachedIdToDevPath.ContainsKey(id))
            {
                var path = this.cachedIdToDevPath[id];
                
                // Runs eject on the device node and waits for it; any non-zero exit status is
                // reported as a failure carrying the error output.
                var status = DeviceHelper.ExecuteProcess("/usr/bin/eject", path, ProcessStartType.Wait, out string output, true, out string error);
                if (status != 0)
                {
                    //failed for some reason
                    return new Result(ResultValue.Failure, nameof(Eject), error);
                }

                return new Result(ResultValue.Success, nameof(Eject));
            }

            //key not found
            return new Result(ResultValue.NotPresent, nameof(Eject), string.Format("id: {0} not found", id));
        }
        #endregion Public Methods
        
        #region Private Methods
        private static Dictionary<string, string> CreateSettingsMapping(string settings)
        {
            var regex = new Regex(@"\s+"); // Splitting by white space and regex to match variable number of spaces
            var tokens = regex.Split(settings);

            var response = new Dictionary<string, string>();

            foreach (var token in tokens)
            {
                // Splitting at the first '=' only keeps any '=' inside the value, e.g. A=b=c gives
                // key A and value b=c; tokens without '=' are skipped, and Add throws if a key
                // appears twice.
                string[] keyValuePair = token.Split(new[] { '=' }, 2);
                if (keyValuePair != null && keyValuePair.Length == 2)
                {
                    response.Add(keyValuePair[0].Trim(), keyValuePair[1].Trim());
                }
            }

            return response;
        }

        private static string GenerateFreeId(Dictionary<string, string> idToUuid)
        {
            // Returns the lowest msdN not yet in the map, e.g. with msd0 and msd1 taken it returns
            // msd2.
            for (ulong i = 0; i < ulong.MaxValue; i++)
            {
                var id = string.Format(StorageIdFormat, i);
                if (!idToUuid.ContainsKey(id))
                {
                    return id;
                }
            }

            throw new IndexOutOfRangeException("Unable to generate a free id for the external sotrage.");
        }

        /// <summary>
        /// A missing, unreadable or empty file gives an empty map, so every partition then gets a
        /// fresh id. Errors from the JSON parser are not caught here.
        /// </summary>
        private static Dictionary<string, string> Load()
        {
            try
            {
                // A file containing JSON null yields an empty map rather than null.
                return File.ReadAllText(UuidToIdMappingFile).FromJson<Dictionary<string, string>>() ?? new Dictionary<string, string>();
            }
            catch (ArgumentException) // Path is a zero-length string
            {
            }
            catch (PathTooLongException)
            {
            }
            catch (DirectoryNotFoundException) // The specified path is invalid
            {
            }
            catch (IOException)
            {
            }
            return new Dictionary<string, string>();
        }

        private static void Save(Dictionary<string, string> uuidToIdMapping)
        {
            var persistUuidToIdMapping = new Dictionary<string, string>(uuidToIdMapping);

            // Replaces the whole file with the map as a JSON object, then starts sync without
            // waiting, so the method returns before the flush has finished.
            File.WriteAllText(UuidToIdMappingFile, persistUuidToIdMapping.ToJson());

            // Flush changes to disk
            DeviceHelper.ExecuteProcess("sync", string.Empty, ProcessStartType.NoWait);
        }
        #endregion Private Methods
    }
}
