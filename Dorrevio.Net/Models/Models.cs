namespace Dorrevio.Net.Models
{
	/// <summary>
	/// A machine agent and the totals of its storage container.
	/// </summary>
	public class MachineAgent
	{
		public int ID { get; set; }
		public int UserDomainId { get; set; }
		public int CloudAccountId { get; set; }
		public string ContainerName { get; set; }
		public long TotalObjectsInVolume { get; set; }
		public long TotalStorage { get; set; }
	}

	/// <summary>
	/// A user of the database; its name is what the logs show.
	/// </summary>
	public class User
	{
		public string UserName { get; set; }

		public override string ToString()
		{
			return UserName;
		}
	}

	public enum RunMode
	{
		Interactive,
		DryRun,
		Force
	}
}
