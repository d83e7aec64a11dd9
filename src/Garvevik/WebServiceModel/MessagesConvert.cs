/*
 * Declares the ServiceStack request and response messages of the device web API: most request
 * classes bind a URL path and HTTP verb through a Route attribute and name their reply type
 * through IReturn. Replies are either a bare Result or a response class that carries a payload
 * with a Result, DeviceResult, ResultCollection or ResponseStatus. Every class here is also a
 * protobuf-net contract, so on the wire the numbered ProtoMember tags, not the property names,
 * identify each field. The upload messages form a sequence: BeginFileUpload hands out a SessionKey
 * and upload folder, and EndFileUpload sends that key back in its path.
 */
using System.Collections.Generic;
using Garvevik.Types;
using ProtoBuf;
using ServiceStack;

namespace Garvevik.WebServiceModel
{
    /// <summary>
    /// Tags 1 to 5 fix the wire identity of the five marks; renumbering or reusing a tag would make
    /// an older peer read a value into the wrong property.
    /// </summary>
    [ProtoContract]
    [Route("/api/context", HttpMethods.Get)]
    public class ContextRequest : IReturn<ContextRequestResponse>
    {
        /// <summary>
        /// Zero is already the default for long, so a request built with new ContextRequest() sends
        /// zero for every mark either way.
        /// </summary>
        public ContextRequest()
        {
            InfoMark = 0;
            SettingsMark = 0;
            StatisticsMark = 0;
            BootMark = 0;
            GeneralMark = 0;
        }

        [ProtoMember(1)]
        public long InfoMark { get; set; }
        [ProtoMember(2)]
        public long SettingsMark { get; set; }
        [ProtoMember(3)]
        public long StatisticsMark { get; set; }
        [ProtoMember(4)]
        public long BootMark { get; set; }
        [ProtoMember(5)]
        public long GeneralMark { get; set; }
    }

    [ProtoContract]
    public class ContextRequestResponse
    {
        [ProtoMember(1)]
        public ContextData ContextData { get; set; }
        [ProtoMember(2)]
        public Result Result { get; set; }
    }

    /// <summary>
    /// Although this is a GET, the request still declares analog and HDMI AudioOutData fields, and
    /// the response returns data for both outputs together with a Result.
    /// </summary>
    [ProtoContract]
    [Route("/api/context/settings/audio_out", HttpMethods.Get)]
    public class AudioOutRequest : IReturn<AudioOutRequestResponse>
    {
        [ProtoMember(1)]
        public AudioOutData AnalogAudioOut { get; set; }
        [ProtoMember(2)]
        public AudioOutData HdmiAudioOut { get; set; }
    }

    [ProtoContract]
    public class AudioOutRequestResponse
    {
        [ProtoMember(1)]
        public AudioOutData AnalogAudioOut { get; set; }
        [ProtoMember(2)]
        public AudioOutData HdmiAudioOut { get; set; }
        [ProtoMember(3)]
        public Result Result { get; set; }
    }

    /// <summary>
    /// Narrows the audio request to the analog output at a sub-path; the response adds
    /// ServiceStack's ResponseStatus, where error details can be carried, beside the domain Result.
    /// </summary>
    [ProtoContract]
    [Route("/api/context/settings/audio_out/analog", HttpMethods.Get)]
    public class AnalogAudioOutRequest : IReturn<AnalogAudioOutRequestResponse>
    {
        [ProtoMember(1)]
        public AudioOutData AudioOut { get; set; }

    }

    [ProtoContract]
    public class AnalogAudioOutRequestResponse
    {
        [ProtoMember(1)]
        public ResponseStatus ResponseStatus { get; set; }
        [ProtoMember(2)]
        public Result Result { get; set; }
        [ProtoMember(3)]
        public AudioOutData AudioOut { get; set; }
    }


    /// <summary>
    /// Carries no fields: the route alone selects the operation, and the reply holds the
    /// PartitionSelect plus a Result.
    /// </summary>
    [ProtoContract]
    [Route("/api/context/settings/boot_partition_select", HttpMethods.Get)]
    public class GetBootPartitionRequest : IReturn<BootPartitionRequestResponse> { }

    [ProtoContract]
    public class BootPartitionRequestResponse
    {
        [ProtoMember(1)]
        public PartitionSelect Partition { get; set; }
        [ProtoMember(2)]
        public Result Result { get; set; }
    }

    /// <summary>
    /// Reboot, start and stop all reply with a bare Result rather than a response wrapper; only
    /// reboot declares a route in this file, as a POST.
    /// </summary>
    [ProtoContract]
    [Route("/api/command/reboot", HttpMethods.Post)]
    public class CommandReboot : IReturn<Result> { }

    [ProtoContract]
    public class CommandStart : IReturn<Result> { }

