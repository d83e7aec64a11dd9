/*
 * Reads a unit's device and stream state over its REST service, decides which credentials may act
 * on it, reboots it, and changes its login and authentication settings. Each operation opens an
 * Autofac lifetime scope from IoCContainer.Instance and resolves an IRestWebServiceClient for
 * UnitURN.ZenreRaEn, built from the unit's primary URI with 8443. It then sets a user name,
 * password or token on that client and issues GetAsync or PostAsync requests. The only state
 * shared between calls is Password and FixedUserName, which choose the credentials for the
 * device-info and reboot paths. A user name containing a backslash or '@' is treated as a
 * directory (LDAP) account: it logs in through SendLoginRequest for a token and has its domain
 * part stripped, while other names use basic credentials. Most failures are logged and returned as
 * null, false or an OperationFailed result rather than thrown.
 */
using System;
using System.Net;
using System.Text;
using System.Net.Http;
using System.Threading.Tasks;
using Autofac;
using System.Threading;
using ServiceStack;
using SV2.Types;
using SV2Client.Internal;

namespace SV2Client
{
    /// <summary>
    /// Each method builds its own lifetime scope and resolves a fresh client from it, so no client
    /// outlives a call. The uuid argument is only used in log text and in what is passed on to
    /// other methods here.
    /// </summary>
    public sealed class ZenreraController
    {
        #region Private
        /// <summary>
        /// One logger shared by all instances; GetCallSite prefixes messages with the named method.
        /// </summary>
        private readonly static ILogger Log = LoggerManager.GetLogger(typeof(ZenreraController));
        /// <summary>
        /// Fallback account name, also the initial FixedUserName; RebootAsync and the basic
        /// privilege check pair it with DefaultPassword when the configured credentials are
        /// refused.
        /// </summary>
        private const string DefaultUserName = "admin";
        /// <summary>
        /// Paired with DefaultUserName as the second credential set tried by
        /// GetUserPrivilegesBasicAuthenticationAsync and by RebootAsync's fallback.
        /// </summary>
        private const string DefaultPassword = "123456";
        private UnitsMonitor unitsMonitor;
        /// <summary>
        /// Placeholders put into log text when the uuid or the URI host is null, so the messages
        /// can still be built.
        /// </summary>
        private const string UnknownUuid = "Unknown UUID";
        private const string UnknownUri = "Unknown URI";

        /// <summary>
        /// Writes an error line for every web failure, then writes an extra permission warning when
        /// the failure carries HTTP 401 or 403. Every path returns null, so a caller receives null
        /// for any handled failure. GetDeviceInfoAsync depends on that null to fall back from the
        /// combined context request to the separate requests.
        /// </summary>
        private static Zenrera.Types.ContextXvUm HandleWebException(
            Exception ex,
            string uuid,
            UnitUri uri)
        {
            // Built once and shared by the error line and the permission warning, so both name the
            // device the same way.
            string deviceSuffix = $"device {uuid ?? nameof(UnknownUuid)} at {uri?.Primary?.Host ?? nameof(UnknownUri)}";
            string authErrorMsg = "User wasn't granted permission to do this operation on " + deviceSuffix + ".";

            // Local helper that treats Unauthorized (401) and Forbidden (403) as permission
            // failures; any other status returns false without a warning.
            bool HandleHttpStatusCode(
                HttpStatusCode statusCode)
            {
                bool bIsUnauthorized = (statusCode == HttpStatusCode.Unauthorized) ||
                                       (statusCode == HttpStatusCode.Forbidden);
                if (bIsUnauthorized)
                {
                    Log.Warn("HandleWebException: " + authErrorMsg, "HandleWebException");
                }

                return (bIsUnauthorized);
            }

            // The error is logged before the failure is classified, so a 401 or 403 produces both
            // this error line and the warning that follows it.
            Log.Error($"{Log.GetCallSite("HandleWebException")}: [CONTACT_UNIT] Unable to contact {deviceSuffix} error: {ex.Message}", "HandleWebException");

            // WebServiceException exposes its status as an int, so it is cast; for example 403
            // becomes HttpStatusCode.Forbidden and triggers the warning.
            if (ex is WebServiceException webServiceEx &&
                HandleHttpStatusCode((HttpStatusCode)webServiceEx.StatusCode))
            {
                return (null);
            }

            // A WebException only carries a status when its Response is an HttpWebResponse; a
            // failure with no response, such as a refused connection, skips this branch.
            if (ex is WebException webEx &&
                webEx.Response is HttpWebResponse httpResponse &&
                HandleHttpStatusCode(httpResponse.StatusCode))
            {
                return (null);
            }

            return (null);
        }

