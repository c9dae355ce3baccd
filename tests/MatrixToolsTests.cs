/*
 * Tests the MatrixTools routines used around inversion: an invertible matrix is inverted and
 * checked, a matrix with a zero row is reduced, inverted and expanded back, and mismatched sizes
 * are refused.
 */
using BasicMathOperations;
using Xunit;

namespace FunctionOptimization.Tests
{
    public class MatrixToolsTests
    {
        [Fact]
        public void PreInverseInvertsAndMultipliesBackToIdentity()
        {
            double[,] A = { { 4, 7, 2 }, { 3, 6, 1 }, { 2, 5, 3 } };
            double[,] Inverse, Product;
            int ZeroRow;
            Assert.True(MatrixTools.PreInverse(A, out Inverse, out ZeroRow));
            Assert.Equal(-1, ZeroRow);
            // The product must be the identity to 10 decimal places.
            Assert.True(MatrixTools.MtxMultiply(A, Inverse, out Product));
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    Assert.Equal(i == j ? 1.0 : 0.0, Product[i, j], 10);
                }
            }
        }

        [Fact]
        public void ZeroRowIsReportedDeletedAndPutBack()
        {
            double[,] A = { { 2, 0, 1 }, { 0, 0, 0 }, { 1, 0, 3 } };
            double[,] Inverse, Reduced, ReducedInverse, Expanded;
            int ZeroRow;
            // Row 1 is all zeros, so PreInverse fails and reports 1 as the zero row.
            Assert.False(MatrixTools.PreInverse(A, out Inverse, out ZeroRow));
            Assert.Equal(1, ZeroRow);
            // Deleting row and column 1 leaves {{2, 1}, {1, 3}}. Its determinant is 5, so its
            // inverse is {{0.6, -0.2}, {-0.2, 0.4}}.
            Assert.True(MatrixTools.MtxSquareDeleteRowColumn(A, ZeroRow, ZeroRow, out Reduced));
            Assert.Equal(new double[,] { { 2, 1 }, { 1, 3 } }, Reduced);
            Assert.True(MatrixTools.PreInverse(Reduced, out ReducedInverse, out ZeroRow));
            // Inserting at index 1 restores the size to 3 by 3. The new row and column are zero
            // apart from a 1 on the diagonal.
            Assert.True(MatrixTools.MtxSquareInsertRowColumn(ReducedInverse, 1, 1, out Expanded));
            Assert.Equal(3, Expanded.GetLength(0));
            Assert.Equal(0.6, Expanded[0, 0], 12);
            Assert.Equal(-0.2, Expanded[2, 0], 12);
            Assert.Equal(0.4, Expanded[2, 2], 12);
            Assert.Equal(new double[] { 0, 1, 0, 0, 0 }, 
                new[] { Expanded[1, 0], Expanded[1, 1], Expanded[1, 2], Expanded[0, 1], Expanded[2, 1] });
        }

        [Fact]
        public void SizesThatDoNotFitReturnFalse()
        {
            double[,] TwoByThree = new double[2, 3];
            double[,] Result;
            int ZeroRow;
            Assert.False(MatrixTools.MtxMultiply(TwoByThree, TwoByThree, out Result));
            // Adding needs equal shapes, and 2 by 3 and 3 by 2 differ.
            Assert.False(MatrixTools.MtxAdd(TwoByThree, 1.0, new double[3, 2], 1.0, out Result));
            Assert.False(MatrixTools.MtxSquareDiagonal(TwoByThree, out Result));
            Assert.False(MatrixTools.PreInverse(TwoByThree, out Result, out ZeroRow));
            // A non-square matrix is refused with no zero row reported.
            Assert.Equal(-1, ZeroRow);
            Assert.False(MatrixTools.MtxSquareDeleteRowColumn(TwoByThree, 0, 0, out Result));
        }
    }
}
