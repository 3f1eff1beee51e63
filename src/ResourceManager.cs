/*
 * Builds the service's data-access objects, choosing the implementation from the DataStoreType
 * setting on each call. "DUMMY" selects the Dummy repositories and "ITF3" the ITF3 ones backed by
 * a new MsSqlDatabaseFactory. Matching is case-sensitive, and any other value throws
 * InvalidOperationException.
 */
namespace Prilalin.SecureConnect5.Web.Service
{
	using System;
	using Prilalin.Data;
	using Prilalin.Data.MSSQL;
	using Prilalin.SecureConnect5.Web.Data;
	using Prilalin.SecureConnect5.Web.Data.Dummy;
	using Prilalin.SecureConnect5.Web.Data.ITF3;

	internal static class ResourceManager
	{
		public static ISCAgentRepository CreateAgentRepository()
		{
			switch (ConfigurationManager.DataStoreType)
			{
				case "DUMMY":
					return new Data.Dummy.SCAgentRepository();
				case "ITF3":
                    // ITF3MasterDatabaseConnString is passed as a method group, so the repository
                    // can request each environment's connection string when needed, served from
                    // that method's cache.
                    return new Data.ITF3.SCAgentRepository(new MsSqlDatabaseFactory(),
                                                      ConfigurationManager.ITF3HighMasterDatabase,
                                                      ConfigurationManager.ITF3MasterDatabaseConnString,
                                                      ConfigurationManager.ActiveEnvironments);
                default:
					throw new InvalidOperationException("Unknown DataStoreType");
			}
		}

		public static ISCProcessRepository CreateProcessRepository()
		{
			switch (ConfigurationManager.DataStoreType)
			{
				case "DUMMY":
					return new Data.Dummy.SCProcessRepository(ConfigurationManager.TempFilePath);
				case "ITF3":
                    return new Data.ITF3.SCProcessRepository(new MsSqlDatabaseFactory(),
                                                        ConfigurationManager.ITF3MasterDatabaseConnString,
                                                        ConfigurationManager.ActiveEnvironments);
                default:
					throw new InvalidOperationException("Unknown DataStoreType");
			}
		}

		public static ILogProvider CreateLogProvider()
		{
			switch (ConfigurationManager.DataStoreType)
			{
				// Only ITF3 has a log provider, so with DUMMY this also throws.
				case "ITF3":
					return new Sc4LogProvider(new MsSqlDatabaseFactory(),
						ConfigurationManager.LogDatabase);
				default:
					throw new InvalidOperationException("Unknown log provider");
			}
		}
	}
}
