using System;
using System.Linq;
using System.IO;

using ModelFunctionInterfaces;
using DataVectorInterfaces;
using RobsonDefines;
using BasicMathOperations;
using FunctionOptimization.Properties;

namespace FunctionOptimization
{
    /// <summary>
    /// A Levenberg Marquardt minimizer that takes 
    /// an interface to a model function that has 
    /// the responsibility of computing the difference (chi-square) between a model function 
    /// and a data series.
    /// Public interface to a OptimizationFunctions wrapper class for .NET
    /// The program is driven from either another C# programm
    /// or a C++/CLI exported class.
    /// This class uses a 2 dimensional rectangular array of doubles for I/O with 
    /// the calling function.
    /// 12/06/15  Eliminate Chart from FillInReport, reflect in GenerateReport...
    ///     and eliminate DataPlotting DLL
    /// 8/7/08 handling multiple model fits with initial values
    /// </summary>
    public class LevenbergMarquardt
    {
        #region members

        /// <summary>
        /// Made by IModelFunctionFactory from a Function number; null is treated as no such
        /// function.
        /// </summary>
        private IModelFunctionInterface m_ModelFunction = null;
        /// <summary>
        /// data being evaluated - an un-owned pointer
        /// </summary>
        private IDataVector m_DataCurve = null;
        /// <summary>
        /// The following may be used in Model functions that do not 
        /// require data, such as the lfit transform
        /// </summary>
        private double m_StartX;
        private double m_EndX;

        #endregion members

        #region construction and initialization

        /// <summary>
        /// Constructor for programs that are providing the
        /// DataCurve on a continuing series of 
        /// minimizations.
        /// The default behavior for all of these functions 
        /// is to copy only the X axis from the new data curve.
        /// Any functions that will be curve specific 
        /// accept the Y axis and use it for its 
        /// minimization.
        /// </summary>
        /// <param name="Function"></param>
        /// <param name="SubFunction"></param>
        /// <param name="DataCurve"></param>
        /// <param name="StartX"></param>
        /// <param name="EndX"></param>
        /// <param name="InitialValues"></param>
        public LevenbergMarquardt(int Function, int SubFunction, IDataVector DataCurve, double StartX,
            double EndX, double[] InitialValues)
        {
            m_ModelFunction = IModelFunctionFactory.CreateMethod(Function);
            m_DataCurve = DataCurve;
            m_StartX = StartX;
            m_EndX = EndX;
            // Damping starts at 500 with a multiplier of 5. Every change of function, data or
            // range copies these starting values back.
            m_dL0 = m_dL0Start;
            m_dV = m_dVStart;
            m_ErrorString = "";
            // An unknown function only sets the error string and nothing is thrown, so the caller
            // learns of it through ReportError.
            if (m_ModelFunction == null)
            {
                m_ErrorString = FunctionOptimization.Properties.Resources.IDS_NoSuchFunction;
            }
            else
            {
                m_ModelFunction.SetSubFunction(SubFunction);
                // Initial values are set before MakeInitialGuess, in the same order in every
                // overload that takes them.
                m_ModelFunction.SetInitialValues(InitialValues);
                if (DataCurve != null)
                {
                    // The Guess handed back here is not kept; Iterate later reads the starting
                    // guess from the model with GetLatestGuess.
                    double[,] Guess = null;
                    if (!m_ModelFunction.MakeInitialGuess(DataCurve,
                        StartX, EndX, out Guess))
                    {
                        m_ErrorString = m_ModelFunction.ReportError();
                    }
                }
            }
        } // end constructor with every value given

        /// <summary>
        /// Every reset copies these starting values into m_dL0 and m_dV.
        /// </summary>
        private double m_dL0Start = 500.0;
        private double m_dVStart = 5.0;
        // the below stay the same from guess to guess
        // but the latter ones are dynamically recalced 
        // during iterations
        private double m_dL0 = 500.0;     // L0
        private double m_dV = 5;        // V
        /// <summary>
        /// No text means no error; ReportError returns true only when this holds text.
        /// </summary>
        private string m_ErrorString = "";
        #endregion construction and initialization

        #region changing parameters

        /// <summary>
        /// Resets the optimization to a new function
        /// while retaining the StartX and EndX, and 
        /// doing a reinterpolation of the data
        /// </summary>
        /// <param name="Function"></param>
        /// <param name="SubFunction"></param>
        /// <returns></returns>
        /// 12/09/15  Fix last bug in ctor with resetting function
        /// Same as old is true
        /// GUI fully tested.
        /// This restores the start and end x and labels the error string
        public bool NewOptimizationFunction(int Function, int SubFunction)
        {
            // False comes back when there is no model yet, when the function number is unknown, or
            // when there is no data curve to guess from, even though the new function was set.
            bool bReturn = false;
            // Only an existing model is replaced; with none, nothing changes and false is
            // returned.
            if (m_ModelFunction != null)
            {
                m_ModelFunction = null;
                // Initial values given earlier are not passed on to the new model.
                m_ModelFunction = IModelFunctionFactory.CreateMethod(Function);
                m_ErrorString = "";
                if (m_ModelFunction == null)
                {
                    m_ErrorString = FunctionOptimization.Properties.Resources.IDS_NoSuchFunction;
                }
                else
                {
                    m_ModelFunction.SetSubFunction(SubFunction);
                    //reset lamda and multiplier
                    m_dL0 = m_dL0Start;
                    m_dV = m_dVStart;
                    // reset the guess
                    if (m_DataCurve != null)
                    {
                        double[,] Guess = null;
                        bReturn = m_ModelFunction.MakeInitialGuess(m_DataCurve,
                            m_StartX, m_EndX, out Guess);
                        if(!bReturn)
                        {
                            m_ErrorString = m_ModelFunction.ReportError();
                        }
                    }
                }
            }
            return bReturn;

        } // end new optimization function

