namespace TelvoTix
{
	/// <summary>
	/// The device file element a contact operand reads or writes.
	/// </summary>
	public class MonitorTarget
	{
		public FileType fileType;
		public int index;
		public FileAttribute attribute;

		public MonitorTarget(FileType fileType, int index, FileAttribute attribute)
		{
			this.fileType = fileType;
			this.index = index;
			this.attribute = attribute;
		}
	}
}
