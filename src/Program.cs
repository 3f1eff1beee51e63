/*
 * Hosts the service from its configuration until Enter is pressed; disposing the host at the end
 * closes it.
 */
namespace Prilalin.SecureConnect5.Web.Service;

using System.ServiceModel;

public static class Program
{
	public static void Main()
	{
		using (var host = new ServiceHost(typeof(SecureConnect5Service)))
		{
			host.Open();
			Console.WriteLine("SecureConnect5Service listening at " + host.BaseAddresses[0] + "; press Enter to stop.");
			Console.ReadLine();
		}
	}
}
