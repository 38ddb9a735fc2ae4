namespace midaRex.Pos.Synchronization.Metrics
{
	/// <summary>
	/// Timing data of one operation, as IExecTimeMetricService reports it.
	/// </summary>
	public class ExecTimeData
	{
	}
}
