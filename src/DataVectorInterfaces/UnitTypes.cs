namespace DataVectorInterfaces
{
    /// <summary>
    /// The units of an axis
    /// </summary>
    public enum UnitTypes
    {
        /// <summary>
        /// MakeDataCurveFromFile marks the time axis in seconds and the point axis as a fraction.
        /// </summary>
        UnitTypeSeconds,
        UnitTypeFraction
    }
}
