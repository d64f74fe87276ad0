/*
 * Defines the PLC run-status byte and callbacks reporting program status, or online state with
 * registers keyed by number.
 */
using System.Collections.Generic;

public enum TelvoTixPLCStatus : byte
{
	Ready = 0,
	Running = 1,
	Paused = 2,
	Error = 3,
	Aborted = 4,
	Locked = 5,
}

namespace TelvoTix
{
	public delegate void ProgramUpdateHandler(string programName, TelvoTixPLCStatus status);

	public delegate void StatusUpdateHandler(bool online, Dictionary<uint, object> registers);
}
