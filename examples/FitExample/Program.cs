/*
 * Reads a data file name and an x range from the command line, then fits a model to that range
 * with a LevenbergMarquardt fitter. It prints the chi-square, the parameters and the model
 * description, and asks the fitter to write the model curve. It then prints any error the fitter
 * reports. Finally it drives a SimplexOptimization by hand until it reports Complete.
 */
using System;
using System.IO;

using DataVectorInterfaces;
using FunctionOptimization;

namespace FitExample
{
    /// <summary>
    /// Fits the exponential model to a data file of "x,y" lines between a start and an end x,
    /// writes the model curve, then maximises -(x - 3)^2 - (y + 2)^2 with the simplex.
    /// Usage: FitExample DataFile StartX EndX (a bare file name is read from the temp folder)
    /// </summary>
    public static class Program
    {
        public static int Main(string[] Args)
        {
            if (Args.Length < 3)
            {
                Console.WriteLine("usage: FitExample DataFile StartX EndX");
                return 1;
            }
            string DataFile = Args[0];
            double StartX = Convert.ToDouble(Args[1]);
            double EndX = Convert.ToDouble(Args[2]);
            string OutFile = "FitExampleModel.txt";
            string ErrorString;

            LevenbergMarquardt Fitter = new LevenbergMarquardt(0, 1, new DataVector(), StartX, EndX, null);
            // A false result skips the iteration, the printing and the curve output, but the error
            // check below still runs.
            if (Fitter.NewDataCurve(DataFile, 1.0, 0, 1, StartX, EndX, null))
            {
                double ChiSquare = Fitter.Iterate(0, 0);
                double[] ModelParams;
                int KeyParams;
                string Description;
                Fitter.GetParams(out ModelParams, out KeyParams);
                Fitter.ModelDescription(out Description);
                Console.WriteLine("chi-square: " + ChiSquare);
                Console.WriteLine("parameters A, Tau, C: " + string.Join(", ", ModelParams));
                Console.WriteLine("model: " + Description);
                if (Fitter.OutputCurve(DataFile, 1.0, StartX, EndX, OutFile))
                {
                    Console.WriteLine("x, data y, model y written to " + Path.GetTempPath() + OutFile);
                }
            }
            // Runs whether or not the fit ran, so a failed NewDataCurve can still report its
            // message.
            if (Fitter.ReportError(out ErrorString))
            {
                Console.WriteLine("error: " + ErrorString);
            }

            SimplexOptimization Simplex = new SimplexOptimization();
            SimplexStates State = Simplex.SetupSimplex(2, new float[] { 0, 0 }, 0.01f, 1f, 3);
            // Each round must get a position, record it as measured, then step with its value; the
            // start (0, 0) scores -9 - 4 = -13 and the peak (3, -2) scores 0.
            while (State != SimplexStates.Complete)
            {
                float[] Position = Simplex.GetNextPositionToMeasure();
                Simplex.SetActualPositionMeasured(Position);
                State = Simplex.NextSimplexStep(-(Position[0] - 3) * (Position[0] - 3)
                    - (Position[1] + 2) * (Position[1] + 2));
            }
            // Once Complete, the next position to measure is taken as the result.
            float[] Best = Simplex.GetNextPositionToMeasure();
            Console.WriteLine("simplex: maximum of -(x - 3)^2 - (y + 2)^2 at x = " + Best[0] + ", y = " + Best[1]);
            return 0;
        }
    }
}
