using System;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using NLog;
using SV2.Types;
using Utilities.Device.Core;
using Utilities.Internal.Shared;

namespace SV2.Device.Interface
{
	/// <summary>
	/// Network shares based on operating specific operations.
	/// </summary>
	public static class NetworkShare
	{
		#region Public methods

		/// <summary>
		/// Checks that a network share is already mounted like expected.
		/// </summary>
		/// <param name="networkPathToTest">Network path to test.</param>
		/// <param name="localPath">Local path corresponding to the mounted network share.
		/// This value is set only if the network path (networkPathToTest argument) is mounted.</param>
		/// <returns>
		/// true if <B>networkPathToTest</B> is already mounted inside <B>localPath</B>, otherwise false.
		/// </returns>
		/// <remarks>
		/// This method returns false if <B>networkPathToTest</B> is already mounted but inside another local path.
		/// It checks if there is a complete match between network share and local path, which means that the network share is mounted right where it is supposed to be.
		/// The <B>localPath</B> argument is provided to allow the caller to perform additional processing if required.
		/// </remarks>
		public static bool IsNetworkShareMounted(string networkPathToTest, out string                         localPath)
		{
			Log.Debug($"[{nameof(NetworkShare)}/{nameof(IsNetworkShareMounted)}] Checking if \"{networkPathToTest}\" is mounted...");

			string netPathToMatch = networkPathToTest.Replace("\\", "/");

			localPath = string.Empty;

			string[] mountedNetworkShares;

			Log.Debug($"[NetworkShare/IsNetworkShareMounted] Reading all lines from \"/proc/mounts\"...");
			mountedNetworkShares = File.ReadAllLines("/proc/mounts");
			bool found           = false;
			foreach (string sharedMountLine in mountedNetworkShares)
			{
				string[] columns = sharedMountLine.Split((char[]) null, StringSplitOptions.RemoveEmptyEntries);
				if (columns[0].ToUpperInvariant() == netPathToMatch.ToUpperInvariant())
				{
					found     = true;
					localPath = columns[1];
					Log.Debug($"[{nameof(NetworkShare)}/{nameof(IsNetworkShareMounted)}] \"{networkPathToTest}\" already mounted inside \"{localPath}\".");
					break;
				}
			}

			if (found == false)
			{
				Log.Debug($"[{nameof(NetworkShare)}/{nameof(IsNetworkShareMounted)}] \"{networkPathToTest}\" is not mounted.");
			}

			return found;
		}

		/// <summary>
		/// Checks that a network share is already mounted like expected.
		/// </summary>
		/// <param name="networkPathToTest">Network path to test.</param>
		/// <param name="localPath">Local path where the network share should be mounted.</param>
		/// <returns>
		/// true if <B>networkPathToTest</B> is already mounted inside <B>localPath</B>, otherwise false.
		/// </returns>
		/// <remarks>
		/// This method returns false if <B>networkPathToTest</B> is already mounted but inside another local path.
		/// It checks if there is a complete match between network share and local path, which means that the network share is mounted right where it is supposed to be.
		/// <B>Warning</B>: the client code must compare <B>networkPathToTest</B> and the mounted network with case-insensitive comparison!
		/// </remarks>
		public static bool IsNetworkShareMountedInPath(string networkPathToTest, string localPath)
		{
			Log.Debug($"[{nameof(NetworkShare)}/{nameof(IsNetworkShareMounted)}] Checking if \"{networkPathToTest}\" is mounted...");

			string netPathToMatch = networkPathToTest.Replace("\\", "/");

			string[] mountedNetworkShares;

			Log.Debug($"[NetworkShare/IsNetworkShareMounted] Reading all lines from \"/proc/mounts\"...");
			mountedNetworkShares = File.ReadAllLines("/proc/mounts");
			bool found           = false;
			foreach (string sharedMountLine in mountedNetworkShares)
			{
				string[] columns = sharedMountLine.Split((char[]) null, StringSplitOptions.RemoveEmptyEntries);
				if ((columns[0].ToUpperInvariant() == netPathToMatch.ToUpperInvariant()) && (localPath == columns[1]))
				{
					found = true;
					Log.Debug($"[{nameof(NetworkShare)}/{nameof(IsNetworkShareMounted)}] \"{networkPathToTest}\" already mounted inside \"{localPath}\".");
					break;
				}
			}

			if (found == false)
			{
				Log.Debug($"[{nameof(NetworkShare)}/{nameof(IsNetworkShareMounted)}] \"{networkPathToTest}\" is not mounted.");
			}

			return found;
		}