        /// <summary>
        /// Creates a new model of the same function type from the 
        /// instantiated one, and adds new range, need Data curve 
        /// </summary>
        /// <param name="Function"></param>
        /// <param name="SubFunction"></param>
        /// <param name="StartX"></param>
        /// <param name="EndX"></param>
        /// <returns></returns>
        public bool NewOptimizationFunction(int Function, int SubFunction, double StartX, double EndX)
        {
            bool bReturn = false;
            if (m_ModelFunction != null)
            {
                // The range is stored before the model is replaced, so it holds even when the
                // function number is unknown.
                m_StartX = StartX;
                m_EndX = EndX;     // set range and call recursively
                m_ModelFunction = null;             // reset to new instance
                m_ModelFunction = IModelFunctionFactory.CreateMethod(Function);
                m_ErrorString = "";   // assume OK
                if (m_ModelFunction == null)
                {
                    m_ErrorString = FunctionOptimization.Properties.Resources.IDS_NoSuchFunction;
                }
                else
                {
                    m_ModelFunction.SetSubFunction(SubFunction);
                    //reset lamda and multiplier
                    m_dL0 = m_dL0Start;
                    m_dV = m_dVStart;
                    // reset the guess
                    if (m_DataCurve != null)
                    {
                        double[,] Guess = null;
                        bReturn = m_ModelFunction.MakeInitialGuess(m_DataCurve,
                            m_StartX, m_EndX, out Guess);
                        if (!bReturn)
                        {
                            m_ErrorString = m_ModelFunction.ReportError();
                        }
                    }
                }
            }
            return bReturn;
        }

        /// <summary>
        /// Creates a new model of the same function type 
        /// from the 
        /// instantiated one, and adds new range, need Data curve
        /// WIth initial values 
        /// </summary>
        /// <param name="Function"></param>
        /// <param name="SubFunction"></param>
        /// <param name="StartX"></param>
        /// <param name="EndX"></param>
        /// <param name="InitialValues"></param>
        /// <returns></returns>
        public bool NewOptimizationFunction(int Function, int SubFunction, double StartX,
            double EndX, double[] InitialValues)
        {
            bool bReturn = false;
            if (m_ModelFunction != null)
            {
                m_StartX = StartX;
                m_EndX = EndX;     // set range and call recursively
                m_ModelFunction = null;
                m_ModelFunction = IModelFunctionFactory.CreateMethod(Function);
                m_ErrorString = "";   // assume OK
                if (m_ModelFunction == null)
                {
                    m_ErrorString = FunctionOptimization.Properties.Resources.IDS_NoSuchFunction;
                }
                else
                {
                    m_ModelFunction.SetSubFunction(SubFunction);
                    //reset lamda and multiplier
                    m_dL0 = m_dL0Start;
                    m_dV = m_dVStart;
                    // Initial values go in after the sub-function and before the guess.
                    m_ModelFunction.SetInitialValues(InitialValues);
                    if (m_DataCurve != null)
                    {
                        double[,] Guess = null;
                        bReturn = m_ModelFunction.MakeInitialGuess(m_DataCurve,
                            m_StartX, m_EndX, out Guess);
                        if (!bReturn)
                        {
                            m_ErrorString = m_ModelFunction.ReportError();
                        }
                    }
                }
            }

            return bReturn;

        } // end new optimization function

        /// <summary>
        /// Creates a new data curve, with the same limits
        /// Starting at the 2nd parameter
        /// Copies mostly the X part and estimates parameters
        /// </summary>
        /// <param name="DataCurve"></param>
        /// <returns></returns>
        public bool NewDataCurve(IDataVector DataCurve)
        {
            bool bReturn = false;
            // The same -1 goes to SetSubFunction from every NewDataCurve overload that keeps the
            // current function, and from NewDataLimits.
            int SubFunction = -1;
            if (m_DataCurve != null)
            {
                m_DataCurve = null;
            }
            // The curve is stored, not copied, so changes the caller later makes to it are seen by
            // every later step.
            m_DataCurve = DataCurve;
            // There is no null check on the model, so these overloads need a model from a
            // successful constructor or NewOptimizationFunction.
            m_ModelFunction.SetSubFunction(SubFunction);
            m_dL0 = m_dL0Start;
            m_dV = m_dVStart;
            // With a null curve the state is still replaced and reset, and false is returned with
            // the error string left as it was.
            if (DataCurve != null)
            {
                double[,] Guess = null;
                bReturn = m_ModelFunction.MakeInitialGuess(DataCurve,
                    m_StartX, m_EndX, out Guess);
                if (!bReturn)
                {
                    m_ErrorString = m_ModelFunction.ReportError();
                }
            }
            return bReturn;
        }

        /// <summary>
        /// Makes a new data vector with new limits
        /// or the same subfunction inside the model
        /// </summary>
        /// <param name="DataCurve"></param>
        /// <param name="StartX"></param>
        /// <param name="EndX"></param>
        /// <returns></returns>
        public bool NewDataCurve(IDataVector DataCurve, double StartX, double EndX)
        {
            bool bReturn = false;
            int SubFunction = -1;
            if (m_DataCurve != null)
            {
                m_DataCurve = null;
            }
            m_DataCurve = DataCurve;
            // Unlike the one-argument overload, this also replaces the fitting range.
            m_StartX = StartX;
            m_EndX = EndX;
            m_ModelFunction.SetSubFunction(SubFunction);
            m_dL0 = m_dL0Start;
            m_dV = m_dVStart;
            if (DataCurve != null)
            {
                double[,] Guess = null;
                bReturn = m_ModelFunction.MakeInitialGuess(DataCurve,
                    StartX, EndX, out Guess);
                if (!bReturn)
                {
                    m_ErrorString = m_ModelFunction.ReportError();
                }
            }
            return bReturn;
        }

