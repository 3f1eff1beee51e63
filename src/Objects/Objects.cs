/*
 * Domain objects that pass between the service and its stores. SCPendingProcessFile and
 * DownloadableFileChunk are contract response types under another name, so a store's result can go
 * to the client as it is.
 */
namespace Prilalin.SecureConnect5.Objects;

using Prilalin.SecureConnect5.Web.Contract;

public class SCAgent
{
	public string AgentCode;
	public string Password;
}

public class SCProcess
{
	public int Id;
	public int ClientId;
	public EnvironmentType Environment;
}

public class SCProcessConfiguration : SCProcess
{
	public string Name;
	public int Status;
	public int Type;
	public int LogMode;
	public Dictionary<string, string> Parameters;
}

public class AgentStatus
{
	public bool RunAutoUpdate;
	public int RunState;
	/// <summary>
	/// Starts empty so check-in can append each environment's processes.
	/// </summary>
	public List<SCProcessConfiguration> Processes = new();
}

public class SCPendingProcessFile : PendingProcessFileResponse
{
}

public class AgentLogMessage
{
	public string Message;
	public DateTime MessageTime;
}

public class ProcessLogMessage : AgentLogMessage
{
	public int ProcessId;
	public int ClientId;
	public EnvironmentType Environment;
}

public class FileUploadProgress
{
	public bool Success;
	public bool Complete;
	public List<int> MissingChunks;
}

public class DownloadableFileChunk : FileDownloadResponse
{
}
