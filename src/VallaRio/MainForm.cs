/*
 * Runs the main window of a tool that keeps a project of devices and ladder programs and compares
 * it with the devices found on the network. The constructor assigns this form's methods to static
 * hooks on _3GComms, FileManager, ProjectConfiguration and Compiler. Scans, project loads, saves
 * and closes, and compiles then call back here, and several of those callbacks wrap their work in
 * Invoke so it runs on the form's thread. Network devices appear as owner-drawn tiles in one tab
 * per adapter, held in networkListViews under a key built from the adapter address. Project
 * devices fill lvDeviceList and ladder programs fill lvProgramList. Programs opened for editing
 * are written to temp files and watched by timer2, which offers to re-import them when they
 * change.
 */
namespace VallaRio
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Windows.Forms;
    using TelvoTix;
    using ObroVel;

    /// <summary>
    /// The constructor assigns this form's handlers to static hooks and to the static instance
    /// field, so a second MainForm would take over every callback from the first.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Shared log window: the constructor makes it both Debugger.buildWindow and
        /// Debugger.outputWindow, so compile and import messages collect here. Import paths call
        /// Close before importing and Display afterwards.
        /// </summary>
        private ImportWindow importWindow = new ImportWindow(new System.Collections.Generic.List<DebugLocator>(), "VallaRio Import Log");

        /// <summary>
        /// Assigned as the last step of the constructor, so CurrentInstance returns null until
        /// construction has finished.
        /// </summary>
        private static MainForm instance = null;
        public static MainForm CurrentInstance => instance;

        public static NetworkInterface nwkInstance;

        /// <summary>
        /// Project path given to the constructor; MainForm_Load opens it only when it is neither
        /// null nor empty, so the empty default means the form starts with no project.
        /// </summary>
        string ArgFile = "";
        /// <summary>
        /// One entry per external editor started by EditLadderProgram. It holds the temp .ldr path,
        /// the program name it maps back to (the file name without its extension), the file's write
        /// time when watching began, and the editor process whose exit ends the watch.
        /// </summary>
        private class FileWatchInfo
        {
            public string fullPath;
            public string programName;
            public DateTime lastModificationTime;
            public System.Diagnostics.Process process;
            public int retryCounter = 4;

            public FileWatchInfo(System.Diagnostics.Process process)
            {
                // Process.Start(path) builds the process's StartInfo from that path, so FileName
                // here is the exported temp file rather than the editor program.
                this.fullPath = process.StartInfo.FileName;
                this.programName = Path.GetFileNameWithoutExtension(process.StartInfo.FileName);
                // Baseline for timer2_Tick: any later write time that differs from this one, newer
                // or older, counts as a change.
                this.lastModificationTime = File.GetLastWriteTime(process.StartInfo.FileName);
                this.process = process;
            }
        };

        /// <summary>
        /// Each process is disposed and the list is cleared when a project starts loading or is
        /// closed, so edits to the previous project's temp files aren't offered for import into the
        /// next one.
        /// </summary>
        private System.Collections.Generic.List<FileWatchInfo> watchFiles = new System.Collections.Generic.List<FileWatchInfo>();

        /// <summary>
        /// Centres label text, and is also passed to MeasureString so the measured label size
        /// matches the drawn layout.
        /// </summary>
        private StringFormat listViewItemFormat = new StringFormat();
        private ImageAttributes highlightImageAttributes = new ImageAttributes();
        private ImageAttributes restrictedImageAttributes = new ImageAttributes();

        private System.Collections.Generic.Dictionary<long, ListView> networkListViews = new System.Collections.Generic.Dictionary<long, ListView>();
        public static int nwklistViewLastAddedDeviceCounter = 0;

        /// <summary>
        /// Bold copy of the form font, used for the REM, BL, PRG and EXT badges drawn over device
        /// icons.
        /// </summary>
        private Font boldFont;
        private Brush systemHighlightBrush;

        private const int maxDevices = 250;
        private const byte DEV_IN_NWK = 0x1;
        private const byte DEV_IN_PROJECT = 0x2;

        /// <summary>
        /// Red cross from resources, drawn at 24x24 over a device icon when the device reports a
        /// runtime error.
        /// </summary>
        private Bitmap exceptionImage;

        /// <summary>
        /// Open DevicePropertiesForm windows. devicePropertiesToolStripMenuItem_Click focuses a
        /// window whose ID matches instead of opening a second one, and because the list is static
        /// it is shared by every MainForm.
        /// </summary>
        public static System.Collections.Generic.List<DevicePropertiesForm> propertiesList = new System.Collections.Generic.List<DevicePropertiesForm>();
        /// <summary>
        /// Sort direction shared by both lists' column-click handlers. Each click on either list
        /// flips it, so the direction a click gives also depends on earlier clicks in the other
        /// list.
        /// </summary>
        bool AscSort = true;
        public MainForm(string fArg = "")
        {
            this.InitializeComponent();

            this.ActiveProjectLabel.Text = "";

            MainForm.nwkInstance = new NetworkInterface();
            ArgFile = fArg;

            // Replaces the designer's fixed title text with the running assembly version.
            this.Text = "VallaRio (v" + typeof(Program).Assembly.GetName().Version.ToString() + ")";

            // Each handler is wrapped in the delegate type its hook expects; the Func<bool> form
            // carries OnProjectDisposeStart's answer back to FileManager.
            Action evScanDevicesEnd = new Action(OnScanDevicesEnd);
            Func<bool> evCloseProjectStart = new Func<bool>(OnProjectDisposeStart);
            Action evCloseProjectEnd = new Action(OnProjectDisposeEnd);
            Action evLoadProjectStart = new Action(OnProjectLoadStart);
            Action<bool> evLoadProjectEnd = new Action<bool>(OnProjectLoadEnd);
            Action evSaveProjectEnd = new Action(OnProjectSaveEnd);
            Action evProjectConfigChanged = new Action(OnProjectDeviceListUpdated);
            LadderUpdateAction evLadderUpdated = new LadderUpdateAction(OnLadderProgramUpdated);
            CompileEvent evCompileStart = new CompileEvent(OnCompileStart);
            CompileEvent evCompileEnd = new CompileEvent(OnCompileEnd);

            // These use plain assignment, not +=, so each static hook ends up calling this form's
            // method.
            _3GComms.OnScanDevicesEnd = evScanDevicesEnd;
            TelvoTix.FileManager.OnProjectDisposeStart = evCloseProjectStart;
            TelvoTix.FileManager.OnProjectDisposeEnd = evCloseProjectEnd;
            TelvoTix.FileManager.OnProjectLoadStart = evLoadProjectStart;
            TelvoTix.FileManager.OnProjectLoadEnd = evLoadProjectEnd;
            TelvoTix.FileManager.OnProjectSaveEnd = evSaveProjectEnd;
            ProjectConfiguration.OnDeviceListUpdated = evProjectConfigChanged;
            ProjectConfiguration.OnLadderProgramUpdated = evLadderUpdated;
            TelvoTix.Compiler.OnCompileStart = evCompileStart;
            TelvoTix.Compiler.OnCompileEnd = evCompileEnd;

            Debugger.buildWindow = this.importWindow;
            Debugger.outputWindow = this.importWindow;

            this.exceptionImage = VallaRio.Properties.Resources.redx.ToBitmap();

            // The first three rows scale red by 0.8, green by 1.1 and blue by 1.5, and the last
            // row adds 0.8 to blue, so selected icons turn bluish. A mid-grey pixel of 0.5 becomes
            // red 0.4, green 0.55 and blue 0.75 + 0.8, clamped to 1.
            this.highlightImageAttributes.SetColorMatrix(
                new ColorMatrix(new float[][]
                {
                    new float[]{ 0.8f,  0.0f,  0.0f,  0.0f,  0.0f},
                    new float[]{ 0.0f,  1.1f,  0.0f,  0.0f,  0.0f},
                    new float[]{ 0.0f,  0.0f,  1.5f,  0.0f,  0.0f},
                    new float[]{ 0.0f,  0.0f,  0.0f,  1.0f,  0.0f},
                    new float[]{ 0.0f,  0.0f,  0.8f,  0.0f,  1.0f}
                }));

            // Halves red, green and blue, keeps 0.4 of alpha and adds 0.3 to each colour, giving a
            // faded grey look. A white pixel becomes 0.8 grey at 0.4 opacity, and a black one
            // becomes 0.3 grey.
            this.restrictedImageAttributes.SetColorMatrix(
                new ColorMatrix(new float[][]
                {
                    new float[]{ 0.5f,  0.0f,  0.0f,  0.0f,  0.0f},
                    new float[]{ 0.0f,  0.5f,  0.0f,  0.0f,  0.0f},
                    new float[]{ 0.0f,  0.0f,  0.5f,  0.0f,  0.0f},
                    new float[]{ 0.0f,  0.0f,  0.0f,  0.4f,  0.0f},
                    new float[]{ 0.3f,  0.3f,  0.3f,  0.0f,  1.0f}
                }));

            this.listViewItemFormat.Alignment = StringAlignment.Center;

            // The mask clears bit 0x20 of the alpha byte, so an opaque highlight colour with alpha
            // 0xFF gets alpha 0xDF (223) and the selection fill behind the label is slightly
            // see-through.
            this.systemHighlightBrush = new SolidBrush(Color.FromArgb(SystemColors.Highlight.ToArgb() & unchecked((int)0xdfffffff))); //HACK: setting alpha
            this.boldFont = new Font(this.Font, FontStyle.Bold);

            instance = this;
        }

        /// <summary>
        /// Runs once when the form first shows. Each chained assignment sets Enabled and Visible
        /// together, which hides the hex switch menu and its two items and forces the bootloader
        /// item to be visible and enabled.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            // HACK: neutralize inaccesible controls
            this.setHexSwitchModeToolStripMenuItem.Enabled = this.setHexSwitchModeToolStripMenuItem.Visible = false;
            this.enableHexSwitchesToolStripMenuItem.Enabled = this.enableHexSwitchesToolStripMenuItem.Visible = false;
            this.disableHexSwitchesToolStripMenuItem.Enabled = this.disableHexSwitchesToolStripMenuItem.Visible = false;
            this.bootloaderToolStripMenuItem.Enabled = this.bootloaderToolStripMenuItem.Visible = true;

            this.lvDeviceList.LargeImageList = this.DeviceImageList;

            this.prBarSyncDownload.Value = 0;
            this.pbarConfigDownload.Value = 0;

            if ((ArgFile != null) && (ArgFile != ""))
                TelvoTix.FileManager.OpenProject(ArgFile);

            // Every item in both device context menus starts disabled.
            // OnContextMenuNetworkDevicesOpening and contextMenuStripProjectDevices_VisibleChanged
            // enable items again from the selection each time a menu shows.
            ToolStripItem[] controls = new ToolStripItem[this.contextMenuStripNwkDevices.Items.Count];
            this.contextMenuStripNwkDevices.Items.CopyTo(controls, 0);
            foreach (ToolStripItem control in controls)
                control.Enabled = false;

            controls = new ToolStripItem[this.contextMenuStripProjectDevices.Items.Count];
            this.contextMenuStripProjectDevices.Items.CopyTo(controls, 0);
            foreach (ToolStripItem control in controls)
                control.Enabled = false;

            // HACK: Need to show Import Window to init. Otherwise crash on compile error
            this.importWindow.Show();
            this.importWindow.Hide();

            // HACK: snap window to full height
            this.WindowState = FormWindowState.Minimized;
            this.WindowState = FormWindowState.Normal;
            this.Focus();
            this.Show();

            // Starts in local mode; btnRemoteConnect_Click is the only handler here that sets this
            // flag to true.
            _3GComms.remoteIPConnection = false;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
        }


        /// <summary>
        /// Owner-draw handler for the network tiles: each tile stacks the icon over its label. For
        /// bounds of 100x80 at the origin, a 32x32 icon and a 26 px label, the cell is 58 px tall.
        /// The icon goes to (34, 11) and is then moved down 5 to (34, 16), and the label's top is
        /// 16 + 32 - 5 = 43, so it overlaps the icon's bottom by 5 px.
        /// </summary>
        private void OnNetworkListViewDrawItems(object sender, DrawListViewItemEventArgs e)
        {
            {
                var image = e.Item.ImageList.Images[e.Item.ImageIndex];
                var labelSize = e.Graphics.MeasureString(e.Item.Text, e.Item.Font, e.Bounds.Width, this.listViewItemFormat);

                Size cellSize = image.Size + new Size(0, (int)labelSize.Height);
                Point imageLocation = e.Bounds.Location + new Size(e.Bounds.Width / 2 - image.Width / 2, e.Bounds.Height / 2 - cellSize.Height / 2);
                imageLocation += new Size(0, 5);

                var labelRect = new RectangleF(
                    new PointF(e.Bounds.Location.X + (e.Bounds.Width / 2) - (labelSize.Width / 2f), imageLocation.Y + (float)image.Height - 5),
                    labelSize);

                // The label area is first filled with the item's BackColor, which OnScanDevicesEnd
                // sets from the project comparison, so the mismatch colour shows behind the text.
                using (var bkgBrush = new SolidBrush(e.Item.BackColor))
                {
                    e.Graphics.FillRectangle(bkgBrush, labelRect);
                }

                // Selection wins over grouping. Selected items get the tinted icon, a translucent
                // highlight fill and white text. Items with any group get the faded icon and grey
                // text; OnScanDevicesEnd puts only restricted-download devices of the first
                // hardware case in a group. All other items are drawn unchanged.
                if (e.Item.Selected)
                {
                    e.Graphics.DrawImage(image, new Rectangle(imageLocation, image.Size), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, this.highlightImageAttributes);
                    e.Graphics.FillRectangle(this.systemHighlightBrush, labelRect);
                    e.Graphics.DrawString(e.Item.Text, e.Item.Font, Brushes.White, labelRect, this.listViewItemFormat);
                }
                else
                    if (e.Item.Group != null)
                {
                    e.Graphics.DrawImage(image, new Rectangle(imageLocation, image.Size), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, this.restrictedImageAttributes);
                    e.Graphics.DrawString(e.Item.Text, e.Item.Font, Brushes.DimGray, labelRect, this.listViewItemFormat);
                }
                else
                {
                    e.Graphics.DrawImageUnscaled(image, imageLocation);
                    e.Graphics.DrawString(e.Item.Text, e.Item.Font, Brushes.Black, labelRect, this.listViewItemFormat);
                }


                // Badges need the NetworkDevice stored in Tag; an item without one stops here with
                // no badges.
                var device = e.Item.Tag as NetworkDevice;
                if (device == null)
                    return;

                // At most one mode badge is drawn. Remote IO takes precedence over bootloader, and
                // bootloader over program mode; the badge sits 2 px left of and 4 px above the
                // icon's top-left corner.
                if (device.RemoteIO)
                    e.Graphics.DrawString("REM", this.boldFont, Brushes.Blue, imageLocation - new Size(2, 4));
                else if (device.BootloaderMode)
                    e.Graphics.DrawString("BL", this.boldFont, Brushes.Red, imageLocation - new Size(2, 4));
                else if (device.ProgramMode)
                    e.Graphics.DrawString("PRG", this.boldFont, Brushes.Red, imageLocation - new Size(2, 4));

                // The EXT badge and the error cross don't depend on the mode badge or on each
                // other. EXT goes to the right of the icon and the cross over its lower-left area.
                if (device.ActivationExtendedLookup)
                    e.Graphics.DrawString("EXT", this.boldFont, Brushes.Blue, imageLocation + new Size(image.Width - 2, 8));
                if (device.RuntimeErrorDetected)
                    e.Graphics.DrawImage(this.exceptionImage, new Rectangle(imageLocation + new Size(4, 8), new Size(24, 24)));
            }
        }

        /// <summary>
        /// The wait cursor set here is reset by OnCompileEnd; both are the Compiler hooks assigned
        /// in the constructor.
        /// </summary>
        private void OnCompileStart(XMLLadderProgram ladderProgram, TelvoTix_Project project)
        {
            Cursor.Current = Cursors.WaitCursor;
        }

        /// <summary>
        /// A failed compile logs a COMPILE FAILED entry first. Every DebugLocator the program
        /// collected is logged afterwards whether or not it compiled, so messages from a successful
        /// build also reach the log.
        /// </summary>
        private void OnCompileEnd(XMLLadderProgram ladderProgram, TelvoTix_Project project)
        {
            Cursor.Current = Cursors.Default;

            if (!ladderProgram.compiled)
                Debugger.WriteError(new DebugLocator(CompileMsg.ERROR, "COMPILE FAILED", null, ladderProgram));
            foreach (DebugLocator locator in ladderProgram.debugMessages)
                Debugger.WriteError(locator);

            if (FileManager.ActiveProject == null)
                return;

            foreach(LadderProgram lp in FileManager.ActiveProject.LadderLibrary)
            {
                if (project == lp.Project)
                {
                    lp.Project = project;
                    return;
                }
            }
        }



        /// <summary>
        /// Rebuilds lvDeviceList from the active project through Invoke, since it is also the
        /// OnDeviceListUpdated hook. With no active project the list is only cleared. Each row
        /// shows the device IP, the assigned program name or NOT ASSIGNED, that program's checksum
        /// in hex or 0, and YES or NO for remote IO. For example, checksum 4660 shows as 1234.
        /// </summary>
        private void OnProjectDeviceListUpdated()
        {
            this.Invoke(new Action(() =>
            {
                this.lvDeviceList.Items.Clear();

                if (FileManager.ActiveProject == null)
                    return;

                foreach (XMLDevice device in FileManager.ActiveProject.DeviceList)
                {
                    // A program name that GetLadderProgram can't resolve is shown as NOT ASSIGNED
                    // with checksum 0.
                    var ladderProgram = FileManager.ActiveProject.GetLadderProgram(device.LadderProgramFileName);

                    System.Windows.Forms.ListViewItem lvItem = new System.Windows.Forms.ListViewItem(new string[]{
                        new IPAddress(device.Config.NetworkIP).ToString(),
                        (ladderProgram==null ? "NOT ASSIGNED" : device.LadderProgramFileName),
                        (ladderProgram==null ? "0" : ladderProgram.Checksum.ToString("X")),
                        (device.Config.RemoteIO ? "YES" : "NO")});

                    // Tag holds the XMLDevice; the device-list handlers read it back with 'as
                    // XMLDevice' and skip rows without one.
                    lvItem.Tag = device;
                    this.lvDeviceList.Items.Add(lvItem);
                }
                // Sorts with the ListViewItemSorter set by the last column click or, before any
                // click, in the designer's ascending order on the first column.
                lvDeviceList.Sort();
            }));
        }

        /// <summary>
        /// Scan-end hook from _3GComms. It rebuilds every adapter's tiles from
        /// _3GComms.networkDevices. When a project with devices is open, it colours each tile by
        /// comparing the device's live configuration and ladder checksum with the project, and then
        /// it warns about project devices that weren't found.
        /// </summary>
        private void OnScanDevicesEnd()
        {
            this.Invoke(new Action(() =>
            {
                // Clear all network lists
                foreach (var listView in this.networkListViews.Values)
                {
                    listView.Items.Clear();
                }

                var restrictedLadderDownloadGroup = new ListViewGroup();
                    foreach (var pair in _3GComms.networkDevices)
                    {
                        // A device on an adapter with no tab of that name gets a new tab and list
                        // view here. Unlike those made in btnScanNetwork_Click and
                        // btnRemoteConnect_Click, this list view isn't owner-drawn, so its tiles
                        // use standard ListView drawing.
                        if (!this.networkTabControl.TabPages.ContainsKey(pair.Value.AdapterIP.ToString()))
                        {
                            var networkAdapterPage = new TabPage();
                            networkAdapterPage.Name = networkAdapterPage.Text = pair.Value.AdapterIP.ToString();
                            networkAdapterPage.Tag = pair.Value.AdapterIP;
                            this.networkTabControl.TabPages.Add(networkAdapterPage);

                            var networkAdapterListView = new ListView();
                            networkAdapterPage.Controls.Add(networkAdapterListView);
                            networkAdapterListView.Dock = DockStyle.Fill;
                            networkAdapterListView.ContextMenuStrip = this.contextMenuStripNwkDevices;
                            networkAdapterListView.LargeImageList = this.DeviceImageList;

                            var newAdapterKey = BitConverter.ToUInt32(IPAddress.Parse(pair.Value.AdapterIP.ToString()).GetAddressBytes(), 0);
                            networkListViews.Add(newAdapterKey, networkAdapterListView);
                        }

                        ListViewItem lvItem = new ListViewItem();
                        lvItem.Group = null;
                        lvItem.Text = pair.Value.ToString();
                        // In remote mode the remote device address is added on a second line and
                        // the tile turns yellow; the project comparison below can still replace
                        // that colour.
                        if (_3GComms.remoteIPConnection)
                        {
                            lvItem.Text += "\n" + _3GComms.remote3GIPAddr.ToString();
                            lvItem.BackColor = Color.Yellow;
                        }

                        lvItem.Tag = pair.Value;
                        // The hardware revision picks the icon index in DeviceImageList. The first
                        // three values share image 0 and are the only ones that can join the
                        // restricted group, the FlexIO value uses image 6, and any other value
                        // uses image 1.
                        switch (pair.Value.HardwareRevision)
                        {
                            case 0x5732:
                            case 0x5733:
                            case 0x5734:
                                lvItem.ImageIndex = 0;

                                if (pair.Value.RestrictedLadderDownload)
                                    lvItem.Group = restrictedLadderDownloadGroup;
                                break;
                            case 0x8732:    //FlexIO
                                lvItem.ImageIndex = 6;
                                break;
                            default:
                                lvItem.ImageIndex = 1;
                                break;
                        }

                        // Same key formula as when the tab was created, so the lookup finds the
                        // list view made above or by btnScanNetwork_Click.
                        var adapterKey = BitConverter.ToUInt32(IPAddress.Parse(pair.Value.AdapterIP.ToString()).GetAddressBytes(), 0);
                        this.networkListViews[adapterKey].Items.Add(lvItem);

                        //
                        // Mark Devices Compared to the project
                        //
                        if ((FileManager.ActiveProject != null) && (FileManager.ActiveProject.DeviceList.Length > 0))
                        {
                            // Colouring only runs with an open project that has at least one
                            // device, and only for network devices found in it by ID; all other
                            // tiles keep their default or remote yellow colours.
                            var cfgMisMatch = false;
                            var ladderMisMatch = false;

                            XMLDevice device = FileManager.ActiveProject.GetDevice(pair.Value.ID);
                            if (device != null)
                            {
                                ObroVel.Device.Config devConfig;
                                // Reads the live configuration over the network for each matched
                                // device on every scan.
                                ObroVel.Device.GetConfiguration(pair.Value.AdapterIP, pair.Value.ID, out devConfig, true);

                                cfgMisMatch = !_3GComms.MemoryCompare(device.Config, devConfig);

                                LadderProgram ladderProgram = FileManager.ActiveProject.GetLadderProgram(device.LadderProgramFileName);
                                if (ladderProgram != null)
                                {
                                    // A ladder mismatch needs a resolvable program whose checksum
                                    // differs from the device's; without one, ladderMisMatch stays
                                    // false.
                                    ladderMisMatch = ((pair.Value.LadderChecksum != ladderProgram.Checksum));

                                    if (!cfgMisMatch && device.Config.RemoteIO && devConfig.RemoteIO)
                                        ladderMisMatch = false; //if remote is ON both projectLadder and device ladder are 0x0000 and should not be a mismatch
                                }

                                // The colours match the legend boxes: magenta for config only,
                                // orange for ladder only, gray with white text for both, and lime
                                // for neither. For example, a device with matching config and
                                // checksum 0x1A2B, against a project program of 0x1A2C, shows
                                // orange.
                                if (cfgMisMatch && !ladderMisMatch)
                                {
                                    lvItem.ForeColor = Color.Black;
                                    lvItem.BackColor = Color.Magenta;
                                }
                                else
                                    if (!cfgMisMatch &&  ladderMisMatch)
                                    {
                                        lvItem.ForeColor = Color.Black;
                                        lvItem.BackColor = Color.Orange;
                                    }
                                    else
                                        if (cfgMisMatch && ladderMisMatch)
                                        {
                                            lvItem.ForeColor = Color.White;
                                            lvItem.BackColor = Color.Gray;
                                        }
                                        else
                                        {
                                            lvItem.ForeColor = Color.Black;
                                            lvItem.BackColor = Color.Lime;
                                        }
                            }
                        }
                    }

                if (FileManager.ActiveProject == null)
                    return;

                // Check if all devices of projects are online
                string deviceConnectionErrors = "";
                // Builds a comma list of project device IDs missing from networkDevices. With IDs
                // 3 and 7 missing, the warning reads "Device(s): 3, 7, were not found on the
                // network."
                foreach (var device in FileManager.ActiveProject.DeviceList)
                {
                    if (_3GComms.networkDevices.Keys.Contains(device.Config.DeviceID) == false)
                        deviceConnectionErrors += device.Config.DeviceID + ", ";
                }
                if (!String.IsNullOrEmpty(deviceConnectionErrors))
                {
                    MessageBox.Show("Device(s): " + deviceConnectionErrors + "were not found on the network.", "Device Mismatch", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }));
        }

        /// <summary>
        /// Saves in place when a path is known and newProjectPath is false; otherwise it asks for a
        /// file name and saves there. It returns false when the dialog is cancelled or the save
        /// reports failure, which is how OnProjectDisposeStart keeps the project open.
        /// </summary>
        private bool SaveProject(bool newProjectPath = false)
        {
            if ((newProjectPath == false) && (String.IsNullOrEmpty(FileManager.ActiveProjectPath) == false))
                return TelvoTix.FileManager.SaveProject();

            bool success = false;
            using (SaveFileDialog saveProjectFile = new SaveFileDialog())
            {
                // AddExtension appends d3gx when the user types a name without an extension.
                saveProjectFile.DefaultExt = "d3gx";
                saveProjectFile.AddExtension = true;
                saveProjectFile.RestoreDirectory = true;
                saveProjectFile.Title = "Where do you want to store new project?";
                saveProjectFile.InitialDirectory = @"C:/";
                saveProjectFile.Filter = TelvoTix.FileManager.ProjectFilter;

                if (saveProjectFile.ShowDialog() == DialogResult.OK)
                {
                    success = TelvoTix.FileManager.SaveProject(saveProjectFile.FileName);
                }

                saveProjectFile.Dispose();
            }

            return success;
        }

        /// <summary>
        /// FileManager.OnProjectLoadStart hook. Disposing a Process only releases this form's
        /// handle: the editors keep running, but their files are no longer watched.
        /// </summary>
        private void OnProjectLoadStart()
        {
            Cursor.Current = Cursors.WaitCursor;
            this.watchFiles.ForEach(watch => watch.process.Dispose());
            this.watchFiles.Clear();
        }

        /// <summary>
        /// The cursor is reset even on failure, but the buttons and lists are only enabled after a
        /// successful load. OnLadderProgramUpdated(null) fills the program list and auto-assigns
        /// programs by checksum before the device list is rebuilt. The import window opens only if
        /// it already holds messages.
        /// </summary>
        private void OnProjectLoadEnd(bool success)
        {
            Cursor.Current = Cursors.Default;

            if (!success)
                return;

            this.Invoke(new Action(() =>
            {
                if (string.IsNullOrEmpty(FileManager.ActiveProjectPath))
                    this.ActiveProjectLabel.Text = "Active Project: <new project>";
                else
                    this.ActiveProjectLabel.Text = "Active Project: " + FileManager.ActiveProjectPath;

                this.btnCloseProject.Enabled = true;
                this.btnAddDevice.Enabled = true;
                this.btnSaveProject.Enabled = true;
                this.btnAnalyze.Enabled = true;
                this.ladderProjectGroupbox.Enabled = true;
                OnLadderProgramUpdated(null);
                OnProjectDeviceListUpdated();

                if (this.importWindow.logMessages.Count > 0)
                    this.importWindow.Display();
            }));
        }

        /// <summary>
        /// Runs after FileManager saves and reports the path that is now active.
        /// </summary>
        private void OnProjectSaveEnd()
        {
            this.Invoke(new Action(() =>
            {
                System.Windows.Forms.MessageBox.Show("Project Saved: " + FileManager.ActiveProjectPath, "VallaRio");
            }));
        }

        /// <summary>
        /// Called before FileManager disposes a project, and its result says whether disposal goes
        /// ahead. Invoke runs the lambda synchronously on the UI thread, so dispose is set before
        /// the return. Cancel keeps the project, No falls through and closes without saving, and an
        /// unmodified project closes straight away.
        /// </summary>
        private bool OnProjectDisposeStart()
        {
            bool dispose = false;

            this.Invoke(new Action(() =>
            {
                if (FileManager.ProjectModified)
                {
                    switch (System.Windows.Forms.MessageBox.Show("Project is modified, do you want to save ?", "VallaRio", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
                    {
                        case DialogResult.Cancel:
                            dispose = false;
                            return;
                        // The project is saved and then closed. If the Save As dialog is
                        // cancelled or the save fails, the project is kept open.
                        case DialogResult.Yes:
                            if (!this.SaveProject())
                                return;
                            break;
                    }
                }

                // This teardown only runs on the paths that end with dispose set to true.
                this.watchFiles.ForEach(watch => watch.process.Dispose());
                this.watchFiles.Clear();
                // The program list is emptied here because OnLadderProgramUpdated returns without
                // clearing it when no project is active.
                this.lvProgramList.Items.Clear();
                this.ActiveProjectLabel.Text = "";
                this.btnCloseProject.Enabled = false;
                this.btnAddDevice.Enabled = false;
                this.btnSaveProject.Enabled = false;
                this.btnAnalyze.Enabled = false;
                this.ladderProjectGroupbox.Enabled = false;
                this.prBarSyncDownload.Value = 0;
                this.pbarConfigDownload.Value = 0;
                dispose = true;
            }));

            return dispose;
        }

        /// <summary>
        /// Runs after disposal. The refresh calls clear lvDeviceList if no project remains, and the
        /// import window is closed.
        /// </summary>
        private void OnProjectDisposeEnd()
        {
            this.Invoke(new Action(() =>
            {
                OnLadderProgramUpdated(null);
                OnProjectDeviceListUpdated();
                importWindow.Close();
            }));
        }

        /// <summary>
        /// Returns the NetworkDevices selected in the current adapter tab, found through the
        /// IPAddress in the tab's Tag and the shared key formula. Each missing piece (no tab, a Tag
        /// that isn't an IPAddress, no list view for the key, no selection) yields an empty list,
        /// never null. Items without a NetworkDevice Tag are skipped. All results share one adapter
        /// because each list view holds only that adapter's devices.
        /// </summary>
        System.Collections.Generic.List<NetworkDevice> GetSelectedNetworkDevices()
        {
            var selectedDevices = new System.Collections.Generic.List<NetworkDevice>();

            if (this.networkTabControl.SelectedTab == null)
                return selectedDevices;

            var adapterAddress = this.networkTabControl.SelectedTab.Tag as System.Net.IPAddress;
            if (adapterAddress == null)
                return selectedDevices;

            var adapterKey = BitConverter.ToUInt32(IPAddress.Parse(adapterAddress.ToString()).GetAddressBytes(), 0);
            if (networkListViews.ContainsKey(adapterKey) == false || networkListViews[adapterKey].SelectedItems.Count == 0)
                return selectedDevices;

            foreach (ListViewItem lvItem in networkListViews[adapterKey].SelectedItems)
            {
                NetworkDevice device = lvItem.Tag as NetworkDevice;
                if (device == null)
                    continue;

                selectedDevices.Add(device);
            }

            return selectedDevices;
        }

        /// <summary>
        /// Opens a ladder program in the application associated with .ldr files. A program already
        /// being watched, matched by name ignoring case, isn't exported again. Instead the user is
        /// told and its editor window is brought forward, and any error from that is shown in a
        /// message box.
        /// </summary>
        private void EditLadderProgram(LadderProgram ladderProgram)
        {
            foreach (FileWatchInfo fileWatch in this.watchFiles)
            {
                if (String.Compare(fileWatch.programName, ladderProgram.ProgramName, true) == 0)
                {
                    try
                    {
                        System.Windows.Forms.MessageBox.Show("ERROR: Ladder program is already open in another editor", "VallaRio");
                        Win32.SetForegroundWindow(fileWatch.process.MainWindowHandle);
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show(ex.Message, "VallaRio");
                    }
                    return;
                }
            }

            // The export path is the temp folder plus the program name and .ldr, so program Pump
            // becomes <temp path>Pump.ldr. Writing it replaces any earlier export with the same
            // name.
            string exportPath = Path.GetTempPath() + ladderProgram.ProgramName + ".ldr";
            // timer2 stays off while the file is written and the editor starts, and is turned back
            // on once the watch entry exists.
            this.timer2.Enabled = false;
            using (TextWriter textWriter = new StreamWriter(exportPath))
            {
                textWriter.Write(ladderProgram.Code);
                textWriter.Dispose();
            }

            var editorProcess = System.Diagnostics.Process.Start(exportPath);
            // No process is returned when the file is handed to an editor that is already running.
            if (editorProcess != null)
                watchFiles.Add(new FileWatchInfo(editorProcess));
            this.timer2.Enabled = true;
        }

        /// <summary>
        /// Asks for confirmation, sends the remote IO state to each device and lists the IDs that
        /// failed. It then rescans the remote device or the local network so the tiles show the new
        /// state, and reports failures only after that. With a project open, the user may copy the
        /// state into the configs of the matching project devices; devices not in the project are
        /// skipped.
        /// </summary>
        private void SetRemoteIO(System.Collections.Generic.List<NetworkDevice> networkDevices, bool state)
        {
            if (MessageBox.Show("Turn " + (state ? "ON" : "OFF") + " selected device(s) remote IO setting?", "VallaRio", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                return;

            this.Cursor = Cursors.WaitCursor;
            string errorList = "";
            foreach (var device in networkDevices)
            {
                if (_3GComms.SetDeviceRemoteIO(device, state) == false)
                    errorList += device.ID + ", ";
            }
            this.Cursor = Cursors.Default;

            if (_3GComms.remoteIPConnection)
                _3GComms.QueryRemote3GDeviceInfo(_3GComms.remote3GAdapter, _3GComms.remote3GIPAddr);
            else
                _3GComms.ScanNetworkDevices();

            if (String.IsNullOrEmpty(errorList) == false)
                System.Windows.Forms.MessageBox.Show("Download failed on device(s): " + errorList, "VallaRio", MessageBoxButtons.OK, MessageBoxIcon.Error);

            if (FileManager.ActiveProject == null)
                return;

            if (System.Windows.Forms.MessageBox.Show("Apply changes to the current project?", "Edit Device Configuration", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                return;
            foreach (NetworkDevice device in networkDevices)
            {
                XMLDevice projectDevice = FileManager.ActiveProject.GetDevice(device.ID);
                if (projectDevice == null)
                    continue;

                projectDevice.Config.RemoteIO = state;
            }
            OnProjectDeviceListUpdated();
        }

        private void btnActiveProject_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog openProjectFile = new OpenFileDialog())
            {
                openProjectFile.Filter = FileManager.ProjectFilter;
                if (openProjectFile.ShowDialog() != DialogResult.OK)
                    return;

                TelvoTix.FileManager.OpenProject(openProjectFile.FileName);
                openProjectFile.Dispose();
            }
        }

        //
        // Use to update lvProgramList after adding new programs, deleting programs, or updating 
        // Will also assign ladder programs to the correct devices whenever new ladder programs are added
        //
        public void OnLadderProgramUpdated(LadderProgram[] updatedLadders)
        {
            if (FileManager.ActiveProject == null)
                return;

            lvProgramList.Items.Clear();
            foreach (LadderProgram ladder in FileManager.ActiveProject.LadderLibrary)
            {
                // The columns are the program name, the checksum in hex and the first entry of
                // ladder.Text.
                var lvItem = new ListViewItem(new string[]{
                    ladder.ProgramName,
                    ladder.Checksum.ToString("X"),
                    ladder.Text[0]});

                lvItem.Tag = ladder;
                lvProgramList.Items.Add(lvItem);

                //---------------------------------------------------------------------------------------

                foreach (XMLDevice device in FileManager.ActiveProject.DeviceList)
                {
                    // A device is pointed at this ladder only when it already names a program (not
                    // empty, and not containing NOT ASSIGN in any letter case), is online, and has
                    // a live checksum equal to this ladder's. The outer loop runs over every
                    // ladder, so a later ladder with the same checksum overwrites an earlier one:
                    // if ladders A and B are both 0x1234, the devices end up on B.
                    if (String.IsNullOrEmpty(device.LadderProgramFileName))
                        continue;
                    if (device.LadderProgramFileName.ToUpper().Contains("NOT ASSIGN"))
                        continue;
                    if (!_3GComms.networkDevices.ContainsKey(device.Config.DeviceID))
                        continue;
                    if (_3GComms.networkDevices[device.Config.DeviceID].LadderChecksum != ladder.Checksum)
                        continue;

                    device.LadderProgramFileName = ladder.ProgramName;
                }
            }
            // Refreshes the device list so the new assignments show.
            OnProjectDeviceListUpdated();
            lvProgramList.Sort();
            return;
        }

        private void newProject_Click(object sender, EventArgs e)
        {
            TelvoTix.FileManager.CreateNewProject();
        }

        /// <summary>
        /// Imports several ladder files at once. Files for which ImportProject returns null are
        /// skipped, the rest are added to the project in one call, and the import window then shows
        /// whatever was logged.
        /// </summary>
        private void ImportLadder_Click(object sender, EventArgs e)
        {
            if (FileManager.ActiveProject == null)
            {
                MessageBox.Show("ERROR: This action requires a VallaRio Project", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            importWindow.Close();
            string[] files = null;
            using (OpenFileDialog openProject = new OpenFileDialog())
            {
                openProject.Multiselect = true;
                openProject.Filter = TelvoTix.FileManager.LadderFilter;
                if (openProject.ShowDialog() == DialogResult.OK)
                    files = openProject.FileNames;
                openProject.Dispose();
            }

            if ((files == null) || (files.Length == 0))
                return;

            Cursor.Current = Cursors.WaitCursor;

            System.Collections.Generic.List<TelvoTix.LadderProgram> importedLadders = new System.Collections.Generic.List<LadderProgram>();
            foreach (string path in files)
            {
                var program = TelvoTix.FileManager.ImportProject(path);
                if (program != null)
                    importedLadders.Add(program);
            }
            FileManager.ActiveProject.AddLadderProgram(importedLadders.ToArray());

            this.importWindow.Display();
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Closing the window disposes the project through the same FileManager call as the Close
        /// Project button.
        /// </summary>
        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            TelvoTix.FileManager.DisposeProject();
        }

        private void ExportLadder_Click(object sender, EventArgs e)
        {
            if (FileManager.ActiveProject == null)
            {
                MessageBox.Show("ERROR: This action requires a VallaRio Project", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            using (LadderProgramList ladderProgramList = new LadderProgramList(FileManager.ActiveProject.LadderLibrary))
            {
                ladderProgramList.ShowDialog();
                ladderProgramList.Dispose();
            }
        }

        private void btnCloseProject_Click(object sender, EventArgs e)
        {
            TelvoTix.FileManager.DisposeProject();
        }

        /// <summary>
        /// Adds a device built only from the editor's configuration; this code sets no ladder
        /// program name.
        /// </summary>
        private void btnAddDevice_Click(object sender, EventArgs e)
        {
            if (FileManager.ActiveProject == null)
            {
                MessageBox.Show("ERROR: No active project is present", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            using (DeviceConfigEditor editor = new DeviceConfigEditor())
            {
                if (editor.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var device = new XMLDevice();
                    device.Config = editor.DeviceConfig;
                    FileManager.ActiveProject.AddDevice(device);
                }
                editor.Dispose();
            }
        }

        /// <summary>
        /// Also the lvDeviceList DoubleClick handler. It needs exactly one selected row. Configure
        /// edits the project device's Config through ref, and a SUCCESS result refreshes the list.
        /// </summary>
        private void updateProgramToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.lvDeviceList.SelectedItems.Count != 1)
                return;

            var device = this.lvDeviceList.SelectedItems[0].Tag as XMLDevice;
            if (device == null)
                return;

            if (DeviceConfigEditor.Configure(ref device.Config) == ConfigResult.SUCCESS)
            {
                //No need to write config back to device, only LadderProg and RemoteIO items are writable here
                //use downloadConfigurationToolStripMenuItem to write all config items to device.
                this.OnProjectDeviceListUpdated();
            }
        }

        private void btnSaveProject_Click(object sender, EventArgs e)
        {
            this.SaveProject();
        }

        /// <summary>
        /// Starts a fresh local scan. Remote mode is turned off, and every tab and list view is
        /// rebuilt, one per adapter from GetNetworkAdapters, before ScanNetworkDevices runs. This
        /// way the scan-end hook finds an owner-drawn list view for each known adapter.
        /// </summary>
        private void btnScanNetwork_Click(object sender, EventArgs e)
        {
            _3GComms.remoteIPConnection = false;
            this.networkTabControl.TabPages.Clear();
            this.networkListViews.Clear();

            foreach (var networkAdapterAddress in _3GComms.GetNetworkAdapters().Keys.ToArray())
            {
                var networkAdapterPage = new TabPage();
                networkAdapterPage.Name = networkAdapterPage.Text = networkAdapterAddress.ToString();
                networkAdapterPage.Tag = networkAdapterAddress;
                this.networkTabControl.TabPages.Add(networkAdapterPage);

                var networkAdapterListView = new ListView();
                networkAdapterPage.Controls.Add(networkAdapterListView);
                networkAdapterListView.Dock = DockStyle.Fill;
                networkAdapterListView.ContextMenuStrip = this.contextMenuStripNwkDevices;
                networkAdapterListView.LargeImageList = this.DeviceImageList;
                networkAdapterListView.OwnerDraw = true;
                networkAdapterListView.UseCompatibleStateImageBehavior = false;
                networkAdapterListView.DrawItem += OnNetworkListViewDrawItems;

                var adapterKey = BitConverter.ToUInt32(IPAddress.Parse(networkAdapterAddress.ToString()).GetAddressBytes(), 0);
                networkListViews.Add(adapterKey, networkAdapterListView);
            }

            _3GComms.ScanNetworkDevices();
        }

        /// <summary>
        /// Downloads ladder programs to the selected network devices through _3GComms. A non-empty
        /// list of DebugLocators opens a modal log.
        /// </summary>
        private void downloadLadderCodeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (FileManager.ActiveProject == null)
            {
                MessageBox.Show("ERROR: This action requires a VallaRio Project", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            var networkDevices = this.GetSelectedNetworkDevices();
            if (networkDevices.Count == 0)
                return;

            System.Collections.Generic.List<TelvoTix.DebugLocator> debugLocators = _3GComms.DownloadLadderPrograms(networkDevices);
                if ((debugLocators != null) && (debugLocators.Count > 0))
                {
                    using (LogWindow logWindow = new LogWindow(debugLocators))
                    {
                        logWindow.ShowDialog();
                        logWindow.Dispose();
                    }
                }
        }

        /// <summary>
        /// For each selected network device not yet in the project, this reads its live config,
        /// checks that the reported DeviceID matches, and names the library ladder whose checksum
        /// equals the device's. Devices already in the project and ID mismatches each get their own
        /// error box. Read failures are collected into one message at the end.
        /// </summary>
        private void addToProjectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (FileManager.ActiveProject == null)
            {
                MessageBox.Show("ERROR: This action requires a VallaRio Project", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            string containsError = string.Empty;

            System.Collections.Generic.List<XMLDevice> devices = new System.Collections.Generic.List<XMLDevice>();

            foreach (var networkDevice in this.GetSelectedNetworkDevices())
            {
                var projectDevice = FileManager.ActiveProject.GetDevice(networkDevice.ID);
                if (projectDevice != null)
                {
                    MessageBox.Show("ERROR: Device: " + networkDevice.ID + " is already on project", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    continue;
                }
                ObroVel.Device.Config devConfig;
                if (ObroVel.Device.GetConfiguration(networkDevice.AdapterIP, networkDevice.ID, out devConfig) != 0)
                {
                    containsError += networkDevice.ID + ", ";
                    continue;
                }

                projectDevice = new XMLDevice();
                projectDevice.Config = devConfig;

                if (projectDevice.Config.DeviceID != networkDevice.ID)
                {
                    MessageBox.Show("ERROR: Unable to add Device " + networkDevice.ID + ". IP Address Mismatch.", "VallaRio");
                    continue;
                }

                projectDevice.LadderProgramFileName = "";
                // The loop scans the whole library without breaking, so with duplicate checksums
                // the last match wins; with no match the name stays empty.
                for (int ladN = 0; ladN < FileManager.ActiveProject.LadderLibrary.Length; ladN++)
                {
                    if (FileManager.ActiveProject.LadderLibrary[ladN].Checksum == networkDevice.LadderChecksum)
                        projectDevice.LadderProgramFileName = FileManager.ActiveProject.LadderLibrary[ladN].ProgramName;
                }

                devices.Add(projectDevice);
            }
            // Adds the batch and marks the project modified even when no device qualified.
            FileManager.ActiveProject.AddDevice(devices.ToArray());
            FileManager.ProjectModified = true;

            if (!String.IsNullOrEmpty(containsError))
                MessageBox.Show("No or bad reply from device(s): " + containsError + "\n\n", "Devices Not Added To Project", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Edits and writes the configuration of every selected device at once. Passing the first
        /// device's AdapterIP for all of them works because the selection comes from one adapter's
        /// list view. A rescan follows only when Configure returns REBOOT.
        /// </summary>
        private void Edit_DownloadConfigurationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var networkDevices = this.GetSelectedNetworkDevices();
            if (networkDevices.Count == 0)
                return;

            //
            // Configure device
            //

            System.Collections.Generic.List<byte> slaveIDs = new System.Collections.Generic.List<byte>();
            foreach (var networkDevice in networkDevices)
                slaveIDs.Add(networkDevice.ID);

            if (DeviceConfigEditor.Configure(networkDevices[0].AdapterIP, slaveIDs.ToArray()) == ConfigResult.REBOOT)
            {
                if (_3GComms.remoteIPConnection)
                    _3GComms.QueryRemote3GDeviceInfo(_3GComms.remote3GAdapter, _3GComms.remote3GIPAddr);
                else
                    _3GComms.ScanNetworkDevices();
            }

        }

        /// <summary>
        /// Counts four kinds of difference between the network and the project and shows them in
        /// AnalyzeDevices in this order: missing, new, ladder mismatch, misconfigured. A device
        /// whose config can't be read counts as misconfigured. Project devices 1, 2, 3 against
        /// network devices 2, 3, 4 give missing 1 and new 1.
        /// </summary>
        private void OnAnalyzeDevicesButtonClicked(object sender, EventArgs e)
        {
            if (FileManager.ActiveProject == null)
            {
                MessageBox.Show("ERROR: This action requires a VallaRio Project", "", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return;
            }

            //
            // Analysis results
            //
            int newDevices = 0;
            int missingDevices = 0;
            int misconfiguredDevices = 0;
            int missingLadderDevices = 0;

            foreach (var pair in _3GComms.networkDevices)
            {
                var projectDevice = FileManager.ActiveProject.GetDevice(pair.Value.ID);
                // New devices are counted and skipped, so projectDevice is non-null for the checks
                // below.
                if ((projectDevice == null) && (pair.Value != null))
                {
                    newDevices++;
                    continue;
                }

                ObroVel.Device.Config devConfig;
                if ((ObroVel.Device.GetConfiguration(pair.Value.AdapterIP, pair.Value.ID, out devConfig) != 0) || (_3GComms.MemoryCompare(projectDevice.Config, devConfig) == false))
                    misconfiguredDevices++;

                // The ladder check only covers devices that name a program; a name that can't be
                // resolved also counts as a mismatch.
                if(String.IsNullOrEmpty(projectDevice.LadderProgramFileName) == false)
                {
                    LadderProgram ladderProgram = FileManager.ActiveProject.GetLadderProgram(projectDevice.LadderProgramFileName);
                    if ((ladderProgram == null) || (ladderProgram.Checksum != pair.Value.LadderChecksum))
                        missingLadderDevices++;
                }
            }

            foreach (var projectDevice in FileManager.ActiveProject.DeviceList)
            {
                if (_3GComms.networkDevices.ContainsKey(projectDevice.Config.DeviceID) == false)
                    missingDevices++;
            }

            AnalyzeDevices analyzeIPs = new AnalyzeDevices(new string[] {
                missingDevices.ToString(), 
                newDevices.ToString(), 
                missingLadderDevices.ToString(), 
                misconfiguredDevices.ToString()});
            analyzeIPs.ShowDialog();
            analyzeIPs.Dispose();
        }

        /// <summary>
        /// After a Yes, removes the project devices selected in lvDeviceList; rows whose Tag isn't
        /// an XMLDevice are ignored.
        /// </summary>
        private void removeDeviceFromProjectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (FileManager.ActiveProject == null)
            {
                MessageBox.Show("ERROR: This action requires a VallaRio Project", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (System.Windows.Forms.MessageBox.Show("Permanentaly Remove Device(s) from Project", "VallaRio", MessageBoxButtons.YesNo) != DialogResult.Yes)
                return;

            Cursor.Current = Cursors.WaitCursor;

            System.Collections.Generic.List<XMLDevice> devices = new System.Collections.Generic.List<XMLDevice>();
            foreach (ListViewItem lvItem in this.lvDeviceList.SelectedItems)
            {
                XMLDevice device = lvItem.Tag as XMLDevice;
                if (device != null)
                    devices.Add(device);
            }

            FileManager.ActiveProject.RemoveDevice(devices.ToArray());
            FileManager.ProjectModified = true;

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Any dialog result other than Cancel refreshes the device list so the assignments made in
        /// LadderProgramSelection show.
        /// </summary>
        private void assignLadderFromProjectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if ((FileManager.ActiveProject == null) || (FileManager.ActiveProject.LadderLibrary == null))
            {
                MessageBox.Show("No programs are imported in the current project", "Ladder program assignment");
                return;
            }

            if (this.lvDeviceList.SelectedItems.Count == 0)
                return;

            using (LadderProgramSelection ladderUtils = new LadderProgramSelection(FileManager.ActiveProject, this.lvDeviceList.SelectedItems))
            {
                if(ladderUtils.ShowDialog() != System.Windows.Forms.DialogResult.Cancel)
                {
                    this.OnProjectDeviceListUpdated();
                }
            }
        }

        /// <summary>
        /// Exports the distinct ladder programs used by the selected project devices into a chosen
        /// folder. Devices without a resolvable program are skipped, and a program shared by
        /// several devices is exported once. Cancelling the folder dialog exports nothing.
        /// </summary>
        private void exportConfigurationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (FileManager.ActiveProject == null)
            {
                MessageBox.Show("ERROR: This action requires a VallaRio Project", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            System.Collections.Generic.List<LadderProgram> ladderPrograms = new System.Collections.Generic.List<LadderProgram>();
            foreach (ListViewItem lvItem in this.lvDeviceList.SelectedItems)
            {
                var device = lvItem.Tag as XMLDevice;
                if (device == null)
                    continue;

                var program = FileManager.ActiveProject.GetLadderProgram(device.LadderProgramFileName);

                if ((program == null) || (ladderPrograms.Contains(program)))
                    continue;

                ladderPrograms.Add(program);
            }

            using (FolderBrowserDialog ioBrowser = new FolderBrowserDialog())
            {
                if (ioBrowser.ShowDialog() == DialogResult.OK)
                {
                    if (FileManager.ExportLadderProgram(ladderPrograms.ToArray(), ioBrowser.SelectedPath))
                        System.Windows.Forms.MessageBox.Show("Ladder Programs exported to " + ioBrowser.SelectedPath, "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    else
                        System.Windows.Forms.MessageBox.Show("Export Failed", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                ioBrowser.Dispose();
            }
        }

        /// <summary>
        /// Writes every project device, not only the selected rows, to a CSV file.
        /// </summary>
        private void exportDeviceListToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (FileManager.ActiveProject == null)
            {
                MessageBox.Show("ERROR: This action requires a VallaRio Project", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            //
            // Asks for filename to save to
            //
            string exportPath = "";
            using (SaveFileDialog saveSpreadsheetFile = new SaveFileDialog())
            {
                saveSpreadsheetFile.DefaultExt = "csv";
                saveSpreadsheetFile.AddExtension = true;
                saveSpreadsheetFile.Filter = "Comma Separated Values (*.csv)|*.csv";
                if (saveSpreadsheetFile.ShowDialog() == DialogResult.OK)
                    exportPath = saveSpreadsheetFile.FileName;
            }

            if (string.IsNullOrEmpty(exportPath))
                return;

            //
            // Writes list out to csv file
            //
            try
            {
                // Any exception while opening or writing the file is shown under Export Failed.
                using (TextWriter textWriter = new StreamWriter(exportPath))
                {
                    string strLine = "";
                    strLine = "Device IP,Ladder Program,CheckSum,RemoteIO";
                    textWriter.WriteLine(strLine);
                    foreach (var device in FileManager.ActiveProject.DeviceList)
                    {
                        var deviceIP = new IPAddress(device.Config.NetworkIP);
                        var ladderProgram = FileManager.ActiveProject.GetLadderProgram(device.LadderProgramFileName);

                        strLine = deviceIP + "," +
                            (ladderProgram == null ? "0" : ladderProgram.ProgramName) + "," +
                            (ladderProgram == null ? "0" : ladderProgram.Checksum.ToString()) + "," +
                            device.Config.RemoteIO.ToString().ToUpper();

                        textWriter.WriteLine(strLine);
                    }

                    textWriter.Dispose();
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Export Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Downloads to every online device rather than the selection. It needs local mode, an open
        /// project, a completed scan and at least one project device, checked in that order, each
        /// with its own message.
        /// </summary>
        private void btnSyncDwnload_Click(object sender, EventArgs e)
        {
            if (_3GComms.remoteIPConnection)
            {
                MessageBox.Show("ERROR: Action not available for device on remote network", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (FileManager.ActiveProject == null)
            {
                MessageBox.Show("ERROR: This action requires a VallaRio Project", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (_3GComms.networkDevices.Count == 0)
            {
                System.Windows.Forms.MessageBox.Show("Please scan network before sync devices", "VallaRio - Synchronized Download");
                return;
            }

            if (FileManager.ActiveProject.DeviceList.Length == 0)
            {
                System.Windows.Forms.MessageBox.Show("No Device in Project", "VallaRio - Synchronized Download");
                return;
            }

            System.Collections.Generic.List<TelvoTix.DebugLocator> debugLocators = _3GComms.DownloadLadderPrograms(_3GComms.networkDevices.Values.ToList<NetworkDevice>(), true);
                if ((debugLocators != null) && (debugLocators.Count > 0))
                {
                    using (LogWindow logWindow = new LogWindow(debugLocators))
                    {
                        logWindow.ShowDialog();
                        logWindow.Dispose();
                    }
                }
        }

        /// <summary>
        /// Same four guards as btnSyncDwnload_Click, then it hands every online device to
        /// DownloadProjectConfig; no log window follows.
        /// </summary>
        private void btnSyncConfigDownload_Click(object sender, EventArgs e)
        {
            if (_3GComms.remoteIPConnection)
            {
                MessageBox.Show("ERROR: Action not available for device on remote network", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (FileManager.ActiveProject == null)
            {
                MessageBox.Show("ERROR: This action requires a VallaRio Project", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (_3GComms.networkDevices.Count == 0)
            {
                System.Windows.Forms.MessageBox.Show("Please scan network before sync devices", "VallaRio - Synchronized Download");
                return;
            }

            if (FileManager.ActiveProject.DeviceList.Length == 0)
            {
                System.Windows.Forms.MessageBox.Show("No Device in Project", "VallaRio - Synchronized Download");
                return;
            }

            _3GComms.DownloadProjectConfig(_3GComms.networkDevices.Values.ToList<NetworkDevice>(), true);
        }

        /// <summary>
        /// After confirmation, removes the programs selected in lvProgramList from the project.
        /// </summary>
        private void removeFromProjectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (FileManager.ActiveProject == null)
                return;

            if (System.Windows.Forms.MessageBox.Show("Permanentaly Remove Program(s) from Project", "VallaRio", MessageBoxButtons.YesNo) != DialogResult.Yes)
                return;

            System.Collections.Generic.List<LadderProgram> ladders = new System.Collections.Generic.List<LadderProgram>();
            foreach (ListViewItem lvItem in this.lvProgramList.SelectedItems)
            {
                var ladder = lvItem.Tag as LadderProgram;
                ladders.Add(ladder);
            }
            FileManager.ActiveProject.RemoveLadderProgram(ladders.ToArray());

            Cursor.Current = Cursors.Default;
        }

        private void MainForm_ResizeEnd(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Lays out the two lower panes by hand. networkTabControl takes the form size less the
        /// list width plus 60, and less 355 in height, and lvDeviceList sits 15 px to its right.
        /// With a 900x700 form and a 425 px list, the tab control is 415x345 with its right edge at
        /// 430 (designer left 15). The list then starts at 445, below 863, so it stays at top 305
        /// with height 345. A wider form that pushes the list past 863 moves it to the top, with
        /// height Size.Height minus 60.
        /// </summary>
        private void MainForm_Resize(object sender, EventArgs e)
        {
            this.networkTabControl.Size = this.Size - new Size(this.lvDeviceList.Width + 60, 355);
            this.lvDeviceList.Left = this.networkTabControl.Right + 15;
            this.lvDeviceList.Height = this.Size.Height - 305 - 50;

            if (this.lvDeviceList.Left > (708 + 155))
            {
                this.lvDeviceList.Top = 10;
                this.lvDeviceList.Height = this.Size.Height - 60;
            }
            else
            {
                this.lvDeviceList.Top = 305;
            }

            this.networkTabControl.Refresh();
        }

        /// <summary>
        /// Runs when the menu shows or hides. Everything is disabled first and enabled again only
        /// while timer1 is off. With several rows selected, only items whose text contains Assign
        /// Ladder, Remove Device or Download Configuration are enabled, so renaming those menu
        /// texts changes which commands work on a multi-selection. Export Device List then follows
        /// whether a project is open.
        /// </summary>
        private void contextMenuStripProjectDevices_VisibleChanged(object sender, EventArgs e)
        {
            foreach (ToolStripItem menuItem in this.contextMenuStripProjectDevices.Items)
                menuItem.Enabled = false;

            if (this.timer1.Enabled == false)
            {
                if (this.lvDeviceList.SelectedItems.Count > 1)
                {
                    foreach (ToolStripItem menuItem in this.contextMenuStripProjectDevices.Items)
                    {
                        menuItem.Enabled = false;
                        if ((menuItem.Text.Contains("Assign Ladder")) || (menuItem.Text.Contains("Remove Device")) || (menuItem.Text.Contains("Download Configuration")))
                            menuItem.Enabled = true;
                    }
                }
                else
                {
                    foreach (ToolStripItem menuItem in this.contextMenuStripProjectDevices.Items)
                    {
                        menuItem.Enabled = true;
                    }
                }
                this.exportDeviceListToolStripMenuItem.Enabled = (FileManager.ActiveProject != null);
            }
        }

        private void lvDeviceList_DoubleClick(object sender, EventArgs e)
        {
            if ((FileManager.ActiveProject == null) || (this.lvDeviceList.SelectedItems.Count < 1))
                return;

            var device = this.lvDeviceList.SelectedItems[0].Tag as XMLDevice;
        }

        /// <summary>
        /// Creates a new comparer on each click; assigning ListViewItemSorter sorts the list at
        /// once.
        /// </summary>
        private void lvDeviceList_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            AscSort = !AscSort;
            this.lvDeviceList.ListViewItemSorter = new DevListViewItemComparer(e.Column, AscSort);
        }

        private void lvProgramList_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            AscSort = !AscSort;
            this.lvProgramList.ListViewItemSorter = new ProgListViewItemComparer(e.Column, AscSort);
        }

        private void lvProgramList_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Blocks renaming a program that has an open editor: timer2_Tick writes changes back by
        /// the watched program name, which would no longer match after a rename.
        /// </summary>
        private void lvProgramList_BeforeLabelEdit(object sender, LabelEditEventArgs e)
        {
            ListView lv = sender as ListView;
            if (lv == null)
                return;

            if ((lv.SelectedItems == null) || (lv.SelectedItems.Count != 1))
                return;

            var ladderProgram = lv.SelectedItems[0].Tag as LadderProgram;
            if (ladderProgram == null)
                return;

            foreach (FileWatchInfo info in this.watchFiles)
            {
                if (String.Compare(ladderProgram.ProgramName, info.programName, true) == 0)
                {
                    e.CancelEdit = true;
                    MessageBox.Show("ERROR: File is currently open in editor.", "Cannot Rename File", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

            }

        }

        /// <summary>
        /// Renames by cloning the program under the trimmed name and overwriting the old entry
        /// through OverwriteLadderProgram. A null label from an abandoned edit, an empty name, no
        /// project or a name already in use leaves the program unchanged.
        /// </summary>
        private void lvProgramList_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            try
            {
                if (e.Label == null)
                    return;

                string newName = e.Label.Trim();
                // Set before any check, so on every path the list view keeps its old label text.
                e.CancelEdit = true;
                if ((FileManager.ActiveProject == null) || (String.IsNullOrEmpty(newName)))
                    return;

                LadderProgram ladder = this.lvProgramList.SelectedItems[0].Tag as LadderProgram;
                if (ladder == null)
                    return;

                if (FileManager.ActiveProject.GetLadderProgram(newName) != null)
                {
                    MessageBox.Show("Program name already exists.", "VallaRio");
                    return;
                }

                Cursor.Current = Cursors.WaitCursor;

                var newLadder = ladder.Clone(newName);
                FileManager.ActiveProject.OverwriteLadderProgram(ladder.ProgramName, newLadder);

                Cursor.Current = Cursors.Default;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies the selected program under the first free name of the form CopyNNN plus the
        /// original name. If Copy001 Pump is taken, Copy002 Pump is tried next; numbers are
        /// zero-padded to three digits and grow to four after 999.
        /// </summary>
        private void toolStripCopyProgram_Click(object sender, EventArgs e)
        {
            if ((FileManager.ActiveProject == null) || (lvProgramList.SelectedItems.Count != 1))
                return;

            var program = FileManager.ActiveProject.GetLadderProgram(lvProgramList.SelectedItems[0].Text);
            if (program == null)
                return;

            //
            // Find a free name for the copy
            //
            int order = 0;
            string newName = "";
            LadderProgram newNameCheck = null;
            do
            {
                order++;
                newName = "Copy" + order.ToString("000") + " " + program.ProgramName;
                newNameCheck = FileManager.ActiveProject.GetLadderProgram(newName);
            } while (newNameCheck != null);

            var newProgram = program.Clone(newName);
            if (newProgram == null)
                return;
            FileManager.ActiveProject.AddLadderProgram(newProgram);
            FileManager.ProjectModified = true;

            System.Windows.Forms.MessageBox.Show("A copy of the selected program is created with name\n" + newProgram.ProgramName, "VallaRio");
        }

        /// <summary>
        /// Linear, case-sensitive lookup by name in the library. It returns null with no project,
        /// no library or no match.
        /// </summary>
        private LadderProgram getLadderProg(string programName)
        {
            if ((FileManager.ActiveProject == null) || (FileManager.ActiveProject.LadderLibrary == null))
                return null;
            foreach (LadderProgram program in FileManager.ActiveProject.LadderLibrary)
            {
                if (program.ProgramName == programName)
                    return program;
            }
            return null;
        }

        private void lvProgramList_DoubleClick(object sender, EventArgs e)
        {
            if ((FileManager.ActiveProject == null) || (this.lvProgramList.SelectedItems.Count < 1))
                return;

            var program = this.lvProgramList.SelectedItems[0].Tag as LadderProgram;
            if (program == null)
                return;

            this.EditLadderProgram(program);
        }

        /// <summary>
        /// Runs every 2000 ms, as set in InitializeComponent. Entries whose editor has exited are
        /// disposed and removed. For a live editor, a changed write time brings a Yes/No prompt,
        /// and Yes imports the file and replaces the program of that name. timer2 is stopped around
        /// the modal box, since a message box keeps pumping messages and would otherwise deliver
        /// more ticks that repeat the prompt.
        /// </summary>
        private void timer2_Tick(object sender, EventArgs e)
        {
            if ((FileManager.ActiveProject == null) || (this.watchFiles.Count == 0))
                return;

            for(int i=0; i<watchFiles.Count; i++)
            {
                if (watchFiles[i].process.HasExited)
                {
                    watchFiles[i].process.Dispose();
                    watchFiles.RemoveAt(i);
                    continue;
                }

                DateTime lastWriteTime = File.GetLastWriteTime(watchFiles[i].fullPath);

                if (lastWriteTime != watchFiles[i].lastModificationTime)
                {
                    timer2.Enabled = false;

                    // The import window is closed before the import and shown again afterwards
                    // with whatever was logged.
                    importWindow.Close();

                    string message = watchFiles[i].programName + " program is changed. Update Project?";
                    if (MessageBox.Show(message, "VallaRio", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        var ladderProgram = TelvoTix.FileManager.ImportProject(watchFiles[i].fullPath);
                        if(ladderProgram != null)
                            FileManager.ActiveProject.OverwriteLadderProgram(watchFiles[i].programName, ladderProgram);
                    }

                    importWindow.Display();
                    
                    // The new write time is stored whether the user chose Yes or No, so a declined
                    // change isn't asked about again until the file is saved once more.
                    watchFiles[i].lastModificationTime = lastWriteTime;
                    timer2.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Copies each selected device's live configuration into its project entry. Devices not in
        /// the project get an error box, and read failures are silent. The completion message and
        /// list refresh appear if at least one copy succeeded.
        /// </summary>
        private void uploadCardConfigurationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (FileManager.ActiveProject == null)
            {
                MessageBox.Show("ERROR: This action requires a VallaRio Project", "", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return;
            }

            bool success = false;
            foreach (var networkDevice in this.GetSelectedNetworkDevices())
            {
                var projectDevice = FileManager.ActiveProject.GetDevice(networkDevice.ID);
                if (projectDevice == null)
                {
                    MessageBox.Show("Device: " + networkDevice.ID + " not found in the project", "Upload Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    continue;
                }

                ObroVel.Device.Config devConfig;
                if (ObroVel.Device.GetConfiguration(networkDevice.AdapterIP, networkDevice.ID, out devConfig) == 0)
                {
                    projectDevice.Config = devConfig;
                    success = true;
                }
            }

            if (success)
            {
                System.Windows.Forms.MessageBox.Show("Configuration Upload Complete", "Upload Config", MessageBoxButtons.OK, MessageBoxIcon.Information);
                this.OnProjectDeviceListUpdated();
            }
        }

        /// <summary>
        /// Maps the selected project rows to online NetworkDevices by DeviceID. Offline devices are
        /// left out, so the list passed on may be empty.
        /// </summary>
        private void downloadConfigurationToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            System.Collections.Generic.List<NetworkDevice> networkDevices = new System.Collections.Generic.List<NetworkDevice>();
            foreach (ListViewItem lvItem in lvDeviceList.SelectedItems)
            {
                var projectDevice = lvItem.Tag as XMLDevice;
                if ((projectDevice != null) && (_3GComms.networkDevices.ContainsKey(projectDevice.Config.DeviceID)))
                    networkDevices.Add(_3GComms.networkDevices[projectDevice.Config.DeviceID]);
            }

            _3GComms.DownloadProjectConfig(networkDevices);
        }

        /// <summary>
        /// One properties window per device: the ID string of each open window is compared with the
        /// live config's DeviceID, and a match is focused instead of opening another. A new window
        /// is modeless, with this form as its owner.
        /// </summary>
        private void devicePropertiesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var networkDevices = this.GetSelectedNetworkDevices();
            if (networkDevices.Count != 1)
                return;

            ObroVel.Device.Config devConfig;
            if (ObroVel.Device.GetConfiguration(networkDevices[0].AdapterIP, networkDevices[0].ID, out devConfig) != 0)
                return;

            foreach(var window in propertiesList)
            {
                if(window.ID == devConfig.DeviceID.ToString())
                {
                    window.Focus();
                    return;
                }
            }
            DevicePropertiesForm ioStatusWindow = new DevicePropertiesForm(networkDevices[0], devConfig);
            propertiesList.Add(ioStatusWindow);
            ioStatusWindow.Show(this);
        }

        private void setRemoteIO_ONToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var networkDevices = this.GetSelectedNetworkDevices();
            if (networkDevices.Count == 0)
                return;

            this.SetRemoteIO(networkDevices, true);
        }

        private void setRemoteIO_OFFToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var networkDevices = this.GetSelectedNetworkDevices();
            if (networkDevices.Count == 0)
                return;

            this.SetRemoteIO(networkDevices, false);
        }

        /// <summary>
        /// Sets run mode on each selected device without checking individual results, then rescans.
        /// </summary>
        private void runModeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var networkDevices = this.GetSelectedNetworkDevices();
            if (networkDevices.Count == 0)
                return;

            foreach (var networkDevice in networkDevices)
            {
                _3GComms.SetDeviceRunMode(networkDevice, true);
            }

            if (_3GComms.remoteIPConnection)
                _3GComms.QueryRemote3GDeviceInfo(_3GComms.remote3GAdapter, _3GComms.remote3GIPAddr);
            else
                _3GComms.ScanNetworkDevices();
        }

        /// <summary>
        /// Same as run mode with the flag false; the remote query here also gets an extra argument
        /// of 750.
        /// </summary>
        private void programModeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var networkDevices = this.GetSelectedNetworkDevices();
            if (networkDevices.Count == 0)
                return;

            foreach (var networkDevice in networkDevices)
            {
                _3GComms.SetDeviceRunMode(networkDevice, false);
            }

            if (_3GComms.remoteIPConnection)
                _3GComms.QueryRemote3GDeviceInfo(_3GComms.remote3GAdapter, _3GComms.remote3GIPAddr, 750);
            else
                _3GComms.ScanNetworkDevices();
        }

        /// <summary>
        /// Asks for a .bin file and a confirmation, then reads the selection. An error code of 0
        /// means success, and ERROR_FILE_UNKNOWN_PLATFORM has its own message. Any other code lists
        /// the devices that ProgramFirmware added to programFailures.
        /// </summary>
        private void firmwareToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialog fw = new OpenFileDialog();
            fw.Filter = "Firmware Files (*.bin)|*.bin";
            
            if (fw.ShowDialog() != DialogResult.OK)
                return;

            if (System.Windows.Forms.MessageBox.Show("Program all selected devices with this firmware?\n" + fw.FileName + "\n\nThis process will interrupt all normal controller functions.", "", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                return;

            var networkDevices = this.GetSelectedNetworkDevices();
            System.Collections.Generic.List<NetworkDevice> programFailures = new System.Collections.Generic.List<NetworkDevice>();
            programFailures.Clear();
            uint errorCode = _3GComms.ProgramFirmware(fw.FileName, networkDevices, programFailures);

            if (errorCode == 0)
            {
                System.Windows.Forms.MessageBox.Show("Firmware Programming Success");
                return;
            }
            else if (errorCode == _3GComms.ERROR_FILE_UNKNOWN_PLATFORM)
            {
                System.Windows.Forms.MessageBox.Show("The selected firmware file is not valid for any known platform");
                return;
            }
            string message = "Device(s): ";
            foreach (var failedDevice in programFailures)
                message += failedDevice.ID + " ";
            message += " firmware programming error. (ERROR CODE=" + errorCode + ")\nScan the network again and re-program these error devices";
            System.Windows.Forms.MessageBox.Show(message, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Uses only the selected tab's IPAddress, so it works with no device selected, and asks
        /// before calling NormalizeNetworkDevices.
        /// </summary>
        private void OnAutoConfigureNetworkClicked(object sender, EventArgs e)
        {
            if (this.networkTabControl.SelectedTab == null)
                return;

            var adapterAddress = this.networkTabControl.SelectedTab.Tag as System.Net.IPAddress;
            if (adapterAddress == null)
                return;

            if (System.Windows.Forms.MessageBox.Show("Set ObroVel Device ipAddress subnet to the PC's network adapter?\n\nThis is useful if the card is not accessible because its IPAddress is on a different network.", "", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                return;
            _3GComms.NormalizeNetworkDevices(adapterAddress);
        }


        private void factoryResetToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var networkDevices = this.GetSelectedNetworkDevices();
            if (networkDevices.Count == 0)
                return;

            if (System.Windows.Forms.MessageBox.Show("This will set the ObroVel device to the factory default settings and erase the current ladder program.", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                return;

            _3GComms.FactoryResetDevice(networkDevices);
        }

        /// <summary>
        /// Enables every item when the list view that opened the menu has a selection, and disables
        /// them all otherwise. Device properties and ladder upload need exactly one device, so they
        /// are disabled again for a multi-selection. Auto-configure is enabled whenever a tab is
        /// selected because it acts on the adapter rather than on the selection.
        /// </summary>
        private void OnContextMenuNetworkDevicesOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var menu = sender as ContextMenuStrip;
            if (menu == null)
                return;

            var listView = menu.SourceControl as ListView;
            if (listView == null)
                return;

            bool menuItemEnabled = (listView.SelectedItems.Count > 0);
            foreach (ToolStripItem menuItem in contextMenuStripNwkDevices.Items)
            {
                menuItem.Enabled = menuItemEnabled;
            }

            if (listView.SelectedItems.Count > 1)
            {
                this.devicePropertiesToolStripMenuItem.Enabled = false;
                this.uploadLadderProgramToolStripMenuItem.Enabled = false;
            }

            if (this.networkTabControl.SelectedTab != null)
                this.autoConfigureNetworkToolStripMenuItem.Enabled = true;
        }

        /// <summary>
        /// Single device only. The callback receives the saved file path and offers to open
        /// Explorer with /Select, which highlights that file.
        /// </summary>
        private void uploadLadderProgramToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var selectedNetworkDevices = this.GetSelectedNetworkDevices();
            if (selectedNetworkDevices.Count != 1)
                return;

            Action<string> callbackAction = new Action<string>(filepath=>{
                if (System.Windows.Forms.MessageBox.Show("File saved at: " + filepath + "\n\nView the file in folder?", "Upload Success", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                    {
                        string argument = string.Format("/Select, \"{0}\"", filepath);
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("Explorer.exe", argument));
                    }
            });

            using (FolderBrowserDialog ioBrowser = new FolderBrowserDialog())
            {
                if (ioBrowser.ShowDialog() != DialogResult.OK)
                    return;

                _3GComms.UploadLadderProgram(selectedNetworkDevices[0], ioBrowser.SelectedPath, callbackAction);
                ioBrowser.Dispose();
            }
        }


        /// <summary>
        /// Opens ActivationForm for exactly one selected device, passing its adapter, ID and device
        /// IP.
        /// </summary>
        private void activateFeatureToolStripMenuItem_Click(object sender, EventArgs e)
        {
            System.Collections.Generic.List<NetworkDevice> devices = this.GetSelectedNetworkDevices();
            if (devices.Count != 1)
                return;

            using (ActivationForm form = new ActivationForm(devices[0].AdapterIP, devices[0].ID, devices[0].DeviceIP))
            {
                form.ShowDialog();
                form.Dispose();
            }
        }

        /// <summary>
        /// The whole program menu is disabled when nothing is selected in lvProgramList.
        /// </summary>
        private void OnLadderProgramContextMenuOpen(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.contxtMenuProjectProgram.Enabled = (this.lvProgramList.SelectedItems != null && this.lvProgramList.SelectedItems.Count > 0);
        }

        /// <summary>
        /// Builds a new project from the network and stops if CreateNewProject returns null. After
        /// a fresh scan, each device's config is read. Unless its ladder checksum is 0 or it runs
        /// remote IO, a program with that checksum is taken from this run's cache, then from the
        /// project, and otherwise uploaded from the device. Per-device errors are shown together,
        /// and a final scan refreshes the tiles.
        /// </summary>
        private void OnSnapshotProjectClick(object sender, EventArgs e)
        {
            if (FileManager.CreateNewProject() == null)
                return;

            Cursor.Current = Cursors.WaitCursor;

            if (_3GComms.remoteIPConnection)
                _3GComms.QueryRemote3GDeviceInfo(_3GComms.remote3GAdapter, _3GComms.remote3GIPAddr);
            else
                _3GComms.ScanNetworkDevices();

            string containsError = string.Empty;
            System.Collections.Generic.List<XMLDevice> projectDevices = new System.Collections.Generic.List<XMLDevice>();
            // Programs uploaded during this run, keyed by checksum, so several devices running the
            // same unknown program cause only one upload.
            var assignedPrograms = new System.Collections.Generic.Dictionary<int, LadderProgram>();
            foreach (var networkDevice in _3GComms.networkDevices)
            {
                string errors = "";
                ObroVel.Device.Config devConfig;
                int returnValue = ObroVel.Device.GetConfiguration(networkDevice.Value.AdapterIP, networkDevice.Value.ID, out devConfig, false);
                if(returnValue != 0)
                {
                    errors += "Could not obtain Device Config (Error: " + returnValue + "). ";
                }
                else
                {
                    XMLDevice projectDevice = new XMLDevice();
                    projectDevice.Config = devConfig;

                    if (projectDevice.Config.DeviceID != networkDevice.Value.ID)
                        errors += "IP Address Mismatch. ";
                    else
                    {
                        if ((networkDevice.Value.LadderChecksum != 0x0000) && (networkDevice.Value.RemoteIO == false))
                        {
                            LadderProgram assignedProgram = null;
                            if (assignedPrograms.ContainsKey(networkDevice.Value.LadderChecksum) == true)
                                assignedProgram = assignedPrograms[networkDevice.Value.LadderChecksum];

                            if (assignedProgram == null)
                                assignedProgram = FileManager.ActiveProject.GetLadderProgram(networkDevice.Value.LadderChecksum);

                            if (assignedProgram == null)
                            {
                                // Program doesnt exist in assigned ladders, upload from device
                                assignedProgram = _3GComms.UploadLadderProgram(networkDevice.Value);
                                if (assignedProgram != null)
                                {
                                    FileManager.ActiveProject.AddLadderProgram(assignedProgram);
                                    assignedPrograms.Add(networkDevice.Value.LadderChecksum, assignedProgram);
                                }
                                else
                                {
                                    errors += "Ladder program could not be identified or uploaded. ";
                                }
                            }

                            if (assignedProgram != null)
                                projectDevice.LadderProgramFileName = assignedProgram.Project.LadderLibrary.Programs[0].ProgramName;
                        }

                        projectDevices.Add(projectDevice);
                    }
                }

                if (!String.IsNullOrEmpty(errors))
                    containsError += "[" + networkDevice.Value.DeviceIP + "] " + errors + "\n";
            }
            // Devices that failed are left out; the rest are added together and the project is
            // marked modified.
            FileManager.ActiveProject.AddDevice(projectDevices.ToArray());
            FileManager.ProjectModified = true;

            if (!String.IsNullOrEmpty(containsError))
                MessageBox.Show("Errors detected on the following devices: \n" + containsError, "Devices Not Added To Project", MessageBoxButtons.OK, MessageBoxIcon.Error);

            if (_3GComms.remoteIPConnection)
                _3GComms.QueryRemote3GDeviceInfo(_3GComms.remote3GAdapter, _3GComms.remote3GIPAddr);
            else
                _3GComms.ScanNetworkDevices();

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Starts a FirmwareConfig from 0 and sets only UseHexSwitch before sending it to the
        /// selected devices; MainForm_Load hides these menu items.
        /// </summary>
        private void OnEnableHexSwitchesClick(object sender, EventArgs e)
        {
            var networkDevices = this.GetSelectedNetworkDevices();
            if (networkDevices.Count == 0)
                return;

            _3GComms.FirmwareConfig config = new _3GComms.FirmwareConfig(0);
            config.UseHexSwitch = true;

            _3GComms.SetFirmwareConfig(networkDevices, config);
        }

        private void OnDisableHexSwitchesClick(object sender, EventArgs e)
        {
            var networkDevices = this.GetSelectedNetworkDevices();
            if (networkDevices.Count == 0)
                return;

            _3GComms.FirmwareConfig config = new _3GComms.FirmwareConfig(0);
            config.UseHexSwitch = false;

            _3GComms.SetFirmwareConfig(networkDevices, config);
        }

        /// <summary>
        /// Puts the selected devices into bootloader mode, then rescans so the tiles reflect the
        /// new mode.
        /// </summary>
        private void OnSetBootloaderModeClick(object sender, EventArgs e)
        {
            var networkDevices = this.GetSelectedNetworkDevices();
            if (networkDevices.Count == 0)
                return;

            _3GComms.SetBootloaderMode(networkDevices);

            if (_3GComms.remoteIPConnection)
                _3GComms.QueryRemote3GDeviceInfo(_3GComms.remote3GAdapter, _3GComms.remote3GIPAddr);
            else
                _3GComms.ScanNetworkDevices();
        }

        /// <summary>
        /// Switches to remote mode with the device and adapter addresses from NetworkIPAdder. A tab
        /// is created for the adapter if none has that name, owner-drawn like the local ones, and
        /// then the remote device is queried. Tiles built while remote mode is on get the remote
        /// address and a yellow background in OnScanDevicesEnd.
        /// </summary>
        private void btnRemoteConnect_Click(object sender, EventArgs e)
        {
            using (ObroVel.NetworkIPAdder IPForm = new ObroVel.NetworkIPAdder())
            {
                if (IPForm.ShowDialog() == DialogResult.OK)
                {
                    _3GComms.remoteIPConnection = true;
                    _3GComms.remote3GIPAddr = IPForm.devIPAddr;
                    _3GComms.remote3GAdapter = IPForm.netIPAddr;
                    if (!this.networkTabControl.TabPages.ContainsKey(_3GComms.remote3GAdapter.ToString()))
                    {
                        var networkAdapterPage = new TabPage();
                        networkAdapterPage.Name = networkAdapterPage.Text = _3GComms.remote3GAdapter.ToString();
                        networkAdapterPage.Tag = _3GComms.remote3GAdapter;
                        this.networkTabControl.TabPages.Add(networkAdapterPage);

                        var networkAdapterListView = new ListView();
                        networkAdapterPage.Controls.Add(networkAdapterListView);
                        networkAdapterListView.Dock = DockStyle.Fill;
                        networkAdapterListView.ContextMenuStrip = this.contextMenuStripNwkDevices;
                        networkAdapterListView.LargeImageList = this.DeviceImageList;
                        networkAdapterListView.OwnerDraw = true;
                        networkAdapterListView.UseCompatibleStateImageBehavior = false;
                        networkAdapterListView.DrawItem += OnNetworkListViewDrawItems;

                        var adapterKey = BitConverter.ToUInt32(IPAddress.Parse(_3GComms.remote3GAdapter.ToString()).GetAddressBytes(), 0);
                        networkListViews.Add(adapterKey, networkAdapterListView);
                    }
                    _3GComms.QueryRemote3GDeviceInfo(IPForm.netIPAddr, IPForm.devIPAddr);
                }
                IPForm.Dispose();
            }
        }
        /// <summary>
        /// Disposes the designer's components container, which holds the timers, context menus,
        /// tooltip and image list created with it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Designer-built layout, which also fixes some behaviour. timer2 starts enabled at 2000
        /// ms, and lvProgramList allows label editing. lvDeviceList's double-click goes to
        /// updateProgramToolStripMenuItem_Click, and the project buttons and ladderProjectGroupbox
        /// start disabled. The legend boxes use the same lime, magenta, orange and gray as the
        /// mismatch colouring.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VallaRio.MainForm));
            this.buttonNewProject = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.buttonSnapshotProject = new System.Windows.Forms.Button();
            this.btnSaveProject = new System.Windows.Forms.Button();
            this.btnCloseProject = new System.Windows.Forms.Button();
            this.btnOpenProject = new System.Windows.Forms.Button();
            this.ImportLadder = new System.Windows.Forms.Button();
            this.ExportLadder = new System.Windows.Forms.Button();
            this.btnSyncDwnload = new System.Windows.Forms.Button();
            this.ladderProjectGroupbox = new System.Windows.Forms.GroupBox();
            this.lvProgramList = new System.Windows.Forms.ListView();
            this.LadderProgram = new System.Windows.Forms.ColumnHeader();
            this.Checksum = new System.Windows.Forms.ColumnHeader();
            this.pSize = new System.Windows.Forms.ColumnHeader();
            this.contxtMenuProjectProgram = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.removeFromProjectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripCopyProgram = new System.Windows.Forms.ToolStripMenuItem();
            this.pbarConfigDownload = new System.Windows.Forms.ProgressBar();
            this.btnSyncConfigDownload = new System.Windows.Forms.Button();
            this.prBarSyncDownload = new System.Windows.Forms.ProgressBar();
            this.contextMenuStripProjectDevices = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.updateProgramToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.assignLadderFromProjectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.exportConfigurationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportDeviceListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeDeviceFromProjectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.downloadConfigurationToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.DeviceImageList = new System.Windows.Forms.ImageList(this.components);
            this.ActiveProjectLabel = new System.Windows.Forms.Label();
            this.btnScanNetwork = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.contextMenuStripNwkDevices = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addToProjectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.downloadLadderCodeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.uploadLadderProgramToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.downloadConfigurationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.uploadCardConfigurationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.setOperationModeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.runModeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.programModeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bootloaderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.setRemoteIO_ONToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setRemoteIO_OFFToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setHexSwitchModeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.enableHexSwitchesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.disableHexSwitchesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.devicePropertiesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.activateFeatureToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.firmwareToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.factoryResetToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.autoConfigureNetworkToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.btnAnalyze = new System.Windows.Forms.Button();
            this.lvDeviceList = new System.Windows.Forms.ListView();
            this.deviceIPColumn = new System.Windows.Forms.ColumnHeader();
            this.lprogram = new System.Windows.Forms.ColumnHeader();
            this.csum = new System.Windows.Forms.ColumnHeader();
            this.remote = new System.Windows.Forms.ColumnHeader();
            this.btnAddDevice = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.label4 = new System.Windows.Forms.Label();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.label5 = new System.Windows.Forms.Label();
            this.pictureBox4 = new System.Windows.Forms.PictureBox();
            this.timer2 = new System.Windows.Forms.Timer(this.components);
            this.deviceInfoTip = new System.Windows.Forms.ToolTip(this.components);
            this.networkTabControl = new System.Windows.Forms.TabControl();
            this.btnRemoteConnect = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.ladderProjectGroupbox.SuspendLayout();
            this.contxtMenuProjectProgram.SuspendLayout();
            this.contextMenuStripProjectDevices.SuspendLayout();
            this.contextMenuStripNwkDevices.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonNewProject
            // 
            this.buttonNewProject.Location = new System.Drawing.Point(14, 17);
            this.buttonNewProject.Name = "buttonNewProject";
            this.buttonNewProject.Size = new System.Drawing.Size(140, 23);
            this.buttonNewProject.TabIndex = 0;
            this.buttonNewProject.Text = " New Project";
            this.buttonNewProject.UseVisualStyleBackColor = true;
            this.buttonNewProject.Click += new System.EventHandler(this.newProject_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.buttonSnapshotProject);
            this.groupBox1.Controls.Add(this.btnSaveProject);
            this.groupBox1.Controls.Add(this.btnCloseProject);
            this.groupBox1.Controls.Add(this.btnOpenProject);
            this.groupBox1.Controls.Add(this.buttonNewProject);
            this.groupBox1.Location = new System.Drawing.Point(25, 6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(167, 167);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "ProjectConfiguration";
            // 
            // buttonSnapshotProject
            // 
            this.buttonSnapshotProject.Location = new System.Drawing.Point(14, 133);
            this.buttonSnapshotProject.Name = "buttonSnapshotProject";
            this.buttonSnapshotProject.Size = new System.Drawing.Size(140, 23);
            this.buttonSnapshotProject.TabIndex = 6;
            this.buttonSnapshotProject.Text = "Create from Network";
            this.deviceInfoTip.SetToolTip(this.buttonSnapshotProject, "Auto-build a VallaRio project based on the current system network and device sett" +
        "ings");
            this.buttonSnapshotProject.UseVisualStyleBackColor = true;
            this.buttonSnapshotProject.Click += new System.EventHandler(this.OnSnapshotProjectClick);
            // 
            // btnSaveProject
            // 
            this.btnSaveProject.Enabled = false;
            this.btnSaveProject.Location = new System.Drawing.Point(14, 104);
            this.btnSaveProject.Name = "btnSaveProject";
            this.btnSaveProject.Size = new System.Drawing.Size(140, 23);
            this.btnSaveProject.TabIndex = 5;
            this.btnSaveProject.Text = "Save Project";
            this.btnSaveProject.UseVisualStyleBackColor = true;
            this.btnSaveProject.Click += new System.EventHandler(this.btnSaveProject_Click);
            // 
            // btnCloseProject
            // 
            this.btnCloseProject.Enabled = false;
            this.btnCloseProject.Location = new System.Drawing.Point(14, 75);
            this.btnCloseProject.Name = "btnCloseProject";
            this.btnCloseProject.Size = new System.Drawing.Size(140, 23);
            this.btnCloseProject.TabIndex = 4;
            this.btnCloseProject.Text = "Close Project";
            this.btnCloseProject.UseVisualStyleBackColor = true;
            this.btnCloseProject.Click += new System.EventHandler(this.btnCloseProject_Click);
            // 
            // btnOpenProject
            // 
            this.btnOpenProject.Location = new System.Drawing.Point(14, 46);
            this.btnOpenProject.Name = "btnOpenProject";
            this.btnOpenProject.Size = new System.Drawing.Size(140, 23);
            this.btnOpenProject.TabIndex = 3;
            this.btnOpenProject.Text = "Open Project";
            this.btnOpenProject.UseVisualStyleBackColor = true;
            this.btnOpenProject.Click += new System.EventHandler(this.btnActiveProject_Click);
            // 
            // ImportLadder
            // 
            this.ImportLadder.Location = new System.Drawing.Point(14, 18);
            this.ImportLadder.Name = "ImportLadder";
            this.ImportLadder.Size = new System.Drawing.Size(200, 23);
            this.ImportLadder.TabIndex = 1;
            this.ImportLadder.Text = "Import Ladder Program";
            this.ImportLadder.UseVisualStyleBackColor = true;
            this.ImportLadder.Click += new System.EventHandler(this.ImportLadder_Click);
            // 
            // ExportLadder
            // 
            this.ExportLadder.Location = new System.Drawing.Point(14, 47);
            this.ExportLadder.Name = "ExportLadder";
            this.ExportLadder.Size = new System.Drawing.Size(200, 23);
            this.ExportLadder.TabIndex = 2;
            this.ExportLadder.Text = "Export Ladder Program";
            this.ExportLadder.UseVisualStyleBackColor = true;
            this.ExportLadder.Click += new System.EventHandler(this.ExportLadder_Click);
            // 
            // btnSyncDwnload
            // 
            this.btnSyncDwnload.Location = new System.Drawing.Point(14, 76);
            this.btnSyncDwnload.Name = "btnSyncDwnload";
            this.btnSyncDwnload.Size = new System.Drawing.Size(200, 23);
            this.btnSyncDwnload.TabIndex = 3;
            this.btnSyncDwnload.Text = "Download Ladder to Mismatch Devices";
            this.btnSyncDwnload.UseVisualStyleBackColor = true;
            this.btnSyncDwnload.Click += new System.EventHandler(this.btnSyncDwnload_Click);
            // 
            // ladderProjectGroupbox
            // 
            this.ladderProjectGroupbox.Controls.Add(this.lvProgramList);
            this.ladderProjectGroupbox.Controls.Add(this.pbarConfigDownload);
            this.ladderProjectGroupbox.Controls.Add(this.btnSyncConfigDownload);
            this.ladderProjectGroupbox.Controls.Add(this.prBarSyncDownload);
            this.ladderProjectGroupbox.Controls.Add(this.ExportLadder);
            this.ladderProjectGroupbox.Controls.Add(this.ImportLadder);
            this.ladderProjectGroupbox.Controls.Add(this.btnSyncDwnload);
            this.ladderProjectGroupbox.Enabled = false;
            this.ladderProjectGroupbox.Location = new System.Drawing.Point(198, 5);
            this.ladderProjectGroupbox.Name = "ladderProjectGroupbox";
            this.ladderProjectGroupbox.Size = new System.Drawing.Size(650, 244);
            this.ladderProjectGroupbox.TabIndex = 4;
            this.ladderProjectGroupbox.TabStop = false;
            this.ladderProjectGroupbox.Text = "Project Download";
            // 
            // lvProgramList
            // 
            this.lvProgramList.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.lvProgramList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.LadderProgram,
            this.Checksum,
            this.pSize});
            this.lvProgramList.ContextMenuStrip = this.contxtMenuProjectProgram;
            this.lvProgramList.FullRowSelect = true;
            this.lvProgramList.HideSelection = false;
            this.lvProgramList.LabelEdit = true;
            this.lvProgramList.Location = new System.Drawing.Point(220, 19);
            this.lvProgramList.Name = "lvProgramList";
            this.lvProgramList.Size = new System.Drawing.Size(419, 211);
            this.lvProgramList.TabIndex = 8;
            this.lvProgramList.UseCompatibleStateImageBehavior = false;
            this.lvProgramList.View = System.Windows.Forms.View.Details;
            this.lvProgramList.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.lvProgramList_AfterLabelEdit);
            this.lvProgramList.BeforeLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.lvProgramList_BeforeLabelEdit);
            this.lvProgramList.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvProgramList_ColumnClick);
            this.lvProgramList.Click += new System.EventHandler(this.lvProgramList_Click);
            this.lvProgramList.DoubleClick += new System.EventHandler(this.lvProgramList_DoubleClick);
            // 
            // LadderProgram
            // 
            this.LadderProgram.Text = "Ladder Program";
            this.LadderProgram.Width = 191;
            // 
            // Checksum
            // 
            this.Checksum.Text = "Checksum";
            this.Checksum.Width = 115;
            // 
            // pSize
            // 
            this.pSize.Text = "Program Size";
            this.pSize.Width = 94;
            // 
            // contxtMenuProjectProgram
            // 
            this.contxtMenuProjectProgram.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.removeFromProjectToolStripMenuItem,
            this.toolStripCopyProgram});
            this.contxtMenuProjectProgram.Name = "contxtMenuProjectProgram";
            this.contxtMenuProjectProgram.Size = new System.Drawing.Size(189, 48);
            this.contxtMenuProjectProgram.Opening += new System.ComponentModel.CancelEventHandler(this.OnLadderProgramContextMenuOpen);
            // 
            // removeFromProjectToolStripMenuItem
            // 
            this.removeFromProjectToolStripMenuItem.Name = "removeFromProjectToolStripMenuItem";
            this.removeFromProjectToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this.removeFromProjectToolStripMenuItem.Text = "Remove From Project";
            this.removeFromProjectToolStripMenuItem.Click += new System.EventHandler(this.removeFromProjectToolStripMenuItem_Click);
            // 
            // toolStripCopyProgram
            // 
            this.toolStripCopyProgram.Name = "toolStripCopyProgram";
            this.toolStripCopyProgram.Size = new System.Drawing.Size(188, 22);
            this.toolStripCopyProgram.Text = "Copy Program";
            this.toolStripCopyProgram.Click += new System.EventHandler(this.toolStripCopyProgram_Click);
            // 
            // pbarConfigDownload
            // 
            this.pbarConfigDownload.Location = new System.Drawing.Point(14, 160);
            this.pbarConfigDownload.Name = "pbarConfigDownload";
            this.pbarConfigDownload.Size = new System.Drawing.Size(126, 20);
            this.pbarConfigDownload.TabIndex = 12;
            // 
            // btnSyncConfigDownload
            // 
            this.btnSyncConfigDownload.Location = new System.Drawing.Point(14, 131);
            this.btnSyncConfigDownload.Name = "btnSyncConfigDownload";
            this.btnSyncConfigDownload.Size = new System.Drawing.Size(200, 23);
            this.btnSyncConfigDownload.TabIndex = 11;
            this.btnSyncConfigDownload.Text = "Download Config to Mismatch Devices";
            this.btnSyncConfigDownload.UseVisualStyleBackColor = true;
            this.btnSyncConfigDownload.Click += new System.EventHandler(this.btnSyncConfigDownload_Click);
            // 
            // prBarSyncDownload
            // 
            this.prBarSyncDownload.Location = new System.Drawing.Point(14, 105);
            this.prBarSyncDownload.Name = "prBarSyncDownload";
            this.prBarSyncDownload.Size = new System.Drawing.Size(126, 20);
            this.prBarSyncDownload.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.prBarSyncDownload.TabIndex = 10;
            // 
            // contextMenuStripProjectDevices
            // 
            this.contextMenuStripProjectDevices.ImageScalingSize = new System.Drawing.Size(12, 16);
            this.contextMenuStripProjectDevices.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.updateProgramToolStripMenuItem,
            this.assignLadderFromProjectToolStripMenuItem,
            this.toolStripSeparator2,
            this.exportConfigurationToolStripMenuItem,
            this.exportDeviceListToolStripMenuItem,
            this.removeDeviceFromProjectToolStripMenuItem,
            this.toolStripSeparator3,
            this.downloadConfigurationToolStripMenuItem1});
            this.contextMenuStripProjectDevices.Name = "contextMenuStrip1";
            this.contextMenuStripProjectDevices.Size = new System.Drawing.Size(225, 148);
            this.contextMenuStripProjectDevices.VisibleChanged += new System.EventHandler(this.contextMenuStripProjectDevices_VisibleChanged);
            // 
            // updateProgramToolStripMenuItem
            // 
            this.updateProgramToolStripMenuItem.Name = "updateProgramToolStripMenuItem";
            this.updateProgramToolStripMenuItem.Size = new System.Drawing.Size(224, 22);
            this.updateProgramToolStripMenuItem.Text = "Modify Configuration";
            this.updateProgramToolStripMenuItem.Click += new System.EventHandler(this.updateProgramToolStripMenuItem_Click);
            // 
            // assignLadderFromProjectToolStripMenuItem
            // 
            this.assignLadderFromProjectToolStripMenuItem.Name = "assignLadderFromProjectToolStripMenuItem";
            this.assignLadderFromProjectToolStripMenuItem.Size = new System.Drawing.Size(224, 22);
            this.assignLadderFromProjectToolStripMenuItem.Text = "Assign Ladder from Project";
            this.assignLadderFromProjectToolStripMenuItem.Click += new System.EventHandler(this.assignLadderFromProjectToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(221, 6);
            // 
            // exportConfigurationToolStripMenuItem
            // 
            this.exportConfigurationToolStripMenuItem.Name = "exportConfigurationToolStripMenuItem";
            this.exportConfigurationToolStripMenuItem.Size = new System.Drawing.Size(224, 22);
            this.exportConfigurationToolStripMenuItem.Text = "Export Ladder Program";
            this.exportConfigurationToolStripMenuItem.Click += new System.EventHandler(this.exportConfigurationToolStripMenuItem_Click);
            // 
            // exportDeviceListToolStripMenuItem
            // 
            this.exportDeviceListToolStripMenuItem.Name = "exportDeviceListToolStripMenuItem";
            this.exportDeviceListToolStripMenuItem.Size = new System.Drawing.Size(224, 22);
            this.exportDeviceListToolStripMenuItem.Text = "Export Device List";
            this.exportDeviceListToolStripMenuItem.Click += new System.EventHandler(this.exportDeviceListToolStripMenuItem_Click);
            // 
            // removeDeviceFromProjectToolStripMenuItem
            // 
            this.removeDeviceFromProjectToolStripMenuItem.Name = "removeDeviceFromProjectToolStripMenuItem";
            this.removeDeviceFromProjectToolStripMenuItem.Size = new System.Drawing.Size(224, 22);
            this.removeDeviceFromProjectToolStripMenuItem.Text = "Remove Device from Project";
            this.removeDeviceFromProjectToolStripMenuItem.Click += new System.EventHandler(this.removeDeviceFromProjectToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(221, 6);
            // 
            // downloadConfigurationToolStripMenuItem1
            // 
            this.downloadConfigurationToolStripMenuItem1.Name = "downloadConfigurationToolStripMenuItem1";
            this.downloadConfigurationToolStripMenuItem1.Size = new System.Drawing.Size(224, 22);
            this.downloadConfigurationToolStripMenuItem1.Text = "Download Configuration";
            this.downloadConfigurationToolStripMenuItem1.Click += new System.EventHandler(this.downloadConfigurationToolStripMenuItem1_Click);
            // 
            // DeviceImageList
            // 
            this.DeviceImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("DeviceImageList.ImageStream")));
            this.DeviceImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.DeviceImageList.Images.SetKeyName(0, "Icon3g.ico");
            this.DeviceImageList.Images.SetKeyName(1, "file.BMP");
            this.DeviceImageList.Images.SetKeyName(2, "Folder.BMP");
            this.DeviceImageList.Images.SetKeyName(3, "img1.bmp");
            this.DeviceImageList.Images.SetKeyName(4, "Icon3g(programMode).ico");
            this.DeviceImageList.Images.SetKeyName(5, "bootloader.ico");
            this.DeviceImageList.Images.SetKeyName(6, "FlexIO.ico");
            // 
            // ActiveProjectLabel
            // 
            this.ActiveProjectLabel.AutoSize = true;
            this.ActiveProjectLabel.Location = new System.Drawing.Point(200, 256);
            this.ActiveProjectLabel.Name = "ActiveProjectLabel";
            this.ActiveProjectLabel.Size = new System.Drawing.Size(35, 13);
            this.ActiveProjectLabel.TabIndex = 7;
            this.ActiveProjectLabel.Text = "label1";
            // 
            // btnScanNetwork
            // 
            this.btnScanNetwork.BackColor = System.Drawing.Color.Green;
            this.btnScanNetwork.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnScanNetwork.Location = new System.Drawing.Point(25, 276);
            this.btnScanNetwork.Name = "btnScanNetwork";
            this.btnScanNetwork.Size = new System.Drawing.Size(97, 23);
            this.btnScanNetwork.TabIndex = 11;
            this.btnScanNetwork.Text = "Scan Network";
            this.btnScanNetwork.UseVisualStyleBackColor = false;
            this.btnScanNetwork.Click += new System.EventHandler(this.btnScanNetwork_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 1;
            // 
            // contextMenuStripNwkDevices
            // 
            this.contextMenuStripNwkDevices.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addToProjectToolStripMenuItem,
            this.toolStripSeparator6,
            this.downloadLadderCodeToolStripMenuItem,
            this.uploadLadderProgramToolStripMenuItem,
            this.downloadConfigurationToolStripMenuItem,
            this.uploadCardConfigurationToolStripMenuItem,
            this.toolStripSeparator4,
            this.setOperationModeToolStripMenuItem,
            this.toolStripMenuItem1,
            this.setHexSwitchModeToolStripMenuItem,
            this.toolStripSeparator1,
            this.devicePropertiesToolStripMenuItem,
            this.toolStripSeparator5,
            this.activateFeatureToolStripMenuItem,
            this.firmwareToolStripMenuItem,
            this.factoryResetToolStripMenuItem,
            this.autoConfigureNetworkToolStripMenuItem});
            this.contextMenuStripNwkDevices.Name = "contextMenuStripNwkDevices";
            this.contextMenuStripNwkDevices.Size = new System.Drawing.Size(252, 314);
            this.contextMenuStripNwkDevices.Opening += new System.ComponentModel.CancelEventHandler(this.OnContextMenuNetworkDevicesOpening);
            // 
            // addToProjectToolStripMenuItem
            // 
            this.addToProjectToolStripMenuItem.Name = "addToProjectToolStripMenuItem";
            this.addToProjectToolStripMenuItem.Size = new System.Drawing.Size(251, 22);
            this.addToProjectToolStripMenuItem.Text = "Add To Project";
            this.addToProjectToolStripMenuItem.Click += new System.EventHandler(this.addToProjectToolStripMenuItem_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(248, 6);
            // 
            // downloadLadderCodeToolStripMenuItem
            // 
            this.downloadLadderCodeToolStripMenuItem.Name = "downloadLadderCodeToolStripMenuItem";
            this.downloadLadderCodeToolStripMenuItem.Size = new System.Drawing.Size(251, 22);
            this.downloadLadderCodeToolStripMenuItem.Text = "Download Ladder Program";
            this.downloadLadderCodeToolStripMenuItem.Click += new System.EventHandler(this.downloadLadderCodeToolStripMenuItem_Click);
            // 
            // uploadLadderProgramToolStripMenuItem
            // 
            this.uploadLadderProgramToolStripMenuItem.Name = "uploadLadderProgramToolStripMenuItem";
            this.uploadLadderProgramToolStripMenuItem.Size = new System.Drawing.Size(251, 22);
            this.uploadLadderProgramToolStripMenuItem.Text = "Upload Ladder Program";
            this.uploadLadderProgramToolStripMenuItem.Click += new System.EventHandler(this.uploadLadderProgramToolStripMenuItem_Click);
            // 
            // downloadConfigurationToolStripMenuItem
            // 
            this.downloadConfigurationToolStripMenuItem.Name = "downloadConfigurationToolStripMenuItem";
            this.downloadConfigurationToolStripMenuItem.Size = new System.Drawing.Size(251, 22);
            this.downloadConfigurationToolStripMenuItem.Text = "Edit and Download Configuration";
            this.downloadConfigurationToolStripMenuItem.Click += new System.EventHandler(this.Edit_DownloadConfigurationToolStripMenuItem_Click);
            // 
            // uploadCardConfigurationToolStripMenuItem
            // 
            this.uploadCardConfigurationToolStripMenuItem.Name = "uploadCardConfigurationToolStripMenuItem";
            this.uploadCardConfigurationToolStripMenuItem.Size = new System.Drawing.Size(251, 22);
            this.uploadCardConfigurationToolStripMenuItem.Text = "Upload Configuration";
            this.uploadCardConfigurationToolStripMenuItem.Click += new System.EventHandler(this.uploadCardConfigurationToolStripMenuItem_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(248, 6);
            // 
            // setOperationModeToolStripMenuItem
            // 
            this.setOperationModeToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.runModeToolStripMenuItem,
            this.programModeToolStripMenuItem,
            this.bootloaderToolStripMenuItem});
            this.setOperationModeToolStripMenuItem.Name = "setOperationModeToolStripMenuItem";
            this.setOperationModeToolStripMenuItem.Size = new System.Drawing.Size(251, 22);
            this.setOperationModeToolStripMenuItem.Text = "Set Operation Mode";
            // 
            // runModeToolStripMenuItem
            // 
            this.runModeToolStripMenuItem.Name = "runModeToolStripMenuItem";
            this.runModeToolStripMenuItem.Size = new System.Drawing.Size(166, 22);
            this.runModeToolStripMenuItem.Text = "Run Mode";
            this.runModeToolStripMenuItem.Click += new System.EventHandler(this.runModeToolStripMenuItem_Click);
            // 
            // programModeToolStripMenuItem
            // 
            this.programModeToolStripMenuItem.Name = "programModeToolStripMenuItem";
            this.programModeToolStripMenuItem.Size = new System.Drawing.Size(166, 22);
            this.programModeToolStripMenuItem.Text = "Program Mode";
            this.programModeToolStripMenuItem.Click += new System.EventHandler(this.programModeToolStripMenuItem_Click);
            // 
            // bootloaderToolStripMenuItem
            // 
            this.bootloaderToolStripMenuItem.Name = "bootloaderToolStripMenuItem";
            this.bootloaderToolStripMenuItem.Size = new System.Drawing.Size(166, 22);
            this.bootloaderToolStripMenuItem.Text = "Bootloader Mode";
            this.bootloaderToolStripMenuItem.Click += new System.EventHandler(this.OnSetBootloaderModeClick);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.setRemoteIO_ONToolStripMenuItem,
            this.setRemoteIO_OFFToolStripMenuItem});
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(251, 22);
            this.toolStripMenuItem1.Text = "Set Remote IO";
            // 
            // setRemoteIO_ONToolStripMenuItem
            // 
            this.setRemoteIO_ONToolStripMenuItem.Name = "setRemoteIO_ONToolStripMenuItem";
            this.setRemoteIO_ONToolStripMenuItem.Size = new System.Drawing.Size(95, 22);
            this.setRemoteIO_ONToolStripMenuItem.Text = "ON";
            this.setRemoteIO_ONToolStripMenuItem.Click += new System.EventHandler(this.setRemoteIO_ONToolStripMenuItem_Click);
            // 
            // setRemoteIO_OFFToolStripMenuItem
            // 
            this.setRemoteIO_OFFToolStripMenuItem.Name = "setRemoteIO_OFFToolStripMenuItem";
            this.setRemoteIO_OFFToolStripMenuItem.Size = new System.Drawing.Size(95, 22);
            this.setRemoteIO_OFFToolStripMenuItem.Text = "OFF";
            this.setRemoteIO_OFFToolStripMenuItem.Click += new System.EventHandler(this.setRemoteIO_OFFToolStripMenuItem_Click);
            // 
            // setHexSwitchModeToolStripMenuItem
            // 
            this.setHexSwitchModeToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.enableHexSwitchesToolStripMenuItem,
            this.disableHexSwitchesToolStripMenuItem});
            this.setHexSwitchModeToolStripMenuItem.Name = "setHexSwitchModeToolStripMenuItem";
            this.setHexSwitchModeToolStripMenuItem.Size = new System.Drawing.Size(251, 22);
            this.setHexSwitchModeToolStripMenuItem.Text = "Use Hex Rotary Switches";
            // 
            // enableHexSwitchesToolStripMenuItem
            // 
            this.enableHexSwitchesToolStripMenuItem.Name = "enableHexSwitchesToolStripMenuItem";
            this.enableHexSwitchesToolStripMenuItem.Size = new System.Drawing.Size(112, 22);
            this.enableHexSwitchesToolStripMenuItem.Text = "Enable";
            this.enableHexSwitchesToolStripMenuItem.Click += new System.EventHandler(this.OnEnableHexSwitchesClick);
            // 
            // disableHexSwitchesToolStripMenuItem
            // 
            this.disableHexSwitchesToolStripMenuItem.Name = "disableHexSwitchesToolStripMenuItem";
            this.disableHexSwitchesToolStripMenuItem.Size = new System.Drawing.Size(112, 22);
            this.disableHexSwitchesToolStripMenuItem.Text = "Disable";
            this.disableHexSwitchesToolStripMenuItem.Click += new System.EventHandler(this.OnDisableHexSwitchesClick);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(248, 6);
            // 
            // devicePropertiesToolStripMenuItem
            // 
            this.devicePropertiesToolStripMenuItem.Name = "devicePropertiesToolStripMenuItem";
            this.devicePropertiesToolStripMenuItem.Size = new System.Drawing.Size(251, 22);
            this.devicePropertiesToolStripMenuItem.Text = "Device IO Status";
            this.devicePropertiesToolStripMenuItem.Click += new System.EventHandler(this.devicePropertiesToolStripMenuItem_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(248, 6);
            // 
            // activateFeatureToolStripMenuItem
            // 
            this.activateFeatureToolStripMenuItem.Name = "activateFeatureToolStripMenuItem";
            this.activateFeatureToolStripMenuItem.Size = new System.Drawing.Size(251, 22);
            this.activateFeatureToolStripMenuItem.Text = "Activate Feature";
            this.activateFeatureToolStripMenuItem.Click += new System.EventHandler(this.activateFeatureToolStripMenuItem_Click);
            // 
            // firmwareToolStripMenuItem
            // 
            this.firmwareToolStripMenuItem.Name = "firmwareToolStripMenuItem";
            this.firmwareToolStripMenuItem.Size = new System.Drawing.Size(251, 22);
            this.firmwareToolStripMenuItem.Text = "Program Firmware";
            this.firmwareToolStripMenuItem.Click += new System.EventHandler(this.firmwareToolStripMenuItem_Click);
            // 
            // factoryResetToolStripMenuItem
            // 
            this.factoryResetToolStripMenuItem.Name = "factoryResetToolStripMenuItem";
            this.factoryResetToolStripMenuItem.Size = new System.Drawing.Size(251, 22);
            this.factoryResetToolStripMenuItem.Text = "Factory Reset";
            this.factoryResetToolStripMenuItem.Click += new System.EventHandler(this.factoryResetToolStripMenuItem_Click);
            // 
            // autoConfigureNetworkToolStripMenuItem
            // 
            this.autoConfigureNetworkToolStripMenuItem.Name = "autoConfigureNetworkToolStripMenuItem";
            this.autoConfigureNetworkToolStripMenuItem.Size = new System.Drawing.Size(251, 22);
            this.autoConfigureNetworkToolStripMenuItem.Text = "Auto-Configure Network";
            this.autoConfigureNetworkToolStripMenuItem.Click += new System.EventHandler(this.OnAutoConfigureNetworkClicked);
            // 
            // btnAnalyze
            // 
            this.btnAnalyze.Enabled = false;
            this.btnAnalyze.Location = new System.Drawing.Point(128, 276);
            this.btnAnalyze.Name = "btnAnalyze";
            this.btnAnalyze.Size = new System.Drawing.Size(90, 23);
            this.btnAnalyze.TabIndex = 15;
            this.btnAnalyze.Text = "Analyze";
            this.btnAnalyze.UseVisualStyleBackColor = true;
            this.btnAnalyze.Click += new System.EventHandler(this.OnAnalyzeDevicesButtonClicked);
            // 
            // lvDeviceList
            // 
            this.lvDeviceList.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.lvDeviceList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.deviceIPColumn,
            this.lprogram,
            this.csum,
            this.remote});
            this.lvDeviceList.ContextMenuStrip = this.contextMenuStripProjectDevices;
            this.lvDeviceList.FullRowSelect = true;
            this.lvDeviceList.HideSelection = false;
            this.lvDeviceList.Location = new System.Drawing.Point(418, 305);
            this.lvDeviceList.Name = "lvDeviceList";
            this.lvDeviceList.Size = new System.Drawing.Size(425, 337);
            this.lvDeviceList.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvDeviceList.TabIndex = 8;
            this.lvDeviceList.UseCompatibleStateImageBehavior = false;
            this.lvDeviceList.View = System.Windows.Forms.View.Details;
            this.lvDeviceList.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvDeviceList_ColumnClick);
            this.lvDeviceList.DoubleClick += new System.EventHandler(this.updateProgramToolStripMenuItem_Click);
            // 
            // deviceIPColumn
            // 
            this.deviceIPColumn.Text = "Device";
            this.deviceIPColumn.Width = 90;
            // 
            // lprogram
            // 
            this.lprogram.Text = "LadderProgram";
            this.lprogram.Width = 162;
            // 
            // csum
            // 
            this.csum.Text = "CheckSum";
            this.csum.Width = 64;
            // 
            // remote
            // 
            this.remote.Text = "RemoteIO";
            // 
            // btnAddDevice
            // 
            this.btnAddDevice.Enabled = false;
            this.btnAddDevice.Location = new System.Drawing.Point(754, 273);
            this.btnAddDevice.Name = "btnAddDevice";
            this.btnAddDevice.Size = new System.Drawing.Size(83, 23);
            this.btnAddDevice.TabIndex = 0;
            this.btnAddDevice.Text = "Add Device";
            this.btnAddDevice.UseVisualStyleBackColor = true;
            this.btnAddDevice.Click += new System.EventHandler(this.btnAddDevice_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Orange;
            this.pictureBox1.Location = new System.Drawing.Point(35, 224);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(32, 16);
            this.pictureBox1.TabIndex = 16;
            this.pictureBox1.TabStop = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(73, 227);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(83, 13);
            this.label2.TabIndex = 7;
            this.label2.Text = "CSum Mismatch";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(73, 250);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(71, 13);
            this.label3.TabIndex = 7;
            this.label3.Text = "Cfg Mismatch";
            // 
            // pictureBox2
            // 
            this.pictureBox2.BackColor = System.Drawing.Color.Magenta;
            this.pictureBox2.Location = new System.Drawing.Point(35, 247);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(32, 16);
            this.pictureBox2.TabIndex = 16;
            this.pictureBox2.TabStop = false;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(73, 205);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(111, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "Cfg && CSum Mismatch";
            // 
            // pictureBox3
            // 
            this.pictureBox3.BackColor = System.Drawing.Color.Gray;
            this.pictureBox3.Location = new System.Drawing.Point(35, 202);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(32, 16);
            this.pictureBox3.TabIndex = 16;
            this.pictureBox3.TabStop = false;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(73, 182);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(69, 13);
            this.label5.TabIndex = 7;
            this.label5.Text = "No Mismatch";
            // 
            // pictureBox4
            // 
            this.pictureBox4.BackColor = System.Drawing.Color.Lime;
            this.pictureBox4.Location = new System.Drawing.Point(35, 179);
            this.pictureBox4.Name = "pictureBox4";
            this.pictureBox4.Size = new System.Drawing.Size(32, 16);
            this.pictureBox4.TabIndex = 16;
            this.pictureBox4.TabStop = false;
            // 
            // timer2
            // 
            this.timer2.Enabled = true;
            this.timer2.Interval = 2000;
            this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
            // 
            // deviceInfoTip
            // 
            this.deviceInfoTip.AutoPopDelay = 5000;
            this.deviceInfoTip.InitialDelay = 100;
            this.deviceInfoTip.ReshowDelay = 100;
            // 
            // networkTabControl
            // 
            this.networkTabControl.Location = new System.Drawing.Point(15, 305);
            this.networkTabControl.Name = "networkTabControl";
            this.networkTabControl.SelectedIndex = 0;
            this.networkTabControl.Size = new System.Drawing.Size(397, 337);
            this.networkTabControl.TabIndex = 17;
            // 
            // btnRemoteConnect
            // 
            this.btnRemoteConnect.Location = new System.Drawing.Point(224, 276);
            this.btnRemoteConnect.Name = "btnRemoteConnect";
            this.btnRemoteConnect.Size = new System.Drawing.Size(96, 23);
            this.btnRemoteConnect.TabIndex = 18;
            this.btnRemoteConnect.Text = "Remote Connect";
            this.btnRemoteConnect.UseVisualStyleBackColor = true;
            this.btnRemoteConnect.Click += new System.EventHandler(this.btnRemoteConnect_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.ClientSize = new System.Drawing.Size(859, 657);
            this.Controls.Add(this.btnRemoteConnect);
            this.Controls.Add(this.networkTabControl);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.pictureBox4);
            this.Controls.Add(this.pictureBox3);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.ladderProjectGroupbox);
            this.Controls.Add(this.lvDeviceList);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.btnAddDevice);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.ActiveProjectLabel);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnScanNetwork);
            this.Controls.Add(this.btnAnalyze);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.Tag = "VallaRio  2017";
            this.Text = "VallaRio  2017 - 4.2.6";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResizeEnd += new System.EventHandler(this.MainForm_ResizeEnd);
            this.Resize += new System.EventHandler(this.MainForm_Resize);
            this.groupBox1.ResumeLayout(false);
            this.ladderProjectGroupbox.ResumeLayout(false);
            this.contxtMenuProjectProgram.ResumeLayout(false);
            this.contextMenuStripProjectDevices.ResumeLayout(false);
            this.contextMenuStripNwkDevices.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button buttonNewProject;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button ExportLadder;
        private System.Windows.Forms.Button ImportLadder;
        private System.Windows.Forms.Button btnSyncDwnload;
        private System.Windows.Forms.GroupBox ladderProjectGroupbox;
        private System.Windows.Forms.Button btnOpenProject;
        /// <summary>
        /// Empty with no project; otherwise it shows Active Project: followed by the path or
        /// &lt;new project&gt;.
        /// </summary>
        private System.Windows.Forms.Label ActiveProjectLabel;
        private System.Windows.Forms.Button btnCloseProject;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripProjectDevices;
        private System.Windows.Forms.ToolStripMenuItem updateProgramToolStripMenuItem;
        /// <summary>
        /// Icons keyed in InitializeComponent; tiles use index 0, 1 or 6 depending on the device's
        /// hardware revision.
        /// </summary>
        private System.Windows.Forms.ImageList DeviceImageList;
        private System.Windows.Forms.Button btnSaveProject;
        private System.Windows.Forms.Button btnScanNetwork;
        /// <summary>
        /// Set to a 1 ms interval in the designer; contextMenuStripProjectDevices_VisibleChanged
        /// enables menu items only while it is off.
        /// </summary>
        private System.Windows.Forms.Timer timer1;
        /// <summary>
        /// Shared by every adapter list view; its Opening handler reads SourceControl to find which
        /// list opened it.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip contextMenuStripNwkDevices;
        private System.Windows.Forms.ToolStripMenuItem downloadLadderCodeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem downloadConfigurationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addToProjectToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exportConfigurationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem assignLadderFromProjectToolStripMenuItem;
        private System.Windows.Forms.Button btnAnalyze;
        private System.Windows.Forms.ToolStripMenuItem removeDeviceFromProjectToolStripMenuItem;
        /// <summary>
        /// One row per ladder in the library, with Tag holding the LadderProgram.
        /// </summary>
        private System.Windows.Forms.ListView lvProgramList;
        private System.Windows.Forms.ColumnHeader LadderProgram;
        private System.Windows.Forms.ColumnHeader Checksum;
        private System.Windows.Forms.ColumnHeader pSize;
        private System.Windows.Forms.ProgressBar prBarSyncDownload;
        private System.Windows.Forms.Button btnSyncConfigDownload;
        private System.Windows.Forms.ProgressBar pbarConfigDownload;
        private System.Windows.Forms.ContextMenuStrip contxtMenuProjectProgram;
        private System.Windows.Forms.ToolStripMenuItem removeFromProjectToolStripMenuItem;
        /// <summary>
        /// One row per project device, with Tag holding the XMLDevice; MainForm_Resize sets its
        /// position and height.
        /// </summary>
        private System.Windows.Forms.ListView lvDeviceList;
        private System.Windows.Forms.ColumnHeader deviceIPColumn;
        private System.Windows.Forms.ColumnHeader lprogram;
        private System.Windows.Forms.ColumnHeader csum;
        private System.Windows.Forms.ColumnHeader remote;
        private System.Windows.Forms.Button btnAddDevice;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.PictureBox pictureBox3;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.PictureBox pictureBox4;
        private System.Windows.Forms.ToolStripMenuItem toolStripCopyProgram;
        private System.Windows.Forms.Timer timer2;
        private System.Windows.Forms.ToolTip deviceInfoTip;
        private System.Windows.Forms.ToolStripMenuItem uploadCardConfigurationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem downloadConfigurationToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem devicePropertiesToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem exportDeviceListToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem setRemoteIO_ONToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem setRemoteIO_OFFToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripMenuItem firmwareToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem autoConfigureNetworkToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem setOperationModeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem runModeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem programModeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem factoryResetToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem uploadLadderProgramToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem activateFeatureToolStripMenuItem;
        private System.Windows.Forms.Button buttonSnapshotProject;
        /// <summary>
        /// One tab per adapter, named by the adapter address text and tagged with its IPAddress,
        /// which GetSelectedNetworkDevices and OnAutoConfigureNetworkClicked read back.
        /// </summary>
        private System.Windows.Forms.TabControl networkTabControl;
        private System.Windows.Forms.ToolStripMenuItem bootloaderToolStripMenuItem;
        /// <summary>
        /// Hidden and disabled in MainForm_Load, together with both of its items.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem setHexSwitchModeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem enableHexSwitchesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem disableHexSwitchesToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.Button btnRemoteConnect;
    }
}
