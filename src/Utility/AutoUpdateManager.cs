namespace Prilalin.SecureConnect5.Web.Utility;

public class AutoUpdateManager(string autoUpdateBasePath)
{
	// The files of the newest version folder above the agent's, relative to the base path; null when none is newer.
	public IList<string> GetPendingUpdateFileList(string agentVersion)
	{
		string newest = Directory.GetDirectories(autoUpdateBasePath)
			.Where(folder => Version.TryParse(Path.GetFileName(folder), out var version) && version > Version.Parse(agentVersion))
			.OrderBy(folder => Version.Parse(Path.GetFileName(folder)))
			.LastOrDefault();
		return newest == null ? null : Directory.GetFiles(newest, "*", SearchOption.AllDirectories)
			.Select(file => file.Substring(autoUpdateBasePath.Length).TrimStart(Path.DirectorySeparatorChar))
			.ToList();
	}

	public void CopyUpdateFile(string fileName, string path) => File.Copy(Path.Combine(autoUpdateBasePath, fileName), path);
}
