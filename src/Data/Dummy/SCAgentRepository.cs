namespace Prilalin.SecureConnect5.Web.Data.Dummy;

using Prilalin.SecureConnect5.Objects;

// The trial store keeps no agents: any login is accepted as that agent.
public class SCAgentRepository : ISCAgentRepository
{
	public SCAgent GetAgent(string agentCode, string password) => new SCAgent { AgentCode = agentCode, Password = password };

	public AgentStatus AgentCheckIn(SCAgent agent, string agentVersion, string machineName, string operatingSystemName, int machineWordByteWidth) =>
		new AgentStatus();
}
