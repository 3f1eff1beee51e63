/*
 * Writes check-in log messages to the log database, one INSERT per message; a null agent list
 * counts as empty, and process messages record their environment by name, such as Live.
 */
namespace Prilalin.SecureConnect5.Web.Data.ITF3;

using Prilalin.Data;
using Prilalin.SecureConnect5.Objects;

public class Sc4LogProvider(IDatabaseFactory factory, string logConnectionString) : ILogProvider
{
	public void Log(string agentCode, IEnumerable<AgentLogMessage> agentMessages, IEnumerable<ProcessLogMessage> processMessages)
	{
		foreach (var message in agentMessages ?? Enumerable.Empty<AgentLogMessage>())
			factory.Query(logConnectionString, "INSERT INTO AgentLog (AgentCode, MessageTime, Message) VALUES (@p0, @p1, @p2)",
				agentCode, message.MessageTime, message.Message);
		foreach (var message in processMessages)
			factory.Query(logConnectionString,
				"INSERT INTO ProcessLog (AgentCode, ProcessId, ClientId, Environment, MessageTime, Message) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
				agentCode, message.ProcessId, message.ClientId, message.Environment.ToString(), message.MessageTime, message.Message);
	}
}
