using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;

namespace ObroVel
{
    /// <summary>
    /// Sorts the ladder program list: by name, by checksum (hex) or by size.
    /// </summary>
    class ProgListViewItemComparer : IComparer
    {
        private int col;
        private bool asc;

        public ProgListViewItemComparer(int column, bool ascDir)
        {
            col = column;
            asc = ascDir;
        }

        public int Compare(object x, object y)
        {
            string text1 = ((ListViewItem)x).SubItems[col].Text;
            string text2 = ((ListViewItem)y).SubItems[col].Text;
            int result;
            if (col == 0)
                result = String.Compare(text1, text2);
            else
            {
                NumberStyles style = (col == 1) ? NumberStyles.HexNumber : NumberStyles.Integer;
                result = long.Parse(text1, style).CompareTo(long.Parse(text2, style));
            }
            return asc ? result : -result;
        }
    }
}
