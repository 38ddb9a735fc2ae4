/*
 * Records execution times in milliseconds per operation name with a byCache flag, returns them for
 * a given flag value, and can be cleared.
 */
using System.Collections.Generic;

namespace midaRex.Pos.Synchronization.Metrics
{
	public interface IExecTimeMetricService
	{
		void AddExecTimeMetric(string operationName, long timeMs, bool byCache);
		IDictionary<string, ExecTimeData> GetMetrics(bool byCache);
		void Clear();
	}
}
