namespace TelvoTix
{
	/// <summary>
	/// Project files are not encrypted (FileManager.ENCRYPT_FILES is false): there is nothing to
	/// decrypt, and an empty result tells the caller to read the file as plain XML.
	/// </summary>
	internal static class FileEncrypter
	{
		public static string Decrypt(string text, string element)
		{
			return "";
		}
	}
}
