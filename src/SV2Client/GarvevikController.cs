using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using ServiceStack;
using ServiceStack.Text;
using SV2Client.Internal;
using Autofac;
using Garvevik.Types;
using Garvevik.WebServiceModel;
using IComponentContext = Autofac.IComponentContext;
using SystemTime = Garvevik.Types.SystemTime;

namespace SV2Client
{
    public sealed class GarvevikController
    {
        #region Fields

        const string FixedUserName = "admin";
        const string UnknownUuid = "Unknown UUID";
        const string UnknownUri  = "Unknown URI";

        static readonly ILogger Log = LoggerManager.GetLogger(typeof(GarvevikController));

        UnitsMonitor unitsMonitor = null;

        #endregion
        #region Constructors

        internal GarvevikController(UnitsMonitor unitsMonitor)
        {
            this.unitsMonitor = unitsMonitor;
            this.Password = string.Empty;
        }

        #endregion

        #region Properties

        /// <summary>
        /// It checks if the password to be used with Garvevik endpoints has been already set.
        /// </summary>
        public bool IsPasswordSet
        {
          get
          {
            return !string.IsNullOrWhiteSpace(this.Password);
          }
        }

        /// <summary>
        /// Password to be used for the Admin account when accessing Garvevik endpoints.
        /// It is required that it is different than null or whitespaces.
        /// </summary>
        internal string Password { private get; set; }

        #endregion

        #region Methods

        #region GetUserPrivilegesAsync

        /// <summary>
        /// This is an async method that asks for Administration privileges on a specific device.
        /// The two most common use cases involved are:
        /// A) If the current access password allows to do any change at all on the device
        /// B) If the current access password does not allow a full control over the device
        /// 
        /// The method always returns an initialized object unless any error occurs during the execution.
        /// In such case null is returned.
        /// </summary>
        /// <param name="uuid"></param>
        /// <param name="uri"></param>
        /// <param name="cancelToken"></param>
        /// <returns></returns>
        public async Task<GarvevikUserPrivileges> GetUserPrivilegesAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
          return await GetUserPrivilegesAsync(uuid, uri, this.Password, cancelToken).ConfigureAwait(false);
        }

        public async Task<GarvevikUserPrivileges> GetUserPrivilegesAsync(string uuid, UnitUri uri, string password, CancellationToken cancelToken)
        {
          using (var scope = IoCContainer.Instance.BeginLifetimeScope())
          {
            // The check is on the password argument, so this overload returns null whenever the
            // password passed in is null or whitespace.
            if (string.IsNullOrWhiteSpace(password))
            {
              return null;
            }

            var client = scope.Resolve<IRestWebServiceClient>(new NamedParameter("urn", UnitURN.Garvevik1), new NamedParameter("uri", uri));
            client.UserName = FixedUserName;
            client.Password = password;

            var request = new GetUserRoleRequest();
            request.Username = FixedUserName;

            try
            {
                // WebServiceException and WebException are caught below, but any other exception,
                // including cancellation, propagates to the caller.
                var response = await client.GetAsync<GetUserRoleRequestResponse>(request, cancelToken, harnessRequest: false).ConfigureAwait(false);
                if (response != null)
                {
                    return new GarvevikUserPrivileges(response.Role == UserRole.Administrator);
                }
            }
            catch (WebServiceException e)
            {
                // 401 comes from a wrong password and 403 from a non-admin password; both are
                // answered as "no admin rights" rather than null, so callers can tell a refusal
                // apart from an unreachable device.
                if (e.StatusCode == 401 || e.StatusCode == 403)
                {
                    return new GarvevikUserPrivileges(false);
                }
            }
            catch (WebException e)
            {
                var httpResponse = e.Response as HttpWebResponse;

                if (httpResponse != null)
                {
                    // HTTPError 401 is the Unauthorized error that can be caused by using the wrong password
                    // HTTPError 403 is the Forbidden error that currently Garvevik raises when passing a non-admin Password
                    if (httpResponse.StatusCode == HttpStatusCode.Unauthorized ||
                        httpResponse.StatusCode == HttpStatusCode.Forbidden)
                    {
                        return new GarvevikUserPrivileges(false);
                    }
                }
            }

            // Reached when the response is null or the failure is not an authorization status;
            // null here means "unknown", not "denied".
            return null;
          }
        }
        #endregion

