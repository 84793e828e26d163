using System;
using System.Collections.Specialized;
using Dorrevio.Net.Settings;

namespace Dorrevio.Net.ExternalAPIs.Gallerel.CloudAuth.V2
{
	public class UserAdmin
	{
		public string username { get; set; }
	}

	/// <summary>
	/// Calls of the identity service.
	/// </summary>
	public static class CloudAuth_v2_0
	{
		/// <summary>
		/// The admin user of the account of the given user.
		/// </summary>
		public static UserAdmin GetUserAdmin(string token, string keystoneUserId)
		{
			var uri = new Uri($"{AppSetting.Settings[WEBSITE_SETTING.CLOUD_AUTH_API.ToString()]}/users/{keystoneUserId}/admin");
			var serviceCall = new ServiceRequest(uri, HttpVerbs.GET, new NameValueCollection { { "X-Auth-Token", token } });
			serviceCall.CreateRequest();
			return serviceCall.MakeRequest<UserAdmin>(true);
		}
	}
}
