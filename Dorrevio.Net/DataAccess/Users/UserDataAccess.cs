/*
 * Looks up a user's name by user_domain_id in SQLite and wraps it in a User.
 */
using Dorrevio.Net.Models;

namespace Dorrevio.Net.DataAccess.Users
{
	public class UserDataAccess : SqliteDataAccess
	{
		/// <summary>
		/// The user with that id, or null.
		/// </summary>
		public User GetUser(int userDomainId)
		{
			using (var connection = Open())
			using (var command = connection.CreateCommand())
			{
				command.CommandText = "SELECT user_name FROM users WHERE user_domain_id = $id";
				command.Parameters.AddWithValue("$id", userDomainId);
				// ExecuteScalar gives null when no row matches, so an unknown id returns null
				// rather than throwing.
				var name = (string)command.ExecuteScalar();
				return name == null ? null : new User { UserName = name };
			}
		}
	}
}