        #region SetSettingsAsync

        /// <summary>
        /// This is an async method that wraps the underlying web service call to set device settings.
        /// The method always returns an initialized object unless any error occurs during the execution.
        /// In such case null is returned.
        /// 
        /// Note:
        /// The method returns an initialized object even if the function does not success and this can be tested on the returned object itself.
        /// </summary>
        /// <param name="uuid">The Unit UUID.</param>
        /// <param name="uri">The Unit URI.</param>
        /// <param name="settings">The Settings to be applied.</param>
        /// <param name="cancelToken">The cancellation token that allows to abort the execution.</param>
        /// <param name="extraSettingsData">Infoes about the eventual additional data to be included into the request.</param>
        /// <returns>Task representing the asynchronous operation</returns>
        [Obsolete("Use instead the method overload taking a UnitURI in place of a string URI")]
        public async Task<Tuple<ResultCollection, UnitSnapshot>> SetSettingsAsync(string uuid, Uri uri, DeviceSettingsData settings, CancellationToken cancelToken, DeviceSettingsExtraData extraSettingsData = null)
        {
          return await SetSettingsAsync(uuid, new UnitUri(uri), settings, cancelToken, extraSettingsData).ConfigureAwait(false);
        }

        public async Task<Tuple<ResultCollection, UnitSnapshot>> SetSettingsAsync(string uuid, UnitUri uri, DeviceSettingsData settings, CancellationToken cancelToken, DeviceSettingsExtraData extraSettingsData = null)
        {
          // Any settings object that is not DecoderSettingsData is treated as an encoder, so a new
          // settings type lands in the Encoder branch unless this test is extended.
          UnitCapabilities unitCapability = settings is DecoderSettingsData ? UnitCapabilities.CanDecode : UnitCapabilities.CanEncode;

          Log.DebugFormat("{0}{1}[Unit-control]{1}{2}{1}Sending context",
                          Log.GetCallSite("SetSettingsAsync"),
                          Log.Separator,
                          uuid);

          using (var scope = IoCContainer.Instance.BeginLifetimeScope())
          {
            var client = scope.Resolve<IRestWebServiceClient>(new NamedParameter("urn", UnitURN.Garvevik1), new NamedParameter("uri", uri));
            client.UserName = FixedUserName;
            client.Password = this.Password;

            Log.DebugFormat("{0}{1}[Unit-control]{1}{2}{1}Calling PutAsync",
                            Log.GetCallSite("SetSettingsAsync"),
                            Log.Separator,
                            uuid);

            var request = new SetSettingsRequest
                          {
                            
                            UnitSettings = settings,
                            ExtraData = extraSettingsData
                          };

            // Exceptions from PutAsync are not caught here and reach the caller.
            var response = await client.PutAsync<SetSettingsRequestResponse>(request, cancelToken, null, harnessRequest : false).ConfigureAwait(false);

            Tuple<ResultCollection, UnitSnapshot> result;

            if (response != null)
            {
              if (response.Results.IsSuccessPresent())
              {
                if (response.ContextData != null)
                {
                  //
                  // We'll fake the snnaphot to be returned in order to prevent the application flickering when applying settings
                  // in particular when the settings result doesn't contain all the informations
                  //
                  var snapshot = await unitsMonitor.NotifySettingsAppliedAsync(uuid, uri, response.ContextData).ConfigureAwait(false);
                  if (snapshot != null)
                  {
                    result = new Tuple<ResultCollection, UnitSnapshot>(response.Results, snapshot.AsUnitSnapshot());
                  }
                  else
                  {
                    // The snapshot is built locally and marked Responsive from the settings
                    // response alone, with the returned ContextData and empty strings for the
                    // remaining text fields.
                    var editableSnapshot = new EditableUnitSnapshot(UnitURN.Garvevik1,
                                                                    uuid,
                                                                    false,
                                                                    uri,
                                                                    UnitResponsiveness.Responsive,
                                                                    null,
                                                                    unitCapability,
                                                                    response.ContextData,
                                                                    null,
                                                                    string.Empty,
                                                                    string.Empty);
                    result = new Tuple<ResultCollection, UnitSnapshot>(response.Results, editableSnapshot.AsUnitSnapshot());
                  }
                }
                else
                {
                  Log.DebugFormat("{0}{1}[Unit-control]{1}{2}{1}PutAsync completed with a null Context",
                                  Log.GetCallSite("SetSettingsAsync"),
                                  Log.Separator,
                                  uuid);

                  // Success without ContextData still yields a snapshot, so callers on the success
                  // path always receive a non-null snapshot.
                  var editableSnapshot = new EditableUnitSnapshot(UnitURN.Garvevik1,
                                                                  uuid,
                                                                  false,
                                                                  uri,
                                                                  UnitResponsiveness.Responsive,
                                                                  null,
                                                                  unitCapability,
                                                                  null,
                                                                  null,
                                                                  string.Empty,
                                                                  string.Empty);
                  result = new Tuple<ResultCollection, UnitSnapshot>(response.Results, editableSnapshot.AsUnitSnapshot());
                }
              }
              else
              {
                Log.DebugFormat("{0}{1}[Unit-control]{1}{2}{1}PutAsync completed with failure {3}",
                                Log.GetCallSite("SetSettingsAsync"),
                                Log.Separator,
                                uuid,
                                response.Results);

                // A failed result carries the results but no snapshot; callers must check the
                // results before using Item2.
                result = new Tuple<ResultCollection, UnitSnapshot>(response.Results, null);
              }
            }
            else
            {
              Log.DebugFormat("{0}{1}[Unit-control]{1}{2}{1}PutAsync completed with a null response",
                              Log.GetCallSite("SetSettingsAsync"),
                              Log.Separator,
                              uuid);

              // Both items are null only when the device returned no response; callers should test
              // Item1 for null before reading it.
              result = new Tuple<ResultCollection, UnitSnapshot>(null, null);
            }

            Log.DebugFormat("{0}{1}[Unit-control]{1}{2}{1}PutAsync completed",
                            Log.GetCallSite("SetSettingsAsync"),
                            Log.Separator,
                            uuid);

            return result;
          }
        }