		/// <summary>
		/// Checks that a network share is already mounted like expected.
		/// </summary>
		/// <param name="localPathToTest">Local path to test.</param>
		/// <param name="networkPath">Network share path corresponding to the mounted network share (if any).
		/// This value is set only if the local path (localPathToTest argument) is used in a mounted network share.</param>
		/// <returns>
		/// true if <B>localPathToTest</B> is used in a mounted network share, otherwise false.
		/// </returns>
		public static bool IsLocalPathUsedByMountedNetworkShare(string localPathToTest, out string networkPath)
		{
			Log.Debug($"[{nameof(NetworkShare)}/{nameof(IsLocalPathUsedByMountedNetworkShare)}] Checking if \"{localPathToTest}\" is used to mount a network share...");

			string localPathToMatch = localPathToTest.Replace("\\", "/");

			networkPath = string.Empty;

			string[] mountedNetworkShares;

			Log.Debug($"[NetworkShare/IsLocalPathUsedByMountedNetworkShare] Reading all lines from \"/proc/mounts\"...");
			mountedNetworkShares = File.ReadAllLines("/proc/mounts");
			bool found           = false;
			foreach (string sharedMountLine in mountedNetworkShares)
			{
				string[] columns = sharedMountLine.Split((char[]) null, StringSplitOptions.RemoveEmptyEntries);
				if (columns[1].ToUpperInvariant() == localPathToMatch.ToUpperInvariant())
				{
					found       = true;
					networkPath = columns[0];
					Log.Debug($"[{nameof(NetworkShare)}/{nameof(IsLocalPathUsedByMountedNetworkShare)}] \"{localPathToTest}\" is already used to mount network share \"{networkPath}\".");
					break;
				}
			}

			if (found == false)
			{
				Log.Debug($"[{nameof(NetworkShare)}/{nameof(IsLocalPathUsedByMountedNetworkShare)}] \"{localPathToTest}\" is not used to mount a network share.");
			}

			return found;
		}

		/// <summary>
		/// Mounts a network share as a local folder.
		/// </summary>
		/// <param name="networkPath">Path to the network share, like "\\127.0.0.1\mydir" (Windows UNC path syntax).</param>
		/// <param name="networkCredentials">User name and password to use for the authentication (optional if no authentication is required).</param>
		/// <param name="localPath">The local path where the network share will be mounted. The client has to ensure that the folder exists.</param>
		/// <param name="extraOptions">Extra mounting options, for example "ro" (read-only) or "ro,noperm" to fake the server into thinking you don't have permissions for anything.</param>
		/// <returns>A result value indicating success or not.</returns>
		public static Result MountNetworkShare(string networkPath, Credentials networkCredentials, string localPath, string extraOptions)
		{
			Log.Debug($"[{nameof(NetworkShare)}/{nameof(MountNetworkShare)}] " +
			          $"Trying to mount network folder \"{networkPath}\" " +
			          $"in local folder \"{localPath}\"{(networkCredentials != null ? $" with credentials" : string.Empty)}{(!string.IsNullOrWhiteSpace(extraOptions) ? $" with these extra options: \"{extraOptions}\"" : string.Empty)}...");

			if (string.IsNullOrWhiteSpace(networkPath))
			{
				Log.Error($"[{nameof(NetworkShare)}/{nameof(MountNetworkShare)}] Argument \"{nameof(networkPath)}\" is null, empty or white spaces.");
				return new Result(ResultValue.ARGUMENT_OUT_OF_RANGE, "RemoteStoragePath", "Invalid network share path.");
			}

