using System.Collections.Generic;

namespace Dorrevio.Net.Settings
{
	/// <summary>
	/// The settings of a datacenter in an environment, from the configuration's
	/// {environment}: {datacenter}: section.
	/// </summary>
	public class WebConfigSettings
	{
		public Dictionary<string, string> AppSettings { get; private set; }

		public WebConfigSettings(string environment, string datacenter)
		{
			AppSettings = YamlConfManager.GetSection(environment, datacenter);
		}
	}
}
