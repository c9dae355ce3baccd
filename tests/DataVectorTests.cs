/*
 * Checks that CloneTo gives a copy whose point axis keeps its data, element count and Last when
 * the original axis is changed afterwards.
 */
using DataVectorInterfaces;
using Xunit;

namespace FunctionOptimization.Tests
{
    public class DataVectorTests
    {
        [Fact]
        public void CloneIsNotReachedByLaterChangesToTheOriginal()
        {
            IDataVector Original = new DataVector();
            IVectorAxis Axis, CopyAxis;
            Original.GetAxisByType(DimensionTypes.DimensionTypePoint, out Axis);
            Axis.SetDataCopy(new double[] { 1, 2, 3 });
            Axis.Last = 3;
            IDataVector Copy = null;
            Assert.True(Original.CloneTo(ref Copy));
            // Replacing the original's data after cloning would show in the copy if the two shared
            // the axis object or its array.
            Axis.SetDataCopy(new double[] { 9 });
            Axis.Last = 9;
            Copy.GetAxisByType(DimensionTypes.DimensionTypePoint, out CopyAxis);
            Assert.Equal(new double[] { 1, 2, 3 }, CopyAxis.GetDataCopy());
            Assert.Equal(3, CopyAxis.NumElements);
            Assert.Equal(3, CopyAxis.Last);
        }
    }
}