        /// <summary>
        /// Picks exactly one settings request from the text of context.StreamActive.active and
        /// stores the reply in the matching property of the context. StreamActive and its active
        /// value must be set, because Equals is called on active directly. The comparison is
        /// ordinal and case-sensitive, and a value matching none of the six names fetches nothing.
        /// On a fresh context the other settings properties stay unset.
        /// </summary>
        private static async Task GetStreamSettings(
            IRestWebServiceClient client,
            Zenrera.Types.ContextXvUm context,
            CancellationToken cancellationToken)
        {
            // TS-UDP and TS-RTP both fill TsSettings but use different request types; the
            // remaining modes each have their own property.
            if (context.StreamActive.active.Equals("TS-UDP"))
            {
                context.TsSettings = await client.GetAsync<Zenrera.Types.StreamSettingsTs>(
                    new Zenrera.WebServiceModel.GetStreamSettingsTsUdpRequest(),
                    cancellationToken)
                    .ConfigureAwait(false);
            }
            else if (context.StreamActive.active.Equals("TS-RTP"))
            {
                context.TsSettings = await client.GetAsync<Zenrera.Types.StreamSettingsTs>(
                    new Zenrera.WebServiceModel.GetSettingsStreamTsRtpRequest(),
                    cancellationToken)
                    .ConfigureAwait(false);
            }
            else if (context.StreamActive.active.Equals("RTP"))
            {
                context.RtpSettings = await client.GetAsync<Zenrera.Types.StreamSettingsRtp>(
                    new Zenrera.WebServiceModel.GetStreamSettingsRtpRequest(),
                    cancellationToken)
                    .ConfigureAwait(false);
            }
            else if (context.StreamActive.active.Equals("RTSP"))
            {
                context.RtspSettings = await client.GetAsync<Zenrera.Types.StreamSettingsRtsp>(
                                    new Zenrera.WebServiceModel.GetStreamSettingsRtspRequest(),
                                    cancellationToken)
                                    .ConfigureAwait(false);
            }
            else if (context.StreamActive.active.Equals("SRT"))
            {
                context.SrtSettings = await client.GetAsync<Zenrera.Types.StreamSettingsSrt>(
                                    new Zenrera.WebServiceModel.GetStreamSettingsSrtRequest(),
                                    cancellationToken)
                                    .ConfigureAwait(false);
            }
            else if (context.StreamActive.active.Equals("RTMP"))
            {
                context.RtmpSettings = await client.GetAsync<Zenrera.Types.StreamSettingsRtmp>(
                                    new Zenrera.WebServiceModel.GetStreamSettingsRtmpRequest(),
                                    cancellationToken)
                                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Set by the owner, readable only inside this class; the empty string from the constructor
        /// counts as "no password" for IsPasswordSet.
        /// </summary>
        internal string Password { private get; set; }
        /// <summary>
        /// Account name sent with Password; it starts as DefaultUserName and is exposed read-only
        /// through UserName.
        /// </summary>
        internal string FixedUserName { private get; set; }

        /// <summary>
        /// Null returns false. For example, "CORP\op" and "op@corp" are domain users, while "op" is
        /// not.
        /// </summary>
        private static bool IsDomainUser(string currentUser)
        {
            return currentUser != null && (currentUser.Contains("\\") || currentUser.Contains("@"));
        }

        /// <summary>
        /// Returns the bare account name. domainUsername must not be null, because Split runs
        /// before the null-conditional checks. Examples: "op@corp" gives "op", "CORP\op" gives
        /// "op", and "op" is returned unchanged.
        /// </summary>
        private static string RemoveDomain(string domainUsername)
        {
            string[] adUser = domainUsername.Split(new char[] { '\\', '@' });

            // '@' is tested first, and the text before the first separator is taken.
            if (domainUsername?.Contains("@") ?? false)
            {
                return adUser[0];
            }
            else if (domainUsername?.Contains("\\") ?? false)
            {
                // For backslash names the last segment is taken, so "CORP\op" gives "op".
                return adUser[adUser.Length - 1];
            }
            return domainUsername;
        }
        #endregion

        #region Public
        /// <summary>
        /// Starts with no password and the default account name, so IsPasswordSet is false until
        /// the owner assigns Password.
        /// </summary>
        internal ZenreraController(UnitsMonitor unitsMonitor)
        {
            this.unitsMonitor = unitsMonitor;
            // While Password is empty, the device-info methods fall back to their fixed credential
            // pair, and RebootAsync keeps whatever credentials the resolved client already
            // carries.
            Password = string.Empty;
            FixedUserName = DefaultUserName;
        }

        /// <summary>
        /// True only when Password contains at least one non-whitespace character; for example, "
        /// " counts as unset.
        /// </summary>
        public bool IsPasswordSet
        {
            get
            { return (!String.IsNullOrWhiteSpace(Password) && !String.IsNullOrEmpty(Password)); }
        }

        /// <summary>
        /// Public read of FixedUserName, whose own getter is private.
        /// </summary>
        public string UserName { get { return FixedUserName; } }

        /// <summary>
        /// Async block that retrives information about current user.
        /// This includes what kind of privileges does he have
        /// on this specific unit.
        /// </summary>
        public async Task<ZenreRaUserPrivileges> GetUserPrivilegesAsync(
            string uuid,
            UnitUri uri,
            CancellationToken cancellationToken)
        {
            // Uses the stored UserName and Password, so the LDAP or basic path is chosen by the
            // configured account name.
            return await GetUserPrivilegesAsync(uuid, uri, UserName, Password, cancellationToken);
        }
        /// <summary>
        /// Chooses the path from the shape of userName: names with a backslash or '@' go through
        /// the LDAP check, and all others, including null, go through the basic check.
        /// </summary>
        public async Task<ZenreRaUserPrivileges> GetUserPrivilegesAsync(
            string uuid,
            UnitUri uri,
            string userName,
            string password,
            CancellationToken cancellationToken)
        {
            // Same test as IsDomainUser, written inline.
            bool bIsAD = userName?.Contains("\\") == true || userName?.Contains("@") == true;
            if (bIsAD)
            {
                return await GetUserPrivilegesLdapAuthenticationAsync(uuid, uri, userName, password, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                return await GetUserPrivilegesBasicAuthenticationAsync(uuid, uri, userName, password, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Makes no device request and runs synchronously; it only returns a newly constructed
        /// ZenreRaUserPrivileges.
        /// </summary>
        public ZenreRaUserPrivileges GetUserPrivilegesAsync()
        {
            var userPrivilage = new ZenreRaUserPrivileges();

            return userPrivilage;
        }

        /// <summary>
        /// Posts a login with the domain stripped from user and returns the LdapLogin reply, which
        /// carries the token other methods put on the client. No user name or password is set on
        /// the client before posting. Any exception, including a null uri failing inside the try,
        /// is logged and turns into a null result.
        /// </summary>
        public async Task<Zenrera.Types.LdapLogin> SendLoginRequestAsync(
            string uuid,
            UnitUri uri,
            string user,
            string password,
            CancellationToken cancellationToken)
        {
            using (ILifetimeScope scope = IoCContainer.Instance.BeginLifetimeScope())
            {
                try
                {
                    IRestWebServiceClient client =
                       scope.Resolve<IRestWebServiceClient>(
                           new NamedParameter("urn", UnitURN.ZenreRaEn),
                               new NamedParameter("uri", new UnitUri(uri.Primary.AbsoluteUri, 8443)));

                    // Only the bare account name is posted; for example, "CORP\op" is sent as
                    // "op".
                    user = RemoveDomain(user);
                    var loginInfo = await client.PostAsync<Zenrera.Types.LdapLogin>(new Zenrera.WebServiceModel.SendLoginRequest
                    {
                        user = user,
                        password = password,
                    },
                    cancellationToken)
                    .ConfigureAwait(false);
                    return loginInfo;
                }
                catch (Exception e)
                {
                    var deviceSuffix = $"device {uuid ?? UnknownUuid} at {uri?.Primary?.Host ?? UnknownUri}";
                    Log.ErrorFormat($"{Log.GetCallSite(nameof(SendLoginRequestAsync))}: Unable to get authentication method on device  the {deviceSuffix}", e);
                }
            }
            return null;
        }

        public async Task<Zenrera.Types.LdapLogin> SendLoginRequestAsync(
            string host_address,
            string user,
            string password,
            CancellationToken cancellationToken)
        {
            using (ILifetimeScope scope = IoCContainer.Instance.BeginLifetimeScope())
            {
                try
                {
                    IRestWebServiceClient client =
                       scope.Resolve<IRestWebServiceClient>(
                           new NamedParameter("urn", UnitURN.ZenreRaEn),
                               new NamedParameter("uri", new UnitUri("https://" + host_address, 8443)));

                    user = RemoveDomain(user);
                    var loginInfo = await client.PostAsync<Zenrera.Types.LdapLogin>(new Zenrera.WebServiceModel.SendLoginRequest
                    {
                        user = user,
                        password = password,
                    },
                    cancellationToken)
                    .ConfigureAwait(false);
                    return loginInfo;
                }
                catch (Exception e)
                {
                    Log.ErrorFormat($"{Log.GetCallSite(nameof(SendLoginRequestAsync))}: Unable to get login  on device  the {host_address}", e);
                }
            }
            return null;
        }

        /// <summary>
        /// Tries the single combined context request first and falls back to separate requests for
        /// SSDP info, device info, stream status and active stream. Both attempts use the same
        /// credential choice. A null result means both attempts hit a handled web failure.
        /// Exceptions that are not WebServiceException or WebException propagate to the caller.
        /// </summary>
        public async Task<Zenrera.Types.ContextXvUm> GetDeviceInfoAsync(
            string uuid,
            UnitUri uri,
            CancellationToken cancellationToken)
        {
            using (ILifetimeScope scope = IoCContainer.Instance.BeginLifetimeScope())
            {
                try
                {
                    // GetDeviceInfoExAsync returns null only after HandleWebException handled a
                    // web failure, so a null here is the signal to retry with separate requests.
                    var responseHelios = await GetDeviceInfoExAsync(uuid, uri, cancellationToken)
                        .ConfigureAwait(false);

                    if (responseHelios != null)
                    {
                        return responseHelios;
                    }

                    IRestWebServiceClient client =
                                      scope.Resolve<IRestWebServiceClient>(
                                          new NamedParameter("urn", UnitURN.ZenreRaEn),
                                              new NamedParameter("uri", new UnitUri(uri.Primary.AbsoluteUri, 8443)));
                    

                    // Uses the configured account only when a real password is set; otherwise it
                    // uses a fixed pair that differs from DefaultUserName/DefaultPassword.
                    if (IsPasswordSet)
                    {
                        client.UserName = FixedUserName;
                        client.Password = Password;
                    }
                    else
                    {
                        client.UserName = "admin";
                        client.Password = "admin";
                    }

                    Zenrera.Types.ContextXvUm context = new Zenrera.Types.ContextXvUm();
                    context.Uri = uri;
                    // SsdpInfo is fetched before DeviceInfo because the friendly name is copied
                    // from it into DeviceInfo below.
                    context.SsdpInfo = await client.GetAsync<Zenrera.Types.SsdpInfo>(
                        new Zenrera.WebServiceModel.GetSystemSsdpInfoRequest(),
                        cancellationToken)
                        .ConfigureAwait(false);

                    context.DeviceInfo = await client.GetAsync<Zenrera.Types.DeviceInfo>(
                        new Zenrera.WebServiceModel.GetDeviceInfoRequest(),
                        cancellationToken)
                        .ConfigureAwait(false);

                    // A null SsdpInfo leaves FriendlyName null; DeviceInfo itself must be non-null
                    // or this line throws.
                    context.DeviceInfo.FriendlyName = context.SsdpInfo?.Friendly_name;

                    context.StreamStatus = await client.GetAsync<Zenrera.Types.StreamStatus>(
                        new Zenrera.WebServiceModel.GetStreamSettingsStatus(),
                        cancellationToken)
                        .ConfigureAwait(false);

                    // StreamActive must be assigned before GetStreamSettings, which reads its
                    // active value to choose the settings request.
                    context.StreamActive = await client.GetAsync<Zenrera.Types.SettingsStreamActive>(
                        new Zenrera.WebServiceModel.GetSettingsStreamActiveIdRequest(),
                        cancellationToken)
                        .ConfigureAwait(false);

                    await GetStreamSettings(client, context, cancellationToken).ConfigureAwait(false);

                    return context;
                }
                catch (Exception ex) when (ex is WebServiceException || ex is WebException)
                {
                    // Only web failures reach here, and HandleWebException returns null for all of
                    // them.
                    return HandleWebException(ex, uuid, uri);
                }
            }
        }

        /// <summary>
        /// Gets SSDP info, device info and the active stream from one GetContext reply, leaving
        /// only stream status and the mode-specific settings as separate requests. It uses the same
        /// credential choice as GetDeviceInfoAsync.
        /// </summary>
        public async Task<Zenrera.Types.ContextXvUm> GetDeviceInfoExAsync(
            string uuid,
            UnitUri uri,
            CancellationToken cancellationToken)
        {
            using (ILifetimeScope scope = IoCContainer.Instance.BeginLifetimeScope())
            {
                try
                {
                    IRestWebServiceClient client =
                                      scope.Resolve<IRestWebServiceClient>(
                                          new NamedParameter("urn", UnitURN.ZenreRaEn),
                                              new NamedParameter("uri", new UnitUri(uri.Primary.AbsoluteUri, 8443)));

                    if (IsPasswordSet)
                    {
                        client.UserName = FixedUserName;
                        client.Password = Password;
                    }
                    else
                    {
                        client.UserName = "admin";
                        client.Password = "admin";
                    }

                    Zenrera.Types.ContextXvUm context = new Zenrera.Types.ContextXvUm();
                    context.Uri = uri;
                    // One request replaces the separate SSDP, device-info and active-stream
                    // requests; devContext and its deviceInfo must be non-null for the lines
                    // below.
                    var devContext = await client.GetAsync<Zenrera.Types.Context>(
                        new Zenrera.WebServiceModel.GetContext(),
                        cancellationToken)
                        .ConfigureAwait(false);


                    context.SsdpInfo = devContext.ssdpInfo;

                    context.DeviceInfo = devContext.deviceInfo;

                    context.DeviceInfo.FriendlyName = context.SsdpInfo?.Friendly_name;

                    context.StreamStatus = await client.GetAsync<Zenrera.Types.StreamStatus>(
                        new Zenrera.WebServiceModel.GetStreamSettingsStatus(),
                        cancellationToken)
                        .ConfigureAwait(false);

                    // Taken from the context reply rather than requested separately;
                    // GetStreamSettings below depends on it.
                    context.StreamActive = devContext.streamActive;
                   
                    await GetStreamSettings(client, context, cancellationToken).ConfigureAwait(false);

                    return context;
                }
                catch (Exception ex) when (ex is WebServiceException || ex is WebException)
                {
                    // Returns null after logging, which makes GetDeviceInfoAsync fall back to
                    // separate requests.
                    return HandleWebException(ex, uuid, uri);
                }
            }
        }

        /// <summary>
        /// Checks one credential set by requesting the user info with it. On success it returns the
        /// reply with the user name and password written back into it. On a web failure it returns
        /// null after logging, so callers here treat null as "these credentials were refused or the
        /// unit could not be reached". Other exceptions propagate.
        /// </summary>
        public async Task<Zenrera.Types.UserInfo> GetSystemUserIdAsync(
            string uuid,
            UnitUri uri,
            CancellationToken cancellationToken,
            Credentials credentials)
        {
            using (ILifetimeScope scope = IoCContainer.Instance.BeginLifetimeScope())
            {
                try
                {
                    IRestWebServiceClient client =
                                      scope.Resolve<IRestWebServiceClient>(
                                          new NamedParameter("urn", UnitURN.ZenreRaEn),
                                              new NamedParameter("uri", new UnitUri(uri.Primary.AbsoluteUri, 8443)));

                    // The token is cleared so that only the supplied basic credentials
                    // authenticate this request.
                    client.Password = credentials.Password;
                    client.UserName = credentials.UserName;
                    client.Token = string.Empty;

                    var response = await client.GetAsync<Zenrera.Types.UserInfo>(
                        new Zenrera.WebServiceModel.GetUserInfoRequest(),
                        cancellationToken)
                        .ConfigureAwait(false);

                    // The reply is stamped with the credentials that worked, so callers can build
                    // a Credentials object straight from it.
                    if (response != null)
                    {
                        response.User = credentials.UserName;
                        response.Password = credentials.Password;
                    }

                    return response;
                }
                catch (Exception ex) when (ex is WebServiceException || ex is WebException)
                {
                    // Same 401/403 classification as HandleWebException, but nothing is logged as
                    // an error: permission failures get the auth warning and everything else gets
                    // the contact warning below.
                    var deviceSuffix = $"device {uuid ?? UnknownUuid} at {uri?.Primary?.Host ?? UnknownUri}";
                    string authErrorMsg = "User wasn't granted permission to do this operation on " + deviceSuffix + ".";

                    bool HandleHttpStatusCode(
                        HttpStatusCode statusCode)
                    {
                        bool bIsUnauthorized = (statusCode == HttpStatusCode.Unauthorized) ||
                                               (statusCode == HttpStatusCode.Forbidden);
                        if (bIsUnauthorized)
                        {
                            Log.Warn("GetDeviceInfoAsync: " + authErrorMsg, nameof(GetSystemUserIdAsync));
                        }

                        return (bIsUnauthorized);
                    }

                    if (ex is WebServiceException webServiceEx &&
                        HandleHttpStatusCode((HttpStatusCode)webServiceEx.StatusCode))
                    {
                        return null;
                    }

                    if (ex is WebException webEx &&
                        webEx.Response is HttpWebResponse httpResponse &&
                        HandleHttpStatusCode(httpResponse.StatusCode))
                    {
                        return null;
                    }

                    // Reached for web failures that carry no 401 or 403 status, such as timeouts
                    // or other HTTP errors.
                    Log.Warn($"{Log.GetCallSite(nameof(GetSystemUserIdAsync))}: Unable to contact the {deviceSuffix}", ex, "GetSystemUserIdAsync");
                    return null;
                }
            }
        }

        /// <summary>
        /// Picks credentials, authenticates, and then posts a reboot request. A domain account logs
        /// in for a token first. Any other account is checked with GetSystemUserIdAsync and
        /// replaced by the default account when refused. Returns true once the reboot post
        /// completes without throwing, and false for any exception inside the try.
        /// </summary>
        public async Task<bool> RebootAsync(
            string uuid,
            UnitUri uri,
            CancellationToken cancellationToken)
        {
            // Built before the scope so the catch can use it; a null uri gives the placeholder
            // host here.
            var deviceSuffix = $"device {uuid ?? UnknownUuid} at {uri?.Primary?.Host ?? UnknownUri}";

            Log.DebugFormat(
                "{0}{1}[Unit-control]{1}{2}{1}Rebooting the unit", Log.GetCallSite(nameof(RebootAsync)), Log.Separator, uuid);

            using (ILifetimeScope scope = IoCContainer.Instance.BeginLifetimeScope())
            {
                // Resolution dereferences uri.Primary outside the try, so a null uri throws out of
                // this method instead of returning false.
                IRestWebServiceClient client =
                    scope.Resolve<IRestWebServiceClient>(
                        new NamedParameter("urn", UnitURN.ZenreRaEn),
                        new NamedParameter("uri", new UnitUri(uri.Primary.AbsoluteUri, 8443)));

                client.Token = string.Empty;

                try
                {
                    // When no password is set, the client keeps whatever credentials it was
                    // resolved with, and those decide the domain test below.
                    if (IsPasswordSet)
                    {
                        client.UserName = FixedUserName;
                        client.Password = Password;
                    }

                    if (IsDomainUser(client.UserName))
                    {
                        var loginInfo = await client.PostAsync<Zenrera.Types.LdapLogin>(
                            new Zenrera.WebServiceModel.SendLoginRequest
                            {
                                user = RemoveDomain(client.UserName),
                                password = client.Password,
                            },
                            cancellationToken)
                            .ConfigureAwait(false);

                        // A null login reply leaves the token empty, and the reboot is still
                        // posted with the client's current credentials.
                        if (loginInfo != null)
                        {
                            client.Token = loginInfo.Token;
                        }
                    }
                    else
                    {
                        // Checked on a separate client with FixedUserName and Password, even when
                        // Password is empty; for example, an unset password sends an empty one and
                        // a refusal switches this client to the default account.
                        var confirmUserInfo = await GetSystemUserIdAsync(
                            uuid,
                            uri,
                            cancellationToken,
                            new Credentials
                            {
                                UserName = FixedUserName,
                                Password = Password,
                            });

                        if (confirmUserInfo == null)
                        {
                            client.UserName = DefaultUserName;
                            client.Password = DefaultPassword;
                        }
                    }

                    Log.InfoFormat(
                        $"{Log.GetCallSite(nameof(RebootAsync))}: User requested to reboot " +
                        $"device  {deviceSuffix}");

                    // The reply is not inspected; reaching the next line is what makes the result
                    // true.
                    var response = await client.PostAsync<Zenrera.WebServiceModel.UpdateResponse>(
                        new Zenrera.WebServiceModel.RebootRequest(),
                        cancellationToken)
                        .ConfigureAwait(false);

                    return (true);
                }
                catch (Exception e)
                {
                    // e.Message is passed as the format argument, and the result is false for any
                    // failure after client resolution.
                    Log.ErrorFormat($"{Log.GetCallSite(nameof(RebootAsync))}: Unable to reboot " +
                        $"device  {deviceSuffix} ", e.Message);
                    return (false);
                }
            }
        }

        /// <summary>
        /// Async block that issues a request to change device authentication
        /// from LDAP to simple authentication.
        /// </summary>
        private async Task<Garvevik.Types.Result> ChangeDeviceLdapToBasicPasswordAsync(
            string uuid,
            UnitUri uri,
            string currentUser,
            string currentPassword,
            string newUser,
            string newPassword,
            CancellationToken cancellationToken)
        {
            // Logs in as the directory user to get a token, sets the new basic user and password,
            // and then switches the unit to basic_auth. A null login reply skips both changes and
            // ends in OperationFailed.
            using (ILifetimeScope scope = IoCContainer.Instance.BeginLifetimeScope())
            {
                try
                {
                    IRestWebServiceClient client =
                        scope.Resolve<IRestWebServiceClient>(
                            new NamedParameter("urn", UnitURN.ZenreRaEn),
                            new NamedParameter("uri", new UnitUri(uri.Primary.AbsoluteUri, 8443)));

                    // The token is cleared and the current credentials are set before logging in,
                    // so the login request does not reuse an old token.
                    client.Token = string.Empty;

                    client.UserName = currentUser;
                    client.Password = currentPassword;

                    var loginInfo = await client.PostAsync<Zenrera.Types.LdapLogin>(new Zenrera.WebServiceModel.SendLoginRequest
                    {
                        user = RemoveDomain(currentUser),
                        password = currentPassword,
                    },
                    cancellationToken)
                    .ConfigureAwait(false);

                    // Without a login reply nothing is changed on the unit, and control falls
                    // through to the OperationFailed result at the end.
                    if (loginInfo != null)
                    {
                        client.Token = loginInfo.Token;

                        // The password is set while the directory token is on the client and
                        // before the method switch, so both posts use that token.
                        var response_user = await client.PostAsync<Zenrera.Types.Result>(
                            new Zenrera.WebServiceModel.SetUserPasswordRequest
                            {
                                User = newUser,
                                Password = newPassword,
                            },
                         cancellationToken)
                        .ConfigureAwait(false);

                        var response_authentication = await client.PostAsync<Zenrera.Types.Result>(
                            new Zenrera.WebServiceModel.SetAuthenticationMethodRequest
                            {
                                auth_method = "basic_auth",
                            },
                         cancellationToken)
                        .ConfigureAwait(false);

                        // Success means both posts returned without throwing; their Result bodies
                        // are not read.
                        return new Garvevik.Types.Result(Garvevik.Types.ResultValue.Success, Garvevik.Types.ResultSource.Encoder);
                    }
                }
                catch (Exception e)
                {
                    var deviceSuffix = $"device {uuid ?? UnknownUuid} at {uri?.Primary?.Host ?? UnknownUri}";
                    Log.ErrorFormat($"{Log.GetCallSite(nameof(ChangeDeviceLdapToBasicPasswordAsync))}:" +
                        $" Unable to change password on device  the {deviceSuffix}", e);
                }
            }
            // Reached when the login reply was null or any step threw.
            return new Garvevik.Types.Result(Garvevik.Types.ResultValue.OperationFailed, Garvevik.Types.ResultSource.Encoder);
        }

        /// <summary>
        /// Switches the unit to basic_auth and then sets the new user and password, both with the
        /// current basic credentials. This is the reverse of the order used by the LDAP-to-basic
        /// path.
        /// </summary>
        private async Task<Garvevik.Types.Result> ChangeDeviceBasicAuthPasswordAsync(
            string uuid,
            UnitUri uri,
            string currentUser,
            string currentPassword,
            string newUser,
            string newPassword,
            CancellationToken cancellationToken)
        {
            using (ILifetimeScope scope = IoCContainer.Instance.BeginLifetimeScope())
            {
                try
                {
                    IRestWebServiceClient client =
                        scope.Resolve<IRestWebServiceClient>(
                            new NamedParameter("urn", UnitURN.ZenreRaEn),
                            new NamedParameter("uri", new UnitUri(uri.Primary.AbsoluteUri, 8443)));

                    client.UserName = currentUser;
                    client.Password = currentPassword;
                    // The token is cleared so that both posts authenticate with the current basic
                    // credentials.
                    client.Token = string.Empty;

                    var response_authentication = await client.PostAsync<Zenrera.Types.Result>(
                        new Zenrera.WebServiceModel.SetAuthenticationMethodRequest
                        {
                            auth_method = "basic_auth",
                        },
                     cancellationToken)
                    .ConfigureAwait(false);

                    var response_user = await client.PostAsync<Zenrera.Types.Result>(
                        new Zenrera.WebServiceModel.SetUserPasswordRequest
                        {
                            User = newUser,
                            Password = newPassword,
                        },
                     cancellationToken)
                    .ConfigureAwait(false);

                    // Success means both posts completed without throwing; neither Result body is
                    // checked.
                    return new Garvevik.Types.Result(Garvevik.Types.ResultValue.Success, Garvevik.Types.ResultSource.Encoder);
                }
                catch (Exception e)
                {
                    var deviceSuffix = $"device {uuid ?? UnknownUuid} at {uri?.Primary?.Host ?? UnknownUri}";
                    Log.ErrorFormat($"{Log.GetCallSite(nameof(ChangeDeviceBasicAuthPasswordAsync))}:" +
                        $" Unable to change password on device  the {deviceSuffix}", e);
                }
            }
            return new Garvevik.Types.Result(Garvevik.Types.ResultValue.OperationFailed, Garvevik.Types.ResultSource.Encoder);
        }

        /// <summary>
        /// Routes by the shape of both names. A directory current user with a basic new user takes
        /// the LDAP-to-basic path, and two basic users take the basic path. Any case where the new
        /// user is a directory name returns OperationInvalid without contacting the unit. For
        /// example, "CORP\op" to "admin2" takes the first branch, and null names count as basic.
        /// </summary>
        public async Task<Garvevik.Types.Result> ChangeDevicePasswordAsync(
           string uuid,
           UnitUri uri,
           string currentUser,
           string currentPassword,
           string newUser,
           string newPassword,
           CancellationToken cancellationToken)
        {
            bool bIsCurrentADUser = IsDomainUser(currentUser);
            bool bIsNewADUser = IsDomainUser(newUser);

            if ((bIsCurrentADUser == true) && (bIsNewADUser == false))
            {
                return (await ChangeDeviceLdapToBasicPasswordAsync(uuid, uri, currentUser, currentPassword,
                                                                   newUser, newPassword, cancellationToken)
                    .ConfigureAwait(false));
            }
            else if ((bIsCurrentADUser == false) && (bIsNewADUser == false))
            {
                return (await ChangeDeviceBasicAuthPasswordAsync(uuid, uri, currentUser, currentPassword,
                                                                 newUser, newPassword, cancellationToken)
                    .ConfigureAwait(false));
            }
            else
            {
                // Covers a new user containing a backslash or '@', whatever the current user is.
                return new Garvevik.Types.Result(Garvevik.Types.ResultValue.OperationInvalid, Garvevik.Types.ResultSource.Encoder);
            }
        }

        /// <summary>
        /// Sends the bind user and password with the current credentials and then switches the unit
        /// to ldap_auth. It returns Success when both posts complete, and OperationFailed when
        /// either throws.
        /// </summary>
        public async Task<Garvevik.Types.Result> SetLdapSimple(
           string uuid,
           UnitUri uri,
           string currentUser,
           string currentPassword,
           string bind_user,
           string bind_password,
           CancellationToken cancellationToken)
        {
            using (ILifetimeScope scope = IoCContainer.Instance.BeginLifetimeScope())
            {
                try
                {
                    IRestWebServiceClient client =
                        scope.Resolve<IRestWebServiceClient>(
                            new NamedParameter("urn", UnitURN.ZenreRaEn),
                            new NamedParameter("uri", new UnitUri(uri.Primary.AbsoluteUri, 8443)));

                    client.UserName = currentUser;
                    client.Password = currentPassword;
                    client.Token = string.Empty;

                    // The bind credentials are posted before the method switch; if this post
                    // throws, the unit is not switched to ldap_auth.
                    var result = await client.PostAsync<Zenrera.Types.Result>(
                        new Zenrera.WebServiceModel.Shared.SetLdapSimpleRequest
                        {
                            bind_user = bind_user,
                            bind_password = bind_password,
                        },
                     cancellationToken)
                    .ConfigureAwait(false);

                    var response_authentication = await client.PostAsync<Zenrera.Types.Result>(
                        new Zenrera.WebServiceModel.SetAuthenticationMethodRequest
                        {
                            auth_method = "ldap_auth",
                        },
                     cancellationToken)
                    .ConfigureAwait(false);


                    return new Garvevik.Types.Result(Garvevik.Types.ResultValue.Success, Garvevik.Types.ResultSource.Encoder);
                }
                catch (Exception e)
                {
                    var deviceSuffix = $"device {uuid ?? UnknownUuid} at {uri?.Primary?.Host ?? UnknownUri}";
                    Log.ErrorFormat($"{Log.GetCallSite(nameof(SetLdapSimple))}:" +
                        $" Unable to set LDAP on device  the {deviceSuffix}", e);
                    // The second error line adds bind_user to the device text but not the bind
                    // password.
                    Log.ErrorFormat($"{Log.GetCallSite(nameof(SetLdapSimple))}:" +
                        $" Unable to set LDAP on device params:  {deviceSuffix} {bind_user} \n");
                }
            }
            return new Garvevik.Types.Result(Garvevik.Types.ResultValue.OperationFailed, Garvevik.Types.ResultSource.Encoder);
        }

        /// <summary>
        /// Asks the unit to test a full LDAP configuration with the given bind credentials,
        /// authenticating with the current credentials. It returns true when the post completes
        /// without throwing, since the returned Result is not examined, and false for any
        /// exception.
        /// </summary>
        private async Task<bool> TestLdapCredentials(
            string uuid,
            UnitUri uri,
            string currentUser,
            string currentPassword,
            string host,
            int port,
            string base_dn,
            string user_filter,
            string bind_user,
            string bind_password,
            bool secure,
            CancellationToken cancellationToken)
        {
            using (ILifetimeScope scope = IoCContainer.Instance.BeginLifetimeScope())
            {
                try
                {
                    IRestWebServiceClient client =
                        scope.Resolve<IRestWebServiceClient>(
                            new NamedParameter("urn", UnitURN.ZenreRaEn),
                            new NamedParameter("uri", new UnitUri(uri.Primary.AbsoluteUri, 8443)));

                    client.UserName = currentUser;
                    client.Password = currentPassword;
                    client.Token = string.Empty;

                    var result = await client.PostAsync<Zenrera.Types.Result>(
                        new Zenrera.WebServiceModel.Shared.GetLdapTestCredentialsRequest
                        {
                            host = host,
                            port = port,
                            base_dn = base_dn,
                            bind_user = bind_user,
                            bind_password = bind_password,
                            secure = secure,
                            user_filter = user_filter,
                        },
                     cancellationToken)
                    .ConfigureAwait(false);

                    return true;
                }
                catch (Exception e)
                {
                    var deviceSuffix = $"device {uuid ?? UnknownUuid} at {uri?.Primary?.Host ?? UnknownUri}";
                    Log.ErrorFormat($"{Log.GetCallSite(nameof(TestLdapCredentials))}: Unable to validate " +
                        $" ldap credentials on device  the {deviceSuffix}", e);
                    return false;
                }
            }
        }

        /// <summary>
        /// Reads the unit's LDAP configuration without setting any credentials or token, so the
        /// request goes with whatever the resolved client carries; any exception is logged and
        /// returns null.
        /// </summary>
        private async Task<Zenrera.Types.Ldap> GetLdap(string uuid, UnitUri uri, CancellationToken cancellationToken)
        {
            using (ILifetimeScope scope = IoCContainer.Instance.BeginLifetimeScope())
            {
                try
                {
                    IRestWebServiceClient client =
                        scope.Resolve<IRestWebServiceClient>(
                            new NamedParameter("urn", UnitURN.ZenreRaEn),
                            new NamedParameter("uri", new UnitUri(uri.Primary.AbsoluteUri, 8443)));

                    var response = await client.GetAsync<Zenrera.Types.Ldap>(
                        new Zenrera.WebServiceModel.GetLdapRequest(),
                     cancellationToken)
                    .ConfigureAwait(false);

                    return response;
                }
                catch (Exception e)
                {
                    var deviceSuffix = $"device {uuid ?? UnknownUuid} at {uri?.Primary?.Host ?? UnknownUri}";
                    Log.ErrorFormat($"{Log.GetCallSite(nameof(GetLdap))}: Unable to get LDAP on device " +
                        $" the {deviceSuffix}", e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Reads the unit's active authentication method with the resolved client's own
        /// credentials; any exception is logged and returns null.
        /// </summary>
        private async Task<Zenrera.Types.AuthenticationMethod> GetAuthenticationMethod(string uuid, UnitUri uri, CancellationToken cancellationToken)
        {
            using (ILifetimeScope scope = IoCContainer.Instance.BeginLifetimeScope())
            {
                try
                {
                    IRestWebServiceClient client =
                        scope.Resolve<IRestWebServiceClient>(
                            new NamedParameter("urn", UnitURN.ZenreRaEn),
                            new NamedParameter("uri", new UnitUri(uri.Primary.AbsoluteUri, 8443)));

                    var response = await client.GetAsync<Zenrera.Types.AuthenticationMethod>(
                        new Zenrera.WebServiceModel.GetAuthenticationMethodRequest(),
                     cancellationToken)
                    .ConfigureAwait(false);

                    return response;
                }
                catch (Exception e)
                {
                    var deviceSuffix = $"device {uuid ?? UnknownUuid} at {uri?.Primary?.Host ?? UnknownUri}";
                    Log.ErrorFormat($"{Log.GetCallSite(nameof(GetAuthenticationMethod))}:" +
                        $" Unable to get authentication method on device  the {deviceSuffix}", e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Maps the flag to the method name (true gives "basic_auth", false gives "ldap_auth") and
        /// posts it without setting credentials on the client. It returns true when the post
        /// completes, and false for any exception.
        /// </summary>
        public async Task<bool> SetAuthenticationMethod(string uuid, UnitUri uri, bool bSetBasicAuthentication, CancellationToken cancellationToken)
        {
            using (ILifetimeScope scope = IoCContainer.Instance.BeginLifetimeScope())
            {
                try
                {
                    IRestWebServiceClient client =
                        scope.Resolve<IRestWebServiceClient>(
                            new NamedParameter("urn", UnitURN.ZenreRaEn),
                            new NamedParameter("uri", new UnitUri(uri.Primary.AbsoluteUri, 8443)));

                    var response = await client.PostAsync<Zenrera.Types.Result>(
                        new Zenrera.WebServiceModel.SetAuthenticationMethodRequest
                        {
                            auth_method = (bSetBasicAuthentication == true) ? "basic_auth" : "ldap_auth",
                        },
                     cancellationToken)
                    .ConfigureAwait(false);

                    return true;
                }
                catch (Exception e)
                {
                    var deviceSuffix = $"device {uuid ?? UnknownUuid} at {uri?.Primary?.Host ?? UnknownUri}";
                    Log.ErrorFormat($"{Log.GetCallSite(nameof(SetAuthenticationMethod))}:" +
                        $" Unable to get authentication method on device  the {deviceSuffix}", e);
                    return false;
                }
            }
        }

        /// <summary>
        /// Grants privileges to a directory user only when the unit is currently in ldap_auth mode
        /// and its stored LDAP configuration validates the user's own credentials. Every other
        /// outcome, including a thrown exception, which is logged as a warning, returns null.
        /// </summary>
        private async Task<ZenreRaUserPrivileges> GetUserPrivilegesLdapAuthenticationAsync(
            string uuid,
            UnitUri uri,
            string userName,
            string password,
            CancellationToken cancellationToken)
        {
            using (ILifetimeScope scope = IoCContainer.Instance.BeginLifetimeScope())
            {
                IRestWebServiceClient client =
                    scope.Resolve<IRestWebServiceClient>(
                        new NamedParameter("urn", UnitURN.ZenreRaEn),
                        new NamedParameter("uri", new UnitUri(uri.Primary.AbsoluteUri, 8443)));

                try
                {
                    var authenticationMethod = await GetAuthenticationMethod(uuid, uri, cancellationToken).ConfigureAwait(false);


                    // The method name is compared case-insensitively; a null reply or any other
                    // method ends the check with null.
                    if (authenticationMethod != null && authenticationMethod.Auth_method.Equals("ldap_auth", StringComparison.OrdinalIgnoreCase))
                    {
                        var Ldap = await GetLdap(uuid, uri, cancellationToken).ConfigureAwait(false);

                        if (Ldap != null)
                        {
                            // The user's credentials serve both as the client login and as the
                            // bind credentials, and userName keeps its domain part here.
                            var userInfo = await TestLdapCredentials(uuid,
                                    uri,
                                    userName,
                                    password,
                                    Ldap.Host,
                                    Ldap.Port,
                                    Ldap.Base_dn,
                                    Ldap.User_filter,
                                    userName,
                                    password,
                                    Ldap.Secure,
                                    cancellationToken).ConfigureAwait(false);

                            if (userInfo)
                            {
                                ZenreRaUserPrivileges privilege = new ZenreRaUserPrivileges();
                                Credentials credentials = new Credentials { UserName = userName, Password = password };
                                // The second argument is false, the same value the basic path uses
                                // when the user's own credentials are accepted.
                                privilege.UpdatePrivilege(true, false, credentials);
                                return privilege;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Warn($"{Log.GetCallSite(nameof(GetUserPrivilegesLdapAuthenticationAsync))}: Got Exception {ex}", nameof(GetUserPrivilegesLdapAuthenticationAsync));
                }
            }
            return null;
        }

        /// <summary>
        /// Tries three credential sets in order and returns privileges for the first one the unit
        /// accepts: the caller's credentials, then DefaultUserName/DefaultPassword, then the fixed
        /// pair also used by the device-info fallback. Any exception is logged as a warning, and
        /// null is returned when all three fail.
        /// </summary>
        private async Task<ZenreRaUserPrivileges> GetUserPrivilegesBasicAuthenticationAsync(
             string uuid,
             UnitUri uri,
             string userName,
             string password,
             CancellationToken cancellationToken)
        {
            using (ILifetimeScope scope = IoCContainer.Instance.BeginLifetimeScope())
            {
                IRestWebServiceClient client =
                    scope.Resolve<IRestWebServiceClient>(
                        new NamedParameter("urn", UnitURN.ZenreRaEn),
                        new NamedParameter("uri", new UnitUri(uri.Primary.AbsoluteUri, 8443)));

                try
                {
                    bool isDefautAdmin = false;
                    // GetSystemUserIdAsync turns refusals and web failures into null, so a failure
                    // here moves on to the next attempt instead of ending the method.
                    var confirmUserInfo1 = await GetSystemUserIdAsync(uuid,
                        uri,
                        cancellationToken,
                        new Credentials { UserName = userName, Password = password }).ConfigureAwait(false);

                    //1
                    if (confirmUserInfo1 != null)
                    {
                        ZenreRaUserPrivileges privilege = new ZenreRaUserPrivileges();
                        // The reply already carries the submitted credentials, written back by
                        // GetSystemUserIdAsync.
                        Credentials credentials = new Credentials { UserName = confirmUserInfo1.User, Password = confirmUserInfo1.Password };
                        privilege.UpdatePrivilege(true, isDefautAdmin, credentials);
                        return privilege;
                    }
                    //2
                    var confirmDefaultUser = await GetSystemUserIdAsync(uuid,
                        uri,
                        cancellationToken,
                        new Credentials { UserName = DefaultUserName, Password = DefaultPassword }).ConfigureAwait(false);

                    // Set before the second result is tested, so privileges from either
                    // default-account attempt are flagged true.
                    isDefautAdmin = true;

                    if (confirmDefaultUser != null)
                    {
                        ZenreRaUserPrivileges privilege = new ZenreRaUserPrivileges();
                        Credentials credentials = new Credentials { UserName = confirmDefaultUser.User, Password = confirmDefaultUser.Password };
                        privilege.UpdatePrivilege(true, isDefautAdmin, credentials);
                        return privilege;
                    }

                    // The third attempt calls the client directly rather than through
                    // GetSystemUserIdAsync, so its web failures reach the catch below and return
                    // null after a warning.
                    client.UserName = "admin";
                    client.Password = "admin";
                    //3
                    var confirmDefaultUser2 = await client.GetAsync<Zenrera.Types.UserInfo>(
                        new Zenrera.WebServiceModel.GetUserInfoRequest(),
                        cancellationToken)
                        .ConfigureAwait(false);

                    if (confirmDefaultUser2 != null)
                    {
                        ZenreRaUserPrivileges privilege = new ZenreRaUserPrivileges();
                        // Credentials come from the client, because this reply does not have them
                        // written back into it.
                        Credentials credentials = new Credentials { UserName = client.UserName, Password = client.Password };

                        privilege.UpdatePrivilege(true, isDefautAdmin, credentials);
                        return privilege;
                    }
                }
                catch (Exception ex)
                {
                    Log.Warn($"{Log.GetCallSite(nameof(GetUserPrivilegesBasicAuthenticationAsync))}: Got Exception {ex}", nameof(GetUserPrivilegesBasicAuthenticationAsync));
                }
                // Reached when all three attempts returned null, or after a logged exception.
                return null;
            }
        }

        #endregion
    }
}
