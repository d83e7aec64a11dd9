/*
 * Holds one process-wide Autofac container; Initialize sets it once and throws if one is held,
 * while Dispose releases it and allows reassignment.
 */
using Autofac;
using System;

namespace SV2Client
{
	internal static class IoCContainer
	{
		public static IContainer Instance { get; private set; }

		public static void Initialize(IContainer container)
		{
			if(Instance!=null)
			{
				throw new InvalidOperationException("Assigning an IoCContainer instance when an instance is already assigned isn't allowed.");
			}
			Instance=container;
		}

		public static void Dispose()
		{
			Instance?.Dispose();
			Instance=null;
		}
	}
}