			if (string.IsNullOrWhiteSpace(localPath))
			{
				Log.Error($"[{nameof(NetworkShare)}/{nameof(MountNetworkShare)}] Argument \"{nameof(localPath)}\" is null, empty or white spaces.");
				return new Result(ResultValue.ARGUMENT_OUT_OF_RANGE, "RemoteStoragePath", "Invalid local path.");
			}

			string linuxNetworkPath = UncPathHelper.ConvertWindowsFormatToSambaFormat(networkPath);

			string mountedNetworkShareUnderLocalPath;
			if (IsLocalPathUsedByMountedNetworkShare(localPath, out mountedNetworkShareUnderLocalPath))
			{
				// Check if the network share is already mounted in the right place.
				if (mountedNetworkShareUnderLocalPath.ToUpperInvariant() == linuxNetworkPath.ToUpperInvariant())
				{
					Log.Debug($"[{nameof(NetworkShare)}/{nameof(MountNetworkShare)}] (SUCCESS_NO_CHANGE)\"{nameof(localPath)}\" ({localPath}) is already used to mount \"{nameof(networkPath)}\" {networkPath}.");
					return new Result(ResultValue.NoActionTaken, "RemoteStoragePath", "Network share already mounted in local path.");
				}

				// Return the error only if the local path is alredy used for a network share mounting.
				Log.Error($"[{nameof(NetworkShare)}/{nameof(MountNetworkShare)}] \"{nameof(localPath)}\" ({localPath}) is already used to mount another network share ({mountedNetworkShareUnderLocalPath}).");
				return new Result(ResultValue.IO_ERROR, "RemoteStoragePath", "Local path already used to mount another network share.");
			}

			if (!Directory.Exists(localPath))
			{
				Log.Error($"[{nameof(NetworkShare)}/{nameof(MountNetworkShare)}] \"{nameof(localPath)}\" ({localPath}) does not exists.");
				return new Result(ResultValue.IO_ERROR, "RemoteStoragePath", "Local path does not exist.");
			}

			// Verify network connectivity with remote network share host
			string remoteHost;
			UncPathHelper.Extract(linuxNetworkPath, out remoteHost, out _);

			// Verify we can ping remote host
			LinuxPing.LinuxPingResultValue pingResult = LinuxPing.ConcurrentPing(remoteHost, 2, TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(1));
			switch (pingResult)
			{
				case LinuxPing.LinuxPingResultValue.FAILED:
					return new Result(ResultValue.NETWORK_ERROR, "RemoteStoragePath", $"Unable to reach the host {remoteHost}");
				case LinuxPing.LinuxPingResultValue.DNS_FAIL:
					return new Result(ResultValue.NETWORK_ERROR, "RemoteStoragePath", $"DNS look up failed for host {remoteHost}");
				case LinuxPing.LinuxPingResultValue.DNS_NO_NETWORK:
					return new Result(ResultValue.NETWORK_ERROR, "RemoteStoragePath", $"No network while trying to reach {remoteHost}");
				case LinuxPing.LinuxPingResultValue.TIMEDOUT:
					return new Result(ResultValue.NETWORK_ERROR, "RemoteStoragePath", $"Timed out while trying reach the host {remoteHost}");
				default:
				{
					if (pingResult != LinuxPing.LinuxPingResultValue.SUCCESS)
					{
						return new Result(ResultValue.NETWORK_ERROR, "RemoteStoragePath", $"Ping failed for an unknown reason trying to reach {remoteHost}: pingResult = {pingResult}");
					}
				}
					break;
			}

			ResultValue result        = ResultValue.Success;
			string     operation      = "RemoteStorageCredentials";
			string     outputErrorMsg = "Mount network share";

			StringBuilder arguments = new StringBuilder("-t cifs");

			string userName = "guest";
			string password = string.Empty;
			string domain   = string.Empty;

