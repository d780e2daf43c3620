// Stand-in for Grasshopper's kernel enums (Grasshopper.Kernel), with the values the project names.
namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess
    {
        item,
        list,
        tree
    }

    public enum GH_Exposure
    {
        hidden,
        primary,
        secondary,
        tertiary,
        quarternary
    }

    public enum GH_RuntimeMessageLevel
    {
        Remark,
        Warning,
        Error
    }

    public enum GH_GetterResult
    {
        success,
        cancel
    }

    /// <summary>
    /// How an input rearranges the data it collects: Flatten puts every item in one branch {0}.
    /// </summary>
    public enum GH_DataMapping
    {
        None,
        Flatten
    }
}
