/*
 * Formats complex and real matrices and vectors, and two-column integer arrays, as plain text for
 * display. Each matrix cell is followed by colsDelimiter and each row ends with a newline, so
 * every row carries a trailing delimiter, while vectors put one item per line. The static
 * isRounding and roundDigits fields are shared by all four matrix and vector formatters, so
 * changing them affects every later call.
 */
using System;
using MathNet.Numerics.LinearAlgebra;
using Complex = System.Numerics.Complex;

namespace PG04Console
{
    class DebugHelper
    {

        public static bool isRounding = false;
        public static int roundDigits = 3;

        public static string colsDelimiter = "\t";

        public static string ComplexToString(Complex c)
        {
            // A plus sign is added only for a non-negative imaginary part, since a negative one
            // already prints its own minus: (2, -3) gives "2-3i" and (2, 3) gives "2+3i".
            return c.Real + (c.Imaginary < 0 ? "" : "+") + c.Imaginary + "i";
        }

        public static string MatrixToString(Matrix<Complex> matrix)
        {
            string s = string.Empty;
            for (int i = 0; i < matrix.RowCount; i++) {
                for (int j = 0; j < matrix.ColumnCount; j++) {
                    // Rounding changes only the printed text; the caller's matrix keeps its values.
                    Complex cell = matrix[i, j];
                    if (isRounding)
                        cell = new Complex(Math.Round(cell.Real, DebugHelper.roundDigits), Math.Round(cell.Imaginary, roundDigits));
                    s += DebugHelper.ComplexToString(cell) + DebugHelper.colsDelimiter;
                }
                s += Environment.NewLine;
            }
            
            return s;
        }

        public static string MatrixToString(Matrix<double> matrix)
        {
            string s = string.Empty;
            for (int i = 0; i < matrix.RowCount; i++) {
                for (int j = 0; j < matrix.ColumnCount; j++) {
                    double cell = matrix[i, j];
                    if (isRounding)
                        cell = Math.Round(cell, DebugHelper.roundDigits);
                    // ToString uses the current culture, so the decimal separator depends on the
                    // machine's regional settings.
                    s += cell.ToString() + DebugHelper.colsDelimiter;
                }
                s += Environment.NewLine;
            }

            return s;
        }

        public static string VectorToString(Vector<Complex> vector)
        {
            string s = string.Empty;
            for (int i = 0; i < vector.Count; i++) {
                Complex item = vector[i];
                if (isRounding)
                    item = new Complex(Math.Round(item.Real, DebugHelper.roundDigits), Math.Round(item.Imaginary, roundDigits));
                s += DebugHelper.ComplexToString(item) + Environment.NewLine;

            }

            return s;
        }

        public static string VectorToString(Vector<double> vector)
        {
            string s = string.Empty;
            for (int i = 0; i < vector.Count; i++) {
                double item = vector[i];
                if (isRounding)
                    item = Math.Round(item, DebugHelper.roundDigits);
                s += item.ToString() + Environment.NewLine;

            }

            return s;
        }

        public static string ArrayToString(int[,] arr)
        {
            string s = string.Empty;
            // Length is rows times columns, so halving it gives the row count only when the array
            // has exactly two columns; for example, a 3x2 array has Length 6 and yields 3 lines of
            // "first<tab>second".
            for (int i = 0; i < arr.Length / 2; s += arr[i, 0] + "\t" + arr[i, 1] + Environment.NewLine, i++);
            return s;
        }

    }
}
