/*
 * Stores process files as TransactionMessage rows in the master database of the process's
 * environment. The Outbound flag says which way a row travels: uploads go in with 0, so they never
 * show as pending, and reporting a status moves an outbound row off None and out of the pending
 * set.
 */
namespace Prilalin.SecureConnect5.Web.Data.ITF3;

using Prilalin.Data;
using Prilalin.SecureConnect5.Objects;
using Prilalin.SecureConnect5.Web.Utility;

public class SCProcessRepository(IDatabaseFactory factory, Func<EnvironmentType, string> masterConnectionStringFor,
	EnvironmentType[] activeEnvironments) : ISCProcessRepository
{
	public SCProcess CreateProcessObject(int processId, int clientId, EnvironmentType environment) =>
		new SCProcess { Id = processId, ClientId = clientId, Environment = environment };

	// Outbound messages still at status None, for processes in active environments.
	public IEnumerable<SCPendingProcessFile> GetPendingFiles(IList<SCProcess> processes) =>
		processes.Where(process => activeEnvironments.Contains(process.Environment))
			.SelectMany(process => factory.Query(masterConnectionStringFor(process.Environment),
					"SELECT Id, FileName, FileType FROM TransactionMessage WHERE ProcessId = @p0 AND ClientId = @p1 AND Outbound = 1 AND Status = @p2",
					process.Id, process.ClientId, (int)TransactionMessageStatus.None)
				.Select(row => new SCPendingProcessFile
				{
					ProcessId = process.Id, Environment = process.Environment, TransactionMessageId = Convert.ToInt32(row[0]),
					FileName = (string)row[1], FileType = (FileType)Convert.ToInt32(row[2])
				}))
			.ToList();

	/// <summary>
	/// Matches on message id and process id; fileName is not used. Status is stored as its enum
	/// number, so Delivered becomes 1.
	/// </summary>
	public void UpdateTransactionStatus(SCProcess process, int transactionId, string fileName, TransactionMessageStatus status, string outcomeMessage) =>
		factory.Query(masterConnectionStringFor(process.Environment), "UPDATE TransactionMessage SET Status = @p2, Outcome = @p3 WHERE Id = @p0 AND ProcessId = @p1",
			transactionId, process.Id, (int)status, outcomeMessage);

	public void StoreUploadedFile(SCProcess process, FileType fileType, string fileName, DateTime fileDate, byte[] contents) =>
		factory.Query(masterConnectionStringFor(process.Environment),
			"INSERT INTO TransactionMessage (ProcessId, ClientId, FileName, FileType, FileDate, Contents, Outbound) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, 0)",
			process.Id, process.ClientId, fileName, (int)fileType, fileDate, contents);

	public void WriteFileTo(SCProcess process, int transactionMessageId, string fileName, string path)
	{
		// Single throws when the message id does not belong to this process.
		var row = factory.Query(masterConnectionStringFor(process.Environment),
			"SELECT Contents, FileDate FROM TransactionMessage WHERE Id = @p0 AND ProcessId = @p1", transactionMessageId, process.Id).Single();
		// The stored date becomes the file's write time, which the download passes on as FileDate.
		FileTransfer.WriteFile(path, (byte[])row[0], Convert.ToDateTime(row[1]));
	}
}