			if (networkCredentials != null && !string.IsNullOrWhiteSpace(networkCredentials.UserName))
			{
				userName = networkCredentials.UserName;

				// Check for domains in the username (optionally present)
				// 1: Check for the following format DOMAIN@USER_ID
				string[] domainOrUserParts = networkCredentials.UserName.Split('@');
				if (domainOrUserParts.Length == 2)
				{
					userName = domainOrUserParts[0];
					domain   = $"domain='{EscapeSingleQuotes(domainOrUserParts[1])}'";
				}
				else
				{
					// 2: Check for the following format DOMAIN\USER_ID
					domainOrUserParts = networkCredentials.UserName.Split('\\');
					if (domainOrUserParts.Length == 2)
					{
						userName = domainOrUserParts[1];
						domain   = $"domain='{EscapeSingleQuotes(domainOrUserParts[0])}'";
					}
				}

				password = string.IsNullOrWhiteSpace(networkCredentials.Password) ? string.Empty : networkCredentials.Password;
			}

			arguments.Append(" '").Append(EscapeSingleQuotes(linuxNetworkPath)).Append("'");
			arguments.Append(" '").Append(EscapeSingleQuotes(localPath)).Append("'");
			arguments.Append(" -o ");

			if (!string.IsNullOrEmpty(extraOptions?.Trim()))
			{
				arguments.Append(extraOptions);
				arguments.Append(",");
			}

			if (!string.IsNullOrEmpty(domain?.Trim()))
			{
				arguments.Append(domain);
				arguments.Append(",");
			}

			// This will overide the options -o user and -o pass mount options to add an additional level of
			// authentication for Samba SVV(SDV-8227). Pass authentication remains as the primary credentials
			// for mounting the VSource.
			arguments.Append($"cache=none,user='{EscapeSingleQuotes(userName)}',pass='{EscapeSingleQuotes(password)}'");

			Log.Debug($"[{nameof(NetworkShare)}/{nameof(MountNetworkShare)}] Starting process to mount network folder \"{nameof(networkPath)}\" ({networkPath}) inside local folder \"{nameof(localPath)}\" ({localPath})...");

			bool ended = DeviceHelper.ExecuteProcess("mount", arguments.ToString(), ProcessStartType.Wait, out _, true, out string errorMessage, TimeSpan.FromSeconds(15), out int exitCode);
			// Mount command falis, the client may not have supplied the version for Linux. Retry with version 2.
			if (ended && exitCode != 0)
			{
				ended = DeviceHelper.ExecuteProcess("mount", arguments.ToString() + ",vers=2.0", ProcessStartType.Wait, out _, true, out errorMessage, TimeSpan.FromSeconds(15), out exitCode);
			}
			// If not successful, retry with version 3.
			if (ended && exitCode != 0)
			{
				ended = DeviceHelper.ExecuteProcess("mount", arguments.ToString() + ",vers=3.0", ProcessStartType.Wait, out _, true, out errorMessage, TimeSpan.FromSeconds(15), out exitCode);
			}

			// The result comes from the attempt that ended the sequence: a timeout, a success, or
			// the failure of the last version tried.
			if (ended)
			{
				if (exitCode != 0)
				{
					if (errorMessage.Contains("mount error(2)"))
					{
						result              = ResultValue.PATH_DOES_NOT_EXIST;
						operation           = "RemoteStoragePath";
					}
					else if (errorMessage.Contains("mount error(13)"))
					{
						result              = ResultValue.ACCESS_DENIED;
						operation           = "RemoteStoragePermission";
					}
					else
					{
						result = ResultValue.MOUNT_ERROR;
					}

					if (!string.IsNullOrWhiteSpace(errorMessage))
					{
						outputErrorMsg = errorMessage;
					}
					else
					{
						outputErrorMsg = $"error code {exitCode}";
					}

					Log.Error($"[{nameof(NetworkShare)}/{nameof(MountNetworkShare)}] Mounting \"{nameof(networkPath)}\" ({networkPath}) inside \"{nameof(localPath)}\" ({localPath}) failed ({result.ToString()}). Details : {outputErrorMsg}");
				}
				else
				{
					Log.Debug($"[{nameof(NetworkShare)}/{nameof(MountNetworkShare)}] Mounting \"{nameof(networkPath)}\" ({networkPath}) inside \"{nameof(localPath)}\" ({localPath}) successful.");
				}
			}
			else
			{
				Log.Error($"[{nameof(NetworkShare)}/{nameof(MountNetworkShare)}] Mounting process timeout (\"{nameof(networkPath)}\" ({networkPath}) inside \"{nameof(localPath)}\" ({localPath})).");
				result         = ResultValue.IO_ERROR;
				outputErrorMsg = "Timeout";
			}