        /// <summary>
        /// Makes a new data curve, with specified initial 
        /// values and make initial guess
        /// </summary>
        /// <param name="DataCurve"></param>
        /// <returns></returns>
        public bool NewDataCurve(IDataVector DataCurve, double StartX, double EndX,
            double[] InitialValues)
        {
            bool bReturn = false;
            int SubFunction = -1;
            if (m_DataCurve != null)
            {
                m_DataCurve = null;
            }
            m_DataCurve = DataCurve;
            m_StartX = StartX;
            m_EndX = EndX;
            m_dL0 = m_dL0Start;
            m_dV = m_dVStart;
            m_ModelFunction.SetSubFunction(SubFunction);
            m_ModelFunction.SetInitialValues(InitialValues);
            if (DataCurve != null)
            {
                double[,] Guess = null;
                bReturn = m_ModelFunction.MakeInitialGuess(DataCurve,
                    StartX, EndX, out Guess);
                if (!bReturn)
                {
                    m_ErrorString = m_ModelFunction.ReportError();
                }
            }
            return bReturn;
        }

        /// <summary>
        /// Make a new datavector, with optimization function, 
        /// subfunction,
        /// and specified initial values
        /// </summary>
        /// <param name="DataCurve"></param>
        /// <param name="Function"></param>
        /// <param name="SubFunction"></param>
        /// <param name="StartX"></param>
        /// <param name="EndX"></param>
        /// <param name="InitialValues"></param>
        /// <returns></returns>
        public bool NewDataCurve(IDataVector DataCurve, int Function, int SubFunction,
                double StartX, double EndX, double[] InitialValues)
        {
            bool bReturn = false;
            if (m_DataCurve != null)
            {
                m_DataCurve = null;
            }
            m_DataCurve = DataCurve;
            m_StartX = StartX;
            m_EndX = EndX;
            m_ModelFunction = null;            // reset to new instance
            // This replaces the model even when none exists, unlike NewOptimizationFunction, so it
            // can follow a constructor given an unknown function number.
            m_ModelFunction = IModelFunctionFactory.CreateMethod(Function);
            m_ErrorString = "";   // assume OK
            if (m_ModelFunction == null)
            {
                m_ErrorString = FunctionOptimization.Properties.Resources.IDS_NoSuchFunction;
            }
            else
            {
                m_ModelFunction.SetSubFunction(SubFunction);
                //reset lamda and multiplier
                m_dL0 = m_dL0Start;
                m_dV = m_dVStart;
                m_ModelFunction.SetInitialValues(InitialValues);
                if (DataCurve != null)
                {
                    double[,] Guess = null;
                    bReturn = m_ModelFunction.MakeInitialGuess(DataCurve,
                        StartX, EndX, out Guess);
                    if (!bReturn)
                    {
                        m_ErrorString = m_ModelFunction.ReportError();
                    }
                }
            }
            return bReturn;
        }

        /// <summary>
        /// This makes a new data curve from a temporary 
        /// one (DataCurveFile) with XScaleMultiplier and passes ti
        /// along to the normal newdatacurve call
        /// </summary>
        /// <param name="DataCurveFile"></param>
        /// <param name="XScaleMultiplier"></param>
        /// <param name="Function"></param>
        /// <param name="SubFunction"></param>
        /// <param name="StartX"></param>
        /// <param name="EndX"></param>
        /// <param name="InitialValues"></param>
        /// <returns></returns>
        public bool NewDataCurve(String DataCurveFile, double XScaleMultiplier,
                    int Function, int SubFunction, double StartX, double EndX, 
                    double[] InitialValues)
        {
            bool bReturn = false;
            // The stored curve serves as the template for the file data, so there must be one.
            if (m_DataCurve == null)
            {
                m_ErrorString = FunctionOptimization.Properties.Resources.IDS_NoDataCurveToCopy;
                return bReturn;
            }
            IDataVector CopiedDataCurve = null;
            // The clone is filled from the file, leaving m_DataCurve unchanged until the call
            // below.
            m_DataCurve.CloneTo(ref CopiedDataCurve);
            bReturn = MakeDataCurveFromFile(DataCurveFile, XScaleMultiplier, CopiedDataCurve);
            // If loading fails, the earlier curve, function and range all stay in place.
            if (!bReturn)
            {
                m_ErrorString = FunctionOptimization.Properties.Resources.IDS_CurveFileDoesNotExist;
                return bReturn;
            }
            // From here the filled clone is the stored curve, with the new function and range.
            return NewDataCurve(CopiedDataCurve, Function, SubFunction, StartX, EndX, InitialValues);
        } // end new data curve without initial values

       
        /// <summary>
        /// NewDataLimits necessitates completely re-evaluating 
        /// parameters and functions!
        /// Any model function that must behave differently when the 
        /// limits change will implement that, such as exponential model
        /// </summary>
        /// <param name="StartX"></param>
        /// <param name="EndX"></param>
        /// <returns></returns>
        public bool NewDataLimits(double StartX, double EndX)
        {
            bool bReturn = false;
            int SubFunction = -1;
            m_StartX = StartX;
            m_EndX = EndX;
            // There is no null check on the model, so a model must already exist.
            m_ModelFunction.SetSubFunction(SubFunction);
            //reset lamda and multiplier
            m_dL0 = m_dL0Start;
            m_dV = m_dVStart;
            // reset the guess
            if (m_DataCurve != null)
            {
                double[,] Guess = null;
                bReturn = m_ModelFunction.MakeInitialGuess(m_DataCurve,
                    StartX, EndX, out Guess);
                if (!bReturn)
                {
                    m_ErrorString = m_ModelFunction.ReportError();
                }
            }
            else
            {
                m_ErrorString = FunctionOptimization.Properties.Resources.IDS_NoDataCurveToCopy;
            }
            return bReturn;
        }

        #endregion changing parameters

        #region data and iterations

