/*
 * Fetches backup reports, backup configurations and machine agents from the backup API of another
 * datacenter, with the active login ticket's token as the auth header. Each fetch builds its URL
 * from that datacenter's web settings, sends a GET request and turns a DorrevioException into a
 * direct object reference error. The request is aborted in a finally block. GetBackupRemote and
 * GetBackupReportRemote chain two fetches: they read the report, then fill in the source machine
 * by a second call unless the caller supplies an agent.
 */
using System;
using System.Net.Http;
using Dorrevio.Net.DataAccessException;
using Dorrevio.Net.ExternalAPIs;
using Dorrevio.Net.Core.Security.LoginTicket;
using Dorrevio.Net.Models;
using Dorrevio.Net.Models.Backups;
using Dorrevio.Net.Settings;
using Dorrevio.Net.Utility;
using Dorrevio.Net.ViewModels;
using Dorrevio.Net.ViewModels.Agent;
using Dorrevio.Net.ViewModels.Backups;

namespace Dorrevio.Net.SiblingAPIs
{
	/// <summary>
	/// Holds no state, so every call reads fresh settings and the current login ticket.
	/// </summary>
	public static class CloudBackup
	{
		public static Backup GetBackupRemote(int backupId, string sourceDatacenter, MachineAgent sourceAgent = null)
		{
			var backupReportVM = GetBackupReportVMRemote(backupId, sourceDatacenter);
			// Assigning the view model to Backup relies on a conversion from
			// ShowBackupReportViewModel to Backup. The view model is kept so its MachineAgentId
			// can still be read.
			Backup backup = backupReportVM;
			// A caller that already has the agent passes it here and saves a second remote
			// request. Otherwise the agent is read from the same datacenter as the backup.
			if (sourceAgent != null)
			{
				backup.SourceMachine = sourceAgent;
			}
			else
			{
				// get the machine agent information from the remote datacenter
				backup.SourceMachine = GetMachineAgentRemote(backupReportVM.MachineAgentId, sourceDatacenter);
			}

			return backup;
		}

		/// <summary>
		/// Same flow as GetBackupRemote but yields a BackupReport, and the whole sequence of both
		/// calls is wrapped in a ScopeLog.
		/// </summary>
		public static BackupReport GetBackupReportRemote(int backupId, string sourceDatacenter, MachineAgent sourceAgent = null)
		{
			using (new ScopeLog())
			{
				var backupReportVM = GetBackupReportVMRemote(backupId, sourceDatacenter);
				BackupReport backupReport = backupReportVM;
				if (sourceAgent != null)
				{
					backupReport.SourceMachine = sourceAgent;
				}
				else
				{
					// get the machine agent information from the remote datacenter
					backupReport.SourceMachine = GetMachineAgentRemote(backupReportVM.MachineAgentId, sourceDatacenter);
				}

				return backupReport;
			}
		}

		public static ShowBackupReportViewModel GetBackupReportVMRemote(int backupId, string sourceDatacenter)
		{
			var configSettings = new WebConfigSettings(YamlConfManager.GetScalarValue("appSetting", "ApplicationEnv"), sourceDatacenter);
			// The URL joins the datacenter's API base and API version settings with the resource
			// path. For example, base B, version V and backupId 42 give "B/V/backup/report/42".
			var uri = new Uri($"{configSettings.AppSettings[WEBSITE_SETTING.BACKUP_STAAS_API.ToString()]}/{configSettings.AppSettings[WEBSITE_SETTING.BACKUP_STAAS_API_VERSION.ToString()]}/backup/report/{backupId}");
			//We need the active Login Ticket for IAuth token to match with usage as we need to ping backup api

			string token = LoginTicketManager.GetActiveLoginTicket().CloudFilesToken;
			// The token goes out as the X-Auth-Token header. The request is created before the
			// try, so a failure there is not turned into the access error below.
			var serviceCall = new ServiceRequest(uri, HttpVerbs.GET, new System.Collections.Specialized.NameValueCollection { { "X-Auth-Token", token } });
			serviceCall.CreateRequest();
			ShowBackupReportViewModel response = null;
			try
			{
				response = serviceCall.MakeRequest<ShowBackupReportViewModel>(true);
			}
			catch (DorrevioException e)
			{
				// Only DorrevioException is mapped to the direct object reference error, with the
				// original kept as the inner exception. Other exception types pass through
				// unchanged.
				throw DorrevioException.LogException("SiblingAPI", "GET backup remote", ERROR_CODE.DORREVIO_DIRECT_OBJECT_REFERENCE_ERROR,
					ERROR_SEVERITY.ERROR, new DorrevioDirectObjectReferenceException("Not authorized to access backup in its originating datacenter.", e));
			}
			finally
			{
				// Runs after success and after the rethrow alike, so the underlying web request is
				// aborted on both paths.
				serviceCall.WebRequest.Abort();
				serviceCall = null;
			}

			return response;
		}

