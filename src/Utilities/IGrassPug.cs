namespace Pug.Utilities
{
    /// <summary>
    /// Marks the objects that Param_Pug carries between components.
    /// </summary>
    public interface IGrassPug
    {
    }
}