        /// <summary>
        /// The core of the optimization function, this function does
        /// a (one) Levenberg Marquardt iteration on the data 
        /// vector points between StartX and EndX
        /// </summary>
        /// <returns></returns>
        public double Iterate()
        {
            int iZeroRow = -1; // the row (or diagonal element) that 
            // is zero and must be removed to invert
            // Difference or Chi square from model evaluation
            // of data and model differences between notes
            double dDifference = 0;
            double[,] beta_k = null;   // this guess
            // beta_k is the guess at the start of this step; each damping retry below adds its
            // step to this same beta_k, never to a rejected candidate.
            bool Success = m_ModelFunction.GetLatestGuess(out beta_k);
            if (!Success)
            {
                m_ErrorString = m_ModelFunction.ReportError();
            }
            double[,] YminusF_k = null;  // 
            if (Success)
            {
                // dDifference is the chi-square that a candidate must not exceed to be kept.
                Success = m_ModelFunction.EvaluateDifference(m_DataCurve,
                                m_StartX, m_EndX, out YminusF_k, out dDifference);
                if (!Success)
                {
                    m_ErrorString = m_ModelFunction.ReportError();
                }
            }
            double[,] F_kPrime = null;
            if (Success)
            {
                // The products below need the row count of F_kPrime to match that of YminusF_k,
                // and its column count to match the rows of beta_k.
                Success = m_ModelFunction.PartialDerivatives(m_DataCurve, m_StartX,
                    m_EndX, out F_kPrime);
                if (!Success)
                {
                    m_ErrorString = m_ModelFunction.ReportError();
                }

            }
            double[,] F_kPrimeTranspose = null;
            if (Success)
            {
                Success = MatrixTools.MtxTranspose(F_kPrime, out F_kPrimeTranspose);
                if (!Success)
                {
                    m_ErrorString = FunctionOptimization.Properties.Resources.IDS_CannotTransposeDerivatives;
                }
            }
            // multiply the transpose by the original data within the range of interest
            double[,] YminusF_kTimesTranspose_k = null;
            if (Success)
            {
                // J transposed times the residuals gives the right-hand side of the step
                // equations, one row per parameter.
                Success = MatrixTools.MtxMultiply(F_kPrimeTranspose, YminusF_k, out YminusF_kTimesTranspose_k);
                if (!Success)
                {
                    m_ErrorString = FunctionOptimization.Properties.Resources.IDS_CannotMultiply;
                }

            }
            double[,] F_kPrimeTranposeTimes_k = null;

            if (Success)
            {
                // J transposed times J is square, with one row and column per parameter.
                Success = MatrixTools.MtxMultiply(F_kPrimeTranspose, F_kPrime, out
                F_kPrimeTranposeTimes_k);
                if (!Success)
                {
                    m_ErrorString =  FunctionOptimization.Properties.Resources.IDS_CannotMultiply;
                }
            }
            double[,] J_kTimesTranspose_kSquareDiagonal = null;
            //keynote is there a diagonal only matrix, yes, added as an option to inversion

            if (Success)
            {
                // This diagonal, scaled by the damping, is the Marquardt term added to J
                // transposed times J in the loop.
                Success = MatrixTools.MtxSquareDiagonal(F_kPrimeTranposeTimes_k,
                    out J_kTimesTranspose_kSquareDiagonal);
                if (!Success)
                {
                    m_ErrorString = FunctionOptimization.Properties.Resources.IDS_CannotGetDiagonal;
                }
            }

            // Starting one above the current chi-square forces at least one pass through the loop.
            double Chi2_kPlus1 = dDifference + 1.0;

            // Test and see if this guess sets up divergence or convergence
            m_dL0 /= m_dV;
            int iSecondZeroRow = 0;
            // The division just before and the multiplication at the top of each pass cancel, so
            // the first pass uses the stored damping and each rejected pass raises it by m_dV.
            // Example: with 500 and 5 the passes use 500, then 2500, then 12500.
            while (Chi2_kPlus1 > dDifference && (Success != false))
            {
                m_dL0 = m_dL0 * m_dV;
                double[,] J_kTimesDiagMinusJ_kTimesTranspose_k = null;
                // The damped matrix is J transposed J plus m_dL0 times its diagonal; a larger
                // m_dL0 gives shorter, more gradient-like steps.
                Success = MatrixTools.MtxAdd(F_kPrimeTranposeTimes_k, 1.0, J_kTimesTranspose_kSquareDiagonal, m_dL0,
                    out  J_kTimesDiagMinusJ_kTimesTranspose_k);
                if (!Success)
                {
                    m_ErrorString = FunctionOptimization.Properties.Resources.IDS_CannotAdd;
                }
                double[,] J_kTimesDiagMinusJ_kTimesTranspose_kInverse = null;
                if (Success)
                {
                    Success = MatrixTools.PreInverse(J_kTimesDiagMinusJ_kTimesTranspose_k, out
                    J_kTimesDiagMinusJ_kTimesTranspose_kInverse, out iZeroRow);
                    // A zero pivot is handled once: that row and column are removed, the rest is
                    // inverted, and the gap is filled back with 1 on the diagonal. The parameter
                    // at iZeroRow then takes its own entry of J transposed times the residuals as
                    // its step. A second zero pivot fails the step.
                    if (Success == false && iZeroRow >= 0)
                    {
                        double[,] CutOffMatrix = null;
                        Success = MatrixTools.MtxSquareDeleteRowColumn(J_kTimesDiagMinusJ_kTimesTranspose_k,
                            iZeroRow, iZeroRow, out CutOffMatrix);
                        if (!Success)
                        {
                            m_ErrorString = FunctionOptimization.Properties.Resources.IDS_CannotCleanupInvert;
                        }
                        double[,] MtxPreInverse = null;
                        if (Success) // now invert that
                        {
                            J_kTimesDiagMinusJ_kTimesTranspose_kInverse = null;
                            Success = MatrixTools.PreInverse(CutOffMatrix, out MtxPreInverse, out iSecondZeroRow);
                            if (!Success)
                            {
                                m_ErrorString = FunctionOptimization.Properties.Resources.IDS_CannotInvert2ndTime;
                            }
                        }
                        CutOffMatrix = null;
                        if (Success)
                        {
                            Success = MatrixTools.MtxSquareInsertRowColumn(MtxPreInverse,
                                iZeroRow, 1, out J_kTimesDiagMinusJ_kTimesTranspose_kInverse);
                            if (!Success)
                            {
                                m_ErrorString = FunctionOptimization.Properties.Resources.IDS_CannotCleanupInvert;
                            }
                        }
                        MtxPreInverse = null;
                    }
                    else if (!Success)
                    {
                        m_ErrorString = FunctionOptimization.Properties.Resources.IDS_CannotInvert;
                    }

                }
                J_kTimesDiagMinusJ_kTimesTranspose_k = null;
                double[,] J_kTimesDiagMultItResult = null;
                if (Success)
                {
                    // The step is the inverse times J transposed times the residuals, with the
                    // same shape as beta_k.
                    Success = MatrixTools.MtxMultiply(J_kTimesDiagMinusJ_kTimesTranspose_kInverse, YminusF_kTimesTranspose_k, out
                     J_kTimesDiagMultItResult);
                    if (!Success)
                    {
                        m_ErrorString = FunctionOptimization.Properties.Resources.IDS_CannotMultiplyResult;
                    }
                }
                J_kTimesDiagMinusJ_kTimesTranspose_kInverse = null;
                double[,] beta_kadd1 = null;

                if (Success) // add two matrices
                {
                    // The candidate guess is beta_k plus the step.
                    Success = MatrixTools.MtxAdd(beta_k, 1.0, J_kTimesDiagMultItResult, 1.0, out
                     beta_kadd1);
                    if (!Success)
                    {
                        m_ErrorString = FunctionOptimization.Properties.Resources.IDS_CannotAddResult;
                    }
                }
                J_kTimesDiagMultItResult = null;
                if (Success) // new guess input
                {
                    // The candidate is given to the model before it is scored, so when the loop
                    // ends on an equal or lower chi-square that candidate is already the model's
                    // guess.
                    Success = m_ModelFunction.SetLatestGuess(beta_kadd1);
                    if (!Success)
                    {
                        m_ErrorString = m_ModelFunction.ReportError();
                    }
                }
                beta_kadd1 = null;

                if (Success) // evaluate and get the difference
                {
                    // This overload returns only the chi-square for the loop test. A NaN compares
                    // false and so also ends the loop.
                    Success = m_ModelFunction.EvaluateDifference(m_DataCurve, m_StartX, m_EndX, 
                        out Chi2_kPlus1);
                    if (!Success)
                    {
                        m_ErrorString = m_ModelFunction.ReportError();
                    }
                }
            }
            //restore the lamda upon success
            m_dL0 /= m_dV;
            // delete the matrices

            J_kTimesTranspose_kSquareDiagonal = null;
            F_kPrimeTranposeTimes_k = null;
            YminusF_kTimesTranspose_k = null;
            F_kPrimeTranspose = null;
            F_kPrime = null;
            YminusF_k = null;
            beta_k = null;
            // After the loop the damping is divided once more, so a first-pass success leaves it
            // one factor of m_dV lower for the next call: 500 becomes 100.
            if (!Success)
            {
                // -1 marks a failed step; Iterate(int, int) counts it as a negative result.
                Chi2_kPlus1 = -1.0;
            }
            else if (Double.IsNaN(Chi2_kPlus1)) // otherwise use this guess
            {
                // A NaN chi-square zeroes the model's guess; NaN is still returned so that
                // Iterate(int, int) can bring back the previous guess.
                Success = m_ModelFunction.ZeroLatestGuess();
            }

            return Chi2_kPlus1;
        }

