namespace midaRex.Pos.Synchronization.Jobs
{
    /// <summary>
    /// Унификация интерефейса для IJob без внешних библиотек.
    /// </summary>
    public interface ISlimJob
    {
        /// <summary>
        /// Runs one firing; the context supplies name, refire count and cancellation.
        /// </summary>
        void Execute(ISlimJobExecutionContext context);
    }
}
