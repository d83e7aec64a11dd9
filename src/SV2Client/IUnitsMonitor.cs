/*
 * Defines what callers see of the unit monitor: the current unit snapshots, the exclusion filter,
 * one progress subscription, adding a unit by type URN and address, removal by UUID, and exporting
 * or re-importing a known-unit list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SV2Client
{
    public interface IUnitsMonitor
    {
        IExcludedUnits Exclusion { get; }
        UnitSnapshot[] Units { get; }
        void RegisterProgress(IProgress<UnitProgressSnapshot> progress);
        void UnregisterProgress(IProgress<UnitProgressSnapshot> progress);
        [Obsolete("Use instead the method overload taking a UnitURI in place of a string URI")]
        Task<bool> TryAddUnitAsync(string unitTypeUrn, Uri uri, CancellationToken cancelToken);
        Task<bool> TryAddUnitAsync(string unitTypeUrn, UnitUri uri, CancellationToken cancelToken);
        /// <summary>
        /// Like TryAddUnitAsync, but returns the discovery state instead of a success flag.
        /// </summary>
        Task<UnitDiscoveryState> TryAddUnitWithOutcomeAsync(string unitTypeUrn, UnitUri uri, CancellationToken cancelToken);
        Task RemoveUnitAsync(string uuid, CancellationToken cancelToken);
        KnownUnit[] GetKnownUnitsFromSnapshots();
        Task AddKnownUnitsAsync(IEnumerable<KnownUnit> knownUnits);
    }
}
