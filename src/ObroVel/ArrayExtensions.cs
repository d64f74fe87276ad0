/*
 * Returns the first index where y occurs within x, or -1.
 */
using System;
using System.Linq;

namespace ObroVel
{
    public static class ArrayExtensions
    {
        public static int StartingIndex(this byte[] x, byte[] y)
        {
            var candidates = Enumerable.Range(0, x.Length - y.Length + 1);

            for (var i = 0; i < y.Length; i++)
            {
                // ToArray forces evaluation now, since the lambda captures loop variable i.
                candidates = candidates.Where(n => x[n + i] == y[i]).ToArray();
            }

            return candidates.Count() == 0 ? -1 : candidates.First();
        }
    }
}
