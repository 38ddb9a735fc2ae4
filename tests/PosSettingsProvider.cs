using Quarimex.Pos.Domain;
using Quarimex.Pos.Domain.BO;

namespace midaRex.Pos.Synchronization.Tests
{
	/// <summary>
	/// Hands the tests' settings to the client, as the POS program does.
	/// </summary>
	public class PosSettingsProvider : IPosSettingsProvider
	{
		public PosSettings PosSettings { get; set; }

		public PosSettings TryGetPosSettings()
		{
			return PosSettings;
		}
	}
}
