/*
 * Runs the service end to end on SQLite files under sc5data, which the static constructor builds
 * once from the schema file and seed rows. Tests call the public operations with the agent's login
 * and check the results in the databases, the log file and the temp folders.
 */
namespace Prilalin.SecureConnect5.Tests;

using Prilalin.Data.MSSQL;
using Prilalin.SecureConnect5.Web.Contract;
using Prilalin.SecureConnect5.Web.Service;
using Prilalin.SecureConnect5.Web.Utility;
using Xunit;

// App.config's ITF3 store on new SQLite files.
public class ServiceTests
{
	/// <summary>
	/// 40000 bytes, enough for three chunks in both directions.
	/// </summary>
	private static readonly byte[] Outbound = Enumerable.Range(0, 40000).Select(i => (byte)(i * 7)).ToArray();
	private static readonly DateTime Date = new DateTime(2026, 1, 2, 3, 4, 5);
	private static readonly LoginInformation Login = new() { AgentCode = "AGENT1", Password = "secret" };
	private static readonly SecureConnectProcess Process = new() { ProcessId = 7, ClientId = 3, Environment = EnvironmentType.Live };
	private readonly SecureConnect5Service m_service = new();

	static ServiceTests()
	{
		// Deleting sc5data first means each run starts from empty databases and folders.
		if (Directory.Exists("sc5data"))
			Directory.Delete("sc5data", true);
		// Both update folders are newer than the agent's 5.0.0, and only the newest, 5.1.0, is
		// offered.
		Directory.CreateDirectory("sc5data/updates/5.0.1");
		File.WriteAllText(Directory.CreateDirectory("sc5data/updates/5.1.0").FullName + "/new.dll", "new agent");
		foreach (var name in new[] { "highmaster", "master_live", "master_test", "log" })
			Run(name, File.ReadAllText("Data/ITF3/Schema.sql"));
		Run("highmaster", "INSERT INTO Agent (AgentCode, Password, RunAutoUpdate, RunState) VALUES ('AGENT1', 'secret', 1, 2)");
		Run("master_test", "INSERT INTO Process (Id, ClientId, AgentCode) VALUES (8, 3, 'AGENT1')");
		// Message 'a' holds one byte and 'b' the 40000 bytes; the download test asks for id 2 to
		// get 'b'.
		Run("master_live", "INSERT INTO Process (Id, ClientId, AgentCode) VALUES (7, 3, 'AGENT1'); INSERT INTO ProcessParameter VALUES (7, 'A', '1'), (7, 'B', '2');" +
			"INSERT INTO TransactionMessage (ProcessId, ClientId, FileName, FileDate, Contents, Outbound) VALUES (7, 3, 'a', @p0, @p1, 1), (7, 3, 'b', @p0, @p2, 1)",
			Date, new byte[1], Outbound);
	}

	[Fact]
	public void LoginAnswersTheAgentAndFailsOnAWrongPassword()
	{
		Assert.Equal("AGENT1", m_service.TestAgentLogin(Login).AgentCode);
		var response = m_service.TestAgentLogin(new LoginInformation { AgentCode = "AGENT1" });
		// A missing password finds no agent, so the login fails and the error text lands in the
		// log file.
		Assert.Equal(new object[] { false, 2 }, new object[] { response.Success, response.Messages.Count });
		Assert.Contains("wrong password", File.ReadAllText("sc5data/log/SecureConnect5.log"));
	}

	[Fact]
	public void ConfigurationFindsEnvironmentsAndTheirConnectionStrings()
	{
		Assert.Equal(new[] { EnvironmentType.Live, EnvironmentType.Test }, ConfigurationManager.ActiveEnvironments);
		Assert.Equal("Data Source=sc5data/master_test.db", ConfigurationManager.ITF3MasterDatabaseConnString(EnvironmentType.Test));
		Assert.Null(ConfigurationManager.ITF3MasterDatabaseConnString(EnvironmentType.Undefined));
	}

	[Fact]
	public void CheckInAnswersProcessesFilesAndUpdatesAndLogs()
	{
		var response = CheckIn();
		// Each process is written as id, environment and parameter values, so 7Live12 is process 7
		// in Live with A=1 and B=2.
		Assert.Equal(new[] { "7Live12", "8Test" }, response.Processes.Select(p => p.ProcessId + "" + p.Environment + string.Concat(p.Parameters.Select(kv => kv.Value))));
		Assert.Equal(new[] { "a", "b", "5.1.0/new.dll" }, response.ProcessFiles.Select(f => f.FileName).Concat(response.AgentFiles.Select(f => f.FileName)));
		Assert.Equal(2, response.RunState);
		Assert.NotEmpty(Run("log", "SELECT 1 FROM AgentLog JOIN ProcessLog USING (AgentCode)"));
	}

