/*
 * Fits an exponential decay to the in-range points of a data curve, and holds the parameters that
 * the fitter reads and writes between steps. MakeInitialGuess must run first, because it fixes x0
 * at the first in-range x and sets the starting parameters; every later evaluation, derivative and
 * description uses that x0. The fitter then moves between GetLatestGuess, SetLatestGuess and
 * RetrievePreviousGuess. EvaluateDifference and PartialDerivatives reuse ExtractValid, so each of
 * them picks the same points. Failures leave their text in m_ErrorString for ReportError.
 */
using System;
using System.Linq;

using DataVectorInterfaces;
using RobsonDefines;

namespace ModelFunctionInterfaces
{
    /// <summary>
    /// The exponential decay model, Function 0 of IModelFunctionFactory.
    /// SubFunction 0: y = A * exp(-(x - x0) / Tau)
    /// SubFunction 1: y = A * exp(-(x - x0) / Tau) + C
    /// x0 is the start of the fitted range, so the model changes with the limits.
    /// Parameters in the order A, Tau, C; A and Tau are the key parameters.
    /// </summary>
    public class ExponentialModel : IModelFunctionInterface
    {
        #region members

        private const int m_NumberKeyParams = 2;
        private const int m_DefaultIterations = 100;
        /// <summary>
        /// 0 gives the plain decay and 1 adds the offset C; NumberParams and ModelValue treat any
        /// other non-negative value like 0.
        /// </summary>
        private int m_SubFunction = 0;
        private double[] m_InitialValues = null;
        /// <summary>
        /// A, Tau, C; C stays 0 for SubFunction 0
        /// </summary>
        private double[] m_Params = new double[3];
        /// <summary>
        /// After MakeInitialGuess this is the same array as m_Params. The sharing holds because
        /// SetLatestGuess and ZeroLatestGuess replace m_Params with a new array instead of writing
        /// into the old one.
        /// </summary>
        private double[] m_PreviousParams = new double[3];
        /// <summary>
        /// The first in-range x, set by MakeInitialGuess; it stays 0 until then.
        /// </summary>
        private double m_X0 = 0.0;
        private string m_ErrorString = "";

        #endregion members

        #region setting up the model

        public void SetSubFunction(int SubFunction)
        {
            // Negative values such as -1 keep the current form.
            if (SubFunction >= 0)
            {
                m_SubFunction = SubFunction;
            }
        }

        public void SetInitialValues(double[] InitialValues)
        {
            // Stored without copying, so later changes to the caller's array reach the next
            // MakeInitialGuess.
            m_InitialValues = InitialValues;
        }

        /// <summary>
        /// Starts the fit from the initial values, or else from an estimate made from the 
        /// points in range: C from the last point, A from the first, and Tau from the area 
        /// under the decay, which is A * Tau.
        /// </summary>
        /// <param name="DataCurve"></param>
        /// <param name="StartX"></param>
        /// <param name="EndX"></param>
        /// <param name="Guess"></param>
        /// <returns></returns>
        public bool MakeInitialGuess(IDataVector DataCurve, double StartX, double EndX, out double[,] Guess)
        {
            Guess = null;
            int nValidPoints;
            double[] dX, dY;
            if (!ExtractValid(DataCurve, 1.0, StartX, EndX, out nValidPoints, out dX, out dY))
            {
                return false;
            }
            double[] Params = m_InitialValues;
            // Supplied values must match the current form: 2 values for SubFunction 0, 3 for
            // SubFunction 1.
            if (Params != null && Params.Length != NumberParams)
            {
                m_ErrorString = "The model takes " + NumberParams + " initial values, not " + Params.Length + ".";
                return false;
            }
            // x0 is taken here, so a different StartX moves where the decay is anchored.
            m_X0 = dX[0];
            if (Params == null)
            {
                // Treats the last in-range y as the level the decay settles to.
                double C = (m_SubFunction == 1) ? dY[nValidPoints - 1] : 0.0;
                double A = dY[0] - C;
                double Area = 0.0;
                for (int i = 1; i < nValidPoints; i++)
                {
                    // Trapezoid rule on y - C. The area of A * exp(-(x - x0) / Tau) from x0 onward
                    // is A * Tau, so Tau = Area / A.
                    Area += (dY[i] + dY[i - 1] - 2.0 * C) / 2.0 * (dX[i] - dX[i - 1]);
                }
                // Example, SubFunction 0 with points (0, 4), (1, 2), (2, 1): C = 0, A = 4, Area =
                // 3 + 1.5 = 4.5, so Tau = 1.125.
                Params = new double[] { A, Area / A, C };
            }
            m_Params = new double[3];
            // Copies only NumberParams values, so in SubFunction 0 the C slot stays 0 even when
            // the estimate holds 3 values.
            Array.Copy(Params, m_Params, NumberParams);
            m_PreviousParams = m_Params;
            return GetLatestGuess(out Guess);
        }

