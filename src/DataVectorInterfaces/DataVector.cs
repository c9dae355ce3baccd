namespace DataVectorInterfaces
{
    /// <summary>
    /// A data curve with a time (x) axis and a point (y) axis
    /// </summary>
    public class DataVector : IDataVector
    {
        /// <summary>
        /// Both axes always exist, so GetAxisByType never hands back null.
        /// </summary>
        private VectorAxis m_TimeAxis = new VectorAxis();
        private VectorAxis m_PointAxis = new VectorAxis();

        public string Title { get; set; } = "";

        /// <summary>
        /// Makes Copy a new DataVector holding copies of both axes
        /// </summary>
        /// <param name="Copy"></param>
        /// <returns></returns>
        public bool CloneTo(ref IDataVector Copy)
        {
            // The axes are cloned rather than shared, so replacing data in the copy leaves this
            // vector unchanged.
            DataVector NewVector = new DataVector();
            NewVector.Title = Title;
            NewVector.m_TimeAxis = m_TimeAxis.Clone();
            NewVector.m_PointAxis = m_PointAxis.Clone();
            Copy = NewVector;
            return true;
        }

        public bool GetAxisByType(DimensionTypes DimensionType, out IVectorAxis Axis)
        {
            // Any type other than time maps to the point axis, so this always returns true.
            if (DimensionType == DimensionTypes.DimensionTypeTime)
            {
                Axis = m_TimeAxis;
            }
            else
            {
                Axis = m_PointAxis;
            }
            return true;
        }
    }
}
