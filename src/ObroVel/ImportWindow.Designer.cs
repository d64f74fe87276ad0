using System;
using System.Drawing;
using System.Windows.Forms;
using TelvoTix;

namespace ObroVel
{
	public class ImportWindow : Form, IDebuggerDisplay
	{
		public System.Collections.Generic.List<DebugLocator> logMessages;

		private System.ComponentModel.IContainer components;
		private ListView importLogListView;
		private ColumnHeader locationColumn;
		private ColumnHeader messageColumn;
		private ColumnHeader iconColumn;
		private ContextMenuStrip importContextMenuStrip;
		private ToolStripMenuItem copyToolStripMenuItem;
		private ImageList imageList;
		private ColumnHeader ladderColumn;

		public ImportWindow(System.Collections.Generic.List<DebugLocator> logMessages, string text)
		{
			InitializeComponent();

			this.logMessages = logMessages;
			Text = text;
		}

		public void Display()
		{
			importLogListView.Items.Clear();

			if (logMessages != null)
			{
				foreach (var entry in logMessages)
				{
					var image = Debugger.Image.INFO;
					switch (entry.type)
					{
						case CompileMsg.ERROR: image = Debugger.Image.ERROR; break;
						case CompileMsg.WARNING: image = Debugger.Image.WARNING; break;
						case CompileMsg.INFO: image = Debugger.Image.INFO; break;
					}

					var listItem = new ListViewItem(new[] {"", (entry.ladderProgram != null ? entry.ladderProgram.ProgramName : ""), entry.ToString(),
						(entry.contactData != null ? entry.contactData.ToString() : "") });
					listItem.ImageIndex = (int) image;
					listItem.Tag = entry;

					importLogListView.Items.Add(listItem);
				}
			}

			if (importLogListView.Items.Count > 0)
			{
				Show();
			}
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			e.Cancel = true;
			Hide();

			importLogListView.Items.Clear();
			logMessages.Clear();

			base.OnClosing(e);
		}

		private void copyToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (importLogListView.SelectedItems == null || importLogListView.SelectedItems.Count == 0)
			{
				return;
			}

			var str = "";
			foreach (ListViewItem item in importLogListView.SelectedItems)
			{
				str += item.Tag + Environment.NewLine;
			}

			Clipboard.SetText(str);
		}

		public void Write(string text)
		{
			logMessages.Add(new DebugLocator(CompileMsg.INFO, text, null, null));
		}

		public void WriteLine(string text)
		{
			logMessages.Add(new DebugLocator(CompileMsg.INFO, text, null, null));
		}

		public void WriteError(DebugLocator locator)
		{
			logMessages.Add(locator);
		}

		public void Clear()
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportWindow));
			this.importLogListView = new System.Windows.Forms.ListView();
			this.iconColumn = new System.Windows.Forms.ColumnHeader();
			this.locationColumn = new System.Windows.Forms.ColumnHeader();
			this.messageColumn = new System.Windows.Forms.ColumnHeader();
			this.importContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.ladderColumn = new System.Windows.Forms.ColumnHeader();
			this.importContextMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// importLogListView
			// 
			this.importLogListView.Columns.AddRange(new ColumnHeader[] {
            this.iconColumn,
            this.ladderColumn,
            this.messageColumn,
            this.locationColumn});
			this.importLogListView.ContextMenuStrip = this.importContextMenuStrip;
			this.importLogListView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.importLogListView.FullRowSelect = true;
			this.importLogListView.Location = new System.Drawing.Point(0, 0);
			this.importLogListView.Name = "importLogListView";
			this.importLogListView.Size = new System.Drawing.Size(764, 262);
			this.importLogListView.SmallImageList = this.imageList;
			this.importLogListView.TabIndex = 1;
			this.importLogListView.UseCompatibleStateImageBehavior = false;
			this.importLogListView.View = System.Windows.Forms.View.Details;
			// 
			// iconColumn
			// 
			this.iconColumn.Text = "";
			this.iconColumn.Width = 26;
			// 
			// locationColumn
			// 
			this.locationColumn.Text = "Location";
			this.locationColumn.Width = 134;
			// 
			// messageColumn
			// 
			this.messageColumn.Text = "Message";
			this.messageColumn.Width = 312;
			// 
			// importContextMenuStrip
			// 
			this.importContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyToolStripMenuItem});
			this.importContextMenuStrip.Name = "importContextMenuStrip";
			this.importContextMenuStrip.Size = new System.Drawing.Size(103, 26);
			// 
			// copyToolStripMenuItem
			// 
			this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
			this.copyToolStripMenuItem.Size = new System.Drawing.Size(102, 22);
			this.copyToolStripMenuItem.Text = "Copy";
			this.copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
			// 
			// imageList
			// 
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer) (resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList.Images.SetKeyName(0, "error.ico");
			this.imageList.Images.SetKeyName(1, "warning.ico");
			this.imageList.Images.SetKeyName(2, "get_info.ico");
			// 
			// ladderColumn
			// 
			this.ladderColumn.Text = "Ladder Program";
			this.ladderColumn.Width = 134;
			// 
			// ImportWindow
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(764, 262);
			this.Controls.Add(this.importLogListView);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			this.Name = "ImportWindow";
			this.Text = "ImportWindow";
			this.importContextMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);

		}
	}
}
