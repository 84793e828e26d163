using Dorrevio.Net.Models.Backups;

namespace Dorrevio.Net.ViewModels.Backups
{
	/// <summary>
	/// A backup report as the backup API returns it; being a BackupReport, it converts to it and
	/// to Backup.
	/// </summary>
	public class ShowBackupReportViewModel : BackupReport
	{
		public int MachineAgentId { get; set; }
	}

	public class BackupConfigurationViewModel : BackupConfigurationDetails
	{
	}
}
