using System;
using System.Net;

namespace Dorrevio.Net.Utility
{
	public static class Extensions
	{
		/// <summary>
		/// The innermost exception, the one that caused the others.
		/// </summary>
		public static Exception Unwrapped(this Exception ex)
		{
			return ex.GetBaseException();
		}

		/// <summary>
		/// The HTTP status of the response that the unwrapped exception carries, if any.
		/// </summary>
		public static HttpStatusCode? RespCode(this Exception ex)
		{
			return ((ex.Unwrapped() as WebException)?.Response as HttpWebResponse)?.StatusCode;
		}

		public static string Summary(this WebException ex)
		{
			var response = ex.Response as HttpWebResponse;
			return response == null ? $"{ex.Status}: {ex.Message}" : $"{(int)response.StatusCode} {response.StatusDescription} from {response.ResponseUri}";
		}
	}
}
