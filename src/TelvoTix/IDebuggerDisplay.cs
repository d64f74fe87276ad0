/*
 * Output surface for debugger text, error locations and clearing.
 */
using System.Windows.Forms;

namespace TelvoTix
{
	public interface IDebuggerDisplay
	{
		void Write(string text);
		void WriteLine(string text);
		void WriteError(DebugLocator locator);
		void Clear();
	}
}
