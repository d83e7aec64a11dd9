/*
 * Declares leveled logging from Debug to Fatal, each level with a message form, a
 * message-plus-exception form and a format form; the compiler fills callSite with the calling
 * member's name when it is omitted.
 */
using System;
using System.Runtime.CompilerServices;

namespace SV2Client
{
	/// <summary>
	/// The library's logger, as <see cref="LoggerBase"/> implements it.
	/// </summary>
	public interface ILogger
	{
		void Debug(object message, [CallerMemberName] string callSite = "");
		void Debug(object message, Exception ex, [CallerMemberName] string callSite = "");
		void DebugFormat(string format, params object[] args);
		void Info(object message, [CallerMemberName] string callSite = "");
		void Info(object message, Exception ex, [CallerMemberName] string callSite = "");
		void InfoFormat(string format, params object[] args);
		void Warn(object message, [CallerMemberName] string callSite = "");
		void Warn(object message, Exception ex, [CallerMemberName] string callSite = "");
		void WarnFormat(string format, params object[] args);
		void Error(object message, [CallerMemberName] string callSite = "");
		void Error(object message, Exception ex, [CallerMemberName] string callSite = "");
		void ErrorFormat(string format, params object[] args);
		/// <summary>
		/// Fatal takes only a string message, unlike the object messages of the other levels.
		/// </summary>
		void Fatal(string message, [CallerMemberName] string callSite = "");
		void Fatal(string message, Exception ex, [CallerMemberName] string callSite = "");
		void FatalFormat(string format, params object[] args);
		/// <summary>
		/// Separator and GetCallSite build line prefixes, as the monitor's DebugFormat calls join
		/// call site, tag and uuid with Separator.
		/// </summary>
		string Separator { get; }
		string GetCallSite([CallerMemberName] string callSite = "");
	}
}
