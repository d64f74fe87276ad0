/*
 * Orders ListView rows by one column for sorting. Column 0 is parsed as an IP address and compared
 * numerically, and the other columns are compared as text with String.Compare. The descending flag
 * negates either result.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Net;

namespace ObroVel
{
    class DevListViewItemComparer : IComparer
    {
        private int col;
        private bool asc;
        public DevListViewItemComparer()
        {
            col = 0;
            asc = true;
        }
        public DevListViewItemComparer(int column , bool ascDir)
        {
            col = column;
            asc = ascDir;
        }
        private static long IpValue(string text)
        {
            long value = 0;
            foreach (byte b in IPAddress.Parse(text).GetAddressBytes())
                value = (value << 8) | b;
            return value;
        }
        public int Compare(object x, object y)
        {
            if (col == 0)
            {
                // Both arguments must be ListViewItems whose column 0 text parses as an IP
                // address, or the cast or IPAddress.Parse throws.
                long ip1 = IpValue(((ListViewItem)x).SubItems[col].Text);
                long ip2 = IpValue(((ListViewItem)y).SubItems[col].Text);
                if (!asc)
                {
                    return (ip1 > ip2 ? 1 : (ip1 < ip2 ? -1 : 0)) * -1;
                }
                else
                {
                    if (ip1 > ip2)
                    {
                        return 1;
                    }
                    else
                    {
                        if (ip1 < ip2)
                             return -1;
                        return 0;
                    }
                }
            }
            else
            {
                if (!asc)
                {
                    // Negating String.Compare reverses the order, and equal texts still give 0.
                    return String.Compare(((ListViewItem)x).SubItems[col].Text, ((ListViewItem)y).SubItems[col].Text) * -1;
                }
                else
                {
                    return String.Compare(((ListViewItem)x).SubItems[col].Text, ((ListViewItem)y).SubItems[col].Text);
                }
            }
        }
    }
}