        /// <summary>
        /// Does as many iterations as requested, up to the iterations limit 
        /// or until it has gone below 1e-10 or has 
        /// made a negative guess iteratios 
        /// number of times. After a negative guess is generated, 
        /// immediately restart from the beginning.
        /// </summary>
        /// <param name="Iterations"></param>
        /// <returns></returns>
        public double Iterate(int Iterations, int RestartIterations)
        {
            //get the Model function to load some default minimization functions
            int iAllowedNegativeIterations = 6;
            // A count of zero or less lets the model supply both counts, and it may change
            // RestartIterations too.
            if (Iterations <= 0)
            {
                m_ModelFunction.GetDefaultIterations(ref Iterations, ref RestartIterations);
            }
            if (RestartIterations <= 0)
            {
                // Iterations + 1 can never count down to zero within the run, so there is no
                // restart: with 20 iterations the restart counter ends at 1.
                RestartIterations = Iterations + 1;
            }
            int iIterationsRemaining = Iterations;
            int iRestartIterations = RestartIterations;
            // Starting the previous value at 1e6 keeps the first step from passing the 1e-10
            // convergence test.
            double dOldIteration = 1.0e+6; // a random high #
            double dNewIteration = 1.0e+6;
            while (iIterationsRemaining > 0)
            {
                dNewIteration = this.Iterate();
                // break if there's an error or the guesses have
                // stopped changing induce error
                if (Double.IsNaN(dNewIteration))
                {
                    // The previous guess is restored, and its chi-square returned, only after a
                    // step in this call has completed. A NaN on the first step is returned as is,
                    // with the guess left zeroed by Iterate().
                    if (iIterationsRemaining < Iterations)
                    {
                        dNewIteration = dOldIteration;
                        m_ModelFunction.RetrievePreviousGuess();
                    }
                    iIterationsRemaining = 0;
                }
                // or if there's nothing going on!
                else if (Math.Abs(dNewIteration - dOldIteration) < 1.0e-10)
                {

                    // The run has converged: chi-square moved by less than 1e-10 between steps.
                    iIterationsRemaining = 0;
                }
                //evaluate number of negative iterations
                else if (dNewIteration < 0.0)
                {
                    // Six negative results are allowed in all, counted across restarts. The sixth
                    // ends the run and returns dOldIteration, which is 1e6 if a restart came just
                    // before.
                    iAllowedNegativeIterations--;
                    if (iAllowedNegativeIterations <= 0)
                    {
                        iIterationsRemaining = 0;
                        dNewIteration = dOldIteration;
                    }
                    else
                    {
                        // or if there's convergence but on negative parameters
                        iRestartIterations = 1;
                    }
                }
                // Each stop condition sets iIterationsRemaining to 0, which skips this
                // bookkeeping.
                if (iIterationsRemaining > 0)
                {
                    dOldIteration = dNewIteration;
                    iIterationsRemaining--;
                    // restart the iterations
                    iRestartIterations--;
                    // A restart resets only the damping and the comparison value; the model's
                    // current guess carries over.
                    if (iRestartIterations <= 0)
                    {
                        iRestartIterations = RestartIterations;
                        dOldIteration = 1.0e+6;
                        m_dL0 = m_dL0Start;
                        m_dV = m_dVStart;
                    }
                }
            }
            // This can be negative when the last step gave a negative result that was still within
            // the allowance.
            return dNewIteration;
        }


