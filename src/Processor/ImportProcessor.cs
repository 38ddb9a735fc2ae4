namespace midaRex.Pos.Synchronization.Processor
{
	/// <summary>
	/// Imports sync responses into the POS database.
	/// </summary>
	public class ImportProcessor
	{
		/// <summary>
		/// The outcome of one import.
		/// </summary>
		public class ProcessResult
		{
		}
	}
}
