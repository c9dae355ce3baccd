/*
 * Tests the Levenberg-Marquardt fitter against exponential decays built with a known amplitude,
 * time constant and offset, so each fitted value can be compared with the value used to build the
 * data. Each test makes a fitter from a function number, a sub-function number, a curve, x limits
 * and optional initial values, and usually iterates it to convergence. It then reads results back
 * through GetParams, GetParam, OutputCurve, CreateEven, ModelDescription or ReportResults. Other
 * tests swap the model, the data or the limits on a fitter already in use. Failing calls are
 * checked to return false and to leave a message that ReportError returns.
 */
using System;
using System.IO;
using System.Linq;
using DataVectorInterfaces;
using FunctionOptimization.Properties;
using RobsonDefines;
using Xunit;

namespace FunctionOptimization.Tests
{
    public class LevenbergMarquardtTests
    {
        /// <summary>
        /// y = A * exp(-x / Tau) + C at 40 points, x = 0, 0.2, ... 7.8
        /// </summary>
        private static IDataVector MakeDecay(double A, double Tau, double C)
        {
            // Step 0.2 over 40 points puts the last x at 39 * 0.2 = 7.8, which is the upper limit
            // the tests pass to the fitter.
            double[] X = Enumerable.Range(0, 40).Select(i => i * 0.2).ToArray();
            IDataVector Curve = new DataVector();
            IVectorAxis XAxis, YAxis;
            Curve.GetAxisByType(DimensionTypes.DimensionTypeTime, out XAxis);
            Curve.GetAxisByType(DimensionTypes.DimensionTypePoint, out YAxis);
            XAxis.SetDataCopy(X);
            // First and Last are set to the ends of the x data, so the curve's declared range
            // matches its points.
            XAxis.First = X[0];
            XAxis.Last = X[39];
            YAxis.SetDataCopy(X.Select(x => A * Math.Exp(-x / Tau) + C).ToArray());
            return Curve;
        }

        private static double[] Params(LevenbergMarquardt Fitter)
        {
            double[] ModelParams;
            int KeyParams;
            // The count of key parameters is dropped here; only the parameter array is compared.
            Assert.True(Fitter.GetParams(out ModelParams, out KeyParams));
            return ModelParams;
        }

        private static void AssertParams(double[] Expected, LevenbergMarquardt Fitter)
        {
            double[] Actual = Params(Fitter);
            Assert.Equal(Expected.Length, Actual.Length);
            for (int i = 0; i < Expected.Length; i++)
            {
                // The values must agree to 5 decimal places. The data is noise-free, so a
                // converged fit should return the building values almost exactly.
                Assert.Equal(Expected[i], Actual[i], 5);
            }
        }

        private static string Error(LevenbergMarquardt Fitter)
        {
            string ErrorString;
            Fitter.ReportError(out ErrorString);
            return ErrorString;
        }

        private static LevenbergMarquardt FitDecay(IDataVector Data)
        {
            // Function 0 with sub-function 1 gives three parameters (amplitude, time constant,
            // offset), as the three-value checks show. Sub-function 0 gives only the first two.
            LevenbergMarquardt Fitter = new LevenbergMarquardt(0, 1, Data, 0, 7.8, null);
            // Iterate(0, 0) is used throughout to run the fit to the end. The tests expect it to
            // return a step size near zero.
            Fitter.Iterate(0, 0);
            return Fitter;
        }

        [Fact]
        public void IterateFitsADecayBack()
        {
            LevenbergMarquardt Fitter = new LevenbergMarquardt(0, 1, MakeDecay(2, 1.5, 0.25), 0, 7.8, null);
            // Iterate() with no arguments takes one step and returns a non-negative step size.
            double FirstStep = Fitter.Iterate();
            Assert.InRange(FirstStep, 0, 10);
            Assert.InRange(Fitter.Iterate(0, 0), 0, 1e-12);
            AssertParams(new[] { 2, 1.5, 0.25 }, Fitter);
        }

        [Fact]
        public void ResultsGiveTheParametersAndKeyCount()
        {
            LevenbergMarquardt Fitter = FitDecay(MakeDecay(2, 1.5, 0.25));
            double[] ModelParams;
            int KeyParams, NumberKeyParams;
            double Tau;
            Assert.True(Fitter.GetParams(out ModelParams, out KeyParams));
            // Only the amplitude and the time constant count as key parameters, even though the
            // model has three.
            Assert.Equal(2, KeyParams);
            // Parameter numbers start at 1, so 2 is the time constant. Number 4 is past the three
            // parameters, so the call fails.
            Assert.True(Fitter.GetParam(2, out Tau));
            Assert.Equal(1.5, Tau, 5);
            Assert.False(Fitter.GetParam(4, out Tau));
            Assert.True(Fitter.GetNumberKeyParams(out NumberKeyParams));
            Assert.Equal(2, NumberKeyParams);
        }

