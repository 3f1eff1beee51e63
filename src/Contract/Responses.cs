/*
 * Data contracts the service returns. Every response derives from ServiceResponse, so the shared
 * wrapper can set Success and Messages for any operation.
 */
namespace Prilalin.SecureConnect5.Web.Contract;

public class ServiceResponse
{
	public bool Success;
	/// <summary>
	/// Starts empty rather than null, so messages can be added without a check.
	/// </summary>
	public List<string> Messages = new();
}

public class TestAgentLoginResponse : ServiceResponse
{
	public DateTime ServerTime;
	public string AgentCode;
}

public class AgentCheckInResponse : ServiceResponse
{
	public string AgentCode;
	public List<PendingAgentFileResponse> AgentFiles;
	public int MaxDownloadChunkSize;
	public int MaxUploadChunkSize;
	public IEnumerable<ProcessConfigurationResponse> Processes;
	public List<PendingProcessFileResponse> ProcessFiles;
	public int RunState;
}

public class PendingAgentFileResponse
{
	public string FileName;
	public FileType FileType;
}

public class ProcessConfigurationResponse
{
	public int ProcessId;
	public string ProcessName;
	public int ProcessStatus;
	public int ProcessType;
	public EnvironmentType Environment;
	public int ClientId;
	public int LogMode;
	public List<ProcessParameterResponse> Parameters;
}

public class ProcessParameterResponse
{
	public string Key;
	public string Value;
}

public class PendingProcessFileResponse
{
	public int ProcessId;
	public EnvironmentType Environment;
	public string FileName;
	public FileType FileType;
	public int TransactionMessageId;
}

public class FileUploadResponse : ServiceResponse
{
	public bool Complete;
	/// <summary>
	/// Zero-based indexes of chunks not yet held; after a whole-file checksum mismatch it lists
	/// every chunk, asking for a full resend.
	/// </summary>
	public List<int> MissingChunks;
}

public class FileDownloadResponse : ServiceResponse
{
	public string ChunkDecryptedChecksum;
	public string ChunkEncryptedChecksum;
	/// <summary>
	/// Includes the 16-byte IV that Encrypt puts before the ciphertext.
	/// </summary>
	public int ChunkEncryptedSize;
	public int ChunkIndex;
	public string FileChecksum;
	public byte[] FileContents;
	public DateTime FileDate;
	public string FileId;
	public string FileName;
	public FileType FileType;
	/// <summary>
	/// Ceiling of file size over chunk size, e.g. 40000 bytes in 16384-byte chunks gives 3.
	/// </summary>
	public int TotalChunks;
	public long TotalDecryptedFileSize;
}
