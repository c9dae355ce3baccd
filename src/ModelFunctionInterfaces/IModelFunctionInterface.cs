using DataVectorInterfaces;
using RobsonDefines;

namespace ModelFunctionInterfaces
{
    /// <summary>
    /// A model function that LevenbergMarquardt fits to the points of a data curve 
    /// whose x lies from StartX to EndX (StartX == EndX: the whole curve).
    /// Each method that returns false leaves a message for ReportError.
    /// </summary>
    public interface IModelFunctionInterface
    {
        /// <summary>
        /// Chooses the form of the model; -1 keeps the current one
        /// </summary>
        /// <param name="SubFunction"></param>
        void SetSubFunction(int SubFunction);

        /// <summary>
        /// Where the next fit starts, one value a parameter; null lets MakeInitialGuess estimate them
        /// </summary>
        /// <param name="InitialValues"></param>
        void SetInitialValues(double[] InitialValues);

        /// <summary>
        /// Sets the parameters that fitting starts from. Returns false when no point lies in range
        /// or the initial values do not fit the model.
        /// </summary>
        bool MakeInitialGuess(IDataVector DataCurve, double StartX, double EndX, out double[,] Guess);

        /// <summary>
        /// The message of the last call that failed.
        /// </summary>
        string ReportError();

        /// <summary>
        /// The parameters as a column matrix
        /// </summary>
        /// <param name="Guess"></param>
        /// <returns></returns>
        bool GetLatestGuess(out double[,] Guess);

        /// <summary>
        /// Sets the parameters from a column matrix, keeping the ones before for RetrievePreviousGuess
        /// </summary>
        /// <param name="Guess"></param>
        /// <returns></returns>
        bool SetLatestGuess(double[,] Guess);

        /// <summary>
        /// Sets every parameter to 0.
        /// </summary>
        bool ZeroLatestGuess();

        /// <summary>
        /// Goes back to the parameters held before the last SetLatestGuess.
        /// </summary>
        bool RetrievePreviousGuess();

        /// <summary>
        /// YminusF is the column of data minus model, Difference the sum of its squares (chi-square)
        /// </summary>
        bool EvaluateDifference(IDataVector DataCurve, double StartX, double EndX, out double[,] YminusF,
            out double Difference);

        /// <summary>
        /// As the overload above, without the column of residuals.
        /// </summary>
        bool EvaluateDifference(IDataVector DataCurve, double StartX, double EndX, out double Difference);

        /// <summary>
        /// The derivatives of the model by each parameter, a row a point
        /// </summary>
        bool PartialDerivatives(IDataVector DataCurve, double StartX, double EndX, out double[,] Derivatives);

        /// <summary>
        /// Fills in the iteration counts that a caller left at 0
        /// </summary>
        bool GetDefaultIterations(ref int Iterations, ref int RestartIterations);

        /// <summary>
        /// How many of the leading parameters are key ones.
        /// </summary>
        bool GetNumberKeyParams(out int KeyParams);

        /// <summary>
        /// Every parameter of the current form in order, with the count of leading key ones.
        /// </summary>
        bool ReturnAnswer(out double[] ModelParams, out int KeyParams);

        /// <summary>
        /// One parameter, counted from 1
        /// </summary>
        bool ReturnAnswer(int ParameterNumber, out double ModelParam);

        /// <summary>
        /// A copy of DataCurve holding the model on FillPoints evenly spaced x from StartX to EndX
        /// </summary>
        bool EvenCreate(IDataVector DataCurve, double StartX, double EndX, int FillPoints,
            out IDataVector DenseCurve);

        /// <summary>
        /// The formula with the current parameters written in.
        /// </summary>
        bool ReturnModelDescription(out string ModelDescription);

        /// <summary>
        /// Puts the first NumberKeyParams parameters and the description in ReportParams. Returns
        /// false when NumberKeyParams is negative or above the parameter count.
        /// </summary>
        bool FillInReport(int StatusOption, int NumberKeyParams, IDataVector TimeCurve, object ReportObject,
            out IReportable ReportParams);

        /// <summary>
        /// The points of DataCurve whose x times XScale lies from StartX to EndX
        /// </summary>
        bool ExtractValid(IDataVector DataCurve, double XScale, double StartX, double EndX,
            out int ValidPoints, out double[] ValidX, out double[] ValidY);

        /// <summary>
        /// The model at each x that ExtractValid gives
        /// </summary>
        bool Evaluate(IDataVector DataCurve, double StartX, double EndX, out double[] ModelY);
    }
}