			return new Result(result, operation, outputErrorMsg);
		}

		/// <summary>
		/// Mounts a network share as a local folder using service discovery (if required).
		/// </summary>
		/// <param name="networkPath">Path to the network share, like "\\127.0.0.1\mydir" (Windows UNC path syntax).</param>
		/// <param name="networkCredentials">User name and password to use for the authentication (optional if no authentication is required).</param>
		/// <param name="localPath">The local path where the network share will be mounted. The client has to ensure that the folder exists.</param>
		/// <param name="extraOptions">Extra mounting options, for example "ro" (read-only) or "ro,noperm" to fake the server into thinking you don't have permissions for anything.</param>
		/// <param name="windowsDomain">Optional domain to use for the authentication (domain name of FQDN of the host).</param>
		/// <param name="alternativeNetworkPath">Path of the network share actually used when mounting a network share not found with its network path (networkPath).</param>
		/// <returns>A result value indicating success or not.</returns>
		public static Result MountNetworkShareWins(string networkPath, Credentials networkCredentials, string localPath, string extraOptions, string windowsDomain, out string alternativeNetworkPath)
		{
			Log.Debug($"[{nameof(NetworkShare)}/{nameof(MountNetworkShare)}] " +
			          $"Trying to mount network folder \"{networkPath}\" " +
			          $"in local folder \"{localPath}\"{(networkCredentials != null ? $" with credentials" : string.Empty)}{(!string.IsNullOrWhiteSpace(extraOptions) ? $" with these extra options: \"{extraOptions}\"" : string.Empty)} +{(!string.IsNullOrWhiteSpace(windowsDomain) ? $" with domain: \"{windowsDomain}\"" : string.Empty)}...");
			string operation = "RemoteStoragePath"; // Generic first operation, can be refined after basic parameter checks.

			alternativeNetworkPath = networkPath;

			if (string.IsNullOrWhiteSpace(networkPath))
			{
				Log.Error($"[{nameof(NetworkShare)}/{nameof(MountNetworkShare)}] Argument \"{nameof(networkPath)}\" is null, empty or white spaces.");
				return new Result(ResultValue.ARGUMENT_OUT_OF_RANGE, operation, "Invalid network share path.");
			}

			if (string.IsNullOrWhiteSpace(localPath))
			{
				Log.Error($"[{nameof(NetworkShare)}/{nameof(MountNetworkShare)}] Argument \"{nameof(localPath)}\" is null, empty or white spaces.");
				return new Result(ResultValue.ARGUMENT_OUT_OF_RANGE, operation, "Invalid local path.");
			}

			string linuxNetworkPath = UncPathHelper.ConvertWindowsFormatToSambaFormat(networkPath);

			string mountedNetworkShareUnderLocalPath;
			if (IsLocalPathUsedByMountedNetworkShare(localPath, out mountedNetworkShareUnderLocalPath))
			{
				// Check if the requested network share is already mounted in the right place.
				if (mountedNetworkShareUnderLocalPath.ToUpperInvariant() == linuxNetworkPath.ToUpperInvariant())
				{
					Log.Debug($"[{nameof(NetworkShare)}/{nameof(MountNetworkShare)}] (SUCCESS_NO_CHANGE)\"{nameof(localPath)}\" ({localPath}) is already used to mount \"{nameof(networkPath)}\" {networkPath}.");
					return new Result(ResultValue.NoActionTaken, operation, "Same network share already mounted in same local path.");
				}

				// Return the error only if the local path is alredy used for a network share mounting.
				Log.Error($"[{nameof(NetworkShare)}/{nameof(MountNetworkShare)}] \"{nameof(localPath)}\" ({localPath}) is already used to mount another network share ({mountedNetworkShareUnderLocalPath}).");
				return new Result(ResultValue.IO_ERROR, operation, "Local path already used to mount another network share.");
			}