        [Fact]
        public void NewOptimizationFunctionRefitsWithTheNewModel()
        {
            LevenbergMarquardt Fitter = FitDecay(MakeDecay(2, 1.5, 0));
            // The data has no offset, so the two-parameter model fits it exactly.
            Assert.True(Fitter.NewOptimizationFunction(0, 0));
            Fitter.Iterate(0, 0);
            AssertParams(new[] { 2, 1.5 }, Fitter);
            Assert.True(Fitter.NewOptimizationFunction(0, 0, 1, 4));
            Fitter.Iterate(0, 0);
            // With the x limits at 1 and 4, the amplitude is measured from x = 1: 2 * exp(-1 /
            // 1.5) ≈ 1.0268. The time constant stays at 1.5.
            AssertParams(new[] { 2 * Math.Exp(-1 / 1.5), 1.5 }, Fitter);
            // When initial values are given, the parameters take them at once; no iteration runs
            // before the check.
            Assert.True(Fitter.NewOptimizationFunction(0, 1, 0, 7.8, new double[] { 1, 1, 1 }));
            AssertParams(new double[] { 1, 1, 1 }, Fitter);
            Assert.False(Fitter.NewOptimizationFunction(5, 0));
            // An unknown function number fails and leaves the NoSuchFunction resource text as the
            // error.
            Assert.Equal(Resources.IDS_NoSuchFunction, Error(Fitter));
        }

        [Fact]
        public void NewDataCurveAndLimitsRefitKeepingTheSubFunction()
        {
            LevenbergMarquardt Fitter = FitDecay(MakeDecay(2, 1.5, 0.25));
            IDataVector Other = MakeDecay(3, 1, 0.5);
            // A new curve keeps the three-parameter sub-function chosen at construction, so all
            // three building values of the new decay come back.
            Assert.True(Fitter.NewDataCurve(Other));
            Fitter.Iterate(0, 0);
            AssertParams(new[] { 3, 1, 0.5 }, Fitter);
            Assert.True(Fitter.NewDataCurve(Other, 1, 7.8));
            Fitter.Iterate(0, 0);
            // Starting at x = 1 rescales the amplitude to 3 * exp(-1) ≈ 1.1036. The time constant
            // and the offset are unchanged.
            AssertParams(new[] { 3 * Math.Exp(-1), 1, 0.5 }, Fitter);
            Assert.True(Fitter.NewDataCurve(Other, 0, 7.8, new double[] { 1, 2, 3 }));
            AssertParams(new double[] { 1, 2, 3 }, Fitter);
            // This overload also switches to the two-parameter sub-function, to match data built
            // with no offset.
            Assert.True(Fitter.NewDataCurve(MakeDecay(2, 1.5, 0), 0, 0, 0, 7.8, null));
            Assert.True(Fitter.NewDataLimits(2, 6));
            Fitter.Iterate(0, 0);
            // After the limits are narrowed to 2..6, the amplitude is referenced to x = 2: 2 *
            // exp(-2 / 1.5) ≈ 0.5272.
            AssertParams(new[] { 2 * Math.Exp(-2 / 1.5), 1.5 }, Fitter);
        }

        [Fact]
        public void DataFilesWithCommasOrTabsAreReadAndFitted()
        {
            // The comma file starts with a text header line, and its x values run from 0 to 7.8.
            File.WriteAllLines(Path.GetTempPath() + "FunctionOptimizationCommas.txt",
                new[] { "x,y" }.Concat(Enumerable.Range(0, 40).Select(i => i * 0.2 + "," + 2 * Math.Exp(-i * 0.2 / 1.5))));
            // The tab file has no header, a trailing text column, and x values 0, 20 ... 780. The
            // scale of 0.01 passed below brings these back to 0..7.8.
            File.WriteAllLines(Path.GetTempPath() + "FunctionOptimizationTabs.txt",
                Enumerable.Range(0, 40).Select(i => i * 20 + "\t" + 2 * Math.Exp(-i * 0.2 / 1.5) + "\tnote"));
            // An empty curve is passed so that the file can be read into it. With a null curve,
            // loading fails, as a later test shows.
            LevenbergMarquardt Fitter = new LevenbergMarquardt(0, 0, new DataVector(), 0, 0, null);
            // Only the bare file name is given, while the file was written to the temporary
            // folder. The test relies on the fitter resolving the name there.
            Assert.True(Fitter.NewDataCurve("FunctionOptimizationCommas.txt", 1.0, 0, 0, 0, 7.8, null));
            Fitter.Iterate(0, 0);
            AssertParams(new[] { 2, 1.5 }, Fitter);
            Assert.True(Fitter.NewDataCurve("FunctionOptimizationTabs.txt", 0.01, 0, 0, 0, 7.8, null));
            Fitter.Iterate(0, 0);
            AssertParams(new[] { 2, 1.5 }, Fitter);
        }

