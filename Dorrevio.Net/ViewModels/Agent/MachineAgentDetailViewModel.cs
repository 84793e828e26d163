using Dorrevio.Net.Models;

namespace Dorrevio.Net.ViewModels.Agent
{
	/// <summary>
	/// A machine agent as the backup API returns it.
	/// </summary>
	public class MachineAgentDetailViewModel : MachineAgent
	{
	}
}
