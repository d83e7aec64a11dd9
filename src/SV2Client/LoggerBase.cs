using System.Runtime.CompilerServices;

namespace SV2Client
{
	/// <summary>
	/// Provides an abstract base class for creating a specific logger.
	/// </summary>
	public abstract class LoggerBase : ILogger
	{
		/// <summary>
		/// Logs a debug message to the log.
		/// </summary>
		/// <param name="message">The message to be logged to the log source.</param>
		/// <param name="callSite">An optional parameter, which identifies the location from where the log was initiated. The default value will be the member name of the caller.</param>
		public abstract void Debug(object message, [CallerMemberName] string callSite = "");

		/// <summary>
		/// Logs a debug message and exception to the log.
		/// </summary>
		/// <param name="message">The message to be logged to the log source.</param>
		/// <param name="ex">An exception to be added to the logging message.</param>
		/// <param name="callSite">An optional parameter, which identifies the location from where the log was initiated. The default value will be the member name of the caller.</param>
		public abstract void Debug(object message, System.Exception ex, [CallerMemberName] string callSite = "");

		/// <summary>
		/// Logs a formatted debug message to the log.
		/// </summary>
		/// <param name="format">A composite format string</param>
		/// <param name="args">An array of objects to be format into the string.</param>
		public abstract void DebugFormat(string format, params object[] args);

		/// <summary>
		/// Logs an info message to the log.
		/// </summary>
		/// <param name="message">The message to be logged to the log source.</param>
		/// <param name="callSite">An optional parameter, which identifies the location from where the log was initiated. The default value will be the member name of the caller.</param>
		public abstract void Info(object message, [CallerMemberName] string callSite = "");

		/// <summary>
		/// Logs a info message and exception to the log.
		/// </summary>
		/// <param name="message">The message to be logged to the log source.</param>
		/// <param name="ex">An exception to be added to the logging message.</param>
		/// <param name="callSite">An optional parameter, which identifies the location from where the log was initiated. The default value will be the member name of the caller.</param>
		public abstract void Info(object message, System.Exception ex, [CallerMemberName] string callSite = "");

		/// <summary>
		/// Logs a formatted info message to the log.
		/// </summary>
		/// <param name="format">A composite format string</param>
		/// <param name="args">An array of objects to be format into the string.</param>
		public abstract void InfoFormat(string format, params object[] args);

		/// <summary>
		/// Logs a warning message to the log.
		/// </summary>
		/// <param name="message">The message to be logged to the log source.</param>
		/// <param name="callSite">An optional parameter, which identifies the location from where the log was initiated. The default value will be the member name of the caller.</param>
		public abstract void Warn(object message, [CallerMemberName] string callSite = "");

		/// <summary>
		/// Logs a warning message and exception to the log.
		/// </summary>
		/// <param name="message">The message to be logged to the log source.</param>
		/// <param name="ex">An exception to be added to the logging message.</param>
		/// <param name="callSite">An optional parameter, which identifies the location from where the log was initiated. The default value will be the member name of the caller.</param>
		public abstract void Warn(object message, System.Exception ex, [CallerMemberName] string callSite = "");

		/// <summary>
		/// Logs a formatted warning message to the log.
		/// </summary>
		/// <param name="format">A composite format string</param>
		/// <param name="args">An array of objects to be format into the string.</param>
		public abstract void WarnFormat(string format, params object[] args);

		/// <summary>
		/// Logs a error message to the log.
		/// </summary>
		/// <param name="message">The message to be logged to the log source.</param>
		/// <param name="callSite">An optional parameter, which identifies the location from where the log was initiated. The default value will be the member name of the caller.</param>
		public abstract void Error(object message, [CallerMemberName] string callSite = "");

		/// <summary>
		/// Logs a error message and exception to the log.
		/// </summary>
		/// <param name="message">The message to be logged to the log source.</param>
		/// <param name="ex">An exception to be added to the logging message.</param>
		/// <param name="callSite">An optional parameter, which identifies the location from where the log was initiated. The default value will be the member name of the caller.</param>
		public abstract void Error(object message, System.Exception ex, [CallerMemberName] string callSite = "");

		/// <summary>
		/// Logs a formatted error message to the log.
		/// </summary>
		/// <param name="format">A composite format string</param>
		/// <param name="args">An array of objects to be format into the string.</param>
		public abstract void ErrorFormat(string format, params object[] args);

		/// <summary>
		/// Logs a fatal message to the log.
		/// </summary>
		/// <param name="message">The message to be logged to the log source.</param>
		/// <param name="callSite">An optional parameter, which identifies the location from where the log was initiated. The default value will be the member name of the caller.</param>
		public abstract void Fatal(string message, [CallerMemberName] string callSite = "");

		/// <summary>
		/// Logs a fatal message and exception to the log.
		/// </summary>
		/// <param name="message">The message to be logged to the log source.</param>
		/// <param name="ex">An exception to be added to the logging message.</param>
		/// <param name="callSite">An optional parameter, which identifies the location from where the log was initiated. The default value will be the member name of the caller.</param>
		public abstract void Fatal(string message, System.Exception ex, [CallerMemberName] string callSite = "");

		/// <summary>
		/// Logs a formatted fatal message to the log.
		/// </summary>
		/// <param name="format">A composite format string</param>
		/// <param name="args">An array of objects to be format into the string.</param>
		public abstract void FatalFormat(string format, params object[] args);

		/// <summary>
		/// Gets the log message separator.
		/// </summary>
		public string Separator
		{
			// This value comes from LoggerManager and is shared by every logger, so changing it
			// there changes all output.
			get { return LoggerManager.Separator; }
		}

		/// <summary>
		/// Returns contextual call site information for logging purposes
		/// </summary>
		/// <param name="callSite">The caller member name that is passed to the method using the attribute</param>
		/// <returns>A string value representing the call site</returns>
		public string GetCallSite([CallerMemberName] string callSite = "")
		{
			// Because of CallerMemberName, calling this with no argument returns the name of the
			// calling member.
			return callSite;
		}
	}
}
