/*
 * Storage boundaries the service works through: the agent and process stores each have a
 * folder-based trial version and a database version, and logging has a database version.
 */
namespace Prilalin.SecureConnect5.Web.Data;

using Prilalin.SecureConnect5.Objects;

public interface ISCAgentRepository
{
	// Null when no agent has that code and password.
	SCAgent GetAgent(string agentCode, string password);

	AgentStatus AgentCheckIn(SCAgent agent, string agentVersion, string machineName, string operatingSystemName, int machineWordByteWidth);
}

public interface ISCProcessRepository
{
	SCProcess CreateProcessObject(int processId, int clientId, EnvironmentType environment);

	IEnumerable<SCPendingProcessFile> GetPendingFiles(IList<SCProcess> processes);

	/// <summary>
	/// The database store finds the message by transactionId and the folder store by fileName, so
	/// callers pass both.
	/// </summary>
	void UpdateTransactionStatus(SCProcess process, int transactionId, string fileName, TransactionMessageStatus status, string outcomeMessage);

	void StoreUploadedFile(SCProcess process, FileType fileType, string fileName, DateTime fileDate, byte[] contents);

	// Writes a stored file to the path, dated as stored.
	void WriteFileTo(SCProcess process, int transactionMessageId, string fileName, string path);
}

public interface ILogProvider
{
	void Log(string agentCode, IEnumerable<AgentLogMessage> agentMessages, IEnumerable<ProcessLogMessage> processMessages);
}
