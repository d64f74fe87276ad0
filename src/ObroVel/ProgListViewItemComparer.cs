/*
 * Compares two list rows by one sub-item column for ListView sorting, flipping the sign for
 * descending order.
 */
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
            string xText = ((ListViewItem)x).SubItems[col].Text;
            string yText = ((ListViewItem)y).SubItems[col].Text;
            int result;
            // Column 0 compares text with String.Compare; column 1 must hold hex digits without a
            // prefix ("1F" is 31) and any other column decimal integers, or long.Parse throws.
            if (col == 0)
                result = String.Compare(xText, yText);
            else
            {
                NumberStyles style = (col == 1) ? NumberStyles.HexNumber : NumberStyles.Integer;
                result = long.Parse(xText, style).CompareTo(long.Parse(yText, style));
            }
            return asc ? result : -result;
        }
    }
}
