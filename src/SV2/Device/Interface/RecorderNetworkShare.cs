/*
 * Tracks the CIFS network shares used for recordings, mounting each remote path once under a
 * numbered folder in /media/net and handing out integer tokens so several users can share that one
 * mount. Mount issues a token and records which local folder serves the share; Unmount releases a
 * token and unmounts and deletes the folder only when the last token for that share is gone.
 * Per-share credentials live in a dictionary that Init loads from a binary file and
 * UpdateCredentials rewrites whenever it changes them. Validate test-mounts a share on a fixed
 * validation folder and tries to write a file there. Mount, Unmount, credential updates and the
 * storage reports serialize on syncLock, while Validate uses its own lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SV2.Types;

using Log = Utilities.Device.Core.LoggerExt;
using Utilities.Device.Core;
using NLog;


namespace SV2.Device.Interface
{
    /// <summary>
    /// Holds the mount and token bookkeeping for one set of shares, but the token counter and the
    /// local folder index are static, so they are shared by every instance in the process.
    /// </summary>
    public class RecorderNetworkShare
    {
        /// <summary>
        /// Records a share that only mounted through the MountNetworkShareWins fallback, so a later
        /// Mount can check for that mount under its alternate name.
        /// </summary>
        public class WinsMountInfo
        {
            /// <summary>
            /// Set from the out message of MountNetworkShareWins and later passed to
            /// IsNetworkShareMountedInPath as the share path to look for.
            /// </summary>
            public string AltUnixFolder;
            /// <summary>
            /// The /media/net/N folder that the fallback mount was made on.
            /// </summary>
            public string LocalFolder;
        }

        //provides a token for each network share folder mount — only mount the same folder once, using multiple tokens
        //the mount/unmount is only perform when going from 0 tokens to 1 (Mount) or 1 tokens to 0 (Unmount)
        private Dictionary<string, List<int>> networkShareToken = new Dictionary<string, List<int>>();
        //gives the networshare path to a given token
        private Dictionary<int, string> tokenNetworkShare = new Dictionary<int, string>();

        /// <summary>
        /// Keyed by share path with backslashes replaced by forward slashes, as is every dictionary
        /// here. A value may be null or have an empty user name, since UpdateCredentials adds any
        /// non-null entry for a new key.
        /// </summary>
        private Dictionary<string, Credentials> networkShareCredentials = new Dictionary<string, Credentials>();
        /// <summary>
        /// Holds an entry only while the share counts as mounted by this object; BuildStorageInfo
        /// uses its presence to mark a share Active, and BuildStorageUsage reads sizes from these
        /// folders.
        /// </summary>
        private Dictionary<string, string> localPathFromNetworkShare = new Dictionary<string, string>();

        //windows CI: FSC-6671 associate the alternate IP folder (if mounted with DNS name) with the actual IP folderBeingUsed
        private Dictionary<string, WinsMountInfo> hostNametoIpWins = new Dictionary<string, WinsMountInfo>();

        /// <summary>
        /// The alias at the top binds Log to LoggerExt, so this static field wraps the NLog logger
        /// for this class.
        /// </summary>
        private static readonly Log Log = new Log(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Incremented before each use, so the first token handed out is 1. Since it is static,
        /// tokens from different instances never coincide within one process.
        /// </summary>
        private static int token = 0;

        /// <summary>
        /// Guards the token, credential and local path dictionaries for Mount, Unmount,
        /// UpdateCredentials, Save and the storage reports.
        /// </summary>
        private object syncLock = new object();
        /// <summary>
        /// Kept apart from syncLock so a slow validation mount does not block Mount or Unmount; it
        /// only stops two validations from sharing the validation folder at once.
        /// </summary>
        private object validationSyncLock = new object();

        /// <summary>
        /// Equal to int.MinValue, which the counter would only reach after wrapping, so Mount
        /// returns it to mean that no token was issued.
        /// </summary>
        public const int InvalidToken = -2147483648;

        /// <summary>
        /// The next number to try for a /media/net/N mount folder; Mount skips numbers whose
        /// folders already exist and steps back after a failed mount.
        /// </summary>
        private static long localRecordingPathIndex = 0;

        /// <summary>
        /// Read by Load and overwritten in full by Save.
        /// </summary>
        private const string CredentialsFile = "/rw/config/SV2.NetworkShare.dat";
        /// <summary>
        /// A fixed mount point used only by Validate, so it never collides with the numbered
        /// recording folders.
        /// </summary>
        private const string ValidationFolderLocalPath = "/media/net/validation";
        private const string ValidationFileLocalPath = "/media/net/validation/test";

        /// <summary>
        /// Only the first character is checked. For example "//server/share" and "\\server\share"
        /// both pass, while "C:\rec" fails. Callers must pass a non-null path.
        /// </summary>
        public static bool IsNetworkRecordingPath(string path)
        {
            return (path.StartsWith("/") || path.StartsWith("\\"));
        }

        public event EventHandler CredentialsChanged;
        public event EventHandler NetworkShareChanged;

        /// <summary>
        /// Must run before other calls, since the numbered mount folders are created under
        /// /media/net and Load fills the credentials used by Mount.
        /// </summary>
        public void Init()
        {
            if (!Directory.Exists("/media/net"))
                Directory.CreateDirectory("/media/net");
            Load();
        }

        /// <summary>
        /// Returns success only if the share mounts on the validation folder and a file can be
        /// created there; the mount is then removed again.
        /// </summary>
        public Result Validate(string networkSharePath, Credentials updatedNetworkShareCredentials)
        {
            // Network share have to be mounted to check how it works. Else, we'll simply say it is reachable or not.
            string networkSharePathNix = networkSharePath.Replace("\\", "/");
            // The check runs on the converted path, so a path given with backslashes passes as
            // well.
            if (!IsNetworkRecordingPath(networkSharePathNix))
            {
                Log.Error($"[{nameof(RecorderNetworkShare)}/{nameof(Validate)}] Argument \"networkSharePath\" is not a valid network share path.");
                return new Result(ResultValue.BadRequest, nameof(Validate), $"Provided path \"{networkSharePathNix}\" is not a network share.");
            }

            lock (validationSyncLock)
            {
                // Stays the result when the validation folder is already used by a mount, since
                // the mount attempt below is then skipped.
                Result result = new Result(ResultValue.FailedNetworkShareAccess, nameof(Validate));
                if (!Directory.Exists(ValidationFolderLocalPath))
                {
                    Directory.CreateDirectory(ValidationFolderLocalPath);
                }
                // Stays null when no credentials are given or stored, and the mount is then
                // attempted with null credentials.
                Credentials networkCredentialsToUse = null;

                //try to see if credentials match the new ones, to be validated
                if (updatedNetworkShareCredentials != null)
                {
                    networkCredentialsToUse = updatedNetworkShareCredentials;
                }
                else
                {
                    //use currently configured credentials.. re-mount validation folder with other credentials 
                    networkShareCredentials.TryGetValue(networkSharePathNix, out networkCredentialsToUse);
                }
                
                // If not mounted, try to mount with requested parms
                string validationFolderBeingUsed = string.Empty;
                // Skips the mount attempt when something is already mounted on the validation
                // folder.
                if (!NetworkShare.IsLocalPathUsedByMountedNetworkShare(ValidationFolderLocalPath, out validationFolderBeingUsed))
                {
                    try
                    {
                        // The empty last argument is passed to MountNetworkShare the same way
                        // Mount passes it.
                        Result validationResult = NetworkShare.MountNetworkShare(networkSharePathNix, networkCredentialsToUse, ValidationFolderLocalPath, string.Empty);
                        Log.Debug("\n\t[Recorder] Mounting network share:\n\t unixPath= " + networkSharePathNix + "networkCredentialsToUse= " + networkCredentialsToUse + "ValidationFolderLocalPath= "+ ValidationFolderLocalPath + " result = " + validationResult);
                        // FSC-6692 Capability of mounting network share with different IP/Credential, will be done after base SV2 validate call
                        if (validationResult.IsSuccess)
                        {
                            // Network share is mounted, does we can write in?
                            // Try to write a file to be sure we've got the rights
                            try
                            {
                                // Opening the file for writing is the actual permission test;
                                // result only takes the mount's success value once the open has
                                // succeeded.
                                using (FileStream TestStream = System.IO.File.OpenWrite(ValidationFileLocalPath))
                                {
                                    result = validationResult;
                                }

                                // Removes the probe file so nothing is left on the share after
                                // validation.
                                System.IO.File.Delete(ValidationFileLocalPath);
                            }
                            catch (Exception e) when (e is System.IO.IOException || e is System.Security.SecurityException)
                            {
                                Log.Error($"[{nameof(RecorderNetworkShare)}/{nameof(Validate)}] Write Failed : \"{ValidationFileLocalPath}\" can't be written.", e);
                                result = new Result(ResultValue.FailedNetworkShareWrite, "ValidateNetworkShare", $"Unable to write in the network share \"{networkSharePathNix}\".");
                            }
                        }
                        else
                        {
                            // Mounting network share has failed... We'll say this network share is not accessible or not reachable to be as exact as possible
                            Log.Error($"[{nameof(RecorderNetworkShare)}/{nameof(Validate)}] Mount Failed ({validationResult.ToString()}) : \"{ValidationFolderLocalPath}\" is not mounted with \"{networkSharePath}\".");
                            // Each case below except PATH_DOES_NOT_EXIST returns the mount's own
                            // result value with a message that fits it, and any other value keeps
                            // the generic message.
                            result = validationResult;
                            string mountFailureMessage = $"An unexpected reason caused the recorder network share to be unreachable.";
                            switch (validationResult.Value)
                            {
                                case ResultValue.PATH_DOES_NOT_EXIST:
                                    mountFailureMessage = $"There is no network share available.";
                                    Log.Warn(mountFailureMessage);
                                    // A share that does not exist is reported as RequestCancelled
                                    // rather than as a mount failure.
                                    return new Result(ResultValue.RequestCancelled, nameof(Validate), mountFailureMessage);
                                case ResultValue.NETWORK_ERROR:
                                case ResultValue.MOUNT_ERROR:
                                    mountFailureMessage = $"The recording network share is invalid or unreachable.";
                                    break;
                                case ResultValue.FailedNetworkShareWrite:
                                    mountFailureMessage = $"Writing to the recording network share is not permitted.";
                                    break;
                                case ResultValue.ACCESS_DENIED:
                                    mountFailureMessage = $"Accessing to recorder network share has failed.";
                                    break;
                            }

                            Log.Error(mountFailureMessage);

                            return new Result(validationResult.Value, nameof(Validate), mountFailureMessage);
                        }
                    }
                    catch (Exception e)
                    {
                        // A thrown exception is reported as FailedNetworkShareAccess and skips the
                        // unmount below, since result is not a success.
                        Log.Error($"[{nameof(RecorderNetworkShare)}/{nameof(Validate)}] Mount Failed : \"{ValidationFolderLocalPath}\" is not mounted.", e);
                        result = new Result(ResultValue.FailedNetworkShareAccess, nameof(Validate), $"Unable to mount the network share {networkSharePathNix}");
                    }
                }

                // Unmounting happens only when the mount and the write test both succeeded. A
                // failed unmount is logged but the returned result stays a success.
                if (result.IsSuccess)
                {
                    Result validationResult = NetworkShare.UnmountNetworkShare(ValidationFolderLocalPath);
                    Log.Debug("[Recorder] UnmountNetworkShare network share:\n\t ValidationFolderLocalPath= /media/net/validation");
                    if (!validationResult.IsSuccess)
                    {
                        Log.Error($"[{nameof(RecorderNetworkShare)}/{nameof(Validate)}] Unmount Failed ({validationResult.ToString()}) : \"{ValidationFolderLocalPath}\" is not unmounted.");
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Applies each entry in turn: a known share with a user name gets its credentials
        /// replaced; a known share with a null or empty user name loses its credentials unless it
        /// is mounted; an unknown share is added when the value is not null.
        /// </summary>
        public AggregateResult UpdateCredentials(Dictionary<string, Credentials> networkShareCredentials)
        {
            lock (syncLock)
            {
                if (networkShareCredentials != null)
                {
                    List<Result> unresolvedErrors = new List<Result>();
                    bool credentialsChanged = false;
                    foreach (KeyValuePair<string, Credentials> credentialPair in networkShareCredentials)
                    {
                        // Normalized the same way as the keys used by Mount, so "\\srv\a" and
                        // "//srv/a" update the same entry.
                        string networkSharePathNix = credentialPair.Key.Replace("\\", "/");
                        if (this.networkShareCredentials.ContainsKey(networkSharePathNix))
                        {
                            if (!string.IsNullOrEmpty(credentialPair.Value?.UserName))
                            {
                                this.networkShareCredentials[networkSharePathNix] = credentialPair.Value;
                                credentialsChanged = true;
                            }
                            else
                            {
                                // A share counts as in use while networkShareToken still has its
                                // key, which also holds after a failed final unmount left an empty
                                // token list.
                                if (!networkShareToken.ContainsKey(networkSharePathNix))
                                {
                                    // remove no longer used credential
                                    this.networkShareCredentials.Remove(networkSharePathNix);
                                    credentialsChanged = true;
                                }
                                else
                                {
                                    // Network share is actually mounted.. We won't update it's Credentials. Credentials will be effective after next unmount / mount.
                                    unresolvedErrors.Add(new Result(ResultValue.DeviceBusy, nameof(UpdateCredentials), $"Cannot remove the credentials for {networkSharePathNix} because they are currently in use."));
                                }
                            }
                        }
                        else if (credentialPair.Value != null)
                        {
                            this.networkShareCredentials.Add(networkSharePathNix, credentialPair.Value);
                            credentialsChanged = true;
                        }
                    }

                    // The file is written and listeners are told once per call, and only when at
                    // least one entry changed.
                    if (credentialsChanged)
                    {
                        // Save takes syncLock again on the same thread, which C# lock permits.
                        Save();
                        CredentialsChanged?.Invoke(this, new EventArgs());
                    }

                    // Entries that changed are kept and saved even when other entries are refused;
                    // the caller gets only the refusals.
                    if (unresolvedErrors.Count > 0)
                    {
                        return new AggregateResult(unresolvedErrors);
                    }
                    return new AggregateResult(ResultValue.Success, nameof(UpdateCredentials), "Credentials are updated");
                }
                else
                {
                    // invalid input, do nothing
                    return new AggregateResult(ResultValue.Failure, nameof(UpdateCredentials), "Credentials are null.");
                }
            }
        }

        /// <summary>
        /// Returns the tokens of a mounted networkShare only if the provided credentials don't match the currently configured credentials
        /// </summary>
        /// <param name="networkSharePath"></param>
        /// <param name="updatedNetworkShareCredentials"></param>
        /// <returns></returns>
        public List<int> GetTokenOfNetworkShareIfCredentialsChanged(string networkSharePath, Credentials updatedNetworkShareCredentials)
        {
            // The list returned is the stored token list itself, not a copy, so later Mount or
            // Unmount calls change what the caller holds.
            string networkSharePathNix = networkSharePath.Replace("\\", "/");
            lock (syncLock)
            {
                // The credentials are compared with !=, and an unmounted share or a share with no
                // stored credentials yields an empty list.
                if (networkShareCredentials.ContainsKey(networkSharePathNix) &&
                    networkShareCredentials[networkSharePathNix] != updatedNetworkShareCredentials &&
                    networkShareToken.ContainsKey(networkSharePathNix)
                   )
                {
                    return networkShareToken[networkSharePathNix];
                }
                return new List<int>();
            }
        }

        /// <summary>
        /// Returns the /media/net folder for a mounted share, or an empty string when this object
        /// has not mounted it. It reads the dictionary without taking syncLock.
        /// </summary>
        public string GetLocalRecordingPath(string networkSharePath)
        {
            string networkSharePathNix = networkSharePath.Replace("\\", "/");
            string localPath;
            if (localPathFromNetworkShare.TryGetValue(networkSharePathNix, out localPath))
            {
                return localPath;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the result with a token to give back to Unmount; the token is InvalidToken
        /// whenever no token was issued.
        /// </summary>
        public Tuple<Result, int> Mount(string networkSharePath, string windowsDomain)
        {
            lock (syncLock)
            {
                ResultValue resultValue = ResultValue.Success;
                string source = nameof(NetworkShare);
                string details = "Mount network share";
                // Set only on the paths that count as a mount for this share, and it alone decides
                // whether a token is issued.
                bool doAction = false;
                int returnedToken = InvalidToken;

                string networkSharePathNix = networkSharePath.Replace("\\", "/");
                bool alreadyMounted = false;
                string IPfolderBeingUsed = string.Empty;
                // Check if the folder mounted is mounted with an IP or a DNS name
                if (hostNametoIpWins.ContainsKey(networkSharePathNix))
                {
                    IPfolderBeingUsed = hostNametoIpWins[networkSharePathNix].LocalFolder;
                    alreadyMounted = NetworkShare.IsNetworkShareMountedInPath(hostNametoIpWins[networkSharePathNix].AltUnixFolder, IPfolderBeingUsed);
                }
                else
                {
                    alreadyMounted = NetworkShare.IsNetworkShareMounted(networkSharePathNix, out IPfolderBeingUsed);
                }
                if (!alreadyMounted)
                {
                    //mount only if the network share path doesn't exists
                    Credentials networkCredentialsToUse = null;
                    networkShareCredentials.TryGetValue(networkSharePathNix, out networkCredentialsToUse);

                    bool localPathFound = false;
                    string localPathToUse = string.Empty;
                    // Probes numbered folders until one does not exist. For example, with the
                    // index at 3 and /media/net/3 left over from an earlier session, it moves on
                    // and creates /media/net/4, leaving the index at 5.
                    while (!localPathFound)
                    {
                        // the local recordings paths iterate as path and the device is unmounted, the path is deleted. 
                        localPathToUse = Path.Combine("/media/net", localRecordingPathIndex.ToString());
                        System.Threading.Interlocked.Increment(ref localRecordingPathIndex);

                        //check to see if the local path is available from a previous recording session
                        if (!Directory.Exists(localPathToUse))
                        {
                            Directory.CreateDirectory(localPathToUse);
                            localPathFound = true;
                        }
                    }

                    try
                    {
                        // The plain mount is tried first; the one that takes windowsDomain is only
                        // a fallback when this fails.
                        Result result = NetworkShare.MountNetworkShare(networkSharePathNix, networkCredentialsToUse, localPathToUse, string.Empty);
                        Log.Debug("[Recorder] Mounting network share:\n\t unixPath= " + networkSharePathNix + "networkCredentialsToUse= " + networkCredentialsToUse?.ToString() + "ValidationFolderLocalPath= /media/net/validation result = " + result?.ToString());
                        if (!result.IsSuccess)
                        {
                            string altmountingMessage;

                            result = NetworkShare.MountNetworkShareWins(networkSharePathNix, networkCredentialsToUse, localPathToUse, string.Empty, windowsDomain, out altmountingMessage);

                            Log.Debug("[Recorder] Mounting network share:\n\t unixPath= " + networkSharePathNix + "networkCredentialsToUse= " + networkCredentialsToUse?.ToString() + "domain= " + windowsDomain + " ValidationFolderLocalPath= /media/net/validation result = " + result?.ToString());

                            if (!result.IsSuccess)
                            {
                                Log.Error($"[{nameof(RecorderNetworkShare)}/{nameof(Mount)}] Mounting \"{localPathToUse}\" with \"{networkSharePathNix}\" failed ({result.ToString()}).");
                                resultValue = result.Value;
                                source = result.Source;
                                details = result.Details;
                                if (Directory.Exists(localPathToUse))
                                {
                                    // Steps the index back so the next Mount reuses this number,
                                    // and removes the folder made for it.
                                    System.Threading.Interlocked.Decrement(ref localRecordingPathIndex);
                                    Directory.Delete(localPathToUse);
                                }
                            }
                            else // we've succeeded mounting with alt name, this might happened before system believes it is possible. Save it to be used later in case we can't do the regular mount
                            {
                                WinsMountInfo theMountInfo = new WinsMountInfo();
                                theMountInfo.AltUnixFolder = altmountingMessage;
                                theMountInfo.LocalFolder = localPathToUse;
                                // Stored so that later calls find this mount through the alternate
                                // name, and removed again by the final Unmount.
                                hostNametoIpWins.Add(networkSharePathNix, theMountInfo);

                            }
                        }

                        if (result.IsSuccess)
                        {
                            doAction = true;
                            // The share now maps to its folder, which is what
                            // GetLocalRecordingPath and the storage reports read.
                            localPathFromNetworkShare.Add(networkSharePathNix, localPathToUse);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error($"[{nameof(RecorderNetworkShare)}/{nameof(Mount)}] Mounting \"{localPathToUse}\" with \"{networkSharePathNix}\" failed.", e);
                        // An exception also frees the folder and its number, and the message of
                        // the exception becomes the result details.
                        System.Threading.Interlocked.Decrement(ref localRecordingPathIndex);
                        Directory.Delete(localPathToUse);
                        resultValue = ResultValue.FailedNetworkShareAccess;
                        details = e.ToString();
                    }
                }
                else if (!string.IsNullOrWhiteSpace(IPfolderBeingUsed))
                {
                    // Use path already available
                    if (!localPathFromNetworkShare.ContainsKey(networkSharePathNix))
                    {
                        localPathFromNetworkShare.Add(networkSharePathNix, IPfolderBeingUsed);
                        details = "Already mounted";
                        doAction = true;
                    }
                    else if (localPathFromNetworkShare[networkSharePathNix].ToUpperInvariant() == IPfolderBeingUsed.ToUpperInvariant())
                    {
                        // Mounted by other NetShare management object, consider as success to share network share between different sources
                        resultValue = ResultValue.Success;
                        doAction = true;
                    }
                    else // Local path no longer matching folder mounted
                    {
                        // Neither this branch nor the next one issues a token, yet resultValue
                        // stays Success, so callers must check the token against InvalidToken.
                        Log.Error($"[{nameof(RecorderNetworkShare)}/{nameof(Mount)}] \"{networkSharePathNix}\" is not linked with \"{IPfolderBeingUsed}\". Something isn't good. Will need to do something here...");
                    }
                }
                else
                {
                    Log.Error($"[{nameof(RecorderNetworkShare)}/{nameof(Mount)}] Local path address linked to \"{networkSharePathNix}\" is not supposed to be empty.");
                }


                if (doAction)
                {
                    // The token is read back after the increment while syncLock is held, and is
                    // recorded in both directions so Unmount can find the share from the token.
                    System.Threading.Interlocked.Increment(ref token);
                    if (networkShareToken.ContainsKey(networkSharePathNix))
                    {
                        networkShareToken[networkSharePathNix].Add(token);
                    }
                    else
                    {
                        List<int> newList = new List<int>() { token };
                        networkShareToken.Add(networkSharePathNix, newList);
                    }
                    tokenNetworkShare.Add(token, networkSharePathNix);
                    returnedToken = token;
                    // Raised while syncLock is still held, so handlers run inside the lock.
                    NetworkShareChanged?.Invoke(this, new EventArgs());
                }

                return Tuple.Create(new Result(resultValue, source, details), returnedToken);
            }
        }

        /// <summary>
        /// Releases one token; the share is unmounted only when it was the last token for that
        /// share.
        /// </summary>
        public Result Unmount(int token)
        {
            lock (syncLock)
            {
                ResultValue resultValue = ResultValue.Success;
                string source = nameof(NetworkShare);
                string details = "Unmount network share";
                bool doAction = false;

                string networkSharePath = string.Empty;
                // An unknown or already released token fails here without changing any state.
                if (!tokenNetworkShare.TryGetValue(token, out networkSharePath))
                {
                    Log.Error($"[{nameof(RecorderNetworkShare)}/{nameof(Unmount)}] Fail to get network share path from token = {token}.");
                    return new Result(ResultValue.InvalidTokenHandle, source, details);
                }
                // The token is removed before the remaining checks, so even when a later step
                // fails the same token cannot be released twice.
                tokenNetworkShare.Remove(token);

                List<int> tokensForNetworkShare;
                if (!networkShareToken.TryGetValue(networkSharePath, out tokensForNetworkShare))
                {
                    Log.Error($"[{nameof(RecorderNetworkShare)}/{nameof(Unmount)}] Fail to get tokens from network share path = \"{networkSharePath}\".");
                    return new Result(ResultValue.InvalidTokenHandle, source, details);
                }
                tokensForNetworkShare.Remove(token);

                // With tokens left, the token is still released but Failure is returned, meaning
                // only that the share stays mounted for the other holders.
                if (tokensForNetworkShare.Count == 0)
                {
                    // no more tokens thus unmount network share
                    string localRecordingPath = string.Empty;
                    if (localPathFromNetworkShare.TryGetValue(networkSharePath, out localRecordingPath))
                    {
                        Result result = NetworkShare.UnmountNetworkShare(localRecordingPath);
                        Log.Debug("[Recorder] UnmountNetworkShare network share:\n\t ValidationFolderLocalPath= /media/net/validation");
                        // The result is tested directly as a condition, as the type allows.
                        if (result)
                        {
                            doAction = true;
                            // All three maps drop the share only after a successful unmount; after
                            // a failure the share keeps an empty token list and its folder, and a
                            // later Mount finds it still listed.
                            networkShareToken.Remove(networkSharePath);
                            localPathFromNetworkShare.Remove(networkSharePath);
                            hostNametoIpWins.Remove(networkSharePath);
                            if (Directory.Exists(localRecordingPath))
                            {
                                // The folder is removed so Mount can hand out its number again.
                                Directory.Delete(localRecordingPath);
                            }
                        }
                        else
                        {
                            Log.Error($"[{nameof(RecorderNetworkShare)}/{nameof(Unmount)}] Unmount network folder \"{networkSharePath}\" failed ({result.ToString()}).");
                        }
                    }
                    else
                    {
                        Log.Error($"[{nameof(RecorderNetworkShare)}/{nameof(Unmount)}] Fail to get local recording path for network share path \"{networkSharePath}\".");
                    }
                }
                else
                {
                    // network share still in use, do nothing
                    networkShareToken[networkSharePath] = tokensForNetworkShare;
                    resultValue = ResultValue.Failure;
                    details = "Network Share still in use.";
                }

                if (doAction)
                {
                    NetworkShareChanged?.Invoke(this, new EventArgs());
                }

                return new Result(resultValue, source, details);
            }
        }

        /// <summary>
        /// Builds one entry for each share with stored credentials, marked Active when it is
        /// mounted, then one for each mounted share that has none.
        /// </summary>
        public List<StorageInformation> BuildStorageInfo()
        {
            List<StorageInformation> list = new List<StorageInformation>();
            lock (syncLock)
            {
                foreach (string networkShare in networkShareCredentials.Keys)
                {
                    list.Add(new StorageInformation(
                         networkShare, // Name
                         networkShare, // Id
                         "cifs", // DriveFormat
                         string.Empty, // Model
                         string.Empty, // Brand (Not available for CIFS)
                         string.Empty, // Serial (Not available for CIFS)
                         StorageType.NetworkAttachedStorage, // StorageType
                         localPathFromNetworkShare.ContainsKey(networkShare), // Active
                         !string.IsNullOrWhiteSpace(networkShareCredentials[networkShare]?.UserName) // HasCredentials
                         )
                    );
                }

                // FSC-6671: Now that we support IP and URL paths, we need to handle currently mounted NetworkShare path that aren't in the list.
                foreach (KeyValuePair<string, string> mountedNetworkShare in localPathFromNetworkShare)
                {
                    // Shares mounted without stored credentials are added as Active with no
                    // credentials, so the list covers every share in use.
                    if (!networkShareCredentials.ContainsKey(mountedNetworkShare.Key))
                    {
                        list.Add(new StorageInformation(
                             mountedNetworkShare.Key, // Name
                             mountedNetworkShare.Key, // Id
                             "cifs", // DriveFormat
                             string.Empty, // Model
                             string.Empty, // Brand (Not available for CIFS)
                             string.Empty, // Serial (Not available for CIFS)
                             StorageType.NetworkAttachedStorage, // StorageType
                             true, // Active
                             false // HasCredentials
                             )
                        );
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Reports space only for shares mounted by this object, keyed by share path; shares whose
        /// drive info can't be read within the timeout are left out.
        /// </summary>
        public List<StorageUsage> BuildStorageUsage()
        {
            List<StorageUsage> list = new List<StorageUsage>();
            Dictionary<string, string> localRecordingPathFromNetworkShare = null;
            lock (syncLock)
            {
                // Copies the map under the lock so the drive queries, which may wait on the
                // network, run without holding syncLock.
                localRecordingPathFromNetworkShare = new Dictionary<string, string>(localPathFromNetworkShare);
            }

            // Call GetDriveInfo outside of the lock
            foreach (KeyValuePair<string, string> entry in localRecordingPathFromNetworkShare)
            {
                DriveUtils.DriveInformation driveInfo;
                if (DriveUtils.GetDriveInfo(entry.Value, out driveInfo, DriveUtils.GetDriveInfoDefaultTimeout))
                {
                    try
                    {
                        // The casts convert the sizes from DriveInformation to long; an exception
                        // while building the entry only drops this share from the list.
                        list.Add(new StorageUsage(
                              entry.Key, // Id (networkShare)
                              (long)driveInfo.TotalSize, // TotalSize
                              (long)driveInfo.AvailableFreeSpace, // AvailableFreeSpace
                              (long)driveInfo.TotalFreeSpace // TotalFreeSpace
                              ));
                    }
                    catch (Exception e)
                    {
                        Log.Error($"[{nameof(RecorderNetworkShare)}/{nameof(BuildStorageUsage)}] Exception occured while trying to read info from {entry.Value} : ", e);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Replaces the credential dictionary only when the file exists and reads back in full; a
        /// missing or unreadable file leaves the current one, empty after construction, in place.
        /// </summary>
        private void Load()
        {
            try
            {
                var networkShareCredentials = new Dictionary<string, Credentials>();
                var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                if (File.Exists(CredentialsFile))
                {
                    using (FileStream stream = new FileStream(CredentialsFile, FileMode.Open))
                    {
                        networkShareCredentials = (Dictionary<string, Credentials>)formatter.Deserialize(stream);

                        this.networkShareCredentials = networkShareCredentials;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error($"[{nameof(RecorderNetworkShare)}/{nameof(Load)}] Failed to load credentials from \"{CredentialsFile}\" failed.", e);
            }
        }

        /// <summary>
        /// FileMode.Create truncates any existing file, so each call writes the whole current
        /// dictionary; a failure is logged and the in-memory credentials stay as they are.
        /// </summary>
        private void Save()
        {
            lock (syncLock)
            {
                try
                {
                    var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    using (FileStream stream = new FileStream(CredentialsFile, FileMode.Create))
                    {
                        formatter.Serialize(stream, networkShareCredentials);
                    }
                }
                catch (Exception e)
                {
                    Log.Error($"[{nameof(RecorderNetworkShare)}/{nameof(Save)}] Creating \"{CredentialsFile}\" failed.", e);
                }
            }
        }
    }
}
