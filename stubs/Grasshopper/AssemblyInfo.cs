// Stand-in for Grasshopper's plug-in registry: GH_AssemblyInfo, the component server and
// Grasshopper.Instances that reaches it.
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// A plug-in's description; the host finds its subclass in the plug-in assembly.
    /// </summary>
    public abstract class GH_AssemblyInfo
    {
        public abstract string Name { get; }

        public abstract Bitmap Icon { get; }

        public abstract string Description { get; }

        public abstract Guid Id { get; }

        public abstract string AuthorName { get; }

        public abstract string AuthorContact { get; }

        public abstract string AssemblyVersion { get; }

        /// <summary>
        /// The plug-in's assembly file.
        /// </summary>
        public string Location => GetType().Assembly.Location;
    }

    public class GH_ComponentServer
    {
        /// <summary>
        /// The GH_AssemblyInfo with that Id among the loaded assemblies, null when there is none.
        /// </summary>
        public GH_AssemblyInfo FindAssembly(Guid id)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(type => type != null).ToArray();
                }
                foreach (Type type in types.Where(type => type.IsSubclassOf(typeof(GH_AssemblyInfo)) && !type.IsAbstract))
                {
                    var info = (GH_AssemblyInfo)Activator.CreateInstance(type);
                    if (info.Id == id)
                    {
                        return info;
                    }
                }
            }
            return null;
        }
    }
}

namespace Grasshopper
{
    public static class Instances
    {
        public static GH_ComponentServer ComponentServer { get; } = new GH_ComponentServer();
    }
}
