/*
 * Reads agents from the high master database. On check-in it records the agent's machine details
 * there, then gathers the agent's processes from the master database of each active environment.
 */
namespace Prilalin.SecureConnect5.Web.Data.ITF3;

using Prilalin.Data;
using Prilalin.SecureConnect5.Objects;

public class SCAgentRepository(IDatabaseFactory factory, string highMasterConnectionString,
	Func<EnvironmentType, string> masterConnectionStringFor, EnvironmentType[] activeEnvironments) : ISCAgentRepository
{
	/// <summary>
	/// Code and password must both match, so a wrong password finds no row and FirstOrDefault gives
	/// null.
	/// </summary>
	public SCAgent GetAgent(string agentCode, string password) =>
		factory.Query(highMasterConnectionString, "SELECT AgentCode, Password FROM Agent WHERE AgentCode = @p0 AND Password = @p1", agentCode, password)
			.Select(row => new SCAgent { AgentCode = (string)row[0], Password = (string)row[1] })
			.FirstOrDefault();

	public AgentStatus AgentCheckIn(SCAgent agent, string agentVersion, string machineName, string operatingSystemName, int machineWordByteWidth)
	{
		// Update and read-back run as one batch; Single throws unless exactly one agent row has
		// the code.
		var row = factory.Query(highMasterConnectionString,
			"UPDATE Agent SET AgentVersion = @p1, MachineName = @p2, OperatingSystemName = @p3, MachineWordByteWidth = @p4, LastCheckIn = @p5 WHERE AgentCode = @p0;" +
			"SELECT RunAutoUpdate, RunState FROM Agent WHERE AgentCode = @p0",
			agent.AgentCode, agentVersion, machineName, operatingSystemName, machineWordByteWidth, DateTime.Now).Single();
		var status = new AgentStatus { RunAutoUpdate = Convert.ToBoolean(row[0]), RunState = Convert.ToInt32(row[1]) };
		// Processes are appended environment by environment in the order of activeEnvironments,
		// e.g. Live's process 7 before Test's process 8 in the tests.
		foreach (var environment in activeEnvironments)
		{
			string connectionString = masterConnectionStringFor(environment);
			// Each process costs one more parameter query; ToDictionary throws on a repeated
			// parameter name, and a value that is not text becomes null through as.
			status.Processes.AddRange(factory.Query(connectionString,
					"SELECT Id, ClientId, Name, Status, Type, LogMode FROM Process WHERE AgentCode = @p0", agent.AgentCode)
				.Select(process => new SCProcessConfiguration
				{
					Id = Convert.ToInt32(process[0]), ClientId = Convert.ToInt32(process[1]), Environment = environment, Name = process[2] as string,
					Status = Convert.ToInt32(process[3]), Type = Convert.ToInt32(process[4]), LogMode = Convert.ToInt32(process[5]),
					Parameters = factory.Query(connectionString, "SELECT Name, Value FROM ProcessParameter WHERE ProcessId = @p0", process[0])
						.ToDictionary(parameter => (string)parameter[0], parameter => parameter[1] as string)
				}));
		}
		return status;
	}
}
