using System;

namespace SV2Client
{
	/// <summary>
	/// Finds units in the background and reports each one it hears from.
	/// </summary>
	internal interface IBackgroundUnitDiscoveryProvider
	{
		void ActivateBackgroundMonitoring(IProgress<UnitDiscoveryEntry> progress);
		void DeactivateBackgroundMonitoring();
	}
}
