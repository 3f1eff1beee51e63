namespace Prilalin.SecureConnect5.Web.Utility;

using System.Security.Cryptography;
using System.Text;

// Chunks travel AES-encrypted under the SHA-256 of the agent's password, the secret both sides
// hold, with a fresh IV in front. Checksums are Base64 MD5.
public static class FileTransfer
{
	public static byte[] Encrypt(byte[] plain, string password)
	{
		using (var aes = CreateAes(password))
			return aes.IV.Concat(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length)).ToArray();
	}

	public static byte[] Decrypt(byte[] encrypted, string password)
	{
		using (var aes = CreateAes(password))
		{
			aes.IV = encrypted.Take(16).ToArray();
			return aes.CreateDecryptor().TransformFinalBlock(encrypted, 16, encrypted.Length - 16);
		}
	}

	public static string Checksum(byte[] data) => Convert.ToBase64String(MD5.Create().ComputeHash(data));

	public static void WriteFile(string path, byte[] contents, DateTime fileDate)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllBytes(path, contents);
		File.SetLastWriteTime(path, fileDate);
	}

	private static Aes CreateAes(string password)
	{
		var aes = Aes.Create();
		aes.Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(password));
		return aes;
	}
}
