namespace TelvoTix
{
	/// <summary>
	/// Hands compile messages to the windows the application registers.
	/// </summary>
	public static class Debugger
	{
		/// <summary>
		/// Image indices of the message icons.
		/// </summary>
		public enum Image
		{
			ERROR,
			WARNING,
			INFO,
		}

		public static IDebuggerDisplay buildWindow;
		public static IDebuggerDisplay outputWindow;

		public static void WriteError(DebugLocator locator)
		{
			buildWindow?.WriteError(locator);
		}

		public static void WriteLine(string text)
		{
			outputWindow?.WriteLine(text);
		}
	}
}
