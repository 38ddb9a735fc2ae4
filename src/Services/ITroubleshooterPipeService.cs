/*
 * WCF contract with one operation that runs an application given its path, signature and
 * parameters.
 */
using System.ServiceModel;

namespace midaRex.Pos.Synchronization.Services
{
	[ServiceContract]
	public interface ITroubleshooterPipeService
    {
		[OperationContract]
		RunApplicationResult ExecuteApplication(string path, string signature, string parameters);
    }
}
