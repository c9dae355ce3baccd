/*
 * Holds the values that a finished fit hands to a report. The constructor sets each get-only
 * property once, so the object does not change after it is built.
 */
using DataVectorInterfaces;

namespace RobsonDefines
{
    /// <summary>
    /// The report data that a model function fills in
    /// </summary>
    public class ReportParameters : IReportable
    {
        public ReportParameters(int StatusOption, double[] KeyParams, string ModelDescription,
            IDataVector TimeCurve, object ReportObject)
        {
            this.StatusOption = StatusOption;
            // Keeps the caller's array itself; ExponentialModel passes a new one.
            this.KeyParams = KeyParams;
            this.ModelDescription = ModelDescription;
            this.TimeCurve = TimeCurve;
            this.ReportObject = ReportObject;
        }

        public int StatusOption { get; }
        public double[] KeyParams { get; }
        public string ModelDescription { get; }
        public IDataVector TimeCurve { get; }
        public object ReportObject { get; }
    }
}
