using System;
using log4net;

namespace Dorrevio.Net.DataAccessException
{
	public enum ERROR_CODE
	{
		DORREVIO_DIRECT_OBJECT_REFERENCE_ERROR
	}

	public enum ERROR_SEVERITY
	{
		ERROR
	}

	/// <summary>
	/// A failure of a Dorrevio call; the inner exception is its cause.
	/// </summary>
	public class DorrevioException : Exception
	{
		static readonly ILog log = LogManager.GetLogger(typeof(DorrevioException));

		public DorrevioException(string message, Exception inner) : base(message, inner)
		{
		}

		/// <summary>
		/// Logs the exception with where it came from, and returns it for the caller to throw.
		/// </summary>
		public static Exception LogException(string source, string action, ERROR_CODE code, ERROR_SEVERITY severity, Exception exception)
		{
			log.Error($"{source}: {action} failed, {code} ({severity})", exception);
			return exception;
		}
	}

	/// <summary>
	/// A record that the caller may not read, or that its datacenter did not give.
	/// </summary>
	public class DorrevioDirectObjectReferenceException : DorrevioException
	{
		public DorrevioDirectObjectReferenceException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
