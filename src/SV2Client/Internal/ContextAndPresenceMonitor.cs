using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Nito.AsyncEx;

namespace SV2Client.Internal
{
	/// <summary>
	/// Polls each monitored unit in a loop of its own: reads its context through the retriever of
	/// its URN (the marks of one read go with the next), and when no context comes, checks its
	/// presence through the contact client of its URN. A change of presence, responsiveness or
	/// context is queued for the units monitor as a MonitoringProgressInfo.
	/// </summary>
	internal sealed class ContextAndPresenceMonitor : IDisposable
	{
		/// <summary>Time between two reads of a unit.</summary>
		internal static TimeSpan PollPeriod = TimeSpan.FromSeconds(1);
		/// <summary>A context read longer than this makes the unit slow to respond.</summary>
		internal static TimeSpan SlowResponse = TimeSpan.FromSeconds(2);
		/// <summary>Longest wait for one context read.</summary>
		internal static TimeSpan ReadTimeout = TimeSpan.FromSeconds(10);

		private static readonly ILogger Log = LoggerManager.GetLogger(typeof(ContextAndPresenceMonitor));
		private readonly object syncLock = new object();
		private readonly Dictionary<string, UnitMonitoring> units = new Dictionary<string, UnitMonitoring>();
		private AsyncProducerConsumerQueue<MonitoringProgressInfo> progressQueue;

		private sealed class UnitMonitoring
		{
			public CancellationTokenSource CancelSource;
			public Task Loop;
		}

		public void Initialize(AsyncProducerConsumerQueue<MonitoringProgressInfo> queue)
		{
			progressQueue = queue;
		}

		/// <summary>
		/// Starts monitoring a unit. A unit already monitored is left as it is (discovery adds known
		/// units again); the units monitor removes a unit before it monitors it at another URI.
		/// </summary>
		public Task AddUnitAsync(string uuid, UnitUri uri, string urn)
		{
			lock (syncLock)
			{
				if (!units.ContainsKey(uuid))
				{
					var cancelSource = new CancellationTokenSource();
					units[uuid] = new UnitMonitoring
					{
						CancelSource = cancelSource,
						Loop = Task.Run(() => MonitorUnitAsync(uuid, uri, urn, cancelSource.Token))
					};
				}
			}
			return Task.CompletedTask;
		}

		/// <summary>
		/// Stops monitoring a unit and returns once its loop has ended; an unknown uuid is ignored.
		/// </summary>
		public async Task RemoveUnitAsync(string uuid)
		{
			UnitMonitoring monitoring;
			lock (syncLock)
			{
				if (!units.TryGetValue(uuid, out monitoring))
				{
					return;
				}
				units.Remove(uuid);
			}
			monitoring.CancelSource.Cancel();
			try
			{
				await monitoring.Loop.ConfigureAwait(false);
			}
			catch (OperationCanceledException)
			{
			}
			monitoring.CancelSource.Dispose();
		}

		public void Dispose()
		{
			string[] uuids;
			lock (syncLock)
			{
				uuids = new string[units.Count];
				units.Keys.CopyTo(uuids, 0);
			}
			foreach (var uuid in uuids)
			{
				RemoveUnitAsync(uuid).Wait();
			}
		}

		private async Task MonitorUnitAsync(string uuid, UnitUri uri, string urn, CancellationToken cancelToken)
		{
			object marks = null;
			object lastContext = null;
			bool? lastPresent = null;
			UnitResponsiveness? lastResponsiveness = null;
			while (!cancelToken.IsCancellationRequested)
			{
				var watch = Stopwatch.StartNew();
				object context = null;
				bool present;
				UnitResponsiveness responsiveness;
				using (var scope = IoCContainer.Instance.BeginLifetimeScope())
				using (var readCancelSource = CancellationTokenSource.CreateLinkedTokenSource(cancelToken))
				{
					try
					{
						var retriever = urn == UnitURN.Garvevik1
							? scope.Resolve<IContextRetriever>(new NamedParameter("urn", urn), new NamedParameter("uuid", uuid),
								new NamedParameter("client", scope.Resolve<IRestWebServiceClient>(new NamedParameter("urn", urn), new NamedParameter("uri", uri))))
							: scope.Resolve<IContextRetriever>(new NamedParameter("urn", urn), new NamedParameter("uuid", uuid), new NamedParameter("uri", uri));
						retriever.LoadContextRetrieverMarks(marks);
						readCancelSource.CancelAfter(ReadTimeout);
						context = await retriever.RetrieveNewContextAsync(readCancelSource.Token).ConfigureAwait(false);
						marks = retriever.SaveContextRetrieverMarks();
					}
					catch (Exception e) when (!cancelToken.IsCancellationRequested)
					{
						Log.DebugFormat("{0}{1}[Monitoring-internal]{1}{2}{1}No context from {3}: {4}", Log.GetCallSite(nameof(MonitorUnitAsync)), Log.Separator, uuid, uri, e.Message);
					}
					if (context != null)
					{
						present = true;
						responsiveness = watch.Elapsed > SlowResponse ? UnitResponsiveness.SlowToRespond : UnitResponsiveness.Responsive;
					}
					else
					{
						// No context: a unit that still answers its contact is present but slow to
						// respond.
						var contactClient = scope.Resolve<IUnitContactClient>(new NamedParameter("urn", urn));
						UnitPresenceEntry presence = null;
						try
						{
							presence = await contactClient.ContactUnitAsync(urn, uri, cancelToken).ConfigureAwait(false);
						}
						catch (Exception e) when (!cancelToken.IsCancellationRequested)
						{
							Log.DebugFormat("{0}{1}[Monitoring-internal]{1}{2}{1}No contact with {3}: {4}", Log.GetCallSite(nameof(MonitorUnitAsync)), Log.Separator, uuid, uri, e.Message);
						}
						present = presence?.PresentOnNetwork == true;
						responsiveness = present ? UnitResponsiveness.SlowToRespond : UnitResponsiveness.Unknown;
					}
				}
				cancelToken.ThrowIfCancellationRequested();
				if (present != lastPresent || responsiveness != lastResponsiveness || (context != null && !context.Equals(lastContext)))
				{
					await progressQueue.EnqueueAsync(new MonitoringProgressInfo(uuid, present, uri, responsiveness, context), cancelToken).ConfigureAwait(false);
					lastPresent = present;
					lastResponsiveness = responsiveness;
					lastContext = context ?? lastContext;
				}
				await Task.Delay(PollPeriod, cancelToken).ConfigureAwait(false);
			}
		}
	}
}
