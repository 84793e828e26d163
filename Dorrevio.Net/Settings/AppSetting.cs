/*
 * Reads the appSetting section of the loaded YAML, so LoadYamlConfiguration must run before it.
 */
using System.Collections.Generic;

namespace Dorrevio.Net.Settings
{
	/// <summary>
	/// The settings under the configuration's appSetting section.
	/// </summary>
	public static class AppSetting
	{
		/// <summary>
		/// Each get builds a new dictionary, and indexing a name that is absent throws
		/// KeyNotFoundException.
		/// </summary>
		public static Dictionary<string, string> Settings
		{
			get { return YamlConfManager.GetSection("appSetting"); }
		}
	}

	public enum WEBSITE_SETTING
	{
		CONTAINERAUDIT_SERVICE_USER,
		CONTAINERAUDIT_SERVICE_PASS,
		DATABASE_CONNECTION,
		CLOUD_AUTH_API,
		CLOUD_FILES_API,
		BACKUP_STAAS_API,
		BACKUP_STAAS_API_VERSION
	}
}
