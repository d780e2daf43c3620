using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Pug.UIWidgets;

namespace Pug.Tests
{
    /// <summary>
    /// Does Grasshopper's part for tests: places a component in a new document, sets its inputs,
    /// and reads its outputs and messages once it is solved (component.ComputeData()).
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// A new T in a new document, switched to the named evaluation unit when one is given.
        /// </summary>
        public static T Place<T>(string unit = null) where T : GH_Component, new()
        {
            var component = new T();
            new GH_Document().AddObject(component, false);
            if (unit != null)
            {
                ((GH_SwitcherComponent)(object)component).SwitchUnit(unit);
            }
            return component;
        }

        /// <summary>
        /// The input at an index, or with a name or nickname.
        /// </summary>
        public static IGH_Param Input(GH_Component component, object input)
        {
            return input is int index ? component.Params.Input[index] : component.Params.Input.First(p => p.Name.Trim() == (string)input || p.NickName == (string)input);
        }

        /// <summary>
        /// Unwires the input and gives it these values (plain .NET values or goo), or one tree.
        /// </summary>
        public static void Set(GH_Component component, object input, params object[] values)
        {
            IGH_Param param = Input(component, input);
            param.RemoveAllSources();
            if (values.Length == 1 && values[0] is IGH_Structure tree)
            {
                ((dynamic)param).SetPersistentData(tree);
            }
            else
            {
                ((dynamic)param).SetPersistentData(values);
            }
        }

        public static void Wire(GH_Component to, object input, GH_Component from, int output)
        {
            IGH_Param param = Input(to, input);
            param.RemoveAllSources();
            param.AddSource(from.Params.Output[output]);
        }

        /// <summary>
        /// The output's items as plain .NET values (the Pug object inside a GH_Pug).
        /// </summary>
        public static List<object> Out(GH_Component component, int output)
        {
            return component.Params.Output[output].VolatileData.AllData(true).Select(goo => goo.ScriptVariable()).ToList();
        }

        /// <summary>
        /// The warnings and errors of the latest solution.
        /// </summary>
        public static List<string> Problems(GH_Component component)
        {
            return component.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Concat(component.RuntimeMessages(GH_RuntimeMessageLevel.Error)).ToList();
        }

        /// <summary>
        /// Collects the inputs and gives the access a sub-component's SolveInstance takes, for
        /// solving behind a component's expiry check.
        /// </summary>
        public static GH_DataAccess Access(GH_Component component)
        {
            component.CollectData();
            return new GH_DataAccess(component);
        }
    }
}
