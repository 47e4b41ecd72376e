namespace VelleVioBase.BrushPattern
{
    /// <summary>
    /// The brush patterns a tool draws strokes with (ITool.SetBrushPatternMap); nothing in the
    /// library reads them.
    /// </summary>
    public class BrushPatternMap
    {
    }
}
