using System;

namespace SV2Client
{
	/// <summary>
	/// Provides the default logger factory instance and utility methods.
	/// </summary>
	public sealed class LoggerFactoryDebug : ILoggerFactory
	{
		/// <summary>
		/// Gets a logger instance for the given Type.
		/// </summary>
		/// <param name="declaringType">The type of this logger instance.</param>
		/// <returns>A logger instance.</returns>
		public ILogger GetLogger(Type declaringType)
		{
			// Returns a new logger on every call; declaringType must not be null, because its
			// FullName is read.
			return new LoggerDebug(declaringType.FullName);
		}
		/// <summary>
		/// Gets a logger instance for the given Type name.
		/// </summary>
		/// <param name="declaringTypeName">The type name of this logger instance.</param>
		/// <returns>A logger instance.</returns>
		public ILogger GetLogger(string declaringTypeName)
		{
			// The name is used as given, with no check.
			return new LoggerDebug(declaringTypeName);
		}
	}
}
