namespace Dorrevio.Net.Core.Security.LoginTicket
{
	/// <summary>
	/// What a sign-in gives; a refused sign-in gives a ticket that is not authenticated.
	/// </summary>
	public class AuthenticationTicket
	{
		public bool IsAuthenticated { get; set; }
		public bool HasAdminRole { get; set; }
		public string AuthToken { get; set; }
		public string CloudFilesToken { get; set; }
		public string KeystoneUserId { get; set; }
	}

	public static class LoginTicketManager
	{
		static AuthenticationTicket _active;

		/// <summary>
		/// The ticket of the last successful sign-in.
		/// </summary>
		public static AuthenticationTicket GetActiveLoginTicket()
		{
			return _active;
		}

		internal static void SetActiveLoginTicket(AuthenticationTicket ticket)
		{
			_active = ticket;
		}
	}
}