        #endregion data and iterations

        #region accessing model output

        /// <summary>
        /// How many key parameters?
        /// </summary>
        /// <param name="KeyParams"></param>
        /// <returns></returns>
        public bool GetNumberKeyParams(out int KeyParams)
        {
            return m_ModelFunction.GetNumberKeyParams(out KeyParams);
        }

        /// <summary>
        /// Return answer in native double[] format
        /// </summary>
        /// <param name="ModelParams"></param>
        /// <returns></returns>
        public bool GetParams(out double[] ModelParams, out int KeyParams)
        {
            // Failures here are not copied into m_ErrorString.
            return m_ModelFunction.ReturnAnswer(out ModelParams, out KeyParams);
        }

        /// <summary>
        /// Return an answer using the corresponding friendly parameter number
        /// </summary>
        /// <param name="ParameterNumber"></param>
        /// <param name="ModelParam"></param>
        /// <returns></returns>
        public bool GetParam(int ParameterNumber, out double ModelParam)
        {
            // ParameterNumber is interpreted by the model.
            return m_ModelFunction.ReturnAnswer(ParameterNumber, out ModelParam);
        }





        /// <summary>
        /// CreateEven creates an evenly spaced data curve beginning StartX ending EndX
        /// with FillPoints
        /// </summary>
        /// <param name="DataCurve"></param>
        /// <param name="StartX"></param>
        /// <param name="EndX"></param>
        /// <param name="FillPoints"></param>
        /// <param name="DenseCurve"></param>
        /// <returns></returns>
        public bool CreateEven(IDataVector DataCurve, double StartX, double EndX,
            int FillPoints, out IDataVector DenseCurve)
        {
            // This uses the DataCurve and range passed in, not the stored ones.
            bool bReturn = m_ModelFunction.EvenCreate(DataCurve, StartX, EndX, FillPoints, 
                out DenseCurve);
            if (!bReturn)
            {
                m_ErrorString = m_ModelFunction.ReportError();
            }

            return bReturn;
        }



        /// <summary>
        /// get a description of the model as a string, could be used for the Chart Legend
        /// </summary>
        /// <param name="ModelDesc"></param>
        /// <returns></returns>
        public bool ModelDescription(out string ModelDesc)
        {
            return m_ModelFunction.ReturnModelDescription(out ModelDesc);
        }

        /// <summary>
        /// Fill in (almost) all the information necessary to create a ReportBase object
        /// so that a report can be generated.  Note that this requires a valid DataVector object
        /// because it borrows the model function, start/end x data to set up a Chart object.
        /// </summary>
        /// <param name="StatusOption"></param>
        /// <param name="NumberKeyParams"></param>
        /// <param name="TimeCurve"></param>
        /// <param name="ReportObject"></param>
        /// <param name="ReportParams"></param>
        /// <returns></returns>
        public bool ReportResults(int StatusOption, int NumberKeyParams, IDataVector TimeCurve,
            object ReportObject, out IReportable ReportParams)
        {
            bool bReturn = m_ModelFunction.FillInReport(StatusOption, NumberKeyParams, TimeCurve, ReportObject,
                out ReportParams);

            if (!bReturn)
            {
                m_ErrorString = m_ModelFunction.ReportError();
            }
            return bReturn;
        }

        #endregion accessing results

        #region output evaluated curves and error handler

