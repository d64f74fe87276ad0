using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace ObroVel
{
    /// <summary>
    /// Runs a long device action off the UI thread behind a modal progress bar. The progress
    /// function returns 0..1, or a negative value once the action is done.
    /// </summary>
    public class ProgressDialog : Form
    {
        private Func<float> progressFunction;
        private Thread worker;
        private ProgressBar progressBar;
        private System.Windows.Forms.Timer timer;

        private ProgressDialog(Thread worker, Func<float> progressFunction, string description)
        {
            this.worker = worker;
            this.progressFunction = progressFunction;

            this.progressBar = new ProgressBar();
            this.timer = new System.Windows.Forms.Timer();
            this.progressBar.Location = new Point(12, 12);
            this.progressBar.Size = new Size(360, 23);
            this.progressBar.Maximum = 100;
            this.timer.Interval = 50;
            this.timer.Tick += new EventHandler(this.timer_Tick);
            this.ClientSize = new Size(384, 47);
            this.Controls.Add(this.progressBar);
            this.ControlBox = false;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ShowInTaskbar = false;
            this.Text = description;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            this.worker.Start();
            this.timer.Start();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            float progress = this.progressFunction();
            if (progress < 0 || !this.worker.IsAlive)
            {
                this.timer.Stop();
                this.Close();
                return;
            }
            this.progressBar.Value = (int)(Math.Min(progress, 1f) * 100);
        }

        public static void MonitorActionProgress(Action action, Func<float> progressFunction, string description)
        {
            var worker = new Thread(() => action());
            worker.IsBackground = true;
            using (var dialog = new ProgressDialog(worker, progressFunction, description))
            {
                dialog.ShowDialog(TelvoTix.IDE.ApplicationForm);
            }
            // The action may go on briefly after it reports done (its closing messages are shown
            // through the main form), so its results are only read once it has ended.
            while (worker.IsAlive)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static void MonitorWaitProgress(int milliseconds, string description)
        {
            var stopwatch = Stopwatch.StartNew();
            MonitorActionProgress(() => Thread.Sleep(milliseconds), () => stopwatch.ElapsedMilliseconds / (float)milliseconds, description);
        }
    }
}
