/*
 * Implements the agent-facing web service: each public method passes the login and a lambda to
 * PerformOperation, which supplies a typed response and a context holding the agent, repositories
 * and log provider, and the lambda fills in that response. A single log view, upload receiver,
 * download manager and update manager are created once per type and shared by every request.
 * Check-in stores the agent's and processes' log messages, records the agent, and returns pending
 * files, chunk limits and process settings. The remaining calls confirm file status and move files
 * in numbered chunks in both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prilalin.Core.Objects;
using Prilalin.Core.Objects.Handlers;
using Prilalin.Core.Output;
using Prilalin.Core.Output.Formatting;
using Prilalin.SecureConnect5.Web.Contract;
using Prilalin.Data.Output.Formatting;
using Prilalin.SecureConnect5.Objects;
using Prilalin.SecureConnect5.Web.Data;
using Prilalin.SecureConnect5.Web.Data.Dummy;
using Prilalin.SecureConnect5.Web.Utility;
using Prilalin.Core.Events;

namespace Prilalin.SecureConnect5.Web.Service
{
	public partial class SecureConnect5Service : ISecureConnect5Service
	{
		#region Fields

		/// <summary>
		/// Built once during static initialization and read through ErrorLog by every request.
		/// </summary>
		private static volatile IView s_view = CreateLogView();
		/// <summary>
		/// These three helpers are built from configured paths and shared by all requests, so any
		/// state they keep lasts across calls.
		/// </summary>
		private static readonly FileUploadReceiver s_uploadReceiver = new FileUploadReceiver(ConfigurationManager.TempFilePath);
		private static readonly FileDownloadManager s_downloadManager = new FileDownloadManager(ConfigurationManager.TempFilePath);
		private static readonly AutoUpdateManager s_updateManager = new AutoUpdateManager(ConfigurationManager.AutoUpdateBasePath);

		#endregion

		#region Logging

		private static IView ErrorLog { get { return s_view; } }

		private static IView CreateLogView()
		{
			// The generic formatter goes to the constructor, and two more formatters are added for
			// aggregate and entity-validation exceptions.
			ITypedHandlerLookup<IExceptionFormatter> formatter = new TypedHandlerLookup<IExceptionFormatter>(new GenericExceptionFormatter());
			formatter.AddNewHandler(new AggregateExceptionFormatter());
			formatter.AddNewHandler(new DbEntityValidationExceptionFormatter());

			IEventAggregator eventAggregator = new EventAggregator();
			IView view = new View(eventAggregator, formatter);
			// This subscription links the view to the application log file at the configured path.
			view.EventObject.Subscribe(new ApplicationLogView(ConfigurationManager.LogFilePath));

			return view;
		}

		#endregion

		#region Options

		private static FileUploadReceiver UploadReceiver { get { return s_uploadReceiver; } }

		private static FileDownloadManager DownloadManager { get { return s_downloadManager; } }

		private static AutoUpdateManager UpdateManager { get { return s_updateManager; } }

		#endregion

		#region Error Handler

		/// <summary>
		/// Logs the exception, marks the response failed and appends two messages in order: a fixed
		/// notice, then the exception text. Messages already on the response are kept.
		/// </summary>
		private static void HandleErrorResponse<TResponse>(TResponse response, Exception e) where TResponse : ServiceResponse, new()
		{
			ErrorLog.Print(e, "Error in webservice request");

			response.Success = false;
			response.Messages.Add("Web service error. Consult Kestrel Technical support");
			response.Messages.Add(e.Message);
		}

		#endregion

		#region Connectivity Calls (Login/Logout)

		/// <summary>
		/// Returns the server's local time and the agent code from the context built from the
		/// login, not a value sent by the client.
		/// </summary>
		public TestAgentLoginResponse TestAgentLogin(LoginInformation li)
		{
			return PerformOperation(li, (response, context) => {
				response.ServerTime = DateTime.Now;
				response.AgentCode = context.Agent.AgentCode;
			});
		}

		public AgentCheckInResponse AgentCheckIn(LoginInformation li, ClientAgentInformation clientInfo)
		{
			return PerformOperation(li, (response, context) =>
			{
				// Log the agent and process messages sent by the client agent
				IEnumerable<AgentLogMessage> logmessages = (clientInfo.AgentStatus?.LogMessages == null) ? null : clientInfo.AgentStatus.LogMessages
																		.Select(lm => new AgentLogMessage { Message = lm.Message, MessageTime = lm.MessageTime })
																		.ToList();
				// Flattens every process status into one list, copying the client id, environment
				// and process id onto each message; two statuses with three and two messages give
				// five entries.
				IEnumerable<ProcessLogMessage> processlogmessages = clientInfo.ProcessStatuses
															.SelectMany(psr => psr.LogMessages
																.Select(sm => new ProcessLogMessage
																	{ ClientId = psr.ClientId, Environment = psr.Environment, MessageTime = sm.MessageTime, Message = sm.Message, ProcessId = psr.ProcessId }))
															.ToList();
				// The agent log list is null when the client sent no agent status or no log
				// messages.
				context.LogProvider.Log(clientInfo.AgentCode, logmessages, processlogmessages);

				// Log the client agent into the system and return all of the pending agent files and processes
				AgentStatus agentInfo = context.AgentRepository.AgentCheckIn(context.Agent,
												clientInfo.AgentVersion, clientInfo.MachineName, clientInfo.OperatingSystemName, clientInfo.MachineWordByteWidth);
				// Echoes the agent code the client reported.
				response.AgentCode = clientInfo.AgentCode;

				// Create the list of pending agent files
				List<PendingAgentFileResponse> pendingAgentFiles = new List<PendingAgentFileResponse>();
				// Send request for next agent file to update
				if (agentInfo.RunAutoUpdate)
				{
					// The update list is chosen by the version the client reported; a null result
					// leaves AgentFiles empty rather than null.
					IList<string> autoUpdateFiles = UpdateManager.GetPendingUpdateFileList(clientInfo.AgentVersion);
					if (autoUpdateFiles != null)
					{
						pendingAgentFiles.AddRange(autoUpdateFiles.Select(s => new PendingAgentFileResponse() { FileName = s, FileType = FileType.AutoUpdateFile }));
					}
				}

				// Return information to the client agent
				response.AgentFiles = pendingAgentFiles;
				// Chunk size limits come from configuration on each call, so the agent uses the
				// server's current limits.
				response.MaxDownloadChunkSize = ConfigurationManager.MaxFileDownloadChunkSize;
				response.MaxUploadChunkSize = ConfigurationManager.MaxFileUploadChunkSize;
				// Not followed by ToList, so this projection runs whenever Processes is
				// enumerated; each process's parameters are copied into a list of key/value
				// responses.
				response.Processes = agentInfo.Processes.Select(ps => new ProcessConfigurationResponse()
					{
						ProcessId = ps.Id,
						ProcessName = ps.Name,
						ProcessStatus = ps.Status,
						ProcessType = ps.Type,
						Environment = ps.Environment,
						ClientId = ps.ClientId,
						LogMode = ps.LogMode,
						Parameters = ps.Parameters.Select(kvp => new ProcessParameterResponse { Key = kvp.Key, Value = kvp.Value }).ToList()
					});
				// Builds a process object for every configured process and asks for all their
				// pending files in one call; two processes give one call with a list of two.
				response.ProcessFiles = context.ProcessRepository.GetPendingFiles(agentInfo.Processes.Select(p => context.ProcessRepository.CreateProcessObject(p.Id, p.ClientId, p.Environment)).ToList())
														.Select(ppf => new PendingProcessFileResponse
															{ ProcessId = ppf.ProcessId, Environment = ppf.Environment, FileName = ppf.FileName, FileType = ppf.FileType, TransactionMessageId = ppf.TransactionMessageId })
														.ToList();
				response.RunState = agentInfo.RunState;
			});
		}

		#endregion

		#region File Status Information

		public ServiceResponse UpdateFileStatus(LoginInformation li, FileStatusRequest status)
		{
			return PerformOperation(li, (response, context) =>
			{
				// The two updates are independent: a non-empty FileId confirms a download, and a
				// process id other than -1 with a status other than None updates that transaction.
				// One call can do both, one, or neither.
				if (!string.IsNullOrEmpty(status.FileId))
					DownloadManager.ConfirmFileDownload(status.FileId);

				if ((status.ProcessId != -1) && (status.TransactionMessageStatus != TransactionMessageStatus.None))
				{
					// Update the transaction message status 
					SCProcess process = context.ProcessRepository.CreateProcessObject(status.ProcessId, status.ClientId, status.Environment);
					context.ProcessRepository.UpdateTransactionStatus(process, status.TransactionId, status.FileName, status.TransactionMessageStatus, status.OutcomeMessage);
				}
			});
		}

		#endregion

		#region File Upload/Download

		/// <summary>
		/// Hands one chunk with its checksums to the shared receiver, then copies the receiver's
		/// success flag, completion flag and missing chunk list into the response.
		/// </summary>
		public FileUploadResponse UploadProcessFile(LoginInformation li, SecureConnectProcess process, FileUploadRequest ft)
		{
			return PerformOperation(li, (response, context) =>
				{
					// Get the process handler
					SCProcess scProcess = context.ProcessRepository.CreateProcessObject(process.ProcessId, process.ClientId, process.Environment);

					// Try and process the upload
					FileUploadProgress progress = UploadReceiver.ReceiveProcessFile(context, context.Agent, scProcess,
						ft.FileType, ft.FileName, ft.FileDate, ft.TotalChunks, ft.ChunkIndex, ft.FileContents, ft.ChunkEncryptedChecksum, ft.FileChecksum);
					response.Success = progress.Success;
					response.Complete = progress.Complete;
					response.MissingChunks = progress.MissingChunks;
				});
		}

		/// <summary>
		/// The agent code comes from the context built from the login, and the chunk goes to the
		/// shared receiver like a process upload.
		/// </summary>
		public FileUploadResponse UploadAgentFile(LoginInformation li, SecureConnectAgent agent, FileUploadRequest ft)
		{
			return PerformOperation(li, (response, context) =>
				{
					// Try and process the upload
					FileUploadProgress progress = UploadReceiver.ReceiveAgentFile(context, context.Agent.AgentCode,
						ft.FileName, ft.FileDate, ft.TotalChunks, ft.ChunkIndex, ft.FileContents, ft.ChunkEncryptedChecksum, ft.FileChecksum);
					response.Success = progress.Success;
					response.Complete = progress.Complete;
					response.MissingChunks = progress.MissingChunks;
				});
		}

		/// <summary>
		/// Asks the shared download manager for one chunk picked by transaction message, file name,
		/// type, id, chunk size and index, then copies every field of that chunk into the response.
		/// </summary>
		public FileDownloadResponse DownloadProcessFile(LoginInformation li, SecureConnectProcess process, FileDownloadRequest request)
		{
			return PerformOperation(li, (response, context) =>
				{
					// Get the process handler
					SCProcess scProcess = context.ProcessRepository.CreateProcessObject(process.ProcessId, process.ClientId, process.Environment);

					// Try and process the download request
					DownloadableFileChunk fileChunk = DownloadManager.GetProcessFileDownload(context, scProcess, request.TransactionMessageId,
						request.FileName, request.FileType, request.FileId, request.ChunkSize, request.ChunkIndex);
					response.ChunkDecryptedChecksum = fileChunk.ChunkDecryptedChecksum;
					response.ChunkEncryptedChecksum = fileChunk.ChunkEncryptedChecksum;
					response.ChunkEncryptedSize = fileChunk.ChunkEncryptedSize;
					response.ChunkIndex = fileChunk.ChunkIndex;
					response.FileChecksum = fileChunk.FileChecksum;
					response.FileContents = fileChunk.FileContents;
					response.FileDate = fileChunk.FileDate;
					response.FileId = fileChunk.FileId;
					response.FileName = fileChunk.FileName;
					response.FileType = fileChunk.FileType;
					response.TotalChunks = fileChunk.TotalChunks;
					response.TotalDecryptedFileSize = fileChunk.TotalDecryptedFileSize;
				});
		}

		/// <summary>
		/// Same chunk copy as DownloadProcessFile, but the file is picked for the logged-in agent
		/// instead of a process.
		/// </summary>
		public FileDownloadResponse DownloadAgentFile(LoginInformation li, SecureConnectAgent agent, FileDownloadRequest request)
		{
			return PerformOperation(li, (response, context) =>
			{
				// Try and process the download request
				DownloadableFileChunk fileChunk = DownloadManager.GetAgentFileDownload(context, context.Agent, request.FileName,
					request.FileType, request.FileId, request.ChunkSize, request.ChunkIndex);
				response.ChunkDecryptedChecksum = fileChunk.ChunkDecryptedChecksum;
				response.ChunkEncryptedChecksum = fileChunk.ChunkEncryptedChecksum;
				response.ChunkEncryptedSize = fileChunk.ChunkEncryptedSize;
				response.ChunkIndex = fileChunk.ChunkIndex;
				response.FileChecksum = fileChunk.FileChecksum;
				response.FileContents = fileChunk.FileContents;
				response.FileDate = fileChunk.FileDate;
				response.FileId = fileChunk.FileId;
				response.FileName = fileChunk.FileName;
				response.FileType = fileChunk.FileType;
				response.TotalChunks = fileChunk.TotalChunks;
				response.TotalDecryptedFileSize = fileChunk.TotalDecryptedFileSize;
			});
		}

		#endregion
	}
}
