using System;

namespace SV2Client
{
	/// <summary>
	/// Provides a utility class to derive a logger instance and configure optional logger settings
	/// </summary>
	public static class LoggerManager
	{
		/// <summary>
		/// Initializes a new instance of the LoggerManager class.
		/// </summary>
		static LoggerManager()
		{
			factory = null;
			factorySyncLock = new object();

			// Defaults to logging only Error and more severe levels, with " | " between fields.
			LogLevel=LogLevel.Error;
			Separator = " | ";
		}

		/// <summary>
		/// Gets the logger factory instance.
		/// </summary>
		public static ILoggerFactory LoggerFactory
		{
			get
			{
				// Checked again inside the lock so that threads racing here create only one
				// default factory.
				if(factory == null)
				{
					lock(factorySyncLock)
					{
						if(factory == null)
							factory = new LoggerFactoryDebug();
					}
				}

				return factory;
			}

			// Assigning null makes the next read create a new default factory.
			set
			{
				lock(factorySyncLock)
				{
					factory = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the log message separator.
		/// </summary>
		public static string Separator { get; set; }

		/// <summary>
		/// Gets or sets the level of logging for this application.
		/// </summary>
		public static LogLevel LogLevel{get;set;}

		/// <summary>
		/// Gets a new logger instance from the associated logger factory.
		/// </summary>
		/// <param name="declaringType">The type of the logger to retrieve.</param>
		/// <returns>A logger instance.</returns>
		public static ILogger GetLogger(Type declaringType)
		{
			// Each call goes through the current factory, so loggers made before the factory is
			// replaced keep their old kind.
			return LoggerFactory.GetLogger(declaringType);
		}

		/// <summary>
		/// Gets a new logger instance from the associated logger factory.
		/// </summary>
		/// <param name="declaringTypeName">The type name of the logger to retrieve.</param>
		/// <returns>A logger instance.</returns>
		public static ILogger GetLogger(string declaringTypeName)
		{
			return LoggerFactory.GetLogger(declaringTypeName);
		}

		private static ILoggerFactory factory;
		private static object factorySyncLock;
	}
}
