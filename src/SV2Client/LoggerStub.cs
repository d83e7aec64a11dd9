/*
 * Discards every logging call: each of the fifteen overrides of LoggerBase has an empty body and
 * the constructor keeps nothing, so only the inherited Separator and GetCallSite still return
 * values.
 */
using System;

namespace SV2Client
{
	internal class LoggerStub : LoggerBase
	{
		/// <summary>
		/// The type name is accepted in the same single-string form that LoggerDebug takes, but it
		/// is not stored.
		/// </summary>
		public LoggerStub(string declaringTypeName)
		{
		}

		/// <summary>
		/// CallerMemberName still fills callSite at each call site, but the value is dropped here.
		/// </summary>
		public override void Debug(object message, [System.Runtime.CompilerServices.CallerMemberName] string callSite = "")
		{
		}

		public override void Debug(object message, Exception ex, [System.Runtime.CompilerServices.CallerMemberName] string callSite = "")
		{
		}

		/// <summary>
		/// The format string is never expanded, so a malformed format or mismatched args cause no
		/// error through this logger.
		/// </summary>
		public override void DebugFormat(string format, params object[] args)
		{
		}

		public override void Info(object message, [System.Runtime.CompilerServices.CallerMemberName] string callSite = "")
		{
		}

		public override void Info(object message, Exception ex, [System.Runtime.CompilerServices.CallerMemberName] string callSite = "")
		{
		}

		public override void InfoFormat(string format, params object[] args)
		{
		}

		public override void Warn(object message, [System.Runtime.CompilerServices.CallerMemberName] string callSite = "")
		{
		}

		public override void Warn(object message, Exception ex, [System.Runtime.CompilerServices.CallerMemberName] string callSite = "")
		{
		}

		public override void WarnFormat(string format, params object[] args)
		{
		}


		public override void Error(object message, [System.Runtime.CompilerServices.CallerMemberName] string callSite = "")
		{
		}

		public override void Error(object message, Exception ex, [System.Runtime.CompilerServices.CallerMemberName] string callSite = "")
		{
		}

		public override void ErrorFormat(string format, params object[] args)
		{
		}


		public override void Fatal(string message, [System.Runtime.CompilerServices.CallerMemberName] string callSite = "")
		{
		}

		public override void Fatal(string message, Exception ex, [System.Runtime.CompilerServices.CallerMemberName] string callSite = "")
		{
		}

		public override void FatalFormat(string format, params object[] args)
		{
		}
	}
}
