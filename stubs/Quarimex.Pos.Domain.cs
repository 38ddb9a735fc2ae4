// Stand-in for the POS program's domain (Quarimex.Pos.Domain): the state, settings and settings provider this library uses.
using System;

namespace Quarimex.Pos.Domain
{
	using Quarimex.Pos.Domain.BO;

	public class PosServerState
	{
		public Guid? PosId { get; set; }

		public bool IsRabbitMqAvailable { get; set; }

		public bool MaintenanceOnMain { get; set; }
	}

	/// <summary>
	/// Sync settings; timeouts and time-to-live values are in milliseconds.
	/// </summary>
	public class PosSettingsManager
	{
		public int SynchronizeTimeout { get; set; }

		public int SingleGuestSynchronizeTimeout { get; set; }

		public int GetCommandsTimeout { get; set; }

		public long? SynchronizeTtl { get; set; }

		public long? SingleGuestSynchronizeTtl { get; set; }

		public bool UseHttpSync { get; set; }
	}

	/// <summary>
	/// Handed in by the POS program; returns null while settings are not available.
	/// </summary>
	public interface IPosSettingsProvider
	{
		PosSettings TryGetPosSettings();
	}
}

namespace Quarimex.Pos.Domain.BO
{
	public class PosSettings
	{
		public string Login { get; set; }

		public string Password { get; set; }
	}

	public enum PosSyncMode
	{
		Full,
		Incremental
	}
}
