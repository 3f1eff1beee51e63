/*
 * Enums shared by the contract and the stores; EnvironmentTypeName can tag an environment value
 * with several names, and Undefined carries none.
 */
namespace Prilalin.SecureConnect5;

public enum EnvironmentType
{
	Undefined,
	[EnvironmentTypeName("LIVE")] Live,
	[EnvironmentTypeName("TEST")] Test
}

[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public class EnvironmentTypeNameAttribute(string name) : Attribute
{
	public string Name => name;
}

public enum FileType { ProcessFile, AutoUpdateFile }

public enum TransactionMessageStatus { None, Delivered, Failed }
