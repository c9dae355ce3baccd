namespace DataVectorInterfaces
{
    /// <summary>
    /// One axis of a data vector: its values, unit and range
    /// </summary>
    public interface IVectorAxis
    {
        UnitTypes AxisUnit { get; set; }
        /// <summary>
        /// This can be set apart from the data; VectorAxis sets it in SetDataCopy, and callers also
        /// assign it.
        /// </summary>
        int NumElements { get; set; }
        /// <summary>
        /// First and Last describe the range in use and are not kept in step with the data by the
        /// axis.
        /// </summary>
        double First { get; set; }
        double Last { get; set; }

        /// <summary>
        /// Replaces the axis data with a copy of Data
        /// </summary>
        /// <param name="Data"></param>
        void SetDataCopy(double[] Data);

        /// <summary>
        /// Returns a copy of the axis data
        /// </summary>
        /// <returns></returns>
        double[] GetDataCopy();
    }
}
