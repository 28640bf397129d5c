namespace OBVOZA
{
    /// <summary>
    /// Enumeration of possible ways that the main screen may be automatically
    /// sized to make the text within it easier to read based on the actual size
    /// of the client window.
    /// </summary>
    public enum Sizing
    {
        /// <summary>
        /// Cells are formed by resizing only the width dimension of cells.
        /// </summary>
        WidthOnly,
        /// <summary>
        /// Cells are formed by resizing only the height dimension of cells.
        /// </summary>
        HeightOnly,
        /// <summary>
        /// Cells are formed by resizing width first, then setting the height
        /// dimension equal to the width dimension.
        /// </summary>
        WidthSetHeight,
        /// <summary>
        /// Cells are formed by resizing height first, then setting the width
        /// dimension equal to the height dimension.
        /// </summary>
        HeightSetWidth,
        /// <summary>
        /// Cells are formed by setting the cell size at a best fit ratio of
        /// the client window dimensions.
        /// </summary>
        BestFit,
        /// <summary>
        /// Don't resize the display at all.  Use the default size provided.
        /// </summary>
        None
    }
}
