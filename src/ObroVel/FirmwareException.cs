/*
 * Turns a device exception record into .NET exceptions with a readable message. FirmwareException
 * masks the type into a code and looks up its description. LadderProgramException also splits the
 * rung field into rung and subroutine rung, and appends both to the same message.
 */
using System;

namespace ObroVel
{
    public class FirmwareException : Exception
    {
        private uint exceptionAddress;
        private uint exceptionCode;
        protected string message;

        public uint ExceptionAddress => exceptionAddress;
        public uint ExceptionCode => exceptionCode;

        public override string Message => message;

        public FirmwareException(Device.ExceptionData exceptionData)
        {
            exceptionAddress = exceptionData.address;
            // The masked code is the index into the description table below.
            exceptionCode = exceptionData.type & 0x4EFFFFFF;

            var mExceptionList = new string[] {"Interrupt", "Undefined", "Undefined", "Undefined", "Load/fetch address error",
                                    "Store address error", "Instruction bus error", "Data bus error", "Syscall", "Breakpoint",
                                    "Reserved instruction", "Coprocessor unusable", "Arithmetic overflow", "Trap", "Reserved",
                                    "Reserved", "Reserved", "Reserved", "Reserved"
                                  };

            // Codes 0 to 18 have table entries, and any higher code reads "Unknown Error".
            var exception = exceptionCode < mExceptionList.Length ? mExceptionList[exceptionCode] : "Unknown Error";

            message = $"Firmware Address: 0x{exceptionAddress:X}\nError Code: {exceptionCode}\nDescription: {exception}";
        }

        public override string ToString() => Message;
    }

    public class LadderProgramException : FirmwareException
    {
        private int rungNumber;
        private int subRungNumber;

        public int RungNumber => rungNumber;
        public int SubRungNumber => subRungNumber;

        public LadderProgramException(Device.ExceptionData exceptionData) : base(exceptionData)
        {
            // The low 16 bits give the rung and the high 16 bits the subroutine rung. For example,
            // 0x00030012 gives rung 18 and subroutine rung 3.
            rungNumber = (int)(exceptionData.rungNumber & 0x0000FFFF);
            subRungNumber = (int)(exceptionData.rungNumber >> 16 & 0x0000FFFF);

            message += $"\n\nLadder Rung: {rungNumber}\nSubroutine Rung: {subRungNumber}";
        }
    }
}
