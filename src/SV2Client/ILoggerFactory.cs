using System;

namespace SV2Client
{
	/// <summary>
	/// Makes the loggers that <see cref="LoggerManager"/> hands out.
	/// </summary>
	public interface ILoggerFactory
	{
		ILogger GetLogger(Type declaringType);
		ILogger GetLogger(string declaringTypeName);
	}
}
