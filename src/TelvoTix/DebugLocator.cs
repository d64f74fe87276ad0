namespace TelvoTix
{
	/// <summary>
	/// One compile or import message, with the contact and ladder program it points at.
	/// </summary>
	public class DebugLocator
	{
		public CompileMsg type;
		public string message;
		public XMLContact contactData;
		public XMLLadderProgram ladderProgram;

		public DebugLocator(CompileMsg type, string message)
			: this(type, message, null, null)
		{
		}

		public DebugLocator(CompileMsg type, string message, XMLContact contactData, XMLLadderProgram ladderProgram)
		{
			this.type = type;
			this.message = message;
			this.contactData = contactData;
			this.ladderProgram = ladderProgram;
		}

		public override string ToString()
		{
			return message;
		}
	}
}
