namespace Multimedia
{
	/// <summary>
	/// Note corresponding to C scale.
	/// </summary>
	public enum Note
	{
		/// <summary>
		/// Flats are aliases of the sharp below them, so there are twelve distinct values, C = 0
		/// through B = 11. DFlat == CSharp == 1, and ToString on an aliased value may return either
		/// name.
		/// </summary>
		C, CSharp, DFlat = CSharp, D, DSharp, EFlat = DSharp, E, F, FSharp, GFlat = FSharp, G, 
		/// <summary>
		/// GSharp/AFlat = 8, A = 9, ASharp/BFlat = 10, B = 11. Values count semitones up from C.
		/// </summary>
		GSharp, AFlat = GSharp, A, ASharp, BFlat = ASharp, B
	}

	/// <summary>
	/// Contains timer capabilities.
	/// </summary>
	public struct TimerCaps
	{
		/// <summary>
		/// Minimum supported timer resolution in milliseconds.
		/// </summary>
		public int periodMin;

		/// <summary>
		/// Maximum supported timer resolution in milliseconds.
		/// </summary>
		public int periodMax;
	}

	/// <summary>
	/// Specifies timer event types.
	/// </summary>
	public enum TimerMode
	{
		/// <summary>
		/// Timer event occurs once.
		/// </summary>
		OneShot = 0,
		
		/// <summary>
		/// Timer event occurs periodically.
		/// </summary>
		Periodic = 1,
		
		/// <summary>
		/// No timer event occurs after the timer has been killed.
		/// </summary>
		TIME_KILL_SYNCHRONOUS = 0x0100
	}

	/// <summary>
	/// Specifies time type for MIDI and WAVE functions.
	/// <see href = "http://msdn.microsoft.com/library/default.asp?url=/library/en-us/multimed/htm/_win32_midioutmessage.asp"/>
	/// <see href = "http://msdn.microsoft.com/library/default.asp?url=/library/en-us/wcedirectx/htm/dbgdirectx_notationhowtogettime.asp"/>
	/// </summary>
	public enum TimeType
	{
		/// <summary>
		/// Milliseconds.
		/// </summary>
		Milliseconds = 0x0001,
		
		/// <summary>
		/// Samples.
		/// </summary>
		Samples = 0x0002,
		
		/// <summary>
		/// Bytes.
		/// </summary>
		Bytes = 0x0004,

		/// <summary>
		/// Society of Motion Picture and Television Engineers (SMPTE).
		/// </summary>
		Smpte = 0x0008,
		
		/// <summary>
		/// Music Instrument Digital Interface (MIDI).
		/// </summary>
		Midi = 0x0010,
		
		/// <summary>
		/// Ticks.
		/// </summary>
		Ticks = 0x0020
	}
}
