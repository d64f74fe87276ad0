using System;
using System.IO;

namespace VallaRio.Tests
{
    /// <summary>
    /// Paths of the repository, its test data and a fresh temporary folder per test.
    /// </summary>
    public static class TestFiles
    {
        public static readonly string Repository = FindRepository();

        public static string Data(string name) => Path.Combine(Repository, "tests", "VallaRio.Tests", "Data", name);

        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "vallario-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Copies a data file into folder, optionally under another name.</summary>
        public static string Copy(string name, string folder, string newName = null)
        {
            var target = Path.Combine(folder, newName ?? name);
            File.Copy(Data(name), target, true);
            return target;
        }

        private static string FindRepository()
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(folder, "stubs")))
                folder = Path.GetDirectoryName(folder);
            return folder;
        }
    }
}
