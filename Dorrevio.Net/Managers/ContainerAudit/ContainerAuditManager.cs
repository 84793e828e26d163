/*
 * For the container audit, lists the agents from the database and, for one agent, asks object
 * storage for its container's object count and byte total. It writes those totals onto the agent
 * and stores them as a snapshot row. RecordContainerSnapshot uses the token of the ticket that
 * LoginTicketManager holds, so a successful sign-in through AuthenticationManager must come first,
 * as a user whom storage will answer. Both methods log entering and leaving through ScopeLog.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Dorrevio.Net.Core.Security.LoginTicket;
using Dorrevio.Net.DataAccess.ContainerAudit;
using Dorrevio.Net.ExternalAPIs;
using Dorrevio.Net.Models;
using Dorrevio.Net.Settings;
using Dorrevio.Net.Utility;

namespace Dorrevio.Net.Managers.ContainerAudit
{
	public interface IContainerAuditManager
	{
		IEnumerable<MachineAgent> GetMachineAgentsNotDeleted();
		void RecordContainerSnapshot(MachineAgent agent);
	}

	public class ContainerAuditManager : IContainerAuditManager
	{
		readonly ContainerAuditDataAccess _dataAccess;

		public ContainerAuditManager(ContainerAuditDataAccess dataAccess)
		{
			_dataAccess = dataAccess;
		}

		public IEnumerable<MachineAgent> GetMachineAgentsNotDeleted()
		{
			using (new ScopeLog())
			{
				return _dataAccess.GetMachineAgentsNotDeleted();
			}
		}

		/// <summary>
		/// Reads the object count and bytes of the agent's container from object storage with the
		/// active ticket, sets them on the agent and stores them as a snapshot.
		/// </summary>
		public void RecordContainerSnapshot(MachineAgent agent)
		{
			using (new ScopeLog())
			{
				// The URL is the CLOUD_FILES_API base followed by the account id and the container
				// name, for example base/1001/agent_11.
				var uri = new Uri($"{AppSetting.Settings[WEBSITE_SETTING.CLOUD_FILES_API.ToString()]}/{agent.CloudAccountId}/{agent.ContainerName}");
				// Precondition: some sign-in has succeeded; before that, GetActiveLoginTicket
				// returns null.
				var token = LoginTicketManager.GetActiveLoginTicket().CloudFilesToken;
				var serviceCall = new ServiceRequest(uri, HttpVerbs.GET, new NameValueCollection { { "X-Auth-Token", token } });
				serviceCall.CreateRequest();
				// With throwOnError true, a failed call throws a DorrevioException around the
				// WebException and nothing is stored. A body without a count or bytes key makes
				// the indexers below throw KeyNotFoundException.
				var stats = serviceCall.MakeRequest<Dictionary<string, long>>(true);
				agent.TotalObjectsInVolume = stats["count"];
				agent.TotalStorage = stats["bytes"];
				// Example: a reply of count 2 and bytes 350 for agent 11 stores the row (11, 2,
				// 350).
				_dataAccess.InsertContainerSnapshot(agent);
			}
		}
	}
}