		public static BackupConfigurationDetails GetBackupConfigurationRemote(int backupConfigurationId, string sourceDatacenter)
		{
			var configSettings = new WebConfigSettings(YamlConfManager.GetScalarValue("appSetting", "ApplicationEnv"), sourceDatacenter);
			var uri = new Uri($"{configSettings.AppSettings[WEBSITE_SETTING.BACKUP_STAAS_API.ToString()]}/{configSettings.AppSettings[WEBSITE_SETTING.BACKUP_STAAS_API_VERSION.ToString()]}/backup-configuration/{backupConfigurationId}");
			//We need the active Login Ticket for IAuth token to match with usage as we need to ping backup api

			var token = LoginTicketManager.GetActiveLoginTicket().CloudFilesToken;
			var serviceCall = new ServiceRequest(uri, HttpVerbs.GET, new System.Collections.Specialized.NameValueCollection { { "X-Auth-Token", token } });
			serviceCall.CreateRequest();
			BackupConfigurationDetails response = null;
			try
			{
				// The response is read as BackupConfigurationViewModel and then assigned to the
				// BackupConfigurationDetails variable.
				response = serviceCall.MakeRequest<BackupConfigurationViewModel>(true);
			}
			catch (DorrevioException e)
			{
				throw DorrevioException.LogException("SiblingAPI", "GET backup configuration remote", ERROR_CODE.DORREVIO_DIRECT_OBJECT_REFERENCE_ERROR,
					ERROR_SEVERITY.ERROR, new DorrevioDirectObjectReferenceException("Not authorized to access backup configuration in its originating datacenter.", e));
			}
			finally
			{
				serviceCall.WebRequest.Abort();
				serviceCall = null;
			}

			return response;
		}

		public static MachineAgent GetMachineAgentRemote(int machineAgentID, string sourceDatacenter)
		{
			using (new ScopeLog())
			{
				var configSettings = new WebConfigSettings(YamlConfManager.GetScalarValue("appSetting", "ApplicationEnv"), sourceDatacenter);
				var uri = new Uri($"{configSettings.AppSettings[WEBSITE_SETTING.BACKUP_STAAS_API.ToString()]}/{configSettings.AppSettings[WEBSITE_SETTING.BACKUP_STAAS_API_VERSION.ToString()]}/agent/{machineAgentID}");
				//We need the active Login Ticket for IAuth token to match with usage as we need to ping backup api

				var token = LoginTicketManager.GetActiveLoginTicket().CloudFilesToken;
				var serviceCall = new ServiceRequest(uri, HttpVerbs.GET,
					new System.Collections.Specialized.NameValueCollection { { "X-Auth-Token", token } });
				serviceCall.CreateRequest();
				MachineAgent response = null;
				try
				{
					// Read as MachineAgentDetailViewModel and assigned to MachineAgent.
					// GetBackupRemote and GetBackupReportRemote store this as the source machine.
					response = serviceCall.MakeRequest<MachineAgentDetailViewModel>(true);
				}
				catch (DorrevioException e)
				{
					throw DorrevioException.LogException("SiblingAPI", "GET machine agent remote", ERROR_CODE.DORREVIO_DIRECT_OBJECT_REFERENCE_ERROR,
						ERROR_SEVERITY.ERROR,
						new DorrevioDirectObjectReferenceException(
							"Not authorized to access machine agent in its originating datacenter.", e));
				}
				finally
				{
					serviceCall.WebRequest.Abort();
					serviceCall = null;
				}

				return response;
			}
		}
	}
}