    [ProtoContract]
    public class CommandStop : IReturn<Result> { }

    /// <summary>
    /// Username, AccessCode and Role travel in the POST body, and the reply is a bare Result.
    /// </summary>
    [ProtoContract]
    [Route("/api/users", HttpMethods.Post)]
    public class AddUserRequest : IReturn<Result>
    {
        [ProtoMember(1)]
        public string Username { get; set; }

        [ProtoMember(2)]
        public string AccessCode { get; set; }

        [ProtoMember(3)]
        public UserRole Role { get; set; }
    }

    /// <summary>
    /// Shares the /api/users path with AddUserRequest and is told apart only by the GET verb; its
    /// reply is a plain dictionary from string keys to UserRole with no Result field.
    /// </summary>
    [ProtoContract]
    [Route("/api/users", HttpMethods.Get)]
    public class GetAllUsersRequest : IReturn<Dictionary<string, UserRole>>
    { }

    /// <summary>
    /// The {Username} placeholder in the route fills the Username property from the URL path, so
    /// the DELETE needs no body.
    /// </summary>
    [ProtoContract]
    [Route("/api/users/{Username}", HttpMethods.Delete)]
    public class DeleteUserRequest : IReturn<Result>
    {
        [ProtoMember(1)]
        public string Username { get; set; }
    }

    /// <summary>
    /// Pairs ServiceStack's ResponseStatus with the domain Result; FriendlyNameRequestResponse
    /// below has the same shape plus the name itself.
    /// </summary>
    [ProtoContract]
    public class AccessCodeRequestResponse
    {
        [ProtoMember(1)]
        public ResponseStatus ResponseStatus { get; set; }
        [ProtoMember(2)]
        public Result Result { get; set; }
    }

    [ProtoContract]
    public class FriendlyNameRequestResponse
    {
        [ProtoMember(1)]
        public ResponseStatus ResponseStatus { get; set; }
        [ProtoMember(2)]
        public Result Result { get; set; }
        [ProtoMember(3)]
        public string FriendlyName { get; set; }
    }

    /// <summary>
    /// Opens an upload session; the reply supplies the SessionKey that EndFileUpload must later put
    /// in its path.
    /// </summary>
    [ProtoContract]
    [Route("/api/upload/begin", HttpMethods.Post)]
    public class BeginFileUpload : IReturn<BeginFileUploadResponse>
    { }

    [ProtoContract]
    public class BeginFileUploadResponse
    {
        /// <summary>
        /// Creating the collection up front lets code append results without a null check on a
        /// newly built response.
        /// </summary>
        public BeginFileUploadResponse()
        {
            Results = new ResultCollection();
        }

        [ProtoMember(1)]
        public string SessionKey { get; set; }
        [ProtoMember(2)]
        public string UploadFolder { get; set; }
        [ProtoMember(3)]
        public ResultCollection Results { get; set; }
    }


    /// <summary>
    /// Closes the session that BeginFileUpload opened; {SessionKey} in the route fills SessionKey,
    /// and the reply carries ContextData together with a ResultCollection.
    /// </summary>
    [ProtoContract]
    [Route("/api/upload/end/{SessionKey}", HttpMethods.Post)]
    public class EndFileUpload : IReturn<EndFileUploadResponse>
    {
        [ProtoMember(1)]
        public string SessionKey { get; set; }
    }

    [ProtoContract]
    public class EndFileUploadResponse
    {
        public EndFileUploadResponse()
        {
            Results = new ResultCollection();
        }

        [ProtoMember(1)]
        public ContextData ContextData { get; set; }
        [ProtoMember(2)]
        public ResultCollection Results { get; set; }
    }

    [ProtoContract]
    [Route("/api/upload/{FileName}", HttpMethods.Delete)]
    public class DeleteFile : IReturn<DeleteFileResponse>
    {
        /// <summary>
        /// Filled from the {FileName} segment of the DELETE path.
        /// </summary>
        public string FileName { get; set; }
    }

    [ProtoContract]
    public class DeleteFileResponse
    {
        [ProtoMember(1)]
        public ContextData ContextData { get; set; }
        [ProtoMember(2)]
        public ResultCollection Results { get; set; }
    }
    /// <summary>
    /// Uses a fixed path with no parameters; the reply pairs ContextData with a ResultCollection
    /// that its constructor creates empty.
    /// </summary>
    [ProtoContract]
    [Route("/api/upload/files", HttpMethods.Delete)]
    public class DeleteFiles : IReturn<DeleteFilesResponse>
    { }

    [ProtoContract]
    public class DeleteFilesResponse
    {
        public DeleteFilesResponse()
        {
            Results = new ResultCollection();
        }

        [ProtoMember(1)]
        public ContextData ContextData { get; set; }
        [ProtoMember(2)]
        public ResultCollection Results { get; set; }
    }


