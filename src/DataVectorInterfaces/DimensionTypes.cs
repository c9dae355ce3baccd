namespace DataVectorInterfaces
{
    /// <summary>
    /// The kinds of axis a data vector holds
    /// </summary>
    public enum DimensionTypes
    {
        /// <summary>
        /// the x axis, time
        /// </summary>
        DimensionTypeTime,
        /// <summary>
        /// the y axis, the measured points
        /// </summary>
        DimensionTypePoint
    }
}