        public bool GetDefaultIterations(ref int Iterations, ref int RestartIterations)
        {
            // Sets Iterations to 100 whatever it held; RestartIterations is left as passed.
            Iterations = m_DefaultIterations;
            return true;
        }

        public string ReportError()
        {
            return m_ErrorString;
        }

        #endregion setting up the model

        #region guesses

        public bool GetLatestGuess(out double[,] Guess)
        {
            // Rows follow the order A, Tau, C, with NumberParams rows, so C is absent in
            // SubFunction 0.
            Guess = new double[NumberParams, 1];
            for (int i = 0; i < NumberParams; i++)
            {
                Guess[i, 0] = m_Params[i];
            }
            return true;
        }

        public bool SetLatestGuess(double[,] Guess)
        {
            // Keeps the current array as the previous guess and writes into a clone, so
            // RetrievePreviousGuess goes back exactly one step; a second SetLatestGuess drops the
            // older guess.
            m_PreviousParams = m_Params;
            m_Params = (double[])m_Params.Clone();
            for (int i = 0; i < NumberParams; i++)
            {
                m_Params[i] = Guess[i, 0];
            }
            return true;
        }

        public bool ZeroLatestGuess()
        {
            // A fresh array, so the previous guess saved by SetLatestGuess is left untouched.
            m_Params = new double[3];
            return true;
        }

        public bool RetrievePreviousGuess()
        {
            // Afterwards both fields are the same array, so a second call changes nothing.
            m_Params = m_PreviousParams;
            return true;
        }

        #endregion guesses

        #region evaluation

        /// <summary>
        /// The points whose x times XScale lies from StartX to EndX, the whole curve when 
        /// StartX == EndX; ValidX holds the scaled x
        /// </summary>
        public bool ExtractValid(IDataVector DataCurve, double XScale, double StartX, double EndX,
            out int ValidPoints, out double[] ValidX, out double[] ValidY)
        {
            IVectorAxis XAxis, YAxis;
            DataCurve.GetAxisByType(DimensionTypes.DimensionTypeTime, out XAxis);
            DataCurve.GetAxisByType(DimensionTypes.DimensionTypePoint, out YAxis);
            double[] AllX = XAxis.GetDataCopy();
            double[] AllY = YAxis.GetDataCopy();
            // Uses only the indices that both axes have and keeps the point order. The scaled x is
            // compared against both limits inclusively, and StartX == EndX takes every point.
            int[] Valid = Enumerable.Range(0, Math.Min(AllX.Length, AllY.Length))
                .Where(i => StartX == EndX || (AllX[i] * XScale >= StartX && AllX[i] * XScale <= EndX)).ToArray();
            ValidPoints = Valid.Length;
            ValidX = Valid.Select(i => AllX[i] * XScale).ToArray();
            ValidY = Valid.Select(i => AllY[i]).ToArray();
            // When no point is in range the arrays are empty rather than null, so callers still
            // get empty output.
            if (ValidPoints == 0)
            {
                m_ErrorString = "No data points lie between x = " + StartX + " and " + EndX + ".";
                return false;
            }
            return true;
        }

        public bool Evaluate(IDataVector DataCurve, double StartX, double EndX, out double[] ModelY)
        {
            int nValidPoints;
            double[] dX, dY;
            bool bReturn = ExtractValid(DataCurve, 1.0, StartX, EndX, out nValidPoints, out dX, out dY);
            // Runs even when ExtractValid fails; ModelY is then empty and false is returned.
            ModelY = dX.Select(ModelValue).ToArray();
            return bReturn;
        }

        public bool EvaluateDifference(IDataVector DataCurve, double StartX, double EndX, out double[,] YminusF,
            out double Difference)
        {
            int nValidPoints;
            double[] dX, dY;
            bool bReturn = ExtractValid(DataCurve, 1.0, StartX, EndX, out nValidPoints, out dX, out dY);
            // One row per in-range point; Difference stays 0 when no point lies in range.
            YminusF = new double[nValidPoints, 1];
            Difference = 0.0;
            for (int i = 0; i < nValidPoints; i++)
            {
                YminusF[i, 0] = dY[i] - ModelValue(dX[i]);
                Difference += YminusF[i, 0] * YminusF[i, 0];
            }
            return bReturn;
        }

        public bool EvaluateDifference(IDataVector DataCurve, double StartX, double EndX, out double Difference)
        {
            double[,] YminusF;
            return EvaluateDifference(DataCurve, StartX, EndX, out YminusF, out Difference);
        }

