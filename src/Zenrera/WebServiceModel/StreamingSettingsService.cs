/*
 * Parameterless GET request DTOs, one for each streaming read. ServiceStack picks the request type
 * by route and verb. The IReturn type fixes the response type that typed clients deserialize into.
 * TS over RTP and TS over UDP share StreamSettingsTs, while SRT, RTP, RTSP and RTMP each have
 * their own settings type.
 */
namespace Zenrera.WebServiceModel
{
	using ServiceStack;
	using Types;

	//<summary>Request for GET Streaming Settings - TS TCP RTP.</summary>
	[Tag("TS over RTP Settings"), Route("/api/v1/settings/stream/tsrtp/1", Verbs = "GET", Summary = "Get TS over RTP streaming settings.")]
	public class GetSettingsStreamTsRtpRequest : IReturn<StreamSettingsTs>
	{
	}
	[Tag("TS over UDP Settings")]
	[Route("/api/v1/settings/stream/tsudp/1", Verbs = "GET", Summary = "Get TS over UDP streaming settings.")]
	public class GetStreamSettingsTsUdpRequest : IReturn<StreamSettingsTs>
	{
	}
	[Tag("SRT Settings")]
	[Route("/api/v1/settings/stream/srt/1", Verbs = "GET", Summary = "Get SRT TS streaming settings.")]
	public class GetStreamSettingsSrtRequest : IReturn<StreamSettingsSrt>
	{
	}
	[Tag("RTP Settings")]
	[Route("/api/v1/settings/stream/rtp/1", Verbs = "GET", Summary = "Get RTP streaming settings.")]
	public class GetStreamSettingsRtpRequest : IReturn<StreamSettingsRtp>
	{
	}
	[Tag("RTSP Settings")]
	[Route("/api/v1/settings/stream/rtsp/1", Verbs = "GET", Summary = "Get RTSP streaming settings.")]
	public class GetStreamSettingsRtspRequest : IReturn<StreamSettingsRtsp>
	{
	}
	[Tag("RTMP Settings")]
	[Route("/api/v1/settings/stream/rtmp/1", Verbs = "GET", Summary = "Get RTMP streaming settings.")]
	public class GetStreamSettingsRtmpRequest : IReturn<StreamSettingsRtmp>
	{
	}
	/// <summary>
	/// Sits under the settings path but returns StreamStatus, not a settings type.
	/// </summary>
	[Tag("stream status")]
	[Route("/api/v1/settings/stream/status/1", Verbs = "GET", Summary = "Get the stream status info.")]
	public class GetStreamSettingsStatus : IReturn<StreamStatus>
	{
	}
	/// <summary>
	/// The only route here without a trailing "/1" segment.
	/// </summary>
	[Tag("Generic context")]
	[Route("/api/v1/settings/stream/active", Verbs = "GET", Summary = "Get the current active streaming method.")]
	public class GetSettingsStreamActiveIdRequest : IReturn<SettingsStreamActive>
	{
	}
}
