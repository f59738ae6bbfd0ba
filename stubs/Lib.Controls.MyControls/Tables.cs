// Replaces the maker's Lib.Controls.MyControls, which cannot be had: the value tables behind the
// indexes that the device and the preset files carry. The program fixes only EqGain[36] = 0 dB
// and QVFactorTable[35] = 1.732; the rest of each table is a plain even spread.
using System;

namespace Lib.Controls
{
    public static class FFTConstaint
    {
        /// <summary>
        /// The filters of bands 8 and 9 (high and low pass).
        /// </summary>
        public enum XoverType { XOVER_OFF, XOVER_12DB, XOVER_18DB, XOVER_24DB }

        /// <summary>
        /// Hz by frequency index: 301 equal log steps from 20 Hz to 20 kHz.
        /// </summary>
        public static readonly double[] FreqTable = build(301, i => Math.Round(20 * Math.Pow(1000, i / 300.0), 1));

        /// <summary>
        /// dB by gain index: -18 dB to +18 dB in 0.5 dB steps.
        /// </summary>
        public static readonly double[] EqGain = build(73, i => (i - 36) * 0.5);

        /// <summary>
        /// The curve's filter code of a crossover type; the preset package carries the same code.
        /// </summary>
        public static int getFilterWithType(XoverType type)
        {
            return type == XoverType.XOVER_OFF ? 0 : (int)type + 3;
        }

        internal static double[] build(int count, Func<int, double> value)
        {
            double[] table = new double[count];
            for (int i = 0; i < count; i++)
                table[i] = value(i);
            return table;
        }
    }

    public static class StrValueTables
    {
        /// <summary>
        /// Q by index: steps of 5 % around 1.732.
        /// </summary>
        public static readonly double[] QVFactorTable = FFTConstaint.build(100, i => Math.Round(1.732 * Math.Pow(1.05, i - 35), 3));
    }

    public static class CFinal
    {
        /// <summary>
        /// The default frequency index of each band: bands 0-7 spread over the table, band 8 (high
        /// pass) at 20 Hz and band 9 (low pass) at 20 kHz.
        /// </summary>
        public static readonly int[] inital_freq_ary = { 33, 66, 100, 133, 166, 200, 233, 266, 0, 300 };
    }

    public static class HalfSearcher
    {
        /// <summary>
        /// The index of the entry nearest value among the first length entries of an ascending
        /// table.
        /// </summary>
        public static int search(double[] table, int length, double value)
        {
            int low = 0, high = length - 1;
            while (high - low > 1)
            {
                int middle = (low + high) / 2;
                if (table[middle] <= value)
                    low = middle;
                else
                    high = middle;
            }
            return Math.Abs(value - table[low]) <= Math.Abs(table[high] - value) ? low : high;
        }
    }
}