        #endregion

        #region GetDefaultSettingsAsync

        /// <summary>
        /// This is an async method that wraps the underlying web service call to get current device settings.
        /// The method returns with a null DeviceSettingData if any issue occurs during the request execution.
        /// </summary>
        /// <param name="uuid">The Unit UUID.</param>
        /// <param name="uri">The Unit URI.</param>
        /// <param name="cancelToken">The cancellation token that allows to abort the execution.</param>
        /// <returns>Task representing the asynchronous operation</returns>
        public async Task<DeviceSettingsData> GetDefaultSettingsAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
          Log.DebugFormat("{0}{1}[Unit-control]{1}{2}{1}Getting the default settings",
                          Log.GetCallSite("GetDefaultSettingsAsync"),
                          Log.Separator,
                          uuid);

          using (var scope = IoCContainer.Instance.BeginLifetimeScope())
          {
            var client = scope.Resolve<IRestWebServiceClient>(new NamedParameter("urn", UnitURN.Garvevik1), new NamedParameter("uri", uri));
            client.UserName = FixedUserName;
            client.Password = this.Password;

            Log.DebugFormat("{0}{1}[Unit-control]{1}{2}{1}Calling GetAsync",
                            Log.GetCallSite("GetDefaultSettingsAsync"),
                            Log.Separator,
                            uuid);

            try
            {
              var response = await client.GetAsync<GetDeviceSettingsRequestResponse>(new GetDefaultSettingsRequest(), cancelToken, null, harnessRequest : false).ConfigureAwait(false);

              Log.DebugFormat("{0}{1}[Unit-control]{1}{2}{1}GetAsync completed",
                              Log.GetCallSite("GetDefaultSettingsAsync"),
                              Log.Separator,
                              uuid);

              // A null response would throw here; that NullReferenceException is not one of the
              // filtered exception types, so it propagates.
              return response.Settings;
            }
            catch (Exception e) when (e is WebServiceException || e is WebException)
            {
              var deviceSuffix = $"device {uuid ?? UnknownUuid} at {uri?.Primary?.Host ?? UnknownUri}";
              var authErrorMsg = $"User wasn't granted permission to do this operation on {deviceSuffix}.";

              var webServiceEx = e as WebServiceException;
              if (webServiceEx != null && IsAuthorizationError((HttpStatusCode)webServiceEx.StatusCode))
              {
                return null;
              }
              var webEx = e as WebException;
              if (webEx?.Response is HttpWebResponse httpResponse && IsAuthorizationError(httpResponse.StatusCode))
              {
                return null;
              }

              // Authorization failures return early with their own warning, so this warning is
              // written only for other web failures.
              Log.Warn($"{Log.GetCallSite("GetDefaultSettingsAsync")}: Unable to contact the {deviceSuffix}", e);

              return null;

              // A local function, so it can reuse authErrorMsg and log the refusal once before the
              // caller returns null.
              bool IsAuthorizationError(HttpStatusCode statusCode)
              { 
                // HTTPError 401 is the Unauthorized error that can be caused by using the wrong password.
                // HTTPError 403 is the Forbidden error that currently Garvevik raises when passing a non-admin password.
                // In either case the request is reported as refused.

                var isDenied = statusCode == HttpStatusCode.Unauthorized || statusCode == HttpStatusCode.Forbidden;
                if (isDenied) 
                  Log.Warn($"GetDefaultSettingsAsync: {authErrorMsg}");

                return isDenied;
              }
            }
          }
        }

        #endregion

        #region RebootAsync

        /// <summary>
        /// This is an async method that wraps the underlying web service call  to reboot the device.
        /// The method always returns an initialized object unless any error occurs during the execution.
        /// In such case null is returned.
        ///
        /// Note:
        /// The method returns an initialized object even if the function does not success and this can be tested on the returned object itself.
        /// </summary>
        /// <param name="uuid">The Unit UUID.</param>
        /// <param name="uri">The Unit URI.</param>
        /// <param name="cancelToken">The cancellation token that allows to abort the execution.</param>
        /// <returns>Task representing the asynchronous operation</returns>
        public async Task<Result> RebootAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
          Log.DebugFormat("{0}{1}[Unit-control]{1}{2}{1}Rebooting the unit",
                          Log.GetCallSite("RebootAsync"),
                          Log.Separator,
                          uuid);

          using (var scope = IoCContainer.Instance.BeginLifetimeScope())
          {
            var client = scope.Resolve<IRestWebServiceClient>(new NamedParameter("urn", UnitURN.Garvevik1), new NamedParameter("uri", uri));
            client.UserName = FixedUserName;
            client.Password = this.Password;

            Log.DebugFormat("{0}{1}[Unit-control]{1}{2}{1}Calling PostAsync",
                            Log.GetCallSite("RebootAsync"),
                            Log.Separator,
                            uuid);

            try
            {
              var response = await client.PostAsync<Result>(new CommandReboot(), cancelToken, null, harnessRequest : false).ConfigureAwait(false);

              Log.DebugFormat("{0}{1}[Unit-control]{1}{2}{1}PostAsync completed",
                              Log.GetCallSite("RebootAsync"),
                              Log.Separator,
                              uuid);

              return response;
            }
            catch (Exception)
            {
              // Every failure, including cancellation, is folded into a WebServiceCallFailed
              // result, so this method reports errors through the result instead of throwing.
              // uri.Primary is dereferenced here, so a null uri throws from inside the handler.
              return new Result(ResultValue.WebServiceCallFailed, ResultSource.Reboot, string.Format("Unable to contact the device {0} at {1}", uuid, uri.Primary.Host));
            }
          }
        }

        /// <summary>
        /// This is an async method that sends a "Wake on LAN" magic packet to a specific Garvevik Unit.
        /// </summary>
        /// <param name="physicalAddress">The Physical Address of the device (as MAC address)</param>
        /// <param name="uri">URI of the device</param>
        /// <param name="uuid">UUID of the device</param>
        /// <returns></returns>
        public async Task ForceRebootAsync(string physicalAddress, UnitUri uri, string uuid)
        {
          if (string.IsNullOrWhiteSpace(physicalAddress)) throw new ArgumentException("Physical Address must be specified", nameof(physicalAddress));
          if (uri == null) throw new ArgumentException("URI must be specified", nameof(uri));
          if (string.IsNullOrWhiteSpace(uuid)) throw new ArgumentException("UUID must be specified", nameof(uuid));

          Log.DebugFormat("{0}{1}[Unit-control]{1}{2}{1}Force rebooting the unit",
                          Log.GetCallSite("ForceRebootAsync"),
                          Log.Separator,
                          uuid);

          // PhysicalAddress.Parse and IPAddress.Parse throw on malformed input; the host must be a
          // literal IP address, not a host name.
          var macAddress = PhysicalAddress.Parse(physicalAddress);
          var destinationIP = IPAddress.Parse(uri.Primary.Host);
          // This only sends a wake packet and does not authenticate, so neither the password nor a
          // cancellation token is used.
          await UnitWakeOnLAN.WakeUpAsync(macAddress, destinationIP, false);

        }

        #endregion

        #region ChangeDevicePasswordAsync

        public async Task<Result> SetFirstDevicePassword(string uuid, UnitUri uri, string newPassword, CancellationToken cancellationToken)
        {
          // The first password is set by authenticating with the factory password.
          return await ChangeDevicePasswordAsync(uuid, uri, "<DEFAULT_DEVICE_PASSWORD>", newPassword, cancellationToken).ConfigureAwait(false);
        }

        public async Task<Result> ChangeDevicePasswordAsync(string uuid, UnitUri uri, string newPassword, CancellationToken cancellationToken)
        {
          return await ChangeDevicePasswordAsync(uuid, uri, this.Password, newPassword, cancellationToken).ConfigureAwait(false);
        }

        public async Task<Result> ChangeDevicePasswordAsync(string uuid, UnitUri uri, string currentPassword, string newPassword, CancellationToken cancellationToken)
        {
          using (var scope = IoCContainer.Instance.BeginLifetimeScope())
          {
              var client = scope.Resolve<IRestWebServiceClient>(new NamedParameter("urn", UnitURN.Garvevik1), new NamedParameter("uri", uri));
              client.UserName = FixedUserName;
              client.Password = currentPassword;

              var request = new SetUserAccessCodeRequest();
              request.Username = FixedUserName;
              // Joining a single string gives the string back unchanged, so the access code is
              // newPassword as given.
              request.AccessCode = string.Join(string.Empty, newPassword);
              Log.DebugFormat("{0}{1}[Unit-control]{1}{2}{1}Calling PatchAsync",
                            Log.GetCallSite("ChangeDevicePasswordAsync"),
                            Log.Separator,
                            uuid);

              // A null result would throw at the IsSuccess check below; exceptions from PatchAsync
              // are not caught.
              var result = await client.PatchAsync<Result>(request, cancellationToken, null, harnessRequest: false).ConfigureAwait(false);

              Log.DebugFormat("{0}{1}[Unit-control]{1}{2}{1}PatchAsync completed",
                              Log.GetCallSite("ChangeDevicePasswordAsync"),
                              Log.Separator,
                              uuid);

              // In case the result is failure then we report it upwards.
              if (!result.IsSuccess)
              {
                Log.WarnFormat("{0}{1}[Unit-control]{1}{2}{1} PATCH SetUserAccessCode to <{2}> failed: {3}.",
                                Log.GetCallSite("ChangeDevicePasswordAsync"),
                                Log.Separator,
                                uuid,
                                result);
              }

              return result;
            }
        }

        #endregion

        #region BeginFileUploadAsync

        /// <summary>
        /// This is an async method that wraps the underlying web service call to begin a file upload.
        /// The method always returns an initialized object unless any error occurs during the execution.
        /// In such case null is returned.
        ///
        /// Note:
        /// The method returns an initialized object even if the function does not success and this can be tested on the returned object itself.
        /// </summary>
        /// <param name="uuid">The Unit UUID.</param>
        /// <param name="uri">The URI.</param>
        /// <param name="cancelToken">The cancellation token that allows to abort the execution.</param>
        /// <returns>Task representing the asynchronous operation</returns>
        public async Task<Tuple<ResultCollection, string>> BeginFileUploadAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
          Tuple<ResultCollection, string> result = null;

          Log.DebugFormat("{0}{1}[Unit-control]{1}{2}{1}Begin file upload",
                            Log.GetCallSite("BeginFileUploadAsync"),
                            Log.Separator,
                            uuid);

          BeginFileUploadResponse beginUploadResponse = new BeginFileUploadResponse();

          using (var scope = IoCContainer.Instance.BeginLifetimeScope())
          {
            var client = scope.Resolve<IRestWebServiceClient>(new NamedParameter("urn", UnitURN.Garvevik1), new NamedParameter("uri", uri));
            client.UserName = FixedUserName;
            client.Password = this.Password;

            Log.DebugFormat("{0}{1}[Unit-control]{1}{2}{1}Calling PostAsync",
                Log.GetCallSite("BeginFileUploadAsync"),
                Log.Separator,
                uuid);

            // Exceptions from PostAsync propagate; a null response would throw at the Results
            // check below.
            beginUploadResponse = await client.PostAsync<BeginFileUploadResponse>(new BeginFileUpload(), cancelToken, null, harnessRequest : false).ConfigureAwait(false);

            Log.DebugFormat("{0}{1}[Unit-control]{1}{2}{1}PostAsync completed",
                Log.GetCallSite("BeginFileUploadAsync"),
                Log.Separator,
                uuid);
          }

          // When the device returns no results the method returns null rather than a tuple with an
          // empty collection.
          if (beginUploadResponse.Results != null)
          {
              result = new Tuple<ResultCollection, string>(beginUploadResponse.Results, beginUploadResponse.SessionKey);
          }

          return result;
        }

        #endregion

        #region EndFileUploadAsync

        /// <summary>
        /// This is an async method that wraps the underlying web service call to end a file upload.
        /// The method always returns an initialized object unless any error occurs during the execution.
        /// In such case null is returned.
        ///
        /// Note:
        /// The method returns an initialized object even if the function does not success and this can be tested on the returned object itself.
        /// </summary>
        /// <param name="uuid">The Unit UUID.</param>
        /// <param name="uri">The Unit URI.</param>
        /// <param name="sessionKey">The session key.</param>
        /// <param name="cancelToken">The cancellation token that allows to abort the execution.</param>
        /// <returns>Task representing the asynchronous operation</returns>
        public async Task<ResultCollection> EndFileUploadAsync(string uuid, UnitUri uri, string sessionKey, CancellationToken cancelToken)
        {
          var results = new ResultCollection();

          Log.DebugFormat("{0}{1}[Unit-control]{1}{2}{1}End file upload",
                            Log.GetCallSite("EndFileUploadAsync"),
                            Log.Separator,
                            uuid);

          using (var scope = IoCContainer.Instance.BeginLifetimeScope())
          {
            var client = scope.Resolve<IRestWebServiceClient>(new NamedParameter("urn", UnitURN.Garvevik1), new NamedParameter("uri", uri));
            client.UserName = FixedUserName;
            client.Password = this.Password;

            // When no session key is given, no request is sent and an empty collection comes back.
            if (!string.IsNullOrEmpty(sessionKey))
            {
              try
              {
                Log.DebugFormat("[DevCallTrace] SN<{0}> POST EndFileUpload called.", uuid);

              // Although the file upload seems to pass ok already, it is better to check the upload
              // result and assert it's successful. Keep in mind that this operation might take a while.
              var endUploadResponse = await client.PostAsync<EndFileUploadResponse>(new EndFileUpload
              {
                SessionKey = sessionKey
              }, cancelToken, null, harnessRequest : false).ConfigureAwait(false);
              
              Log.DebugFormat("[DevCallTrace] SN<{0}> POST EndFileUpload returned.", uuid);
              
              // AddRange receives the results as returned, with no null check.
              results.AddRange(endUploadResponse.Results);

              // - After having completed a file upload we need to refresh the current snapshot; however, since not all EndFileUploadResponses 
              // are containing the ContextData, we have to to be content to be notified with a NewSnapshot instead.
              // - In case the result is failure then we report it upwards.
              if (results.IsCompleteSuccess() && endUploadResponse.ContextData != null)
              {
                await unitsMonitor.NotifySettingsAppliedAsync(uuid, uri, endUploadResponse.ContextData).ConfigureAwait(false);
              }
            }
            catch (Exception)
            {
            }
          }
        }

        return results;
      }

    #endregion

    #region DeleteFailsafeFilesAsync

    /// <summary>
    /// This is an async method that wraps the underlying web service call to delete the failsafe file.
    /// The method always returns an initialized object unless any error occurs during the execution.
    /// In such case null is returned.
    ///
    /// Note:
    /// The method returns an initialized object even if the function does not success and this can be tested on the returned object itself.
    /// </summary>
    /// <param name="uuid">The Unit UUID.</param>
    /// <param name="uri">The URI.</param>
    /// <param name="cancelToken">The cancellation token that allows to abort the execution.</param>
    /// <returns>Task representing the asynchronous operation</returns>
    public async Task<ResultCollection> DeleteFailsafeFilesAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
    {
      var results = new ResultCollection();

      Log.DebugFormat("{0}{1}[Unit-control]{1}{2}{1}Deleting failsafe file",
                        Log.GetCallSite("DeleteFailsafeFilesAsync"),
                        Log.Separator,
                        uuid);

      using (var scope = IoCContainer.Instance.BeginLifetimeScope())
      {
        var client = scope.Resolve<IRestWebServiceClient>(new NamedParameter("urn", UnitURN.Garvevik1), new NamedParameter("uri", uri));
        client.UserName = FixedUserName;
        client.Password = this.Password;

        Log.DebugFormat("{0}{1}[Unit-control]{1}{2}{1}Calling PostAsync",
            Log.GetCallSite("DeleteFailsafeFilesAsync"),
            Log.Separator,
            uuid);

        // The logs around this call say PostAsync, but the request is sent with DeleteAsync.
        var deleteResponse = await client.DeleteAsync<DeleteFilesResponse>(new DeleteFiles(), cancelToken, null, harnessRequest : false).ConfigureAwait(false);

        Log.DebugFormat("{0}{1}[Unit-control]{1}{2}{1}PostAsync completed",
            Log.GetCallSite("DeleteFailsafeFilesAsync"),
            Log.Separator,
            uuid);

        // A null Results is skipped so the collection stays empty, which makes the success check
        // below false.
        if (deleteResponse.Results != null)
        {
          results.AddRange(deleteResponse.Results);
        }

        if (results.IsCompleteSuccess() && deleteResponse.ContextData != null)
        {
          await unitsMonitor.NotifySettingsAppliedAsync(uuid, uri, deleteResponse.ContextData).ConfigureAwait(false);
        }
      }

      return results;
    }

    #endregion

    #region SetCurrentDateTimeToDeviceAsync

    public async Task<Result> SetCurrentDateTimeToDeviceAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
    {
      using (var scope = IoCContainer.Instance.BeginLifetimeScope())
      {
        var client = scope.Resolve<IRestWebServiceClient>(new NamedParameter("urn", UnitURN.Garvevik1), new NamedParameter("uri", uri));
        client.UserName = FixedUserName;
        client.Password = this.Password;

        Log.DebugFormat("{0}{1}[Unit-control]{1}{2}{1}PUT TimeRequest called",
          Log.GetCallSite("SetCurrentDateTimeToDeviceAsync"),
          Log.Separator,
          uuid);

        // DateTime.Now sends the local time of this machine, not UTC.
        TimeRequest timeRequest = new TimeRequest(new SystemTime(DateTime.Now));

        var result = await client.PutAsync<Result>(timeRequest, cancelToken, null, harnessRequest: false).ConfigureAwait(false);

        Log.DebugFormat("{0}{1}[Unit-control]{1}{2}{1}PUT TimeRequest returned",
          Log.GetCallSite("SetCurrentDateTimeToDeviceAsync"),
          Log.Separator,
          uuid);

        return result;
      }
    }

    public async Task<Result> SetUserDefinedDateTimeAsync(string uuid, UnitUri uri, SystemTime time, CancellationToken cancelToken)
    {        using (var scope = IoCContainer.Instance.BeginLifetimeScope())
      {
        var client = scope.Resolve<IRestWebServiceClient>(new NamedParameter("urn", UnitURN.Garvevik1), new NamedParameter("uri", uri));
        client.UserName = FixedUserName;
        client.Password = this.Password;

        Log.DebugFormat("{0}{1}[Unit-control]{1}{2}{1}PUT TimeRequest called",
          Log.GetCallSite("SetUserDefinedDateTimeAsync"),
          Log.Separator,
          uuid);

        TimeRequest timeRequest = new TimeRequest(time);

        var result = await client.PutAsync<Result>(timeRequest, cancelToken, null, harnessRequest: false).ConfigureAwait(false);

        Log.DebugFormat("{0}{1}[Unit-control]{1}{2}{1}PUT TimeRequest returned",
          Log.GetCallSite("SetUserDefinedDateTimeAsync"),
          Log.Separator,
          uuid);

        return result;
      }
    }

    #endregion

    #endregion
  }
}
