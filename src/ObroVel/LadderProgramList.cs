/*
 * Shows the given ladder programs as a checked list. On Export, it writes the checked ones to a
 * folder the user picks, through FileManager.ExportLadderProgram, and closes only when the folder
 * dialog returns OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TelvoTix;

namespace ObroVel
{
    public partial class LadderProgramList : Form
    {
        private LadderProgram[] ladderPrograms;

        public LadderProgramList(LadderProgram[] ladderPrograms)
        {
            InitializeComponent();
            this.ladderPrograms = ladderPrograms;
            ListLadderPrograms.Items.AddRange(ladderPrograms);
        }

        private void Export_Click(object sender, EventArgs e)
        {
            List<LadderProgram> progs = new List<LadderProgram>();
            // The list items were added in the same order as the ladderPrograms array, so each
            // checked index maps directly into that array.
            foreach (int index in ListLadderPrograms.CheckedIndices)
            {
                progs.Add(ladderPrograms[index]);
            }

            DialogResult result;
            using (var folderbrowser = new FolderBrowserDialog())
            {
                result = folderbrowser.ShowDialog();
                if (result == DialogResult.OK)
                {
                    FileManager.ExportLadderProgram(progs.ToArray(), folderbrowser.SelectedPath);
                }
                folderbrowser.Dispose();
            }

            // Cancelling the folder dialog leaves this form open.
            if (result != DialogResult.OK)
                return;
            this.Close();
        }

        private void ListLadderPrograms_SelectedIndexChanged(object sender, EventArgs e)
        {

        }
    }
}
