using System;
using System.IO;

namespace VallaRio.Tests
{
    /// <summary>
    /// While in use, the compiler's shell is a wrapper that runs a shell command before the tool
    /// chain stand-in: removing the generated program.c makes the tool chain fail with its own
    /// error in build.log.
    /// </summary>
    public sealed class WrappedToolChain : IDisposable
    {
        /// <summary>The C file the compiler generates for the tool chain.</summary>
        public static readonly string ProgramSource = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SuperLogicPro", "FlexIO", "program.c");

        public static WrappedToolChain Failing() => new WrappedToolChain("rm -f '" + ProgramSource + "'");

        private readonly string shell = Environment.GetEnvironmentVariable("ComSpec");

        public WrappedToolChain(string command)
        {
            var wrapper = Path.Combine(TestFiles.NewFolder(), "cmd");
            File.WriteAllText(wrapper, "#!/bin/sh\n" + command + "\nexec '" + this.shell + "' \"$@\"\n");
            System.Diagnostics.Process.Start("chmod", "+x " + wrapper).WaitForExit();
            Environment.SetEnvironmentVariable("ComSpec", wrapper);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ComSpec", this.shell);
        }
    }
}
