namespace MatroxNetApi.MatroxNetApiSdk
{
    /// <summary>
    /// A wall window of the Matrox network API.
    /// </summary>
    public class Window
    {
        /// <summary>
        /// Gets or sets the caption, which is the id of the source the window shows.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Gets or sets the left edge.
        /// </summary>
        public int X { get; set; }

        /// <summary>
        /// Gets or sets the top edge.
        /// </summary>
        public int Y { get; set; }

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Gets or sets the z-order; higher is in front.
        /// </summary>
        public int ZIndex { get; set; }
    }
}