	[Fact]
	public void ProcessUploadTakesChunksInAnyOrderButNotABadOne()
	{
		// An emptied checksum makes the chunk fail without being saved.
		var bad = Chunk(2, 3);
		bad.ChunkEncryptedChecksum = "";
		Assert.False(m_service.UploadProcessFile(Login, Process, bad).Success);
		// Chunk 2 arrives first, so 0 and 1 are missing; chunk 0 then leaves only 1.
		Assert.Equal(new[] { 0, 1 }, m_service.UploadProcessFile(Login, Process, Chunk(2, 3)).MissingChunks);
		Assert.Equal(new[] { 1 }, m_service.UploadProcessFile(Login, Process, Chunk(0, 3)).MissingChunks);
		Assert.True(m_service.UploadProcessFile(Login, Process, Chunk(1, 3)).Complete);
		// The joined upload is stored as the one inbound row, with the original bytes and date.
		Assert.Equal(new object[] { Outbound, Date }, Run("master_live", "SELECT Contents, FileDate FROM TransactionMessage WHERE Outbound = 0").Single());
	}

	[Fact]
	public void AgentUploadLandsInTheAgentsFolder()
	{
		// Two chunks of 20001 and 19999 bytes; the assembled file goes to the agent's folder under
		// temp.
		m_service.UploadAgentFile(Login, null, Chunk(1, 2));
		Assert.True(m_service.UploadAgentFile(Login, null, Chunk(0, 2)).Complete);
		Assert.Equal(Outbound, File.ReadAllBytes("sc5data/temp/AGENT1/up"));
	}

	[Fact]
	public void ProcessDownloadComesInChunksUntilItsStatusIsReported()
	{
		// 16384-byte chunks split the 40000 bytes into three calls.
		var request = new FileDownloadRequest { TransactionMessageId = 2, ChunkSize = 16384 };
		Assert.Equal(Outbound, Download(r => m_service.DownloadProcessFile(Login, Process, r), request, Date));
		// Reporting Delivered with the download's FileId drops the staged copy, and the message
		// stops being pending, leaving only 'a'.
		Assert.True(m_service.UpdateFileStatus(Login, new FileStatusRequest { FileId = request.FileId, ProcessId = 7, ClientId = 3,
			Environment = EnvironmentType.Live, TransactionId = 2, TransactionMessageStatus = TransactionMessageStatus.Delivered }).Success);
		Assert.False(File.Exists("sc5data/temp/downloads/" + request.FileId));
		Assert.Equal("a", CheckIn().ProcessFiles.Single().FileName);
	}

	[Fact]
	public void UpdateFileDownloadsAndAConfirmationAloneDropsIt()
	{
		var request = new FileDownloadRequest { FileName = "5.1.0/new.dll", ChunkSize = 4 };
		// The 9-byte update file comes in chunks of 4, 4 and 1 bytes.
		Assert.Equal(9, Download(r => m_service.DownloadAgentFile(Login, null, r), request, File.GetLastWriteTime("sc5data/updates/5.1.0/new.dll")).Length);
		// ProcessId -1 names no seeded process, yet the staged copy is still expected to go.
		m_service.UpdateFileStatus(Login, new FileStatusRequest { FileId = request.FileId, ProcessId = -1, TransactionMessageStatus = TransactionMessageStatus.Failed });
		Assert.False(File.Exists("sc5data/temp/downloads/" + request.FileId));
	}

	private static List<object[]> Run(string database, string sql, params object[] parameters) =>
		new MsSqlDatabaseFactory().Query("Data Source=sc5data/" + database + ".db", sql, parameters);

	/// <summary>
	/// Agent version 5.0.0 and one empty log message each for the agent and a process, so check-in
	/// writes to both log tables.
	/// </summary>
	private AgentCheckInResponse CheckIn() => m_service.AgentCheckIn(Login, new ClientAgentInformation { AgentCode = "AGENT1", AgentVersion = "5.0.0",
		AgentStatus = new() { LogMessages = new() { new() } }, ProcessStatuses = new() { new() { LogMessages = new() { new() } } } });

	private static FileUploadRequest Chunk(int index, int total)
	{
		// Chunks are 40000 / total + 1 bytes, 13334 for three, so the last is 13332; each is
		// encrypted as the agent would send it.
		var contents = FileTransfer.Encrypt(Outbound.Skip(index * (40000 / total + 1)).Take(40000 / total + 1).ToArray(), "secret");
		return new FileUploadRequest { FileName = "up", FileDate = Date, TotalChunks = total, ChunkIndex = index, FileContents = contents,
			ChunkEncryptedChecksum = FileTransfer.Checksum(contents), FileChecksum = FileTransfer.Checksum(Outbound) };
	}

	private static byte[] Download(Func<FileDownloadRequest, FileDownloadResponse> download, FileDownloadRequest request, DateTime fileDate)
	{
		var file = new List<byte>();
		// The first pass runs with no response yet; later passes reuse the FileId it returned and
		// stop after the last chunk.
		for (FileDownloadResponse chunk = null; chunk == null || request.ChunkIndex < chunk.TotalChunks; request.ChunkIndex++)
		{
			chunk = download(request);
			request.FileId = chunk.FileId;
			byte[] plain = FileTransfer.Decrypt(chunk.FileContents, "secret");
			file.AddRange(plain);
			// Each chunk's two checksums and its date must match.
			Assert.Equal(new object[] { chunk.ChunkEncryptedChecksum, chunk.ChunkDecryptedChecksum, fileDate },
				new object[] { FileTransfer.Checksum(chunk.FileContents), FileTransfer.Checksum(plain), chunk.FileDate });
		}
		return file.ToArray();
	}
}
