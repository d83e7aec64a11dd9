/*
 * Hands out log4net-backed loggers. The static constructor loads log4net's XML configuration into
 * the executing assembly's repository once, before the type's first use, and each GetLogger call
 * returns a new LoggerNet carrying the given name.
 */
using System;
using System.Reflection;

namespace SV2Client
{
    public sealed class LoggerFactoryNet : ILoggerFactory
    {
        static LoggerFactoryNet()
        {
            log4net.Config.XmlConfigurator.Configure(log4net.LogManager.GetRepository(Assembly.GetExecutingAssembly()));
        }
		public ILogger GetLogger(Type declaringType)
        {
            return new LoggerNet(declaringType.FullName);
        }

        public ILogger GetLogger(String declaringTypeName)
        {
            return new LoggerNet(declaringTypeName);
        }
    }
}
