namespace MatroxNetApi.MatroxNetApiSdk
{
    /// <summary>
    /// An input of the Matrox network API, as the device lists it.
    /// </summary>
    public class Input
    {
        /// <summary>
        /// Gets or sets the device's id of the input.
        /// </summary>
        public int InputId { get; set; }

        /// <summary>
        /// Gets or sets the input name; windows are bound to an input by this name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the detected width.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets the detected height.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the input has a signal.
        /// </summary>
        public bool IsActive { get; set; }
    }
}
