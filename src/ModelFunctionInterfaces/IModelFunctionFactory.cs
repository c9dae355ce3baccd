namespace ModelFunctionInterfaces
{
    /// <summary>
    /// Creates the model function for a function number
    /// </summary>
    public static class IModelFunctionFactory
    {
        /// <summary>
        /// The model for Function, null for a number it does not know
        /// </summary>
        /// <param name="Function"></param>
        /// <returns></returns>
        public static IModelFunctionInterface CreateMethod(int Function)
        {
            // Only function 0 is known. Callers get null for any other number and must check for
            // it.
            if (Function == 0)
            {
                return new ExponentialModel();
            }
            return null;
        }
    }
}
