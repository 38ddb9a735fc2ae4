/*
 * Applies main-server sync data locally: it processes a uniform response or saves a batched
 * response's entities in an NHibernate session the caller supplies.
 */
using NHibernate;
using Quarimex.Pos.Domain.BO;
using Quarimex.Server.Contracts.Data.Synchronize;
using Quarimex.Server.Contracts.Data.Synchronize.Guests;

namespace midaRex.Pos.Synchronization.Processor
{
	public interface IImportProcessor
	{
		void ProcessResponse(UniformSynchronizeResponse response, PosSyncMode? posSyncMode);
		void SaveEntitiesToDatabase(ISession session, BatchedSynchronizeResponse entities, ImportProcessor.ProcessResult result, PosSyncMode posSyncMode, bool isSingleGuestRequest);
	}
}
