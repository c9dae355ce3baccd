namespace DataVectorInterfaces
{
    /// <summary>
    /// A data curve made of one axis of each DimensionTypes
    /// </summary>
    public interface IDataVector
    {
        /// <summary>
        /// Only a label. DataVector copies it in CloneTo, and MakeDataCurveFromFile clears it when
        /// it loads a curve.
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// Makes Copy an independent copy of this data vector
        /// </summary>
        /// <param name="Copy"></param>
        /// <returns></returns>
        bool CloneTo(ref IDataVector Copy);

        /// <summary>
        /// Gives the axis of the requested type, false when there is none
        /// </summary>
        /// <param name="DimensionType"></param>
        /// <param name="Axis"></param>
        /// <returns></returns>
        bool GetAxisByType(DimensionTypes DimensionType, out IVectorAxis Axis);
    }
}
