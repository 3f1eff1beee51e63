/*
 * Keeps process files as plain files under the temp path, one folder tree per environment and
 * process id. Every method goes through Folder, which creates the folder if needed, so a process
 * never seen before simply has no files.
 */
namespace Prilalin.SecureConnect5.Web.Data.Dummy;

using Prilalin.SecureConnect5.Objects;
using Prilalin.SecureConnect5.Web.Utility;

// The trial store: a folder per process. Its "out" files are pending, uploads land in "in", and
// a reported file moves to a folder named after its status.
public class SCProcessRepository(string tempFilePath) : ISCProcessRepository
{
	public SCProcess CreateProcessObject(int processId, int clientId, EnvironmentType environment) =>
		new SCProcess { Id = processId, ClientId = clientId, Environment = environment };

	/// <summary>
	/// TransactionMessageId stays 0 here, since files are known only by name.
	/// </summary>
	public IEnumerable<SCPendingProcessFile> GetPendingFiles(IList<SCProcess> processes) =>
		processes.SelectMany(process => Directory.GetFiles(Folder(process, "out")).Select(file => new SCPendingProcessFile
			{ ProcessId = process.Id, Environment = process.Environment, FileName = Path.GetFileName(file), FileType = FileType.ProcessFile }))
			.ToList();

	/// <summary>
	/// File.Move throws if the status folder already holds that name; once moved, the file is no
	/// longer listed as pending.
	/// </summary>
	public void UpdateTransactionStatus(SCProcess process, int transactionId, string fileName, TransactionMessageStatus status, string outcomeMessage) =>
		File.Move(Path.Combine(Folder(process, "out"), fileName), Path.Combine(Folder(process, status.ToString()), fileName));

	public void StoreUploadedFile(SCProcess process, FileType fileType, string fileName, DateTime fileDate, byte[] contents) =>
		FileTransfer.WriteFile(Path.Combine(Folder(process, "in"), fileName), contents, fileDate);

	/// <summary>
	/// The transaction message id is not used; the file is found by name alone.
	/// </summary>
	public void WriteFileTo(SCProcess process, int transactionMessageId, string fileName, string path) =>
		File.Copy(Path.Combine(Folder(process, "out"), fileName), path);

	private string Folder(SCProcess process, string name) =>
		Directory.CreateDirectory(Path.Combine(tempFilePath, "processes", process.Environment.ToString(), process.Id.ToString(), name)).FullName;
}
