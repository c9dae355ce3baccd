using System;

namespace BasicMathOperations
{
    /// <summary>
    /// Matrix operations on rectangular arrays of doubles, each returning 
    /// false when the sizes of its matrices do not fit
    /// </summary>
    public static class MatrixTools
    {
        /// <summary>
        /// Transpose = A transposed
        /// </summary>
        /// <param name="A"></param>
        /// <param name="Transpose"></param>
        /// <returns></returns>
        public static bool MtxTranspose(double[,] A, out double[,] Transpose)
        {
            // The two dimensions swap, so a 3x2 A gives a 2x3 Transpose; there is no size check,
            // so this always returns true.
            Transpose = new double[A.GetLength(1), A.GetLength(0)];
            for (int i = 0; i < A.GetLength(0); i++)
            {
                for (int j = 0; j < A.GetLength(1); j++)
                {
                    Transpose[j, i] = A[i, j];
                }
            }
            return true;
        }

        /// <summary>
        /// Product = A times B, where A has as many columns as B has rows
        /// </summary>
        /// <param name="A"></param>
        /// <param name="B"></param>
        /// <param name="Product"></param>
        /// <returns></returns>
        public static bool MtxMultiply(double[,] A, double[,] B, out double[,] Product)
        {
            Product = null;
            // Inner dimensions must agree: a 2x3 A times a 3x4 B gives a 2x4 Product, and on a
            // mismatch Product stays null.
            if (A.GetLength(1) != B.GetLength(0))
            {
                return false;
            }
            // A new array starts at zero, so the sums below can accumulate with += without
            // clearing first.
            Product = new double[A.GetLength(0), B.GetLength(1)];
            for (int i = 0; i < A.GetLength(0); i++)
            {
                for (int j = 0; j < B.GetLength(1); j++)
                {
                    // Product[i, j] is the dot product of row i of A and column j of B.
                    for (int k = 0; k < A.GetLength(1); k++)
                    {
                        Product[i, j] += A[i, k] * B[k, j];
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Diagonal = the diagonal of the square matrix A, with zeros elsewhere
        /// </summary>
        /// <param name="A"></param>
        /// <param name="Diagonal"></param>
        /// <returns></returns>
        public static bool MtxSquareDiagonal(double[,] A, out double[,] Diagonal)
        {
            Diagonal = null;
            int n = A.GetLength(0);
            // Only a square A has a full diagonal; otherwise Diagonal stays null and false is
            // returned.
            if (A.GetLength(1) != n)
            {
                return false;
            }
            Diagonal = new double[n, n];
            for (int i = 0; i < n; i++)
            {
                Diagonal[i, i] = A[i, i];
            }
            return true;
        }

        /// <summary>
        /// Sum = AFactor * A + BFactor * B, for A and B of the same size
        /// </summary>
        /// <param name="A"></param>
        /// <param name="AFactor"></param>
        /// <param name="B"></param>
        /// <param name="BFactor"></param>
        /// <param name="Sum"></param>
        /// <returns></returns>
        public static bool MtxAdd(double[,] A, double AFactor, double[,] B, double BFactor, out double[,] Sum)
        {
            Sum = null;
            // Both dimensions must match, since elements are combined position by position.
            if (A.GetLength(0) != B.GetLength(0) || A.GetLength(1) != B.GetLength(1))
            {
                return false;
            }
            Sum = new double[A.GetLength(0), A.GetLength(1)];
            for (int i = 0; i < A.GetLength(0); i++)
            {
                for (int j = 0; j < A.GetLength(1); j++)
                {
                    // Example: A = [2] with AFactor 1 and B = [3] with BFactor 0.5 gives [3.5];
                    // AFactor 1 and BFactor -1 give A minus B.
                    Sum[i, j] = AFactor * A[i, j] + BFactor * B[i, j];
                }
            }
            return true;
        }

        /// <summary>
        /// Inverts the square matrix A by Gauss-Jordan elimination with partial pivoting.
        /// On a zero pivot it returns false with ZeroRow that row, which the caller can 
        /// delete before inverting again; ZeroRow is -1 otherwise.
        /// </summary>
        /// <param name="A"></param>
        /// <param name="Inverse"></param>
        /// <param name="ZeroRow"></param>
        /// <returns></returns>
        public static bool PreInverse(double[,] A, out double[,] Inverse, out int ZeroRow)
        {
            Inverse = null;
            ZeroRow = -1;
            int n = A.GetLength(0);
            if (A.GetLength(1) != n)
            {
                return false;
            }
            // Elimination runs on a clone so A is left unchanged. Result starts as the identity
            // and gets every row operation done to Work, so it holds the inverse once Work becomes
            // the identity.
            double[,] Work = (double[,])A.Clone();
            double[,] Result = new double[n, n];
            for (int i = 0; i < n; i++)
            {
                Result[i, i] = 1.0;
            }
            for (int Column = 0; Column < n; Column++)
            {
                // Partial pivoting: the row at or below Column with the largest magnitude in this
                // column becomes the pivot, which keeps the divisors as large as possible.
                int Pivot = Column;
                for (int i = Column + 1; i < n; i++)
                {
                    if (Math.Abs(Work[i, Column]) > Math.Abs(Work[Pivot, Column]))
                    {
                        Pivot = i;
                    }
                }
                // Only an exact zero stops here. Because the pivot is the largest magnitude, every
                // entry at or below this row in Column is zero. ZeroRow is the column index, which
                // columns keep because only rows are swapped.
                if (Work[Pivot, Column] == 0.0)
                {
                    ZeroRow = Column;
                    return false;
                }
                // Rows are swapped in Work and Result together so they stay in step; when Pivot
                // equals Column this changes nothing.
                for (int j = 0; j < n; j++)
                {
                    double Swap = Work[Column, j];
                    Work[Column, j] = Work[Pivot, j];
                    Work[Pivot, j] = Swap;
                    Swap = Result[Column, j];
                    Result[Column, j] = Result[Pivot, j];
                    Result[Pivot, j] = Swap;
                }
                // The divisor is read first because the loop below overwrites Work[Column, Column]
                // with 1.
                double Divisor = Work[Column, Column];
                for (int j = 0; j < n; j++)
                {
                    Work[Column, j] /= Divisor;
                    Result[Column, j] /= Divisor;
                }
                // Every other row is cleared in this column, above as well as below the pivot, so
                // Work ends as the identity rather than as a triangular matrix.
                for (int i = 0; i < n; i++)
                {
                    // Factor is read before the inner loop because that loop sets Work[i, Column]
                    // to zero; rows already zero are skipped.
                    double Factor = Work[i, Column];
                    if (i != Column && Factor != 0.0)
                    {
                        for (int j = 0; j < n; j++)
                        {
                            Work[i, j] -= Factor * Work[Column, j];
                            Result[i, j] -= Factor * Result[Column, j];
                        }
                    }
                }
            }
            Inverse = Result;
            return true;
        }

        /// <summary>
        /// Reduced = the square matrix A without Row and Column
        /// </summary>
        /// <param name="A"></param>
        /// <param name="Row"></param>
        /// <param name="Column"></param>
        /// <param name="Reduced"></param>
        /// <returns></returns>
        public static bool MtxSquareDeleteRowColumn(double[,] A, int Row, int Column, out double[,] Reduced)
        {
            Reduced = null;
            int n = A.GetLength(0);
            // Row and Column must each lie in 0 to n-1, and the result is (n-1)x(n-1); a 1x1 A
            // gives a 0x0 Reduced.
            if (A.GetLength(1) != n || Row < 0 || Row >= n || Column < 0 || Column >= n)
            {
                return false;
            }
            Reduced = new double[n - 1, n - 1];
            for (int i = 0; i < n - 1; i++)
            {
                for (int j = 0; j < n - 1; j++)
                {
                    // Indices at or past the removed row or column shift by one: with Row 1,
                    // Reduced row 1 reads A row 2.
                    Reduced[i, j] = A[i < Row ? i : i + 1, j < Column ? j : j + 1];
                }
            }
            return true;
        }

        /// <summary>
        /// The inverse of MtxSquareDeleteRowColumn: Expanded is the square matrix A with a 
        /// zero row and column put back at Index, holding DiagonalValue on the diagonal
        /// </summary>
        /// <param name="A"></param>
        /// <param name="Index"></param>
        /// <param name="DiagonalValue"></param>
        /// <param name="Expanded"></param>
        /// <returns></returns>
        public static bool MtxSquareInsertRowColumn(double[,] A, int Index, double DiagonalValue, 
            out double[,] Expanded)
        {
            Expanded = null;
            int n = A.GetLength(0);
            // Index may equal n, which adds the new row and column at the end.
            if (A.GetLength(1) != n || Index < 0 || Index > n)
            {
                return false;
            }
            Expanded = new double[n + 1, n + 1];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    // This is the reverse of the mapping in MtxSquareDeleteRowColumn. With n 2 and
                    // Index 1, A[1, 1] lands at Expanded[2, 2] and row and column 1 are left zero.
                    Expanded[i < Index ? i : i + 1, j < Index ? j : j + 1] = A[i, j];
                }
            }
            // This is the only entry of the inserted row and column that is not zero.
            Expanded[Index, Index] = DiagonalValue;
            return true;
        }
    }
}
