/*
 * Turns each logging call into one line made of a level prefix, the owning type name, the caller
 * member name and the message, joined by LoggerManager.Separator. Every public method first
 * compares LoggerManager.LogLevel with its own level and returns early when the configured level
 * is lower, so the line is only built for enabled levels. The built text then goes to the private
 * Log or LogFormat helpers, and the exception variant of Log appends the exception's text.
 */
using System;
using System.Runtime.CompilerServices;

namespace SV2Client
{
	internal sealed class LoggerDebug : LoggerBase
	{
		/// <summary>
		/// Type name given at creation and used as the second segment of every non-format line;
		/// LoggerFactoryDebug passes Type.FullName here.
		/// </summary>
		private string declaringTypeName;

		public LoggerDebug(string declaringTypeName)
		{
			this.declaringTypeName = declaringTypeName;
		}

		public override void Debug(object message, [CallerMemberName] string callSite = "")
		{
			// Level gate: when LoggerManager.LogLevel is below Debug, the call returns before any
			// string is built, so a disabled level costs only this comparison.
			if(LoggerManager.LogLevel < LogLevel.Debug)
				return;

			// Example: with the default separator " | ", Debug("started") called from a method Run
			// on a logger for App.Main gives "DEBUG | App.Main | Run | started"; callSite comes
			// from CallerMemberName unless the caller passes one.
			Log(LoggerDebug.DebugPrefix + LoggerManager.Separator + declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message);
		}

		public override void Debug(object message, Exception ex, [CallerMemberName] string callSite = "")
		{
			if(LoggerManager.LogLevel < LogLevel.Debug)
				return;

			// Builds the same line as the single-argument overload, and hands the exception on
			// separately so Log can add it after a line break.
			Log(LoggerDebug.DebugPrefix + LoggerManager.Separator + declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message,
				ex);
		}

		public override void DebugFormat(string format, params object[] args)
		{
			if(LoggerManager.LogLevel<LogLevel.Debug)
				return;

			// Format variants have no call site; the prefix and type name are put in front of the
			// format string itself, and args are passed on unchanged to LogFormat.
			LogFormat(LoggerDebug.DebugPrefix + LoggerManager.Separator + declaringTypeName+ LoggerManager.Separator + format, args);
		}

		public override void Info(object message, [CallerMemberName] string callSite = "")
		{
			if(LoggerManager.LogLevel < LogLevel.Info)
				return;

			// Separator is read from LoggerManager on every call, so a change to it applies to
			// every line built afterwards.
			Log(LoggerDebug.InfoPrefix + LoggerManager.Separator + declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message);
		}

		public override void Info(object message, Exception ex, [CallerMemberName] string callSite = "")
		{
			if(LoggerManager.LogLevel < LogLevel.Info)
				return;

			Log(LoggerDebug.InfoPrefix + LoggerManager.Separator + declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message, 
				ex);
		}

		public override void InfoFormat(string format, params object[] args)
		{
			if(LoggerManager.LogLevel < LogLevel.Info)
				return;

			LogFormat(LoggerDebug.InfoPrefix + LoggerManager.Separator + declaringTypeName + LoggerManager.Separator + format, args);
		}

		public override void Warn(object message, [CallerMemberName] string callSite = "")
		{
			if(LoggerManager.LogLevel < LogLevel.Warn)
				return;

			Log(LoggerDebug.WarnPrefix + LoggerManager.Separator + declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message);
		}

		public override void Warn(object message, Exception ex, [CallerMemberName] string callSite = "")
		{
			if(LoggerManager.LogLevel < LogLevel.Warn)
				return;

			Log(LoggerDebug.WarnPrefix + LoggerManager.Separator + declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message, 
				ex);
		}

		public override void WarnFormat(string format, params object[] args)
		{
			if(LoggerManager.LogLevel < LogLevel.Warn)
				return;

			LogFormat(LoggerDebug.WarnPrefix + LoggerManager.Separator + format, args);
		}

		public override void Error(object message, [CallerMemberName] string callSite = "")
		{
			if(LoggerManager.LogLevel < LogLevel.Error)
				return;

			Log(LoggerDebug.ErrorPrefix + LoggerManager.Separator + declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message);
		}

		public override void Error(object message, Exception ex, [CallerMemberName] string callSite = "")
		{
			if(LoggerManager.LogLevel < LogLevel.Error)
				return;

			Log(LoggerDebug.ErrorPrefix + LoggerManager.Separator + declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message,
				ex);
		}

		public override void ErrorFormat(string format, params object[] args)
		{
			if(LoggerManager.LogLevel < LogLevel.Error)
				return;

			LogFormat(LoggerDebug.ErrorPrefix + LoggerManager.Separator + format, args);
		}

		public override void Fatal(string message, [CallerMemberName] string callSite = "")
		{
			if(LoggerManager.LogLevel < LogLevel.Fatal)
				return;

			Log(LoggerDebug.FatalPrefix + LoggerManager.Separator + declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message);
		}

		public override void Fatal(string message, Exception ex, [CallerMemberName] string callSite = "")
		{
			if(LoggerManager.LogLevel < LogLevel.Fatal)
				return;

			Log(LoggerDebug.FatalPrefix + LoggerManager.Separator + declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message, 
				ex);
		}

		public override void FatalFormat(string format, params object[] args)
		{
			if(LoggerManager.LogLevel < LogLevel.Fatal)
				return;

			LogFormat(LoggerDebug.FatalPrefix + LoggerManager.Separator + format, args);
		}


		private void Log(object message)
		{
			// A null message becomes an empty string instead of causing a null dereference.
			string logMessage = (message != null) ? message.ToString() : String.Empty;

		}

		private void Log(object message, Exception ex)
		{
			string logMessage = (message != null) ? message.ToString() : String.Empty;
			// The exception text from Exception.ToString, including its stack trace, follows on a
			// new line after the " exception: " marker; a null exception adds nothing.
			if(ex != null)
				logMessage += Environment.NewLine + " exception: " + ex.ToString();

		}

		private void LogFormat(string format, params object[] args)
		{

		}

		/// <summary>
		/// The level prefixes open each line, ahead of the first separator.
		/// </summary>
		private const string DebugPrefix = "DEBUG";
		private const string InfoPrefix = "INFO";
		private const string WarnPrefix = "WARN";
		private const string ErrorPrefix = "ERROR";
		private const string FatalPrefix = "FATAL";
	}
}