    /// <summary>
    /// The encoder and decoder read messages from here on reply with a payload plus a DeviceResult,
    /// not the Result used by the context and user messages.
    /// </summary>
    [ProtoContract]
    [Route("/api/context/settings/encoder/capture", HttpMethods.Get)]
    public class GetCapture : IReturn<GetCaptureResponse>
    { }

    [ProtoContract]
    public class GetCaptureResponse
    {
        [ProtoMember(1)]
        public CaptureData Data { get; set; }
        [ProtoMember(2)]
        public DeviceResult Result { get; set; }
    }

    /// <summary>
    /// Like GetEncoderData below, this request declares no route attribute.
    /// </summary>
    [ProtoContract]
    public class GetDecoderData : IReturn<GetDecoderDataResponse>
    { }

    [ProtoContract]
    public class GetDecoderDataResponse
    {
        [ProtoMember(1)]
        public DecoderSettingsData Data { get; set; }
        [ProtoMember(2)]
        public DeviceResult Result { get; set; }
    }

    [ProtoContract]
    [Route("/api/context/settings/decoder/streams", HttpMethods.Get)]
    public class GetAllDecodeStreams : IReturn<GetAllDecodeStreamsResponse>
    { }

    [ProtoContract]
    public class GetAllDecodeStreamsResponse
    {
        /// <summary>
        /// Keyed by DecodeStreamId, so each id appears at most once; a single entry is requested
        /// through GetDecodeStream.
        /// </summary>
        [ProtoMember(1)]
        public Dictionary<DecodeStreamId, DecodeStreamData> Streams { get; set; }

        [ProtoMember(2)]
        public DeviceResult Result { get; set; }
    }

    /// <summary>
    /// ServiceStack binds the {Id} path segment to Id, converting the text to DecodeStreamId.
    /// </summary>
    [ProtoContract]
    [Route("/api/context/settings/decoder/streams/{Id}", HttpMethods.Get)]
    public class GetDecodeStream : IReturn<GetDecodeStreamResponse>
    {
        [ProtoMember(1)]
        public DecodeStreamId Id { get; set; }
    }

    [ProtoContract]
    public class GetDecodeStreamResponse
    {
        [ProtoMember(1)]
        public DecodeStreamData Stream { get; set; }
        [ProtoMember(2)]
        public DeviceResult Result { get; set; }
    }

    [ProtoContract]
    [Route("/api/context/settings/encoder/capture/audio", HttpMethods.Get)]
    public class GetAudioCapture : IReturn<GetAudioCaptureResponse>
    { }

    [ProtoContract]
    public class GetAudioCaptureResponse
    {
        [ProtoMember(1)]
        public CaptureAudioData Data { get; set; }
        [ProtoMember(2)]
        public DeviceResult Result { get; set; }
    }

    [ProtoContract]
    [Route("/api/context/settings/encoder/video_output", HttpMethods.Get)]
    public class GetEncoderVideoOutput : IReturn<GetEncoderVideoOutputResponse>
    { }

    [ProtoContract]
    public class GetEncoderVideoOutputResponse
    {
        [ProtoMember(1)]
        public EncoderVideoOutData Data { get; set; }
        [ProtoMember(2)]
        public DeviceResult Result { get; set; }
    }

    [ProtoContract]
    [Route("/api/context/settings/encoder/default_image", HttpMethods.Get)]
    public class GetDefaultImage : IReturn<GetDefaultImageResponse>
    { }

    [ProtoContract]
    public class GetDefaultImageResponse
    {
        /// <summary>
        /// Returns the image's path as a string, not the image contents.
        /// </summary>
        [ProtoMember(1)]
        public string DefaultImagePath { get; set; }
        [ProtoMember(2)]
        public DeviceResult Result { get; set; }
    }

    [ProtoContract]
    public class GetEncoderData : IReturn<GetEncoderDataResponse>
    { }

    [ProtoContract]
    public class GetEncoderDataResponse
    {
        [ProtoMember(1)]
        public EncoderSettingsData Data { get; set; }
        [ProtoMember(2)]
        public DeviceResult Result { get; set; }
    }

    /// <summary>
    /// Served under /api/context/info but answered with GetDeviceSettingsRequestResponse, whose
    /// Settings holds the DeviceSettingsData and whose Result holds the outcome.
    /// </summary>
    [ProtoContract]
    [Route("/api/context/info/default_settings", HttpMethods.Get)]
    public class GetDefaultSettingsRequest : IReturn<GetDeviceSettingsRequestResponse>
    { }

    [ProtoContract]
    public class GetDeviceSettingsRequestResponse
    {
        [ProtoMember(1)]
        public DeviceSettingsData Settings { get; set; }
        [ProtoMember(2)]
        public Result Result { get; set; }
    }
}
