/*
 * Callback signature taking an XML ladder program and its project.
 */
namespace TelvoTix
{
	public delegate void CompileEvent(XMLLadderProgram program, TelvoTix_Project project);
}
