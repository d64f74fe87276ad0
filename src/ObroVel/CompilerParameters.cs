/*
 * Wraps a hardware description as compiler parameters, so each register, file and I/O limit the
 * base compiler asks for is read from the device's hardware counts. The limits are computed on
 * each read, so changing HardwareParameters changes every later limit at once.
 */
namespace ObroVel
{
    public class CompilerParameters : TelvoTix.CompilerParameters
    {
        private Device.HWInfo hardwareParameters;

        public Device.HWInfo HardwareParameters
        {
            get
            {
                return hardwareParameters;
            }
            set
            {
                hardwareParameters = value;
            }
        }
        // Hardware counts from Hardware Features
        public override int MAX_REG_COUNT
        { get { return hardwareParameters.REGCount; } }
        public override int MAX_FLT_COUNT
        { get { return hardwareParameters.FLTCount; } }
        public override int MAX_BIN_COUNT
        { get { return hardwareParameters.BINCount; } }

        public override int MAX_TMR_COUNT
        { get { return hardwareParameters.TMRCount; } }
        public override int MAX_CTR_COUNT
        { get { return hardwareParameters.CTRCount; } }

        //IO
        public override int MAX_INP_COUNT
        { get { return hardwareParameters.InputCount; } }
        public override int MAX_OUT_COUNT
        { get { return hardwareParameters.OutputCount; } }

        public override int MAX_CW_COUNT
        { get { return hardwareParameters.CWCount; } }
        public override int MAX_CB_COUNT
        { get { return hardwareParameters.CBCount; } }
        /// <summary>
        /// Fixed at zero, whatever the hardware reports.
        /// </summary>
        public override int MAX_INTERLOCK
        { get { return 0; } }
        public override int COMMS_FILE_SIZE
        { get { return hardwareParameters.CMFCount; } }
        /// <summary>
        /// Keeps the given hardware description as the source for every count property except
        /// MAX_INTERLOCK.
        /// </summary>
        public CompilerParameters(Device.HWInfo hardwareParameters)
            : base()
        {
            this.hardwareParameters = hardwareParameters;
        }
    }
}
