// Stand-in for Grasshopper's parameters (Grasshopper.Kernel and Grasshopper.Kernel.Parameters):
// IGH_Param, GH_PersistentParam<T> and the Param_* classes the project names.
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public interface IGH_Param
    {
        string Name { get; set; }

        string NickName { get; set; }

        string Description { get; set; }

        bool Optional { get; set; }

        GH_ParamAccess Access { get; set; }

        GH_DataMapping DataMapping { get; set; }

        IList<IGH_Param> Sources { get; }

        /// <summary>
        /// The data of the latest collection (inputs) or solution (outputs).
        /// </summary>
        IGH_Structure VolatileData { get; }

        void AddSource(IGH_Param source);

        void RemoveAllSources();

        void CollectData();

        void ClearData();

        IList<string> RuntimeMessages(GH_RuntimeMessageLevel level);
    }

    /// <summary>
    /// How a solution hands output values to their parameter.
    /// </summary>
    internal interface IGH_VolatileTarget
    {
        bool AddVolatileData(GH_Path path, object data, out string failure);
    }

    /// <summary>
    /// A parameter holding T goo, with persistent (default) data used when nothing is wired in.
    /// </summary>
    public abstract class GH_PersistentParam<T> : GH_DocumentObject, IGH_Param, IGH_VolatileTarget where T : class, IGH_Goo
    {
        private readonly List<IGH_Param> sources = new List<IGH_Param>();
        private readonly GH_Structure<T> persistentData = new GH_Structure<T>();
        private readonly GH_Structure<T> volatileData = new GH_Structure<T>();

        protected GH_PersistentParam(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
        }

        public bool Optional { get; set; }

        public GH_ParamAccess Access { get; set; }

        public GH_DataMapping DataMapping { get; set; }

        public IList<IGH_Param> Sources => sources;

        public IGH_Structure VolatileData => volatileData;

        public void AddSource(IGH_Param source)
        {
            sources.Add(source);
        }

        public void RemoveAllSources()
        {
            sources.Clear();
        }

        /// <summary>
        /// Replaces the persistent data with the values, cast to T, in branch {0}; a value that
        /// does not convert throws and leaves the data as it was.
        /// </summary>
        public void SetPersistentData(params object[] values)
        {
            List<T> items = values.Select(CastOrThrow).ToList();
            persistentData.Clear();
            persistentData.AppendRange(items, new GH_Path(0));
        }

        /// <summary>
        /// Replaces the persistent data with the tree's items, cast to T, under the same paths.
        /// </summary>
        public void SetPersistentData(IGH_Structure tree)
        {
            List<List<T>> branches = tree.Paths.Select(path => tree.get_Branch(path).Cast<object>().Select(CastOrThrow).ToList()).ToList();
            persistentData.Clear();
            for (int i = 0; i < branches.Count; i++)
            {
                persistentData.AppendRange(branches[i], tree.Paths[i]);
            }
        }

        /// <summary>
        /// Takes the sources' data, else the persistent data. An item that does not convert to T is
        /// left out with an error.
        /// </summary>
        public void CollectData()
        {
            ClearRuntimeMessages();
            volatileData.Clear();
            IEnumerable<IGH_Structure> trees = sources.Count > 0 ? sources.Select(source => source.VolatileData) : new IGH_Structure[] { persistentData };
            foreach (IGH_Structure tree in trees)
            {
                foreach (GH_Path path in tree.Paths)
                {
                    List<T> branch = volatileData.EnsurePath(DataMapping == GH_DataMapping.Flatten ? new GH_Path(0) : path);
                    foreach (object item in tree.get_Branch(path))
                    {
                        if (TryCast(item, out T goo))
                        {
                            branch.Add(goo);
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, Failure(item));
                        }
                    }
                }
            }
        }

        public void ClearData()
        {
            volatileData.Clear();
        }

        bool IGH_VolatileTarget.AddVolatileData(GH_Path path, object data, out string failure)
        {
            failure = null;
            if (!TryCast(data, out T goo))
            {
                failure = Failure(data);
                return false;
            }
            volatileData.Append(goo, path);
            return true;
        }

        /// <summary>
        /// Null stays null and a T stays as it is; anything else goes through PreferredCast, else
        /// through a new T's CastFrom with the value or the plain value inside its goo.
        /// </summary>
        private bool TryCast(object data, out T result)
        {
            result = data as T;
            if (data == null || result != null)
            {
                return true;
            }
            try
            {
                result = PreferredCast(data);
            }
            catch (Exception)
            {
                // A PreferredCast that throws refuses the value, as Param_Pug's does.
                return false;
            }
            if (result != null)
            {
                return true;
            }
            result = (T)Activator.CreateInstance(typeof(T));
            return result.CastFrom(data) || data is IGH_Goo goo && result.CastFrom(goo.ScriptVariable());
        }

        private T CastOrThrow(object data)
        {
            if (!TryCast(data, out T goo))
            {
                throw new InvalidCastException(Failure(data));
            }
            return goo;
        }

        private static string Failure(object data)
        {
            string from = data is IGH_Goo goo ? goo.TypeName : data.GetType().Name;
            return "Data conversion failed from " + from + " to " + typeof(T).Name;
        }

        /// <summary>
        /// A conversion this parameter prefers over the goo's own; null leaves it to the goo.
        /// </summary>
        protected virtual T PreferredCast(object data)
        {
            return null;
        }

        /// <summary>
        /// The stand-in has no canvas to prompt on.
        /// </summary>
        protected virtual GH_GetterResult Prompt_Singular(ref T value)
        {
            return GH_GetterResult.cancel;
        }

        protected virtual GH_GetterResult Prompt_Plural(ref List<T> values)
        {
            return GH_GetterResult.cancel;
        }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    public class Param_Number : GH_PersistentParam<GH_Number>
    {
        public Param_Number() : base("Number", "Num", "Floating point numbers.", "Params", "Primitive")
        {
        }

        public override Guid ComponentGuid => new Guid("3e8ca6be-fda8-4aaf-b5c0-3c54c8bb7312");
    }

    public class Param_Integer : GH_PersistentParam<GH_Integer>
    {
        public Param_Integer() : base("Integer", "Int", "Integer numbers.", "Params", "Primitive")
        {
        }

        public override Guid ComponentGuid => new Guid("2e3ab970-8545-46bb-836c-1c11e5610bce");
    }

    public class Param_String : GH_PersistentParam<GH_String>
    {
        public Param_String() : base("Text", "Txt", "Text.", "Params", "Primitive")
        {
        }

        public override Guid ComponentGuid => new Guid("3ede854e-c753-40eb-84cb-b48008f14fd4");
    }

    public class Param_Boolean : GH_PersistentParam<GH_Boolean>
    {
        public Param_Boolean() : base("Boolean", "Bool", "True or false values.", "Params", "Primitive")
        {
        }

        public override Guid ComponentGuid => new Guid("cb95db89-6165-43b6-9c41-5702bc5bf137");
    }

    public class Param_FilePath : GH_PersistentParam<GH_String>
    {
        public Param_FilePath() : base("File Path", "File", "File or directory paths.", "Params", "Primitive")
        {
        }

        public override Guid ComponentGuid => new Guid("06953bda-1d37-4d58-9b38-4b3c74e54c8f");
    }

    public class Param_Line : GH_PersistentParam<GH_Line>
    {
        public Param_Line() : base("Line", "Ln", "Line segments.", "Params", "Geometry")
        {
        }

        public override Guid ComponentGuid => new Guid("8529dbdf-9b6f-42e9-8e1f-c7a2bde56a70");
    }

    /// <summary>
    /// Takes any goo as it is and wraps any other object in a GH_ObjectWrapper.
    /// </summary>
    public class Param_GenericObject : GH_PersistentParam<IGH_Goo>
    {
        public Param_GenericObject() : base("Generic Data", "Data", "Any kind of data.", "Params", "Primitive")
        {
        }

        public override Guid ComponentGuid => new Guid("8ec86459-bf01-4409-baee-174d0d2b13d0");

        protected override IGH_Goo PreferredCast(object data)
        {
            return new GH_ObjectWrapper(data);
        }
    }

    /// <summary>
    /// Geometry travels as objects on a generic parameter here.
    /// </summary>
    public class Param_Geometry : Param_GenericObject
    {
        public override Guid ComponentGuid => new Guid("ac2bc2cb-70fb-4dd5-9c78-7e1ea97fe278");
    }
}
