using System;

namespace SV2Client
{
	/// <summary>
	/// Finds units in the background and reports each one it hears from; disposing it stops it.
	/// </summary>
	internal interface IBackgroundUnitDiscoveryProvider : IDisposable
	{
		void ActivateBackgroundMonitoring(IProgress<UnitDiscoveryEntry> progress);
		void DeactivateBackgroundMonitoring();
	}
}
