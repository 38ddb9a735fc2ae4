using System.Threading;

namespace midaRex.Pos.Synchronization.Jobs
{
    public enum JobLoggedParams
    {
        Attempt = 1
    }

    /// <summary>
    /// Унификация интерефейса для IJobExecutionContext без внешних библиотек.
    /// </summary>
    public interface ISlimJobExecutionContext
    {
        /// <summary>
        /// Number of refires of the current firing; zero on the first run.
        /// </summary>
        int RefireCount { get; }

        string JobName { get; }

        CancellationToken CancellationToken { get; }
    }
}
