/*
 * Passes user lookups to UserDataAccess and logs entering and leaving; an unknown id gives null.
 */
using Dorrevio.Net.DataAccess.Users;
using Dorrevio.Net.Models;
using Dorrevio.Net.Utility;

namespace Dorrevio.Net.Managers.Users
{
	public interface IUserManager
	{
		User GetUser(int userDomainId);
	}

	public class UserManager : IUserManager
	{
		readonly UserDataAccess _dataAccess;

		public UserManager(UserDataAccess dataAccess)
		{
			_dataAccess = dataAccess;
		}

		public User GetUser(int userDomainId)
		{
			using (new ScopeLog())
			{
				return _dataAccess.GetUser(userDomainId);
			}
		}
	}
}
