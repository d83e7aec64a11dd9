/*
 * Exposes the device through ServiceStack web service endpoints. Read requests return context
 * data, defaults, and module or stream information. Write requests are forwarded to a remote
 * device object, and the response carries its result. Context, settings and module reads come from
 * the DeviceContextHelper singleton, which is also updated with any settings data a write returns.
 * Most remote operations share one pattern: confirm remoting is initialised with EnsureInitDone,
 * call RemoteDevice, map known exception types to result codes, and on any other exception reset
 * remoting, wait 500 ms and try exactly once more. Three write handlers (settings, input gain,
 * output volume) finish by calling the context Get handler, so the client receives the updated
 * context in the same response.
 */
using System;
using System.Linq;
using System.Threading;
using ServiceStack;
using ServiceStack.Auth;

using Utilities.Device.Core;
using SV2.Types;
using SV2.WebServiceModel;
using SV2.WebServiceModel.Private;

using Log = Utilities.Device.Core.LoggerExt;

namespace SV2.Device.ServiceInterface.Core
{
    /// <summary>
    /// The Service base class supplies the request, session and response plumbing. CompressResponse
    /// has ServiceStack compress each response when the client accepts compression. ServiceStack
    /// picks each handler by the HTTP verb in the method name and by the request DTO type it takes.
    /// </summary>
    [CompressResponse]public class DeviceServices : Service
    {
        /// <summary>
        /// One static logger shared by all handlers. It wraps the NLog logger for this class in the
        /// project's logger type, which is called with a message and optionally the exception.
        /// </summary>
        private static readonly Log Log = new Log(NLog.LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Builds a full context snapshot from the helper. Each section getter receives the
        /// request's boot mark and the mark the caller last saw for that section. It reports the
        /// section's current mark through its out parameter, and those marks are copied into
        /// General under the same names the ContextRequest uses.
        /// </summary>
        public object Get(ContextRequest request)
        {
            // Console output goes to standard output, separate from the NLog-based Log field the
            // remote handlers use.
            Console.WriteLine("Inside get function");
            var deviceCtxResponse = new ContextResponse();
            var context = new SV2.Types.Context();
            long infoMark;
            context.Info = DeviceContextHelper.Instance.GetInformation(request.BootMark, request.InfoMark, out infoMark);
            long settingsMark;
            context.Settings = DeviceContextHelper.Instance.GetSettings(request.BootMark, request.SettingsMark, out settingsMark);
            long dynamicSettingsMark;
            context.DynamicSettings = DeviceContextHelper.Instance.GetDynamicSettings(request.BootMark, request.DynamicSettingsMark, out dynamicSettingsMark);
            long statisticsMark;
            context.Statistics = DeviceContextHelper.Instance.GetStatistics(request.BootMark, request.StatisticsMark, out statisticsMark);
            long logMark;
            context.Log = DeviceContextHelper.Instance.GetLog(request.BootMark, request.LogMark, out logMark);
            // The marks are copied only after every getter has run, because each one is known only
            // from that getter's out parameter.
            context.General.InfoMark = infoMark;
            context.General.SettingsMark = settingsMark;
            context.General.DynamicSettingsMark = dynamicSettingsMark;
            context.General.StatisticsMark = statisticsMark;
            // The boot and user-account marks are read directly from the helper, not from a
            // getter's out value, and GeneralMark is always written as 0.
            context.General.BootMark = DeviceContextHelper.Instance.BootMark;
            context.General.GeneralMark = 0;
            context.General.UserAccountMark = DeviceContextHelper.Instance.UserAccountMark;
            context.General.LogMark = logMark;
            context.General.UtcTime = new SystemTime(DateTime.UtcNow);
            Console.WriteLine("General utc time : " + context.General.UtcTime?.ToString());
            // This is the local time zone's offset at the current moment, so daylight saving is
            // included. For example, a zone at UTC+1 with summer time in effect gives +02:00.
            context.General.UtcOffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
            deviceCtxResponse.Context = context;
            Console.WriteLine("Response.Context : " + deviceCtxResponse.Context?.ToString());
            Console.WriteLine("END OF GET FUNCTION");
            return deviceCtxResponse;
        }

        /// <summary>
        /// Reads the friendly name from the helper's settings, passing 0 for both the boot and
        /// settings marks and discarding the returned mark. Result is a default-constructed Result,
        /// set without any further check.
        /// </summary>
        public FriendlyNameRequestResponse Get(GetFriendlyNameRequest request)
        {
            var response = new FriendlyNameRequestResponse();
            long settingsMark;
            var settings = DeviceContextHelper.Instance.GetSettings(0, 0, out settingsMark);
            response.FriendlyName = settings.FriendlyName;
            response.Result = new Result();
            return response;
        }
        /// <summary>
        /// Returns the helper's default settings object directly as the response body, with no
        /// wrapper and no result code.
        /// </summary>
        public object Get(GetDefaultSettingsRequest request)
        {
            return DeviceContextHelper.Instance.DefaultSettings;
        }

        public object Get(GetDefaultDynamicSettingsRequest request)
        {
            return DeviceContextHelper.Instance.DefaultDynamicSettings;
        }

        /// <summary>
        /// Combines both default sets in one response, reading each from the helper separately.
        /// </summary>
        public object Get(GetDefaultRequest request)
        {
            return new GetDefaultResponse()
            {
                Settings = DeviceContextHelper.Instance.DefaultSettings,
                DynamicSettings = DeviceContextHelper.Instance.DefaultDynamicSettings
            };
        }

        /// <summary>
        /// Requires an authenticated session with the CanApply permission. Forwards the new
        /// settings to the remote device, along with the caller's user name and remote IP. No
        /// specific exception type is caught here, so any exception takes the reset-and-retry path.
        /// After two failures the result is an Error_InternalRemoting aggregate carrying the
        /// exception text.
        /// </summary>
        [Authenticate]
        [RequiredPermission("CanApply")]
        public object Put(SetSettingsRequest request)
        {
            var response = new SetSettingsRequestResponse();
            // Each general exception flips retry, so the loop makes at most two attempts. Trace:
            // attempt 1 throws, retry becomes true, and the handler sleeps 500 ms. If attempt 2
            // succeeds, retry becomes false and the response is returned. If attempt 2 throws as
            // well, retry flips back to false and the error result is stored.
            bool retry = false;
            do
            {
                try
                {
                    if (!SV2.Device.Remoting.Utils.Core.WebServiceUtils.EnsureInitDone())
                    {
                        Log.Error("EnsureInitDone() failed while handling SetSettingsRequest.");
                        // An initialisation failure ends the handler without a retry. The response
                        // then carries only this result and no Context.
                        response.Result = new AggregateResult(ResultValue.Error_InternalRemoting, "SetSettingsRequest");
                    }
                    else
                    {
                        // The session is read only after the Authenticate and permission filters
                        // have passed, so the user name belongs to the authenticated caller.
                        var userSession = SessionAs<AuthUserSession>();
                        var result = SV2.Device.Remoting.Utils.Core.WebServiceUtils.RemoteDevice.SetSettings(
                            request.Settings, request.ExtraData, userSession.UserName, Request.RemoteIp);
                        // Item1 of the remote pair becomes the response result. Item2 is settings
                        // data for the helper and may be null.
                        response.Result = result.Item1;
                        if (result.Item2 != null)
                        {
                            // The helper is updated before the context is rebuilt, because the Get
                            // below reads from the same helper and so picks up the newly stored
                            // settings.
                            DeviceContextHelper.Instance.UpdateSettingsData(result.Item2);
                        }
                        Console.WriteLine("Get function is called from Put function");
                        // Calls the context handler in-process with a fresh ContextRequest whose
                        // marks are left at their defaults. The returned object is cast, and only
                        // its Context is kept.
                        var contextResponse = (ContextResponse)Get(new ContextRequest());
                        response.Context = contextResponse.Context;
                    }
                    retry = false;
                }
                catch (Exception e)
                {
                    Log.Error("Remoting exception occured while handling SetSettingsRequest", e);
                    // Remoting is reset before the retry, so the second attempt runs
                    // EnsureInitDone against the reset state.
                    SV2.Device.Remoting.Utils.Core.WebServiceUtils.ResetRemoting();
                    retry = !retry;
                    if (retry)
                    {
                        Thread.Sleep(500);
                    }
                    else
                    {
                        Log.Error("Second time a remoting exception occurs - aborting SetSettingsRequest!", e);
                        // On the second failure the full exception text goes into the result
                        // returned to the client, as well as into the log.
                        response.Result = new AggregateResult(ResultValue.Error_InternalRemoting, "SetSettingsRequest", e.ToString());
                    }
                }
            } while (retry);
            return response;
        }

        /// <summary>
        /// Sets the clock locally through DeviceTime rather than through the remote device, and
        /// never calls EnsureInitDone. InvalidOperationException maps to Error_TimeValueOutOfRange
        /// and ExternalProcessException to Error_Generic, neither retried. Any other exception
        /// resets remoting and retries once.
        /// </summary>
        [Authenticate]
        [RequiredPermission("CanApply")]
        public object Put(TimeRequest request)
        {
            // Every path that leaves the loop overwrites this Error_Generic value, so it is never
            // the one returned.
            Result result = new Result(ResultValue.Error_Generic,"TimeRequest");
            bool retry = false;
            do
            {
                try
                {
                    Utilities.Device.Core.DeviceTime.SetTime(request.Time);
                    result = new Result(ResultValue.Success,"TimeRequest");
                    retry = false;
                }
                catch (System.InvalidOperationException e)
                {
                    // Not retried: a remoting failure before it may have left retry set.
                    retry = false;
                    result = new Result(ResultValue.Error_TimeValueOutOfRange,"TimeRequest", e.ToString());
                }
                catch (ExternalProcessException e)
                {
                    retry = false;
                    result = new Result(ResultValue.Error_Generic,"TimeRequest", e.ToString());
                }
                catch (Exception e)
                {
                    // Remoting is reset here even though this handler's own call goes through
                    // DeviceTime.
                    Log.Error("Remoting exception occured while handling TimeRequest", e);
                    SV2.Device.Remoting.Utils.Core.WebServiceUtils.ResetRemoting();
                    retry = !retry;
                    if (retry)
                    {
                        Thread.Sleep(500);
                    }
                    else
                    {
                        Log.Error("Second time a remoting exception occurs - aborting TimeRequest!", e);
                        result = new Result(ResultValue.Error_InternalRemoting,"TimeRequest", e.ToString());
                    }
                }
            } while (retry);
            return result;
        }

        /// <summary>
        /// Forwards a gain change for one input port. The remote call returns a triple: the result,
        /// the gain now in effect, and dynamic settings data. When that data is present it is
        /// written to the helper before the updated context is fetched.
        /// </summary>
        [Authenticate]
        [RequiredPermission("CanApply")]
        public object Put(SetInputGainRequest request)
        {
            var response = new SetInputGainResponse();
            // Every path that leaves the loop overwrites this initial Error_Generic value,
            // including the EnsureInitDone failure branch.
            var result = new Result(ResultValue.Error_Generic, "SetInputGainRequest");
            bool retry = false;
            do
            {
                try
                {
                    if (!SV2.Device.Remoting.Utils.Core.WebServiceUtils.EnsureInitDone())
                    {
                        Log.Error("EnsureInitDone() failed while handling SetInputGainRequest.");
                        result = new Result(ResultValue.Error_InternalRemoting, "SetInputGainRequest");
                    }
                    else
                    {
                        var resultTuple = SV2.Device.Remoting.Utils.Core.WebServiceUtils.RemoteDevice.SetInputGain(
                            request.PortIndex,
                            request.Gain);
                        result = resultTuple.Item1;
                        // PortIndex is echoed from the request, but Gain comes from the remote
                        // result rather than from the requested value.
                        response.PortIndex = request.PortIndex;
                        response.Gain = resultTuple.Item2;
                        if (resultTuple.Item3 != null)
                        {
                            // Updating the helper first lets the context built just below include
                            // the new dynamic settings.
                            DeviceContextHelper.Instance.UpdateDynamicSettingsData(resultTuple.Item3);
                        }
                        Console.WriteLine("Get function is called from DeviceService function");
                        var contextResponse = (ContextResponse)Get(new ContextRequest());
                        // Context is set only when this branch runs to completion. On the
                        // init-failure branch, or when an exception escapes before this line, it
                        // stays unset.
                        response.Context = contextResponse.Context;
                    }
                    retry = false;
                }
                catch (System.InvalidOperationException e)
                {
                    retry = false;
                    // InvalidOperationException and ExternalProcessException end the loop at once,
                    // even on the second attempt after an earlier remoting failure.
                    result = new Result(ResultValue.Error_SetValueOutOfRange,
                        "SetInputGainRequest", e.ToString());
                }
                catch (ExternalProcessException e)
                {
                    retry = false;
                    result = new Result(ResultValue.Error_Generic,
                        "SetInputGainRequest", e.ToString());
                }
                catch (Exception e)
                {
                    Log.Error("Remoting exception occured while handling SetInputGainRequest", e);
                    SV2.Device.Remoting.Utils.Core.WebServiceUtils.ResetRemoting();
                    retry = !retry;
                    if (retry)
                    {
                        Thread.Sleep(500);
                    }
                    else
                    {
                        Log.Error("Second time a remoting exception occurs - aborting SetInputGainRequest!", e);
                        result = new Result(ResultValue.Error_InternalRemoting,
                            "SetInputGainRequest", e.ToString());
                    }
                }
            } while (retry);
            response.Result = result;
            return response;
        }

        /// <summary>
        /// Same flow as the input gain handler, but it reports the mute state returned by the
        /// remote call and attaches no context. Its final remoting failure is reported as an
        /// AggregateResult held in the Result-typed variable.
        /// </summary>
        [Authenticate]
        [RequiredPermission("CanApply")]
        public object Put(SetInputMuteRequest request)
        {
            var response = new SetInputMuteResponse();
            var result = new Result(ResultValue.Error_Generic, "SetInputMuteRequest");
            bool retry = false;
            do
            {
                try
                {
                    if (!SV2.Device.Remoting.Utils.Core.WebServiceUtils.EnsureInitDone())
                    {
                        Log.Error("EnsureInitDone() failed while handling SetInputMuteRequest.");
                        result = new Result(ResultValue.Error_InternalRemoting, "SetInputMuteRequest");
                    }
                    else
                    {
                        var resultTuple = SV2.Device.Remoting.Utils.Core.WebServiceUtils.RemoteDevice.SetInputMute(
                            request.PortIndex,
                            request.Mute);
                        result = resultTuple.Item1;
                        response.PortIndex = request.PortIndex;
                        response.Mute = resultTuple.Item2;
                        // Item3 carries dynamic settings data; when it is null, nothing is written
                        // to the helper.
                        if (resultTuple.Item3 != null)
                        {
                            DeviceContextHelper.Instance.UpdateDynamicSettingsData(resultTuple.Item3);
                        }
                    }
                    retry = false;
                }
                catch (System.InvalidOperationException e)
                {
                    retry = false;
                    result = new Result(ResultValue.Error_SetValueOutOfRange,
                        "SetInputMuteRequest", e.ToString());
                }
                catch (ExternalProcessException e)
                {
                    retry = false;
                    result = new Result(ResultValue.Error_Generic,
                        "SetInputMuteRequest", e.ToString());
                }
                catch (Exception e)
                {
                    Log.Error("Remoting exception occured while handling SetInputMuteRequest", e);
                    SV2.Device.Remoting.Utils.Core.WebServiceUtils.ResetRemoting();
                    retry = !retry;
                    if (retry)
                    {
                        Thread.Sleep(500);
                    }
                    else
                    {
                        Log.Error("Second time a remoting exception occurs - aborting SetInputMuteRequest!", e);
                        result = new AggregateResult(ResultValue.Error_InternalRemoting,
                            "SetInputMuteRequest", e.ToString());
                    }
                }
            } while (retry);
            response.Result = result;
            return response;
        }

        /// <summary>
        /// Forwards an output volume change. The response carries the echoed port, the volume
        /// returned by the remote call, and, on success, a freshly built context read after the
        /// helper has taken any dynamic settings data.
        /// </summary>
        [Authenticate]
        [RequiredPermission("CanApply")]
        public object Put(SetOutputVolumeRequest request)
        {
            var response = new SetOutputVolumeResponse();
            var result = new Result(ResultValue.Error_Generic, "SetOutputVolumeRequest");
            bool retry = false;
            do
            {
                try
                {
                    if (!SV2.Device.Remoting.Utils.Core.WebServiceUtils.EnsureInitDone())
                    {
                        Log.Error("EnsureInitDone() failed while handling SetOutputVolumeRequest.");
                        result = new Result(ResultValue.Error_InternalRemoting, "SetOutputVolumeRequest");
                    }
                    else
                    {
                        var resultTuple = SV2.Device.Remoting.Utils.Core.WebServiceUtils.RemoteDevice.SetOutputVolume(
                            request.PortIndex,
                            request.Volume);
                        result = resultTuple.Item1;
                        response.PortIndex = request.PortIndex;
                        // Volume is taken from the remote result, not from the request.
                        response.Volume = resultTuple.Item2;
                        if (resultTuple.Item3 != null)
                        {
                            DeviceContextHelper.Instance.UpdateDynamicSettingsData(resultTuple.Item3);
                        }
                        Console.WriteLine("Get function is called from second put function");
                        var contextResponse = (ContextResponse)Get(new ContextRequest());
                        response.Context = contextResponse.Context;

                    }
                    retry = false;
                }
                catch (System.InvalidOperationException e)
                {
                    retry = false;
                    result = new Result(ResultValue.Error_SetValueOutOfRange, "SetOutputVolumeRequest", e.ToString());
                }
                catch (ExternalProcessException e)
                {
                    retry = false;
                    result = new Result(ResultValue.Error_Generic, "SetOutputVolumeRequest", e.ToString());
                }
                catch (Exception e)
                {
                    Log.Error("Remoting exception occured while handling SetOutputVolumeRequest", e);
                    SV2.Device.Remoting.Utils.Core.WebServiceUtils.ResetRemoting();
                    retry = !retry;
                    if (retry)
                    {
                        Thread.Sleep(500);
                    }
                    else
                    {
                        Log.Error("Second time a remoting exception occurs - aborting SetOutputVolumeRequest!", e);
                        result = new Result(ResultValue.Error_InternalRemoting, "SetOutputVolumeRequest", e.ToString());
                    }
                }
            } while (retry);
            response.Result = result;
            return response;
        }

        /// <summary>
        /// Output counterpart of the input mute handler. It returns the remote result and the
        /// reported mute state, stores any dynamic settings data, and attaches no context.
        /// </summary>
        [Authenticate]
        [RequiredPermission("CanApply")]
        public object Put(SetOutputMuteRequest request)
        {
            var response = new SetOutputMuteResponse();
            var result = new Result(ResultValue.Error_Generic, "SetOutputMuteRequest");
            bool retry = false;
            do
            {
                try
                {
                    if (!SV2.Device.Remoting.Utils.Core.WebServiceUtils.EnsureInitDone())
                    {
                        Log.Error("EnsureInitDone() failed while handling SetOutputMuteRequest.");
                        result = new Result(ResultValue.Error_InternalRemoting, "SetOutputMuteRequest");
                    }
                    else
                    {
                        var resultTuple = SV2.Device.Remoting.Utils.Core.WebServiceUtils.RemoteDevice.SetOutputMute(
                            request.PortIndex,
                            request.Mute);
                        result = resultTuple.Item1;
                        response.PortIndex = request.PortIndex;
                        response.Mute = resultTuple.Item2;
                        // The helper is updated only when the remote call returned dynamic
                        // settings data.
                        if (resultTuple.Item3 != null)
                        {
                            DeviceContextHelper.Instance.UpdateDynamicSettingsData(resultTuple.Item3);
                        }
                    }
                    retry = false;
                }
                catch (System.InvalidOperationException e)
                {
                    retry = false;
                    result = new Result(ResultValue.Error_SetValueOutOfRange,
                        "SetOutputMuteRequest", e.ToString());
                }
                catch (ExternalProcessException e)
                {
                    retry = false;
                    result = new Result(ResultValue.Error_Generic,
                        "SetOutputMuteRequest", e.ToString());
                }
                catch (Exception e)
                {
                    Log.Error("Remoting exception occured while handling SetOutputMuteRequest", e);
                    SV2.Device.Remoting.Utils.Core.WebServiceUtils.ResetRemoting();
                    retry = !retry;
                    if (retry)
                    {
                        Thread.Sleep(500);
                    }
                    else
                    {
                        Log.Error("Second time a remoting exception occurs - aborting SetOutputMuteRequest!", e);
                        result = new Result(ResultValue.Error_InternalRemoting,
                            "SetOutputMuteRequest", e.ToString());
                    }
                }
            } while (retry);
            response.Result = result;
            return response;
        }


        /// <summary>
        /// Sends a user action to one module. UserAction is echoed from the request when the
        /// response is created, so it is present even when the remote call or initialisation fails.
        /// </summary>
        [Authenticate]
        [RequiredPermission("CanApply")]
        public object Put(SetUserActionRequest request)
        {
            var response = new SetUserActionResponse { UserAction = request.UserAction  };
            bool retry = false;
            do
            {
                try
                {
                    if (!SV2.Device.Remoting.Utils.Core.WebServiceUtils.EnsureInitDone())
                    {
                        Log.Error("EnsureInitDone() failed while handling SetUserActionRequest.");
                        response.Result = new Result(ResultValue.Error_InternalRemoting, "SetUserActionRequest");
                    }
                    else
                    {
                        // The remote call's result is used as is, and nothing is stored in the
                        // helper for this action.
                        response.Result = SV2.Device.Remoting.Utils.Core.WebServiceUtils.RemoteDevice.SetUserAction(
                            request.ModuleID,
                            request.UserAction);
                    }
                    retry = false;
                }
                catch (System.InvalidOperationException e)
                {
                    retry = false;
                    response.Result = new Result(ResultValue.Error_SetValueOutOfRange,
                        "SetUserActionRequest", e.ToString());
                }
                catch (ExternalProcessException e)
                {
                    retry = false;
                    response.Result = new Result(ResultValue.Error_Generic,
                        "SetUserActionRequest", e.ToString());
                }
                catch (Exception e)
                {
                    Log.Error("Remoting exception occured while handling SetUserActionRequest", e);
                    SV2.Device.Remoting.Utils.Core.WebServiceUtils.ResetRemoting();
                    retry = !retry;
                    if (retry)
                    {
                        Thread.Sleep(500);
                    }
                    else
                    {
                        Log.Error("Second time a remoting exception occurs - aborting SetUserActionRequest!", e);
                        response.Result = new Result(ResultValue.Error_InternalRemoting,
                            "SetUserActionRequest", e.ToString());
                    }
                }
            } while (retry);
            return response;
        }

        /// <summary>
        /// Uses the same GetUserAction call as the stopped and module-ID handlers, and needs no
        /// authentication or permission.
        /// </summary>
        public object Get(GetUserActionStartedRequest request)
        {
            var response = new GetUserActionStartedResponse();
            bool retry = false;
            do
            {
                try
                {
                    if (!SV2.Device.Remoting.Utils.Core.WebServiceUtils.EnsureInitDone())
                    {
                        Log.Error("EnsureInitDone() failed while handling GetUserActionStartedRequest.");
                        response.Result = new Result(ResultValue.Error_InternalRemoting, "GetUserActionStartedRequest");
                    }
                    else
                    {
                        // Started is true only when the module's current user action is
                        // Start. Any other value, including one read alongside an error
                        // result, gives false.
                        var resultTuple = SV2.Device.Remoting.Utils.Core.WebServiceUtils.RemoteDevice.GetUserAction(
                            request.ModuleID);
                        response.Result = resultTuple.Item1;
                        response.Started = resultTuple.Item2 == UserAction.Start;
                    }
                    retry = false;
                }
                catch (System.InvalidOperationException e)
                {
                    retry = false;
                    response.Result = new Result(ResultValue.Error_SetValueOutOfRange,
                        "GetUserActionStartedRequest", e.ToString());
                }
                catch (ExternalProcessException e)
                {
                    retry = false;
                    response.Result = new Result(ResultValue.Error_Generic,
                        "GetUserActionStartedRequest", e.ToString());
                }
                catch (Exception e)
                {
                    Log.Error("Remoting exception occured while handling GetUserActionStartedRequest", e);
                    SV2.Device.Remoting.Utils.Core.WebServiceUtils.ResetRemoting();
                    retry = !retry;
                    if (retry)
                    {
                        Thread.Sleep(500);
                    }
                    else
                    {
                        Log.Error("Second time a remoting exception occurs - aborting GetUserActionStartedRequest!", e);
                        response.Result = new Result(ResultValue.Error_InternalRemoting,
                            "GetUserActionStartedRequest", e.ToString());
                    }
                }
            } while (retry);
            return response;
        }

        /// <summary>
        /// Mirror of the started check. Both read the module's current action with GetUserAction,
        /// so an action that is neither Start nor Stop gives false in both responses.
        /// </summary>
        public object Get(GetUserActionStoppedRequest request)
        {
            var response = new GetUserActionStoppedResponse();
            bool retry = false;
            do
            {
                try
                {
                    if (!SV2.Device.Remoting.Utils.Core.WebServiceUtils.EnsureInitDone())
                    {
                        Log.Error("EnsureInitDone() failed while handling GetUserActionStoppedRequest.");
                        response.Result = new Result(ResultValue.Error_InternalRemoting, "GetUserActionStoppedRequest");
                    }
                    else
                    {
                        // Stopped is true only when the current user action is Stop.
                        var resultTuple = SV2.Device.Remoting.Utils.Core.WebServiceUtils.RemoteDevice.GetUserAction(
                            request.ModuleID);
                        response.Result = resultTuple.Item1;
                        response.Stopped = resultTuple.Item2 == UserAction.Stop;
                    }
                    retry = false;
                }
                catch (System.InvalidOperationException e)
                {
                    retry = false;
                    response.Result = new Result(ResultValue.Error_SetValueOutOfRange,
                        "GetUserActionStoppedRequest", e.ToString());
                }
                catch (ExternalProcessException e)
                {
                    retry = false;
                    response.Result = new Result(ResultValue.Error_Generic,
                        "GetUserActionStoppedRequest", e.ToString());
                }
                catch (Exception e)
                {
                    Log.Error("Remoting exception occured while handling GetUserActionStoppedRequest", e);
                    SV2.Device.Remoting.Utils.Core.WebServiceUtils.ResetRemoting();
                    retry = !retry;
                    if (retry)
                    {
                        Thread.Sleep(500);
                    }
                    else
                    {
                        Log.Error("Second time a remoting exception occurs - aborting GetUserActionStoppedRequest!", e);
                        response.Result = new Result(ResultValue.Error_InternalRemoting,
                            "GetUserActionStoppedRequest", e.ToString());
                    }
                }
            } while (retry);
            return response;
        }

        /// <summary>
        /// Returns the module's current user action itself, together with the remote result,
        /// instead of reducing it to a flag.
        /// </summary>
        public object Get(GetUserActionModuleIDRequest request)
        {
            var response = new GetUserActionModuleIDResponse();
            bool retry = false;
            do
            {
                try
                {
                    if (!SV2.Device.Remoting.Utils.Core.WebServiceUtils.EnsureInitDone())
                    {
                        Log.Error("EnsureInitDone() failed while handling GetUserActionModuleIDRequest.");
                        response.Result = new Result(ResultValue.Error_InternalRemoting, "GetUserActionModuleIDRequest");
                    }
                    else
                    {
                        var resultTuple = SV2.Device.Remoting.Utils.Core.WebServiceUtils.RemoteDevice.GetUserAction(request.ModuleID);
                        response.Result = resultTuple.Item1;
                        response.UserAction = resultTuple.Item2;
                    }
                    retry = false;
                }
                catch (System.InvalidOperationException e)
                {
                    retry = false;
                    response.Result = new Result(ResultValue.Error_SetValueOutOfRange,
                        "GetUserActionModuleIDRequest", e.ToString());
                }
                catch (ExternalProcessException e)
                {
                    retry = false;
                    response.Result = new Result(ResultValue.Error_Generic,
                        "GetUserActionModuleIDRequest", e.ToString());
                }
                catch (Exception e)
                {
                    Log.Error("Remoting exception occured while handling GetUserActionModuleIDRequest", e);
                    SV2.Device.Remoting.Utils.Core.WebServiceUtils.ResetRemoting();
                    retry = !retry;
                    if (retry)
                    {
                        Thread.Sleep(500);
                    }
                    else
                    {
                        Log.Error("Second time a remoting exception occurs - aborting GetUserActionModuleIDRequest!", e);
                        response.Result = new Result(ResultValue.Error_InternalRemoting,
                            "GetUserActionModuleIDRequest", e.ToString());
                    }
                }
            } while (retry);
            return response;
        }

        /// <summary>
        /// Fetches information on the modules that can be started. Unlike the other remote
        /// handlers, it sets no Result. Every failure, including an EnsureInitDone failure, is only
        /// logged, and the response is returned with StartableModulesInfo left as constructed.
        /// </summary>
        public object Get(GetStartableModulesInfoRequest request)
        {
            var response = new GetStartableModulesInfoResponse();
            bool retry = false;
            do
            {
                try
                {
                    if (!SV2.Device.Remoting.Utils.Core.WebServiceUtils.EnsureInitDone())
                    {
                        Log.Error("EnsureInitDone() failed while handling GetStartableModulesInfoRequest.");
                    }
                    else
                    {
                        response.StartableModulesInfo = SV2.Device.Remoting.Utils.Core.WebServiceUtils.RemoteDevice.GetStartableModulesInfo(
                            );
                    }
                    retry = false;
                }
                catch (System.InvalidOperationException e)
                {
                    // Known exception types are logged rather than mapped to a result code, and
                    // they end the loop at once.
                    retry = false;
                    Log.Error("Invalid Operation Exception occured while handling GetStartableModulesInfoRequest", e);
                }
                catch (ExternalProcessException e)
                {
                    retry = false;
                    Log.Error("External Process Exception occured while handling GetStartableModulesInfoRequest", e);
                }
                catch (Exception e)
                {
                    Log.Error("Remoting exception occured while handling GetStartableModulesInfoRequest", e);
                    SV2.Device.Remoting.Utils.Core.WebServiceUtils.ResetRemoting();
                    retry = !retry;
                    if (retry)
                    {
                        Thread.Sleep(500);
                    }
                    else
                    {
                        // After the second remoting failure the loop ends with nothing set on the
                        // response beyond its constructed state.
                        Log.Error("Second time a remoting exception occurs - aborting GetStartableModulesInfoRequest!", e);
                    }
                }
            } while (retry);
            return response;
        }

        /// <summary>
        /// Lists the pipeline modules from the helper's settings, read with boot and settings marks
        /// of 0, without contacting the remote device.
        /// </summary>
        public object Get(GetModulesRequest request)
        {
            var response = new GetModulesResponse();
            long settingsMark;
            var settings = DeviceContextHelper.Instance.GetSettings(0, 0, out settingsMark);
            response.Modules = settings.Pipeline.Modules;
            return response;
        }

        /// <summary>
        /// Requires only authentication, with no CanApply permission check, and is exposed as a
        /// POST.
        /// </summary>
        [Authenticate]
        public object Post(EjectRequest request)
        {
            var response = new EjectResponse();
            // Stays Error_Generic when EnsureInitDone fails, because that branch logs the failure
            // but assigns no result.
            var result = new Result(ResultValue.Error_Generic, "EjectRequest");
            bool retry = false;
            do
            {
                try
                {
                    if (!SV2.Device.Remoting.Utils.Core.WebServiceUtils.EnsureInitDone())
                    {
                        Log.Error("EnsureInitDone() failed while handling EjectRequest.");
                    }
                    else
                    {
                        // The remote result for the given Id is returned unchanged.
                        result = SV2.Device.Remoting.Utils.Core.WebServiceUtils.RemoteDevice.Eject(request.Id);
                    }
                    retry = false;
                }
                catch (System.InvalidOperationException e)
                {
                    retry = false;
                    result = new Result(ResultValue.Error_SetValueOutOfRange,
                        "EjectRequest", e.ToString());
                }
                catch (ExternalProcessException e)
                {
                    retry = false;
                    result = new Result(ResultValue.Error_Generic,
                        "EjectRequest", e.ToString());
                }
                catch (Exception e)
                {
                    Log.Error("Remoting exception occured while handling EjectRequest", e);
                    SV2.Device.Remoting.Utils.Core.WebServiceUtils.ResetRemoting();
                    retry = !retry;
                    if (retry)
                    {
                        Thread.Sleep(500);
                    }
                    else
                    {
                        Log.Error("Second time a remoting exception occurs - aborting EjectRequest!", e);
                        result = new Result(ResultValue.Error_InternalRemoting,
                            "EjectRequest", e.ToString());
                    }
                }
            } while (retry);
            response.Result = result;
            return response;
        }

        /// <summary>
        /// Unlike the other handlers, an initialisation failure is thrown as an
        /// ApplicationException for the framework to report. The remote call is neither caught nor
        /// retried.
        /// </summary>
        public GetStreamsResponse Get(GetStreamsRequest request)
        {
            if (!SV2.Device.Remoting.Utils.Core.WebServiceUtils.EnsureInitDone())
            {
                throw new ApplicationException("Could not initialize internal remoting.");
            }
            // The remote call returns the global net channel port plus private information for
            // each stream. Each entry is converted with ToDTO, and the results are collected into
            // a list in the same order.
            var streamPrivateInformationList = SV2.Device.Remoting.Utils.Core.WebServiceUtils.RemoteDevice.GetStreamPrivateInformationList();

            return new GetStreamsResponse
                   {
                       GlobalDeviceNetChannelPort = streamPrivateInformationList.GlobalDeviceNetChannelPort,
                       Streams = streamPrivateInformationList.StreamsPrivateInformation
                           .Select(p => p.ToDTO()).ToList()
                   };
        }
    }
}
