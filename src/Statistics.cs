using System;

namespace SimpleLabJack
{
    /// <summary>
    /// Statistics of a set of samples: quantiles, trimming by value range and the mean.
    /// </summary>
    class Statistics
    {
        /// <summary>
        /// The samples that Qi, ThrowOut and mean work on; they are never reordered.
        /// </summary>
        public double[] Data
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the p-quantile of Data (0 &lt;= p &lt;= 1), linear between the two sorted values
        /// around position p × (n - 1); NaN when Data is empty.
        /// </summary>
        public double Qi(double p)
        {
            if (Data.Length == 0)
                return double.NaN;
            double[] sorted = (double[])Data.Clone();
            Array.Sort(sorted);
            double position = p * (sorted.Length - 1);
            int below = (int)Math.Floor(position);
            int above = (int)Math.Ceiling(position);
            return sorted[below] + (position - below) * (sorted[above] - sorted[below]);
        }

        /// <summary>
        /// Returns the values of Data with low &lt;= x &lt;= high, in their order.
        /// </summary>
        public double[] ThrowOut(double low, double high)
        {
            return Array.FindAll(Data, x => low <= x && x <= high);
        }

        /// <summary>
        /// Returns the arithmetic mean of Data; NaN when Data is empty.
        /// </summary>
        public double mean()
        {
            double sum = 0;
            foreach (double x in Data)
                sum += x;
            return sum / Data.Length;
        }
    }
}
