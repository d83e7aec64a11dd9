/*
 * Forwards each log level to one shared log4net logger. Every message is prefixed with the
 * declaring type name and, for the plain overloads, the calling member, joined by
 * LoggerManager.Separator.
 */
using System;
using System.Runtime.CompilerServices;

namespace SV2Client
{
	/// <summary>
	/// Implements log4net logger interface.
	/// </summary>
	internal sealed class LoggerNet : LoggerBase
	{
		/// <summary>
		/// Because this is static and named after LoggerNet, all instances write through the same
		/// log4net logger and level settings; the declaring type appears only inside the text.
		/// </summary>
		static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(LoggerNet));

		/// <summary>
		/// Text placed first in every message; LoggerFactoryNet passes a type's full name or a
		/// caller-given string.
		/// </summary>
		String declaringTypeName;

		public LoggerNet(String declaringTypeName)
		{
			this.declaringTypeName = declaringTypeName;
		}

		#region Debug

		/// <summary>
		/// The compiler fills callSite with the calling member's name, so a call from Start in type
		/// A logs "A", Separator, "Start", Separator and then the message.
		/// </summary>
		public override void Debug(object message, [CallerMemberName] String callSite = "")
		{
			Log.Debug(declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message);
		}

		/// <summary>
		/// The exception goes to log4net as its own argument rather than into the text, leaving its
		/// rendering to log4net's layout.
		/// </summary>
		public override void Debug(object message, Exception ex, [CallerMemberName] String callSite = "")
		{
			Log.Debug(declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message, ex);
		}

		/// <summary>
		/// The format overloads prefix only the type name, with no call site, and leave argument
		/// substitution to log4net's format call.
		/// </summary>
		public override void DebugFormat(string format, params object[] args)
		{
			Log.DebugFormat(declaringTypeName + LoggerManager.Separator + format, args);
		}

		#endregion Debug

		#region Info

		public override void Info(object message, [CallerMemberName] String callSite = "")
		{
			Log.Info(declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message);
		}

		public override void Info(object message, Exception ex, [CallerMemberName] String callSite = "")
		{
			Log.Info(declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message, ex);
		}

		public override void InfoFormat(string format, params object[] args)
		{
			Log.InfoFormat(declaringTypeName + LoggerManager.Separator + format, args);
		}

		#endregion Info

		#region Warn

		/// <summary>
		/// Same layout as Debug and Info; only the log4net level differs.
		/// </summary>
		public override void Warn(object message, [CallerMemberName] String callSite = "")
		{
			Log.Warn(declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message);
		}

		public override void Warn(object message, Exception ex, [CallerMemberName] String callSite = "")
		{
			Log.Warn(declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message, ex);
		}

		public override void WarnFormat(string format, params object[] args)
		{
			Log.WarnFormat(declaringTypeName + LoggerManager.Separator + format, args);
		}

		#endregion Warn

		#region Error

		public override void Error(object message, [CallerMemberName] String callSite = "")
		{
			Log.Error(declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message);
		}

		public override void Error(object message, Exception ex, [CallerMemberName] String callSite = "")
		{
			Log.Error(declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message, ex);
		}

		public override void ErrorFormat(string format, params object[] args)
		{
			Log.ErrorFormat(declaringTypeName + LoggerManager.Separator + format, args);
		}

		#endregion Error

		#region Fatal

		/// <summary>
		/// Fatal takes a string message where the other levels take an object.
		/// </summary>
		public override void Fatal(string message, [CallerMemberName] String callSite = "")
		{
			Log.Fatal(declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message);
		}

		public override void Fatal(string message, Exception ex, [CallerMemberName] String callSite = "")
		{
			Log.Fatal(declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message, ex);
		}

		/// <summary>
		/// As with the other format overloads, the prefix becomes part of the format string itself.
		/// </summary>
		public override void FatalFormat(string format, params object[] args)
		{
			Log.FatalFormat(declaringTypeName + LoggerManager.Separator + format, args);
		}

		#endregion Fatal
	}
}
