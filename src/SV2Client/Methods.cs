namespace SV2Client
{
	/// <summary>
	/// The HTTP verbs a controller's SendRequestAsync takes.
	/// </summary>
	public static class Methods
	{
		public const string GET = "GET";
		public const string PUT = "PUT";
		public const string POST = "POST";
		public const string DELETE = "DELETE";
		public const string PATCH = "PATCH";
	}
}
