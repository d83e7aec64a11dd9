/*
 * Holds one unit's mutable state behind a one-slot semaphore: a caller locks, edits properties,
 * unlocks, and copies the values out with AsUnitSnapshot.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SV2Client
{
	/// <summary>
	/// The monitor's working copy of a unit: changed only while locked (Lock or LockAsync, then
	/// Unlock), handed out as an immutable <see cref="UnitSnapshot"/>.
	/// </summary>
	internal sealed class EditableUnitSnapshot
	{
		/// <summary>
		/// Count 1 of 1 makes a non-reentrant mutex: a second Lock by the holder blocks, and an
		/// extra Unlock throws SemaphoreFullException.
		/// </summary>
		private readonly SemaphoreSlim lockSemaphore = new SemaphoreSlim(1, 1);

		public EditableUnitSnapshot(string urn, string uuid, bool isPresent, UnitUri uri, UnitResponsiveness responsiveness, UserPrivileges userPrivileges,
			UnitCapabilities capabilities, object context, object defaultSettings, string physicalAddress, string lastKnownFriendlyName)
		{
			Urn = urn;
			Uuid = uuid;
			IsPresent = isPresent;
			Uri = uri;
			Responsiveness = responsiveness;
			UserPrivileges = userPrivileges;
			Capabilities = capabilities;
			Context = context;
			DefaultSettings = defaultSettings;
			PhysicalAddress = physicalAddress;
			LastKnownFriendlyName = lastKnownFriendlyName;
		}

		public string Urn { get; set; }
		public string Uuid { get; set; }
		public bool IsPresent { get; set; }
		public UnitUri Uri { get; set; }
		public UnitResponsiveness Responsiveness { get; set; }
		public UserPrivileges UserPrivileges { get; set; }
		public UnitCapabilities Capabilities { get; set; }
		public object Context { get; set; }
		public object DefaultSettings { get; set; }
		public string PhysicalAddress { get; set; }
		public string LastKnownFriendlyName { get; set; }

		/// <summary>
		/// If the token is cancelled, Wait throws OperationCanceledException without taking the
		/// lock, so no Unlock may follow.
		/// </summary>
		public void Lock(CancellationToken cancelToken)
		{
			lockSemaphore.Wait(cancelToken);
		}

		/// <summary>
		/// Unlike a lock statement, this lock may be held across awaits and released from another
		/// thread.
		/// </summary>
		public Task LockAsync(CancellationToken cancelToken = default)
		{
			return lockSemaphore.WaitAsync(cancelToken);
		}

		public void Unlock()
		{
			lockSemaphore.Release();
		}

		/// <summary>
		/// Take the lock first so the copy holds one finished edit, not a mix.
		/// </summary>
		public UnitSnapshot AsUnitSnapshot()
		{
			return new UnitSnapshot(Urn, Uuid, IsPresent, Uri, Responsiveness, UserPrivileges, Capabilities, Context, DefaultSettings, PhysicalAddress, LastKnownFriendlyName);
		}
	}
}