        /// <summary>
        /// dy/dA = exp(-(x - x0) / Tau), dy/dTau = A * exp(-(x - x0) / Tau) * (x - x0) / Tau^2, dy/dC = 1
        /// </summary>
        public bool PartialDerivatives(IDataVector DataCurve, double StartX, double EndX, out double[,] Derivatives)
        {
            int nValidPoints;
            double[] dX, dY;
            bool bReturn = ExtractValid(DataCurve, 1.0, StartX, EndX, out nValidPoints, out dX, out dY);
            Derivatives = new double[nValidPoints, NumberParams];
            double Tau = m_Params[1];
            for (int i = 0; i < nValidPoints; i++)
            {
                double Decay = Math.Exp(-(dX[i] - m_X0) / Tau);
                Derivatives[i, 0] = Decay;
                // Example: A = 4, Tau = 1.125 and x - x0 = 1 give Decay ≈ 0.411, which is also
                // dy/dA, and dy/dTau = 4 * 0.411 / 1.2656 ≈ 1.30.
                Derivatives[i, 1] = m_Params[0] * Decay * (dX[i] - m_X0) / (Tau * Tau);
                // The C column exists only in SubFunction 1, where dy/dC is 1 at every point.
                if (m_SubFunction == 1)
                {
                    Derivatives[i, 2] = 1.0;
                }
            }
            return bReturn;
        }

        #endregion evaluation

        #region answers

        public bool GetNumberKeyParams(out int KeyParams)
        {
            KeyParams = m_NumberKeyParams;
            return true;
        }

        public bool ReturnAnswer(out double[] ModelParams, out int KeyParams)
        {
            // A new array of only the parameters in use, so later fitting does not change it.
            ModelParams = m_Params.Take(NumberParams).ToArray();
            KeyParams = m_NumberKeyParams;
            return true;
        }

        public bool ReturnAnswer(int ParameterNumber, out double ModelParam)
        {
            ModelParam = 0.0;
            // Counting from 1, 1 is A and 2 is Tau; 3 is C, which is accepted only in SubFunction
            // 1.
            if (ParameterNumber < 1 || ParameterNumber > NumberParams)
            {
                m_ErrorString = "There is no parameter " + ParameterNumber + " in this model.";
                return false;
            }
            ModelParam = m_Params[ParameterNumber - 1];
            return true;
        }

        public bool ReturnModelDescription(out string ModelDescription)
        {
            // G5 keeps five significant digits in the current culture's format. With A = 4, x0 = 0
            // and Tau = 1.125 this gives "y = 4 * exp(-(x - 0) / 1.125)".
            ModelDescription = "y = " + m_Params[0].ToString("G5") + " * exp(-(x - " + m_X0.ToString("G5") + ") / "
                + m_Params[1].ToString("G5") + ")";
            if (m_SubFunction == 1)
            {
                ModelDescription += " + " + m_Params[2].ToString("G5");
            }
            return true;
        }

        public bool EvenCreate(IDataVector DataCurve, double StartX, double EndX, int FillPoints,
            out IDataVector DenseCurve)
        {
            DenseCurve = null;
            IVectorAxis XAxis, YAxis;
            // bReturn gathers each step's result with &=, so a false from any step gives false
            // while the later steps still run.
            bool bReturn = DataCurve.CloneTo(ref DenseCurve);
            bReturn &= DenseCurve.GetAxisByType(DimensionTypes.DimensionTypeTime, out XAxis);
            bReturn &= DenseCurve.GetAxisByType(DimensionTypes.DimensionTypePoint, out YAxis);
            // Evenly spaced x including both ends: StartX 0, EndX 10 and FillPoints 6 give 0, 2,
            // 4, 6, 8, 10.
            double[] dX = Enumerable.Range(0, FillPoints)
                .Select(i => StartX + i * (EndX - StartX) / (FillPoints - 1)).ToArray();
            XAxis.SetDataCopy(dX);
            XAxis.First = StartX;
            XAxis.Last = EndX;
            // SetDataCopy also sets NumElements to FillPoints on both axes; the title and units
            // come from the cloned curve.
            YAxis.SetDataCopy(dX.Select(ModelValue).ToArray());
            return bReturn;
        }

        public bool FillInReport(int StatusOption, int NumberKeyParams, IDataVector TimeCurve, object ReportObject,
            out IReportable ReportParams)
        {
            ReportParams = null;
            // From 0 up to NumberParams key parameters may be reported, while the description
            // always shows the whole model.
            if (NumberKeyParams < 0 || NumberKeyParams > NumberParams)
            {
                m_ErrorString = "The model has no " + NumberKeyParams + " parameters to report.";
                return false;
            }
            string Description;
            ReturnModelDescription(out Description);
            // Take(...).ToArray() gives a new array, so the report keeps these values through
            // further fitting.
            ReportParams = new ReportParameters(StatusOption, m_Params.Take(NumberKeyParams).ToArray(), Description,
                TimeCurve, ReportObject);
            return true;
        }

        #endregion answers

        #region private member functions

        /// <summary>
        /// 2 parameters, or 3 with the offset C of SubFunction 1
        /// </summary>
        private int NumberParams
        {
            get { return (m_SubFunction == 1) ? 3 : 2; }
        }

        private double ModelValue(double X)
        {
            // Uses the x0 set by MakeInitialGuess; at x = x0 the value is A, plus C in SubFunction
            // 1.
            double Value = m_Params[0] * Math.Exp(-(X - m_X0) / m_Params[1]);
            if (m_SubFunction == 1)
            {
                Value += m_Params[2];
            }
            return Value;
        }

        #endregion private member functions
    }
}
