namespace CalvaRo
{
    public static class CommonFunctions
    {
        /// <summary>
        /// Writes a trace line to the debugger output; release builds drop the call.
        /// </summary>
        public static void DebugPrint(string message)
        {
            System.Diagnostics.Debug.WriteLine(message);
        }
    }
}
