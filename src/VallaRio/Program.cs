using System;
using System.Windows.Forms;

namespace VallaRio
{
    static class Program
    {
        /// <summary>
        /// The first argument, if any, is a project file to open.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            var mainForm = new MainForm(args.Length > 0 ? args[0] : "");
            TelvoTix.IDE.ApplicationForm = mainForm;
            Application.Run(mainForm);
        }
    }
}