        [Fact]
        public void OutputCurveGivesTheModelAsCurveArrayAndFile()
        {
            IDataVector Data = MakeDecay(2, 1.5, 0.25);
            LevenbergMarquardt Fitter = FitDecay(Data);
            IDataVector OutCurve;
            IVectorAxis DataY, OutY;
            // The template curve's own y values (amplitude 1, tau 1) are replaced by the model.
            // The fit is exact, so the output equals the original data to within 1e-6.
            Assert.True(Fitter.OutputCurve(MakeDecay(1, 1, 0), 0, 0, out OutCurve));
            OutCurve.GetAxisByType(DimensionTypes.DimensionTypePoint, out OutY);
            Data.GetAxisByType(DimensionTypes.DimensionTypePoint, out DataY);
            Assert.Equal(DataY.GetDataCopy(), OutY.GetDataCopy(), (a, b) => Math.Abs(a - b) < 1e-6);
            double[,] OutArray;
            Assert.True(Fitter.OutputCurve(Data, 1, 2, out OutArray));
            // From x = 1 to x = 2 at step 0.2 gives 1, 1.2, 1.4, 1.6, 1.8 and 2.0: six rows.
            Assert.Equal(6, OutArray.GetLength(0));
            Assert.Equal(new[] { 1.0, 2 * Math.Exp(-1 / 1.5) + 0.25 }, new[] { OutArray[0, 0], OutArray[0, 1] });
            // At x = 2 the second and third columns agree, because the model fits the noise-free
            // data exactly.
            Assert.Equal(OutArray[5, 1], OutArray[5, 2], 6);
            File.WriteAllLines(Path.GetTempPath() + "FunctionOptimizationData.txt",
                Enumerable.Range(0, 10).Select(i => i + ",0"));
            // The ten expected lines show that limits of 0 and 0 take every point in the file.
            Assert.True(Fitter.OutputCurve("FunctionOptimizationData.txt", 1.0, 0, 0, "FunctionOptimizationOut.txt"));
            string[] Lines = File.ReadAllLines(Path.GetTempPath() + "FunctionOptimizationOut.txt");
            Assert.Equal(10, Lines.Length);
            // Output lines are tab-separated as x, input y, then the model value: at x = 1 this is
            // 1, 0, then 2 * exp(-1 / 1.5) + 0.25.
            Assert.Equal(new[] { "1", "0" }, Lines[1].Split('\t').Take(2));
            Assert.Equal(2 * Math.Exp(-1 / 1.5) + 0.25, double.Parse(Lines[1].Split('\t')[2]), 6);
        }

        [Fact]
        public void CreateEvenSpacesTheModelFromStartToEnd()
        {
            IDataVector Data = MakeDecay(2, 1.5, 0.25);
            IDataVector Dense;
            IVectorAxis XAxis, YAxis;
            // Four points evenly spread from 0 to 3 give a spacing of 1. The first y is 2 + 0.25 =
            // 2.25.
            Assert.True(FitDecay(Data).CreateEven(Data, 0, 3, 4, out Dense));
            Dense.GetAxisByType(DimensionTypes.DimensionTypeTime, out XAxis);
            Dense.GetAxisByType(DimensionTypes.DimensionTypePoint, out YAxis);
            Assert.Equal(new double[] { 0, 1, 2, 3 }, XAxis.GetDataCopy());
            Assert.Equal(new[] { 2.25, 2 * Math.Exp(-3 / 1.5) + 0.25 }, 
                new[] { YAxis.GetDataCopy()[0], YAxis.GetDataCopy()[3] }, (a, b) => Math.Abs(a - b) < 1e-6);
        }

