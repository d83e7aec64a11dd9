/*
 * Returns a new LoggerStub on every call, named after either the requesting type's full name or a
 * given name.
 */
using System;

namespace SV2Client.Internal
{
	internal sealed class LoggerFactoryStub : ILoggerFactory
	{
		#region ILoggerFactory Members

		public ILogger GetLogger(Type declaringType)
		{
			return new LoggerStub(declaringType.FullName);
		}

		public ILogger GetLogger(string declaringTypeName)
		{
			return new LoggerStub(declaringTypeName);
		}

		#endregion
	}
}
