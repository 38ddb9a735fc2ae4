using System;

namespace midaRex.Pos.Synchronization.Clients
{
	///<summary>
	/// Ошибка приходится только при получении неуспешного ответа для запросов синхронизации
	///</summary>
	public class ProcessRequestOnMainException : ApplicationException
	{
		/// <summary>
		/// Thrown for a null reply or ResponseStatus.Error. The message wraps the server's
		/// ErrorText.
		/// </summary>
		public ProcessRequestOnMainException(string errorMessage) : base(
			$"Process request on main failed with error: {errorMessage}")
		{
		}
	}
}