        /// <summary>
        /// Generate an output array by using the model function's output with the x axis of 
        /// a provided DataCurve between StartX and EndX.
        /// </summary>
        /// <param name="DataCurve"></param>
        /// <param name="StartX"></param>
        /// <param name="EndX"></param>
        /// <param name="OutCurve"></param>
        /// <returns></returns>
        public bool OutputCurve(IDataVector DataCurve, double StartX, double EndX, out IDataVector OutCurve)
        {
            int nValidPoints;
            double[] dX, dY, dOut = null;
            // Create an output curve of the minimization function with the same X dimensions as DataCurve.
            IVectorAxis XAxisDest = null;
            IVectorAxis YAxisDest = null;
            OutCurve = null;
            bool bReturn;
            // this evaluates the curve, and extracts parameters it will modify the transform functions ranges!!
            bReturn = m_ModelFunction.ExtractValid(DataCurve, 1.0, StartX, EndX, out nValidPoints, out dX, out dY);
            if (bReturn)
            {
                // dX from ExtractValid becomes the x axis and dOut the point axis of the output.
                bReturn = m_ModelFunction.Evaluate(DataCurve, StartX, EndX, out dOut);
            }
            // create the output curve
            if (bReturn)
            {
                // The output starts as a clone of DataCurve so title and units carry over; the
                // data of both axes are then replaced.
                bReturn = DataCurve.CloneTo(ref OutCurve);
            }
            // Use same time curve as the data curve used by the model and 
            // store the output of the model as the other axis of this curve.

            if (bReturn)
            {
                bReturn = OutCurve.GetAxisByType(DimensionTypes.DimensionTypeTime, out XAxisDest);
                bReturn &= OutCurve.GetAxisByType(DimensionTypes.DimensionTypePoint, out YAxisDest);
            }
            if (bReturn)
            {
                // Equal StartX and EndX mean no explicit range, so the First and Last of the clone
                // are kept as the range.
                if (StartX == EndX)
                {
                    StartX = XAxisDest.First;
                    EndX = XAxisDest.Last;
                }
                YAxisDest.SetDataCopy(dOut);
                XAxisDest.SetDataCopy(dX);
                XAxisDest.First = StartX;
                XAxisDest.Last = EndX;
                m_ErrorString = "";
            }
            else
            {
                // On any failure the caller gets null rather than a partly filled clone.
                OutCurve = null;
                m_ErrorString = FunctionOptimization.Properties.Resources.IDS_UnableToComputeData;
            }
            return bReturn;
        }

        /// <summary>
        /// Generate an output array by using the model function's output with the x axis of 
        /// a provided DataCurve between StartX and EndX.  This version generates a three 
        /// column output rectangular array for use by the some applications.
        /// </summary>
        /// <param name="DataCurve"></param>
        /// <param name="StartX"></param>
        /// <param name="EndX"></param>
        /// <param name="OutArray"></param>
        /// <returns></returns>
        public bool OutputCurve(IDataVector DataCurve, double StartX, double EndX, out double[,] OutArray)
        {
            int nValidPoints;
            double[] dX, dY, dOut = null;
            // Create an output curve of the minimization function with the same X dimensions as DataCurve.
            OutArray = null;
            bool bReturn;
            // this evaluates the curve, extracts data points, and sets the function start and end x
            bReturn = m_ModelFunction.ExtractValid(DataCurve, 1.0, StartX, EndX, out nValidPoints, out dX, out dY);
            // creates a doublearray() of Y=f(x) output that has nValidPoints x and y values
            // from the transformation function with the given X axis taken from the extract valid subroutine
            if (bReturn)
            {
                bReturn = m_ModelFunction.Evaluate(DataCurve, StartX, EndX, out dOut);
            }
            if (bReturn)
            {
                // Columns are x, measured y and model output, one row per valid point, so dY and
                // dOut must hold at least nValidPoints values. Example: 3 valid points give a 3x3
                // array.
                OutArray = new double[nValidPoints, 3];

                for (int i = 0; i < nValidPoints; i++)
                {
                    OutArray[i, 0] = dX[i];
                    OutArray[i, 1] = dY[i];
                    OutArray[i, 2] = dOut[i];

                }
                m_ErrorString = "";
            }
            else
            {
                m_ErrorString = FunctionOptimization.Properties.Resources.IDS_UnableToComputeData;
            }
            return bReturn;
        }

        /// <summary>
        /// This method writes an output file to a provided filename of computed Y-values vs time
        /// of the optimized model from DataCurve between StartX and EndX seconds.
        /// </summary>
        /// <param name="DataCurve"></param>
        /// <param name="StartX"></param>
        /// <param name="EndX"></param>
        /// <param name="OutFile"></param>
        /// <returns></returns>
        public bool OutputCurve(IDataVector DataCurve, double StartX, double EndX, string OutFile)
        {
            int nValidPoints;
            bool bReturn = false;
            double[] dX, dY, dOut = null;
            // Create an output curve of the minimization function with the same X dimensions as 
            // DataCurve.
            bReturn = m_ModelFunction.ExtractValid(DataCurve, 1.0, StartX, EndX, out nValidPoints, out dX, out dY);
            if (bReturn)
            {
                bReturn = m_ModelFunction.Evaluate(DataCurve, StartX, EndX, out dOut);
            }
            if (bReturn)
            {
                // A name without a backslash is treated as a bare file name and placed in the
                // system temp folder, which GetTempPath returns with a trailing separator. A path
                // using only forward slashes is treated the same way.
                if (OutFile.IndexOf('\\') < 0) // not a directory but only a file
                {
                    OutFile = System.IO.Path.GetTempPath() + OutFile;
                }
                // An existing file is overwritten. Each line is x, y and model value separated by
                // tabs and formatted with the current culture.
                StreamWriter OutText = new StreamWriter(OutFile);

                for (int i = 0; i < nValidPoints; i++)
                {
                    String AsciiOut = dX[i].ToString() + "\t";
                    AsciiOut += (dY[i]).ToString() + "\t";
                    AsciiOut += dOut[i].ToString();
                    OutText.WriteLine(AsciiOut);
                }
                OutText.Close();
                m_ErrorString = "";
            }
            else
            {
                m_ErrorString = FunctionOptimization.Properties.Resources.IDS_UnableToComputeData;
            }
            return bReturn;
        }

       
        /// <summary>
        /// This method writes an output file to a provided filename of computed Y-values 
        /// vs time
        /// of the optimized model from a temporary filename data curve 
        /// between StartX and EndX seconds.
        /// This version creates a matching XY curve from the DataCurveFile before computing
        /// and saving the result
        /// </summary>
        /// <param name="StartX"></param>
        /// <param name="EndX"></param>
        /// <param name="OutFile"></param>
        /// <returns></returns>
        public bool OutputCurve(String DataCurveFile, double XScaleMultiplier, double StartX, double EndX, 
            String OutFile)
        {
            bool bReturn = false;
            if (m_DataCurve == null)
            {
                m_ErrorString = FunctionOptimization.Properties.Resources.IDS_NoDataCurveToCopy;
                return bReturn;
            }
            IDataVector NewDataCurve = null;
            // The clone is filled from the file; unlike the NewDataCurve file overload,
            // m_DataCurve is not replaced.
            m_DataCurve.CloneTo(ref NewDataCurve);
            bReturn = MakeDataCurveFromFile(DataCurveFile, 
                XScaleMultiplier, NewDataCurve);
            if (!bReturn)
            {
                m_ErrorString = FunctionOptimization.Properties.Resources.IDS_CurveFileDoesNotExist;
                return bReturn;
            }
            return OutputCurve(NewDataCurve, StartX, EndX, OutFile);
        }



