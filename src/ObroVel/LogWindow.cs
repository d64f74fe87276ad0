/*
 * Fills a details list with one row per message, its type in the first column and its text in the
 * second, and closes on the Close button.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using TelvoTix;

namespace ObroVel
{
    /// <summary>
    /// Lists the messages of a device action, such as a ladder download.
    /// </summary>
    public class LogWindow : Form
    {
        private ListView logListView;
        private ColumnHeader typeColumn;
        private ColumnHeader messageColumn;
        private Button btnClose;

        public LogWindow(List<DebugLocator> logMessages)
        {
            this.InitializeComponent();

            foreach (var entry in logMessages)
            {
                var listItem = new ListViewItem(new[] { entry.type.ToString(), entry.ToString() });
                // The Tag keeps the whole DebugLocator on the row, including its contact and
                // ladder program.
                listItem.Tag = entry;
                this.logListView.Items.Add(listItem);
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void InitializeComponent()
        {
            this.logListView = new ListView();
            this.typeColumn = new ColumnHeader();
            this.messageColumn = new ColumnHeader();
            this.btnClose = new Button();
            this.SuspendLayout();
            this.logListView.Columns.AddRange(new ColumnHeader[] { this.typeColumn, this.messageColumn });
            this.logListView.FullRowSelect = true;
            this.logListView.Location = new Point(12, 12);
            this.logListView.Name = "logListView";
            this.logListView.Size = new Size(600, 220);
            this.logListView.View = View.Details;
            this.typeColumn.Text = "";
            this.typeColumn.Width = 70;
            this.messageColumn.Text = "Message";
            this.messageColumn.Width = 520;
            this.btnClose.Location = new Point(537, 240);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(75, 23);
            this.btnClose.Text = "Close";
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            this.ClientSize = new Size(624, 275);
            this.Controls.Add(this.logListView);
            this.Controls.Add(this.btnClose);
            this.Name = "LogWindow";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "VallaRio Log";
            this.ResumeLayout(false);
        }
    }
}
