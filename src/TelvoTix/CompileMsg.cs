/*
 * Classifies compiler messages as error, warning or info.
 */
namespace TelvoTix
{
	public enum CompileMsg
	{
		ERROR =		0x21,
		WARNING =	0x23,
		INFO =		0x7E,
	}
}