			if (!Directory.Exists(localPath))
			{
				Log.Error($"[{nameof(NetworkShare)}/{nameof(MountNetworkShare)}] \"{nameof(localPath)}\" ({localPath}) does not exists.");
				return new Result(ResultValue.IO_ERROR, operation, "Local path does not exist.");
			}

			// Get the remote network share host
			string remoteHost;
			string remoteShare;
			UncPathHelper.Extract(linuxNetworkPath, out remoteHost, out remoteShare);

			if (remoteHost != null && !TestForValidHostEx.IsMatch(remoteHost))
			{
				Log.Error($"[{nameof(NetworkShare)}/{nameof(MountNetworkShare)}] Invalid host name \"{remoteHost}\".");
				return new Result(ResultValue.ARGUMENT_OUT_OF_RANGE, operation, "Invalid network share host.");
			}

			int exitCodeForNmbLookup = 0;
			DeviceHelper.ExecuteProcess("/usr/bin/nmblookup", remoteHost, ProcessStartType.Wait, out string processStdOut, true, out string errorMessage, TimeSpan.FromSeconds(15), out exitCodeForNmbLookup);
			if (exitCodeForNmbLookup != 0)
			{
				operation = "RemoteStorageHost";
				Log.Error($"nmblookup process timeout for {remoteHost}.");
				return new Result(ResultValue.IO_ERROR, operation, "Timeout");
			}

			if (processStdOut != null && processStdOut.ToLowerInvariant().Contains("failed"))
			{
				return new Result(ResultValue.NETWORK_ERROR, operation, processStdOut);
			}

			// the last line of the nmblookup output (after its "querying" line) starts with the IP address of the server followed by a space;  that would be the alternate network
			// path to use.  go ahead and pull that off using the split method.  there are more variables and values in the nmblookup but those are not interesting to us.
			string[] lookUpResults = processStdOut.Trim().Split('\n').Last().Split(' ');
			if (lookUpResults.Length > 1)
			{
				alternativeNetworkPath = linuxNetworkPath = linuxNetworkPath.Replace(remoteHost, lookUpResults[0]);
			}

			ResultValue result        = ResultValue.Success;
			string      outputErrorMsg = "Mount network share";
			operation = "RemoteStorageCredentials";

			StringBuilder arguments = new StringBuilder("-t cifs");

			string userName = "guest";
			string password = string.Empty;
			if (!string.IsNullOrWhiteSpace(networkCredentials?.UserName))
			{
				userName = networkCredentials.UserName;

				// Check for domains in the username (optionally present)
				// 1: Check for the following format DOMAIN@USER_ID
				//    Note: empty windowsDomain parameter means that we don't want to override it
				string[] domainOrUserParts = networkCredentials.UserName.Split('@');
				if (domainOrUserParts.Length == 2)
				{
					userName = domainOrUserParts[0];
					if (string.IsNullOrWhiteSpace(windowsDomain))
					{
						windowsDomain = domainOrUserParts[1];
					}
				}
				else
				{
					// 2: Check for the following format DOMAIN\USER_ID
					//    Note: empty windowsDomain parameter means that we don't want to override it
					domainOrUserParts = networkCredentials.UserName.Split('\\');
					if (domainOrUserParts.Length == 2)
					{
						userName = domainOrUserParts[1];
						if (string.IsNullOrWhiteSpace(windowsDomain))
						{
							windowsDomain = domainOrUserParts[0];
						}
					}
				}

				password = string.IsNullOrWhiteSpace(networkCredentials.Password) ? string.Empty : networkCredentials.Password;
			}

