// Stand-in for Grasshopper's components (Grasshopper.Kernel): GH_Component with its parameter
// managers, and IGH_DataAccess through which a solution reads inputs and sets outputs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public abstract class GH_Component : GH_DocumentObject
    {
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
            Params = new GH_ComponentParamServer();
            PostConstructor();
        }

        public GH_ComponentParamServer Params { get; }

        public bool Hidden { get; set; }

        /// <summary>
        /// Registers the inputs, then the outputs, at the end of construction.
        /// </summary>
        protected virtual void PostConstructor()
        {
            RegisterInputParams(new GH_InputParamManager(Params.Input));
            RegisterOutputParams(new GH_OutputParamManager(Params.Output));
        }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);

        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);

        protected abstract void SolveInstance(IGH_DataAccess DA);

        /// <summary>
        /// Clears the outputs and collects every input; conversion errors come to this component.
        /// </summary>
        public void CollectData()
        {
            foreach (IGH_Param output in Params.Output)
            {
                output.ClearData();
            }
            foreach (IGH_Param input in Params.Input)
            {
                input.CollectData();
                foreach (string message in input.RuntimeMessages(GH_RuntimeMessageLevel.Error))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, message);
                }
            }
        }

        /// <summary>
        /// Solves once: collects the inputs and, when every required input has data, runs
        /// SolveInstance. An exception from the solution becomes an error message.
        /// </summary>
        public void ComputeData()
        {
            ClearRuntimeMessages();
            CollectData();
            List<IGH_Param> empty = Params.Input.Where(input => !input.Optional && input.VolatileData.IsEmpty).ToList();
            foreach (IGH_Param input in empty)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input parameter " + input.NickName + " failed to collect data");
            }
            if (empty.Count > 0)
            {
                return;
            }
            try
            {
                // This stub calls SolveInstance once per ComputeData, with no iteration over the
                // inputs' items, whereas Grasshopper calls it once per matched set of items for
                // inputs with item or list access.
                SolveInstance(new GH_DataAccess(this));
            }
            catch (Exception e)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + e.Message);
            }
        }

        public abstract class GH_ParamManager
        {
            private readonly List<IGH_Param> parameters;

            internal GH_ParamManager(List<IGH_Param> parameters)
            {
                this.parameters = parameters;
            }

            public IGH_Param this[int index] => parameters[index];

            public int AddParameter(IGH_Param parameter, string name, string nickname, string description, GH_ParamAccess access)
            {
                parameter.Name = name;
                parameter.NickName = nickname;
                parameter.Description = description;
                parameter.Access = access;
                parameters.Add(parameter);
                return parameters.Count - 1;
            }

            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddParameter(new Param_Integer(), name, nickname, description, access);
            }

            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddParameter(new Param_Number(), name, nickname, description, access);
            }

            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddParameter(new Param_String(), name, nickname, description, access);
            }

            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddParameter(new Param_Boolean(), name, nickname, description, access);
            }

            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddParameter(new Param_GenericObject(), name, nickname, description, access);
            }

            public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddParameter(new Param_Geometry(), name, nickname, description, access);
            }
        }

        public class GH_InputParamManager : GH_ParamManager
        {
            internal GH_InputParamManager(List<IGH_Param> parameters) : base(parameters)
            {
            }
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            internal GH_OutputParamManager(List<IGH_Param> parameters) : base(parameters)
            {
            }
        }
    }

    public class GH_ComponentParamServer
    {
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();

        public List<IGH_Param> Output { get; } = new List<IGH_Param>();
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);

        bool GetDataList<T>(int index, List<T> list);

        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;

        bool SetData(int index, object data);

        bool SetDataList(int index, IEnumerable data);

        bool SetDataTree(int index, IGH_Structure tree);
    }

    /// <summary>
    /// Reads the component's collected inputs and puts values into its outputs, each through that
    /// output's conversion. The Get methods return false when there is no data or it does not
    /// convert to the type asked for (the latter with an error message).
    /// </summary>
    public class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_Component component;

        public GH_DataAccess(GH_Component component)
        {
            this.component = component;
        }

        public bool GetData<T>(int index, ref T destination)
        {
            // This stub reads the first non-null item of the whole input tree, whereas Grasshopper
            // hands over the item of the current iteration.
            IGH_Goo goo = component.Params.Input[index].VolatileData.AllData(true).FirstOrDefault();
            return goo != null && Convert(goo, ref destination);
        }

        public bool GetDataList<T>(int index, List<T> list)
        {
            List<IGH_Goo> items = component.Params.Input[index].VolatileData.AllData(true).ToList();
            foreach (IGH_Goo goo in items)
            {
                T value = default;
                if (!Convert(goo, ref value))
                {
                    return false;
                }
                list.Add(value);
            }
            return items.Count > 0;
        }

        public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
        {
            tree = new GH_Structure<T>();
            IGH_Structure data = component.Params.Input[index].VolatileData;
            foreach (GH_Path path in data.Paths)
            {
                List<T> branch = tree.EnsurePath(path);
                foreach (IGH_Goo goo in data.get_Branch(path))
                {
                    T value = default;
                    if (goo != null && !Convert(goo, ref value))
                    {
                        return false;
                    }
                    branch.Add(value);
                }
            }
            return !tree.IsEmpty;
        }

        public bool SetData(int index, object data)
        {
            // This stub always writes to branch {0}, whatever the input structure, whereas
            // Grasshopper chooses the output path from the paths of the current iteration's
            // inputs.
            return Add(index, new GH_Path(0), data);
        }

        public bool SetDataList(int index, IEnumerable data)
        {
            bool done = true;
            foreach (object item in data)
            {
                done &= Add(index, new GH_Path(0), item);
            }
            return done;
        }

        public bool SetDataTree(int index, IGH_Structure tree)
        {
            bool done = true;
            foreach (GH_Path path in tree.Paths)
            {
                foreach (object item in tree.get_Branch(path))
                {
                    done &= Add(index, path, item);
                }
            }
            return done;
        }

        /// <summary>
        /// The goo's own conversion first, then the goo itself when it is a T.
        /// </summary>
        private bool Convert<T>(IGH_Goo goo, ref T destination)
        {
            if (goo.CastTo(ref destination))
            {
                return true;
            }
            if (goo is T same)
            {
                destination = same;
                return true;
            }
            component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Data conversion failed from " + goo.TypeName + " to " + typeof(T).Name);
            return false;
        }

        private bool Add(int index, GH_Path path, object data)
        {
            if (((IGH_VolatileTarget)component.Params.Output[index]).AddVolatileData(path, data, out string failure))
            {
                return true;
            }
            component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, failure);
            return false;
        }
    }
}
