/*
 * Reads privileges and default settings from SV2 encoders, using credentials the library sets.
 * Both public calls go through SendRequestAsync, which resolves a REST client for the SV2 URN and
 * address in a new IoC scope, puts the current credentials on it and issues a GET. Web and
 * cancellation failures are logged as warnings and become null. The exception is a refused
 * sign-in, which gives privileges with nothing granted.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using ServiceStack;
using SV2.Types;
using SV2Client.Internal;

namespace SV2Client
{
    /// <summary>
    /// The controller of SV2 encoders: signs in with the application's SV2 credentials, reads the
    /// signed-in user's privileges and the unit's default settings.
    /// </summary>
    public sealed class SV2Controller
    {
        private static readonly ILogger Log = LoggerManager.GetLogger(typeof(SV2Controller));
        private readonly UnitsMonitor unitsMonitor;

        internal SV2Controller(UnitsMonitor unitsMonitor)
        {
            this.unitsMonitor = unitsMonitor;
            // Empty strings rather than null, so AreCredentialsSet stays false until both are
            // filled in.
            Credentials = new Credentials { UserName = string.Empty, Password = string.Empty };
        }

        /// <summary>
        /// Both the user name and the password are set (not blank).
        /// </summary>
        public bool AreCredentialsSet
        {
            // Whitespace-only values count as unset, so GetUserPrivilegesAsync returns null
            // without contacting the unit.
            get { return Credentials != null && !string.IsNullOrWhiteSpace(Credentials.UserName) && !string.IsNullOrWhiteSpace(Credentials.Password); }
        }

        /// <summary>
        /// The setter is internal and the getter private: other code can replace the credentials
        /// but cannot read them back.
        /// </summary>
        internal Credentials Credentials { private get; set; }

        internal string Password
        {
            set
            {
                // With Credentials null, the password is dropped without notice, so Credentials
                // must be set first.
                if (Credentials != null)
                {
                    Credentials.Password = value;
                }
            }
        }

        /// <summary>
        /// The privileges of the signed-in user on the unit: those of the session its sign-in
        /// service answers, none (not authorized) when it refuses the credentials, null without
        /// credentials or an answer.
        /// </summary>
        public async Task<SV2UserPrivileges> GetUserPrivilegesAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            // Captured before the await so that the returned user name is the one current when the
            // call began; SendRequestAsync reads the property again on its own.
            var credentials = Credentials;
            if (!AreCredentialsSet)
            {
                return null;
            }
            try
            {
                var response = await SendRequestAsync(new Authenticate(), uri, cancelToken).ConfigureAwait(false);
                // Only values that are defined names of UserPermissions are kept, so an unknown
                // value is skipped instead of making Enum.Parse throw. Example: two values, one of
                // them undefined, give a one-item list. A null Permissions list stays null, and
                // SV2UserPrivileges counts that as zero permissions.
                return response == null ? null : new SV2UserPrivileges(new User
                {
                    Name = credentials.UserName,
                    Permissions = response.Permissions?.Where(p => Enum.IsDefined(typeof(UserPermissions), p)).Select(Enum.Parse<UserPermissions>).ToList()
                });
            }
            catch (WebServiceException e) when (e.StatusCode == 401 || e.StatusCode == 403)
            {
                // Reached only for 401 and 403. The empty SV2UserPrivileges is unauthorized with
                // every right false, so callers can tell a refusal from null.
                Log.WarnFormat("{0}{1}[Unit-control]{1}{2}{1}Credentials refused: {3}", Log.GetCallSite(nameof(GetUserPrivilegesAsync)), Log.Separator, uuid, e.ErrorMessage);
                return new SV2UserPrivileges();
            }
            catch (Exception e) when (e is WebServiceException || e is WebException || e is OperationCanceledException)
            {
                // Any other web error, including a timeout WebException or a cancellation by the
                // caller, ends as null; exceptions of other types propagate.
                Log.WarnFormat("{0}{1}[Unit-control]{1}{2}{1}No privileges: {3}", Log.GetCallSite(nameof(GetUserPrivilegesAsync)), Log.Separator, uuid, e.Message);
                return null;
            }
        }

        /// <summary>
        /// The unit's factory-default settings; null when it does not give them.
        /// </summary>
        public async Task<Settings> GetDefaultSettingsAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            try
            {
                var settings = await SendRequestAsync(new SV2.WebServiceModel.GetDefaultSettingsRequest(), uri, cancelToken).ConfigureAwait(false);
                // UnfreezeFromSerialization is called only when both the settings and their
                // Pipeline are present.
                settings?.Pipeline?.UnfreezeFromSerialization();
                return settings;
            }
            catch (Exception e) when (e is WebServiceException || e is WebException || e is OperationCanceledException)
            {
                Log.WarnFormat("{0}{1}[Unit-control]{1}{2}{1}No default settings: {3}", Log.GetCallSite(nameof(GetDefaultSettingsAsync)), Log.Separator, uuid, e.Message);
                return null;
            }
        }

        private async Task<TResponse> SendRequestAsync<TResponse>(IReturn<TResponse> request, UnitUri uri, CancellationToken cancelToken)
        {
            // The scope is disposed after the awaited GET, so the resolved client serves exactly
            // one request.
            using (var scope = IoCContainer.Instance.BeginLifetimeScope())
            {
                var client = scope.Resolve<IRestWebServiceClient>(new NamedParameter("urn", UnitURN.SV2), new NamedParameter("uri", uri));
                // Credentials are read on every call, so changes apply to the next request; null
                // Credentials send a null user name and password.
                client.UserName = Credentials?.UserName;
                client.Password = Credentials?.Password;
                return await client.GetAsync(request, cancelToken).ConfigureAwait(false);
            }
        }
    }
}