			arguments.Append(" '").Append(EscapeSingleQuotes(linuxNetworkPath)).Append("'");
			arguments.Append(" '").Append(EscapeSingleQuotes(localPath)).Append("'");
			arguments.Append(" -o ");

			if (!string.IsNullOrEmpty(extraOptions?.Trim()))
			{
				arguments.Append(extraOptions);
				arguments.Append(",");
			}

			// This will overide the options -o user and -o pass mount options to add an additional level of
			// authentication for Samba SVV(SDV-8227). Pass authentication remains as the primary credentials
			// for mounting the VSource.
			arguments.Append($"cache=none,user='{EscapeSingleQuotes(userName)}',pass='{EscapeSingleQuotes(password)}'");

			// The "Domain=" or "workgrop=" mount options will actually override either the -o user= mount option or the username in the credentials.
			if (!string.IsNullOrEmpty(windowsDomain))
			{
				if (TestForValidCharEx.Match(windowsDomain).Success)
				{
					arguments.Append($",domain={windowsDomain}");
				}
			}

			Log.Debug($"[{nameof(NetworkShare)}/{nameof(MountNetworkShare)}] Starting process to mount network folder \"{nameof(networkPath)}\" ({networkPath}) inside local folder \"{nameof(localPath)}\" ({localPath})...");

			bool ended = DeviceHelper.ExecuteProcess("mount", arguments.ToString(), ProcessStartType.Wait, out _, true, out errorMessage, TimeSpan.FromSeconds(15), out int exitCode);
			// Mount command failed. Perhaps the client version has not been supplied. Retry with version 2.
			if (ended && exitCode != 0)
			{
				ended = DeviceHelper.ExecuteProcess("mount", arguments.ToString() + ",vers=2.0", ProcessStartType.Wait, out _, true, out errorMessage, TimeSpan.FromSeconds(15), out exitCode);
			}
			// If not successful, retry with version 3.
			if (ended && exitCode != 0)
			{
				ended = DeviceHelper.ExecuteProcess("mount", arguments.ToString() + ",vers=3.0", ProcessStartType.Wait, out _, true, out errorMessage, TimeSpan.FromSeconds(15), out exitCode);
			}

			// The result comes from the attempt that ended the sequence: a timeout, a success, or
			// the failure of the last version tried.
			if (ended)
			{
				if (exitCode != 0)
				{
					if (errorMessage.Contains("mount error(2)"))
					{
						result              = ResultValue.PATH_DOES_NOT_EXIST;
						operation           = "RemoteStoragePath";
					}
					else if (errorMessage.Contains("mount error(13)"))
					{
						result              = ResultValue.ACCESS_DENIED;
						operation           = "RemoteStoragePermission";
					}
					else
					{
						result = ResultValue.MOUNT_ERROR;
					}

					if (!string.IsNullOrWhiteSpace(errorMessage))
					{
						outputErrorMsg = errorMessage;
					}
					else
					{
						outputErrorMsg = $"error code {exitCode}";
					}

					Log.Error($"[{nameof(NetworkShare)}/{nameof(MountNetworkShare)}] Mounting \"{nameof(networkPath)}\" ({networkPath}) inside \"{nameof(localPath)}\" ({localPath}) failed ({result.ToString()}). Details : {outputErrorMsg}");
				}
				else
				{
					Log.Debug($"[{nameof(NetworkShare)}/{nameof(MountNetworkShare)}] Mounting \"{nameof(networkPath)}\" ({networkPath}) inside \"{nameof(localPath)}\" ({localPath}) successful.");
				}
			}
			else
			{
				Log.Error($"[{nameof(NetworkShare)}/{nameof(MountNetworkShare)}] Mounting process timeout (\"{nameof(networkPath)}\" ({networkPath}) inside \"{nameof(localPath)}\" ({localPath})).");
				result         = ResultValue.IO_ERROR;
				outputErrorMsg = "Timeout";
			}

