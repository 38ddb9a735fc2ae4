/*
 * Lazily creates and caches one QuarimexApiAsyncClient from the current POS settings and shared
 * infrastructure objects, and passes later settings changes on to it. Creation waits for settings:
 * until they are available, GetApiAsyncClient returns null and callers must ask again. Creation
 * and updates run under the same lock, so a settings update cannot interleave with building the
 * client.
 */
using Quarimex.Pos.Domain;
using Quarimex.Pos.Domain.BO;
using braratroNet.Common.TimeSyncer;
using RabbitMqClient;

namespace midaRex.Pos.Synchronization.Clients
{
	public class SyncClientContainer : ISyncClientContainer
	{
		private readonly IPosSettingsProvider posSettingsProvider;
		private readonly RabbitMqConnectionContainer rabbitMqConnectionContainer;
		private readonly PosServerState posServerState;
		private readonly BaseTimeSynchronizer timeSynchronizer;
		private readonly ISyncUriProvider syncUriProvider;
		private readonly PosSettingsManager posSettingsManager;
		
		/// <summary>
		/// Volatile so that the unlocked null check in OnPosSettingsUpdated sees a client published
		/// by GetApiAsyncClient on another thread.
		/// </summary>
		private volatile IQuarimexApiClient asyncClient;

		private readonly object syncObj = new object();

		public SyncClientContainer(
			IPosSettingsProvider posSettingsProvider,
			RabbitMqConnectionContainer rabbitMqConnectionContainer,
			PosServerState posServerState,
			BaseTimeSynchronizer timeSynchronizer,
			ISyncUriProvider syncUriProvider,
			PosSettingsManager posSettingsManager)
		{
			this.posSettingsProvider = posSettingsProvider;
			this.posServerState = posServerState;
			this.rabbitMqConnectionContainer = rabbitMqConnectionContainer;
			this.timeSynchronizer = timeSynchronizer;
			this.syncUriProvider = syncUriProvider;
			this.posSettingsManager = posSettingsManager;
		}

		private PosSettings TryGetPosSettings()
		{
			return posSettingsProvider.TryGetPosSettings();
		}

		/// <summary>
		/// The lock is taken on every call, including after the client exists.
		/// </summary>
		public IQuarimexApiClient GetApiAsyncClient()
		{
			lock (syncObj)
			{
				if (asyncClient != null)
				{
					return asyncClient;
				}

				PosSettings posSettings = TryGetPosSettings();
				if (posSettings == null)
				{
					// Nothing is cached here, so the next call tries to read the settings again.
					return null;
				}

				return asyncClient = new QuarimexApiAsyncClient(posSettings,
					rabbitMqConnectionContainer,
					posServerState,
					timeSynchronizer,
					syncUriProvider,
					posSettingsManager);
			}
		}

		public void OnPosSettingsUpdated()
		{
			// Cheap early exit without locking when no client has been created; the check is
			// repeated under the lock.
			if (asyncClient == null)
			{
				return;
			}

			lock (syncObj)
			{
				if (asyncClient == null)
				{
					return;
				}

				PosSettings posSettings = TryGetPosSettings();
				if (posSettings == null)
				{
					// Missing settings leave the client with the settings it already has.
					return;
				}

				asyncClient.OnPosSettingsChanged(posSettings);
			}
		}
	}
}
