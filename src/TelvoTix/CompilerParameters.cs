/*
 * Supplies the default limits behind Compiler.Parameters: register, float, binary, timer and
 * counter counts come from TelvoTixLib_Motion constants, and the input, output, CW, CB, interlock
 * and comms-file limits are 0. Every property is virtual, so a platform subclass can replace any
 * one of them.
 */
namespace TelvoTix
{
	/// <summary>
	/// Limits the compiler checks addresses against; a platform overrides them with its own.
	/// </summary>
	public class CompilerParameters
	{
		public virtual int MAX_REG_COUNT { get { return TelvoTixLib_Motion.MAX_REG_SIZE; } }
		public virtual int MAX_FLT_COUNT { get { return TelvoTixLib_Motion.MAX_FREG_SIZE; } }
		public virtual int MAX_BIN_COUNT { get { return TelvoTixLib_Motion.MAX_BREG_SIZE; } }
		public virtual int MAX_TMR_COUNT { get { return TelvoTixLib_Motion.MAX_TMR_SIZE; } }
		public virtual int MAX_CTR_COUNT { get { return TelvoTixLib_Motion.MAX_CTR_SIZE; } }
		public virtual int MAX_INP_COUNT { get { return 0; } }
		public virtual int MAX_OUT_COUNT { get { return 0; } }
		public virtual int MAX_CW_COUNT { get { return 0; } }
		public virtual int MAX_CB_COUNT { get { return 0; } }
		public virtual int MAX_INTERLOCK { get { return 0; } }
		public virtual int COMMS_FILE_SIZE { get { return 0; } }
	}
}
