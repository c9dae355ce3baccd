/*
 * Drives the simplex optimizer the way a calling program would: it asks for the next position,
 * reports where it measured, and feeds back the response until the simplex reports Complete. The
 * responses are negative squared distances, so each has a single peak at a known point.
 */
using System;
using System.Linq;
using Xunit;

namespace FunctionOptimization.Tests
{
    public class SimplexOptimizationTests
    {
        /// <summary>
        /// Runs the simplex as a calling program does: go to each position it names, 
        /// measure there, hand it the response, until it is Complete
        /// </summary>
        private static float[] Maximise(float[] Start, Func<float[], float> Response)
        {
            SimplexOptimization Simplex = new SimplexOptimization();
            SimplexStates State = Simplex.SetupSimplex((uint)Start.Length, Start, 0.01f, 1f, 3);
            // The step cap stops a simplex that never completes; the assertion after the loop then
            // fails instead of the test hanging.
            for (int Step = 0; Step < 10000 && State != SimplexStates.Complete; Step++)
            {
                float[] Position = Simplex.GetNextPositionToMeasure();
                // Here the position measured is exactly the one requested.
                Simplex.SetActualPositionMeasured(Position);
                State = Simplex.NextSimplexStep(Response(Position));
            }
            Assert.Equal(SimplexStates.Complete, State);
            // Once the state is Complete, the next position to measure is taken as the best point
            // found.
            return Simplex.GetNextPositionToMeasure();
        }

        [Fact]
        public void RepeatsEndAtTheMaximumInTwoDimensions()
        {
            // This response peaks at (3, -2), where it equals 0.
            float[] Best = Maximise(new float[] { 0, 0 }, p => -(p[0] - 3) * (p[0] - 3) - (p[1] + 2) * (p[1] + 2));
            Assert.Equal(new[] { 3f, -2f }, Best, (a, b) => Math.Abs(a - b) < 0.02f);
        }

        [Fact]
        public void RepeatsEndAtTheMaximumInThreeDimensions()
        {
            float[] Target = { 1, -2, 0.5f };
            float[] Best = Maximise(new float[] { 0, 0, 0 }, p => -p.Select((x, i) => (x - Target[i]) * (x - Target[i])).Sum());
            Assert.Equal(Target, Best, (a, b) => Math.Abs(a - b) < 0.02f);
        }
    }
}
