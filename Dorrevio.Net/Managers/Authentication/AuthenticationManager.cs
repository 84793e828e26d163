using System;
using System.Collections.Specialized;
using System.Net;
using log4net;
using Dorrevio.Net.Core.Security.LoginTicket;
using Dorrevio.Net.DataAccessException;
using Dorrevio.Net.ExternalAPIs;
using Dorrevio.Net.Models.Security.Authentication;
using Dorrevio.Net.Settings;
using Dorrevio.Net.Utility;

namespace Dorrevio.Net.Managers.Authentication
{
	public interface IAuthenticationManager
	{
		AuthenticationTicket Authenticate(AppUserCredentials credentials);
		AuthenticationTicket Authenticate(string username);
	}

	/// <summary>
	/// Signs users in at the identity service; a successful sign-in becomes the active ticket.
	/// </summary>
	public class AuthenticationManager : IAuthenticationManager
	{
		static readonly ILog log = LogManager.GetLogger(typeof(AuthenticationManager));
		AuthenticationTicket _serviceTicket;

		/// <summary>
		/// Signs in with a password. The user signed in becomes the service user that
		/// Authenticate(username) signs others in for.
		/// </summary>
		public AuthenticationTicket Authenticate(AppUserCredentials credentials)
		{
			using (new ScopeLog())
			{
				var ticket = SignIn(new NameValueCollection { { "X-Auth-User", credentials.Username }, { "X-Auth-Key", credentials.Password } });
				if (ticket.IsAuthenticated)
				{
					_serviceTicket = ticket;
				}
				return ticket;
			}
		}

		/// <summary>
		/// Signs the user in on behalf of the service user.
		/// </summary>
		public AuthenticationTicket Authenticate(string username)
		{
			using (new ScopeLog())
			{
				return SignIn(new NameValueCollection { { "X-Auth-User", username }, { "X-Auth-Token", _serviceTicket?.AuthToken } });
			}
		}

		AuthenticationTicket SignIn(NameValueCollection headers)
		{
			var uri = new Uri($"{AppSetting.Settings[WEBSITE_SETTING.CLOUD_AUTH_API.ToString()]}/tokens");
			var serviceCall = new ServiceRequest(uri, HttpVerbs.GET, headers);
			serviceCall.CreateRequest();
			try
			{
				var ticket = serviceCall.MakeRequest<AuthenticationTicket>(true);
				ticket.IsAuthenticated = true;
				LoginTicketManager.SetActiveLoginTicket(ticket);
				return ticket;
			}
			catch (DorrevioException ex) when (ex.RespCode() == HttpStatusCode.Unauthorized)
			{
				log.Warn($"Sign-in of {headers["X-Auth-User"]} refused");
				return new AuthenticationTicket();
			}
		}
	}
}