			return new Result(result, operation, outputErrorMsg);
		}

		/// <summary>
		/// Unmounts a previously mounted network share from a local folder.<BR/>
		/// </summary>
		/// <param name="localPath">Local folder used to mount the network share.</param>
		/// <returns>A result value indicating success or not.</returns>
		public static Result UnmountNetworkShare(string localPath)
		{
			ResultValue result    = ResultValue.Success;
			string      operation = "RemoteStorageDisconnect";
			string      errorMsg  = String.Empty;

			Log.Debug($"[{nameof(NetworkShare)}/{nameof(UnmountNetworkShare)}] Trying to unmount network folder from local folder \"{nameof(localPath)}\" ({localPath});...");

			if (string.IsNullOrWhiteSpace(localPath))
			{
				Log.Error($"[{nameof(NetworkShare)}/{nameof(UnmountNetworkShare)}] Argument \"{nameof(localPath)}\" is null, empty or white spaces.");
				return new Result(ResultValue.ARGUMENT_OUT_OF_RANGE, operation, "Invalid local path.");
			}

			// Check if the local path is actually used to mount a network share.
			string networkShare;
			if (IsLocalPathUsedByMountedNetworkShare(localPath, out networkShare) == false)
			{
				Log.Debug($"[{nameof(NetworkShare)}/{nameof(UnmountNetworkShare)}] \"{nameof(localPath)}\" ({localPath}) is not used to mount network share mount.");
				return new Result(ResultValue.NoActionTaken, operation, "Path not mounted.");
			}

			// "-f" causes a force unmount.
			// "-l" do "lazy" unmount. detach the filesystem from the directory hierarchy now, and clean up all references to this filesystem as soon as it is not busy anymore.
			// Sometimes need to set a higher timeout for the unmount process. The mount command always succeeds regardless of server connectivity,
			// so if a network connectivity failure causes unmount to hang, the timeout is a failsafe.
			if (DeviceHelper.ExecuteProcess("umount", $"-f -l '{EscapeSingleQuotes(localPath)}'", ProcessStartType.Wait, out _, true, out string errorMessage, TimeSpan.FromMilliseconds(500), out int exitCode) == true)
			{
				if (exitCode != 0)
				{
					Log.Error($"[{nameof(NetworkShare)}/{nameof(UnmountNetworkShare)}] Unmounting \"{networkShare}\") from \"{nameof(localPath)}\" ({localPath}) failed. Exit code = {exitCode}, Details = {errorMessage}");
					result   = ResultValue.IO_ERROR;
					errorMsg = errorMessage;
				}
			}
			else
			{
				// Don't implement timeout for an unmounting check, because the unmounting of mounted
				// network path may take a lot of time, so the following error is good for us.
				if (IsLocalPathUsedByMountedNetworkShare(localPath, out string networkPath) == true)
				{
					Log.Error($"[{nameof(NetworkShare)}/{nameof(UnmountNetworkShare)}] \"{nameof(localPath)}\" ({localPath}) is still used to mount network share \"{networkPath}\". Unmounting failed.");
					result   = ResultValue.IO_ERROR;
					errorMsg = "Timeout";
				}
			}

			if (result == ResultValue.Success)
			{
				Log.Debug($"[{nameof(NetworkShare)}/{nameof(UnmountNetworkShare)}] Unmounting \"{networkShare}\" from \"{nameof(localPath)}\" ({localPath}) succeed.");
				return new Result(result, operation);
			}

			return new Result(result, operation, errorMsg);
		}

		#endregion

		#region Private methods

		private static string EscapeSingleQuotes(string value)
		{
			return value?.Replace("'", "'\\''");
		}

		#endregion

		#region Private fields

		private static readonly LoggerExt Log           = new LoggerExt(LogManager.GetCurrentClassLogger());
		static private readonly Regex     TestForValidCharEx = new Regex("^[a-zA-Z0-9_.]*$");
		static private readonly Regex     TestForValidHostEx = new Regex("^[a-zA-Z0-9_.\\-]*$");

		#endregion
	}
}
