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
            // Negative imaginary parts carry their own minus sign, so "+" is added only for zero
            // or positive values; 1 and -2 give "1-2i".
            return c.Real + (c.Imaginary < 0 ? "" : "+") + c.Imaginary + "i";
        }

        public static string MatrixToString(Matrix<Complex> matrix)
        {
            string s = string.Empty;
            for (int i = 0; i < matrix.RowCount; i++) {
                for (int j = 0; j < matrix.ColumnCount; j++) {
                    // Rounding writes back into the caller's matrix, so printing with isRounding
                    // set changes the data itself, not just the text.
                    if (isRounding)
                        matrix[i, j] = new Complex(Math.Round(matrix[i, j].Real, DebugHelper.roundDigits), Math.Round(matrix[i, j].Imaginary, roundDigits));
                    // Every cell, including the last in a row, is followed by the delimiter, so
                    // each row ends with a trailing tab.
                    s += DebugHelper.ComplexToString(matrix[i, j]) + DebugHelper.colsDelimiter;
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
                    if (isRounding)
                        matrix[i, j] = Math.Round(matrix[i, j], DebugHelper.roundDigits);
                    s += matrix[i, j].ToString() + DebugHelper.colsDelimiter;
                }
                s += Environment.NewLine;
            }

            return s;
        }

        public static string VectorToString(Vector<Complex> vector)
        {
            string s = string.Empty;
            for (int i = 0; i < vector.Count; i++) {
                if (isRounding)
                    vector[i] = new Complex(Math.Round(vector[i].Real, DebugHelper.roundDigits), Math.Round(vector[i].Imaginary, roundDigits));
                s += DebugHelper.ComplexToString(vector[i]) + Environment.NewLine;

            }

            return s;
        }

        public static string VectorToString(Vector<double> vector)
        {
            string s = string.Empty;
            for (int i = 0; i < vector.Count; i++) {
                if (isRounding)
                    vector[i] = Math.Round(vector[i], DebugHelper.roundDigits);
                s += vector[i].ToString() + Environment.NewLine;

            }

            return s;
        }

        public static string ArrayToString(int[,] arr)
        {
            string s = string.Empty;
            // Assumes exactly two columns: Length / 2 is the row count only then. A 3x2 array has
            // Length 6 and prints 3 rows.
            for (int i = 0; i < arr.Length / 2; s += arr[i, 0] + "\t" + arr[i, 1] + Environment.NewLine, i++);
            return s;
        }

    }
}
