using System;

namespace Dorrevio.Net.DataAccessException
{
	/// <summary>
	/// A failure of a Dorrevio call; the inner exception is its cause.
	/// </summary>
	public class DorrevioException : Exception
	{
		public DorrevioException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
