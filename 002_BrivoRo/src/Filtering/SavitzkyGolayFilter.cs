using System;
using System.Collections.Generic;

namespace Filtering
{
    /// <summary>
    /// Savitzky–Golay smoothing: each point becomes the value at that point of the least-squares
    /// polynomial of the given order through the window of SidePoints on either side. Near the ends
    /// the window is shifted to stay inside the data, so the ends are fitted rather than padded.
    /// </summary>
    public class SavitzkyGolayFilter
    {
        private readonly Dictionary<(int Size, int At), double[]> _weights = new();

        public SavitzkyGolayFilter(int sidePoints, int polynomialOrder)
        {
            if (sidePoints < 0) throw new ArgumentOutOfRangeException(nameof(sidePoints));
            if (polynomialOrder < 0) throw new ArgumentOutOfRangeException(nameof(polynomialOrder));
            SidePoints = sidePoints;
            PolynomialOrder = polynomialOrder;
        }

        public int SidePoints { get; }
        public int PolynomialOrder { get; }

        /// <summary>Returns a new smoothed array of the same length.</summary>
        public float[] Process(float[] samples)
        {
            var n = samples.Length;
            var result = new float[n];
            var size = Math.Min(n, 2 * SidePoints + 1);
            for (var i = 0; i < n; i++)
            {
                var start = Math.Clamp(i - SidePoints, 0, n - size);
                var weights = GetWeights(size, i - start);
                double sum = 0;
                for (var j = 0; j < size; j++)
                    sum += weights[j] * samples[start + j];
                result[i] = (float)sum;
            }
            return result;
        }

        /// <summary>
        /// Weights w with Σ w[j]·y[j] = the fitted polynomial's value at window index <paramref name="at"/>:
        /// w[j] = Σ_k c[k]·t_j^k where (AᵀA)c = e0 and A[j,k] = t_j^k, t_j = j − at.
        /// </summary>
        private double[] GetWeights(int size, int at)
        {
            if (_weights.TryGetValue((size, at), out var cached))
                return cached;

            var order = Math.Min(PolynomialOrder, size - 1);
            var m = order + 1;
            var normal = new double[m, m + 1];
            for (var j = 0; j < size; j++)
            {
                double t = j - at;
                for (var r = 0; r < m; r++)
                for (var c = 0; c < m; c++)
                    normal[r, c] += Math.Pow(t, r + c);
            }
            normal[0, m] = 1;
            var coefficients = Solve(normal, m);

            var weights = new double[size];
            for (var j = 0; j < size; j++)
            {
                double t = j - at, power = 1;
                for (var k = 0; k < m; k++, power *= t)
                    weights[j] += coefficients[k] * power;
            }
            _weights[(size, at)] = weights;
            return weights;
        }

        /// <summary>Gauss–Jordan elimination with partial pivoting on an augmented m×(m+1) matrix.</summary>
        private static double[] Solve(double[,] a, int m)
        {
            for (var col = 0; col < m; col++)
            {
                var pivot = col;
                for (var r = col + 1; r < m; r++)
                    if (Math.Abs(a[r, col]) > Math.Abs(a[pivot, col])) pivot = r;
                for (var c = 0; c <= m; c++)
                    (a[col, c], a[pivot, c]) = (a[pivot, c], a[col, c]);
                for (var r = 0; r < m; r++)
                {
                    if (r == col) continue;
                    var factor = a[r, col] / a[col, col];
                    for (var c = col; c <= m; c++)
                        a[r, c] -= factor * a[col, c];
                }
            }
            var x = new double[m];
            for (var r = 0; r < m; r++)
                x[r] = a[r, m] / a[r, r];
            return x;
        }
    }
}
