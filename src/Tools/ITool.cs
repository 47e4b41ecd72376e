namespace VellaNia.Tools
{
    using VelleVioBase;
    using VelleVioBase.BrushPattern;

    /// <summary>Interface to support for additional tools.</summary>
    internal interface ITool
    {
        /// <summary>Gets the dynamic add stroke.</summary>
        /// <returns>The dynamic add stroke.</returns>
        InkBase GetStroke(int pointerId);

        /// <summary>Initializes the tool.</summary>
        /// <param name="tool">The InkTool that describes the parameters for the tool.</param>
        /// <returns>false if an error occurred.</returns>
        bool Init(int pointerId, InkTool tool, InkPoint ptStart, bool enablePointFiltering = true);

        /// <summary>Processes a subsequent addition of a point to the current stroke.</summary>
        /// <param name="pt">The point.</param>
        /// <returns>false if an error occurred.</returns>
        bool AddPoint(int pointerId, InkPoint pt);

        /// <summary>Finishes the specified tool.</summary>
        /// <param name="pt">The last point for the tool.</param>
        /// <returns>false if an error occurred</returns>
        bool Finish(int pointerId, InkPoint pt);

        /// <summary>
        /// Gives the tool the brush pattern map it uses to draw strokes.
        /// </summary>
        void SetBrushPatternMap(BrushPatternMap map);
    }
}