        [Fact]
        public void ModelDescriptionWritesTheFittedFormula()
        {
            string Description;
            Assert.True(FitDecay(MakeDecay(2, 1.5, 0.25)).ModelDescription(out Description));
            // The formula is written with the fitted numbers and with the lower x limit subtracted
            // from x.
            Assert.Equal("y = 2 * exp(-(x - 0) / 1.5) + 0.25", Description);
        }

        [Fact]
        public void ReportResultsFillsTheReport()
        {
            IDataVector Data = MakeDecay(2, 1.5, 0.25);
            LevenbergMarquardt Fitter = FitDecay(Data);
            object ReportObject = new object();
            IReportable Report;
            Assert.True(Fitter.ReportResults(3, 2, Data, ReportObject, out Report));
            Assert.Equal(3, Report.StatusOption);
            // The report carries only the two key parameters, not the offset.
            Assert.Equal(new[] { 2, 1.5 }, Report.KeyParams, (a, b) => Math.Abs(a - b) < 1e-6);
            Assert.StartsWith("y = 2 * exp", Report.ModelDescription);
            Assert.Same(Data, Report.TimeCurve);
            Assert.Same(ReportObject, Report.ReportObject);
            // The same call with 4 in place of 2 fails and sets an error message.
            Assert.False(Fitter.ReportResults(3, 4, Data, ReportObject, out Report));
            Assert.NotEqual("", Error(Fitter));
        }

        [Fact]
        public void ReportErrorHoldsTheLastError()
        {
            LevenbergMarquardt Fitter = new LevenbergMarquardt(0, 1, MakeDecay(2, 1.5, 0.25), 0, 7.8, null);
            string ErrorString;
            // ReportError returns false while no error has been recorded.
            Assert.False(Fitter.ReportError(out ErrorString));
            // Limits of 10..20 lie beyond the last x of 7.8, so no data points fall inside them.
            Assert.False(Fitter.NewDataLimits(10, 20));
            Assert.True(Fitter.ReportError(out ErrorString));
            Assert.Contains("No data points", ErrorString);
            // While an error is held, Iterate returns -1 instead of a step size.
            Assert.Equal(-1.0, Fitter.Iterate());
        }

        [Fact]
        public void InitialValuesAreWhereTheFitStartsAndMustMatchTheModel()
        {
            LevenbergMarquardt Fitter = new LevenbergMarquardt(0, 1, MakeDecay(2, 1.5, 0.25), 0, 7.8,
                new double[] { 5, 4, 3 });
            AssertParams(new double[] { 5, 4, 3 }, Fitter);
            // Two initial values do not match the three-parameter model, so the constructor
            // records an error.
            Fitter = new LevenbergMarquardt(0, 1, MakeDecay(2, 1.5, 0.25), 0, 7.8, new double[] { 5, 4 });
            Assert.Contains("initial values", Error(Fitter));
        }

        [Fact]
        public void UnknownFunctionAndMissingFileLeaveTheirMessages()
        {
            Assert.Equal(Resources.IDS_NoSuchFunction, Error(new LevenbergMarquardt(1, 0, null, 0, 0, null)));
            LevenbergMarquardt Fitter = new LevenbergMarquardt(0, 0, null, 0, 0, null);
            // With a null curve, the missing-curve message is reported before the missing file is
            // noticed.
            Assert.False(Fitter.NewDataCurve("FunctionOptimizationNoSuchFile.txt", 1.0, 0, 0, 0, 0, null));
            Assert.Equal(Resources.IDS_NoDataCurveToCopy, Error(Fitter));
            Fitter = new LevenbergMarquardt(0, 0, new DataVector(), 0, 0, null);
            Assert.False(Fitter.NewDataCurve("FunctionOptimizationNoSuchFile.txt", 1.0, 0, 0, 0, 0, null));
            Assert.Equal(Resources.IDS_CurveFileDoesNotExist, Error(Fitter));
        }

        [Fact]
        public void IterateStepsAroundAParameterWithNoEffect()
        {
            // with A = 0, Tau has no effect: its row and column of the curvature matrix are zero
            LevenbergMarquardt Fitter = new LevenbergMarquardt(0, 0, MakeDecay(2, 1.5, 0), 0, 7.8,
                new double[] { 0, 1 });
            double A, Tau;
            // Tau's zero row and column are taken out for the step, so only A moves off 0. Tau
            // comes back exactly 1, its initial value.
            Assert.InRange(Fitter.Iterate(), 0, 100);
            Assert.True(Fitter.GetParam(1, out A));
            Assert.True(Fitter.GetParam(2, out Tau));
            Assert.NotEqual(0, A);
            Assert.Equal(1, Tau);
        }
    }
}
