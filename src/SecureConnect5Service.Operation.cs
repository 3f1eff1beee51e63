/*
 * Wraps every operation the same way: a response is created with Success set, the caller's login
 * is checked by building a RequestContext, and the operation fills in the response. Any exception,
 * a failed login included, goes to HandleErrorResponse, and the response is returned either way.
 */
namespace Prilalin.SecureConnect5.Web.Service;

using Prilalin.SecureConnect5.Objects;
using Prilalin.SecureConnect5.Web.Contract;
using Prilalin.SecureConnect5.Web.Data;
using Prilalin.SecureConnect5.Web.Utility;

public partial class SecureConnect5Service
{
	// C# infers no type from an untyped lambda, so each response type has an overload.
	private static TestAgentLoginResponse PerformOperation(LoginInformation li, Action<TestAgentLoginResponse, RequestContext> operation) => Perform(li, operation);

	private static AgentCheckInResponse PerformOperation(LoginInformation li, Action<AgentCheckInResponse, RequestContext> operation) => Perform(li, operation);

	private static ServiceResponse PerformOperation(LoginInformation li, Action<ServiceResponse, RequestContext> operation) => Perform(li, operation);

	private static FileUploadResponse PerformOperation(LoginInformation li, Action<FileUploadResponse, RequestContext> operation) => Perform(li, operation);

	private static FileDownloadResponse PerformOperation(LoginInformation li, Action<FileDownloadResponse, RequestContext> operation) => Perform(li, operation);

	private static TResponse Perform<TResponse>(LoginInformation li, Action<TResponse, RequestContext> operation) where TResponse : ServiceResponse, new()
	{
		var response = new TResponse { Success = true };
		try
		{
			// The context is built inside the try, so a wrong login becomes an error response; the
			// tests expect Success false and two messages for it.
			operation(response, new RequestContext(li, UpdateManager));
		}
		catch (Exception e)
		{
			HandleErrorResponse(response, e);
		}
		return response;
	}
}

public class RequestContext
{
	private ILogProvider m_logProvider;

	public RequestContext(LoginInformation li, AutoUpdateManager updateManager)
	{
		AgentRepository = ResourceManager.CreateAgentRepository();
		// Because the login is checked first, no process repository is created for a caller who
		// fails it.
		Agent = AgentRepository.GetAgent(li.AgentCode, li.Password)
			?? throw new UnauthorizedAccessException("Unknown agent code or wrong password");
		ProcessRepository = ResourceManager.CreateProcessRepository();
		UpdateManager = updateManager;
	}

	public SCAgent Agent { get; }

	public ISCAgentRepository AgentRepository { get; }

	public ISCProcessRepository ProcessRepository { get; }

	public AutoUpdateManager UpdateManager { get; }

	/// <summary>
	/// Created on first use and kept for the rest of the request.
	/// </summary>
	public ILogProvider LogProvider => m_logProvider ?? (m_logProvider = ResourceManager.CreateLogProvider());
}
