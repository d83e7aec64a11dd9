namespace SV2Client
{
	/// <summary>
	/// The most detailed level logged: a message is logged when its level is at most
	/// <see cref="LoggerManager.LogLevel"/> in this order.
	/// </summary>
	public enum LogLevel
	{
		Fatal,
		Error,
		Warn,
		Info,
		Debug
	}
}
