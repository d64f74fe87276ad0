/*
 * Lets the user pick one ladder program, listed by name in ascending order. Its name is assigned
 * to every device in FileManager's active project whose network IP matches one of the selected
 * list view rows. The dialog result stays Cancel unless at least one device is updated, in which
 * case it becomes OK and the project is flagged as modified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using TelvoTix;
using VallaRio;

namespace ObroVel
{
    public partial class LadderProgramSelection : Form
    {
        List<LadderProgram> ladderPrograms;
        ProjectConfiguration lactiveProject;
        ListView.SelectedListViewItemCollection SelItems;
        public LadderProgramSelection(ProjectConfiguration activeProject, ListView.SelectedListViewItemCollection _SelItems)
        {
            InitializeComponent();
            lactiveProject = activeProject;
            ladderPrograms = activeProject.LadderLibrary.ToList();
            SelItems = _SelItems;

            List<string> names = new List<string>();
            foreach (LadderProgram program in ladderPrograms)
            {
                names.Add(program.ProgramName);
            }

            // Swapping whenever names[i] < names[j] over the full i and j ranges leaves names in
            // ascending String.Compare order.
            for (int i = 0; i < names.Count; i++)
            {
                for (int j = 0; j < names.Count; j++)
                {
                    if (String.Compare(names[i], names[j])<0)
                    {
                        string temp = names[i];
                        names[i] = names[j];
                        names[j] = temp;
                    }
                }
            }
            // Rebuilds the program list in sorted name order. When names are duplicated, each copy
            // of the name picks the first program with that name, so that program is added more
            // than once.
            List<LadderProgram> sortedPrograms = new List<LadderProgram>();
            foreach(string name in names)
            {
                foreach (LadderProgram program in ladderPrograms)
                {
                    if (name == program.ProgramName)
                    {
                        sortedPrograms.Add(program);
                        break;
                    }
                }
            }
            ladderPrograms = sortedPrograms;

            foreach(LadderProgram item in ladderPrograms)
                ladderprogramList.Items.Add(item);
            // Cancel is the default, so closing the dialog any other way reports no change.
            DialogResult = DialogResult.Cancel;
        }

        private void LadderProgramSelection_Load(object sender, EventArgs e)
        {

        }

        private void button1_Click(object sender, EventArgs e)
        {
            LadderProgram selectedProg = ladderprogramList.SelectedItem as LadderProgram;
            if (selectedProg == null)
                return;
            // Without a device list nothing can be assigned, so the dialog stays open with its
            // Cancel result.
            if (FileManager.ActiveProject.DeviceList == null)
                return;
            // A row may match several devices, and each match is updated.
            foreach (ListViewItem item in SelItems)
            {
                for (int i = 0; i < FileManager.ActiveProject.DeviceList.Length; i++)
                {
                    // The row text is parsed as an address, and its first four bytes are read as a
                    // uint in machine byte order for comparison with NetworkIP.
                    uint deviceIP = BitConverter.ToUInt32(IPAddress.Parse(item.Text).GetAddressBytes(), 0);
                    if (FileManager.ActiveProject.DeviceList[i].Config.NetworkIP == deviceIP)
                    {
                        FileManager.ActiveProject.DeviceList[i].LadderProgramFileName = selectedProg.ProgramName;
                        FileManager.ProjectModified = true;
                        DialogResult = DialogResult.OK;
                    }
                }
            }
            this.Close();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
