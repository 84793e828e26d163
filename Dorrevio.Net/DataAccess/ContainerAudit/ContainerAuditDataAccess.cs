/*
 * Reads the machine agents whose deleted flag is 0 from SQLite and writes one snapshot row of an
 * agent's container totals. Each call opens its own connection through Open and disposes the
 * connection, command and reader before it returns.
 */
using System.Collections.Generic;
using Dorrevio.Net.Models;

namespace Dorrevio.Net.DataAccess.ContainerAudit
{
	public class ContainerAuditDataAccess : SqliteDataAccess
	{
		public List<MachineAgent> GetMachineAgentsNotDeleted()
		{
			using (var connection = Open())
			using (var command = connection.CreateCommand())
			{
				command.CommandText = "SELECT id, user_domain_id, cloud_account_id, container_name FROM machine_agents WHERE deleted = 0";
				var agents = new List<MachineAgent>();
				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						// Columns are read by position in the order of the SELECT. The totals are
						// not selected, so they stay 0 on the returned agents until
						// RecordContainerSnapshot fills them in.
						agents.Add(new MachineAgent { ID = reader.GetInt32(0), UserDomainId = reader.GetInt32(1), CloudAccountId = reader.GetInt32(2), ContainerName = reader.GetString(3) });
					}
				}
				return agents;
			}
		}

		public void InsertContainerSnapshot(MachineAgent agent)
		{
			using (var connection = Open())
			using (var command = connection.CreateCommand())
			{
				// Values are bound as parameters. The row takes the agent's current totals, so
				// they must be set first, which RecordContainerSnapshot does just before it calls
				// this method.
				command.CommandText = "INSERT INTO container_snapshots (machine_agent_id, total_objects, total_bytes) VALUES ($agent, $objects, $bytes)";
				command.Parameters.AddWithValue("$agent", agent.ID);
				command.Parameters.AddWithValue("$objects", agent.TotalObjectsInVolume);
				command.Parameters.AddWithValue("$bytes", agent.TotalStorage);
				command.ExecuteNonQuery();
			}
		}
	}
}
