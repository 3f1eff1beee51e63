/*
 * Reads the service's settings from the application's appSettings and connectionStrings sections
 * and exposes them as typed static members. Environments are linked through
 * EnvironmentTypeNameAttribute on EnvironmentType members: the comma-separated ActiveEnvironments
 * setting maps to enum values by attribute name, and each environment's master connection string
 * is looked up as "ITF3Master_" plus one of its attribute names. Both lookups are cached in static
 * fields after first use, so they do not see configuration changes made while running.
 */
namespace Prilalin.SecureConnect5.Web.Service
{
	using System;
	using System.Collections.Generic;
	using System.Configuration;
	using System.Linq;
	using System.Reflection;
    using Prilalin.SecureConnect5;

	public static class ConfigurationManager
	{
		/// <summary>
		/// Gets the database type to load.
		/// </summary>
		/// <value>
		/// The type of the data store.
		/// </value>
		public static string DataStoreType
		{
			get
			{
				// When the DataStoreType key is absent, the ITF3 store is chosen.
				return System.Configuration.ConfigurationManager.AppSettings["DataStoreType"] ?? "ITF3";
			}
		}

		public static string TempFilePath
		{
			get { return System.Configuration.ConfigurationManager.AppSettings["TempFileBasePath"]; }
		}

		public static string LogFilePath
		{
			get { return System.Configuration.ConfigurationManager.AppSettings["LogFileBasePath"]; }
		}

		public static string AutoUpdateBasePath
		{
			get { return System.Configuration.ConfigurationManager.AppSettings["AutoUpdateBasePath"]; }
		}

		public static int MaxFileUploadChunkSize
		{
			// int.Parse throws if the key is missing or not an integer; the setting is re-read and
			// reparsed on every call.
			get { return int.Parse(System.Configuration.ConfigurationManager.AppSettings["MaxFileUploadChunkSize"]); }
		}

		public static int MaxFileDownloadChunkSize
		{
			get { return int.Parse(System.Configuration.ConfigurationManager.AppSettings["MaxFileDownloadChunkSize"]); }
		}

		/// <summary>
		/// Caches resolved connection strings per environment and is also the lock object for
		/// ITF3MasterDatabaseConnString.
		/// </summary>
		private static readonly Dictionary<EnvironmentType, string> s_itf3MasterConnectionStrings =
			new Dictionary<EnvironmentType, string>();

		public static string ITF3MasterDatabaseConnString(EnvironmentType environment)
		{
			lock (s_itf3MasterConnectionStrings)
			{
				// A cached null is returned too, so an environment with no matching connection
				// string is resolved only once.
				if (s_itf3MasterConnectionStrings.ContainsKey(environment))
					return s_itf3MasterConnectionStrings[environment];

				var type = typeof (EnvironmentType);
				var memInfo = type.GetMember(environment.ToString()).FirstOrDefault();
				if (memInfo == null)
					return null;
				// Each attribute gives one candidate, e.g. an attribute named X gives
				// "ITF3Master_X"; the first candidate present in connectionStrings wins, otherwise
				// the result is null.
				var connectionStringNames =
					memInfo.GetCustomAttributes(typeof (EnvironmentTypeNameAttribute))
						.Cast<EnvironmentTypeNameAttribute>()
						.Select(etna => "ITF3Master_" + etna.Name)
						.ToList();
				var connectionString =
					connectionStringNames.Select(name => System.Configuration.ConfigurationManager.ConnectionStrings[name])
						.Where(css => css != null)
						.Select(css => css.ConnectionString)
						.FirstOrDefault();
				s_itf3MasterConnectionStrings.Add(environment, connectionString);
				return connectionString;
			}
		}

		private static EnvironmentType[] s_activeEnvironments;

		/// <summary>
		/// Gets the active environments.
		/// </summary>
		public static EnvironmentType[] ActiveEnvironments
		{
			// Computed on first read and then kept for the life of the process.
			get { return s_activeEnvironments ?? (s_activeEnvironments = GetActiveEnvironments()); }
		}

		private static EnvironmentType[] GetActiveEnvironments()
		{
			var environmentTypeNames = System.Configuration.ConfigurationManager.AppSettings["ActiveEnvironments"];
			var environments = environmentTypeNames
				.Split(',')
				.Select(ParseEnvironmentTypeName);
			return environments
				.Where(et => et != EnvironmentType.Undefined) // exclude invalid/unrecognized entries
				.ToArray();
		}

		private static Dictionary<string, EnvironmentType> s_environmentNames;

		private static EnvironmentType ParseEnvironmentTypeName(string name)
		{
			if (s_environmentNames == null)
			{
				var type = typeof (EnvironmentType);
				// Maps every attribute name to its enum value; ToDictionary throws if two
				// attributes share a name.
				s_environmentNames = Enum.GetValues(type)
					.Cast<EnvironmentType>()
					.SelectMany(et => type.GetMember(et.ToString())
						.SelectMany(mi => mi.GetCustomAttributes(typeof (EnvironmentTypeNameAttribute))
							.Cast<EnvironmentTypeNameAttribute>()
							.Select(etna => etna.Name))
						.Select(s => new {Name = s, EnvironmentType = et}))
					.ToDictionary(x => x.Name, x => x.EnvironmentType);
			}
			// Only the input is uppercased, so only uppercase attribute names can match; entries
			// are not trimmed, so in "A, B" the entry " B" becomes Undefined and is dropped.
			name = name.ToUpper();
			return s_environmentNames.ContainsKey(name)
				? s_environmentNames[name]
				: EnvironmentType.Undefined;
		}

		/// <summary>
		/// Gets the ITF3High connection string from the connection strings.
		/// </summary>
		/// <value>
		/// The ITF3 high connection string.
		/// </value>
		public static string ITF3HighMasterDatabase
		{
			get { return System.Configuration.ConfigurationManager.ConnectionStrings["ITF3HighMaster"].ConnectionString; }
		}

		public static string LogDatabase
		{
			get { return System.Configuration.ConfigurationManager.ConnectionStrings["LogDatabase"].ConnectionString; }
		}
	}
}
