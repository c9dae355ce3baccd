namespace DataVectorInterfaces
{
    /// <summary>
    /// An axis that keeps its own copy of its data
    /// </summary>
    public class VectorAxis : IVectorAxis
    {
        /// <summary>
        /// It starts as an empty array rather than null, so GetDataCopy and Clone work before any
        /// data is set.
        /// </summary>
        private double[] m_Data = new double[0];

        public UnitTypes AxisUnit { get; set; }
        public int NumElements { get; set; }
        public double First { get; set; }
        public double Last { get; set; }

        /// <summary>
        /// Replaces the axis data with a copy of Data, and counts its elements
        /// </summary>
        /// <param name="Data"></param>
        public void SetDataCopy(double[] Data)
        {
            // Cloning keeps later changes to the caller's array out of this axis; a null Data
            // throws here.
            m_Data = (double[])Data.Clone();
            NumElements = m_Data.Length;
        }

        public double[] GetDataCopy()
        {
            return (double[])m_Data.Clone();
        }

        /// <summary>
        /// An independent copy of this axis
        /// </summary>
        /// <returns></returns>
        public VectorAxis Clone()
        {
            // MemberwiseClone copies unit, count and range, and the array is then replaced so the
            // copy does not share data.
            VectorAxis Copy = (VectorAxis)MemberwiseClone();
            Copy.m_Data = GetDataCopy();
            return Copy;
        }
    }
}
