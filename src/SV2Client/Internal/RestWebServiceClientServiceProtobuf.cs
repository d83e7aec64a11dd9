using System;
using System.Net;
using ServiceStack;

namespace SV2Client.Internal
{
	/// <summary>
	/// A unit's REST service in protocol buffers; otherwise as the JSON one.
	/// </summary>
	internal sealed class RestWebServiceClientServiceProtobuf : RestWebServiceClientServiceJson
	{
		private static readonly ILogger Log = LoggerManager.GetLogger(typeof(RestWebServiceClientServiceProtobuf));

		public RestWebServiceClientServiceProtobuf(Uri uri, IWebProxy proxy) : base(uri, proxy)
		{
		}

		protected override ILogger Logger => Log;

		protected override ServiceClientBase CreateServiceClient(string baseUri) => new ProtoBufServiceClient(baseUri);
	}
}
