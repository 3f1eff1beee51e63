/*
 * Data contracts that clients send. The upload and download requests carry one chunk's position,
 * so a file crosses in several independent calls.
 */
namespace Prilalin.SecureConnect5.Web.Contract;

public class LoginInformation
{
	public string AgentCode;
	public string Password;
}

public class SecureConnectAgent
{
}

public class SecureConnectProcess
{
	public int ProcessId;
	public int ClientId;
	public EnvironmentType Environment;
}

public class ClientAgentInformation
{
	public string AgentCode;
	public string AgentVersion;
	public string MachineName;
	public string OperatingSystemName;
	public int MachineWordByteWidth;
	public ClientAgentStatus AgentStatus;
	public List<ClientProcessStatus> ProcessStatuses;
}

public class ClientAgentStatus
{
	public List<ClientLogMessage> LogMessages;
}

public class ClientProcessStatus : SecureConnectProcess
{
	public List<ClientLogMessage> LogMessages;
}

public class ClientLogMessage
{
	public string Message;
	public DateTime MessageTime;
}

public class FileStatusRequest : SecureConnectProcess
{
	public string FileId;
	public int TransactionId;
	public string FileName;
	public TransactionMessageStatus TransactionMessageStatus;
	public string OutcomeMessage;
}

public class FileUploadRequest
{
	public FileType FileType;
	public string FileName;
	public DateTime FileDate;
	public int TotalChunks;
	/// <summary>
	/// Zero-based and below TotalChunks; chunks may arrive in any order.
	/// </summary>
	public int ChunkIndex;
	public byte[] FileContents;
	/// <summary>
	/// Base64 MD5 of FileContents as sent, still encrypted, while FileChecksum covers the whole
	/// decrypted file.
	/// </summary>
	public string ChunkEncryptedChecksum;
	public string FileChecksum;
}

public class FileDownloadRequest
{
	public int TransactionMessageId;
	public string FileName;
	public FileType FileType;
	/// <summary>
	/// Empty on the first request; later requests send back the FileId from the first response, so
	/// the same staged copy is read.
	/// </summary>
	public string FileId;
	public int ChunkSize;
	public int ChunkIndex;
}
