/*
 * Serves a file in encrypted chunks from a staged copy. On the first request, with no file id, the
 * process store or the update manager writes the file under a new id in the downloads folder.
 * Later requests read their chunks from that copy, and ConfirmFileDownload deletes it.
 */
namespace Prilalin.SecureConnect5.Web.Utility;

using Prilalin.SecureConnect5.Objects;
using Prilalin.SecureConnect5.Web.Service;

public class FileDownloadManager(string tempFilePath)
{
	public DownloadableFileChunk GetProcessFileDownload(RequestContext context, SCProcess process, int transactionMessageId, string fileName,
		FileType fileType, string fileId, int chunkSize, int chunkIndex) =>
		GetChunk(context.Agent, fileName, fileType, fileId, chunkSize, chunkIndex,
			path => context.ProcessRepository.WriteFileTo(process, transactionMessageId, fileName, path));

	public DownloadableFileChunk GetAgentFileDownload(RequestContext context, SCAgent agent, string fileName,
		FileType fileType, string fileId, int chunkSize, int chunkIndex) =>
		GetChunk(agent, fileName, fileType, fileId, chunkSize, chunkIndex, path => context.UpdateManager.CopyUpdateFile(fileName, path));

	public void ConfirmFileDownload(string fileId) => File.Delete(StagedPath(fileId));

	private string StagedPath(string fileId) => Path.Combine(Directory.CreateDirectory(Path.Combine(tempFilePath, "downloads")).FullName, fileId);

	private DownloadableFileChunk GetChunk(SCAgent agent, string fileName, FileType fileType, string fileId, int chunkSize, int chunkIndex, Action<string> stage)
	{
		// The new id is a 32-digit GUID without dashes and is returned in FileId, so the client
		// can ask for more chunks of the same copy.
		if (string.IsNullOrEmpty(fileId))
			stage(StagedPath(fileId = Guid.NewGuid().ToString("N")));
		string path = StagedPath(fileId);
		// The whole file is read on each call. With 40000 bytes and chunkSize 16384, index 2
		// covers bytes 32768 to 39999; an index past the end gives an empty chunk.
		byte[] file = File.ReadAllBytes(path);
		byte[] chunk = file.Skip(chunkIndex * chunkSize).Take(chunkSize).ToArray();
		byte[] encrypted = FileTransfer.Encrypt(chunk, agent.Password);
		return new DownloadableFileChunk
		{
			ChunkDecryptedChecksum = FileTransfer.Checksum(chunk),
			ChunkEncryptedChecksum = FileTransfer.Checksum(encrypted),
			ChunkEncryptedSize = encrypted.Length,
			ChunkIndex = chunkIndex,
			FileChecksum = FileTransfer.Checksum(file),
			FileContents = encrypted,
			FileDate = File.GetLastWriteTime(path),
			FileId = fileId,
			FileName = fileName,
			FileType = fileType,
			TotalChunks = (file.Length + chunkSize - 1) / chunkSize,
			TotalDecryptedFileSize = file.Length
		};
	}
}
