using DataVectorInterfaces;

namespace RobsonDefines
{
    /// <summary>
    /// What a report needs of a finished fit
    /// </summary>
    public interface IReportable
    {
        int StatusOption { get; }
        /// <summary>
        /// the first NumberKeyParams parameters of the model
        /// </summary>
        double[] KeyParams { get; }
        string ModelDescription { get; }
        /// <summary>
        /// The curve handed to FillInReport, kept as the same object.
        /// </summary>
        IDataVector TimeCurve { get; }
        object ReportObject { get; }
    }
}
