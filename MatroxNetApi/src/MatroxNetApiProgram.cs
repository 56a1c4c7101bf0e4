namespace MatroxNetApi
{
    /// <summary>
    /// The plugin runs inside the Visualizer; started on its own it does nothing.
    /// </summary>
    internal class MatroxNetApiProgram
    {
        /// <summary>
        /// The entry point.
        /// </summary>
        public static void Main(string[] args)
        {
        }
    }
}
