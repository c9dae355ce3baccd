namespace BasicMathOperations
{
    /// <summary>
    /// Small helpers for reading numbers
    /// </summary>
    public static class BasicMathTools
    {
        /// <summary>
        /// True where Convert.ToDouble would read Value as a number
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static bool IsNumeric(string Value)
        {
            double Number;
            // Only whether the parse succeeds is used; Number is discarded, and a null string
            // gives false.
            return double.TryParse(Value, out Number);
        }
    }
}