        /// <summary>
        /// Allows access to the most recently saved error string
        /// </summary>
        /// <param name="ErrorString"></param>
        /// <returns></returns>
        public bool ReportError(out string ErrorString)
        {
            bool bReturn = false;
            ErrorString = m_ErrorString;
            // True means an error is pending; reading it does not clear it.
            if (ErrorString.Length > 0)
            {
                bReturn = true;
            }
            return bReturn;
        }
        #endregion output evaluated curves and error handler

        #region private member functions

        /// <summary>
        /// This is a text-file based evaluation method
        /// for quick and dirty one-off datacurves
        /// </summary>
        /// <param name="DataCurveFile"></param>
        /// <param name="XScaleMultiplier"></param>
        /// <param name="DataCurve"></param>
        /// <returns></returns>
        private bool MakeDataCurveFromFile(String DataCurveFile, double XScaleMultiplier,
            IDataVector DataCurve)
        {
            bool bResult = false;
            // A bare file name is looked for in the system temp folder.
            if (DataCurveFile.IndexOf('\\') < 0) // not a directory but only a file
            {
                DataCurveFile = System.IO.Path.GetTempPath() + DataCurveFile;
            }
            // A missing file returns false and leaves the curve untouched.
            if (!File.Exists(DataCurveFile))
            {
                return bResult;
            }
            // Exceptions are caught and ignored. bResult is set only after the axes are found, so
            // an exception while reading returns false.
            try
            {
                StreamReader DataFile = new StreamReader(DataCurveFile);
                if (DataFile != null)
                {
                    // At most 2000 points are read, and lines past that are ignored.
                    double[] XValues = new double[2000];
                    double[] YValues = new double[2000];
                    bool bLoop = false;
                    int i = 0;
                    while (!bLoop && !(DataFile.EndOfStream))
                    {
                        String sLine = DataFile.ReadLine();
                        // Comma is tried first, then tab, and a line with neither is skipped.
                        // Example: "1.5,0.2,x" gives x 1.5 and y 0.2, since only the first two
                        // fields are used.
                        char chDelimit = ',';
                        int dx = sLine.IndexOf(chDelimit);
                        if (dx < 0)
                        {
                            chDelimit = '\t';
                            dx = sLine.IndexOf(chDelimit);
                        }
                        if (dx >= 0)
                        {
                            // dy marks an optional third field; without one, y runs to the end of
                            // the line.
                            int dy = sLine.IndexOf(chDelimit, dx + 1);
                            String sTempX = sLine.Substring(0, dx);
                            String sTempY = sLine.Substring(dx + 1);
                            if (dy >= 0)
                            {
                                sTempY = sLine.Substring(dx + 1, (dy - dx - 1));
                            }
                            // Lines whose first two fields do not both parse, such as a header
                            // row, are skipped and not counted.
                            if (BasicMathTools.IsNumeric(sTempX) && BasicMathTools.IsNumeric(sTempY))
                            {
                                XValues[i] = Convert.ToDouble(sTempX);
                                // Example: x 250 with multiplier 0.001 is stored as 0.25.
                                XValues[i] *= XScaleMultiplier; 
                                YValues[i] = Convert.ToDouble(sTempY);
                                i++;
                                if (i >= 2000)
                                {
                                    bLoop = true;
                                }
                            }
                        }
                    }
                    // With no numeric lines the curve is left untouched and false is returned.
                    if (i > 0)
                    {
                        // The arrays are trimmed to the number of points actually read.
                        double[] dX = new double[i];
                        double[] dY = new double[i];
                        for (int j = 0; j < i; j++)
                        {
                            dX[j] = XValues[j];
                            dY[j] = YValues[j];
                        }
                        IVectorAxis XAxisDest, YAxisDest;
                        DataCurve.Title = "";
                        XAxisDest = null;
                        YAxisDest = null;
                        bResult = DataCurve.GetAxisByType((DataVectorInterfaces.DimensionTypes.DimensionTypeTime), out XAxisDest);
                        bResult &= DataCurve.GetAxisByType((DataVectorInterfaces.DimensionTypes.DimensionTypePoint), out YAxisDest);
                        if (bResult)
                        {
                            XAxisDest.SetDataCopy(dX);
                            XAxisDest.AxisUnit = DataVectorInterfaces.UnitTypes.UnitTypeSeconds;
                            // Setting NumElements here gives the count even for an IVectorAxis
                            // whose SetDataCopy does not; for VectorAxis it repeats the same
                            // value.
                            XAxisDest.NumElements = i;
                            // First and Last come from the first and last rows as read, so they
                            // bound the range only when the file is in ascending x order. The
                            // point axis keeps the First and Last it had in the cloned curve.
                            XAxisDest.First = dX[0];
                            XAxisDest.Last = dX[i - 1];
                            YAxisDest.SetDataCopy(dY);
                            YAxisDest.AxisUnit = DataVectorInterfaces.UnitTypes.UnitTypeFraction;
                            YAxisDest.NumElements = i;
                        }
                    }
                    XValues = null;
                    YValues = null;
                }
                DataFile.Close();
            }
            catch
            {
            }
            return bResult;
        }


    #endregion
    }// end of class
}// end of namespace
