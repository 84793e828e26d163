/*
 * Models of backups, their reports and configuration details, each keyed by an integer ID.
 */
namespace Dorrevio.Net.Models.Backups
{
	public class Backup
	{
		public int ID { get; set; }
		public MachineAgent SourceMachine { get; set; }
	}

	public class BackupReport : Backup
	{
	}

	public class BackupConfigurationDetails
	{
		public int ID { get; set; }
	}
}
