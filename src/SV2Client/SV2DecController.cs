/*
 * Drives one decoder device over its REST API: checks and edits users and passwords, pushes
 * settings, time and debug options, reboots or wakes units, and moves log packages and
 * local-storage files between disk and device. Most calls build a request object and pass it to
 * SendRequestAsync, which resolves a REST client from the Autofac container for each call and
 * dispatches on the method string. The stored Credentials are the shared state most calls read. A
 * repeated catch block turns 401/403 replies into authentication results and other web failures
 * into WebServiceCallFailed, and settings replies go to UnitsMonitor to become snapshots.
 */
using Autofac;
using log4net;
using PELVELIN.SSDP;
using Nito.AsyncEx;
using ServiceStack;
using ServiceStack.Text;
using Utilities;
using Utilities.Internal.Shared;
using SV2.Types;
using SV2.Types.Decoder;
using SV2.Types.Decoder.ContextDetails;
using SV2.Types.Decoder.Extensions;
using SV2.WebServiceModel;
using SV2.WebServiceModel.Decoder;
using SV2.WebServiceModel.LocalStorage;
using SetSettingsRequest = SV2.WebServiceModel.Decoder.SetSettingsRequest;
using GetDefaultSettingsRequest = SV2.WebServiceModel.Decoder.GetDefaultSettingsRequest;
using SV2Client.Shared;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static Utilities.Internal.Shared.Logging.Sanitizer;
using SV2Client.Internal;
using ILogger = SV2Client.ILogger;
using Settings = SV2.Types.Decoder.ContextDetails.Settings;
using SystemTime = SV2.Types.SystemTime;

namespace SV2Client
{

    /// <summary>
    /// The specific SV2 controller for receiving unit data and pushing new settings to SV2 Decoder
    /// </summary>
    public sealed class SV2DecController : ITimeAdjustable, IRebootable
    {
        /// <summary>
        /// Logon failure: unknown user name or bad password.
        /// </summary>
        private const string InvalidCredentialLdapCode = "49";
        /// <summary>
        /// Message templates for returned Results and log warnings; every caller fills {0} with the
        /// uuid, or UnknownUuid when it is null, and {1} with uri.Primary.Host, or UnknownUri when
        /// uri, Primary or Host is null.
        /// </summary>
        private const string RequestMessageWebResponseEmptyFormat = "Request returned an empty response on device {0} at {1}.";
        private const string RequestMessageAuthenticationFailedFormat = "User credentials are no longer valid on device {0} at {1}.";
        private const string RequestMessageAuthenticationPermissionDeniedFormat = "User wasn't granted permission to do this operation on device {0} at {1}.";
        private const string RequestMessageWebServiceCallFailedFormat = "Unable to contact the device {0} at {1}.";
        private const string UploadRequestMessageWebServiceCallFailedFormat = "Unable to contact the device {0} at {1}.";
        /// <summary>
        /// Substituted through the null-coalescing operator wherever a uuid or host is formatted,
        /// so messages and log lines still name something when the caller passed null.
        /// </summary>
        private const string UnknownUuid = "Unknown UUID";
        private const string UnknownUri = "Unknown URI";
        /// <summary>
        /// One logger shared by all instances; its Info, Debug and Warn calls pass the calling
        /// method's name as the last argument.
        /// </summary>
        private static readonly ILogger Log = LoggerManager.GetLogger(typeof(SV2DecController));
        /// <summary>
        /// Units store supplied by the constructor; SetSettingsAsync reports applied contexts to
        /// it, and AttemptUnitWake reads its snapshots and known units to find a unit's last URI
        /// and physical address.
        /// </summary>
        private readonly UnitsMonitor unitsMonitor;

        /// <summary>
        /// Initializes a new instance of the <see cref="SV2DecController"/> class.
        /// </summary>
        /// <param name="unitsMonitor">Units event store.</param>
        internal SV2DecController(UnitsMonitor unitsMonitor)
        {
            // Only internal code can create the controller; the monitor is readonly, so it is kept
            // for the whole life of the instance and never replaced.
            this.unitsMonitor = unitsMonitor;
            // Starts with empty user name and password rather than null, so AreCredentialsSet
            // reports false and UserName yields an empty name until a caller assigns real
            // credentials through the internal setter.
            Credentials = new Credentials { Password = string.Empty, UserName = string.Empty };
        }

        /// <summary>
        /// Raised when credentials need validation.
        /// </summary>
        public event EventHandler ValidateCredentialsRequested;

        /// <summary>
        /// Gets a value indicating whether SV2 credentials are set.
        /// </summary>
        public bool AreCredentialsSet
        {
            // True only when a Credentials object exists and both its user name and password
            // contain a non-whitespace character; a user name alone is not enough.
            // GetUserPrivilegesAsync, GetUsersAsync and SetUsersAsync use a looser test and still
            // send requests when only one of the two is filled.
            get { return Credentials != null && !String.IsNullOrWhiteSpace(Credentials.UserName) && !String.IsNullOrWhiteSpace(Credentials.Password); }
        }

        /// <summary>
        /// Get the username.
        /// </summary>
        public string UserName
        {
            get
            {
                // Null credentials give an empty string. When ADUtils.IsDomainUser accepts the
                // stored name it is returned lower-cased with invariant culture rules, otherwise
                // exactly as stored, so two spellings of a domain user that differ only in case
                // come out equal here.
                return Credentials == null ? string.Empty : Utilities.Internal.Shared.ADUtils.IsDomainUser(Credentials.UserName)
                    ? Credentials.UserName.ToLowerInvariant() : Credentials.UserName;
            }
        }

        /// <summary>
        /// Gets and sets the current application's SV2 credentials.
        /// </summary>
        internal Credentials Credentials { private get; set; }

        /// <summary>
        /// Set the users password
        /// </summary>
        internal string Password
        {
            set
            {
                // Changes the password inside the existing Credentials object instead of replacing
                // it, so every caller that already holds the Credentials reference sees the new
                // password too; with null credentials the value is dropped without notice.
                if (Credentials != null)
                {
                    Credentials.Password = value;
                }

            }
        }

        /// <summary>
        /// Requests a decoder's user privileges
        /// </summary>
        /// <param name="uuid">The uuid of the client.</param>
        /// <param name="uri">The uri to send the request.</param>
        /// <param name="cancelToken">Request's Cancellation Token.</param>
        /// <returns>Returns UserPrivileges object which is the user's privileges on a unit. Or null on Error</returns>
        public async Task<SV2UserPrivileges> GetUserPrivilegesAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            // Uses the stored Credentials; the credentials overload does the work, so null stored
            // credentials, or both fields blank, yield null without any network traffic.
            return await GetUserPrivilegesAsync(uuid, uri, this.Credentials, cancelToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Requests a decoder's user privileges
        /// </summary>
        /// <param name="uuid">The uuid of the client.</param>
        /// <param name="uri">The uri to send the request.</param>
        /// <param name="newPassword">New password for this user.</param>
        /// <param name="cancelToken">Request's Cancellation Token.</param>
        /// <returns>Returns UserPrivileges object which is the user's privileges on a unit. Or null on Error</returns>
        public async Task<SV2UserPrivileges> GetUserPrivilegesAsync(string uuid, UnitUri uri, string newPassword, CancellationToken cancelToken)
        {
            // Builds a separate Credentials object with the stored user name and the candidate
            // password, so a password can be checked against the device without touching the
            // stored credentials; if stored credentials are null the user name stays null and only
            // the password is sent.
            var credentials = new Credentials { Password = newPassword };
            if (this.Credentials != null)
                credentials.UserName = this.Credentials.UserName;

            return await GetUserPrivilegesAsync(uuid, uri, credentials, cancelToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Request to set debug options
        /// </summary>
        /// <param name="uuid">The uuid of the client.</param>
        /// <param name="uri">The uri to send the request.</param>
        /// <param name="options">Debug options.</param>
        /// <returns>Task containing result of request</returns>
        public async Task<Result> ConfigureDebugOptionsAsync(string uuid, UnitUri uri, string options)
        {
            // Reads the stored credentials once; that same reference is used for the request even
            // if the property is reassigned while the call runs.
            var credentials = this.Credentials;
            var request = new ConfigureDebugControlRequest
            {
                ControlString = options,
            };
            try
            {
                // No cancellation token is passed, so SendRequestAsync falls back to
                // CancellationToken.None and the request runs until the client completes or fails.
                var response = await this.SendRequestAsync(request, Methods.POST, uri, credentials).ConfigureAwait(false);
                // A reply is unwrapped to the device's own Result, success or not; a null reply
                // becomes WebResponseEmpty naming the uuid and host.
                return response != null
                    ? response.Result
                    : new Result(ResultValue.WebResponseEmpty, nameof(ConfigureDebugOptionsAsync),
                        String.Format(RequestMessageWebResponseEmptyFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri));    // error: device did not return valid response
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                // Only WebServiceException and WebException reach this block; any other exception,
                // including ArgumentException for an unsupported method, goes to the caller. The
                // two kinds carry the status in different places, so each has its own branch
                // before the shared WebServiceCallFailed return at the end.
                if (ex is WebServiceException webServiceEx)
                {
                    // 401 and 403 are handled alike: the reason text, not the status code, decides
                    // between a rejected login and a missing permission.
                    if (webServiceEx.StatusCode == 401 || webServiceEx.StatusCode == 403)   // WebRequest didn't get authorised.
                    {
                        // An error message equal to InvalidCredentialLdapCode means the user name
                        // or password was rejected; any other text under 401/403 is treated as a
                        // permission denial, and the credentials are left alone.
                        if (webServiceEx.ErrorMessage == InvalidCredentialLdapCode)
                        {
                            // Raises ValidateCredentialsRequested synchronously before the Result
                            // is returned, so subscribers run on the current thread, which after
                            // ConfigureAwait(false) need not be the caller's thread.
                            this.ValidateCredentials();

                            return new Result(ResultValue.AuthenticationFailed, nameof(ConfigureDebugOptionsAsync),
                                    String.Format(RequestMessageAuthenticationFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri));
                        }

                        return new Result(ResultValue.AuthenticationPermissionDenied, nameof(ConfigureDebugOptionsAsync),
                                    String.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri));
                    }
                }
                else if (ex is WebException webEx && webEx.Response is HttpWebResponse httpResponse)
                {
                    // A WebException carries an HTTP status only when its Response is an
                    // HttpWebResponse; timeouts, name resolution or connection failures have none
                    // and go straight to WebServiceCallFailed. Here the code is compared with
                    // StatusDescription, the HTTP reason phrase.
                    if (httpResponse.StatusCode == HttpStatusCode.Unauthorized || httpResponse.StatusCode == HttpStatusCode.Forbidden)
                    {
                        if (httpResponse.StatusDescription == InvalidCredentialLdapCode)
                        {
                            this.ValidateCredentials();

                            return new Result(ResultValue.AuthenticationFailed, nameof(ConfigureDebugOptionsAsync),
                                        String.Format(RequestMessageAuthenticationFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri));
                        }

                        return new Result(ResultValue.AuthenticationPermissionDenied, nameof(ConfigureDebugOptionsAsync),
                                    String.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri));
                    }
                }

                // Every other web failure, including HTTP statuses such as 404 or 500, becomes
                // WebServiceCallFailed with the full exception text appended after a newline for
                // diagnosis.
                return new Result(ResultValue.WebServiceCallFailed, nameof(ConfigureDebugOptionsAsync),
                                    $"{(String.Format(RequestMessageWebServiceCallFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri))}{Environment.NewLine}{ex}");
            }
        }

        /// <summary>
        /// Requests a decoder' user privileges.
        /// </summary>
        /// <param name="uuid">The uuid of the client</param>
        /// <param name="uri">The uri of the client.</param>
        /// <param name="credentials">The credentials to send the request with.</param>
        /// <param name="cancelToken">Cancellation Token for the request.</param>
        /// <returns>Task of UserPrivileges object containing the wanted information.</returns>
        public async Task<SV2UserPrivileges> GetUserPrivilegesAsync(string uuid, UnitUri uri, Credentials credentials, CancellationToken cancelToken)
        {
            {
                // Stops only when credentials are null or both fields are blank; a user name with
                // an empty password, or the reverse, is still sent. Null here means the privileges
                // could not be determined, the same value used for network failures.
                if (credentials == null || (String.IsNullOrWhiteSpace(credentials.UserName) && String.IsNullOrWhiteSpace(credentials.Password)))
                {
                    Log.Warn($@"{nameof(GetUserPrivilegesAsync)}: credential cannot be null or incomplete.", nameof(GetUserPrivilegesAsync));
                    return null;
                }

                try
                {
                    Log.Info($@"{nameof(GetUserPrivilegesAsync)}: Validation of user access on device {uuid ?? UnknownUuid} at {uri?.Primary?.Host ?? UnknownUri}.", nameof(GetUserPrivilegesAsync));

                    // The request itself carries no fields; the user being checked is identified
                    // only by the credentials set on the REST client.
                    var response = await this.SendRequestAsync(new UserAccessRequest { }, Methods.GET, uri, credentials, cancelToken).ConfigureAwait(false);

                    if (response != null)
                    {
                        Log.Info($@"{nameof(GetUserPrivilegesAsync)}: User granted permission to do this operation on device {uuid ?? UnknownUuid} at {uri?.Primary?.Host ?? UnknownUri}.", nameof(GetUserPrivilegesAsync));
                        // The name comes from the credentials that were sent; only IsAdmin,
                        // IsDefaultAdmin and Permissions are read from the reply.
                        return new SV2UserPrivileges(new User()
                        {
                            Name = credentials.UserName,
                            IsAdmin = response.IsAdmin,
                            IsDefaultAdmin = response.IsDefaultAdmin,
                            Permissions = response.Permissions
                        });
                    }

                    // An empty reply is logged and returns null, which the caller cannot tell
                    // apart from a failed connection.
                    Log.Warn(@"GetUserPrivilegesAsync: " + String.Format(RequestMessageWebResponseEmptyFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri), nameof(GetUserPrivilegesAsync));
                    return null; // error: device did not return valid response
                }
                catch (Exception ex) when (ex is WebServiceException || ex is WebException)
                {
                    if (ex is WebServiceException webServiceEx)
                    {
                        if (webServiceEx.StatusCode == 401 || webServiceEx.StatusCode == 403)   // WebRequest didn't get authorised.
                        {
                            if (webServiceEx.ErrorMessage == InvalidCredentialLdapCode)
                            {
                                Log.Warn($@"{nameof(GetUserPrivilegesAsync)}: " + String.Format(RequestMessageAuthenticationFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri), nameof(GetUserPrivilegesAsync));
                                this.ValidateCredentials();
                            }
                            else
                            {
                                Log.Warn($@"{nameof(GetUserPrivilegesAsync)}: " + String.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri), nameof(GetUserPrivilegesAsync));
                            }
                            // For 401/403 an empty SV2UserPrivileges is returned instead of null,
                            // so callers can tell "device reached but user refused" from null,
                            // which means the device could not be asked or answered nothing.
                            return new SV2UserPrivileges();
                        }
                    }
                    else if (ex is WebException webEx && webEx.Response is HttpWebResponse httpResponse)
                    {
                        if (httpResponse.StatusCode == HttpStatusCode.Unauthorized || httpResponse.StatusCode == HttpStatusCode.Forbidden)   // WebRequest didn't get authorised.
                        {
                            if (httpResponse.StatusDescription == InvalidCredentialLdapCode)            // client is not authenticated
                            {
                                Log.Warn($@"{nameof(GetUserPrivilegesAsync)}: " + String.Format(RequestMessageAuthenticationFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri), nameof(GetUserPrivilegesAsync));
                                this.ValidateCredentials();
                            }
                            else // client is missing something from its permission. Needs to contact admin to up permission.
                            {
                                Log.Warn($@"{nameof(GetUserPrivilegesAsync)}: " + String.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri), nameof(GetUserPrivilegesAsync));
                            }
                            return new SV2UserPrivileges();
                        }
                    }

                    Log.Warn($@"{nameof(GetUserPrivilegesAsync)}: " + String.Format(RequestMessageWebServiceCallFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri), ex, nameof(GetUserPrivilegesAsync));
                    return null;// null signifies failure to determine user's permissions, can be either a failure to connect or because of credentials issues.
                }
            }
        }

