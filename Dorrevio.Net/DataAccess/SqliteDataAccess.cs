using Microsoft.Data.Sqlite;
using Dorrevio.Net.Settings;

namespace Dorrevio.Net.DataAccess
{
	/// <summary>
	/// Opens the SQLite database named by the DATABASE_CONNECTION setting.
	/// </summary>
	public abstract class SqliteDataAccess
	{
		protected static SqliteConnection Open()
		{
			var connection = new SqliteConnection(AppSetting.Settings[WEBSITE_SETTING.DATABASE_CONNECTION.ToString()]);
			connection.Open();
			return connection;
		}
	}
}
