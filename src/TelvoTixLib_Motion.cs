/// <summary>
/// Holds motion-type codes and an MDI command code. It also holds a struct of fixed limits: a port
/// number, program and register sizes, and per-axis hardware counts. The motion types use separate
/// bits (2, 4, 8).
/// </summary>
public enum MotionType
{
	Incremental = 0x2,
	Absolute = 0x4,
	Velocity = 0x8,
}

public enum MDI_Command
{
	GCODE_0 = 0x0,
}

public struct TelvoTixLib_Motion
{
	// Constants
	public const int TELVOTIX_MCI_PORT	=	62095;

	public const int MAX_PROG_WORDS =	256;

	public const int MAX_3G_DEVICES =	10;
	public const int MAX_LADDER_COUNT=	5;

	public const int MAX_REG_SIZE	=	100;
	public const int MAX_FREG_SIZE  =   100;
	public const int MAX_BREG_SIZE	=	100;
	public const int MAX_TMR_SIZE	=	20;
	public const int MAX_CTR_SIZE	=	20;


	/// <summary>
	/// These axis and encoder counts size the arrays in LON_MCI_DeviceStatus.
	/// </summary>
	public const int TELVOTIX_MAX_AXIS		=	8;
	public const int TELVOTIX_MAX_ENC		=	10;
	public const int TELVOTIX_MAX_ADC		=	8;
	public const int TELVOTIX_MAX_DAC		=	8;
	public const int TELVOTIX_MAX_STEPGEN	=	8;		

	public const int HiCON = 30545;
	public const int DSPMC = 30562;
}
