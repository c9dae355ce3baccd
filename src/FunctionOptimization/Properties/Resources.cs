/*
 * Fixed message texts for the steps of a fit: finding the model, copying and reading the data
 * curve, computing the model, and the transpose, multiply, add and invert steps on the matrices.
 * As const fields, each text is compiled into the code that uses it, so changing one needs those
 * callers rebuilt.
 */
namespace FunctionOptimization.Properties
{
    /// <summary>
    /// The messages that LevenbergMarquardt leaves for ReportError
    /// </summary>
    public static class Resources
    {
        public const string IDS_CannotAdd = "Cannot add the scaled diagonal to the curvature matrix.";
        public const string IDS_CannotAddResult = "Cannot add the step to the parameters.";
        public const string IDS_CannotCleanupInvert = "Cannot remove or restore the zero row of the matrix to invert.";
        public const string IDS_CannotGetDiagonal = "Cannot take the diagonal of the curvature matrix.";
        public const string IDS_CannotInvert = "Cannot invert the curvature matrix.";
        /// <summary>
        /// Covers the retry after a zero pivot, when the matrix is inverted again with that row and
        /// column removed.
        /// </summary>
        public const string IDS_CannotInvert2ndTime = "Cannot invert the curvature matrix after removing its zero row.";
        public const string IDS_CannotMultiply = "Cannot multiply by the transposed derivatives.";
        public const string IDS_CannotMultiplyResult = "Cannot multiply the inverse by the gradient.";
        public const string IDS_CannotTransposeDerivatives = "Cannot transpose the partial derivatives.";
        public const string IDS_CurveFileDoesNotExist = "The data curve file does not exist or holds no points.";
        public const string IDS_NoDataCurveToCopy = "There is no data curve to copy.";
        public const string IDS_NoSuchFunction = "There is no such model function.";
        public const string IDS_UnableToComputeData = "Unable to compute the model curve for that data.";
    }
}
