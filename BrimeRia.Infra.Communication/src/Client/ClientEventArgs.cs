/*
 * Carries the outcome of an asynchronous call to its callback; GetResult rethrows any stored
 * exception, otherwise returns the result as TResult, or default when it is null.
 */
using System;

namespace BrimeRia.Infra.Communication.Client
{
	public class ClientEventArgs : EventArgs
	{
		public object Result { get; set; }
		public object UserState { get; set; }
		public Exception Exception { get; set; }

		public TResult GetResult<TResult>()
		{
			if (Exception != null)
			{
				throw Exception;
			}
			// A non-null result of another type ends in the exception below, e.g. a string result
			// read as GetResult<int>.
			if (Result is TResult)
			{
				return (TResult)Result;
			}
			if (Result == null)
			{
				return default(TResult);
			}
			throw new Exception(string.Format("Object of type {0} was returned when {1} is expected", Result.GetType().Name, typeof(TResult).Name));
		}
	}
}
