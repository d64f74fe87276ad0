using System;
using System.IO;

namespace VallaRio.Tests
{
    /// <summary>
    /// While in use, the compiler's shell is a wrapper that removes the generated program.c before
    /// running the tool chain stand-in, so the tool chain fails with its own error in build.log.
    /// </summary>
    public sealed class FailingToolChain : IDisposable
    {
        private readonly string shell = Environment.GetEnvironmentVariable("ComSpec");

        public FailingToolChain()
        {
            var programSource = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SuperLogicPro", "FlexIO", "program.c");
            var wrapper = Path.Combine(TestFiles.NewFolder(), "cmd");
            File.WriteAllText(wrapper, "#!/bin/sh\nrm -f '" + programSource + "'\nexec '" + this.shell + "' \"$@\"\n");
            System.Diagnostics.Process.Start("chmod", "+x " + wrapper).WaitForExit();
            Environment.SetEnvironmentVariable("ComSpec", wrapper);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ComSpec", this.shell);
        }
    }
}
