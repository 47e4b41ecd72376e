namespace VelleVioBase
{
    /// <summary>
    /// Describes the parameters of a tool (ITool.Init); nothing in the library reads them.
    /// </summary>
    public class InkTool
    {
    }
}