        /// <summary>
        /// Requests a decoder to update its context.
        /// </summary>
        /// <param name="uuid">The uuid of the client.</param>
        /// <param name="uri">The uri to send the request.</param>
        /// <param name="markMap">The MarkMap of the unit.</param>
        /// <param name="settings">The settings to write to the unit.</param>
        /// <param name="cancelToken">Request's Cancellation Token.</param>
        /// <param name="streamCredentials">Dictionary of user/password credentials for stream address</param>
        /// <returns>A Tup containing a result of request and decoder UnitSnapshot contents</returns>
        public async Task<Tuple<Result, UnitSnapshot>> SetSettingsAsync(
            string uuid,
            UnitUri uri,
            MarkMap markMap,
            Settings settings,
            CancellationToken cancelToken,
            Dictionary<Uri, SV2.Types.Credentials> streamCredentials = null)
        {
            #region Guard Clauses & setup

            // Argument checks run before anything is logged or sent; a blank uuid, null uri, null
            // settings or null pipeline throws instead of returning a Result.
            if (String.IsNullOrWhiteSpace(uuid))
                throw new ArgumentException(@"uuid is null, empty or contains white spaces", nameof(uuid));

            if (uri == null)
                throw new ArgumentNullException(nameof(uri));

            if (settings == null)
                throw new ArgumentNullException(nameof(settings));

            if (settings.Pipeline == null)
                throw new ArgumentNullException(nameof(settings.Pipeline));

            // Validate the settings provided.
            var violations = settings.Pipeline.Validate();

            // Any violation from the pipeline's own Validate aborts the call with
            // PipelineViolationsException carrying the whole list, so settings that fail
            // validation never reach the device.
            if (violations.Count() > 0)
            {
                throw new PipelineViolationsException(violations);
            }
            #endregion

            Log.Debug($@"{Log.GetCallSite(nameof(SetSettingsAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}Sending context", nameof(SetSettingsAsync));
            // Stored credentials are captured once for the PUT below.
            var credentials = Credentials;
            Log.Debug($@"{Log.GetCallSite(nameof(SetSettingsAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}Calling PutAsync", nameof(SetSettingsAsync));

            // Works on a deep copy so that freezing the pipeline and stamping the reference time
            // never alter the caller's Settings object.
            var frozenSettings = settings.DeepClone() as Settings;
            // Puts the copied pipeline into its serialization state before it goes into the
            // request; the pipeline in the reply is unfrozen again after the PUT.
            frozenSettings.Pipeline?.FreezeForSerialization();
            if (frozenSettings.TimeSettings != null)
            {
                // When time settings are present, the reference time is set to this computer's UTC
                // clock at the moment of sending; without TimeSettings nothing is stamped.
                frozenSettings.TimeSettings.ReferenceTimeUtc = new SystemTime(DateTime.UtcNow); // client computer time UTC
            }

            // MarkMap and streamCredentials pass through unchanged; streamCredentials may be null
            // because the parameter defaults to null.
            var request = new SetSettingsRequest
            {
                MarkMap = markMap,
                Settings = frozenSettings,
                StreamCredentials = streamCredentials
            };

            SetSettingsResponse response;
            // Inside this ServiceStack JsConfig scope, dictionary entries whose value is null are
            // serialized instead of dropped, so dictionaries such as StreamCredentials keep those
            // keys; disposing the scope at the end of the block restores the previous setting.
            using (var config = JsConfig.BeginScope())
            {
                config.IncludeNullValuesInDictionaries = true;
                try
                {
                    // The PUT and its error mapping both sit inside the scope, so the null-value
                    // setting covers the whole exchange, including reading the reply.
                    response = await this.SendRequestAsync(request, Methods.PUT, uri, credentials, cancelToken).ConfigureAwait(false);
                }
                catch (Exception ex) when (ex is WebServiceException || ex is WebException)
                {
                    // Same 401/403 mapping as the other calls, but each outcome is wrapped in a
                    // tuple whose snapshot is null because there is no context to build one from.
                    if (ex is WebServiceException webServiceEx)
                    {
                        if (webServiceEx.StatusCode == 401 || webServiceEx.StatusCode == 403)   // WebRequest didn't get authorised.
                        {
                            if (webServiceEx.ErrorMessage == InvalidCredentialLdapCode)
                            {
                                this.ValidateCredentials();

                                return new Tuple<Result, UnitSnapshot>(
                                    new Result(ResultValue.AuthenticationFailed, nameof(SetSettingsAsync),
                                        String.Format(RequestMessageAuthenticationFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri)),
                                    null);
                            }
                            return new Tuple<Result, UnitSnapshot>(
                                    new Result(ResultValue.AuthenticationPermissionDenied, nameof(SetSettingsAsync),
                                        String.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri)),
                                    null);
                        }
                    }
                    else if (ex is WebException webEx && webEx.Response is HttpWebResponse httpResponse)
                    {
                        if (httpResponse.StatusCode == HttpStatusCode.Unauthorized || httpResponse.StatusCode == HttpStatusCode.Forbidden)
                        {
                            if (httpResponse.StatusDescription == InvalidCredentialLdapCode)
                            {
                                this.ValidateCredentials();

                                return new Tuple<Result, UnitSnapshot>(
                                        new Result(ResultValue.AuthenticationFailed, nameof(SetSettingsAsync),
                                            String.Format(RequestMessageAuthenticationFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri)),
                                        null);
                            }

                            return new Tuple<Result, UnitSnapshot>(
                                    new Result(ResultValue.AuthenticationPermissionDenied, nameof(SetSettingsAsync),
                                        String.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri)),
                                    null);
                        }
                    }

                    // Connection and other web failures also return a null snapshot, so callers
                    // must check Item2 for null before using it.
                    return new Tuple<Result, UnitSnapshot>(
                        new Result(ResultValue.WebServiceCallFailed, nameof(SetSettingsAsync),
                        $"{(String.Format(RequestMessageWebServiceCallFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri))}{Environment.NewLine}{ex}"), null);
                }
            }

            Tuple<Result, UnitSnapshot> result;

            // Three outcomes: a reply with a context, a reply without one, and no reply; only the
            // last gives an error Result.
            if (response != null)
            {
                if (response.Context != null)
                {
                    // Reverses the freeze applied before sending, so the returned pipeline leaves
                    // its serialization state before it is handed to the monitor.
                    response.Context.Settings?.Pipeline?.UnfreezeFromSerialization();
                    // The monitor receives the applied context and may return a snapshot; in both
                    // branches below the Result is a default-constructed Result.
                    var snapshot = await unitsMonitor.NotifySettingsAppliedAsync(uuid, uri, response.Context).ConfigureAwait(false);
                    if (snapshot != null)
                    {
                        result = new Tuple<Result, UnitSnapshot>(new Result(), snapshot.AsUnitSnapshot());
                    }
                    else
                    {
                        // When the monitor returns null, a separate snapshot is built from the
                        // reply instead: SV2Dec URN, unlocked, Responsive, capabilities Unknown,
                        // the returned context, and empty strings for the last two values.
                        var editableSnapshot = new EditableUnitSnapshot(
                            UnitURN.SV2Dec,
                            uuid, // UUID
                            false,                   // Not locked
                            uri,
                            UnitResponsiveness.Responsive,
                            null,
                            UnitCapabilities.Unknown,
                            response.Context,
                            null,
                            string.Empty,
                            string.Empty);
                        result = new Tuple<Result, UnitSnapshot>(new Result(), editableSnapshot.AsUnitSnapshot());
                    }
                }
                else
                {
                    Log.Debug($@"{Log.GetCallSite(nameof(SetSettingsAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}PutAsync completed with a null Context", nameof(SetSettingsAsync));
                    // The device accepted the PUT but sent no context; the call still returns a
                    // default Result with a snapshot that carries no context, and the monitor is
                    // not notified.
                    var editableSnapshot = new EditableUnitSnapshot(
                            UnitURN.SV2Dec,
                            uuid, // UUID
                            false,                   // Not locked
                            uri,
                            UnitResponsiveness.Responsive,
                            null,
                            UnitCapabilities.Unknown,
                            null,
                            null,
                            string.Empty,
                            string.Empty);
                    result = new Tuple<Result, UnitSnapshot>(new Result(), editableSnapshot.AsUnitSnapshot());
                }
            }
            else
            {
                Log.Debug($@"{Log.GetCallSite(nameof(SetSettingsAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}PutAsync completed with a null response", nameof(SetSettingsAsync));
                // A null reply yields WebResponseEmpty and a null snapshot.
                result = new Tuple<Result, UnitSnapshot>(
                    new Result(ResultValue.WebResponseEmpty, nameof(SetSettingsAsync),
                    String.Format(RequestMessageWebResponseEmptyFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri)),
                    null);
            }

            Log.Debug($@"{Log.GetCallSite(nameof(SetSettingsAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}PutAsync completed", nameof(SetSettingsAsync));
            return result;
        }

        /// <summary>
        /// Request a reboot of the device
        /// </summary>
        /// <param name="uuid">The uuid of the client.</param>
        /// <param name="uri">The uri to send the request.</param>
        /// <param name="cancelToken">Cancellation Token.</param>
        /// <returns>A task containing the restult of request</returns>
        public async Task<Result> RebootAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            Log.Debug($@"{Log.GetCallSite(nameof(RebootAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}Rebooting the unit", nameof(RebootAsync));

            Log.Debug($@"{Log.GetCallSite(nameof(RebootAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}Calling PostAsync", nameof(RebootAsync));
            try
            {
                using (var config = JsConfig.BeginScope())
                {
                    config.IncludeNullValuesInDictionaries = true;
                    // POSTs an empty RebootRequest with the stored credentials inside a JsConfig
                    // scope that serializes null dictionary values; the device's reply is itself
                    // the Result.
                    var response = await this.SendRequestAsync(new RebootRequest(), Methods.POST, uri, this.Credentials, cancelToken).ConfigureAwait(false);
                    Log.Debug($@"{Log.GetCallSite(nameof(RebootAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}PostAsync completed", nameof(RebootAsync));

                    // A null reply becomes WebResponseEmpty; any Result the device returned,
                    // success or not, is passed through unchanged.
                    return response != null
                        ? response
                        : new Result(ResultValue.WebResponseEmpty, nameof(RebootAsync),
                            String.Format(RequestMessageWebResponseEmptyFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri));    // error: device did not return valid response
                }
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                if (ex is WebServiceException webServiceEx)
                {
                    if (webServiceEx.StatusCode == 401 || webServiceEx.StatusCode == 403)   // WebRequest didn't get authorised.
                    {
                        if (webServiceEx.ErrorMessage == InvalidCredentialLdapCode)
                        {
                            this.ValidateCredentials();

                            return new Result(ResultValue.AuthenticationFailed, nameof(RebootAsync),
                                    String.Format(RequestMessageAuthenticationFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri));
                        }

                        return new Result(ResultValue.AuthenticationPermissionDenied, nameof(RebootAsync),
                                    String.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri));
                    }
                }
                else if (ex is WebException webEx && webEx.Response is HttpWebResponse httpResponse)
                {
                    if (httpResponse.StatusCode == HttpStatusCode.Unauthorized || httpResponse.StatusCode == HttpStatusCode.Forbidden)
                    {
                        if (httpResponse.StatusDescription == InvalidCredentialLdapCode)
                        {
                            this.ValidateCredentials();

                            return new Result(ResultValue.AuthenticationFailed, nameof(RebootAsync),
                                        String.Format(RequestMessageAuthenticationFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri));
                        }

                        return new Result(ResultValue.AuthenticationPermissionDenied, nameof(RebootAsync),
                                    String.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri));
                    }
                }

                return new Result(ResultValue.WebServiceCallFailed, nameof(RebootAsync),
                    $"{(String.Format(RequestMessageWebServiceCallFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri))}{Environment.NewLine}{ex}");
            }
        }

        /// <summary>
        /// Force Reboot using WOL
        /// </summary>
        /// <param name="physicalAddress">The MacAddress of nic.</param>
        /// <param name="uri">The Client's Uri.</param>
        /// <param name="uuid">The Client's Uuid.</param>
        /// <returns>Task signifying success</returns>
        public async Task ForceRebootAsync(string physicalAddress, UnitUri uri, string uuid)
        {
            // All three arguments are required; each blank or null value throws ArgumentException
            // before anything is sent, and uuid is used only in the log line.
            if (String.IsNullOrWhiteSpace(physicalAddress))
            {
                throw new ArgumentException("Physical Address must be specified", nameof(physicalAddress));
            }

            if (uri == null)
            {
                throw new ArgumentException("URI must be specified", nameof(uri));
            }

            if (String.IsNullOrWhiteSpace(uuid))
            {
                throw new ArgumentException("UUID must be specified", nameof(uuid));
            }

            Log.Debug($@"{Log.GetCallSite(nameof(ForceRebootAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}Force rebooting the unit", nameof(ForceRebootAsync));

            // PhysicalAddress.Parse throws FormatException for text it cannot read, and
            // IPAddress.Parse needs a literal address, so a host name or a null Primary throws
            // here instead of being resolved; neither is caught.
            var macAddress = PhysicalAddress.Parse(physicalAddress);
            var destinationIP = IPAddress.Parse(uri.Primary?.Host);

            // No credentials or REST call are involved: the parsed MAC and IP go straight to
            // UnitWakeOnLAN.WakeUpAsync, and this task completes when that call does.
            await UnitWakeOnLAN.WakeUpAsync(macAddress, destinationIP, false).ConfigureAwait(false);
        }

        /// <summary>
        /// Attempts to wake a unit with the given physical address - wake with WOL magic packet
        /// </summary>
        /// <param name="uuid">The unit's uuid.</param>
        /// <returns>True if successful</returns>
        public async Task<bool> AttemptUnitWake(string uuid)
        {
            // Starts false and becomes true only after WakeUpAsync returns without throwing, which
            // shows the wake request was sent, not that the unit woke.
            bool isSuccessful = false;

            if (String.IsNullOrWhiteSpace(uuid))
            {
                throw new ArgumentException("UUID must be specified", nameof(uuid));
            }

            // Matches the uuid by exact string equality against the monitor's current snapshots;
            // an unknown uuid returns false rather than throwing.
            var snapshot = unitsMonitor.Units.FirstOrDefault(u => u.Uuid == uuid);

            if (snapshot != null)
            {
                // Only units whose responsiveness is Unknown are woken; any other state throws
                // InvalidOperationException below.
                if (snapshot.Responsiveness == UnitResponsiveness.Unknown)
                {
                    // try sending WOL request on the network
                    KnownUnit knownUnit = unitsMonitor.GetKnownUnitsFromSnapshots().FirstOrDefault(u => u.Uuid == uuid);

                    // The known-unit list supplies the last known URI and the physical address; no
                    // match returns false.
                    if (knownUnit != null)
                    {
                        var uri = knownUnit.LastKnownUnitUri;
                        IPAddress destination;
                        // The host must be a literal IP address; a host name fails TryParse and
                        // the method returns false without sending anything.
                        if (IPAddress.TryParse(uri.Primary.Host, out destination))
                        {
                            try
                            {
                                // Converts the stored address to raw bytes for this WakeUpAsync
                                // overload; a malformed address throws FormatException, which is
                                // swallowed below so the method returns false.
                                var parseAddress = PhysicalAddress.Parse(knownUnit.PhysicalAddress);
                                var macAddress = parseAddress.GetAddressBytes();

                                await UnitWakeOnLAN.WakeUpAsync(macAddress, destination, true).ConfigureAwait(false);
                                isSuccessful = true; // success
                            }
                            catch (System.FormatException)
                            {
                                // fail
                            }
                        }
                    }
                }
                else
                {
                    // Thrown for every responsiveness state other than Unknown, so callers should
                    // only ask to wake units not currently seen.
                    throw new InvalidOperationException($@"Unit {uuid ?? UnknownUuid} is visible on the network - no need to wake it");
                }
            }

            return isSuccessful;
        }

        /// <summary>
        /// Changes the current user password.
        /// </summary>
        /// <param name="uuid">The uuid of the client.</param>
        /// <param name="uri">The uri to send the request.</param>
        /// <param name="newPassword">New password.</param>
        /// <param name="cancellationToken">The cancellation token to include in request.</param>
        /// <returns>Task containing result of request.</returns>
        public async Task<Result> ChangeCurrentPasswordAsync(string uuid, UnitUri uri, string newPassword, CancellationToken cancellationToken)
        {
            // Changes the stored user's password, authenticating with the stored credentials.
            return await this.ChangeCurrentPasswordAsync(uuid, uri, this.Credentials, newPassword, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Changes the current user password.
        /// </summary>
        /// <param name="uuid">The uuid of the client.</param>
        /// <param name="uri">The uri to send the request.</param>
        /// <param name="currentCredentials">User's credentials used for authentication and to set which user's password to change.</param>
        /// <param name="newPassword">New password.</param>
        /// <param name="cancellationToken">The cancellation token to include in request.</param>
        /// <returns>Task containing result of request.</returns>
        public async Task<Result> ChangeCurrentPasswordAsync(string uuid, UnitUri uri, Credentials currentCredentials, string newPassword, CancellationToken cancellationToken)
        {
            // Whatever currentCredentials says, the user whose password changes is the stored
            // Credentials' user name; currentCredentials only authenticates the request.
            return await this.ChangeUserPasswordAsync(uuid, uri, currentCredentials, Credentials.UserName, newPassword, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Changes the indicated user's password.
        /// </summary>
        /// <param name="uuid">The uuid of the client.</param>
        /// <param name="uri">The uri to send the request.</param>
        /// <param name="userName">Name of the user to change password.</param>
        /// <param name="newPassword">New password.</param>
        /// <param name="cancellationToken">The cancellation token to include in request.</param>
        /// <returns>Task containing result of request.</returns>
        public async Task<Result> ChangeUserPasswordAsync(string uuid, UnitUri uri, string userName, string newPassword, CancellationToken cancellationToken)
        {
            // Lets the stored credentials authenticate a password change for another named user.
            return await this.ChangeUserPasswordAsync(uuid, uri, this.Credentials, userName, newPassword, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Changes the indicated user's password.
        /// </summary>
        /// <param name="uuid">The uuid of the client.</param>
        /// <param name="uri">The uri to send the request.</param>
        /// <param name="currentCredentials">User's credentials used for authentication.</param>
        /// <param name="userName">Name of the user to change password.</param>
        /// <param name="newPassword">New password.</param>
        /// <param name="cancellationToken">The cancellation token to include in request.</param>
        /// <returns>Task containing result of request.</returns>
        public async Task<Result> ChangeUserPasswordAsync(string uuid, UnitUri uri, Credentials currentCredentials, string userName, string newPassword, CancellationToken cancellationToken)
        {
            // Null credentials return InvalidParameter without a request; a blank user name or
            // password is not checked here and is sent as it is.
            if (currentCredentials == null)
            {
                return new Result(ResultValue.InvalidParameter);
            }

            // The request names the target user and the new password; authentication comes
            // separately from currentCredentials.
            var request = new SetUserPasswordRequest { UserName = userName, Password = newPassword, };

            Log.Debug($@"{Log.GetCallSite(nameof(ChangeUserPasswordAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}Calling PostAsync", nameof(ChangeUserPasswordAsync));

            var result = new Result();

            try
            {
                // POSTs with the credentials given, not the stored ones.
                var response = await this.SendRequestAsync(request, Methods.POST, uri, currentCredentials, cancellationToken).ConfigureAwait(false);

                if (response != null)
                {
                    Log.Debug($@"{Log.GetCallSite(nameof(ChangeUserPasswordAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}PostAsync completed", nameof(ChangeUserPasswordAsync));

                    // A device-side failure is only logged; the Result is returned as is, so the
                    // caller decides what to do with it.
                    if (!response.IsSuccess)
                    {
                        Log.Warn($@"{Log.GetCallSite(nameof(ChangeUserPasswordAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator} PostAsync SetUserPasswordRequest to this device failed: {response}.", nameof(ChangeUserPasswordAsync));
                    }

                    return response;
                }

                return new Result(ResultValue.WebResponseEmpty,            // error: device did not return valid response
                    nameof(ChangeUserPasswordAsync),
                    String.Format(RequestMessageWebResponseEmptyFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri));
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                if (ex is WebServiceException webServiceEx)
                {
                    if (webServiceEx.StatusCode == 401 || webServiceEx.StatusCode == 403)   // WebRequest didn't get authorised.
                    {
                        if (webServiceEx.ErrorMessage == InvalidCredentialLdapCode)
                        {
                            this.ValidateCredentials();

                            return new Result(ResultValue.AuthenticationFailed, nameof(ChangeUserPasswordAsync),
                                String.Format(RequestMessageAuthenticationFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri));
                        }

                        return new Result(ResultValue.AuthenticationPermissionDenied, nameof(ChangeUserPasswordAsync),
                                String.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri));
                    }
                }
                else if (ex is WebException webEx && webEx.Response is HttpWebResponse httpResponse)
                {
                    if (httpResponse.StatusCode == HttpStatusCode.Unauthorized || httpResponse.StatusCode == HttpStatusCode.Forbidden)
                    {
                        if (httpResponse.StatusDescription == InvalidCredentialLdapCode)
                        {
                            this.ValidateCredentials();

                            return new Result(ResultValue.AuthenticationFailed, nameof(ChangeUserPasswordAsync),
                                        String.Format(RequestMessageAuthenticationFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri));
                        }

                        return new Result(ResultValue.AuthenticationPermissionDenied, nameof(ChangeUserPasswordAsync),
                                    String.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri));
                    }
                }

                return new Result(ResultValue.WebServiceCallFailed, nameof(ChangeUserPasswordAsync),
                    $"{(String.Format(RequestMessageWebServiceCallFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri))}{Environment.NewLine}{ex}");
            }
        }

        /// <summary>
        /// Requests the default settings for Decoders
        /// </summary>
        /// <param name="uuid">The uuid of the client.</param>
        /// <param name="uri">The URI of device.</param>
        /// <param name="cancelToken">Cancellation Token for this operation</param>
        /// <returns>An UnitSettingsModel from the client.</returns>
        public async Task<Settings> GetDefaultSettingsAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            Log.Debug($@"{Log.GetCallSite(nameof(GetDefaultSettingsAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}Getting the default settings", nameof(GetDefaultSettingsAsync));
            var credentials = Credentials;
            Log.Debug($@"{Log.GetCallSite(nameof(GetDefaultSettingsAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}Calling GetAsync", nameof(GetDefaultSettingsAsync));

            try
            {
                // GETs the device's default settings with the stored credentials captured above.
                var response = await this.SendRequestAsync(new GetDefaultSettingsRequest(), Methods.GET, uri, credentials, cancelToken).ConfigureAwait(false);
                Log.Debug($@"{Log.GetCallSite(nameof(GetDefaultSettingsAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}GetAsync completed", nameof(GetDefaultSettingsAsync));

                if (response != null)
                {
                    // Unfreezes the pipeline the device sent in serialization state, so the
                    // returned Settings can be used like settings built locally.
                    response?.Settings.Pipeline?.UnfreezeFromSerialization();
                    return response.Settings;
                }

                Log.Warn($@"{nameof(GetDefaultSettingsAsync)}: " + String.Format(RequestMessageWebResponseEmptyFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri), nameof(GetDefaultSettingsAsync));
                // Null is the only failure signal of this method: an empty reply, refused
                // credentials and a network failure all return null, with the cause only in the
                // log.
                return null;                // error: device did not return valid response
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                if (ex is WebServiceException webServiceEx)
                {
                    if (webServiceEx.StatusCode == 401 || webServiceEx.StatusCode == 403)   // WebRequest didn't get authorised.
                    {
                        if (webServiceEx.ErrorMessage == InvalidCredentialLdapCode)
                        {
                            Log.Warn($@"{nameof(GetDefaultSettingsAsync)}: " + String.Format(RequestMessageAuthenticationFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri), nameof(GetDefaultSettingsAsync));
                            this.ValidateCredentials();
                        }
                        else
                        {
                            Log.Warn($@"{nameof(GetDefaultSettingsAsync)}: " + String.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri), nameof(GetDefaultSettingsAsync));
                        }
                        return null; // error: device refused valid response to unprivileged client
                    }
                }
                else if (ex is WebException webEx && webEx.Response is HttpWebResponse httpResponse)
                {
                    if (httpResponse.StatusCode == HttpStatusCode.Unauthorized || httpResponse.StatusCode == HttpStatusCode.Forbidden)   // WebRequest didn't get authorised.
                    {
                        if (httpResponse.StatusDescription == InvalidCredentialLdapCode)            // client is not authenticated
                        {
                            Log.Warn($@"{nameof(GetDefaultSettingsAsync)}: " + String.Format(RequestMessageAuthenticationFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri), nameof(GetDefaultSettingsAsync));
                            this.ValidateCredentials();
                        }
                        else // client is missing something from its permission. Needs to contact admin to up permission.
                        {
                            Log.Warn($@"{nameof(GetDefaultSettingsAsync)}: " + String.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri), nameof(GetDefaultSettingsAsync));
                        }
                        return null;
                    }
                }

                Log.Warn($@"{nameof(GetDefaultSettingsAsync)}: " + String.Format(RequestMessageWebServiceCallFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri), ex, nameof(GetDefaultSettingsAsync));
                return null;
            }
        }

        /// <summary>
        /// Requests the clock and time zone of the decoder
        /// </summary>
        /// <param name="uuid">The uuid of the client.</param>
        /// <param name="uri">The uri of instance to talk to.</param>
        /// <param name="time">The new time and time zone for the unit.</param>
        /// <param name="cancellationToken">Cancellation Token for the request.</param>
        /// <returns>Task containing the result of request</returns>
        public async Task<Result> SetTimeAsync(string uuid, UnitUri uri, SystemTime time, CancellationToken cancellationToken)
        {
            var credentials = Credentials;

            try
            {
                Log.Debug($@"{Log.GetCallSite(nameof(SetTimeAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}Calling PostAsync", nameof(SetTimeAsync));
                // PUTs a TimeRequest built from the given time; the stored credentials were read
                // once above.
                var response = await this.SendRequestAsync(new TimeRequest(time), Methods.PUT, uri, credentials, cancellationToken).ConfigureAwait(false);
                Log.Debug($@"{Log.GetCallSite(nameof(SetTimeAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}PostAsync completed", nameof(SetTimeAsync));

                if (response != null)
                {
                    // As with password changes, a failing Result from the device is logged as a
                    // warning and still returned.
                    if (!response.IsSuccess)
                    {
                        Log.Warn($@"{Log.GetCallSite(nameof(SetTimeAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator} PostAsync SetTimeAsync to this device failed: {response}.", nameof(SetTimeAsync));
                    }

                    return response;
                }

                return new Result(ResultValue.WebResponseEmpty,            // error: device did not return valid response
                        nameof(SetTimeAsync),
                        String.Format(RequestMessageWebResponseEmptyFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri));
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                if (ex is WebServiceException webServiceEx)
                {
                    if (webServiceEx.StatusCode == 401 || webServiceEx.StatusCode == 403)   // WebRequest didn't get authorised.
                    {
                        if (webServiceEx.ErrorMessage == InvalidCredentialLdapCode)
                        {
                            this.ValidateCredentials();

                            return new Result(ResultValue.AuthenticationFailed, nameof(SetTimeAsync),
                                    String.Format(RequestMessageAuthenticationFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri));
                        }

                        return new Result(ResultValue.AuthenticationPermissionDenied, nameof(SetTimeAsync),
                                    String.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri));
                    }
                }
                else if (ex is WebException webEx && webEx.Response is HttpWebResponse httpResponse)
                {
                    if (httpResponse.StatusCode == HttpStatusCode.Unauthorized || httpResponse.StatusCode == HttpStatusCode.Forbidden)
                    {
                        if (httpResponse.StatusDescription == InvalidCredentialLdapCode)
                        {
                            this.ValidateCredentials();

                            return new Result(ResultValue.AuthenticationFailed, nameof(SetTimeAsync),
                                        String.Format(RequestMessageAuthenticationFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri));
                        }

                        return new Result(ResultValue.AuthenticationPermissionDenied, nameof(SetTimeAsync),
                                    String.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri));
                    }
                }

                return new Result(ResultValue.WebServiceCallFailed, nameof(SetTimeAsync),
                    $"{(String.Format(RequestMessageWebServiceCallFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri))}{Environment.NewLine}{ex}");
            }
        }

        /// <summary>
        /// Deletes the confidence monitoring log file
        /// </summary>
        /// <param name="uuid">The uuid of the client.</param>
        /// <param name="uri">The URI of device.</param>
        /// <param name="logType">The log file type to delete(All,Log file or Aging file only)</param>
        /// <param name="cancelToken">The Cancellation Token.</param>
        /// <param name="transferChunkTimeout">Transfer chunk request timeout.</param>
        /// <returns>Task containing the result of request.</returns>
        public async Task<Result> DeleteLogFilesAsync(string uuid, UnitUri uri, LogFileType logType, CancellationToken cancelToken, TimeSpan transferChunkTimeout)
        {
            var credentials = Credentials;

            Log.Debug($@"{Log.GetCallSite(nameof(DeleteLogFilesAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}Calling DeleteAsync", nameof(DeleteLogFilesAsync));
            Result response;
            try
            {
                // Sends LogDeletionCriteria.DeleteAllPackagesAndLogs with a DELETE, so every
                // package and log on the device is targeted.
                response =
                    await
                        this.SendRequestAsync(new DeleteLogFilesRequest {Criteria = LogDeletionCriteria.DeleteAllPackagesAndLogs, },
                            Methods.DELETE, uri, credentials, cancelToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                if (ex is WebServiceException webServiceEx)
                {
                    if (webServiceEx.StatusCode == 401 || webServiceEx.StatusCode == 403)   // WebRequest didn't get authorised.
                    {
                        if (webServiceEx.ErrorMessage == InvalidCredentialLdapCode)
                        {
                            this.ValidateCredentials();

                            return new Result(ResultValue.AuthenticationFailed, nameof(DeleteLogFilesAsync),
                                    String.Format(RequestMessageAuthenticationFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri));
                        }

                        return new Result(ResultValue.AuthenticationPermissionDenied, nameof(DeleteLogFilesAsync),
                                    String.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri));
                    }
                }
                else if (ex is WebException webEx && webEx.Response is HttpWebResponse httpResponse)
                {
                    if (httpResponse.StatusCode == HttpStatusCode.Unauthorized || httpResponse.StatusCode == HttpStatusCode.Forbidden)
                    {
                        if (httpResponse.StatusDescription == InvalidCredentialLdapCode)
                        {
                            this.ValidateCredentials();

                            return new Result(ResultValue.AuthenticationFailed, nameof(DeleteLogFilesAsync),
                                        String.Format(RequestMessageAuthenticationFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri));
                        }

                        return new Result(ResultValue.AuthenticationPermissionDenied, nameof(DeleteLogFilesAsync),
                                    String.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri));
                    }
                }

                return new Result(ResultValue.WebServiceCallFailed, nameof(DeleteLogFilesAsync),
                    $"{(String.Format(RequestMessageWebServiceCallFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri))}{Environment.NewLine}{ex}");
            }
            Log.Debug($@"{Log.GetCallSite(nameof(DeleteLogFilesAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}DeleteAsync completed", nameof(DeleteLogFilesAsync));
            
            if (response == null)
            {
                // A null reply after cancellation was requested counts as Success, while a null
                // reply without cancellation is WebResponseEmpty.
                if (cancelToken.IsCancellationRequested)
                {
                    return new Result(ResultValue.Success, nameof(DeleteLogFilesAsync));
                }

                return new Result(ResultValue.WebResponseEmpty, nameof(DeleteLogFilesAsync),
                        String.Format(RequestMessageWebResponseEmptyFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri));
            }

            return response;
        }

        /// <summary>
        /// Downloads log files from a device.
        /// </summary>
        /// <param name="uuid">The uuid of the client.</param>
        /// <param name="uri">The URI of device.</param>
        /// <param name="localFolder">Folder to where the files will be copied.</param>
        /// <param name="logType">The log file type to download (All, Log file or Aging file only)</param>
        /// <param name="cancelToken">Cancellation Token.</param>
        /// <param name="progress">The progress to download to.</param>
        /// <param name="transferChunkTimeout">Transfer chunk request timeout.</param>
        /// <returns>Aggregated result of all downloads</returns>
        /// <exception cref="TimeoutException">A data chunk request hasn't completed in time.</exception>
        public async Task<AggregateResult> DownloadLogFilesAsync(
            string uuid, 
            UnitUri uri, 
            string localFolder, 
            LogFileType logType, 
            CancellationToken cancelToken, 
            IProgress<DownloadFileProgressInfo> progress, 
            TimeSpan transferChunkTimeout)
        {
            var credentials = Credentials;

            try
            {
                Log.Debug($@"{Log.GetCallSite(nameof(DownloadLogFilesAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}Calling PostAsync", nameof(DownloadLogFilesAsync));
                // The first POST asks the device to build a log package of the requested type; the
                // reply lists each package file with its size, plus the download path and the
                // package Uuid used for cleanup at the end.
                var response = await this.SendRequestAsync(new CreateLogPackageRequest { PackageType = logType, }, Methods.POST, uri, credentials, cancelToken).ConfigureAwait(false);
                Log.Debug($@"{Log.GetCallSite(nameof(DownloadLogFilesAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}PostAsync completed", nameof(DownloadLogFilesAsync));

                if (response != null)
                {
                    // Sum of all file sizes, used for the overall figures; e.g. sizes 300 and 700
                    // give 1,000 bytes.
                    var totalBytesForAllFiles = response.PackagesDetails.Aggregate(0L, (total, current) => total + current.Size);
                    var currentBytesForCompletedFiles = 0L;
                    var fileCount = response.PackagesDetails.Count;

                    // fileIndex advances only after a file downloads completely, so it always
                    // names the file being transferred.
                    var fileIndex = 0;
                    var results = new List<Result>();
                    foreach (var fileDetails in response.PackagesDetails)
                    {
                        // A new WebClient per file, disposed when that file is done. Cancellation
                        // is checked before each file starts; its OperationCanceledException is
                        // outside the outer catch filter, so it reaches the caller.
                        using (var client = new WebClient())
                        {
                            cancelToken.ThrowIfCancellationRequested();

                            // Copy of the loop counter for the progress callback; Progress<T> runs
                            // callbacks later through the captured synchronization context or the
                            // thread pool, so reading fileIndex there could see a later value.
                            var index = fileIndex;
                            // The download URL is resolved against uri.Primary with the Uri(base,
                            // relative) rules, so a DownloadPath starting with a slash replaces
                            // any path on the base.
                            var downloadUri = new Uri(uri.Primary, $@"{response.DownloadPath}{fileDetails.Filename}");
                            Log.Debug($@"{Log.GetCallSite(nameof(DownloadLogFilesAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}Downloading {GetSanitizedUri(downloadUri)} to {Path.Combine(localFolder, fileDetails.Filename)}", nameof(DownloadLogFilesAsync));
                            // Receives the cumulative bytes written for this file from
                            // CopyStreamAsync and turns them into per-file and overall figures.
                            // The overall percentage spans 50 to 100: with 1,000 bytes in total,
                            // 400 completed and 100 received of the current file, it is 50 + 50 ×
                            // 500 / 1,000 = 75.
                            IProgress<long> downloadProgress = new Progress<long>(currentFileBytesReceived =>
                            {
                                progress?.Report(new DownloadFileProgressInfo(
                                    localFilePath: localFolder,
                                    remoteFilePath: downloadUri.ToString(),
                                    fileTotalBytesToReceive: response.PackagesDetails[index].Size,
                                    fileBytesReceived: currentFileBytesReceived,
                                    fileProgressPercentage: (Int32)(100 * currentFileBytesReceived / response.PackagesDetails[index].Size),
                                    totalBytesToReceive: totalBytesForAllFiles,
                                    totalBytesReceived: currentFileBytesReceived + currentBytesForCompletedFiles,
                                    totalProgressPercentage: (Int32)(50 + 50 * (currentBytesForCompletedFiles + currentFileBytesReceived) / totalBytesForAllFiles),
                                    index: index,
                                    count: fileCount));
                                // A file counts as completed once a report equals its listed size;
                                // CopyStreamAsync's last report is the full length written, so
                                // this normally happens once per file, after which its bytes move
                                // into currentBytesForCompletedFiles.
                                if (currentFileBytesReceived== response.PackagesDetails[index].Size)
                                {
                                    currentBytesForCompletedFiles += response.PackagesDetails[index].Size;
                                }
                            });

                            try
                            {
                                // The target path is checked to stay inside localFolder; a name
                                // that would escape it throws IOException, which the catch below
                                // tags and rethrows and the outer catch turns into
                                // WebServiceCallFailed.
                                var localFilePath = GetLocalFilePath(localFolder, fileDetails.Filename);
                                // Opens the HTTP stream, then creates or overwrites the local file
                                // with exclusive access, an 81,920-byte buffer and asynchronous
                                // I/O; both streams close before the next file starts.
                                using (var httpStream = await client.OpenReadTaskAsync(downloadUri).ConfigureAwait(false))
                                using (var fileDownloadStream = new FileStream(localFilePath, FileMode.Create, FileAccess.Write, FileShare.None, 81920, true))
                                {
                                    cancelToken.ThrowIfCancellationRequested();
                                    // Double-buffered copy; with a zero transferChunkTimeout no
                                    // per-read time limit applies.
                                    await CopyStreamAsync(httpStream, fileDownloadStream, cancelToken, downloadProgress, transferChunkTimeout).ConfigureAwait(false);
                                }
                            }
                            catch (TimeoutException timeoutEx)
                            {
                                // The full local path is attached under Data["FileName"] and the
                                // TimeoutException is rethrown; it is not in the outer catch
                                // filter, so the caller receives it as documented.
                                timeoutEx.Data["FileName"] = Path.Combine(localFolder, fileDetails.Filename);
                                throw;
                            }
                            catch (WebException webEx) when (webEx.Status == WebExceptionStatus.RequestCanceled)
                            {
                                // A cancelled WebClient request ends the whole run with
                                // OperationCanceled; files already downloaded stay on disk and the
                                // package is not deleted from the device.
                                return new AggregateResult(
                                    new Result(ResultValue.OperationCanceled, nameof(DownloadLogFilesAsync), "The download asynchronous operation was canceled sucessfully.")
                                );
                            }
                            catch (Exception ex)
                            {
                                // Other failures are tagged with the local path and rethrown; web
                                // and IO exceptions are then mapped by the outer catch, anything
                                // else goes to the caller.
                                ex.Data["FileName"] = Path.Combine(localFolder, fileDetails.Filename);
                                throw;
                            }
                            
                            // Incremented only on success, so a rethrown failure leaves the
                            // counter on the failed file.
                            fileIndex++;
                            Log.Debug($@"{Log.GetCallSite(nameof(DownloadLogFilesAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}Download of {GetSanitizedUri(downloadUri)} to {Path.Combine(localFolder, fileDetails.Filename)} completed", nameof(DownloadLogFilesAsync));
                        }
                    }

                    Log.Debug($@"{Log.GetCallSite(nameof(DownloadLogFilesAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}Calling DeleteAsync to clear old log files", nameof(DownloadLogFilesAsync));
                    // After every file is downloaded, a DELETE with Criteria Delete and the
                    // package's Uuid removes that package from the device; its Result becomes the
                    // whole method's result.
                    var result = await this.SendRequestAsync(new DeleteLogFilesRequest { Criteria = LogDeletionCriteria.Delete, PackageUuids = new List<Guid> { response.Uuid, }, }, Methods.DELETE, uri, credentials, cancelToken).ConfigureAwait(false);
                    Log.Debug($@"{Log.GetCallSite(nameof(DownloadLogFilesAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}DeleteAsync completed", nameof(DownloadLogFilesAsync));

                    // A null reply from the cleanup DELETE is reported as WebResponseEmpty even
                    // though all files were saved.
                    return result != null ? new AggregateResult(result) : new AggregateResult(
                        new Result(ResultValue.WebResponseEmpty, nameof(DownloadLogFilesAsync), "Error occurred while clearing log files from device."));
                }

                // A null reply to the package request means nothing was downloaded.
                return new AggregateResult(
                    new Result(ResultValue.WebResponseEmpty, nameof(DownloadLogFilesAsync),
                        String.Format(RequestMessageWebResponseEmptyFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri)));    // error: device did not return valid response
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException ||
                                       ex is DirectoryNotFoundException || ex is IOException)
            {
                // The same 401/403 mapping, wrapped in AggregateResult; IOException and
                // DirectoryNotFoundException from the local disk fall through to the
                // WebServiceCallFailed return below.
                if (ex is WebServiceException webServiceEx)
                {
                    if (webServiceEx.StatusCode == 401 || webServiceEx.StatusCode == 403)   // WebRequest didn't get authorised.
                    {
                        if (webServiceEx.ErrorMessage == InvalidCredentialLdapCode)
                        {
                            this.ValidateCredentials();

                            return new AggregateResult(
                                new Result(ResultValue.AuthenticationFailed, nameof(DownloadLogFilesAsync),
                                    String.Format(RequestMessageAuthenticationFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri)));
                        }

                        return new AggregateResult(
                                new Result(ResultValue.AuthenticationPermissionDenied, nameof(DownloadLogFilesAsync),
                                    String.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri)));
                    }
                }
                else if (ex is WebException webEx && webEx.Response is HttpWebResponse httpResponse)
                {
                    if (httpResponse.StatusCode == HttpStatusCode.Unauthorized || httpResponse.StatusCode == HttpStatusCode.Forbidden)
                    {
                        if (httpResponse.StatusDescription == InvalidCredentialLdapCode)
                        {
                            this.ValidateCredentials();

                            return new AggregateResult(
                                    new Result(ResultValue.AuthenticationFailed, nameof(DownloadLogFilesAsync),
                                        String.Format(RequestMessageAuthenticationFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri)));
                        }

                        return new AggregateResult(new Result(ResultValue.AuthenticationPermissionDenied, nameof(DownloadLogFilesAsync),
                                    String.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri)));
                    }
                }

                return new AggregateResult(
                    new Result(ResultValue.WebServiceCallFailed, nameof(DownloadLogFilesAsync),
                        $"{(String.Format(RequestMessageWebServiceCallFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri))}{Environment.NewLine}{ex}"));
            }
        }

        /// <summary>
        /// Downloads log files from a device.
        /// </summary>
        /// <param name="uuid">The uuid of the client.</param>
        /// <param name="uri">The URI of device to get the status</param>
        /// <param name="localPath">Folder to where the files will be copied</param>
        /// <param name="logType">The log file type to download (All, Log file or Aging file only)</param>
        /// <param name="cancelToken">Cancellation Token</param>
        /// <param name="progress">Progress of the download</param>
        /// <returns>Aggregated result of all downloads</returns>
        public async Task<AggregateResult> DownloadLogFilesAsync(string uuid, UnitUri uri, string localPath, LogFileType logType, CancellationToken cancelToken, IProgress<DownloadFileProgressInfo> progress)
        {
            // TimeSpan.Zero turns off the per-chunk timeout in CopyStreamAsync, so this overload
            // never gets a TimeoutException from it.
            return await DownloadLogFilesAsync(uuid, uri, localPath, logType, cancelToken, progress, TimeSpan.Zero).ConfigureAwait(false);
        }

        /// <summary>
        /// Get users from unit.
        /// </summary>
        /// <param name="uuid">The uuid of the client.</param>
        /// <param name="uri">The uri to send the request</param>
        /// <param name="cancelToken">Cancellation token.</param>
        /// <returns>A GetUsersResponse object.</returns>
        public async Task<List<User>> GetUsersAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            return await GetUsersAsync(uuid, uri, this.Credentials, cancelToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Get users from unit.
        /// </summary>
        /// <param name="uuid">The uuid of the client.</param>
        /// <param name="uri">The uri to send the request</param>
        /// <param name="credentials">Credentials to send with the request.</param>
        /// <param name="cancelToken">Cancellation token.</param>
        /// <returns>A GetUsersResponse object.</returns>
        public async Task<List<User>> GetUsersAsync(string uuid, UnitUri uri, Credentials credentials, CancellationToken cancelToken)
        {
            // Null credentials or both fields blank return null; every other failure path returns
            // an empty list, so null here means the request was not attempted.
            if (credentials == null || (String.IsNullOrWhiteSpace(credentials.UserName) && String.IsNullOrWhiteSpace(credentials.Password)))
            {
                return null;
            }

            var request = new GetUsers();

            try
            {
                var response = await this.SendRequestAsync(request, Methods.GET, uri, credentials, cancelToken).ConfigureAwait(false);

                if (response != null)
                {
                    // Users is returned as the device sent it.
                    return response.Users;
                }

                Log.Warn($@"{nameof(GetUsersAsync)}: " + String.Format(RequestMessageWebResponseEmptyFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri), nameof(GetUsersAsync));
                // An empty reply gives an empty list, the same value as a refused or failed
                // request, so an empty list does not prove the device has no users.
                return new List<User>();
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                if (ex is WebServiceException webServiceEx)
                {
                    if (webServiceEx.StatusCode == 401 || webServiceEx.StatusCode == 403)   // WebRequest didn't get authorised.
                    {
                        if (webServiceEx.ErrorMessage == InvalidCredentialLdapCode)
                        {
                            Log.Warn($@"{nameof(GetUsersAsync)}: " + String.Format(RequestMessageAuthenticationFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri), nameof(GetUsersAsync));
                            this.ValidateCredentials();
                        }
                        else
                        {
                            Log.Warn($@"{nameof(GetUsersAsync)}: " + String.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri), nameof(GetUsersAsync));
                        }
                    }
                }
                else if (ex is WebException webEx && webEx.Response is HttpWebResponse httpResponse)
                {
                    if (httpResponse.StatusCode == HttpStatusCode.Unauthorized || httpResponse.StatusCode == HttpStatusCode.Forbidden)   // WebRequest didn't get authorised.
                    {
                        if (httpResponse.StatusDescription == InvalidCredentialLdapCode)            // client is not authenticated
                        {
                            Log.Warn($@"{nameof(GetUsersAsync)}: " + String.Format(RequestMessageAuthenticationFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri), nameof(GetUsersAsync));
                            this.ValidateCredentials();
                        }
                        else // client is missing something from its permission. Needs to contact admin to up permission.
                        {
                            Log.Warn($@"{nameof(GetUsersAsync)}: " + String.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri), nameof(GetUsersAsync));
                        }
                    }
                }
                // Reached for every handled web failure: 401/403 after logging, connection and
                // other HTTP errors without a log line.
                return new List<User>();
            }
        }

        /// <summary>
        /// Set user(s) on a unit.
        /// </summary>
        /// <param name="uuid">The uuid of the client.</param>
        /// <param name="uri">The uri of the client to communicate with.</param>
        /// <param name="userEdits">The list of users to set.</param>
        /// <param name="cancelToken">Cancellation Token.</param>
        /// <returns>A task containing aggregate results and/or users.</returns>
        public async Task<Tuple<AggregateResult, List<User>>> SetUsersAsync(string uuid, UnitUri uri, List<UserEdition> userEdits, CancellationToken cancelToken)
        {
            return await SetUsersAsync(uuid, uri, this.Credentials, userEdits, cancelToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Set user(s) on a unit.
        /// </summary>
        /// <param name="uuid">The uuid of the client.</param>
        /// <param name="uri">The uri of the client to communicate with.</param>
        /// <param name="credentials">Credentials to send with the request.</param>
        /// <param name="userEdits">The list of users to set.</param>
        /// <param name="cancelToken">Cancellation Token.</param>
        /// <returns>A task containing aggregate results and/or users.</returns>
        public async Task<Tuple<AggregateResult, List<User>>> SetUsersAsync(string uuid, UnitUri uri, Credentials credentials, List<UserEdition> userEdits, CancellationToken cancelToken)
        {
            // Unusable credentials return a null tuple, not a tuple holding a failure, so callers
            // must check the tuple itself before reading Item1.
            if (credentials == null || (String.IsNullOrWhiteSpace(credentials.UserName) && String.IsNullOrWhiteSpace(credentials.Password)))
            {
                return null;
            }

            var request = new SetUsersRequest { Users = userEdits, };

            try
            {
                var response = await this.SendRequestAsync(request, Methods.PUT, uri, credentials, cancelToken).ConfigureAwait(false);

                // On success both the device's AggregateResult and its user list are returned; the
                // user list is null in every failure tuple.
                return response != null
                    ? new Tuple<AggregateResult, List<User>>(response.Result, response.Users)
                    : new Tuple<AggregateResult, List<User>>(new AggregateResult(       // error: device did not return valid response
                        ResultValue.WebResponseEmpty,
                        nameof(SetUsersAsync),
                        String.Format(RequestMessageWebResponseEmptyFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri)), null);
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                if (ex is WebServiceException webServiceEx)
                {
                    if (webServiceEx.StatusCode == 401 || webServiceEx.StatusCode == 403)   // WebRequest didn't get authorised.
                    {
                        if (webServiceEx.ErrorMessage == InvalidCredentialLdapCode)
                        {
                            this.ValidateCredentials();
                            return new Tuple<AggregateResult, List<User>>(new AggregateResult(ResultValue.AuthenticationFailed, nameof(SetUsersAsync), 
                                String.Format(RequestMessageAuthenticationFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri)), null);
                        }
                        return new Tuple<AggregateResult, List<User>>(new AggregateResult(ResultValue.AuthenticationPermissionDenied, nameof(SetUsersAsync), 
                            String.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri)), null);
                    }
                }
                else if (ex is WebException webEx && webEx.Response is HttpWebResponse httpResponse)
                {
                    if (httpResponse.StatusCode == HttpStatusCode.Unauthorized || httpResponse.StatusCode == HttpStatusCode.Forbidden)
                    {
                        if (httpResponse.StatusDescription == InvalidCredentialLdapCode)
                        {
                            this.ValidateCredentials();

                            return new Tuple<AggregateResult, List<User>>(new AggregateResult(ResultValue.AuthenticationFailed, nameof(SetUsersAsync),
                                            String.Format(RequestMessageAuthenticationFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri)), null);
                        }

                        return new Tuple<AggregateResult, List<User>>(new AggregateResult(ResultValue.AuthenticationPermissionDenied, nameof(SetUsersAsync),
                            String.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri)), null);
                    }
                }

                return new Tuple<AggregateResult, List<User>>(new AggregateResult(ResultValue.WebServiceCallFailed, nameof(SetUsersAsync), 
                    $"{(String.Format(RequestMessageWebServiceCallFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri))}{Environment.NewLine}{ex}"), null);
            }
        }

        /// <summary>
        /// Checks whether Default Admin user is active.
        /// </summary>
        /// <param name="uuid">The uuid of the client.</param>
        /// <param name="uri">The uri to send the request.</param>
        /// <param name="cancelToken">Cancellation Token.</param>
        /// <returns>Boolean indicating whether default admin is active.</returns>
        public async Task<bool> IsDefaultAdminAccountActiveAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            using (var scope = IoCContainer.Instance.BeginLifetimeScope())
            {
                // Probes with the defaultAdmin account defined here instead of the stored
                // credentials; CreateFirstAdminAsync authenticates with the same pair, so both
                // must stay in step.
                var credential = new Credentials { UserName = "defaultAdmin", Password = "<default-admin-password>" };

                // A 401 carrying InvalidCredentialLdapCode still raises
                // ValidateCredentialsRequested inside GetUserPrivilegesAsync, even though the
                // stored credentials were not used.
                var result = await this.GetUserPrivilegesAsync(uuid, uri, credential, cancelToken).ConfigureAwait(false);

                if (result != null)
                {
                    // Null, meaning the device could not be asked or gave nothing, yields false;
                    // otherwise the answer is IsAuthorized of the returned privileges.
                    return result.IsAuthorized;
                }
            }

            return false;
        }

        /// <summary>
        /// Request for creation of the first Administrator user.
        /// </summary>
        /// <param name="uuid">The uuid of the client.</param>
        /// <param name="uri">The uri to send the request.</param>
        /// <param name="cancelToken">Cancellation Token.</param>
        /// <returns>Task containing result of request.</returns>
        public async Task<Result> CreateFirstAdminWithCurrentUserAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            // With no stored credentials the call fails as AuthenticationFailed without contacting
            // the device.
            if (Credentials == null)
            {
                return new Result(ResultValue.AuthenticationFailed);
            }

            // The stored user name and password become the first administrator's account.
            return await this.CreateFirstAdminAsync(uuid, uri, Credentials.UserName, Credentials.Password, cancelToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the video preview.
        /// </summary>
        /// <param name="uuid">The uuid of the unit.</param>
        /// <param name="uri">The uri of the unit.</param>
        /// <param name="streamId">The id of stream</param>
        /// <param name="cancelToken">Cancellation Token.</param>
        /// <returns>The stream preview response.</returns>
        /// <exception cref="WebException">Unexpected response from device</exception>
        public async Task<GetActiveStreamPreviewResponse> GetVideoPreviewAsync(string uuid, UnitUri uri, Guid streamId, CancellationToken cancelToken = default(CancellationToken))
        {
          Log.Debug($@"{Log.GetCallSite(nameof(GetVideoPreviewAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}Fetching stream ({streamId})'s stream preview", nameof(GetVideoPreviewAsync));
          Log.Debug($@"{Log.GetCallSite(nameof(GetVideoPreviewAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}Calling GetAsync", nameof(GetVideoPreviewAsync));

          // Errors are not mapped here: web exceptions from SendRequestAsync reach the caller, and
          // an empty reply is turned into a WebException as well.
          using (var config = JsConfig.BeginScope())
          {
            config.IncludeNullValuesInDictionaries = true;
            var response = await this.SendRequestAsync(new GetActiveStreamPreviewRequest { StreamId = streamId, }, Methods.GET, uri, this.Credentials, cancelToken).ConfigureAwait(false);
            Log.Debug($@"{Log.GetCallSite(nameof(GetVideoPreviewAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}GetAsync completed", nameof(GetVideoPreviewAsync));

            if (response == null) { throw new WebException("Unexpected response from device"); }

            return response;
          }
        }

        /// <summary>
        /// Uploads local files into the device's local storage, each under its new name: a
        /// free-space check first, then for every file a session POST, one PUT per part with an MD5
        /// header, and a PATCH that completes the file. Per-file failures are collected and thrown
        /// together as an AggregateException at the end; cancellation removes the current remote
        /// file and returns OperationCanceled.
        /// </summary>
        public async Task<Result> UploadLocalFilesAsync(string uuid, UnitUri uri, List<FileUploadInfo> filePaths, ulong maxPartSize, IProgress<DownloadFileProgressInfo> progress, CancellationToken cancelToken = default(CancellationToken))
        {
            List<FileInfo> files = new List<FileInfo>();
            // An all-zero progress report is sent before any work so a listener can reset its
            // display.
            progress?.Report(new DownloadFileProgressInfo(string.Empty, string.Empty, 0, 0, 0, 0, 0, 0, 0, 0));
            var credentials = Credentials;

            Log.Debug($@"{Log.GetCallSite(nameof(UploadLocalFilesAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}Calling DeleteAsync", nameof(UploadLocalFilesAsync));
            long totalBytesSent = 0, currentBytesSent = 0, totalBytesToSend = 0;
            int totalProgressPercentage = 0;
            long fileSize = 0;
            long fileTotalBytesSent = 0;
            int fileProgressPercentage = 0;
            List<Exception> results = new List<Exception>();

            // FileInfo.Length needs the file to exist; a missing path throws FileNotFoundException
            // here, before any request and outside any catch.
            for (int i = 0; i < filePaths.Count; i++)
            {
                FileInfo fileInfo = new FileInfo(filePaths[i].FilePath);
                totalBytesToSend += fileInfo.Length;
                files.Add(fileInfo);
            }

            ulong? totalSizeAvailable = null;

            try
            {
                // Free space is read through UnitAccess.Instance.SV2DecController with a fresh
                // token that is never cancelled, so the caller's token does not stop this query.
                var response = await UnitAccess.Instance.SV2DecController.GetListOfFilesInLocalStorageAsync(
                    uuid,
                    uri,
                    new CancellationToken());

                // A null reply leaves totalSizeAvailable null, and any exception from the query is
                // swallowed below with the same effect; either way the space check is skipped.
                totalSizeAvailable = response?.TotalSizeAvailable;
            }
            catch
            {
                // eat the exception
            }

            // Doing a pre-check in order to prevent stopping the upload at a later time.
            if (totalSizeAvailable != null && (ulong)totalBytesToSend > totalSizeAvailable)
            {
                // Too little room stops all uploads: no file is sent, and this IOException,
                // carrying the available byte count under Data["NotEnoughAvailableSpace"], is
                // thrown inside the final AggregateException. Example: 5,000 bytes to send with
                // 4,096 available ends here.
                var exception = new IOException();
                exception.Data["NotEnoughAvailableSpace"] = $@"Available space in bytes: {totalSizeAvailable}";
                results.Add(exception);
            }
            else
            {
                for (int fileIndex = 0; fileIndex < files.Count; fileIndex++)
                {
                    // Cancellation before a file opens throws out of the method directly, because
                    // this check is outside the per-file try.
                    cancelToken.ThrowIfCancellationRequested();
                    fileSize = files[fileIndex].Length;

                    // Get new filename
                    string filename = filePaths[fileIndex].NewFileName;

                    try
                    {
                        // The file is read with FileShare.None, so other processes cannot open it
                        // until its parts are sent.
                        using (var fs = new FileStream(files[fileIndex].FullName, FileMode.Open, FileAccess.Read, FileShare.None))
                        {
                            using (var md5 = MD5.Create())
                            {
                                // Number of parts, rounded up: a 10,485,760-byte file with
                                // maxPartSize 4,194,304 needs 3 parts of 4,194,304, 4,194,304 and
                                // 2,097,152 bytes. An empty file gives 0 parts, so no PUT is sent,
                                // but the session is still created and the PATCH still sent.
                                int partQuantity = (int)Math.Ceiling((double)fileSize / (double)maxPartSize);
                                fileTotalBytesSent = 0;
                                fileProgressPercentage = 0;

                                #region POST new file on storage

                                // The POST opens an upload session for the target name; its
                                // SessionId must go with every part and with the closing PATCH.
                                var response = await PostNewFileInLocalStorageAsync(uuid, uri, filename, cancelToken);

                                #endregion

                                #region PUT base64 file on storage

                                // With no session reply the file is skipped without recording an
                                // error.
                                if (response != null)
                                {
                                    var validateRemoteCertificate = new CertificateValidation(true);
                                    // Parts go through a separate ServiceStack JsonServiceClient
                                    // rather than SendRequestAsync, so basic authentication with
                                    // the stored credentials and the request filter are set up
                                    // here, once per file.
                                    var client = new JsonServiceClient(uri.Primary.AbsoluteUri)
                                    {
                                        UserName = Credentials?.UserName,
                                        Password = Credentials?.Password,
                                        AlwaysSendBasicAuthHeader = true,
                                        RequestFilter = req =>
                                        {
                                            // Every part request carries the session id header and
                                            // has its server certificate checked through
                                            // CertificateValidation.
                                            req.Headers.Add("SessionId", response.SessionId);
                                            req.ServerCertificateValidationCallback +=
                                                validateRemoteCertificate.ValidateRemoteCertificate;
                                            req.KeepAlive = false;    // possible fix for AUTH-FAILED 1000015 on WOL
                                            if (uri.Primary.HostNameType == UriHostNameType.IPv6)
                                            {
                                                req.Proxy = null;   // reduce connection time for IPv6 during WOL. Possible performance issues with ParallelForEach as it opens multiple/many connections.
                                            }
                                        }
                                    };

                                    for (int part = 0; part < partQuantity; part++)
                                    {
                                        // Read part of file
                                        cancelToken.ThrowIfCancellationRequested();

                                        // Each part is maxPartSize bytes except the last, which
                                        // takes whatever remains of the file.
                                        long remainingLength = fs.Length - fs.Position;
                                        byte[] buffer;

                                        if (remainingLength >= (long)maxPartSize)
                                        {
                                            buffer = new byte[maxPartSize];
                                        }
                                        else
                                        {
                                            buffer = new byte[remainingLength];
                                        }

                                        // The part just read is then hashed with MD5 and put in
                                        // Content-MD5 as BitConverter.ToString output, uppercase
                                        // hex pairs joined by hyphens; DownloadLocalFilesAsync
                                        // compares against the same format.
                                        fs.Read(buffer, 0, buffer.Length);

                                        // Compute MD5 hash of part
                                        client.Headers.Set("Content-MD5", 
                                            BitConverter.ToString(md5.ComputeHash(buffer)));

                                        // The part is PUT synchronously to
                                        // api/decoder/localStorage/{filename}/{part}, with part
                                        // numbers counted from zero; the thread waits until the
                                        // device answers.
                                        client.Put<PutNewUploadPartResponse>(new Uri(uri.Primary, 
                                            $"api/decoder/localStorage/{filename}/{part}").AbsoluteUri,
                                            buffer);

                                        #region progress feedback

                                        fileTotalBytesSent += buffer.Length;
                                        totalBytesSent += buffer.Length;

                                        // Integer percentages: with 10,000 bytes in total and
                                        // 2,500 sent the overall value is 25. fileSize is never
                                        // zero here because an empty file has no parts.
                                        totalProgressPercentage = (int)((totalBytesSent * 100) / totalBytesToSend);
                                        fileProgressPercentage = (int)((fileTotalBytesSent * 100) / fileSize);

                                        progress?.Report(new DownloadFileProgressInfo(
                                            localFilePath: files[fileIndex].FullName,
                                            remoteFilePath: filename,
                                            fileTotalBytesToReceive: fileSize,
                                            fileBytesReceived: fileTotalBytesSent,
                                            fileProgressPercentage: fileProgressPercentage,
                                            totalBytesToReceive: totalBytesToSend,
                                            totalBytesReceived: totalBytesSent,
                                            totalProgressPercentage: totalProgressPercentage,
                                            index: fileIndex,
                                            count: files.Count));
                                        #endregion
                                    }

                                    fs.Position = 0;

                                    #region PATCH file to storage
                                    // The PATCH with the same session id asks the device to
                                    // assemble the uploaded parts into the file; its reply is not
                                    // examined.
                                    var responsePatch = await PatchCompleteFileInLocalStorageAsync(uuid, uri, filename, response.SessionId, cancelToken);

                                    #endregion
                                }
                                #endregion
                            }
                        }

                        currentBytesSent += fileSize;
                    }
                    catch (OperationCanceledException)
                    {
                        try
                        {
                            // Attempts to remove the partly uploaded remote file; any failure is
                            // ignored, and the remaining files are not attempted.
                            await DeleteFileAsync(uuid, uri, filename);
                        }
                        catch
                        {
                            // eat the exception... no need to catch, this surely will fail.
                        }

                        return new Result(ResultValue.OperationCanceled, nameof(UploadLocalFilesAsync),
                            "The upload was cancelled sucessfully.");

                    }
                    catch (Exception ex)
                    {
                        // Other failures are tagged with the local path and collected; the loop
                        // goes on with the next file.
                        ex.Data["FileName"] = files[fileIndex].FullName;
                        results.Add(ex);
                    }
                }
            }

            if (results.Count > 0)
            {
                // Any collected failure, including the space check, ends in an AggregateException
                // rather than a failed Result.
                throw new AggregateException(
                    "Error during the upload of files.", results
                );
            }

            return new Result(ResultValue.Success, nameof(UploadLocalFilesAsync),
                "The files where uploaded sucessfully.");
        }

        /// <summary>
        /// Downloads remote local-storage files part by part into the given local paths, checking
        /// each part's MD5 before writing it. The method is not async: all work runs synchronously
        /// on the calling thread, the returned task is already complete, and exceptions such as the
        /// final AggregateException are thrown directly from the call instead of being stored in
        /// the task.
        /// </summary>
        public Task<Result> DownloadLocalFilesAsync(string uuid, UnitUri uri, List<FileDownloadInfo> files,
            ulong maxPartSize, IProgress<DownloadFileProgressInfo> progress,
            CancellationToken cancelToken = default(CancellationToken))
        {
            // Zero progress report before starting, as in the upload.
            progress?.Report(new DownloadFileProgressInfo(string.Empty, string.Empty, 0, 0, 0, 0, 0, 0, 0, 0));
            var credentials = Credentials;

            var validateRemoteCertificate = new CertificateValidation(true);
            // One JsonServiceClient with basic authentication from the stored credentials serves
            // every part of every file; no session id is used for downloads.
            var client = new JsonServiceClient(uri.Primary.AbsoluteUri)
            {
                UserName = Credentials?.UserName,
                Password = Credentials?.Password,
                AlwaysSendBasicAuthHeader = true,
                RequestFilter = req =>
                {
                    req.ServerCertificateValidationCallback +=
                        validateRemoteCertificate.ValidateRemoteCertificate;
                    req.KeepAlive = false;    // possible fix for AUTH-FAILED 1000015 on WOL
                    if (uri.Primary.HostNameType == UriHostNameType.IPv6)
                    {
                        req.Proxy = null;   // reduce connection time for IPv6 during WOL. Possible performance issues with ParallelForEach as it opens multiple/many connections.
                    }
                }
            };

            Log.Debug($@"{Log.GetCallSite(nameof(DownloadLocalFilesAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}Calling DeleteAsync", nameof(DownloadLocalFilesAsync));
            long totalBytesSent = 0, currentBytesSent = 0, totalBytesToSend = 0;
            int totalProgressPercentage = 0;
            long fileSize = 0;
            long fileTotalBytesSent = 0;
            int fileProgressPercentage = 0;
            List<Exception> results = new List<Exception>();

            // Calculate the total size to download.

            foreach(var file in files)
            {
                // The overall total comes from the remote sizes the caller supplied, not from the
                // device's replies.
                totalBytesToSend += file.RemoteFile.FileSize;
            }
            
            for (int fileIndex = 0; fileIndex < files.Count; fileIndex++)
            {
                // Get filename from remote file.
                string filename = GetFileName(files[fileIndex].RemoteFile.Uri);
                // The local path is chosen by the caller; only the remote name is derived from the
                // file's URI.
                string localFilePath = files[fileIndex].LocalFilePath;

                try
                {
                    fileSize = files[fileIndex].RemoteFile.FileSize;

                    // FileMode.Create overwrites an existing file; on failure or cancellation the
                    // file is deleted below.
                    using (var fs = new FileStream(localFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        // The part count rounds up the same way as the upload, so it relies on the
                        // supplied size matching what the device serves.
                        int partQuantity = (int)Math.Ceiling((double)fileSize / (double)maxPartSize);
                        fileTotalBytesSent = 0;
                        fileProgressPercentage = 0;

                        for (int part = 0; part < partQuantity; part++)
                        {
                            cancelToken.ThrowIfCancellationRequested();

                            var request = new GetPartNRequest
                            {
                                Filename = filename,
                                PartN = part
                            };

                            // Each part is a synchronous GET returning the raw HttpWebResponse,
                            // whose Content-MD5 header and body are read separately.
                            var response = client.Get<HttpWebResponse>(request);

                            string contentMd5 = response.Headers.Get("Content-MD5");

                            Stream stream = response.GetResponseStream();

                            byte[] buffer;

                            using (MemoryStream ms = new MemoryStream())
                            {
                                stream.CopyTo(ms);
                                buffer = ms.ToArray();
                            }

                            // Compute MD5 hash of buffer and compare.
                            using (var md5 = MD5.Create())
                            {
                                var computedString = BitConverter.ToString(md5.ComputeHash(buffer));
                                // The header must equal BitConverter.ToString of the MD5 of the
                                // body, compared case-sensitively; a mismatch throws IOException
                                // before the part is written, so a corrupt part never reaches the
                                // file.
                                if (!computedString.Equals(contentMd5))
                                {
                                    throw new IOException("The computed MD5 did not match the expected MD5");
                                }
                            }

                            #region progress feedback

                            // Progress counts each completed part as a full maxPartSize: with
                            // maxPartSize 4,194,304 and an 8,388,608-byte file, the two parts
                            // report 50% and 100%.
                            fileTotalBytesSent = (part + 1) * (long)maxPartSize;

                            fileProgressPercentage = (int)((fileTotalBytesSent * 100) / fileSize);

                            totalBytesSent = currentBytesSent + fileTotalBytesSent;

                            totalProgressPercentage = (int)((totalBytesSent * 100) / totalBytesToSend);

                            progress?.Report(new DownloadFileProgressInfo(
                                localFilePath: localFilePath,
                                remoteFilePath: filename,
                                fileTotalBytesToReceive: fileSize,
                                fileBytesReceived: fileTotalBytesSent,
                                fileProgressPercentage: fileProgressPercentage,
                                totalBytesToReceive: totalBytesToSend,
                                totalBytesReceived: totalBytesSent,
                                totalProgressPercentage: totalProgressPercentage,
                                index: fileIndex,
                                count: files.Count));

                            #endregion

                            // The part is written after its check and progress report; parts are
                            // fetched in order, so sequential writes rebuild the file.
                            fs.Write(buffer, 0, buffer.Length);
                        }
                    }

                    // Running total of finished files, the base of the next file's overall
                    // figures.
                    currentBytesSent += fileSize;
                }
                catch (OperationCanceledException)
                {
                    try
                    {
                        // The partial local file is removed and OperationCanceled returned;
                        // earlier files stay on disk and later files are not attempted.
                        File.Delete(localFilePath);
                    }
                    catch
                    {
                        // eat the exception... no need to catch, this surely will fail.
                    }

                    return Task.FromResult(new Result(ResultValue.OperationCanceled, nameof(DownloadLocalFilesAsync),
                        "The download was cancelled sucessfully."));
                }
                catch (Exception ex)
                {
                    // Errors are keyed by the remote file name here, while the upload uses the
                    // local path.
                    ex.Data["FileName"] = filename;
                    results.Add(ex);
                    // The partial file is deleted and the loop continues; an exception from this
                    // delete is not caught and leaves the method.
                    File.Delete(localFilePath);
                }
            }

            if (results.Count > 0)
            {
                throw new AggregateException(
                    "Error during the download of files.", results
                );
            }

            return Task.FromResult(new Result(ResultValue.Success, nameof(DownloadLocalFilesAsync),
                "The files where downloaded sucessfully."));

        }

        /// <summary>
        /// Lists the device's local storage within a JsConfig scope that keeps null dictionary
        /// values. It catches nothing, so web exceptions reach the caller; null means an empty
        /// reply. UploadLocalFilesAsync reads TotalSizeAvailable from this reply.
        /// </summary>
        public async Task<GetListFilesResponse> GetListOfFilesInLocalStorageAsync(string uuid, UnitUri uri, CancellationToken cancelToken = default(CancellationToken))
        {
            Log.Debug($@"{Log.GetCallSite(nameof(GetListOfFilesInLocalStorageAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}Calling GetAsync", nameof(GetListOfFilesInLocalStorageAsync));
            
            using (var config = JsConfig.BeginScope())
            {
                config.IncludeNullValuesInDictionaries = true;
                var request = new GetListFilesRequest();
                var response = await this.SendRequestAsync(request, Methods.GET, uri, Credentials, cancelToken).ConfigureAwait(false);
                
                Log.Debug($@"{Log.GetCallSite(nameof(GetListOfFilesInLocalStorageAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}GetAsync completed", nameof(GetListOfFilesInLocalStorageAsync));

                if (response != null)
                {
                    return response;
                }

                Log.Warn($@"{nameof(GetListOfFilesInLocalStorageAsync)}: " + String.Format(RequestMessageWebResponseEmptyFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri), nameof(GetListOfFilesInLocalStorageAsync));
                return null;                
            }
        }

        /// <summary>
        /// Fetches one local-storage file entry by name with the stored credentials; exceptions
        /// propagate, and an empty reply returns null after a warning.
        /// </summary>
        public async Task<GetFileResponse> GetFileInLocalStorageAsync(string uuid, UnitUri uri, string fileName, CancellationToken cancelToken = default(CancellationToken))
        {
            Log.Debug($@"{Log.GetCallSite(nameof(GetFileInLocalStorageAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}Calling GetAsync", nameof(GetFileInLocalStorageAsync));
            using (var config = JsConfig.BeginScope())
            {
                config.IncludeNullValuesInDictionaries = true;
                var request = new GetFileRequest()
                {
                    Filename = fileName,
                };

                var response = await this.SendRequestAsync(request, Methods.GET, uri, Credentials, cancelToken).ConfigureAwait(false);

                Log.Debug($@"{Log.GetCallSite(nameof(GetFileInLocalStorageAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}GetAsync completed", nameof(GetFileInLocalStorageAsync));

                if (response != null)
                {
                    return response;
                }

                Log.Warn($@"{nameof(GetFileInLocalStorageAsync)}: " + String.Format(RequestMessageWebResponseEmptyFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri), nameof(GetFileInLocalStorageAsync));
                return null;
            }
        }

        /// <summary>
        /// DELETE of one local-storage file by name; UploadLocalFilesAsync calls it to remove a
        /// partial upload on cancellation and ignores any exception it throws.
        /// </summary>
        public async Task<DeleteFileResponse> DeleteFileAsync(string uuid, UnitUri uri, string fileName, CancellationToken cancelToken = default(CancellationToken))
        {
            Log.Debug($@"{Log.GetCallSite(nameof(DeleteFileAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}Calling DeleteAsync", nameof(DeleteFileAsync));

            using (var config = JsConfig.BeginScope())
            {
                config.IncludeNullValuesInDictionaries = true;
                var request = new DeleteFileRequest()
                {
                    Filename = fileName,
                };

                var response = await this.SendRequestAsync(request, Methods.DELETE, uri, Credentials, cancelToken).ConfigureAwait(false);

                Log.Debug($@"{Log.GetCallSite(nameof(DeleteFileAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}DeleteAsync completed", nameof(DeleteFileAsync));

                if (response != null)
                {
                    return response;                    
                }

                Log.Warn($@"{nameof(DeleteFileAsync)}: " + String.Format(RequestMessageWebResponseEmptyFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri), nameof(DeleteFileAsync));
                return null;
            }
        }

        /// <summary>
        /// DELETE of the whole local storage with the stored credentials; the request carries no
        /// filter, and exceptions propagate to the caller.
        /// </summary>
        public async Task<DeleteLocalStorageResponse> DeleteLocalStorageAsync(string uuid, UnitUri uri, CancellationToken cancelToken = default(CancellationToken))
        {
            Log.Debug($@"{Log.GetCallSite(nameof(DeleteLocalStorageAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}Calling DeleteAsync", nameof(DeleteLocalStorageAsync));
            using (var config = JsConfig.BeginScope())
            {
                config.IncludeNullValuesInDictionaries = true;
                var request = new DeleteLocalStorageRequest();

                var response = await this.SendRequestAsync(request, Methods.DELETE, uri, Credentials, cancelToken).ConfigureAwait(false);

                Log.Debug($@"{Log.GetCallSite(nameof(DeleteLocalStorageAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}DeleteAsync completed", nameof(DeleteLocalStorageAsync));

                if (response != null)
                {
                    return response;
                }

                Log.Warn($@"{nameof(DeleteLocalStorageAsync)}: " + String.Format(RequestMessageWebResponseEmptyFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri), nameof(DeleteLocalStorageAsync));
                return null;
            }
        }

        /// <summary>
        /// Opens an upload session for fileName and returns its reply, whose SessionId
        /// UploadLocalFilesAsync attaches to every part and to the final PATCH.
        /// </summary>
        public async Task<CreateFileUploadSessionResponse> PostNewFileInLocalStorageAsync(string uuid, UnitUri uri, string fileName, CancellationToken cancelToken = default(CancellationToken))
        {
            Log.Debug($@"{Log.GetCallSite(nameof(PostNewFileInLocalStorageAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}Calling PostAsync", nameof(PostNewFileInLocalStorageAsync));

            using (var config = JsConfig.BeginScope())
            {
                config.IncludeNullValuesInDictionaries = true;

                var request = new CreateFileUploadSessionRequest()
                {
                    Filename = fileName
                };

                var response = await this.SendRequestAsync(request, Methods.POST, uri, Credentials, cancelToken).ConfigureAwait(false);

                Log.Debug($@"{Log.GetCallSite(nameof(PostNewFileInLocalStorageAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}PostAsync completed", nameof(PostNewFileInLocalStorageAsync));

                if (response != null)
                {
                    return response;
                }

                Log.Warn($@"{nameof(PostNewFileInLocalStorageAsync)}: " + String.Format(RequestMessageWebResponseEmptyFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri), nameof(PostNewFileInLocalStorageAsync));
                return null;                
            }
        }

        /// <summary>
        /// PATCH naming the file and its session; it must come after the last part PUT for the same
        /// SessionId.
        /// </summary>
        public async Task<PatchPartsToCreateFileResponse> PatchCompleteFileInLocalStorageAsync(string uuid, UnitUri uri, string fileName, string sessionId, CancellationToken cancelToken = default(CancellationToken))
        {
            Log.Debug($@"{Log.GetCallSite(nameof(PatchCompleteFileInLocalStorageAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}Calling PatchAsync", nameof(PatchCompleteFileInLocalStorageAsync));

            using (var config = JsConfig.BeginScope())
            {
                config.IncludeNullValuesInDictionaries = true;
                var request = new PatchPartsToCreateFileRequest()
                {
                    Filename = fileName,
                    SessionId = sessionId
                };

                var response = await this.SendRequestAsync(request, Methods.PATCH, uri, Credentials, cancelToken).ConfigureAwait(false);

                Log.Debug($@"{Log.GetCallSite(nameof(PatchCompleteFileInLocalStorageAsync))}{Log.Separator}[Unit-control]{Log.Separator}{uuid ?? UnknownUuid}{Log.Separator}PatchAsync completed", nameof(PatchCompleteFileInLocalStorageAsync));

                if (response != null)
                {
                    return response;
                }

                Log.Warn($@"{nameof(PatchCompleteFileInLocalStorageAsync)}: " + String.Format(RequestMessageWebResponseEmptyFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri), nameof(PatchCompleteFileInLocalStorageAsync));
                return null;
            }
        }

        /// <summary>
        /// Sends a request to an SV2 device and handles the device's authentication and authorisation.
        /// </summary>
        /// <typeparam name="TResponse">The response a request of TRequest will return.</typeparam>
        /// <param name="request"> Service request that receives response of type TResponse.</param>
        /// <param name="method">Method to use e.g. GET/POST, only works for methods from the Methods Class</param>
        /// <param name="uri">The unit's URI</param>
        /// <param name="credentials">The unit's credentials</param>
        /// <param name="cancelToken">Cancellation token</param>
        /// <param name="timeout">Request timeout.</param>
        /// <returns>The response in the specified type TResponse or null if failure/exception happened.</returns>
        public Task<TResponse> SendRequestAsync<TResponse>(IReturn<TResponse> request, string method, UnitUri uri, Credentials credentials, CancellationToken? cancelToken = null, TimeSpan? timeout = null)
        {
            // Forwards to a static implementation; credentials are always passed explicitly, so
            // callers choose between the stored pair, a probed password or the defaultAdmin
            // account.
            return SendRequestImplAsync(request, method, uri, credentials, cancelToken, timeout);
        }

        /// <summary>
        /// Static, so it reads no instance state: each call gets a fresh client from a new Autofac
        /// lifetime scope and logs start, client-creation and completion times.
        /// </summary>
        private static async Task<TResponse> SendRequestImplAsync<TResponse>(IReturn<TResponse> request, string method, UnitUri uri, Credentials credentials, CancellationToken? cancelToken = null, TimeSpan? timeout = null)
        {
            Stopwatch perf = null;
            try
            {
                perf = new Stopwatch();
                Log.Info($"[SENDREQUEST] Start {method} {request.ToUrl(method)} to {uri}.");
                perf.Restart();


                // The scope spans the awaited request, so Autofac disposes the client and its
                // dependencies only after the reply or exception arrives.
                using (var scope = IoCContainer.Instance.BeginLifetimeScope())
                {
                    IRestWebServiceClient client;

                    try
                    {
                        perf.Stop();
                        Log.Info($"[SENDREQUEST] Creating Rest client for a {method} {request.ToUrl(method)} to {uri} in {perf.ElapsedMilliseconds:N3}ms.");
                        perf.Restart();
                        // The named parameters urn (UnitURN.SV2) and uri are passed to the
                        // registration that builds the REST client.
                        client = scope.Resolve<IRestWebServiceClient>(new NamedParameter("urn", UnitURN.SV2), new NamedParameter("uri", uri));
                        perf.Stop();
                        Log.Info($"[SENDREQUEST] Rest client created for a {method} {request.ToUrl(method)} to {uri} in {perf.ElapsedMilliseconds:N3}ms.");

                        // Null credentials set a null user name and password on the client rather
                        // than failing here.
                        client.UserName = credentials?.UserName;
                        client.Password = credentials?.Password;

                        Log.Info($"[SENDREQUEST] Sending {method} {request.ToUrl(method)} to {uri}.");
                        perf.Restart();
                        var localMethod = method;
                        // The method string must equal one of the Methods constants exactly;
                        // anything else throws ArgumentException, which no caller's web-exception
                        // filter catches.
                        switch (localMethod)
                        {
                            case Methods.GET:
                                // A null cancelToken becomes CancellationToken.None; a null
                                // timeout is passed on for the client to handle.
                                return await client.GetAsync(request, cancelToken ?? CancellationToken.None, timeout)
                                    .ConfigureAwait(false);
                            case Methods.PUT:
                                return await client.PutAsync(request, cancelToken ?? CancellationToken.None, timeout)
                                    .ConfigureAwait(false);
                            case Methods.POST:
                                return await client.PostAsync(request, cancelToken ?? CancellationToken.None, timeout)
                                    .ConfigureAwait(false);
                            case Methods.DELETE:
                                return await client.DeleteAsync(request, cancelToken ?? CancellationToken.None, timeout)
                                    .ConfigureAwait(false);
                            case Methods.PATCH:
                                return await client.PatchAsync(request, cancelToken ?? CancellationToken.None, timeout)
                                    .ConfigureAwait(false);
                            default:
                                throw new ArgumentException(@"This client does not support the HTTP method provided.", nameof(method));
                        }
                    }
                    finally
                    {
                            // Runs after success and failure alike, so every request logs its
                            // completion time.
                            perf.Stop();
                            Log.Info($"[SENDREQUEST] Completed {method} {request.ToUrl(method)} to {uri} in {perf.ElapsedMilliseconds:N3}ms.");
                    }
                }
            }
            catch (Exception)
            {
                // Stops the stopwatch and rethrows with the original stack trace, keeping the
                // exception type that callers' catch filters test.
                perf?.Stop();
                throw;
            }
        }

        /// <summary>
        /// Copies the stream asynchronously.
        /// </summary>
        /// <param name="src">Source stream</param>
        /// <param name="dest">Destination stream</param>
        /// <param name="cancelToken">Cancellation token</param>
        /// <param name="progress">Progress reporter</param>
        /// <param name="transferChunkTimeout">For a transfer chunk, the time allowed for reading source and writing in the destination streams operations to complete.</param>
        /// <returns>Asynchronous operation</returns>
        /// <exception cref="TimeoutException">The operation did not complete in the expected time.</exception>
        private static async Task CopyStreamAsync(Stream src, Stream dest, CancellationToken cancelToken, IProgress<Int64> progress, TimeSpan transferChunkTimeout)
        {
            // Two 81,920-byte buffers let the next read fill one buffer while the previous chunk
            // is still being written from the other.
            byte[][] buffers = new byte[2][] { new byte[81920], new byte[81920] };
            int i = 0;
            Task writeTask = null;

            while (true)
            {
                // Starts reading into buffer i; the write started in the previous pass uses the
                // other buffer, so the two never touch the same array.
                var readTask = src.ReadAsync(buffers[i], 0, buffers[i].Length, cancelToken);
                // With a non-zero timeout only the read is raced against Task.Delay; the write has
                // no limit, and the read that lost the race is not cancelled by this code.
                if (transferChunkTimeout != TimeSpan.Zero)
                {
                    // Checks to see if there's a timeout for the file transfer.
                    // If there is no timeout, the original task will continue to run as normal.
                    if (readTask != await Task.WhenAny(readTask, Task.Delay(transferChunkTimeout)).ConfigureAwait(false))
                    {
                        throw new TimeoutException("Time allowed to transfer data chunk operation has expired.");
                    }
                }
                // From the second pass on, both the new read and the previous write must finish
                // before the buffers swap again; the first pass has no write to wait for.
                if (writeTask != null)
                {
                    await Task.WhenAll(readTask, writeTask).ConfigureAwait(false);
                    // Reports the destination position, the total bytes written so far, one chunk
                    // behind the reads: when the first read returned 81,920 bytes, the second pass
                    // reports 81,920. When the final read returns 0 the last write is awaited
                    // first, so the last report equals the full length.
                    progress?.Report(dest.Position);
                }
                // When a write was pending the read already finished above; awaiting it again only
                // yields its byte count.
                int length = await readTask.ConfigureAwait(false);
                // Zero bytes means end of stream; an empty source breaks on the first pass without
                // any write or report.
                if (length == 0)
                {
                    break;
                }
                // Writes only the bytes actually read, then flips i so the next read uses the
                // other buffer: 0 becomes 1, 1 becomes 0.
                writeTask = dest.WriteAsync(buffers[i], 0, length, cancelToken);
                i ^= 1;
            }
        }
        /// <summary>
        /// Last segment of the URI's path, e.g. a URI whose path is /storage/clip.mp4 gives
        /// clip.mp4.
        /// </summary>
        private string GetFileName(Uri uri)
        {
            return Path.GetFileName(uri.LocalPath);
        }

        /// <summary>
        /// Returns the full path of fileName inside localFolder, or throws IOException when it
        /// resolves anywhere else.
        /// </summary>
        private static string GetLocalFilePath(string localFolder, string fileName)
        {
            // A null or empty folder means the current directory.
            var baseFolder = Path.GetFullPath(String.IsNullOrEmpty(localFolder) ? "." : localFolder);
            // Full-path resolution collapses ".." segments, e.g. folder C:\logs and name ..\x.log
            // give C:\x.log.
            var fullPath = Path.GetFullPath(Path.Combine(baseFolder, fileName ?? string.Empty));
            // The separator is appended so that a sibling folder sharing the prefix, such as
            // C:\logs2 for base C:\logs, does not pass the check.
            var basePrefix = Path.EndsInDirectorySeparator(baseFolder) ? baseFolder : baseFolder + Path.DirectorySeparatorChar;
            // Case-insensitive prefix test; the C:\x.log example fails it and throws. A null or
            // empty name resolves to the folder itself, which lacks the trailing separator and
            // throws as well.
            if (!fullPath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException($"The file name '{fileName}' does not resolve to a location inside the destination folder.");
            }

            return fullPath;
        }

        private void ValidateCredentials()
        {
            // Raises ValidateCredentialsRequested with empty EventArgs; with no subscribers
            // nothing happens.
            this.ValidateCredentialsRequested?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Creates the first administrator by authenticating as defaultAdmin and PUTting the new
        /// user name and password; a blank name or password returns AuthenticationFailed without a
        /// request.
        /// </summary>
        private async Task<Result> CreateFirstAdminAsync(string uuid, UnitUri uri, string userName, string password, CancellationToken cancelToken)
        {
            if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrWhiteSpace(password))
            {
                return new Result(ResultValue.AuthenticationFailed);
            }

            var credentials = new Credentials { UserName = "defaultAdmin", Password = "<default-admin-password>" };
            var request = new FirstAdminUserRequest { UserName = userName, Password = password, };

            try
            {
                // The 401/403 mapping below concerns the defaultAdmin login, yet an
                // InvalidCredentialLdapCode reply still raises ValidateCredentialsRequested for
                // any listeners.
                var response = await this.SendRequestAsync(request, Methods.PUT, uri, credentials, cancelToken).ConfigureAwait(false);

                return response != null
                    ? response
                    : new Result(ResultValue.WebResponseEmpty, nameof(CreateFirstAdminAsync),
                        String.Format(RequestMessageWebResponseEmptyFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri));       // error: device did not return valid response
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                if (ex is WebServiceException webServiceEx)
                {
                    if (webServiceEx.StatusCode == 401 || webServiceEx.StatusCode == 403)   // WebRequest didn't get authorised.
                    {
                        if (webServiceEx.ErrorMessage == InvalidCredentialLdapCode)
                        {
                            this.ValidateCredentials();

                            return new Result(ResultValue.AuthenticationFailed, nameof(CreateFirstAdminAsync),
                                    String.Format(RequestMessageAuthenticationFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri));
                        }

                        return new Result(ResultValue.AuthenticationPermissionDenied, nameof(CreateFirstAdminAsync),
                                    String.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri));
                    }
                }
                else if (ex is WebException webEx && webEx.Response is HttpWebResponse httpResponse)
                {
                    if (httpResponse.StatusCode == HttpStatusCode.Unauthorized || httpResponse.StatusCode == HttpStatusCode.Forbidden)
                    {
                        if (httpResponse.StatusDescription == InvalidCredentialLdapCode)
                        {
                            this.ValidateCredentials();

                            return new Result(ResultValue.AuthenticationFailed, nameof(CreateFirstAdminAsync),
                                        String.Format(RequestMessageAuthenticationFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri));
                        }

                        return new Result(ResultValue.AuthenticationPermissionDenied, nameof(CreateFirstAdminAsync),
                                    String.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri));
                    }
                }

                return new Result(ResultValue.WebServiceCallFailed, nameof(CreateFirstAdminAsync),
                    $"{(String.Format(RequestMessageWebServiceCallFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri))}{Environment.NewLine}{ex}");
            }
        }

        /// <summary>
        /// Pairs a remote local-storage entry with the path to write it to; the constructor rejects
        /// a null entry or empty path with ArgumentNullException, while a default instance skips
        /// the constructor and has null fields.
        /// </summary>
        public struct FileDownloadInfo
        {
            public MediaInformationLocalStorage RemoteFile;
            public string LocalFilePath;

            public FileDownloadInfo(MediaInformationLocalStorage remoteFile, string localFilePath)
            {
                if(remoteFile == null || String.IsNullOrEmpty(localFilePath))
                    throw new ArgumentNullException();

                RemoteFile = remoteFile;
                LocalFilePath = localFilePath;
            }
        }

        /// <summary>
        /// Pairs a local file path with the name it gets on the device; both must be non-empty when
        /// built through the constructor, which throws ArgumentNullException otherwise.
        /// </summary>
        public struct FileUploadInfo
        {
            public string FilePath;
            public string NewFileName;

            public FileUploadInfo(string filePath, string newFileName)
            {
                if (String.IsNullOrEmpty(filePath) || String.IsNullOrEmpty(newFileName))
                    throw new ArgumentNullException();

                FilePath = filePath;
                NewFileName = newFileName;
            }
        }
    }
}
