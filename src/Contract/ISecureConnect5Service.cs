/*
 * WCF contract of the service. Every operation takes the agent code and password first, and each
 * call is checked on its own. Process operations name their process by id, client id and
 * environment, and uploads and downloads move one chunk per call.
 */
namespace Prilalin.SecureConnect5.Web.Contract;

using System.ServiceModel;

[ServiceContract]
public interface ISecureConnect5Service
{
	[OperationContract]
	TestAgentLoginResponse TestAgentLogin(LoginInformation li);

	[OperationContract]
	AgentCheckInResponse AgentCheckIn(LoginInformation li, ClientAgentInformation clientInfo);

	[OperationContract]
	ServiceResponse UpdateFileStatus(LoginInformation li, FileStatusRequest status);

	[OperationContract]
	FileUploadResponse UploadProcessFile(LoginInformation li, SecureConnectProcess process, FileUploadRequest ft);

	[OperationContract]
	FileUploadResponse UploadAgentFile(LoginInformation li, SecureConnectAgent agent, FileUploadRequest ft);

	[OperationContract]
	FileDownloadResponse DownloadProcessFile(LoginInformation li, SecureConnectProcess process, FileDownloadRequest request);

	[OperationContract]
	FileDownloadResponse DownloadAgentFile(LoginInformation li, SecureConnectAgent agent, FileDownloadRequest request);
}
