// Stand-in for the maker's Prilalin.Data libraries. MsSqlDatabaseFactory opens each connection
// string as a SQLite database (Mono.Data.Sqlite), in place of SQL Server.
namespace Prilalin.Data
{
	// Runs SQL with parameters @p0, @p1, ... and returns the rows it selects.
	public interface IDatabaseFactory
	{
		List<object[]> Query(string connectionString, string sql, params object[] parameters);
	}
}

namespace Prilalin.Data.MSSQL
{
	using Mono.Data.Sqlite;

	public class MsSqlDatabaseFactory : IDatabaseFactory
	{
		public List<object[]> Query(string connectionString, string sql, params object[] parameters)
		{
			using (var connection = new SqliteConnection(connectionString))
			using (var command = new SqliteCommand(sql, connection))
			{
				for (int i = 0; i < parameters.Length; i++)
					command.Parameters.AddWithValue("@p" + i, parameters[i]);
				connection.Open();
				var rows = new List<object[]>();
				using (var reader = command.ExecuteReader())
					while (reader.Read())
					{
						rows.Add(new object[reader.FieldCount]);
						reader.GetValues(rows[rows.Count - 1]);
					}
				return rows;
			}
		}
	}
}

namespace Prilalin.Data.Output.Formatting
{
	using System.Data.Entity.Validation;
	using Prilalin.Core.Output.Formatting;

	public class DbEntityValidationExceptionFormatter : IExceptionFormatter
	{
		public Type HandledType => typeof(DbEntityValidationException);

		public string Format(Exception e) => e + string.Concat(((DbEntityValidationException)e).EntityValidationErrors
			.SelectMany(result => result.ValidationErrors)
			.Select(error => Environment.NewLine + error.PropertyName + ": " + error.ErrorMessage));
	}
}
