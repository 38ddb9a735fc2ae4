namespace midaRex.Pos.Synchronization.Services
{
	/// <summary>
	/// The outcome of ITroubleshooterPipeService.ExecuteApplication.
	/// </summary>
	public class RunApplicationResult
	{
	}
}
