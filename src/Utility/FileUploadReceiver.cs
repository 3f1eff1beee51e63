/*
 * Rebuilds an uploaded file from encrypted chunks. Each valid chunk is decrypted and saved as its
 * own numbered file in a folder per agent and upload. Once none are missing, they are joined,
 * checked against the whole-file checksum and handed to the store action. The chunk folder is then
 * deleted, whether or not the check passed.
 */
namespace Prilalin.SecureConnect5.Web.Utility;

using Prilalin.SecureConnect5.Objects;
using Prilalin.SecureConnect5.Web.Service;

public class FileUploadReceiver(string tempFilePath)
{
	/// <summary>
	/// Process uploads get separate chunk folders by environment, client and id, e.g. Live_3_7/up.
	/// </summary>
	public FileUploadProgress ReceiveProcessFile(RequestContext context, SCAgent agent, SCProcess process, FileType fileType, string fileName,
		DateTime fileDate, int totalChunks, int chunkIndex, byte[] contents, string chunkEncryptedChecksum, string fileChecksum) =>
		Receive(agent, $"{process.Environment}_{process.ClientId}_{process.Id}/{fileName}", totalChunks, chunkIndex, contents, chunkEncryptedChecksum,
			fileChecksum, file => context.ProcessRepository.StoreUploadedFile(process, fileType, fileName, fileDate, file));

	public FileUploadProgress ReceiveAgentFile(RequestContext context, string agentCode, string fileName,
		DateTime fileDate, int totalChunks, int chunkIndex, byte[] contents, string chunkEncryptedChecksum, string fileChecksum) =>
		Receive(context.Agent, "agent/" + fileName, totalChunks, chunkIndex, contents, chunkEncryptedChecksum,
			fileChecksum, file => FileTransfer.WriteFile(Path.Combine(tempFilePath, agentCode, fileName), file, fileDate));

	private FileUploadProgress Receive(SCAgent agent, string upload, int totalChunks, int chunkIndex,
		byte[] contents, string chunkEncryptedChecksum, string fileChecksum, Action<byte[]> store)
	{
		string folder = Directory.CreateDirectory(Path.Combine(tempFilePath, "chunks", agent.AgentCode, upload)).FullName;
		var chunks = Enumerable.Range(0, totalChunks).Select(i => Path.Combine(folder, i.ToString())).ToList();
		// A chunk with a wrong checksum is not written and Success is false, but the missing list
		// is still returned.
		var progress = new FileUploadProgress { Success = FileTransfer.Checksum(contents) == chunkEncryptedChecksum };
		if (progress.Success)
			File.WriteAllBytes(chunks[chunkIndex], FileTransfer.Decrypt(contents, agent.Password));
		progress.MissingChunks = Enumerable.Range(0, totalChunks).Where(i => !File.Exists(chunks[i])).ToList();
		if (progress.MissingChunks.Count > 0)
			return progress;
		byte[] file = chunks.SelectMany(File.ReadAllBytes).ToArray();
		progress.Success = progress.Complete = FileTransfer.Checksum(file) == fileChecksum;
		// On a mismatch every chunk is listed as missing, asking for the whole file again.
		if (progress.Complete)
			store(file);
		else
			progress.MissingChunks = Enumerable.Range(0, totalChunks).ToList();
		Directory.Delete(folder, true);
		return progress;
	}
}
